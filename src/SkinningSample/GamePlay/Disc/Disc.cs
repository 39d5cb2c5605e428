/*
 * Tracks the single shared disc through its states and builds its world matrix, discTransform, on
 * each update. The disc flies freely along a trajectory, rides in a character's hand while
 * attached, blends from flight into the hand while being received, blends back out while being
 * shot, or makes a short random bump hop that rises and falls. Each frame update advances
 * whichever state is active using elapsed milliseconds, and checkCatch tests the first two players
 * for a catch or a bump. launch starts a throw, and networkBump and beReceivedBy let other code
 * start the same transitions from outside. The flags attached, beingReceived, beingShot and
 * bumping, together with currentTransitionTime, choose which branch update follows.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Graphics.PackedVector;
using Microsoft.Xna.Framework.Audio;
using Particle3DSample;

namespace SkinningSample.GamePlay.Disc
{
    class Disc
    {
        /// <summary>
        /// Length of a bump in milliseconds; the bump trajectory speed is dist / BUMP_TIME, so a
        /// 30-unit hop moves 0.01 units per millisecond.
        /// </summary>
        private const float BUMP_TIME = 3000; 
        
        /// <summary>
        /// Random.Next excludes its upper bound, so bump distances run from 10 to 59 before the
        /// receiver's limits clamp the target.
        /// </summary>
        private const int MIN_BUMP_DIST = 10;
        private const int MAX_BUMP_DIST = 60;

        /// <summary>
        /// Model-space offset applied first in every disc matrix, before spin, tilt, scale and
        /// placement.
        /// </summary>
        public Vector3 OFFSET_TRANSLATION;
        public const float Y_DISC_POSITION = 20f;
        public const float MIN_CATCH_DISTANCE = 10.0f;
        private const float MIN_CATCH_HEIGHT = 30f;
        public const float GRAVITY = -0.0003f;
        /// <summary>
        /// Share of the bump spent rising. At 3000 ms the disc rises for the first 1200 ms and then
        /// falls; at 0.03 units/ms it gains 36 units and then drops until the bump ends. Catches
        /// during a bump are allowed only in the falling part.
        /// </summary>
        private const float BUMP_UP_DOWN_RATIO = 0.4f;
        private AudioEmitter ae = new AudioEmitter();

        public DiscTrajectory trajectory = null;

        public Model model;
        public bool justThrown = false;
        public Character justThrownBy = null;
        private string sonidoGolpe = "Tank_Fire";

        public float rotation = 0f;
        public bool attached = false; // not to handle holding the disc, but the animation, the disc model...
        public Character attachedTo = null;
        public Vector3 position;
        public float radio = 3;
        public float rotationSpeed = 0.01f;
        public Matrix discTransform;
        /// <summary>
        /// World matrix of the free-flying disc; blendDiscTransform uses it as the flight end of
        /// each blend.
        /// </summary>
        private Matrix trajectoryTransform;
        private static Disc instance;

        public bool beingReceived = false;
        public bool beingReceivedForSuperShot = false;
        public bool beingShot = false;
        /// <summary>
        /// Blend durations in milliseconds, for catching into the hand and for releasing from it.
        /// </summary>
        public float totalRecievingTime = 300;
        public float totalShootingTime = 300;
        /// <summary>
        /// bump and networkBump set this to BUMP_TIME.
        /// </summary>
        private float totalBumpingTime = 5000;
        private float bumpingVerticalSpeed = 0.03f;
        /// <summary>
        /// Counts up from 0 while the disc is being received and counts down from totalShootingTime
        /// while it is being shot.
        /// </summary>
        public float currentTransitionTime = 0;

        private float elapsedBumpingTime = 0f;
        public bool stopped = false;
        public bool bumping = false;
        private Vector2 currentBumpingAngles;
        private Vector2 bumpingAnglesVelocities;

        private System.Random bumpRand;

        /// <summary>
        /// Maps the ground plane to 2D, with world X as X and world Z as Y; the height, position.Y,
        /// is neither read nor changed.
        /// </summary>
        public Vector2 Position2D
        {
            get
            {
                return new Vector2(position.X, position.Z);
            }
            set
            {
                position.X = value.X;
                position.Z = value.Y;
            }

        }
        /// <summary>
        /// Private, so the only instance comes from Instance.
        /// </summary>
        private Disc()
        {
            OFFSET_TRANSLATION = new Vector3();
            OFFSET_TRANSLATION.X = 2.41f;
            OFFSET_TRANSLATION.Y = 7.75f;
            OFFSET_TRANSLATION.Z = -1.0f;
            ae.Up = new Vector3(0, 0, -1);
            ae.Forward = Vector3.Right;
            bumpRand = new Random();
            reset();
        }

        /// <summary>
        /// Puts the disc back at the origin at standard height with no trajectory, and rebuilds the
        /// flight matrix so a later blend or draw has a valid source.
        /// </summary>
        public void reset()
        {
            position = new Vector3(0, Y_DISC_POSITION, 0);
            attached = false;
            beingReceived = false;
            stopped = false;
            bumping = false;
            bumpingAnglesVelocities = new Vector2();
            currentBumpingAngles = new Vector2();
            trajectory = null;
            buildNormalTrajectoryTransform();
        }

        /// <summary>
        /// The disc is created the first time this is read and shared from then on.
        /// </summary>
        public static Disc Instance
        {
            get
            {
                if (instance == null)
                    instance = new Disc();
                return instance;
            }
        }

        /// <summary>
        /// When blend is true, beingShot makes update keep the disc in the hand for half of
        /// totalShootingTime and then ease it out over the other half. justThrownBy must be copied
        /// from attachedTo before attachedTo is cleared below, because getHandTransform falls back
        /// to it during that blend.
        /// </summary>
        public void launch(DiscTrajectory t, bool blend)
        {
            position.Y = Disc.Y_DISC_POSITION; // for not setting free the disc when still being held
            trajectory = t;
            justThrown = true;
            justThrownBy = attachedTo;
            beingReceived = false;
            // Only the peer's throw can come while this side still plays the bump.
            bumping = false;
            beingShot = blend;
            currentTransitionTime = totalShootingTime;
            attached = false;
            attachedTo = null;
            ParticleManager.instance.discTrail = true;
            if (inSuperShot())
            {
                AudioManager.getInstance().playSound3D(position, "supershotlaunch", ae);
            }
            
        }
        /// <summary>
        /// Moves the disc to the trajectory's current 2D point, with X going to X and Y going to Z.
        /// In network games X is capped at the stadium maximum.
        /// </summary>
        private void updateTrajectoryPosition(float time)
        {
            trajectory.update(time);
            position.X = trajectory.currentPosition.X;
            position.Z = trajectory.currentPosition.Y;
            if (GameManager.Instance.isNetworkGame && position.X > GameManager.Instance.stadiumMaxX)
            {
                position.X = GameManager.Instance.stadiumMaxX;
            }

            // A vertical super shot drives the height from its own height value and forces the
            // spin negative; other trajectories keep the standard height unless a bump is in
            // progress, because the bump owns Y.
            if (trajectory is VerticalSuperShot)
            {
                position.Y = ((VerticalSuperShot)trajectory).height;
                rotationSpeed = -Math.Abs(rotationSpeed);

                trajectoryTransform = Matrix.CreateTranslation(OFFSET_TRANSLATION) *
                              Matrix.CreateRotationZ(rotation) *
                              Matrix.CreateRotationX(MathHelper.PiOver2) *
                              Matrix.CreateScale(0.7f, 5, 0.7f) *
                              Matrix.CreateTranslation(position) *
                              Matrix.Identity;
            }
            else
            {
                if (!bumping)
                    position.Y = Disc.Y_DISC_POSITION;
                buildNormalTrajectoryTransform();
            }
        }

        /// <summary>
        /// Composition order: offset in model space, spin about Z by rotation, tip flat with a
        /// quarter turn about X, stretch Y by 5, then move to position.
        /// </summary>
        private void buildNormalTrajectoryTransform()
        {
            trajectoryTransform = Matrix.CreateTranslation(OFFSET_TRANSLATION) *
                              Matrix.CreateRotationZ(rotation) *
                              Matrix.CreateRotationX(MathHelper.PiOver2) *
                              Matrix.CreateScale(0.7f, 5, 0.7f) *
                              Matrix.CreateTranslation(position) *
                              Matrix.Identity;
        }

        /// <summary>
        /// Elapsed time is in milliseconds, so every speed and duration in this class is per
        /// millisecond. The bump branch returns early, so none of the later state handling runs
        /// during a bump.
        /// </summary>
        public void update(GameTime gameTime)
        {
            float time = (float) gameTime.ElapsedGameTime.TotalMilliseconds; 
            
            if (bumping)
            {
                elapsedBumpingTime += time;
                // The bump ends with a ground hit once its time runs out, unless a catch is
                // already blending in, in which case that catch finishes it.
                if (elapsedBumpingTime >= totalBumpingTime && !beingReceivedForSuperShot && !beingReceived)
                {
                    GameManager.Instance.discHitGround();
                    unBump();
                    return;
                }
                else if(elapsedBumpingTime>=totalBumpingTime*BUMP_UP_DOWN_RATIO)
                {
                    position.Y -= bumpingVerticalSpeed * time;
                }
                else
                {
                    position.Y += bumpingVerticalSpeed * time;
                }
                updateTrajectoryPosition(time);
                // A catch during a bump blends toward the hand; once the blend time is reached the
                // disc attaches, and a super-shot catch also starts the catcher's super shot.
                if (beingReceived || beingReceivedForSuperShot)
                {
                    
                    currentTransitionTime += time;

                    if (currentTransitionTime >= totalRecievingTime)
                    {
                        unBump();
                        beingReceived = false;
                        attached = true;
                        if (beingReceivedForSuperShot)
                        {
                            beingReceivedForSuperShot = false;
                            attachedTo.superShot();
                        }
                    }
                    blendDiscTransform(currentTransitionTime, totalRecievingTime);
                }
                else
                {
                        discTransform = bumpTransform(time);
                }
                return;
            }
            // Free flight runs only when the disc is in no hand state; while stopped it keeps
            // spinning but stays in place.
            if (!attached && !beingReceived && !beingShot)
            {
                rotation += rotationSpeed * time;
                if (trajectory != null && !stopped)
                {
                    updateTrajectoryPosition(time);
                }
            }
            // While attached, the disc uses the carrier's hand matrices and follows the carrier on
            // the ground plane, so a later throw starts from the carrier's spot.
            if (attached)
            {
                discTransform = attachedTo.handAdaptionTransform *
                                    attachedTo.handTransform *
                                    attachedTo.charTransform;
                position.X = attachedTo.position.X;
                position.Z = attachedTo.position.Z;
            }
            else
            {
                if (!beingReceived && !beingShot)
                {
                    discTransform = trajectoryTransform;

                }
                // A receive outside a bump keeps following the trajectory while blending, so the
                // flight end of the blend keeps moving toward the catcher.
                if (beingReceived)
                {
                    updateTrajectoryPosition(time);
                    currentTransitionTime += time;

                    if (currentTransitionTime >= totalRecievingTime)
                    {
                        beingReceived = false;
                        attached = true;

                    }
                    blendDiscTransform(currentTransitionTime, totalRecievingTime);
                }
                // With totalShootingTime 300, the count runs from 300 down to 150 with the disc
                // held in the hand while the trajectory advances. From 150 to 0 the blend fraction
                // is count / 150, so at 75 the disc sits halfway between hand and flight. At 0 the
                // flags clear, and free flight takes over on the next frame.
                if (beingShot)
                {

                    if (!stopped)
                    {
                        currentTransitionTime -= time;
                        if (currentTransitionTime <= 0)
                        {
                            currentTransitionTime = 0;
                            beingShot = false;
                            attached = false;
                        }
                        if (currentTransitionTime < totalShootingTime / 2)
                        {
                            
                            blendDiscTransform(currentTransitionTime, totalShootingTime / 2);
                        }
                        else
                        {
                            discTransform = getHandTransform();
                            updateTrajectoryPosition(time);

                        }
                    }
                    else
                    {
                        discTransform = getHandTransform();
                    }
                }

            }
            ae.Position = position;
        }

        /// <summary>
        /// After launch clears attachedTo, the thrower in justThrownBy stands in, so blends out of
        /// the hand still have a hand to blend from.
        /// </summary>
        private Matrix getHandTransform()
        {
            Character c = attachedTo;
            if (attachedTo == null)
            {
                c = justThrownBy;
            }
            return c.handAdaptionTransform *
                                c.handTransform *
                                c.charTransform;
        }

        /// <summary>
        /// Only players 0 and 1 are tested, and height is ignored when measuring distance. The
        /// thrower cannot catch their own throw until they have been outside the catch radius once,
        /// which clears justThrown.
        /// </summary>
        public void checkCatch(Character[] players)
        {
            if (!attached && !beingReceived)
            {
                for (int i = 0, length=2 ;i<length ;i++)
                {
                        Vector3 distance = players[i].position - position;
                        distance.Y = 0;
                        float length2D = distance.Length();
                        if (length2D < MIN_CATCH_DISTANCE)
                        {
                            if (!justThrown && justThrownBy != players[i])
                            {
                                if (bumping)
                                {
                                    // A bumping disc can be caught only when it is lower than
                                    // MIN_CATCH_HEIGHT and already falling. checkSuperShot is
                                    // called only while no super-shot catch is already pending.
                                    if (position.Y < MIN_CATCH_HEIGHT && elapsedBumpingTime >= totalBumpingTime*BUMP_UP_DOWN_RATIO)
                                    {
                                        if (!beingReceivedForSuperShot && players[i].checkSuperShot())
                                        {
                                            beingReceivedForSuperShot = true;
                                        }
                                        else
                                        {
                                            DiscLandingMarker.Instance.active = false;
                                            beingReceived = true;
                                            players[i].receiveDisc(false);
                                        }
                                        attachedTo = players[i];
                                        justThrown = false;
                                        currentTransitionTime = 0;
                                    }
                                    
                                }
                                else if (!(trajectory is VerticalSuperShot) || ((VerticalSuperShot)trajectory).height < MIN_CATCH_HEIGHT)
                                {
                                    if (!players[i].isBumping())
                                    {
                                        beReceivedBy(players[i], false);
                                    }
                                    else
                                    {
                                        bump();
                                    }
                                }

                            }
                        }
                        else
                        {
                            if (players[i] == justThrownBy)
                            {
                                justThrown = false;
                            }
                        }
                }
            }
        }

        /// <summary>
        /// Starts a receive blend from time 0 toward p's hand and tells p to take the disc, just as
        /// a normal catch in checkCatch does.
        /// </summary>
        public void beReceivedBy(Character p, bool fromNetPackage)
        {
            attachedTo = p;
            justThrown = false;

            beingReceived = true;
            currentTransitionTime = 0;
            p.receiveDisc(false);
        }

        /// <summary>
        /// Advances the wobble angles by velocity × time and builds the flight matrix with an extra
        /// (1, 0, 1) offset, then tilts it about Z and X by the Y angle before placing it.
        /// </summary>
        private Matrix bumpTransform(float time)
        {
            currentBumpingAngles += bumpingAnglesVelocities * time;
           
            return  Matrix.CreateTranslation(OFFSET_TRANSLATION+new Vector3(1,0,1)) *
                    Matrix.CreateRotationZ(rotation) *
                    Matrix.CreateRotationX(MathHelper.PiOver2) *
                    Matrix.CreateScale(0.7f, 5, 0.7f) *
                    Matrix.CreateRotationZ(currentBumpingAngles.Y*0.03f) *
                    Matrix.CreateRotationX(currentBumpingAngles.Y) *
                    Matrix.CreateTranslation(position) *
                    Matrix.Identity;
        }

        /// <summary>
        /// Picks a random heading in [0, 2π) with a resolution of 0.00001 radians and a distance of
        /// 10 to 59 units, clamps the target with the next receiver's limits, and then recomputes
        /// the direction and distance from the clamped point.
        /// </summary>
        private void bump()
        {
            Vector2 p;
            float angle = bumpRand.Next(0, (int)(Math.PI * 100000 * 2)) / 100000f;
            float dist = bumpRand.Next(MIN_BUMP_DIST, MAX_BUMP_DIST);
            p = Position2D + new Vector2((float)Math.Cos(angle) * dist,
                                          (float)Math.Sin(angle) * dist);
            
            p = GameManager.Instance.nextReceiver.closestInLimits(p);
            Vector2 direction = p - Position2D;
            dist = direction.Length();
            direction.Normalize();

            currentBumpingAngles = new Vector2();
            elapsedBumpingTime = 0;
            bumping = true;

            //each direction takes around 1 second to full pi
            float xSpeed = (float)bumpRand.Next(50, 101) / 10000;
            float zSpeed = (float)bumpRand.Next(50, 101) / 10000;
            bumpingAnglesVelocities.X = xSpeed;
            bumpingAnglesVelocities.Y = xSpeed;


            totalBumpingTime = BUMP_TIME;

            // Covers the clamped distance in exactly BUMP_TIME ms, and the landing marker is set
            // up with the same trajectory and time.
            trajectory = new LinearTrajectory(Position2D, direction, dist / BUMP_TIME);
            DiscLandingMarker.Instance.initialize(trajectory, BUMP_TIME);

            //for network calling
            if (GameManager.Instance.isNetworkGame && Network.NetworkManager.instance.catchingNext)
            {
                Network.NetworkManager.instance.localDiscBump(Position2D, DiscLandingMarker.Instance.position);
            }
            //for AI bots catching
            if (GameManager.Instance.nextReceiver.AIControlled)
            {
                GameManager.Instance.nextReceiver.AIController.captureBump();
            }
        }

        /// <summary>
        /// Repeats bump on this side with endpoints chosen by the peer: it shows the landing marker
        /// at to, makes player 1 stop holding or receiving and go to rest, clears the hand states,
        /// and sets up a straight trajectory that reaches to in BUMP_TIME ms.
        /// </summary>
        public void networkBump(Vector2 from, Vector2 to)
        {
            DiscLandingMarker.Instance.setPosition(to);
            DiscLandingMarker.Instance.active = true;
            currentBumpingAngles = new Vector2();
            elapsedBumpingTime = 0;
            Character nc = GameManager.Instance.players[1];
            nc.holding_disc = false;
            nc.receivingDisc = false;
            nc.setState(PlayerState.Rest);
            beingReceived = false;
            beingShot = false;
            attached = false;


            bumping = true;
            totalBumpingTime = BUMP_TIME;

            //each direction takes around 1 second to full pi
            float xSpeed = (float)bumpRand.Next(50, 101) / 10000;
            float zSpeed = (float)bumpRand.Next(50, 101) / 10000;
            bumpingAnglesVelocities.X = xSpeed;
            bumpingAnglesVelocities.Y = xSpeed;

            Vector2 direction = to - from;
            float dist = direction.Length();
            direction.Normalize();
            trajectory = new LinearTrajectory(from, direction, dist / BUMP_TIME);
            
        }

        /// <summary>
        /// Ends a bump by hiding the marker and putting the disc back at standard height.
        /// </summary>
        private void unBump()
        {
            DiscLandingMarker.Instance.active = false;
            position.Y = Y_DISC_POSITION;
            bumping = false;
        }

        /// <summary>
        /// Attaches at once with no blend, and calls receiveDisc only if the character is not
        /// already holding the disc.
        /// </summary>
        public void attachTo(Character c)//cuando en el colisionador se le da a otro
        {
            attached = true;
            attachedTo = c;

            if (!attachedTo.holding_disc)
            {
                attachedTo.receiveDisc(false); //si el personaje a quien le hemos dado no tiene el disco
            }
        }

        /// <summary>
        /// The trajectory is always told about the wall hit; the sound and explosion play only when
        /// the disc is not in or moving into a hand.
        /// </summary>
        public void hitWall(bool up, float YLimit)
        {
            if(trajectory != null)
                trajectory.hitWall(up, YLimit);
            if (!beingReceived && !attached)
            {
                AudioManager.getInstance().playSound3D(position, sonidoGolpe, ae);
                Particle3DSample.ParticleManager.instance.AddExplosion(position);
            }
        }

        /// <summary>
        /// True only for the three super-shot trajectory types named here.
        /// </summary>
        public bool inSuperShot()
        {
            return (trajectory is SpanishSuperShotTrajectory || trajectory is GermanSuperShotTrajectory || trajectory is SpiralTrajectory);
        }

        /// <summary>
        /// Splits both matrices into scale, rotation and translation, lerps scale and translation,
        /// slerps rotation, and puts them back together. A fraction of 0 gives the flight matrix
        /// and 1 gives the hand matrix: at 150 of 300 ms the disc is halfway.
        /// </summary>
        private void blendDiscTransform(float blendTime, float totalTime)
        {
            Matrix handT = getHandTransform();
            float percent = (blendTime / totalTime);
            Vector3 falseScale, trueScale;
            Quaternion falseQ, trueQ;
            Vector3 falseT, trueT;
            handT.Decompose(out trueScale, out trueQ, out trueT);
            trajectoryTransform.Decompose(out falseScale, out falseQ, out falseT);

            Vector3 Tlerp = Vector3.Lerp(falseT, trueT, percent);
            Vector3 Slerp = Vector3.Lerp(falseScale, trueScale, percent);
            Quaternion Qlerp = Quaternion.Slerp(falseQ, trueQ, percent);
            
            discTransform = Matrix.CreateScale(Slerp)*
                            Matrix.CreateFromQuaternion(Qlerp)*
                            Matrix.CreateTranslation(Tlerp);
        }
    }
}
