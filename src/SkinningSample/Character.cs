/*
 * Drives one player character in a two-sided disc game: it sets up per-model tuning and animation
 * frame ranges, and moves, turns, rolls, receives and shoots each frame. The constructor picks
 * speeds, offsets and frame ranges by the character name, loads the skinned model and builds a
 * ClipPlayer; update then runs once per frame. Input comes from one of three controllers:
 * CharacterInputManager for local humans, AICharacter for the computer, or
 * NetworkCharacterController for a remote peer; BasicAI takes over while the character is
 * inactive. Gameplay code requests a state through setState, and updateState turns that into clip
 * switches. nextState moves the state on once a one-shot clip is over. Local actions are mirrored
 * to the NetworkManager when sendNetworkData is set.
 */
#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using SkinningSample.Input;
using SkinningSample.GamePlay.Disc;
using SkinningSample.GamePlay;
using SkinningSample.Graphics;
using SkinningSample.Network;
using Particle3DSample.Network;
using SkinnedModel;
using Particle3DSample;
#endregion

namespace SkinningSample
{

    /// <summary>
    /// Owns its position, facing, state pair, timers and clip player, and calls into the shared
    /// GameManager, Disc, ParticleManager and NetworkManager singletons.
    /// </summary>
    class Character
    {
        /// <summary>
        /// Shared by every Character so that only one instance at a time loads a model through the
        /// shared content manager.
        /// </summary>
        static object loadLock = new object();
        /// <summary>
        /// Cooldowns and delays, all compared against milliseconds taken from GameTime.
        /// </summary>
        const float WAIT_TIME_BETWEEN_BUMPS = 1000; //milliseconds
        const float WAIT_TIME_BETWEEN_ROLLS = 300; //milliseconds
        const float WAIT_TIME_AFTER_SHOT = 1000; // Milliseconds
        const float BURN_TIME_AFTER_SHOT = 100;
        /// <summary>
        /// A local human who has held the disc this long in the HoldingDisc state throws it
        /// automatically in update.
        /// </summary>
        const float AUTO_SHOT_TIME = 2000; // milliseconds
        /// <summary>
        /// Size of the frame range arrays; each index is one animation slot, and updateState
        /// indexes them by the numeric PlayerState value.
        /// </summary>
        const int NUM_RANGES = 10;
       

        AudioEmitter ae;
        /// <summary>
        /// World units per millisecond, multiplied by elapsed milliseconds in advance.
        /// </summary>
        public float movingSpeed;
        public float rotatingSpeed;
        /// <summary>
        /// Scaled by 2.5 in the constructor, so 0.05 becomes 0.125 before any super shot reads it.
        /// </summary>
        public float shootSpeed = 0.05f;
        public float curveCapability = 1.0f;

        // Network related variables
        NetworkManager networkManager;
        /// <summary>
        /// Set by setLocalPlayer; when true, rolls, receives and super shots are reported to the
        /// network manager.
        /// </summary>
        bool sendNetworkData = false;

        /// <summary>
        /// True for WAIT_TIME_AFTER_SHOT milliseconds after registerShot; during that window update
        /// keeps turning toward shotDirection and clears the burn effect.
        /// </summary>
        bool afterShot = false;
        float timeSinceShot = 0.0f;
        /// <summary>
        /// Stored with Y negated by registerShot, so it matches the sign that changeDirection
        /// expects.
        /// </summary>
        public Vector2 shotDirection;

        // Initial values
        public Vector2 initialPosition;
        public Vector2 initialDirection;

        // Behaviours
        public BasicAI basicController;
        /// <summary>
        /// When false, update skips all controller input and hands the character to BasicAI via
        /// inactiveBehaviour.
        /// </summary>
        public bool active;
        public bool remotelyControlled;
        public bool playerControlled;
        public NetworkPlayerData ownPlayerData;

        public bool AIControlled;
        public AICharacter AIController;
        public CharacterInputManager inputManager;

        NetworkCharacterController networkController;

        /// <summary>
        /// Requested state, written by setState and nextState; animationState trails it until
        /// updateState starts the matching clip.
        /// </summary>
        public PlayerState currentState;
        /// <summary>
        /// State whose clip is actually playing; it changes only in updateState, roll, nextState
        /// and the bump override.
        /// </summary>
        public PlayerState animationState;
        public bool receivingDisc = false;
        public int playerNumber;

        /// <summary>
        /// Clamp box as [minX, maxX, minZ, maxZ], with Z stored as the Y of 2D positions; player 0
        /// keeps X at or below -10 and player 1 at or above 10.
        /// </summary>
        public float[] moveLimits;

        /// <summary>
        /// Model-space correction (scale, rotation, translation) applied before the world rotation
        /// and translation in update.
        /// </summary>
        public Matrix offsetTransforms;
        public bool holding_disc;
        public float radius = 10;

        // Hand adjustment tr
        public Vector3 offsetTranslation = new Vector3(0, 0, 0);
        
        public ClipPlayer clipPlayer;

        // Timing info
        TimeSpan lastBumpTime;
        TimeSpan lastRollTime;
        TimeSpan receiveTime;
        TimeSpan totalTime;

        public Model model;

        // Animation ranges
        public int[] rangeStarts;
        public int[] rangeEnds;
        /// <summary>
        /// End minus start of each range, filled by createRangeLengths once all ranges are set.
        /// </summary>
        int[] rangeLengths;
        public float[] rangeSpeeds;


        // Where the character is in the 3D world
       
        public Vector3 position ;
        
        // position are the coordinates in X and Z. Provided for commodity
        public Vector2 Position2D
        {
            get
            {
                // Maps world X and Z to a 2D X and Y; height (position.Y) is neither read nor
                // written by this property.
                return new Vector2(position.X, position.Z);
            }
            set
            {
                position.X = value.X;
                position.Z = value.Y;
            }
        }

        // Direction info
        public float rotationY;
        /// <summary>
        /// Unit facing vector equal to (sin rotationY, cos rotationY); changeDirection and the
        /// constructor refresh it, but setDirection does not.
        /// </summary>
        public Vector2 direction2D;

