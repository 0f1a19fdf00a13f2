using Xunit;

public class PathingTests
{
	[Fact]
	public void PriorityQueueDequeuesLowestPriorityFirstAndKeepsInsertionOrderForTies()
	{
		var queue = new PriorityQueue<string>();
		queue.Enqueue("far", 5);
		queue.Enqueue("near", 1);
		queue.Enqueue("middle", 3);
		queue.Enqueue("near2", 1);
		Assert.Equal("near", queue.Dequeue());
		Assert.Equal("near2", queue.Dequeue());
		Assert.Equal("middle", queue.Dequeue());
		Assert.Equal("far", queue.Dequeue());
		Assert.Equal(0, queue.Count);
	}
}
