/*
 * Tests the generic ring buffer with ASCII byte strings. Counted reads must return data in order
 * across the wrap, and a start/end pattern dequeue must return nothing until the end pattern is
 * queued. Data that would fill every slot is refused, and Read must reach across the wrap.
 */
using System;
using System.Linq;
using System.Text;
using CommunicationCommon;
using Xunit;

namespace A1207.Tests
{
    public class CircularQueueTests
    {
        private static byte[] Bytes(string text) => Encoding.ASCII.GetBytes(text);

        [Fact]
        public void DataWrappingPastTheEndComesOutInOrder()
        {
            // With capacity 8, "abcdef" fills slots 0..5. Taking 5 leaves only 'f', in slot 5.
            var queue = new CircularQueue<byte>(8);
            queue.Enqueue(Bytes("abcdef"));
            Assert.Equal(Bytes("abcde"), queue.Dequeue(5));

            // "ghijk" fills slots 6, 7, 0, 1 and 2, wrapping past the end, so 6 elements are
            // queued.
            queue.Enqueue(Bytes("ghijk"));

            Assert.Equal(6, queue.Used());
            Assert.Equal(Bytes("fghijk"), queue.Dequeue(6));
            Assert.True(queue.IsEmpty());
        }

        [Fact]
        public void FrameSplitOverTwoEnqueuesWaitsForItsEnd()
        {
            var queue = new CircularQueue<byte>(16);
            queue.Enqueue(Bytes("Start12"));
            // "Start12" has the start pattern but no "!", so nothing is returned and nothing is
            // removed.
            Assert.Null(queue.Dequeue(Bytes("Start"), Bytes("!")));

            queue.Enqueue(Bytes("3!Sta"));

            // "3!" completes the frame. The trailing "Sta" is the beginning of the next frame.
            Assert.Equal(Bytes("Start123!"), queue.Dequeue(Bytes("Start"), Bytes("!")));
            // the next frame's beginning stays queued
            Assert.Null(queue.Dequeue(Bytes("Start"), Bytes("!")));
            // Only "Sta", 3 elements, remains after the frame is taken.
            Assert.Equal(3, queue.Used());
        }

        [Fact]
        public void PatternIsMatchedAcrossTheWrap()
        {
            var queue = new CircularQueue<byte>(10);
            queue.Enqueue(Bytes("xxxxxxx"));
            // Slots 0..6 are consumed, so the next data starts at slot 7 of 10.
            queue.Dequeue(7);

            // "Start9!" goes into slots 7, 8, 9 and then 0..3, so "Start" itself spans the wrap.
            queue.Enqueue(Bytes("Start9!"));

            Assert.Equal(Bytes("Start9!"), queue.Dequeue(Bytes("Start"), Bytes("!")));
        }

        [Fact]
        public void FullQueueRefusesData()
        {
            var queue = new CircularQueue<byte>(4);
            queue.Enqueue(Bytes("abc"));

            // Capacity 4 holds at most 3 elements, so after "abc" even two more are refused.
            Assert.False(queue.CanEnqueue(Bytes("de")));
            // The refused Enqueue throws StackOverflowException and must leave "abc" untouched, as
            // the next assert checks.
            Assert.Throws<StackOverflowException>(() => queue.Enqueue(Bytes("de")));
            Assert.Equal(Bytes("abc"), queue.Dequeue(3));
            // Filling every slot would leave the queue looking empty.
            Assert.False(new CircularQueue<byte>(4).CanEnqueue(Bytes("abcd")));
        }

        [Fact]
        public void ReadReachesPastTheWrapUpToTheLastQueuedElement()
        {
            var queue = new CircularQueue<byte>(8);
            queue.Enqueue(Bytes("abcdef"));
            queue.Dequeue(5);
            queue.Enqueue(Bytes("ghijk"));

            // "fghijk" is queued across the wrap, so offset 4 with length 2 gives "jk".
            Assert.True(queue.Read(4, 2, out byte[] tail));
            Assert.Equal(Bytes("jk"), tail);
        }
    }
}
