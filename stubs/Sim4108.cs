// Plain stand-in: the DMA data of a simulated AL4108 (a simulated board, not the real device).
using System;
using System.Diagnostics;

namespace nsNorriRix.nsHardware.SupportHW
{
	public partial class SimBoard
	{
		/// <summary>Bytes the AL4108's acquisition FIFO holds while a stream waits for the host.</summary>
		const int StreamFifo4108 = 262144;
		long lastStream4108;

		/// <summary>
		/// The records nsAL4108.AL4108 parses, built from what the code programmed. Per trigger:
		/// the waveform (WDGLEN samples from WDGOFF, or every WDGNA-th record the whole ACQLEN
		/// acquisition), one signed byte per channel and sample time, channels interleaved (4, 2
		/// or 1 channels as ADIMODE selects); the marker dword 0x004411nn; the four follower
		/// dwords; five dwords per enabled gate of the PDTRANS commits. Each channel sees a pulse
		/// (SimBoard.PulseSample over the acquisition, record number + channel) and the followers
		/// and gates report that pulse. With AMODE 0x10 (AL4108_C) the transfer is a raw stream.
		/// </summary>
		partial void FillDMA_4108(byte[] data, int size, ref bool done)
		{
			int mode = (Window[0xC4] >> 2) & 3;
			int chans = mode == 0 ? 4 : mode == 1 ? 2 : 1;
			done = true;
			if ((Window[0x81] & 0x3F) == 0x10)
			{
				Stream4108(data, size, chans);
				return;
			}
			int acqLen = (int)Reg32(0x8C);
			int wfOff = (int)Reg32(0x04), wfLen = (int)Reg32(0x08), every = Window[0x0C];
			int gates = GateCommits.FindAll(delegate(byte[] w) { return (w[0x0E] & 0x02) != 0; }).Count;
			for (int off = 0; ; )
			{
				int n = wfLen, first = wfOff;
				if (every > 0 && (acquired + 1) % every == 0)
				{
					n = acqLen;
					first = 0;
				}
				int w = (n * chans + 3) & ~3;
				if (off + w + 20 + 20 * gates > size)
					break;
				int rec = NextRecord();
				for (int i = 0; i < n * chans; i++)
					data[off + i] = (byte)(sbyte)PulseSample(first + i / chans, acqLen, rec + i % chans, 127);
				off += w;
				PutU32(data, off, 0x00441100u | (uint)(rec & 0xFF));
				off += 4;
				bool[] found = new bool[4];
				int[] tof = new int[4];
				for (int f = 0; f < 4; f++)
				{
					int m = FolBanks[f, 0x1E - 0x14];
					int start = (int)BankU32(f, 0x14);
					if ((f == 1 || f == 3) && (m & 1) == 0)
						start += found[f - 1] ? tof[f - 1] : 0;
					int[] g = Measure4108(start, (int)BankU32(f, 0x18), (m >> 4) & 3, (short)(FolBanks[f, 0x1C - 0x14] | FolBanks[f, 0x1D - 0x14] << 8), (m & 0x80) != 0, acqLen, rec);
					bool rise = (m & 0x40) != 0;
					found[f] = g[rise ? 6 : 8] != 0;
					tof[f] = g[rise ? 7 : 9];
					PutU32(data, off + 4 * f, found[f] ? 0x80000000u | (uint)tof[f] : 0);
				}
				off += 16;
				int negOff = FolBanks[6, 0] | FolBanks[6, 1] << 8;
				int pd = -1, prevEnd = 0;
				bool open = false;
				foreach (byte[] c in GateCommits)
				{
					if ((c[0x0E] & 0x02) == 0)
						continue;
					int start = (int)(BitConverter.ToUInt32(c, 0x04) + 1);
					if (c[0x0F] != pd)
					{	// first gate of a peak detector: from the trigger or its follower's crossing
						pd = c[0x0F];
						int rf = pd < 6 ? (Window[0x11 + pd / 2] >> (4 * (pd % 2))) & 7 : (FolBanks[7, (pd - 6) / 2] >> (4 * (pd % 2))) & 7;
						open = rf == 0 || (rf <= 4 && found[rf - 1]);
						start += (rf == 0 || !open ? 0 : tof[rf - 1]) - negOff;
					}
					else
						start += prevEnd;
					int len = (int)BitConverter.ToUInt32(c, 0x08);
					prevEnd = start + len;
					int[] r = open ? Measure4108(start, len, (c[0x0E] >> 4) & 3, BitConverter.ToInt16(c, 0x0C), (c[0x0E] & 0x01) != 0, acqLen, rec) : new int[10];
					PutU32(data, off, (uint)(ushort)r[0] << 16 | (ushort)r[2]);
					int[] flag = { 4, 5, 6, 8 }, time = { 1, 3, 7, 9 };	// PP, NP, RE, FE
					for (int k = 0; k < 4; k++)
						PutU32(data, off + 4 + 4 * k, (r[flag[k]] != 0 ? 0x80000000u : 0) | (uint)r[time[k]]);
					off += 20;
				}
			}
		}

