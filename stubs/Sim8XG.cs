// Plain stand-in: the records and calibration words of the simulated AL82G/AL83G boards, not the
// real devices.
using System;

namespace nsNorriRix.nsHardware.SupportHW
{
	public partial class SimBoard
	{
		#region User EEPROM
		/// <summary>
		/// The input ranges (mV) the simulated AL82G/AL83G are calibrated for.
		/// </summary>
		public static readonly int[] InputRanges_8XG = { 50, 100, 200, 500, 1000 };

		/// <summary>
		/// The calibration table that Calibration_Data reads: at 16 the number of ranges, then per
		/// range from 18 on 17 little-endian words: the range, then Gain, StepGain, In_Offset and
		/// AD_Offset of channel A, channel B, interleaved A and interleaved B. StepGain is the
		/// front end's gain in dB over the 1000 mV range; the DAC words lie near mid-scale, a
		/// little apart per board, channel and range.
		/// </summary>
		partial void FillUserEEPROM_8XG(byte[] eeprom)
		{
			PutU16(eeprom, 16, (ushort)InputRanges_8XG.Length);
			for (int i = 0; i < InputRanges_8XG.Length; i++)
			{
				int at = 18 + 34 * i;
				int range = InputRanges_8XG[i];
				PutU16(eeprom, at, (ushort)range);
				for (int c = 0; c < 4; c++)
				{
					int trim = (SerialNumber % 7) + 3 * c + i;
					PutU16(eeprom, at + 2 + 8 * c, (ushort)(2048 + trim));
					PutU16(eeprom, at + 4 + 8 * c, (ushort)Math.Round(20 * Math.Log10(1000.0 / range)));
					PutU16(eeprom, at + 6 + 8 * c, (ushort)(2048 - trim));
					PutU16(eeprom, at + 8 + 8 * c, (ushort)(2040 + trim));
				}
			}
		}
		#endregion
	}
}
