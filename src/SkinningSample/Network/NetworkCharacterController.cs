using Microsoft.Xna.Framework;
using SkinningSample.GamePlay.Disc;

namespace SkinningSample.Network
{
    /// <summary>
    /// Moves the remote player's character from the packets NetworkManager reads, which arrive
    /// already mirrored to this side of the court. Walking to the last reported place is left to
    /// the character's BasicAI; rolls, catches, throws and super-shot casts go through the
    /// character's own actions, so its animation follows them.
    /// </summary>
    class NetworkCharacterController
    {
        Character controlled;

        // The place the character's BasicAI is taking it to. The sender repeats its position
        // every 50 ms; only a change restarts the walk, so a standing player is reached.
        Vector2 goalPosition;
        Vector2 goalDirection;

        // The sender repeats its roll's start and direction until the roll ends, so the last
        // started roll is kept to start each roll only once.
        Vector2 rollFrom;
        Vector2 rollDirection;

        // The sender repeats its cast position until its next action, so the last cast is kept
        // to cast only once for each.
        Vector2 castPosition;

        public NetworkCharacterController(Character controlled)
        {
            this.controlled = controlled;
        }

        /// <summary>
        /// Walks toward the last reported position, except while a roll moves the character.
        /// </summary>
        public void update(GameTime gameTime)
        {
            if (controlled.currentState != PlayerState.Rolling)
                controlled.basicController.update((float)gameTime.ElapsedGameTime.TotalMilliseconds);
        }

        /// <summary>
        /// The remote player is at pos facing dir (dir in the stick convention that
        /// Character.changeDirection takes, Y up).
        /// </summary>
        public void nextPosition(Vector2 pos, Vector2 dir, float timeMillis)
        {
            if (pos == goalPosition && dir == goalDirection)
                return;
            goalPosition = pos;
            goalDirection = dir;
            controlled.basicController.goTo(pos, dir);
        }

        /// <summary>
        /// Starts the remote player's roll from its start point, once per roll.
        /// </summary>
        public void roll(Vector2 from, Vector2 dir, float timeMillis)
        {
            if (from == rollFrom && dir == rollDirection)
                return;
            controlled.Position2D = from;
            controlled.roll(dir);
            if (controlled.currentState == PlayerState.Rolling)
            {
                rollFrom = from;
                rollDirection = dir;
            }
        }

        /// <summary>
        /// The roll has ended here: the character stays where it ended until the next position.
        /// </summary>
        public void stopRoll()
        {
            stay();
        }

        /// <summary>
        /// The remote player holds the disc at position.
        /// </summary>
        public void receiveDisc(Vector2 position)
        {
            controlled.Position2D = position;
            stay();
            if (!controlled.holding_disc)
                Disc.Instance.attachTo(controlled);
        }

        /// <summary>
        /// The remote player threw: the disc leaves his hand on the same kind of trajectory. A shot
        /// whose kind this side could not read (null) leaves the disc where it is.
        /// </summary>
        public void launchDisc(DiscTrajectory trajectory)
        {
            if (trajectory == null)
                return;
            stay();
            if (!controlled.holding_disc)
                Disc.Instance.attachTo(controlled);
            GameManager.Instance.launchDisc(controlled, trajectory);
        }

        /// <summary>
        /// The remote player casts a super shot standing at position, once per cast.
        /// </summary>
        public void castSuperShot(Vector2 position)
        {
            if (position == castPosition)
                return;
            controlled.Position2D = position;
            stay();
            controlled.castSuperShot();
            if (controlled.currentState == PlayerState.CastingSuperShot)
                castPosition = position;
        }

        /// <summary>
        /// Makes the character's BasicAI hold the current place instead of an older reported one.
        /// </summary>
        void stay()
        {
            goalPosition = controlled.Position2D;
            goalDirection = new Vector2(controlled.direction2D.X, -controlled.direction2D.Y);
            controlled.basicController.goTo(goalPosition, goalDirection);
        }
    }
}