        // Bone transforms
        public Matrix charTransform;
        public Matrix handTransform;
        public Matrix handAdaptionTransform;
        /// <summary>
        /// Index into the skin transforms, looked up from the hand bone name in
        /// initializeAnimation.
        /// </summary>
        int handIndex;


        // Info for character rolling
        public Vector2 startRollPosition;
        public Vector2 endRollPosition;
        /// <summary>
        /// Milliseconds since the current roll began; updateRollPosition divides it by maxRollTime
        /// for the travel fraction.
        /// </summary>
        float rollTime;
        Vector2 rollDirection;

        /// <summary>
        /// Distance from startRollPosition to endRollPosition in world units.
        /// </summary>
        public float rollLength ;

        /// <summary>
        /// Roll duration in milliseconds after the constructor's 1.3 factor, for example 800/3 ×
        /// 1.3 ≈ 346.7 ms for the default.
        /// </summary>
        public float maxRollTime ;

        public string name;

        // Keep track of the player's name
        public string playerName;

        // Keep track of rotation and transformation offsets
        public float offsetRotationY = 0.0f;
        public float offsetRotationZ = 0.0f;
        public float scale = 1.0f;

        // verlocidad de drift
        float driftSpeed;
        Vector3 driftDirection;

        // Time in possession acumulation unit milliseconds
        float inPossesionTime = 0.0f;

        // ID de los huesos de la cadera del ogro
        public int cadera0;
        public int cadera1;

        //Constructor

