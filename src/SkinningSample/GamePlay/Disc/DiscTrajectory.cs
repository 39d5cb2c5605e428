using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;

namespace SkinningSample.GamePlay.Disc
{
    /// <summary>
    /// base class to specify the behavior of different disc shots
    /// </summary>
    abstract class DiscTrajectory
    {
        /// <summary>
        /// position where the disc is in this instant
        /// </summary>
        public Vector2 currentPosition;

        /// <summary>
        /// vector indicating the disc initial direction
        /// </summary>
        public Vector2 initialDirection;

        /// <summary>
        /// indicates the current direction of the disc (this wont always be the initial direction)
        /// </summary>
        public Vector2 currentDirection;

        /// <summary>
        /// params: gameTime
        /// update disc position
        /// </summary>
        public abstract void update(float gameTime);
        /// <summary>
        /// params: in which wall did the disc hit, collision point 
        /// what to do if the disc hits the wall
        /// </summary>
        public abstract void hitWall(bool up, float YLimit);

        /// <summary>
        /// clone the disc - just creates a similar disc
        /// </summary>
        public abstract DiscTrajectory clone();

        /// <summary>
        /// send trajectory data over network
        /// </summary>
        public abstract void sendOverNetwork(PacketWriter pw);
        
        /// <summary>
        /// move disc to a new position
        /// </summary>
        public void simulate(float timeStep)
        {
            // Walls are checked after moving, so the position may already lie past a wall when
            // hitWall gets the clamped Y limit.
            this.update(timeStep);
            GameManager gm = GameManager.Instance;
            //collisn up
            if (currentPosition.Y > gm.stadiumMaxY - gm.discRadius)
                hitWall(true, gm.stadiumMaxY - gm.discRadius);
            //collisn down
            if (currentPosition.Y < gm.stadiumMinY + gm.discRadius)
                hitWall(false, gm.stadiumMinY + gm.discRadius);
        }

        /// <summary>
        /// gets vector invertal on Y axis
        /// </summary>
        protected Vector2 reflected(Vector2 v)
        {
            // Flips only the Y part, which matches a bounce off the horizontal walls at
            // stadiumMinY and stadiumMaxY.
            return new Vector2(v.X, -v.Y);
        }      
    }
}
