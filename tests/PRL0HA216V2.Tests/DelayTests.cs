/*
 * Checks that Delay values and seconds map both ways: an undefined Delay gives 0 seconds and an
 * unmatched count gives ThreeSecond.
 */
namespace PRL0HA216V2.Tests
{
	using Xunit;

	public class DelayTests
	{
		[Fact]
		public void DelayAndSecondsMapBothWays()
		{
			Assert.Equal(3, SDK.DelayToSecond(Delay.ThreeSecond));
			Assert.Equal(9, SDK.DelayToSecond(Delay.NineSecond));
			Assert.Equal(0, SDK.DelayToSecond((Delay)7));
			Assert.Equal(Delay.SevenSecond, SDK.SecondToDelay(7));
			Assert.Equal(Delay.ThreeSecond, SDK.SecondToDelay(12));
		}
	}
}
