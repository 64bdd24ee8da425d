// Plain stand-in for the AL212 and AL8200 boards' acquisition (a simulated board, not the real device).
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace nsNorriRix.nsHardware.SupportHW
{
	/// <summary>
	/// The AL212 family's encoder: its position (ENCCP, 0x2C) is kept here; the clear and
	/// scan-line strobes of ENCMODE (0x20 bits 6 and 7, read back as 0) restart the trigger
	/// positions, the clear also zeroes the position.
	/// </summary>
	public class Sim212Encoder : SimPart
	{
		/// <summary>Encoder position, and the encoder triggers since the last clear or scan-line start.</summary>
		public int Position, Triggers;

		public override void Written(int offset, byte value)
		{
			if (offset == 0x20 && (value & 0xC0) != 0)
			{
				Triggers = 0;
				if ((value & 0x40) != 0)
					Position = 0;
			}
			else if (offset >= 0x2C && offset <= 0x2F)
			{
				int shift = 8 * (offset - 0x2C);
				Position = (int)(((uint)Position & ~(0xFFu << shift)) | (uint)value << shift);
			}
		}

		public override byte Read(int offset, byte stored)
		{
			if (offset == 0x20)
				return (byte)(stored & 0x3F);
			if (offset >= 0x2C && offset <= 0x2F)
				return (byte)((uint)Position >> (8 * (offset - 0x2C)));
			return stored;
		}
	}

	public partial class SimBoard
	{
		Sim212Encoder encoder212;

		partial void Attach212()
		{
			if (Family == "212")
				Parts.Add(encoder212 = new Sim212Encoder());
		}

		/// <summary>
		/// The records of the AL212 (16-bit samples) and AL8200 (8-bit): per trigger the waveform
		/// (WDGLEN samples from WDGOFF; every WDGNA-th record since TRIGCNT was cleared the whole
		/// acquisition memory), the marker dword 0x004411xx, with EXTFORMAT the encoder position and
		/// the trigger time (high and low dword, µs), the four follower dwords and five dwords per
		/// enabled committed gate, all measured on the record's pulse.
		/// </summary>
		partial void FillDMA_212(byte[] data, int size)
		{
			bool eight = DeviceID == 0x1028 || DeviceID == 0x9028;
			int bps = eight ? 1 : 2, spd = eight ? 4 : 2;
			int wfOff = (int)Reg32(0x04), wfLen = (int)Reg32(0x08), fullEvery = (int)Reg32(0x0C) & 0xFFFFFF;	// 0x0F is PDTRANS
			int x = Window[0x97] + 1, y = 1 << ((Window[0x00] >> 6) & 3);
			int fullLen = (((int)Reg32(0x8C) + 1) / x + 1) * y + (y == 2 ? -26 : y == 4 ? -60 : y == 8 ? -122 : 0);
			bool ext = (Window[0x00] & 0x08) != 0;
			List<byte[]> gates = EnabledGates();
			int off = 0;
			while (true)
			{
				bool full = fullEvery > 0 && (acquired + 1) % fullEvery == 0;
				int first = full ? 0 : wfOff, n = full ? fullLen : wfLen;
				int w = (n + spd - 1) / spd * spd * bps;
				if (off + w + (ext ? 32 : 20) + 20 * gates.Count > size)
					break;
				int rec = NextRecord();
				Func<int, int> signal = h => eight ? (sbyte)PulseSample(h - wfOff, wfLen, rec, 127) << 8 : PulseSample(h - wfOff, wfLen, rec, 32767);
				for (int j = 0; j < n; j++)
				{
					if (eight) data[off + j] = (byte)(sbyte)(signal(first + j) >> 8);
					else PutU16(data, off + 2 * j, (ushort)(short)signal(first + j));
				}
				off += w;
				PutU32(data, off, 0x00441100u | (uint)(rec & 0xFF));
				off += 4;
				if (ext)
				{
					if ((Window[0x94] & 7) == 3)	// encoder trigger: fires at LLP + k × ENCINC
						encoder212.Position = (int)Reg32(0x24) + encoder212.Triggers++ * (short)Reg16(0x22);
					long us = clock.ElapsedTicks * 1000000 / Stopwatch.Frequency;
					PutU32(data, off, (uint)encoder212.Position);
					PutU32(data, off + 4, (uint)(us >> 32));
					PutU32(data, off + 8, (uint)us);
					off += 12;
				}
				int[] folStart = new int[4], folTOF = new int[4];
				for (int f = 0; f < 4; f++)
				{
					byte mode = Bank(f, 0x1E);
					folStart[f] = (int)Bank32(f, 0x14);
					if (f % 2 == 1 && (mode & 1) == 0)		// FOL2/FOL4 relative to FOL1/FOL3
						folStart[f] += folTOF[f - 1] >= 0 ? folTOF[f - 1] : folStart[f - 1];
					folTOF[f] = Crossing(signal, folStart[f], (int)Bank32(f, 0x18), (short)Bank16(f, 0x1C),
						(mode & 0x40) != 0, (mode & 0x80) != 0);
					PutU32(data, off, Found(folTOF[f]));
					off += 4;
				}
				int negOffset = (int)Bank16(6, 0x14);
				int start = 0, end = 0, pd = -1;
				foreach (byte[] g in gates)
				{
					if (g[0x0F] != pd)
					{	// the first gate of a detector starts from its reference (GPRS)
						pd = g[0x0F];
						int r = (Window[0x11 + pd / 2] >> (pd % 2 * 4)) & 7;

						end = (r >= 1 && r <= 4 ? (folTOF[r - 1] >= 0 ? folTOF[r - 1] : folStart[r - 1]) : 0) - negOffset;
					}
					start = end + BitConverter.ToInt32(g, 0x04) + 1;
					end = start + BitConverter.ToInt32(g, 0x08);
					PutGate(data, off, Measure(signal, start, end - start, BitConverter.ToInt16(g, 0x0C), (g[0x0E] & 1) != 0));
					off += 20;
				}
			}
		}
	}
}
