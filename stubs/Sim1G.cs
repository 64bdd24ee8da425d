// Plain stand-in: the DMA records of the simulated AL1G-family boards (AL1G, AL1G_D, AL500,
// AL81G_RTG(_E), ALSASA) and of the simulated ALNanoTrap, not the real devices.
using System;

namespace nsNorriRix.nsHardware.SupportHW
{
	public partial class SimBoard
	{
		/// <summary>
		/// A follower register bank (FolBanks): 0..3 = FOL1..FOL4, 6 = the negative offset delay.
		/// </summary>
		byte[] FolBank(int n)
		{
			byte[] b = new byte[12];
			for (int i = 0; i < 12; i++)
				b[i] = Bank(n, 0x14 + i);
			return b;
		}

		/// <summary>
		/// One record per trigger as nsAL1G.AL1G parses it: the waveform window (WDGOFF, WDGLEN;
		/// every WDGNA-th record the whole acquired buffer), the marker, the four follower words
		/// and five words per enabled gate committed with PDTRANS, the relative-threshold gate
		/// (committed past the last peak detector) last. The pulse spans the acquired buffer,
		/// whose length follows from ACQLEN, SAMPLERATE and INTPMODE; times are buffer samples.
		/// </summary>
		partial void FillDMA_1G(byte[] data, int size, ref bool done)
		{
			int x = (int)Reg8(0xA1) + 1;
			int y = 1 << (int)(Reg8(0x00) >> 6);
			int bufLen = (((int)Reg32(0x8C) - 1) / x + 1) * y;
			int wfOff = (int)Reg32(0x04), wfLen = (int)Reg32(0x08), fullEvery = (int)Reg16(0x0C);
			int nod = (short)U16(FolBank(6), 0);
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
				bool[] found = new bool[4];
				for (int f = 0; f < 4; f++)
				{
					byte[] b = FolBank(f);
					int off = (int)U32(b, 0);
					bool chained = (f == 1 || f == 3) && (b[10] & 0x01) == 0;
					if (!chained || found[f - 1])
					{
						if (chained) off += tof[f - 1];
						Measure1G(off, (int)U32(b, 4), (short)U16(b, 8), (b[10] & 0x80) != 0, bufLen, rec,
							(b[10] & 0x40) != 0 ? 1 : -1, null, ref tof[f], ref found[f]);
					}
					PutU32(data, pos, (found[f] ? 0x80000000u : 0) | (uint)tof[f]);
					pos += 4;
				}

				ushort[] rise = new ushort[128], fall = new ushort[128];
				int table = 0, lastPD = -1, lastStart = 0, lastLen = 0;
				foreach (byte[] c in GateCommits)
				{
					int pd = c[0x0F];
					if (pd == 143 && table < 128)
					{	// the relative-threshold table, entry by entry
						rise[table] = (ushort)U16(c, 0x08);
						fall[table++] = (ushort)U16(c, 0x04);
					}
					if ((c[0x0E] & 0x02) == 0 || pd > NumPeakDetectors)
						continue;
					bool rtg = pd == NumPeakDetectors;
					int len = (int)U32(c, 0x08);
					int start = (int)U32(c, 0x04) + 1;
					if (pd != lastPD)
					{
						int r = pd < 6 ? (c[0x11 + pd / 2] >> (4 * (pd % 2))) & 7 : (pd == 6 ? c[0x15] & 7 : c[0x14] >> 4 & 7);
						if (r >= 1 && r <= 4)
							start += found[r - 1] ? tof[r - 1] : (int)U32(FolBank(r - 1), 0);
						start -= nod;
					}
					else
						start += lastStart + lastLen;
					lastPD = pd; lastStart = start; lastLen = len;
					uint[] w = GateWords1G(start, len, (short)U16(c, 0x0C), (c[0x0E] & 0x01) != 0, bufLen, rec,
						rtg ? new ushort[][] { rise, fall } : null);
					for (int k = 0; k < 5; k++)
						PutU32(data, pos + 4 * k, w[k]);
					pos += 20;
				}
			}
			done = true;
		}

		static int Sample1G(int index, int bufLen, int rec)
		{
			return index < 0 || index >= bufLen ? 0 : PulseSample(index, bufLen, rec, 127);
		}

