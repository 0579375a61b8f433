using System.Collections;

namespace BRINEVO
{
    /// <summary>
    /// A list walked by a cursor that wraps past the end, with the side distance of each note in the
    /// laid-out window counted as the walk goes.
    /// </summary>
    public class CircularArrayList : ArrayList
    {
        private int currentIdx = 0;
        private int sideDisToMidIndex = 0;
        private bool isForward = true;

        public CircularArrayList(int capacity)
            : base(capacity)
        {
        }

        public void SetCurrentIdx(int idx)
        {
            currentIdx = idx;
        }

        public int GetCurrentIdx()
        {
            return currentIdx;
        }

        /// <summary>
        /// Moves the cursor one on, wrapping past the end, and returns that item.
        /// </summary>
        public object MoveNext()
        {
            currentIdx = (currentIdx + 1) % Count;
            return this[currentIdx];
        }

        /// <summary>
        /// A window of 11 notes counts -5 … 5, one of 4 counts -1 … 2.
        /// </summary>
        public void SetSideDisToMidIndex(int length)
        {
            sideDisToMidIndex = -((length - 1) / 2);
        }

        public int GetSideDisToMidIndex()
        {
            return sideDisToMidIndex++;
        }

        public void SetForwardDirection(bool forward)
        {
            isForward = forward;
        }

        public bool GetForwardDirection()
        {
            return isForward;
        }
    }
}