        public Character(string n, int numPlayer)
        {
            // The emitter follows position each frame and is passed with the roll sound for 3D
            // playback.
            ae = new AudioEmitter();
            ae.Up = new Vector3(0, 0, -1);
            ae.Forward = Vector3.Right;

            lastBumpTime = TimeSpan.Zero;
            lastRollTime = TimeSpan.Zero;
            totalTime = TimeSpan.Zero;

            // Defaults for any name whose branch below does not override them.
            maxRollTime = 800f / 3f;
            rollLength = 58.8f;

            name = n;
            remotelyControlled = false;

            basicController = new BasicAI(this);
            active = true;
            playerNumber = numPlayer;
            string loadName = "";

            // Slots that a name branch does not assign keep start and end 0, so their lengths are
            // 0.
            rangeStarts = new int[NUM_RANGES];
            rangeEnds = new int[NUM_RANGES];

            rangeSpeeds = new float[NUM_RANGES];

            moveLimits = new float[4];

            for (int i = 0; i < NUM_RANGES; i++)
            {
                rangeSpeeds[i] = 1.0f;
            }

            string handName = "";
            

            // Player defined as Player 1 by default
            
            if (numPlayer == 0)
            {
                // Player 0 stands on the negative X side facing +X (rotationY = π/2); player 1
                // mirrors it at +61.56 facing -X.
                moveLimits[0] = GameManager.Instance.stadiumMinX;
                moveLimits[1] = -10;
                position = new Vector3(-61.56f, 0, 5.21f);
                rotationY = MathHelper.PiOver2;
   
            }
            else
            {
                moveLimits[1] = GameManager.Instance.stadiumMaxX;
                moveLimits[0] = 10;
                position = new Vector3(61.56f, 0, 5.21f);
                rotationY = -MathHelper.PiOver2;
          
            }

            // Both players share the same Z range across the whole stadium width.
            moveLimits[2] = GameManager.Instance.stadiumMinY;
            moveLimits[3] = GameManager.Instance.stadiumMaxY;

            // Saved so returnToStartingPosition and the auto shot can use the spawn point and
            // spawn facing.
            initialPosition = new Vector2(position.X, position.Z);
            // For player 0, rotationY = π/2 gives direction2D = (1, 0); for player 1 it gives (-1,
            // 0).
            direction2D = new Vector2((float)Math.Sin(rotationY), (float)Math.Cos(rotationY));
            initialDirection = direction2D;

            // Each recognised name sets its own speeds, model offsets, clip frame ranges, hand
            // adjustment matrix, hand bone and content asset name.
            if (name == "dude")
            {
                movingSpeed = 0.075f ;
                rotatingSpeed = 0.01f;
                offsetRotationZ = 0;
                scale = 0.5f;

                rangeStarts[0] = 64;
                rangeEnds[0] = 94;
                rangeStarts[1] = 2;
                rangeEnds[1] = 31;
                rangeStarts[2] = 33;
                rangeEnds[2] = 63;
                rangeStarts[3] = 186;
                rangeEnds[3] = 200;
                rangeStarts[4] = 202;
                rangeEnds[4] = 202;

                offsetTransforms = Matrix.CreateScale(scale);

                handAdaptionTransform = Matrix.CreateScale(4) * Matrix.CreateRotationZ(1.2f) * Matrix.CreateTranslation(-27.0f, 36.0f, 10.0f);
                handName = "R_Hand";
                loadName = "ogrito";
            }
            if (name == "tio")
            {
                maxRollTime = 1000f / 3f;
                rollLength = 58.8f;

                movingSpeed = 0.1f; 
                rotatingSpeed = 0.01f;
                offsetRotationZ = -MathHelper.PiOver2;
                scale = 0.39f;
                offsetRotationY = -MathHelper.PiOver2;
                offsetTranslation.X = 51.0f;
                offsetTranslation.Y = 2.7f;
                offsetTranslation.Z = 21.4f;
                // Matrices compose left to right here, so the translation is applied first and the
                // scale last.
                offsetTransforms = Matrix.CreateTranslation(offsetTranslation) * Matrix.CreateRotationZ(offsetRotationZ) * Matrix.CreateRotationY(offsetRotationY) * Matrix.CreateScale(scale);

                rangeStarts[0] = 65;
                rangeEnds[0] = 93;
                rangeStarts[1] = 1;
                rangeEnds[1] = 31;
                rangeStarts[2] = 33;
                rangeEnds[2] = 63;
                rangeStarts[3] = 96;
                rangeEnds[3] = 110;
                rangeStarts[6] = 112;
                rangeEnds[6] = 126;
                rangeStarts[4] = 132;
                rangeEnds[4] = 140;
                rangeStarts[8] = 152;
                rangeEnds[8] = 172;
                handAdaptionTransform = Matrix.CreateTranslation(Disc.Instance.OFFSET_TRANSLATION + new Vector3(0.0f, 0.0f, 1.0f)) * Matrix.CreateRotationX(MathHelper.PiOver2) * Matrix.CreateScale(2, 14, 2) * Matrix.CreateRotationZ(0.6f) * Matrix.CreateTranslation(-46.7f, 72, 21.5f);
                handName = "D_antebrazo01";
                loadName = "tioandacorre";
            }
            if (name == "tia")
            {
                maxRollTime = 800f / 3f;
                rollLength = 58.8f;

                movingSpeed = 0.124f;
                rotatingSpeed = 0.013f;
                offsetRotationZ = -MathHelper.PiOver2;
                scale = 1f;
                offsetRotationY = -MathHelper.PiOver2;
                offsetTranslation.X = 19.9f;
                offsetTranslation.Y = 2.7f;
                offsetTranslation.Z = 20.3f;
                offsetTransforms = Matrix.CreateTranslation(offsetTranslation) * Matrix.CreateRotationZ(offsetRotationZ) * Matrix.CreateRotationY(offsetRotationY) * Matrix.CreateScale(scale);
                rangeStarts[0] = 32;
                rangeEnds[0] = 61;
                rangeStarts[1] = 124;
                rangeEnds[1] = 153;
                rangeStarts[2] = 124;
                rangeEnds[2] = 153;
                rangeStarts[3] = 186;
                rangeEnds[3] = 200;
                rangeStarts[4] = 202;
                rangeEnds[4] = 208;
                rangeStarts[6] = 220;
                rangeEnds[6] = 229;
                // Slot 7 reuses the slot 4 frames for this model.
                rangeStarts[7] = rangeStarts[4];
                rangeEnds[7] = rangeEnds[4];
                rangeStarts[8] = 242;
                rangeEnds[8] = 262;
                handAdaptionTransform = Matrix.CreateTranslation(Disc.Instance.OFFSET_TRANSLATION + new Vector3(0.0f, 0.0f, 1.0f)) * Matrix.CreateRotationX(MathHelper.PiOver2) * Matrix.CreateScale(2, 14, 2) * Matrix.CreateRotationZ(0.6f) * Matrix.CreateTranslation(-51.6f, 69, 6.7f);
                handName = "D_antebrazo01";
                loadName = "tiaanimacion";
            }
            if (name == "ogro")
            {
                maxRollTime = 1100f / 3f;
                rollLength = 69.933334f;

                movingSpeed = 0.062f;
                rotatingSpeed = 0.013f;
                offsetRotationZ = -0.2f;
                scale = 0.4f;
                offsetRotationY = (float)Math.PI;
                // Unlike the two branches above, this one turns the middle rotation about X, using
                // offsetRotationZ as the angle.
                offsetTransforms = Matrix.CreateTranslation(offsetTranslation) * Matrix.CreateRotationX(offsetRotationZ) * Matrix.CreateRotationY(offsetRotationY) * Matrix.CreateScale(scale);
                rangeStarts[0] = 10;
                rangeEnds[0] = 34;
                rangeStarts[1] = 42;
                rangeEnds[1] = 63;
                rangeStarts[2] = 42;
                rangeEnds[2] = 63;
                rangeStarts[3] = 100;
                rangeEnds[3] = 112;
                rangeStarts[4] = 70;
                rangeEnds[4] = 90;
                rangeStarts[6] = 120;
                rangeEnds[6] = 140;
                rangeStarts[7] = rangeStarts[4];
                rangeEnds[7] = rangeEnds[4];
                rangeStarts[8] = 160;
                rangeEnds[8] = 183;
                handAdaptionTransform = Matrix.CreateScale(2, 2, 2) * Matrix.CreateRotationY(1.2f) * Matrix.CreateTranslation(-51.6f, 90, 6.7f);
                handName = "D_antebrazo";
                loadName = "ogrito";
            }

            // Default values
            rotatingSpeed *= 2.0f;
            // Common adjustments after the name branch: turning speed doubled, slot 5 copies slot
            // 0, moving speed divided by 1.3 and roll time multiplied by 1.3.
            rangeStarts[5] = rangeStarts[0];
            rangeEnds[5] = rangeEnds[0];
            // Must run after every range, including the slot 5 copy, has been assigned, because
            // the lengths are computed only once.
            createRangeLengths();
            // Example: 0.05 × 2.5 = 0.125 per millisecond for every character.
            shootSpeed *= 2.5f;
            movingSpeed /= 1.3f;
            // Example for "tio": 1000/3 × 1.3 ≈ 433.3 ms of roll.
            maxRollTime *= 1.3f;

            // Load model
            lock (loadLock)
            {
                model = GraphicsManager.Instance.Content.Load<Model>(loadName);
            }
            // The model must be loaded before initializeAnimation, which reads model.Tag and
            // creates clipPlayer.
            GraphicsManager.Instance.initializeBones(model, playerNumber);
            initializeAnimation(handName);

            // Requests the rest state; the updateState call at the end of the constructor then
            // compares it with the playing clip's state.
            currentState = PlayerState.Rest;

            
            if ( name == "tia" || name == "tio" || name == "ogro")
            {
                // Set after initializeAnimation because clipPlayer does not exist before that
                // call.
                clipPlayer.doNotBlend = 204; 
            }

            // Runs once so animationState and the smoke flag hold a defined value before the first
            // frame.
            updateState();
        }

        // Assigns an human controller to this character

        public void assignHumanController(PlayerIndex p)
        {
            // Creates the input manager bound to this pad; local-human paths in update, roll,
            // receiveDisc and superShot dereference it.
            inputManager = new CharacterInputManager(this, p);
            // Falls back to the PlayerIndex name, for example "Player One", and uses the gamertag
            // instead when that pad has a signed-in gamer.
            playerName = "Player " + p;
            Gamer g = Gamer.SignedInGamers[p];
            if (g != null)
            {
                playerName = g.Gamertag;
            }
            playerControlled = true;
        }


