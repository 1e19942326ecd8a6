/*
 * Stores an int, a float, a long and one array element through MemShuffle's parameter types, then
 * checks that each reads back unchanged.
 */
using Xunit;

public class MemShuffleTests
{
	[Fact]
	public void ShuffledValuesReadBackWhatWasStored()
	{
		var i = new MemShuffle.ParamS_int { Value = -123456 };
		var f = new MemShuffle.ParamS_float { Value = 1.5f };
		var l = new MemShuffle.ParamS_long { Value = long.MinValue + 7 };
		// Made with length 3, so index 2 is its last element.
		var a = new MemShuffle.ParamS_int_array(3);
		a[2] = 42;
		Assert.Equal(-123456, i.Value);
		Assert.Equal(1.5f, f.Value);
		Assert.Equal(long.MinValue + 7, l.Value);
		Assert.Equal(42, a[2]);
	}
}
