// Plain stand-in: the DMA records of the simulated AL1G-family boards (AL1G, AL1G_D, AL500,
// AL81G_RTG(_E), ALSASA) and of the simulated ALNanoTrap, not the real devices.
using System;

namespace nsNorriRix.nsHardware.SupportHW
{
	public partial class SimBoard
	{
		/// <summary>
		/// One record per trigger as nsAL1G.AL1G parses it: the waveform window (WDGOFF, WDGLEN;
		/// every WDGNA-th record the whole acquired buffer), the marker, the four follower words
		/// and five words per enabled gate committed with PDTRANS, the relative-threshold gate
		/// (committed past the last peak detector) last. The pulse spans the acquired buffer,
		/// whose length follows from ACQLEN, SAMPLERATE and INTPMODE; times are buffer samples.
		/// </summary>
		partial void FillDMA_1G(byte[] data, int size)
		{
			int x = (int)Reg8(0xA1) + 1;
			int y = 1 << (int)(Reg8(0x00) >> 6);
			int bufLen = (((int)Reg32(0x8C) - 1) / x + 1) * y;
			int wfOff = (int)Reg32(0x04), wfLen = (int)Reg32(0x08), fullEvery = (int)Reg16(0x0C);
			int nod = (short)Bank16(6, 0x14);
			for (int pos = 0; pos < size; )
			{
				int rec = NextRecord();
				bool full = fullEvery > 0 && acquired % fullEvery == 0;
				int first = full ? 0 : wfOff;
				int n = ((full ? bufLen : wfLen) + 3) / 4 * 4;
				for (int i = 0; i < n; i++)
					data[pos + i] = (byte)(sbyte)Sample1G(first + i, bufLen, rec);
				pos += n;
				PutU32(data, pos, 0x00441100u | (uint)(acquired & 0xFF));
				pos += 4;

				int[] tof = new int[4];
				for (int f = 0; f < 4; f++)
				{
					byte mode = Bank(f, 0x1E);
					int off = (int)Bank32(f, 0x14);
					bool chained = (f == 1 || f == 3) && (mode & 0x01) == 0;
					tof[f] = -1;
					if (!chained || tof[f - 1] >= 0)
					{
						if (chained) off += tof[f - 1];
						tof[f] = MeasurePulse(off, (int)Bank32(f, 0x18), (short)Bank16(f, 0x1C), (mode & 0x80) != 0, bufLen, rec)[(mode & 0x40) != 0 ? 4 : 5];
					}
					PutU32(data, pos, Found(tof[f]));
					pos += 4;
				}

				ushort[] rise = new ushort[128], fall = new ushort[128];
				int table = 0, lastPD = -1, lastStart = 0, lastLen = 0;
				foreach (byte[] c in GateCommits)
				{
					int pd = c[0x0F];
					if (pd == 143 && table < 128)
					{	// the relative-threshold table, entry by entry
						rise[table] = BitConverter.ToUInt16(c, 0x08);
						fall[table++] = BitConverter.ToUInt16(c, 0x04);
					}
					if ((c[0x0E] & 0x02) == 0 || pd > NumPeakDetectors)
						continue;
					bool rtg = pd == NumPeakDetectors;
					int len = BitConverter.ToInt32(c, 0x08);
					int start = BitConverter.ToInt32(c, 0x04) + 1;
					if (pd != lastPD)
					{
						int r = pd < 6 ? (c[0x11 + pd / 2] >> (4 * (pd % 2))) & 7 : (pd == 6 ? c[0x14] & 7 : c[0x14] >> 4 & 7)
;
						if (r >= 1 && r <= 4)
							start += tof[r - 1] >= 0 ? tof[r - 1] : (int)Bank32(r - 1, 0x14);
						start -= nod;
					}
					else
						start += lastStart + lastLen;
					lastPD = pd; lastStart = start; lastLen = len;
					int[] m = MeasurePulse(start, len, BitConverter.ToInt16(c, 0x0C), (c[0x0E] & 0x01) != 0, bufLen, rec);
					if (rtg)
						RelativeThreshold1G(m, start, len, (c[0x0E] & 0x01) != 0, bufLen, rec, rise, fall);
					PutGate(data, pos, m);
					pos += 20;
				}
			}
		}

		static int Sample1G(int index, int bufLen, int rec)
		{
			return index < 0 || index >= bufLen ? 0 : PulseSample(index, bufLen, rec, 127);
		}

		/// <summary>
		/// The crossings of a relative-threshold gate, in place of Measure's: at the table entries
		/// of its peak amplitude (rising at the rise entry, falling after the peak when the pulse
		/// has dropped the fall entry below it), reported the gate length plus 5 samples late.
		/// </summary>
		static void RelativeThreshold1G(int[] m, int start, int len, bool abs, int bufLen, int rec, ushort[] rise, ushort[] fall)
		{
			int a = Math.Min(Math.Abs(m[0] / 256), 127);
			int[] up = MeasurePulse(start, len, (short)rise[a], abs, bufLen, rec);
			int peak = Math.Max(m[1], start);
			int[] down = MeasurePulse(peak, start + len - peak, m[0] + (short)fall[a], abs, bufLen, rec);
			m[4] = up[4] < 0 ? -1 : up[4] + len + 5;
			m[5] = down[5] < 0 ? -1 : down[5] + len + 5;
		}

		/// <summary>
		/// 16 bytes per trigger: the largest and smallest sample of the trigger's interval
		/// (INTERVALLEN + HIINTERVALLEN clocks, a pulse in it) with their times, counted in clocks
		/// from the start of the collection.
		/// </summary>
		partial void FillDMA_NanoTrap(byte[] data, int size)
		{
			long interval = Reg32(0x84) | (long)Reg8(0x88) << 32;
			int len = (int)Math.Min(interval, 1 << 27);
			for (int pos = 0; pos + 16 <= size; pos += 16)
			{
				int rec = NextRecord();
				long t0 = (acquired - 1) * interval;
				int tMax = PulseCentre(len, rec);
				int tMin = tMax > len - 1 - tMax ? 0 : len - 1;
				PutNanoTrapTime(data, pos, t0 + tMax, PulseSample(tMax, len, rec, 127));
				PutNanoTrapTime(data, pos + 8, t0 + tMin, PulseSample(tMin, len, rec, 127));
			}
		}

		static void PutNanoTrapTime(byte[] data, int pos, long time, int amplitude)
		{
			PutU32(data, pos, (uint)time);
			PutU32(data, pos + 4, (uint)(byte)(sbyte)amplitude << 24 | (uint)(time >> 32) & 0xFFFFFF);
		}
	}
}
