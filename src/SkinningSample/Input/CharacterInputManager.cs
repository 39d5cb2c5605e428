/*
 * Turns one player's gamepad and, optionally, keyboard state into actions on a Character each
 * frame, and manages gamepad vibration and super-shot launching. processInput merges the
 * thumbstick, D-pad and arrow keys into one direction and makes the character rest or run. On A
 * (or Space) it builds a disc trajectory and launches it, and at the end it stores the frame's
 * input in recorder for later gesture matching. Vibration is timed: startVibration turns the
 * motors on, and updateVibration must run every update to turn them off when the time is up.
 * SuperShot checks the button counters in IndependentInputRecorder and stores a trajectory, which
 * executeSuperShot later launches.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using SkinningSample.GamePlay.Disc;
using SkinningSample.Multilplayer.LocalMultiplayer;
using Microsoft.Xna.Framework.Audio;
using GameStateManagement;

namespace SkinningSample.Input
{
    /// <summary>
    /// Takes care of the input of all the characters.
    /// <para> provides fuctionalities fo vibration and for detecting super shots.</para>
    /// </summary>
    class CharacterInputManager
    {
        #region PARAMETERS
        Character controlled;

        float counter = 0;
        bool counting = false;


        bool hapticControlled = true;
        #endregion


        #region KEYBOARD
        /// <summary>
        /// Set to true in the constructor, so the keyboard is merged in for every player unless
        /// this is cleared.
        /// </summary>
        public bool keyboardActive;
        Keys upKey = Keys.Up;
        Keys downKey = Keys.Down;
        Keys leftKey = Keys.Left;
        Keys rightKey = Keys.Right;
        Keys aKey = Keys.Space;
        Keys bKey = Keys.LeftAlt;
        #endregion

        #region VIBRATION
        private bool vibrating = false;
        private float currentVibrationTime;
        private float totalVibrationTime;
        #endregion

        public PlayerIndex playerIndex;

        public InputRecorder recorder;


        /// <summary>
        /// Written by every SuperShot call and read by executeSuperShot. It is null when the last
        /// check built no shot.
        /// </summary>
        private DiscTrajectory superShotWaiting;

        private Vector2 input;

        #region CONSTRUCTORS

        public CharacterInputManager(Character c, PlayerIndex p)
        {
            controlled = c;
            playerIndex = p;

            recorder = new InputRecorder();
            keyboardActive = true;
        }
        #endregion


        #region MOVEMENT_AND_LAUNCH
        public void processInput(float elapsedTimeMillis)
        {
            GamePadState pad = GamePad.GetState(playerIndex);
            KeyboardState keyboard = Keyboard.GetState();

            input = pad.ThumbSticks.Left;
            // The sum of stick and D-pad can exceed length 1, for example (1,0) + (1,0) = (2,0).
            // It is brought back to (1,0) below.
            input += DPadToVector2();

            bool pressButtonA = pad.Buttons.A == ButtonState.Pressed;
            bool pressButtonB = pad.Buttons.B == ButtonState.Pressed;
            bool pressButtonY = pad.Buttons.Y == ButtonState.Pressed;

            if (keyboardActive)
            {
                input += keyboardToVector2();
                pressButtonA |= keyboard.IsKeyDown(aKey);
                pressButtonB |= keyboard.IsKeyDown(bKey);
            }
            if (input.Length() > 1)
                input.Normalize();

            float displacementVectorLength = input.Length();

            // Inputs shorter than 0.2 count as standing still.
            bool characterIsStopped = displacementVectorLength < 0.2f;
            // While any of I, J, K or L is held, the character runs with whatever input it has,
            // even a nearly zero one.
            bool usingFaultKeyboard =
                keyboard.IsKeyDown(Keys.I) ||
                keyboard.IsKeyDown(Keys.K) ||
                keyboard.IsKeyDown(Keys.J) ||
                keyboard.IsKeyDown(Keys.L);

            if (characterIsStopped && !usingFaultKeyboard)
            {
                controlled.rest();
            }
            else
            {
                controlled.run(input, elapsedTimeMillis);
            }


            SkinningSample.GamePlay.Disc.Disc disc = SkinningSample.GamePlay.Disc.Disc.Instance;

            #region SINGLE_SHOT

            bool pressing = pad.IsButtonDown(Buttons.X);


                // A trajectory is built and passed to GameManager.launchDisc on every frame that A
                // is down, whether or not the character holds the disc.
                if (pressButtonA)
                {
                    Vector2 normalizedInput = new Vector2(input.X, input.Y);
                    // Player number 1 has its X axis mirrored, both here and before recording, so
                    // throws and recorded gestures use the same side convention.
                    if (controlled.playerNumber == 1)
                    {
                        normalizedInput.X = -normalizedInput.X;
                    }

                    DiscTrajectory trajectory;

                    if (displacementVectorLength > 0.2f)
                    {
                        // The last three recorded directions are matched against CommandList. The
                        // current frame is recorded only afterwards, so it is not among them.
                        CurveParameters? circularTrajectoryResult = CommandList.Instance.processRecorded(recorder.lastNDirections(3));

                        if (circularTrajectoryResult.HasValue)
                        {
                            trajectory = new CircularTrajectory(controlled.Position2D, controlled.shootSpeed, (CurveParameters)circularTrajectoryResult, controlled);
                        }
                        else
                        {
                            trajectory = new LinearTrajectory(normalizedInput, controlled, true);
                        }
                    }

                    else
                    {
                        // With the stick at rest, the disc is thrown along the character's
                        // initialDirection.
                        trajectory = new LinearTrajectory(controlled.initialDirection, controlled, false);
                    }

                    GameManager.Instance.launchDisc(controlled, trajectory);
                }


                // The > 0.2 and < 0.2 tests split A between rolling and bumping by input length.
                // At exactly 0.2, neither happens.
                if (pressButtonA && !controlled.holding_disc && displacementVectorLength > 0.2f)
                    controlled.roll(input);



                if (pressButtonA && displacementVectorLength < 0.2f && !controlled.holding_disc)
                {
                    controlled.bumpDisc();
                }

                if (controlled.playerNumber == 1)
                {
                    input.X = -input.X;
                }

                recorder.record(input, pressButtonA, pressButtonB);
            }
 


        #endregion

        #endregion

        /// <summary>
        /// updates the vibraation time. This should be called every update.
        /// </summary>
        /// <param name="gameTime">Elapsed time between calls.</param>
        public void updateVibration(GameTime gameTime)
        {
            if (vibrating)
            {
                // The elapsed time is counted in milliseconds, in the same units that
                // startVibration receives.
                currentVibrationTime += (float)gameTime.ElapsedGameTime.TotalMilliseconds;

                if (currentVibrationTime >= totalVibrationTime)
                {
                    vibrating = false;

                    GamePad.SetVibration(playerIndex, 0, 0);
                }
            }
        }

        /// <summary>
        /// Starts vibrating the gamepad of the character.
        /// </summary>
        /// <param name="vibrationTime">Total time of the vibration.</param>
        public void startVibration(float vibrationTime, float left, float right)
        {
            // When vibration is disabled in the options, nothing changes, not even a vibration
            // that is already running.
            if (OptionsMenuScreen.vibrationActive)
            {
                currentVibrationTime = 0;
                totalVibrationTime = vibrationTime;
                vibrating = true;
                GamePad.SetVibration(playerIndex, left, right);
            }
        }

        /// <summary>
        /// Stops the timer and the pad's motors.
        /// </summary>
        public void endVibration()
        {
            vibrating = false;
            GamePad.SetVibration(playerIndex, 0, 0);
        }

        /// <summary>
        /// Takes input from the keyboard to a 2D vector.
        /// </summary>
        private Vector2 keyboardToVector2()
        {
            KeyboardState keyboard = Keyboard.GetState();
            Vector2 keyboardInput = Vector2.Zero;

            if (keyboard.IsKeyDown(upKey))
                keyboardInput += new Vector2(0f, 1f);

            if (keyboard.IsKeyDown(downKey))
                keyboardInput += new Vector2(0f, -1f);

            if (keyboard.IsKeyDown(leftKey))
                keyboardInput += new Vector2(-1f, 0f);

            if (keyboard.IsKeyDown(rightKey))
                keyboardInput += new Vector2(1f, 0f);

            // Opposite keys cancel out: Up and Down together give zero. A diagonal such as (1,1)
            // is reduced to about (0.707, 0.707).
            if (keyboardInput.Length() > 1)
                keyboardInput.Normalize();

            return keyboardInput;
        }

        /// <summary>
        /// Takes input from the DPad to a 2D vector.
        /// </summary>
        private Vector2 DPadToVector2()
        {
            GamePadState pad = GamePad.GetState(playerIndex);
            GamePadDPad dPad = pad.DPad;
            Vector2 dPadInput = Vector2.Zero;

            if (dPad.Up == ButtonState.Pressed)
                dPadInput += new Vector2(0f, 1f);

            if (dPad.Down == ButtonState.Pressed)
                dPadInput += new Vector2(0f, -1f);

            if (dPad.Left == ButtonState.Pressed)
                dPadInput += new Vector2(-1f, 0f);

            if (dPad.Right == ButtonState.Pressed)
                dPadInput += new Vector2(1f, 0f);

            if (dPadInput.Length() > 1)
                dPadInput.Normalize();

            return dPadInput;
        }

        public bool SuperShot()
        {
            DiscTrajectory result = null;
            IndependentInputRecorder iir = IndependentInputRecorder.Instance;
            // Six or more presses of either button are needed. A tie goes to the character's own
            // super shot, and more X presses choose the vertical shot.
            if (iir.Acount >= 6 || iir.Xcount >= 6 )
            {
                if(iir.Acount >= iir.Xcount)
                    result = controlled.buildPlayerSupershot();
                else
                    result = buildVerticalSuperShot();
            }

            // The counters are cleared on every call, so counts below the threshold are discarded.
            iir.Acount = 0;
            iir.Xcount = 0;
            superShotWaiting = result;
            return result != null;
        }

        private DiscTrajectory buildVerticalSuperShot()
        {
            return new VerticalSuperShot(this.controlled, 1);
        }

        public void executeSuperShot()
        {
            // Launches whatever the last SuperShot call stored, which is null if it returned
            // false.
            GameManager.Instance.launchDisc(controlled, superShotWaiting);
        }


    }
}
