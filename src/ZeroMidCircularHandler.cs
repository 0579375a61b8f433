namespace BRINEVO
{
    /// <summary>
    /// Turn steps of the carousel, whose middle note has side distance 0.
    /// </summary>
    public static class ZeroMidCircularHandler
    {
        private static int windowLength = 0;

        public static void SetLength(int length)
        {
            windowLength = length;
        }

        /// <summary>
        /// The signed number of places the carousel turns to bring index to into the middle from index
        /// from on a ring of count notes: the shorter way round, positive forward, at most half the window.
        /// </summary>
        public static int GetStep(int from, int to, int count)
        {
            int step = ((to - from) % count + count) % count;
            if (step > count / 2)
            {
                step -= count;
            }

            int half = windowLength / 2;
            if (step > half)
            {
                step = half;
            }
            else if (step < -half)
            {
                step = -half;
            }
            return step;
        }
    }
}
