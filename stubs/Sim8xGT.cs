// Plain stand-in: the DMA records and calibration words of the simulated AL8xGT boards (a
// simulated board, not the real device).
using System;
using System.Collections.Generic;

namespace nsNorriRix.nsHardware.SupportHW
{
	public partial class SimBoard
	{
		#region User EEPROM
		/// <summary>
		/// The input ranges (mV) the simulated AL8xGT is calibrated for.
		/// </summary>
		public static readonly int[] InputRanges_8xGT = { 50, 100, 200, 250, 500, 1000 };

		/// <summary>
		/// The calibration table that Calibration_Data reads (at 16 the number of ranges, then
		/// per range 17 words: the range, then Gain, StepGain, In_Offset and AD_Offset of channel
		/// A, B, interleaved A and B). The range is the code the API programs for it,
		/// (7200 / V) / 3.3; Gain is the A/D's full-scale word (mid-scale 255), StepGain the front
		/// end's gain in dB over 1000 mV, In_Offset the input offset DAC (mid-scale 2048) and
		/// AD_Offset the A/D's offset word (zero at 255), a little apart per board and channel.
		/// </summary>
		partial void FillUserEEPROM_8xGT(byte[] eeprom)
		{
			PutU16(eeprom, 16, (ushort)InputRanges_8xGT.Length);
			for (int i = 0; i < InputRanges_8xGT.Length; i++)
			{
				int at = 18 + 34 * i;
				int range = InputRanges_8xGT[i];
				PutU16(eeprom, at, (ushort)(int)((7200.0 / (range / 1000.0)) / 3.3));
				for (int c = 0; c < 4; c++)
				{
					int trim = (SerialNumber % 7) + 3 * c;
					PutU16(eeprom, at + 2 + 8 * c, (ushort)(255 + trim));
					PutU16(eeprom, at + 4 + 8 * c, (ushort)Math.Round(20 * Math.Log10(1000.0 / range)));
					PutU16(eeprom, at + 6 + 8 * c, (ushort)(2048 - trim));
					PutU16(eeprom, at + 8 + 8 * c, (ushort)(255 - trim));
				}
			}
		}
		#endregion

		#region DMA records
		/// <summary>
		/// Sample h (from the programmed acquisition start) of input c of this record: a pulse on
		/// A over the acquisition length, the same pulse inverted on B.
		/// </summary>
		int Sample8xGT(int c, int h, int length, int record)
		{
			int s = PulseSample(h, length, record, 127);
			return c == 0 ? s : -s;
		}

		/// <summary>Input c's samples on the 16-bit scale of the results.</summary>
		Func<int, int> Signal8xGT(int c, int length, int record)
		{
			return h => Sample8xGT(c, h, length, record) << 8;
		}

		/// <summary>
		/// The AL8xGT's records, one per trigger, from what the code programmed: the waveform
		/// (WDGLEN samples from WDGOFF; on every WDGNA-th record since TRIGCNT was cleared the
		/// whole acquisition, its length from ACQLEN, SAMPLERATE and INTPMODE), 2 channels as
		/// alternate A/B bytes unless SINGLE_CHAN or INTERLEAVEW select one (CHANNEL_B says
		/// which input), rounded up to 2 (4 for one channel) samples; the marker 0x004467nn
		/// (nn = record number); with PDENABLE the four followers (RSSEL banks 0..3: start
		/// FOLOFF - 1, or after the previous follower's crossing when FOLREF of bank 1/3 is 0) and
		/// the gates committed to each peak detector by the PDTRANS strobes, measured on the pulse:
		/// the first gate of a detector starts PDOFF + 1 - FOLNEGOFF after its reference (+2 from
		/// the trigger), each further gate PDOFF + 1 after the previous gate's end.
		/// </summary>
		partial void FillDMA_8xGT(byte[] data, int size)
		{
			int nch = ((Reg8(0x9D) & 0x08) != 0 || (Reg8(0xD8) & 0x08) != 0) ? 1 : 2;
			int input = (int)(Reg8(0x9D) >> 4) & 1;
			int per = nch == 1 ? 4 : 2;
			int srd = (int)Reg8(0x97) + 1;
			int intp = new int[] { 1, 2, 4, 1 }[Reg8(0x00) >> 6];
			int length = (((int)Reg32(0x8C) - 1) / srd + 1) * intp - (intp == 2 ? 27 : intp == 4 ? 63 : 0);
			int wdgoff = (int)Reg32(0x04), wdglen = (int)Reg32(0x08), every = (int)Reg8(0x0C);
			bool processing = (Reg8(0x00) & 0x02) != 0;
			int nod = (int)Bank16(6, 0x14);
			List<byte[]> gates = EnabledGates();

			for (int off = 0; off < size; )
			{
				int record = NextRecord();
				bool full = every > 0 && acquired % every == 0;
				int samples = Math.Max(4 / nch, ((full ? length : wdglen) + per - 1) / per * per);
				int first = full ? 0 : wdgoff;
				byte[] rec = new byte[samples * nch + 4 + (processing ? 16 + 20 * GateCommits.Count : 0)];
				for (int i = 0; i < samples; i++)
					for (int c = 0; c < nch; c++)
						rec[i * nch + c] = (byte)(sbyte)Sample8xGT(nch == 1 ? input : c, first + i, length, record);
				int at = samples * nch;
				PutU32(rec, at, 0x00446700u | (uint)(record & 0xFF));
				at += 4;
				if (processing)
				{
					int[] tof = new int[4];
					for (int f = 0; f < 4; f++)
					{
						int start = (int)Bank32(f, 0x14) - 1;
						byte mode = Bank(f, 0x1E);
						bool relative = (f == 1 || f == 3) && (mode & 0x01) == 0;
						tof[f] = (relative && tof[f - 1] < 0) ? -1 : Crossing(Signal8xGT(nch == 1 ? input : (mode >> 4) & 1, length, record),
							relative ? tof[f - 1] + start : start, (int)Bank32(f, 0x18), (short)Bank16(f, 0x1C),
							(mode & 0x40) != 0, (mode & 0x80) != 0);
						PutU32(rec, at, Found(tof[f]));
						at += 4;
					}
					int pd = -1, reference = 0, gateEnd = 0;
					foreach (byte[] g in gates)
					{
						bool firstGate = g[0x0F] != pd;
						if (firstGate)
						{
							pd = g[0x0F];
							reference = (int)(Reg8(0x11 + pd / 2) >> (4 * (pd % 2))) & 7;
						}
						int len = BitConverter.ToInt32(g, 0x08);
						int pdoff = BitConverter.ToInt32(g, 0x04) + 1;
						bool valid = reference == 0 || (reference <= 4 && tof[reference - 1] >= 0);
						int gateStart = firstGate ? (reference == 0 ? 2 : (valid ? tof[reference - 1] : 0)) + pdoff - nod : gateEnd + pdoff;
						gateEnd = gateStart + len;
						PutGate(rec, at, Measure(Signal8xGT(nch == 1 ? input : (g[0x0E] >> 4) & 1, length, record), gateStart,
							valid ? len : 0, BitConverter.ToInt16(g, 0x0C), (g[0x0E] & 0x01) != 0));
						at += 20;
					}
				}
				int n = Math.Min(at, size - off);
				Array.Copy(rec, 0, data, off, n);
				off += n;
			}
		}
		#endregion
	}
}