        public void update(GameTime gameTime)
        {
            
            // Auto-throw: only a local human holding the disc during play accumulates possession
            // time, and receiveDisc resets it.
            if ( !AIControlled && !remotelyControlled && GameManager.Instance.currentState == GameState.inPlay && holding_disc && currentState == PlayerState.HoldingDisc)
            {
                inPossesionTime += (float)gameTime.ElapsedGameTime.TotalMilliseconds;
                if (inPossesionTime >= AUTO_SHOT_TIME)
                {

                    // Execute shot
                    LinearTrajectory lt = new LinearTrajectory(initialDirection, this, false);
                    // Thrown along the spawn facing at 60% of the trajectory's own speed, then the
                    // timer restarts.
                    lt.speed *= 0.6f;

                    GameManager.Instance.launchDisc(this, lt);
                       
                    inPossesionTime = 0.0f;

                }
            }
            // Keeps the audio emitter at the character so later 3D sounds come from the right
            // spot.
            ae.Position = position;

            // Local update

            // Get total time
            totalTime = gameTime.TotalGameTime;

            // Update clip player
            float elapsedTimeMillis = (float)gameTime.ElapsedGameTime.TotalMilliseconds;
            // The animation advances before any state logic, so clip-end handling for this frame
            // happens before the new input is read.
            clipPlayer.Update(gameTime.ElapsedGameTime, true, Matrix.Identity);

            // While casting a super shot, once the input recorder counts at least 6, a local
            // character shows the burn effect, and the network manager is flagged when sending is
            // on.
            if ( animationState == PlayerState.CastingSuperShot && IndependentInputRecorder.Instance.Acount >= 6 && !remotelyControlled)
            {
                if (sendNetworkData)
                {
                    NetworkManager.instance.burning = true;
                }

                // Picks the burn effect variant by name: 0 for any name other than "tio" (1) and
                // "tia" (2).
                int teamNum = 0;
                if (name == "tio")
                    teamNum = 1;
                else if (name == "tia")
                    teamNum = 2;

                ParticleManager.instance.burnCharacter(position,teamNum);
                ParticleManager.instance.playerBurnIntensity = 1.0f;
            }

            // While resting just after supershot, character should stop burning and stop moving slowly
            if (afterShot)
            {
                // Example: with 16 ms frames the burn clears after about 7 frames (over 100 ms)
                // and control returns after about 63 frames (over 1000 ms).
                timeSinceShot += elapsedTimeMillis;

                // Keeps turning toward the shot direction while the character cannot be
                // controlled.
                changeDirection(shotDirection, elapsedTimeMillis, rotatingSpeed);

                if (timeSinceShot > BURN_TIME_AFTER_SHOT)
                {
                    ParticleManager.instance.unBurnCharacter();
                    
                }
                if (timeSinceShot > WAIT_TIME_AFTER_SHOT)
                {
                    afterShot = false;
                    active = true;
                }
            }

            // A holder is turned back toward its spawn facing each frame, and run does not move or
            // turn it.
            if (holding_disc)
            {
                changeDirection(initialDirection, elapsedTimeMillis, rotatingSpeed);
            }

            // Turns at double speed toward the roll direction and moves along the eased roll path.
            if ( animationState == PlayerState.Rolling )
            {
                changeDirection(rollDirection, elapsedTimeMillis, rotatingSpeed * 2.0f);
                updateRollPosition(elapsedTimeMillis);
            }

            // Exactly one controller runs per frame; a local non-AI character needs inputManager
            // set, and a remote one needs networkController.
            if (active)
            {
                if (remotelyControlled == false)
                {
                    if (AIControlled == false)
                        inputManager.processInput(elapsedTimeMillis);
                    else
                        AIController.update(elapsedTimeMillis);
                }
                else
                {
                    networkController.update(gameTime);
                }
            }
            else
            {
                // An inactive character is steered by BasicAI, for example after registerShot or a
                // call to returnToStartingPosition.
                inactiveBehaviour(elapsedTimeMillis);
            }

           
            // Applies the model correction first, then the facing (rotationY + π), then the world
            // position.
            charTransform = offsetTransforms * Matrix.CreateRotationY(getRotation()) * Matrix.CreateTranslation(position) * Matrix.Identity;

            // The hand bone index comes from the model's skeleton, so it has to match handName
            // from the constructor.
            handTransform = clipPlayer.GetSkinTransforms()[handIndex];

      
            // Runs last so state requests made by this frame's controller start their clips in the
            // same frame.
            updateState();
        }

        // Called every frame the player is running
        public void run(Vector2 direction, float elapsedTimeMillis )
        {
            // Running is ignored while holding the disc or during a roll clip.
            if (!holding_disc && animationState != PlayerState.Rolling)
            {

                changeDirection(direction, elapsedTimeMillis, rotatingSpeed);

                // The first call only turns and requests Run; the character moves from the next
                // call, once currentState is already Run.
                if (currentState == PlayerState.Run)
                    advance(elapsedTimeMillis, movingSpeed);

                setState(PlayerState.Run);
            }

        }

        // Called every frame the player is not running
        public void rest()
        {
            // Player shouldn't be rested while holding the disc
           
                if (currentState != PlayerState.Rest && !holding_disc && currentState != PlayerState.Shooting)
                    setState(PlayerState.Rest);
           

        }

        /// <summary>
        /// Allows a roll only when currentState is not Rolling and more than 300 ms plus
        /// maxRollTime have passed since lastRollTime.
        /// </summary>
        public bool checkRollTime()
        {
            float elapsedTimeFromLastRollMillis = (float)(totalTime - lastRollTime).TotalMilliseconds;
            // Example with the default 346.7 ms roll: a new roll needs over 646.7 ms since the
            // last start or stop.
            if (elapsedTimeFromLastRollMillis > WAIT_TIME_BETWEEN_ROLLS + maxRollTime && currentState != PlayerState.Rolling)
                return true;
            return false;
        }

