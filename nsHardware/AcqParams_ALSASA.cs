/*
 * Parameters for the SASA variant that add a data format, defaulting to 8-bit. The parameterless
 * constructor throws, so objects come from the capabilities or copy constructor, and Clone keeps
 * the subtype.
 */
using System;

namespace nsNorriRix
{
	namespace nsHardware
	{
		public class AcqParams_ALSASA : AcqParams_AL1G
		{
			public eDataFormat_ALSASA DataFormat;

			public AcqParams_ALSASA()
			{
				throw new Exception("Invalid Constructor Call for AcqParams_ALSASA");
			}

			public AcqParams_ALSASA(nsNorriRix.nsHardware.SupportHW.IProcessingCaps pc)
				: base(pc)
			{
				DataFormat = eDataFormat_ALSASA.Fmt_8Bit;
			}

			public AcqParams_ALSASA(AcqParams_ALSASA ap) : base(ap)
			{
				DataFormat = ap.DataFormat;
			}

			public override object Clone()
			{
				return new AcqParams_ALSASA(this);
			}
		}
	}
}
