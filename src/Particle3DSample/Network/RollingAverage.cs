/*
 * Keeps a running mean of the most recent values in a fixed-size ring buffer: AddValue overwrites
 * the oldest slot and adjusts a running sum, and AverageValue divides that sum by the number of
 * slots filled so far.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;

namespace Particle3DSample.Network
{
    // class found on Microsoft page about video multiplayer games
    class RollingAverage
    {
        float[] sampleValues;
        int sampleCount;
        float valueSum;
        int currentPosition;

        public RollingAverage(int sampleCount)
        {
            sampleValues = new float[sampleCount];
        }

        public void AddValue(float newValue)
        {
            // Removing the slot's old value before adding the new one keeps valueSum equal to the
            // buffer total; slots not yet filled hold 0.
            valueSum -= sampleValues[currentPosition];
            valueSum += newValue;

            sampleValues[currentPosition] = newValue;

            currentPosition++;

            // sampleCount grows with each add until it reaches the buffer length: with length 4,
            // adding 2 and 4 gives 6 / 2 = 3, not 6 / 4.
            if (currentPosition > sampleCount)
                sampleCount = currentPosition;

            if (currentPosition >= sampleValues.Length)
            {
                currentPosition = 0;

                // resum the array in an attempt to minimise floating point errors
                valueSum = 0;

                foreach (float f in sampleValues)
                    valueSum += f;
            }
        }

        public float AverageValue
        {
            get
            {
                if (sampleCount == 0)
                    return 0;
                return valueSum / sampleCount;
            }
        }
    }
}
