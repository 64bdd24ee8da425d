using System;
namespace nsNorriRix.nsHardware.nsAL8XG
{
	public struct Calibration
	{
		public ushort Gain, StepGain, In_Offset, AD_Offset;
		public Calibration(ushort gain, ushort stepgain, ushort inoffset, ushort adoffset)
		{
			Gain = gain;
			StepGain = stepgain;
			In_Offset = inoffset;
			AD_Offset = adoffset;
		}
	}

	public class Calibration_Data
	{
		public int[] InputRanges;
		public Calibration[] ChanA;
		public Calibration[] ChanB;
		/// <summary>
		/// The interleave arrays are indexed in parallel with InputRanges; all arrays must be as
		/// long as InputRanges.
		/// </summary>
		public Calibration[] InterleaveChanA;
		public Calibration[] InterleaveChanB;

		public bool DefaultedCalibration;
		public Calibration GetChanA(int InputRange)
		{
			for (int i = 0; i < InputRanges.Length; i++)
				if (InputRange == InputRanges[i])
					return ChanA[i];

			// A range not in InputRanges throws rather than falling back to a default.
			throw new ApplicationException("Invalid InputRange");
			}

		public Calibration GetChanB(int InputRange)
		{
			for (int i = 0; i < InputRanges.Length; i++)
				if (InputRange == InputRanges[i])
					return ChanB[i];

			throw new ApplicationException("Invalid InputRange");
			}

		public Calibration GetInterleaveChanA(int InputRange)
		{
			for (int i = 0; i < InputRanges.Length; i++)
				if (InputRange == InputRanges[i])
					return InterleaveChanA[i];

			throw new ApplicationException("Invalid InputRange");
			}

		public Calibration GetInterleaveChanB(int InputRange)
		{
			for (int i = 0; i < InputRanges.Length; i++)
				if (InputRange == InputRanges[i])
					return InterleaveChanB[i];

			throw new ApplicationException("Invalid InputRange");
			}

		private ushort GetRomUShort(int address, byte[] data)
		{
			// Reads a little-endian 16-bit value; 0xFFFF means the location was never written, so
			// it is rejected.
			ushort val=(ushort)((data[address]) + (data[address+1]<<8));
			if (val==0xFFFF)
				throw new ApplicationException("Invalid Calibration Value at address " + address.ToString());
			return val;
			}
		}
}
