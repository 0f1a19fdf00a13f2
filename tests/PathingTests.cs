/*
 * Checks that PriorityQueue hands out items from the lowest priority number up, whatever order
 * they were added in.
 */
using Xunit;

public class PathingTests
{
	[Fact]
	public void PriorityQueueDequeuesLowestPriorityFirst()
	{
		var queue = new PriorityQueue<string>();
		queue.Enqueue("far", 5);
		queue.Enqueue("near", 1);
		queue.Enqueue("middle", 3);
		Assert.Equal("near", queue.Dequeue());
		Assert.Equal("middle", queue.Dequeue());
		Assert.Equal("far", queue.Dequeue());
		Assert.Equal(0, queue.Count);
	}
}
