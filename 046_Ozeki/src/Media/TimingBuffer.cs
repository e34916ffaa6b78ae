/*
 * Keeps up to 40 timing values in ascending order, each paired with the number of Add calls made
 * before its insertion; Init resets the fill level and counter without clearing the arrays.
 */
using System;

namespace Ozeki.Media {
    internal class TimingBuffer {
        private const int MAX_TIMINGS = 40;
        public int[] timing = new int[MAX_TIMINGS];
        public short[] counts = new short[MAX_TIMINGS];

        public int filled;
        public int curr_count;

        #region Functions
        internal void Init() {
            filled = 0;
            curr_count = 0;
        }
        internal void Add(short timing) {
            int i = 0;
            // Once the buffer is full, a value not below the largest kept one only advances the
            // counter.
            if (filled >= MAX_TIMINGS && timing >= this.timing[filled - 1]) {
                curr_count++;
                return;
            }

            // Finds the first larger entry, so equal values are placed after existing ones.
            for (i = 0; i < filled && timing >= this.timing[i]; i++) { }

            if (i < filled) {
                /* if MAX_TIMINGS entries have been filled, we save one entry swapping in the last one */
                int move_size = filled - i;
                // When the buffer is full, one fewer entry shifts, so the last one is dropped;
                // inserting at slot 0 moves 39 entries and loses entry 39.
                if (filled == MAX_TIMINGS) {
                    move_size--;
                }
                Array.Copy(this.timing, i, this.timing, i + 1, move_size);
                Array.Copy(counts, i, counts, i + 1, move_size);
            }
            this.timing[i] = timing;
            counts[i] = (short)curr_count;

            curr_count++;
            if (filled < MAX_TIMINGS) {
                filled++;
            }
        }
        #endregion
    }
}