       /// <summary>
       /// Moves the character along the straight line from start to end of the roll, with the
       /// result clamped into the move limits.
       /// </summary>
       private void updateRollPosition(float elapsed)
        {
            rollTime += elapsed;
            // The fraction is capped at 1, so the character holds at the end point if the clip
            // runs longer than maxRollTime.
            float ratio = rollTime / maxRollTime;
            if (ratio > 1.0f)
                ratio = 1.0f;

            // Works on a normalised copy, so the stored rollDirection keeps its original length.
            Vector2 vec = rollDirection + Vector2.Zero;
            vec.Normalize();
            // Remote characters also turn at normal speed here, on top of the turn update makes
            // for every roll.
            if (remotelyControlled)
            {
                changeDirection(vec, elapsed, rotatingSpeed);
            }

            // Ease out (slow down at the end )
            float ratio2 = (float)Math.Sqrt(ratio);
            // The square root eases out: at 25% of the time the character has covered 50% of the
            // distance, 29.4 of 58.8 units.
            Position2D = closestInLimits(endRollPosition * ratio2 + startRollPosition * (1.0f - ratio2));
        }

        /// <summary>
        /// Starts a roll from Run or Rest when not holding the disc and the cooldown has passed;
        /// the clip is stretched to last maxRollTime.
        /// </summary>
        public void roll(Vector2 dir)
        {
           
            if (currentState == PlayerState.Run || currentState == PlayerState.Rest)
            {
                if (!holding_disc && checkRollTime())
                {
                    // Records the start time; stopRoll overwrites it, so the cooldown counts from
                    // the end of the roll.
                    lastRollTime = totalTime;
                    
                    rollDirection = dir;
                    rollTime = 0;

                    // Converts the slot 6 frame count into milliseconds at the clip's frame rate;
                    // if fps were 24, the 14 frames of "tio" would take 14 / 0.024 ≈ 583.3 ms.
                    float rollFrames = (rangeLengths[6]) / (clipPlayer.fps / 1000.0f);
                    // Clip time over roll time, for example 583.3 / 433.3 ≈ 1.35, passed to the
                    // clip player with the slot 6 frames and slot 0 as the range to follow.
                    float rollScale = rollFrames / maxRollTime;
                    clipPlayer.switchToNotLoopCritical(rangeStarts[6], rangeEnds[6],
                                    rangeStarts[0], rangeEnds[0], rollScale);
                    

                    // The end point is computed with Y negated and Y is then restored, so the
                    // stored rollDirection keeps the caller's sign, which changeDirection uses.
                    startRollPosition = Position2D;
                    rollDirection.Normalize();
                    rollDirection.Y = -rollDirection.Y;
                    endRollPosition = startRollPosition + rollDirection * rollLength;
                    rollDirection.Y = -rollDirection.Y;

                    currentState = PlayerState.Rolling;
                    animationState = PlayerState.Rolling;
                    AudioManager.getInstance().playSound3D(position, "roll", ae);

                    // Activar vibracion
                    if (inputManager != null)
                    {
                        // Rumbles for the roll's duration; only a local human has a pad to
                        // vibrate.
                        if (AIControlled == false && remotelyControlled == false)
                            inputManager.startVibration(maxRollTime, 0.5f, 0.0f);
                    }

                    // Generar paquete de datos
                    if (sendNetworkData == true)
                    {
                        // Sends the original, unnormalised direction with the start position, so
                        // the peer can replay the same roll.
                        networkManager.localStartRoll(Position2D, dir);
                    }
                }
            }
        }

        /// <summary>
        /// Ends a roll, restarts the cooldown from now and returns to Rest, or to HoldingDisc if
        /// the disc was caught meanwhile.
        /// </summary>
        void stopRoll()
        {
            lastRollTime = totalTime;
            if (currentState == PlayerState.Rolling)
            {
                currentState = PlayerState.Rest;
            }
            // This check runs after the Rolling check, so holding the disc overrides Rest even
            // when the roll was not the current state.
            if (holding_disc == true)
            {
                currentState = PlayerState.HoldingDisc;
            }
            // Both the remote controller and the outgoing network stream are told, according to
            // which role this character has.
            if (remotelyControlled == true)
            {
                networkController.stopRoll();
            }
            if (sendNetworkData == true)
            {
                networkManager.localStopRoll();
            }
        }
        
        // Player character is changing its orientation, modifies direction2D and rotY
        public void changeDirection(Vector2 new_direction, float elapsedTimeMillis, float speed)
        {
            // Rotation
            float PI = (float)Math.PI;
            // Normalising changes neither the angle below nor the sign tests.
            new_direction.Normalize();

            float newRotY;

            // atan plus π when X is negative gives a full-circle angle; adding π/2 then puts it in
            // (0, 2π). Example: (0, 1) gives π/2 + π/2 = π, and (1, 0) gives 0 + π/2 = π/2.
            if (new_direction.X != 0)
            {
                newRotY = (float)Math.Atan(new_direction.Y / new_direction.X);
                
            }
            else
            {
                if (new_direction.Y > 0)
                    newRotY = PI / 2;
                else
                    newRotY = -PI / 2;
            }


            if (new_direction.X < 0)
            {
                newRotY += PI;
            }

            // Default direction is Z+ and looks weird, change to X-
            newRotY += PI / 2;


            // Provide a way to give the wrong way 
            float rot1 = Math.Abs(newRotY - rotationY);
            // rot1 and rot2 are the two ways round the circle; maxRot is the shorter gap between
            // the current and target angle.
            float rot2 = Math.Abs(2.0f * PI - rot1);
            float maxRot = Math.Min(rot2, rot1);
            float[] rotIntents = new float[2];
            // Tries a step of the same size in both directions; the step is proportional to the
            // remaining gap, so turning slows as it closes. Example: a 1 rad gap, 16 ms, speed
            // 0.02 gives 0.32 rad.
            rotIntents[0] = rotationY + maxRot * elapsedTimeMillis * speed;
            rotIntents[1] = rotationY - maxRot * elapsedTimeMillis * speed;

            for (int i = 0; i < 2; i++)
            {
                // Wraps each candidate back into [0, 2π] so it can be compared with newRotY.
                if ( rotIntents[i] > 2.0f * PI )
                {
                    rotIntents[i] -= 2.0f * PI;
                }
                if ( rotIntents[i] < 0  )
                {
                    rotIntents[i] += 2.0f * PI;
                }

                // Compare with intended direction
                float rotCurrent = Math.Abs(newRotY - rotIntents[i]);
                // Shortest gap from this candidate to the target, measured either way round.
                float rotCurrent2 = 2.0f * PI - rotCurrent;
                float maxRot2 = Math.Min(rotCurrent, rotCurrent2);
                // A candidate is kept only when it ends closer than the current gap; with a zero
                // gap neither is taken and rotationY stays unchanged.
                if (maxRot2 < maxRot)
                {
                    rotationY = rotIntents[i];
                    

                }
            }

            // Rebuilds the facing vector from the new angle; for rotationY = π it is (0, -1).
            direction2D = new Vector2( (float)Math.Sin(rotationY), (float)Math.Cos(rotationY));
           
        }