		/// <summary>
		/// The five words of a gate: PPA/NPA, then found bit and buffer sample of the positive and
		/// negative peak, the rising and the falling crossing of the threshold. A relative-
		/// threshold gate crosses at the table entries of its peak amplitude (rising at the rise
		/// entry, falling after the peak when the pulse has dropped the fall entry below it) and reports
		/// the crossings the gate length plus 5 samples late.
		/// </summary>
		static uint[] GateWords1G(int start, int len, short thr, bool abs, int bufLen, int rec, ushort[][] rtg)
		{
			int lo = Math.Max(start, 0), hi = Math.Min(start + len, bufLen);
			int pos = 0, neg = 0, tpp = 0, tnp = 0, tre = 0, tfe = 0;
			bool ref_ = false, fef = false;
			if (hi > lo)
			{
				pos = int.MinValue; neg = int.MaxValue;
				for (int i = lo; i < hi; i++)
				{
					int s = Sample1G(i, bufLen, rec);
					if (abs) s = Math.Abs(s);
					if (s > pos) { pos = s; tpp = i; }
					if (s < neg) { neg = s; tnp = i; }
				}
				int up = thr, down = thr;
				if (rtg != null)
				{
					up = (short)rtg[0][Math.Min(Math.Abs(pos), 127)];
					down = pos * 256 + (short)rtg[1][Math.Min(Math.Abs(pos), 127)];
				}
				Measure1G(start, len, up, abs, bufLen, rec, 1, null, ref tre, ref ref_);
				Measure1G(start, len, down, abs, bufLen, rec, -1, rtg == null ? null : (int?)tpp, ref tfe, ref fef);
				if (rtg != null)
				{
					if (ref_) tre += len + 5;
					if (fef) tfe += len + 5;
				}
			}
			int a = Math.Abs((int)thr);
			return new uint[] {
				(uint)(ushort)(short)(pos << 8) << 16 | (ushort)(short)(neg << 8),
				(pos * 256 >= a && hi > lo ? 0x80000000u : 0) | (uint)tpp,
				(neg * 256 <= -a && hi > lo ? 0x80000000u : 0) | (uint)tnp,
				(ref_ ? 0x80000000u : 0) | (uint)tre,
				(fef ? 0x80000000u : 0) | (uint)tfe };
		}

		/// <summary>
		/// First crossing of thr (16-bit scale) in the window: rising (dir 1) at the first sample
		/// at or above it after one below, falling (dir -1) at the first at or below it after one
		/// above; from the sample after, when given, on.
		/// </summary>
		static void Measure1G(int start, int len, int thr, bool abs, int bufLen, int rec, int dir, int? after, ref int time, ref bool found)
		{
			int lo = Math.Max(Math.Max(start, 0), after ?? 0), hi = Math.Min(start + len, bufLen);
			for (int i = lo + 1; i < hi; i++)
			{
				int p = Sample1G(i - 1, bufLen, rec) * 256, s = Sample1G(i, bufLen, rec) * 256;
				if (abs) { p = Math.Abs(p); s = Math.Abs(s); }
				if (dir > 0 ? (p < thr && s >= thr) : (p > thr && s <= thr))
				{
					time = i;
					found = true;
					return;
				}
			}
		}

		/// <summary>
		/// 16 bytes per trigger: the largest and smallest sample of the trigger's interval
		/// (INTERVALLEN + HIINTERVALLEN clocks, a pulse in it) with their times, counted in clocks
		/// from the start of the collection.
		/// </summary>
		partial void FillDMA_NanoTrap(byte[] data, int size, ref bool done)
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
			done = true;
		}

		static void PutNanoTrapTime(byte[] data, int pos, long time, int amplitude)
		{
			PutU32(data, pos, (uint)time);
			PutU32(data, pos + 4, (uint)(byte)(sbyte)amplitude << 24 | (uint)(time >> 32) & 0xFFFFFF);
		}

		static uint U16(byte[] b, int a) { return (uint)(b[a] | b[a + 1] << 8); }
		static uint U32(byte[] b, int a) { return U16(b, a) | U16(b, a + 2) << 16; }
	}
}
