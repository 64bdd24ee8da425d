// Plain stand-in: the DMA data of a simulated AL4108 (a simulated board, not the real device).
using System;
using System.Collections.Generic;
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
		partial void FillDMA_4108(byte[] data, int size)
		{
			int mode = (Window[0xC4] >> 2) & 3;
			int chans = mode == 0 ? 4 : mode == 1 ? 2 : 1;
			if ((Window[0x81] & 0x3F) == 0x10)
			{
				Stream4108(data, size, chans);
				return;
			}
			int acqLen = (int)Reg32(0x8C);
			int wfOff = (int)Reg32(0x04), wfLen = (int)Reg32(0x08), every = Window[0x0C];
			List<byte[]> gates = EnabledCommits();
			for (int off = 0; ; )
			{
				int n = wfLen, first = wfOff;
				if (every > 0 && (acquired + 1) % every == 0)
				{
					n = acqLen;
					first = 0;
				}
				int w = (n * chans + 3) & ~3;
				if (off + w + 20 + 20 * gates.Count > size)
					break;
				int rec = NextRecord();
				for (int i = 0; i < n * chans; i++)
					data[off + i] = (byte)(sbyte)PulseSample(first + i / chans, acqLen, rec + i % chans, 127);
				off += w;
				PutU32(data, off, 0x00441100u | (uint)(rec & 0xFF));
				off += 4;
				int[] tof = new int[4];
				for (int f = 0; f < 4; f++)
				{
					int m = Bank(f, 0x1E);
					int start = (int)Bank32(f, 0x14);
					if ((f == 1 || f == 3) && (m & 1) == 0)
						start += tof[f - 1] >= 0 ? tof[f - 1] : 0;
					tof[f] = MeasurePulse(start, (int)Bank32(f, 0x18), (short)Bank16(f, 0x1C), (m & 0x80) != 0, acqLen, rec + ((m >> 4) & 3))[(m & 0x40) != 0 ? 4 : 5];
					PutU32(data, off + 4 * f, Found(tof[f]));
				}
				off += 16;
				int negOff = (int)Bank16(6, 0x14);
				int pd = -1, prevEnd = 0;
				bool open = false;
				foreach (byte[] c in gates)
				{
					int start = (int)(BitConverter.ToUInt32(c, 0x04) + 1);
					if (c[0x0F] != pd)
					{	// first gate of a peak detector: from the trigger or its follower's crossing
						pd = c[0x0F];
						int rf = pd < 6 ? (Window[0x11 + pd / 2] >> (4 * (pd % 2))) & 7 : (FolBanks[7, (pd - 6) / 2] >> (4 * (pd % 2))) & 7;
						open = rf == 0 || (rf <= 4 && tof[rf - 1] >= 0);
						start += (rf == 0 || !open ? 0 : tof[rf - 1]) - negOff;
					}
					else
						start += prevEnd;
					int len = (int)BitConverter.ToUInt32(c, 0x08);
					prevEnd = start + len;
					PutGate(data, off, MeasurePulse(start, open ? len : 0, BitConverter.ToInt16(c, 0x0C), (c[0x0E] & 0x01) != 0, acqLen, rec + ((c[0x0E] >> 4) & 3)));
					off += 20;
				}
			}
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
