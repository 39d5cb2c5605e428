using System;
using Microsoft.Xna.Framework;
using GameStateManagement;
using SkinningSample.GamePlay;
using SkinningSample.GamePlay.Disc;

namespace SkinningSample
{
    /// <summary>
    /// The computer opponent. It meets the disc its opponent throws, throws it back away from him
    /// after holding it a moment, now and then bumps the disc and waits for it at the landing
    /// marker. The options screen's difficulty (0..100) sets how soon it reacts, how fast it moves
    /// and how well it aims. It steers through the character's BasicAI.
    /// </summary>
    class AICharacter
    {
        const float SLOWEST_REACTION = 600; // milliseconds, at difficulty 0
        const float FASTEST_REACTION = 100; // milliseconds, at difficulty 100
        const float SLOWEST_SPEED = 0.7f; // share of the character's own speed, at difficulty 0
        const float FASTEST_SPEED = 1.2f; // at difficulty 100
        const float WORST_AIM_ERROR = 30; // units along the goal line, at difficulty 0
        const float HOLD_TIME = 600; // milliseconds the disc is held before the throw
        const float AIM_WIDTH = 0.6f; // how far from the centre towards the wall the open side is aimed at
        const int BUMP_EVERY = 4; // every fourth disc that comes is bumped instead of caught
        const float BUMP_DISTANCE = 20; // the bump starts when the disc is this near
        const float WALK_DISTANCE = 4; // BasicAI walks to goals farther than this and slides to nearer ones
        const float PREDICTION_STEP = 16; // milliseconds
        const float PREDICTION_TIME = 3000; // milliseconds

        Character controlled;
        Character opponent;

        float reactionTime;
        float speedFactor;
        float aimError;

        float waitTime; // how long the disc has been coming towards this character
        float holdTime;
        int discsComing;
        bool bumpThis;
        bool bumpComing;
        bool casting;

        public AICharacter(Character controlled, Character opponent)
        {
            this.controlled = controlled;
            this.opponent = opponent;

            float skill = OptionsMenuScreen.difficulty / 100f;
            reactionTime = MathHelper.Lerp(SLOWEST_REACTION, FASTEST_REACTION, skill);
            speedFactor = MathHelper.Lerp(SLOWEST_SPEED, FASTEST_SPEED, skill);
            aimError = WORST_AIM_ERROR * (1 - skill);
        }

        /// <summary>
        /// Called by the character every frame it is active. Outside play it only lets the BasicAI
        /// finish where the match sends it (returnToStartingPosition).
        /// </summary>
        public void update(float elapsedMillis)
        {
            BasicAI steering = controlled.basicController;
            if (GameManager.Instance.currentState != GameState.inPlay)
            {
                steering.update(elapsedMillis);
                return;
            }

            if (controlled.holding_disc)
            {
                holdTime += elapsedMillis;
                if (holdTime >= HOLD_TIME)
                    GameManager.Instance.launchDisc(controlled, aimShot());
                return;
            }

            Disc disc = Disc.Instance;
            if (!disc.bumping)
            {
                bumpComing = false;
                casting = false;
            }
            // It stays at the landing marker while it casts.
            if (casting)
                return;

            bool discComing = GameManager.Instance.nextReceiver == controlled && disc.attachedTo == null
                && disc.trajectory != null && !disc.bumping;
            if (discComing && waitTime == 0)
                bumpThis = ++discsComing % BUMP_EVERY == 0;

            if (discComing || bumpComing)
                waitTime += elapsedMillis;
            else
                waitTime = 0;

            // Until it reacts it goes on with what it was doing.
            if (bumpComing && waitTime >= reactionTime)
                steerTo(DiscLandingMarker.Instance.position);
            else if (discComing && waitTime >= reactionTime)
                steerTo(interceptPoint(disc.trajectory));
            else if (!discComing && !bumpComing)
                steerTo(controlled.initialPosition);

            steering.update(elapsedMillis * speedFactor);

            if (discComing && bumpThis && Vector2.Distance(disc.Position2D, controlled.Position2D) < BUMP_DISTANCE)
                controlled.bumpDisc();
        }