        // Player character is changing its orientation, modifies direction2D and rotY
        public void setDirection(Vector2 new_direction)
        {
            // Rotation
            float PI = (float)Math.PI;
            // Uses the same angle mapping as changeDirection but snaps rotationY to it at once,
            // with no easing or wrapping step.
            float newRotY;

            if (new_direction.X != 0)
            {
                newRotY = (float)Math.Atan(new_direction.Y / new_direction.X);
                    
            }
            else
            {
                if (new_direction.Y > 0)
                    newRotY = PI / 2;
                else
                    newRotY = -PI / 2;
            }


            if (new_direction.X < 0)
            {
                newRotY += PI;
            }

            // Default direction is Z+ and looks weird, change to X-
            newRotY += PI / 2;



            // Only rotationY is written here; direction2D keeps its previous value.
            rotationY = newRotY;

           
        }


        /// <summary>
        /// Marks the character as computer-driven; update then calls AIController.update instead of
        /// reading input.
        /// </summary>
        public void setAIController(AICharacter ai)
        {
            playerName = "COM";
            AIControlled = true;
            AIController = ai;
        }

        /// <summary>
        /// Locks and priorities for requested states. During a super shot cast or a roll, only
        /// Recieving gets through. While Recieving or Shooting, other requests are dropped, but
        /// Shooting is accepted from any state except the two locked ones. Example: in Recieving,
        /// Run is ignored and Shooting replaces it.
        /// </summary>
        public void setState(PlayerState s)
        {
            if (currentState == PlayerState.CastingSuperShot)
            {
                if (s == PlayerState.Recieving)
                    currentState = s;
                return;
            }

            if (currentState == PlayerState.Rolling)
            {
                if (s == PlayerState.Recieving)
                    currentState = s;
                return;
            }

            // Player cannot recieve disc while shooting
            if (currentState != PlayerState.Recieving && currentState != PlayerState.Shooting)
            {
                currentState = s;
            }

            // Player can shoot while recieving disc, currentState should prevail
            if (s == PlayerState.Shooting)
            {
                currentState = s;
            }

        }

        public void updateState()
        {
            // A new clip starts only when the clip player is neither mid-switch nor in an
            // unstoppable clip, and the requested state differs from the playing one.
            if (!clipPlayer.isSwitching && 
                !clipPlayer.unStopable && 
                (animationState != currentState))
            {
                // Leaving the super shot cast marks the independent input recorder as finished.
                if ( currentState != PlayerState.CastingSuperShot && animationState == PlayerState.CastingSuperShot)
                    IndependentInputRecorder.Instance.finished = true;

                // Shooting, receiving and rolling play their slot once and then fall back to the
                // slot 0 range.
                if (currentState == PlayerState.Shooting)
                {
                    clipPlayer.switchToNotLoop(rangeStarts[3], rangeEnds[3], rangeStarts[0], rangeEnds[0]);
                    Disc.Instance.stopped = false;
                }
                else if (currentState == PlayerState.Recieving) // Estado de recir disco
                {
                    clipPlayer.switchToNotLoop(rangeStarts[4], rangeEnds[4], rangeStarts[0], rangeEnds[0]);
                }
                else if (currentState == PlayerState.Rolling) // Estado de rodar
                {
                    clipPlayer.switchToNotLoop(rangeStarts[6], rangeEnds[6], rangeStarts[0], rangeEnds[0]);
                }
                else
                {
                    // Every other state loops the range whose slot number equals the state's
                    // numeric value.
                    clipPlayer.switchToLoop(rangeStarts[(int)currentState], rangeEnds[(int)currentState]);
                }

                // Recording the state here is what stops this branch from restarting the same clip
                // next frame.
                animationState = currentState;
            }
            else if (clipPlayer.isSwitching && !clipPlayer.unStopable)
            {
                // During a Run or Rest transition, a bump request breaks in through the critical
                // switch instead of waiting for the blend to end.
                if (animationState == PlayerState.Run || animationState == PlayerState.Rest)
                {
                    if (currentState == PlayerState.BumpingDisc)
                    {
                        clipPlayer.switchToNotLoopCritical(rangeStarts[4], rangeEnds[4],
                            rangeStarts[0], rangeEnds[0]);
                        animationState = PlayerState.BumpingDisc;
                    }
                }
            }

            // Smoke is shown for this player only while the roll or receive clip is playing.
            if ((animationState == PlayerState.Rolling) || (animationState == PlayerState.Recieving))
            {
                ParticleManager.instance.playerSmoking[playerNumber] = true;
            }
            else
            {
                ParticleManager.instance.playerSmoking[playerNumber] = false;
            }

        }

        /// <summary>
        /// Requests the bump state at most once per 1000 ms of game time; a request turned away by
        /// setState still starts the cooldown.
        /// </summary>
        public void bumpDisc()
        {
            float elapsedTimeFromLastBumpMillis = (float)(totalTime - lastBumpTime).TotalMilliseconds;
            if (elapsedTimeFromLastBumpMillis > WAIT_TIME_BETWEEN_BUMPS)
            {
                setState(PlayerState.BumpingDisc);
                lastBumpTime = totalTime;
            }
        }

