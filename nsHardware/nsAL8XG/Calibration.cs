using System;
using nsNorriRix.nsHardware.SupportHW;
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

		/// <summary>
		/// Address of the calibration table in the user EEPROM: a word with the number of input
		/// ranges, then one record per range of 17 little-endian words: the input range, then the
		/// Gain, StepGain, In_Offset and AD_Offset of ChanA, ChanB, InterleaveChanA and
		/// InterleaveChanB.
		/// </summary>
		private const int CAL_TABLE = 16;
		private const int CAL_RECORD = 34;

		/// <summary>
		/// Reads the calibration table from the user EEPROM. A never written location gives a
		/// table without input ranges and sets DefaultedCalibration.
		/// </summary>
		public Calibration_Data(EEPROM_24xx64 eeprom)
		{
			byte[] data = eeprom.Data;
			try
			{
				int count = GetRomUShort(CAL_TABLE, data);
				InputRanges = new int[count];
				ChanA = new Calibration[count];
				ChanB = new Calibration[count];
				InterleaveChanA = new Calibration[count];
				InterleaveChanB = new Calibration[count];
				for (int i = 0; i < count; i++)
				{
					int address = CAL_TABLE + 2 + i * CAL_RECORD;
					InputRanges[i] = GetRomUShort(address, data);
					ChanA[i] = GetRomCalibration(address + 2, data);
					ChanB[i] = GetRomCalibration(address + 10, data);
					InterleaveChanA[i] = GetRomCalibration(address + 18, data);
					InterleaveChanB[i] = GetRomCalibration(address + 26, data);
				}
			}
			catch (ApplicationException)
			{
				InputRanges = new int[0];
				DefaultedCalibration = true;
			}
		}

		private Calibration GetRomCalibration(int address, byte[] data)
		{
			return new Calibration(GetRomUShort(address, data), GetRomUShort(address + 2, data),
				GetRomUShort(address + 4, data), GetRomUShort(address + 6, data));
		}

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
