/*
 * Tests fix the behaviour of a ring of notes and of a signed step between two ring indices.
 * CircularArrayList is walked from a current index with wraparound, and it reports each note's
 * signed distance from the window's middle. ZeroMidCircularHandler.GetStep picks the shorter way
 * round, bounded by a length held in static state.
 */
using System.Collections.Generic;
using BRINEVO;
using Xunit;

namespace WindNote.Tests
{
    public class CarouselTests
    {
        [Fact]
        public void WindowWalkWrapsPastTheEndAndCountsSideDistances()
        {
            // 13 notes, an 11-note window around index 1: ReLayout starts the walk one before the left
            // edge, at 1 - 5 - 1 wrapped to 8.
            CircularArrayList list = new CircularArrayList(13);
            for (int i = 0; i < 13; i++)
            {
                list.Add(i);
            }
            // MoveNext returns 9 first, so the walk begins after the current index.
            list.SetCurrentIdx(8);
            list.SetSideDisToMidIndex(11);

            List<int> walked = new List<int>();
            List<int> distances = new List<int>();
            int midIdx = -1;
            for (int i = 0; i < 11; i++)
            {
                // The distance is read before MoveNext, so it belongs to the note that MoveNext
                // then returns.
                int dis = list.GetSideDisToMidIndex();
                walked.Add((int)list.MoveNext());
                distances.Add(dis);
                if (dis == 0)
                {
                    // After MoveNext, GetCurrentIdx is the index of the note just returned, here
                    // 1.
                    midIdx = list.GetCurrentIdx();
                }
            }

            Assert.Equal(new[] { 9, 10, 11, 12, 0, 1, 2, 3, 4, 5, 6 }, walked);
            Assert.Equal(new[] { -5, -4, -3, -2, -1, 0, 1, 2, 3, 4, 5 }, distances);
            Assert.Equal(1, midIdx);
            // The notes outside the window follow.
            Assert.Equal(7, list.MoveNext());
            Assert.Equal(8, list.MoveNext());
        }

        [Fact]
        public void WalkOfASingleNoteStartsAtTheEnd()
        {
            // With one note ReLayout's start index is 1 + (-1 % 1) = 1, past the end.
            CircularArrayList list = new CircularArrayList(1);
            list.Add("only");
            // Index 1 is past the end, so the first MoveNext wraps to note 0.
            list.SetCurrentIdx(1);
            list.SetSideDisToMidIndex(1);

            Assert.Equal(0, list.GetSideDisToMidIndex());
            Assert.Equal("only", list.MoveNext());
            Assert.Equal(0, list.GetCurrentIdx());
        }

        [Fact]
        public void StepTakesTheShorterWayRound()
        {
            // SetLength sets static state, so each test sets the length itself rather than relying
            // on order.
            ZeroMidCircularHandler.SetLength(11);

            Assert.Equal(3, ZeroMidCircularHandler.GetStep(0, 3, 13));
            Assert.Equal(-3, ZeroMidCircularHandler.GetStep(5, 2, 13));
            // From 12 to 1 in 13 is 2 forward (12, 0, 1) against 11 back.
            Assert.Equal(2, ZeroMidCircularHandler.GetStep(12, 1, 13));
            Assert.Equal(-2, ZeroMidCircularHandler.GetStep(1, 12, 13));
            // Halfway round either way counts forward.
            Assert.Equal(2, ZeroMidCircularHandler.GetStep(0, 2, 4));
        }

        [Fact]
        public void StepIsBoundToHalfTheWindow()
        {
            ZeroMidCircularHandler.SetLength(11);
            // Length 11 caps the step at 5. Going 0 to 6 forward is 6 and is held to 5, and 0 to
            // 13 is 7 back and is held to -5.
            Assert.Equal(5, ZeroMidCircularHandler.GetStep(0, 6, 20));
            Assert.Equal(-5, ZeroMidCircularHandler.GetStep(0, 13, 20));
        }
    }
}