        /// <summary>
        /// The character caught the disc: the throw follows after HOLD_TIME.
        /// </summary>
        public void receiveDisc()
        {
            holdTime = 0;
            bumpComing = false;
            casting = false;
        }

        /// <summary>
        /// The character casts at the landing marker: it stays there until the disc comes down.
        /// </summary>
        public void castSupershot()
        {
            casting = true;
        }

        /// <summary>
        /// The disc was bumped towards this character: it runs to DiscLandingMarker's position
        /// once it reacts.
        /// </summary>
        public void captureBump()
        {
            bumpComing = true;
            waitTime = 0;
        }

        /// <summary>
        /// BasicAI's goTo restarts a slide, so a near goal is only set when the BasicAI rests.
        /// </summary>
        private void steerTo(Vector2 target)
        {
            target = controlled.closestInLimits(target);
            BasicAI steering = controlled.basicController;
            if (steering.state == BasicAIState.resting || (target - controlled.Position2D).Length() > WALK_DISTANCE)
                steering.goTo(target, controlled.initialDirection);
        }

        /// <summary>
        /// Where the disc will cross the character's line (its current X), found by flying a copy
        /// of its trajectory, wall bounces included.
        /// </summary>
        private Vector2 interceptPoint(DiscTrajectory trajectory)
        {
            float x = controlled.position.X;
            float startX = Disc.Instance.position.X;
            DiscTrajectory copy = trajectory.clone();
            for (float time = 0; time < PREDICTION_TIME && (x - copy.currentPosition.X) * (x - startX) > 0; time += PREDICTION_STEP)
                copy.simulate(PREDICTION_STEP);
            return new Vector2(x, copy.currentPosition.Y);
        }

        /// <summary>
        /// A straight or a curved throw at the opponent's goal line, on the side he is not
        /// standing on, missed by up to aimError.
        /// </summary>
        private DiscTrajectory aimShot()
        {
            GameManager gm = GameManager.Instance;
            float goalX = opponent.playerNumber == 0 ? gm.stadiumMinX : gm.stadiumMaxX;
            float openZ = opponent.position.Z > 0 ? gm.stadiumMinY : gm.stadiumMaxY;
            float miss = aimError * (float)(GameManager.ran.NextDouble() * 2 - 1);
            Vector2 target = new Vector2(goalX, openZ * AIM_WIDTH + miss);

            if (GameManager.ran.Next(2) == 0)
                return curveTo(target);
            Vector2 direction = target - controlled.Position2D;
            direction.Normalize();
            return new LinearTrajectory(direction, controlled, false);
        }

        /// <summary>
        /// A curve on the circle through the character and the target whose radius is their
        /// distance, bowing towards the opponent. It is given as a player's curve command is:
        /// the direction player-relative with Y up (X mirrored for player 1), and right chosen so
        /// that CircularTrajectory takes this center (it takes the lower one when right is false).
        /// </summary>
        private DiscTrajectory curveTo(Vector2 target)
        {
            Vector2 from = controlled.Position2D;
            Vector2 chord = target - from;
            float radius = chord.Length();
            Vector2 normal = new Vector2(-chord.Y, chord.X);
            normal.Normalize();
            Vector2 middle = (from + target) / 2;
            Vector2 center = middle + normal * radius * (float)Math.Sqrt(0.75);
            if (Vector2.Distance(center, opponent.Position2D) < Vector2.Distance(2 * middle - center, opponent.Position2D))
                center = 2 * middle - center;

            Vector2 toCenter = center - from;
            Vector2 direction = new Vector2(-toCenter.Y, toCenter.X);
            if (Vector2.Dot(direction, chord) < 0)
                direction = -direction;
            direction.Normalize();

            CurveParameters curve = new CurveParameters();
            curve.radius = radius;
            curve.direction = new Vector2(controlled.playerNumber == 1 ? -direction.X : direction.X, -direction.Y);
            curve.right = center.Y >= from.Y;
            return new CircularTrajectory(from, controlled.shootSpeed, curve, controlled);
        }
    }
}
