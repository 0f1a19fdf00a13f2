/*
 * Checks that re-seeding MyRandom repeats its sequence, and that Range leaves out its upper bound.
 */
using System.Linq;
using Xunit;

public class RandomTests
{
	[Fact]
	public void TheSameSeedDrawsTheSameNumbersWithinTheirRanges()
	{
		MyRandom.Seed = 1234;
		var first = Enumerable.Range(0, 50).Select(i => MyRandom.Range(0, 6)).ToArray();
		MyRandom.Seed = 1234;
		var second = Enumerable.Range(0, 50).Select(i => MyRandom.Range(0, 6)).ToArray();
		Assert.Equal(first, second);
		Assert.All(first, n => Assert.InRange(n, 0, 5));
		// Range(0, 6) gives 0 to 5, and with this seed fifty draws hit all six values.
		Assert.Equal(6, first.Distinct().Count());
	}
}
