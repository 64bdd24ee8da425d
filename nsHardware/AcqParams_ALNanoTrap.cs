/*
 * Acquisition parameters that add a 64-bit interval length, counted in 16 ns units, to the AL1G
 * set. Copies go through the copy constructor.
 */
namespace nsNorriRix
{
	namespace nsHardware
	{
		public class AcqParams_ALNanoTrap : AcqParams_AL1G
		{
			public long IntervalLength;

			public AcqParams_ALNanoTrap(nsNorriRix.nsHardware.SupportHW.IProcessingCaps pc) : base(pc)
			{
				IntervalLength = 128;
			}

			public AcqParams_ALNanoTrap(AcqParams_ALNanoTrap ap) : base(ap)
			{
				IntervalLength = ap.IntervalLength;
			}

			public void SetIntervalSeconds(double sec)
			{
				// 0.001 s gives 0.001 / 16 * 1e9 = 62500 clocks, and the cast truncates toward
				// zero.
				long clocks = (long) ((sec / 16.0)*1.0E9);
				IntervalLength = clocks;
			}

			public override object Clone()
			{
				return new AcqParams_ALNanoTrap(this);
			}
		}
	}
}
