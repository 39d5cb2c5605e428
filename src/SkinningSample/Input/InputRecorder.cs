/*
 * Keeps a 64-entry ring buffer of quantised stick directions and button states, one entry per
 * record call, and reads back the most recent distinct changes. record turns the stick vector into
 * one of eight directions or neutral. lastNDirections and lastNButtons walk backward from the
 * newest entry and collapse repeats. reset and restart both clear every slot to N and set next to
 * 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace SkinningSample.Input
{
    class InputRecorder
    {

        private const int bufferSize = 64;

        private InputState8D[] directionStates;
        InputStateButtons[] buttonStates;

        /// <summary>
        /// Slot the next record writes; the newest entry is at next - 1, and the oldest is at next.
        /// </summary>
        int next;


        public InputRecorder()
        {
            directionStates = new InputState8D[bufferSize];
            buttonStates = new InputStateButtons[bufferSize];

            for (int i = 0; i < bufferSize; i++)
            {
                directionStates[i] = InputState8D.N;
                buttonStates[i] = InputStateButtons.N;
            }
            next = 0;
        }

        public void reset()
        {
            for (int i = 0; i < bufferSize; i++)
            {
                directionStates[i] = InputState8D.N;
                buttonStates[i] = InputStateButtons.N;
            }
            next = 0;
        }
        public void restart()
        {
            for (int i = 0; i < bufferSize; i++)
            {
                directionStates[i] = InputState8D.N;
                buttonStates[i] = InputStateButtons.N;
            }
            next = 0;
        }
        public void record(Vector2 input, bool A, bool B)
        {
            InputStateButtons buttons = InputStateButtons.N;
            InputState8D state = InputState8D.N;
            // Sticks shorter than 0.2 count as neutral.
            if (input.Length() > 0.2f)
            {
                input.Normalize();
                // Atan2 gives -pi to pi, with +X as forward and +Y as up. Each sector is about
                // 0.785 rad wide and centred on a multiple of pi/4, so (0.7, 0.7) gives 0.785,
                // which is UF. Together the ranges cover every angle.
                float angle = (float)Math.Atan2(input.Y, input.X);

                /* F, UF, UP, UB, B, DB, D, DF*/
                if (angle > -0.39f && angle <= 0.39f)
                {
                    state = InputState8D.F; /* F */
                }
                else if (angle > 0.39f && angle <= 1.18f)
                {
                    state = InputState8D.UF;  /* UF */
                }
                else if (angle > 1.18f && angle <= 1.96f)
                {
                    state = InputState8D.U; /* U */
                }
                else if (angle > 1.96f && angle <= 2.75f)
                {
                    state = InputState8D.UB;  /* UB */
                }
                else if (angle > 2.75f || angle <= -2.75f)
                {
                    state = InputState8D.B; /* B */
                }
                else if (angle > -2.75 && angle <= -1.96f)
                {
                    state = InputState8D.DB; /* DB */
                }
                else if (angle > -1.96 && angle <= -1.18f)
                {
                    state = InputState8D.D; /* D */
                }
                else if (angle > -1.18 && angle <= -0.39f)
                {
                    state = InputState8D.DF; /* DF */
                }

            }
            else
            {
                state = InputState8D.N;
            }
            if (A)
            {
                buttons = InputStateButtons.A;
            }
            // With both buttons held, B is stored, since it is assigned last.
            if (B)
            {
                buttons = InputStateButtons.B;
            }

            directionStates[next] = state;
            buttonStates[next] = buttons;
            // After 64 records the oldest slot is overwritten.
            next++;
            if (next == bufferSize)
            {
                next = 0;
            }
        }

        /// <summary>
        /// Unrolls the ring so the oldest entry lands at index 0: with next = 10, slot 10 goes to
        /// index 0 and slot 9 to index 63.
        /// </summary>
        private void reorder()
        {
            InputState8D[] reorderedDirections = new InputState8D[bufferSize];
            InputStateButtons[] reorderedButtons = new InputStateButtons[bufferSize];
            for (int i = 0; i < bufferSize; ++i)
            {
                reorderedButtons[i] = buttonStates[(i + next) % bufferSize];
                reorderedDirections[i] = directionStates[(i + next) % bufferSize];
            }
            directionStates = reorderedDirections;
            buttonStates = reorderedButtons;
            next = 0;
        }

        /// <summary>
        /// Seeds the list with N, so a newest run of N is skipped. The walk adds only changes and
        /// stops after n of them or when it reaches next, so the oldest slot is never read. With
        /// newest entries D, D, DF, DF, F and n = 3, it gathers F, DF, D and returns D, DF, F, N:
        /// oldest first, and always ending with the seed.
        /// </summary>
        public List<InputState8D> lastNDirections(int n)
        {
            List<InputState8D> lst = new List<InputState8D>();
            lst.Add(InputState8D.N);

            int actual = next - 1;
            if (actual < 0)
            {
                actual += bufferSize;
            }
            while (actual != next && lst.Count < n + 1)
            {
                if (directionStates[actual] != lst[lst.Count - 1])
                {
                    lst.Add(directionStates[actual]);
                }
                actual--;
                if (actual < 0)
                {
                    actual += bufferSize;
                }
            }

            lst.Reverse();
            return lst;
        }

        /// <summary>
        /// Same walk as lastNDirections, over the button states.
        /// </summary>
        public List<InputStateButtons> lastNButtons(int n)
        {
            List<InputStateButtons> lst = new List<InputStateButtons>();
            lst.Add(InputStateButtons.N);

            int actual = next - 1;
            if (actual < 0)
            {
                actual += bufferSize;
            }
            while (actual != next && lst.Count < n + 1)
            {
                if (buttonStates[actual] != lst[lst.Count - 1])
                {
                    lst.Add(buttonStates[actual]);
                }
                actual--;
                if (actual < 0)
                {
                    actual += bufferSize;
                }
            }


            lst.Reverse();
            return lst;
        }
    }

}
