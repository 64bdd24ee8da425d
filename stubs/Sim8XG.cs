// Plain stand-in: the records and calibration words of the simulated AL82G/AL83G boards, not the
// real devices.
using System;
using System.Collections.Generic;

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

		#region DMA records
		/// <summary>
		/// One record per trigger, as AL8XG.ParseReturnData reads them: the waveform window
		/// (WDGOFF, WDGLEN) of the acquisition, or every WDGNA-th record the whole acquisition,
		/// rounded up to whole dwords (two channels: A and B bytes interleaved, 2 samples a dword;
		/// interleaved single channel: 4 samples a dword), the marker dword 0x004467nn (nn = trigger
		/// number), then with processing enabled the 4 follower words and 5 words per committed
		/// gate. Each record's acquisition holds one pulse (channel A positive, channel B
		/// negative) whose place and height move from record to record, scaled by the front end's
		/// step gain (AGAIN/BGAIN, dB); followers and gates report what they find in that pulse.
		/// </summary>
		partial void FillDMA_8XG(byte[] data, int size)
		{
			int channels = (Reg8(0xD8) & 0x08) != 0 ? 1 : 2;		// INTERLEAVEW
			int perDWord = 4 / channels;
			int sr = (int)Reg8(0x97) + 1;							// SAMPLERATE
			int mode = (int)(Reg8(0x00) >> 6);						// INTPMODE
			int ipf = mode == 1 ? 2 : mode == 2 ? 4 : 1;
			int acqLength = (int)Reg32(0x8C) / sr * ipf - (ipf == 2 ? 27 : ipf == 4 ? 63 : 0);
			int wfOffset = (int)Reg32(0x04), wfLength = (int)Reg32(0x08), fullEvery = (int)Reg8(0x0C);
			bool processing = (Reg8(0x00) & 0x02) != 0;				// PDENABLE
			List<byte[]> gates = EnabledCommits();
			for (int off = 0; off < size; )
			{
				int record = NextRecord();
				bool full = fullEvery > 0 && acquired % fullEvery == 0;
				int start = full ? 0 : wfOffset;
				int length = full ? acqLength : wfLength;
				int bytes = (length + perDWord - 1) / perDWord * perDWord * channels;
				int recordSize = bytes + 4 + (processing ? 16 + 20 * gates.Count : 0);
				if (off + recordSize > size)
					break;
				for (int i = 0; i < bytes; i++)
					data[off + i] = (byte)Sample8XG(i % channels, start + i / channels, acqLength, record);
				off += bytes;
				PutU32(data, off, 0x00446700u | (uint)(acquired & 0xFF));
				off += 4;
				if (!processing)
					continue;
				int[] tofs = new int[4];
				for (int f = 0; f < 4; f++, off += 4)
				{
					int from = (int)Bank32(f, 0x14) - 1;
					byte folMode = Bank(f, 0x1E);
					if ((f % 2) == 1 && (folMode & 0x01) == 0)	// follows the follower before it
						from = tofs[f - 1] >= 0 ? tofs[f - 1] + from : int.MinValue;
					tofs[f] = from == int.MinValue ? -1 : Crossing(Signal8XG((folMode >> 4) & 1, acqLength, record),
						from, (int)Bank32(f, 0x18), (short)Bank16(f, 0x1C), (folMode & 0x40) != 0, (folMode & 0x80) != 0);
					PutU32(data, off, Found(tofs[f]));
				}
				int negative = (short)Bank16(6, 0x14);
				int gateStart = 0, gateEnd = 0, detector = -1;
				foreach (byte[] g in gates)
				{
					int offset = BitConverter.ToInt32(g, 0x04) + 1, glen = BitConverter.ToInt32(g, 0x08);
					int reference = (int)(Reg8(0x11 + g[0x0F] / 2) >> (4 * (g[0x0F] % 2))) & 7;	// GPRSn
					bool valid = true;
					if (g[0x0F] != detector)
					{	// the first gate of a detector: from the trigger (2 samples of pipeline
						// delay, which the API adds back to trigger gates) or a follower's crossing
						detector = g[0x0F];
						if (reference == 0)
							gateStart = offset - negative + 2;
						else
						{
							valid = tofs[reference - 1] >= 0;
							gateStart = tofs[reference - 1] + offset - negative;
						}
					}
					else
						gateStart = gateEnd + offset;
					gateEnd = gateStart + glen;
					// a gate whose follower found no crossing finds nothing
					PutGate(data, off, Measure(Signal8XG((g[0x0E] >> 4) & 1, acqLength, record), gateStart, valid ? glen : 0,
						BitConverter.ToInt16(g, 0x0C), (g[0x0E] & 0x01) != 0));
					off += 20;
				}
			}
		}

		/// <summary>
		/// Acquisition sample index of a channel (of length samples) in this record: the pulse
		/// (A positive, B negative) of 0.4 full scale times the record's height at the 1000 mV
		/// range, raised by the channel's step gain and clipped to 8 bits.
		/// </summary>
		int Sample8XG(int channel, int index, int length, int record)
		{
			int gain = (int)Reg8(channel == 0 ? 0xC0 : 0xC1) & 0x1F;
			int v = PulseSample(index, length, record, (int)Math.Round(127 * 0.4 * Math.Pow(10, gain / 20.0)));
			return Math.Max(-128, Math.Min(127, channel == 0 ? v : -v));
		}

		/// <summary>A channel's samples on the 16-bit scale of the results.</summary>
		Func<int, int> Signal8XG(int channel, int length, int record)
		{
			return i => Sample8XG(channel, i, length, record) << 8;
		}
		#endregion
	}
}