        // Advances in current direction
        public void advance(float timestep, float speed)
        {
            // Moves along direction2D: -sin(r + π) equals sin r. Example: "tio" at 0.1 / 1.3 ≈
            // 0.077 units/ms covers about 1.23 units in 16 ms; holders do not move.
            if (!holding_disc)
            {
                position.X -= (float)Math.Sin(rotationY + Math.PI) * timestep * speed;
                position.Z -= (float)Math.Cos(rotationY + Math.PI) * timestep * speed;
                checkLimits();
            }
        }

        /// <summary>
        /// Adds π to face the model the way its mesh expects; update uses this for charTransform.
        /// </summary>
        public float getRotation()
        {
            return rotationY + (float)Math.PI;
        }

        // Checks the limits

        void checkLimits()
        {

            // Clamps world X and Z into the player's half-field box.
            position.X = Math.Max(moveLimits[0], position.X);
            position.X = Math.Min(moveLimits[1], position.X);
            position.Z = Math.Max(moveLimits[2], position.Z);
            position.Z = Math.Min(moveLimits[3], position.Z);

        }

        // Check the limits provided position parameters
        public bool inOuterLimits(Vector2 discPos)
        {

            // Like inLimits, but Y may reach radius (10) units beyond either side line.
            return (discPos.X >= moveLimits[0] && discPos.X <= moveLimits[1] &&
                discPos.Y >= moveLimits[2] - radius && discPos.Y <= moveLimits[3] + radius);
        }

        /// <summary>
        /// Inclusive test against the move box; 2D Y is compared with the Z limits.
        /// </summary>
        public bool inLimits(Vector2 discPos)
        {

            return (discPos.X >= moveLimits[0] && discPos.X <= moveLimits[1] &&
                discPos.Y >= moveLimits[2] && discPos.Y <= moveLimits[3]);
        }
        
        public Vector2 closestInLimits(Vector2 pos)
        {
            // Points already inside are returned unchanged; others are clamped axis by axis to the
            // nearest point in the box.
            if (inLimits(pos))
                return pos;
            
            Vector2 r = new Vector2();

            r.X = Math.Max(moveLimits[0], pos.X);
            r.X = Math.Min(moveLimits[1], r.X);
            r.Y = Math.Max(moveLimits[2], pos.Y);
            r.Y = Math.Min(moveLimits[3], r.Y);

            return r;
        }



        /// <summary>
        /// Catch handling: resets the possession timer, clears the landing marker and disc effects,
        /// requests Recieving and notifies the controller and network.
        /// </summary>
        public void receiveDisc(bool fromNetPackage)
        {
            inPossesionTime = 0.0f;

            ParticleManager.instance.discBurning = false;

            receiveTime = totalTime;
            DiscLandingMarker.Instance.active = false;
            receivingDisc = true;
            holding_disc = true;
            // Drift speed is 0 when the disc arrives from a bump and 1 otherwise.
            if (Disc.Instance.bumping == true)
            {
                driftSpeed = 0.0f;
            }
            else
            {
                driftSpeed = 1.0f;
            }
            // Recieving gets through setState even during a roll or super shot cast.
            setState(PlayerState.Recieving);


            // A human's input recorder is reset so earlier input does not count toward this
            // possession.
            if (playerControlled)
            {
                inputManager.recorder.reset();
            }
            if (AIControlled)
            {
                AIController.receiveDisc();
            }

            // Generate a package
            if (sendNetworkData == true)
            {
                // The Position2D sent is the catch position before any later movement.
                networkManager.localReceiveDisc(Position2D);
            }

            ParticleManager.instance.discTrail = false;


            // Activar vibración
            if (AIControlled == false && remotelyControlled == false)
                inputManager.startVibration(200.0f, 0.0f, 1.0f);
            
        }

        /// <summary>
        /// Hands control to BasicAI while active is false.
        /// </summary>
        void inactiveBehaviour(float time)
        {
            basicController.update(time);
        }

       

        /// <summary>
        /// Sends BasicAI toward the spawn point and facing; this takes effect only while the
        /// character is inactive, since that is when update runs BasicAI.
        /// </summary>
        public void returnToStartingPosition()
        {
            basicController.goTo(initialPosition, initialDirection);
        }

        public void castSuperShot()
        {
            // This state blocks every request except Recieving until updateState sees it change.
            setState(PlayerState.CastingSuperShot);

            if (sendNetworkData)
            {
                NetworkManager.instance.localCastSuperShot();
            }

            if (AIControlled == true)
                AIController.castSupershot();

            // Tricky things
            if (remotelyControlled == false && AIControlled == false)
            {
                // For a local human, the shared recorder starts recording that pad's input for the
                // super shot.
                IndependentInputRecorder.Instance.autoRecord(inputManager.playerIndex);
            }

            // Test initialize particle effect
            ParticleManager.instance.active = true;

            
        }

        /// <summary>
        /// Called once a shot leaves the hand: the character drops the disc, stops taking input and
        /// plays the shot clip critically.
        /// </summary>
        public void registerShot(Vector2 shotDirection)
        {


            this.shotDirection = shotDirection;
            // Y is negated to match the sign convention changeDirection uses.
            this.shotDirection.Y = -this.shotDirection.Y;

            holding_disc = false;
            afterShot = true;
            timeSinceShot = 0.0f;

            Disc.Instance.stopped = true;
            // active stays false until update has counted WAIT_TIME_AFTER_SHOT, so BasicAI drives
            // the character meanwhile.
            active = false;
            Disc.Instance.stopped = false;

            // Uses the critical switch so the shot clip starts even if another transition is under
            // way, then returns to slot 0.
            clipPlayer.switchToNotLoopCritical(rangeStarts[3], rangeEnds[3], rangeStarts[0], rangeEnds[0]);

        }

        // Sets this player as a local player plus network

