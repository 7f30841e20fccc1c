using Xunit;

namespace MellaLor.Utilities.Tests
{
    public class UniqueConcurrentQueueTests
    {
        /// <summary>The file monitor's upload and delete queues: one entry per path, oldest first.</summary>
        [Fact]
        public void Queue_KeepsOneEntryPerKey_InEnqueueOrder()
        {
            var queue = new UniqueConcurrentQueue<string, string>();
            foreach (var path in new[] { "a", "b", "c", "d", "e", "f", "g", "h" })
                queue.Enqueue(path, path + "1");
            queue.Enqueue("a", "a2");
            Assert.Equal(8, queue.Count);

            string item;
            Assert.True(queue.TryPeek(out item));
            Assert.Equal("b1", item);
            var order = "";
            while (queue.TryDequeue(out item))
                order += item + " ";
            Assert.Equal("b1 c1 d1 e1 f1 g1 h1 a2 ", order);
            Assert.False(queue.TryPeek(out item));
        }
    }
}
