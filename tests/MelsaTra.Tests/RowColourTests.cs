/*
 * Checks row background colours: pto set gives aqua even with ignition off, otherwise ignition on
 * gives green at speed 5 and yellow at 4.9.
 */
using MelsaTra.Pages.MapPages;
using Xamarin.Forms;
using Xunit;

namespace MelsaTra.Tests
{
	public class RowColourTests
	{
		[Fact]
		public void BackgroundColor_FollowsPtoThenIgnitionAndSpeed()
		{
			Assert.Equal(Color.Aqua, new decoratedClass { pto = true, ign = false, spd = 0 }.BackgroundColor);
			Assert.Equal(Color.FromHex("#5cf53d"), new decoratedClass { ign = true, spd = 5 }.BackgroundColor);
			Assert.Equal(Color.FromHex("#ffdd33"), new decoratedClass { ign = true, spd = 4.9 }.BackgroundColor);
			// Red covers a null speed with ignition on, and ignition off even at speed 50.
			Assert.Equal(Color.FromHex("#ff2a1a"), new decoratedClass { ign = true, spd = null }.BackgroundColor);
			Assert.Equal(Color.FromHex("#ff2a1a"), new decoratedClass { ign = false, spd = 50 }.BackgroundColor);
		}
	}
}