        public void setLocalPlayer(NetworkManager netMan, bool activeNetwork)
        {
            // Local characters keep a network manager for sending, with sending enabled only when
            // activeNetwork is true.
            networkManager = netMan;
            sendNetworkData = activeNetwork;
            ownPlayerData = new NetworkPlayerData();
        }

        // Sets this player as a remote player

        public void setRemotePlayer(NetworkCharacterController ncc)
        {
            // The opponent's gamertag becomes the displayed name, and update routes control
            // through the network controller.
            playerName = NetworkGameStarter.instance.opponentGamerTag;
            networkController = ncc;
            remotelyControlled = true;
            AIControlled = false;
        }

        // Forces to update uk
        public void updateOffset()
        {
            // Rebuilds the correction from the current offset fields in the same order the "tio"
            // and "tia" constructor branches use.
            offsetTransforms = Matrix.CreateTranslation(offsetTranslation) * Matrix.CreateRotationZ(offsetRotationZ) * Matrix.CreateRotationY(offsetRotationY) * Matrix.CreateScale(scale);
        }

        /// <summary>
        /// Decides what follows the clip now playing: a roll ends through stopRoll, a receive turns
        /// into HoldingDisc unless a shot was requested, and a shot returns to Rest.
        /// </summary>
        public void nextState()
        {
            if (animationState == PlayerState.Rolling)
            {
                stopRoll();
            }
            // A Shooting request made during the catch is left in place so the shot clip can start
            // next.
            if (animationState == PlayerState.Recieving)
            {
                if(currentState == PlayerState.Shooting)
                {
                    // deja que siga en shooting
                }
                else {
                     currentState = PlayerState.HoldingDisc;
                }
            }
            // Both states are reset together, so updateState sees no difference and does not
            // restart a clip here.
            if (animationState == PlayerState.Shooting)
            {
                currentState = PlayerState.Rest;
                animationState = PlayerState.Rest;
            }
        }

        /// <summary>
        /// True only once the bump clip has replaced Run or Rest in updateState.
        /// </summary>
        public bool isBumping()
        {
            return (animationState == PlayerState.BumpingDisc);
        }

        public bool checkSuperShot()
        {
            bool ret = false;

            // Local humans read the super shot from input. A remote player's super shot comes
            // from the peer's shot packet, through NetworkCharacterController.launchDisc. AI
            // characters always return false here.
            if (remotelyControlled == false && AIControlled == false)
            {
                ret = inputManager.SuperShot();
            }

            return ret;
        }

        /// <summary>
        /// Needs inputManager, so it applies only to a character with a human controller.
        /// </summary>
        public void superShot()
        {
            DiscLandingMarker.Instance.active = false;
            this.inputManager.executeSuperShot();
        }

        // Animation loading related values
        private void initializeAnimation(string handName)
        {
            // The skinning data attached to the model supplies the clips and the bone name to
            // index map.
            SkinningData skinningData = model.Tag as SkinningData;
            if (skinningData == null)
                throw new InvalidOperationException("This model does not contain a SkinningData tag.");

            clipPlayer = new ClipPlayer(this, skinningData, 24);

            // Load original animation
            AnimationClip originalClip = skinningData.AnimationClips["Take 001"];
            // Starts looping the slot 0 range of the model's single clip so the character is
            // animated from the first frame.
            clipPlayer.play(originalClip, rangeStarts[0], rangeEnds[0],true);

            // The hand bone name set by the name branch must exist in this model's skeleton.
            handIndex = clipPlayer.skinData.BoneIndices[handName];

            // Only "ogro" also stores the indices of the two bones looked up by these names.
            if (name == "ogro")
            {

                cadera0 = clipPlayer.skinData.BoneIndices["D_femur"];
                cadera1 = clipPlayer.skinData.BoneIndices["Iz_femur"];
            }
        }

        private void createRangeLengths()
        {
            rangeLengths = new int[NUM_RANGES];
            for (int i = 0; i < NUM_RANGES; i++)
            {
                // Length is end minus start; for example 126 - 112 = 14 frames for slot 6 of
                // "tio", and 0 for unassigned slots.
                rangeLengths[i] = rangeEnds[i] - rangeStarts[i];
            }
        }

        // Different super shots

        public DiscTrajectory buildPlayerSupershot()
        {
            DiscTrajectory t = null;
            // Picks the super shot trajectory by character name; any other name gets null.
            switch (name)
            {
                case "tia":
                    {
                        // Tests which side of the field centre (2D Y = 0) the shooter stands on.
                        bool up = Position2D.Y > 0;
                        CurveParameters p = new CurveParameters();
                        if (up)
                        {
                            // Aims halfway between the spawn facing and the side line the shooter
                            // is nearer to.
                            p.direction = new Vector2(0, 1.0f) * 0.5f + initialDirection * 0.5f;
                        }
                        else
                        {
                            p.direction = new Vector2(0, -1.0f) * 0.5f + initialDirection * 0.5f;
                        }
                        p.radius = 20;
                        // The curl side flips with both the field half and the player number, so
                        // the two players curl in mirror image.
                        if (up)
                        {
                            p.right = (playerNumber == 0) ? true : false;
                        }
                        else
                        {
                            p.right = (playerNumber == 1) ? true : false;
                        }

                        // Spiral at twice the base shot speed, 0.25 per ms after the constructor
                        // scaling.
                        t = new SpiralTrajectory(Position2D, shootSpeed * 2.0f, p, this, 0.1f);
                        break;
                    }
                case "ogro":

                    // Uses a fresh random number from the shared generator and whether this is
                    // player 0.
                    t = new GermanSuperShotTrajectory( Position2D,
                        initialDirection, shootSpeed * 1.5f, GameManager.ran.Next(), playerNumber == 0);
                    break;

                case "tio":

                    // Straight from the spawn facing at the base shot speed, with the player 0
                    // flag.
                    t = new SpanishSuperShotTrajectory(Position2D,
                        initialDirection, shootSpeed, playerNumber == 0);
                    break;
            }
            return t;
        }
    }
}
