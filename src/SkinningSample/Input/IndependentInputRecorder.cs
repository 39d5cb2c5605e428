using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using GameStateManagement;

namespace SkinningSample.Input
{
    /// <summary>
    /// Counts a player's presses of A and X while he casts a supershot. autoRecord puts it among
    /// the game's components, so it counts every frame on its own, apart from the character's
    /// input, until finished is set.
    /// </summary>
    class IndependentInputRecorder : GameComponent
    {
        private static IndependentInputRecorder instance;

        /// <summary>
        /// the key CharacterInputManager reads as A for the keyboard, which belongs to PlayerIndex.One
        /// </summary>
        Keys aKey = Keys.Space;

        PlayerIndex player;
        bool lastA;
        bool lastX;

        public int Acount;
        public int Xcount;
        public bool finished;

        private IndependentInputRecorder(Game game) : base(game) { }

        public static IndependentInputRecorder Instance
        {
            get
            {
                if (instance == null)
                    instance = new IndependentInputRecorder(ScreenManager.instance.Game);
                return instance;
            }
        }

        /// <summary>
        /// Starts counting the presses of player p from zero; buttons already down count only
        /// once they are pressed again.
        /// </summary>
        public void autoRecord(PlayerIndex p)
        {
            player = p;
            Acount = 0;
            Xcount = 0;
            finished = false;
            readButtons(out lastA, out lastX);
            if (!Game.Components.Contains(this))
                Game.Components.Add(this);
        }

        public override void Update(GameTime gameTime)
        {
            if (finished)
            {
                Game.Components.Remove(this);
                return;
            }
            bool a, x;
            readButtons(out a, out x);
            if (a && !lastA)
                Acount++;
            if (x && !lastX)
                Xcount++;
            lastA = a;
            lastX = x;
        }

        private void readButtons(out bool a, out bool x)
        {
            GamePadState pad = GamePad.GetState(player);
            a = pad.IsButtonDown(Buttons.A) || (player == PlayerIndex.One && Keyboard.GetState().IsKeyDown(aKey));
            x = pad.IsButtonDown(Buttons.X);
        }
    }
}
