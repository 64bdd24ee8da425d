/*
 * Checks with xUnit that Time, Frequency and Voltage values convert between their units and add
 * and subtract correctly.
 */
using nsNorriRix.nsAPI;
using Xunit;

namespace nsNorriRix.Tests
{
	/// <summary>
	/// Unit conversions of HWData.cs: Time, Frequency and Voltage.
	/// </summary>
	public class HWDataTests
	{
		[Fact]
		public void TimeConvertsMicrosecondsAndAddsRawCounts()
		{
			// The sum is 3.5 µs, asserted as 350000 ps_10 and 3500 ns.
			Time t = new Time(3L) + new Time(0.5);
			Assert.Equal(350000L, t.ps_10);
			Assert.Equal(3500.0, t.ns);
			Assert.Equal(3.5, t.us);
			Assert.Equal(1.5, (new Time(2L) - new Time(0.5)).us);
		}

		[Fact]
		public void FrequencyLongIsMilliHertzAndDoubleIsMegaHertz()
		{
			// A long 100 reads back as 0.1 Hz; a double 100.0 reads back as 100000000000 mHz, or
			// 0.1 GHz.
			Frequency fromLong = 100;
			Frequency fromDouble = 100.0;
			Assert.Equal(0.1, fromLong.Hz);
			Assert.Equal(100000000000L, fromDouble.mHz_long);
			Assert.Equal(0.1, fromDouble.GHz);
		}

		[Fact]
		public void VoltageConvertsBetweenUnits()
		{
			Voltage v = new Voltage(2);
			v.mV = 250;
			Assert.Equal(0.25, v.V);
			Assert.Equal(250000.0, v.uV);
		}
	}
}