		uint BankU32(int bank, int a)
		{
			return (uint)(FolBanks[bank, a - 0x14] | FolBanks[bank, a + 1 - 0x14] << 8 | FolBanks[bank, a + 2 - 0x14] << 16 | FolBanks[bank, a + 3 - 0x14] << 24);
		}

		/// <summary>
		/// What the board measures on channel chan over samples start .. start+len of the
		/// acquisition, on the 16-bit scale (sample × 256, magnitude if rectified): { positive
		/// peak, its time, negative peak, its time, positive peak found, negative peak found,
		/// rising crossing of thres found, its time, falling crossing found, its time }. A peak is
		/// found when it reaches the threshold's magnitude on its side.
		/// </summary>
		static int[] Measure4108(int start, int len, int chan, short thres, bool rectify, int acqLen, int rec)
		{
			int[] r = new int[10];
			int lo = Math.Max(start, 0), hi = Math.Min(start + len, acqLen);
			if (hi <= lo)
				return r;
			int pos = int.MinValue, neg = int.MaxValue, prev = 0;
			for (int i = lo; i < hi; i++)
			{
				int v = PulseSample(i, acqLen, rec + chan, 127) << 8;
				if (rectify)
					v = Math.Abs(v);
				if (v > pos) { pos = v; r[1] = i; }
				if (v < neg) { neg = v; r[3] = i; }
				if (i > lo && r[6] == 0 && prev < thres && v >= thres) { r[6] = 1; r[7] = i; }
				if (i > lo && r[8] == 0 && prev > thres && v <= thres) { r[8] = 1; r[9] = i; }
				prev = v;
			}
			r[0] = Math.Min(pos, short.MaxValue);
			r[2] = neg;
			r[4] = pos >= Math.Abs((int)thres) ? 1 : 0;
			r[5] = neg <= -Math.Abs((int)thres) ? 1 : 0;
			return r;
		}

		/// <summary>
		/// AL4108_C: a continuous stream of the channels' samples from where the last transfer
		/// ended (TRANSFERCNT, dwords since StartCollection cleared it), a pulse every 1024
		/// sample times. The FIFO fills at 400 MB/s over the rate divisor (SAMPLERATE + 1); a
		/// transfer that comes later than it can hold sets AOFOVERFLOW.
		/// </summary>
		void Stream4108(byte[] data, int size, int chans)
		{
			long pos = Reg32(0x78) * 4L;
			long now = clock.ElapsedTicks;
			double bytesPerTick = 400e6 / (Window[0x97] + 1) / Stopwatch.Frequency;
			if (pos > 0 && (now - lastStream4108) * bytesPerTick > StreamFifo4108)
				AcqOverflow = true;
			for (int i = 0; i < size; i++)
			{
				long t = (pos + i) / chans;
				data[i] = (byte)(sbyte)PulseSample((int)(t % 1024), 1024, (int)(t / 1024) + (int)((pos + i) % chans), 127);
			}
			PutU32(Window, 0x78, (uint)((pos + size) / 4));
			lastStream4108 = clock.ElapsedTicks;
		}
	}
}
