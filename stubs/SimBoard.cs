// Plain stand-in for the PLX PCI driver and the boards (a simulated board, not the real device).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;

namespace nsNorriRix.nsHardware.SupportHW
{
	/// <summary>
	/// A part of a simulated board that answers at some bytes of the board's register window:
	/// a bus slave, a busy flag, a PLL. The board stores every byte written and then tells each
	/// part; a read passes the stored byte through each part.
	/// </summary>
	public abstract class SimPart
	{
		public virtual void Written(int offset, byte value) {}
		public virtual byte Read(int offset, byte stored) { return stored; }
	}

	/// <summary>
	/// One simulated board. Its state belongs to the board number, so every open of that board
	/// sees the same window.
	/// </summary>
	public partial class SimBoard
	{
		public ushort DeviceID;
		public ushort SubSystemID;
		public int SerialNumber;
		public int Revision;
		public readonly List<SimPart> Parts = new List<SimPart>();

		/// <summary>
		/// Adds the chips of this kind of board (stubs/SimChips.cs).
		/// </summary>
		partial void AttachChips();
		/// <summary>
		/// Adds the AL212 family's own register parts (stubs/Sim212.cs).
		/// </summary>
		partial void Attach212();

		#region Board values
		// Values the bridge's configuration EEPROM keeps.
		public short SubVendorID;
		public int OEMNumber;
		public ushort OldCustomerNumber;
		public int AssemblyRevision;
		/// <summary>Driver generation that finds the board: 44 or 35.</summary>
		public int Driver = 44;
		/// <summary>The FPGA never reports its configuration done.</summary>
		public bool FpgaFails;
		/// <summary>
		/// Whose DMA record layout the board uses: 212, 1G, 4108, 8XG, 8xGT or NanoTrap. From the
		/// IDs, or the family= option (ALNanoTrap shares its IDs with AL1G).
		/// </summary>
		public string Family;
		/// <summary>Capabilities read at 0x03 (peak detectors) and 0x0F (gates per detector).</summary>
		public byte NumPeakDetectors = 6;
		public byte NumGates = 4;

		/// <summary>Register map: A = AL212/AL8200/AL4108, '1' = AL1G family, B = AL82G/AL83G/AL8xGT.</summary>
		char Profile;
		#endregion

		#region Board list
		// The setting SimBoards (ALN_Hardware section of AL.NET.config) replaces the default list:
		// boards separated by ';', each "DEVID[/SUBSYS]" (hex with 0x, or decimal) then ",key=value"
		// options: sn (serial number, default 1001 + position), rev (PCI revision = BoardRevision,
		// default 2), asm (AssemblyRevision), drv (driver generation 44 or 35, default 44),
		// fpga=fail (never reports configured), family (DMA records: 212, 1G, 4108, 8XG, 8xGT,
		// NanoTrap). Example: "0x102C,sn=5;0x10A8,family=NanoTrap;0x20F7/0x1002;0x1234,drv=35".
		const string DefaultList = "0x102C;0x1028;0x4018;0x10A8;0x1058;0x20A7;0x20F7/0;0x20F7/1";
		static readonly object listLock = new object();
		static string listSetting;
		static List<SimBoard> boards;

		/// <summary>
		/// The board list of the setting (or the default one). The boards keep their state until
		/// the setting changes.
		/// </summary>
		static List<SimBoard> Boards()
		{
			string s = new ReadConfig()["SimBoards"];
			if (s == "")
				s = DefaultList;
			lock (listLock)
			{
				if (boards == null || s != listSetting)
				{
					List<SimBoard> l = new List<SimBoard>();
					foreach (string e in s.Split(';'))
						if (e.Trim() != "")
							l.Add(Create(e.Trim(), l.Count));
					boards = l;
					listSetting = s;
				}
				return boards;
			}
		}

		static SimBoard Create(string entry, int index)
		{
			string[] f = entry.Split(',');
			string[] ids = f[0].Split('/');
			SimBoard b = new SimBoard();
			b.DeviceID = (ushort)Number(ids[0]);
			b.SubSystemID = (ushort)(ids.Length > 1 ? Number(ids[1]) : 0);
			b.SerialNumber = 1001 + index;
			b.Revision = 2;
			for (int i = 1; i < f.Length; i++)
			{
				string[] kv = f[i].Split('=');
				string k = kv[0].Trim().ToLowerInvariant();
				string v = kv.Length > 1 ? kv[1].Trim() : "";
				if (k == "sn") b.SerialNumber = (int)Number(v);
				else if (k == "rev") b.Revision = (int)Number(v);
				else if (k == "asm") b.AssemblyRevision = (int)Number(v);
				else if (k == "drv") b.Driver = (int)Number(v);
				else if (k == "fpga") b.FpgaFails = (v == "fail");
				else if (k == "family") b.Family = v;
			}
			switch (b.DeviceID)
			{
				case 0x102C: case 0x902C: case 0x1028: case 0x9028:
					b.Profile = 'A'; if (b.Family == null) b.Family = "212"; break;
				case 0x4018:
					b.Profile = 'A'; if (b.Family == null) b.Family = "4108"; break;
				case 0x10A8: case 0x90A8: case 0x1058: case 0x9058:
					b.Profile = '1'; if (b.Family == null) b.Family = "1G"; break;
				case 0x20A7: case 0x20F7:
					b.Profile = 'B'; if (b.Family == null) b.Family = (b.DeviceID == 0x20F7 && b.SubSystemID != 0) ? "8xGT" : "8XG"; break;
			}
			b.plx[0xA8] = 0x11;	// DMA channel 0 enabled and done
			b.AttachChips();
			b.Attach212();
			return b;
		}

		static long Number(string s)
		{
			s = s.Trim();
			if (s.StartsWith("0x") || s.StartsWith("0X"))
				return long.Parse(s.Substring(2), NumberStyles.HexNumber);
			return long.Parse(s);
		}

		public static long Count(int driver)
		{
			return Boards().FindAll(delegate(SimBoard b) { return b.Driver == driver; }).Count;
		}

		/// <summary>
		/// Board BoardNumber of the driver generation in use: 44 if it finds any board, else 35.
		/// </summary>
		public static SimBoard Open(long BoardNumber)
		{
			List<SimBoard> all = Boards();
			int gen = all.Exists(delegate(SimBoard b) { return b.Driver == 44; }) ? 44 : 35;
			List<SimBoard> l = all.FindAll(delegate(SimBoard b) { return b.Driver == gen; });
			if (BoardNumber < 0 || BoardNumber >= l.Count)
				throw new exHardware("No board number " + BoardNumber + " on the PCI bus");
			return l[(int)BoardNumber];
		}
		#endregion

		#region Register window
		/// <summary>The FPGA's 256-byte register window as last written.</summary>
		public readonly byte[] Window = new byte[256];
		readonly byte[] plx = new byte[256];
		readonly Stopwatch clock = Stopwatch.StartNew();
		int timerLoad, timerNow;
		long timerStart;
		uint pllShift;
		int pllStatus = 1;
		int fifoWords, fifoPos, fifoLength;
		/// <summary>Trigger count (TRIGCNT) and records delivered since it was last written.</summary>
		public int Triggers;
		int acquired;
		/// <summary>Records built since the board was created; numbers the synthetic pulses.</summary>
		public int Records;
		/// <summary>
		/// The window at each PDTRANS (0x0F) strobe, i.e. the staged registers of each committed
		/// gate; PDADDCLR (0x00 bit 0) clears it.
		/// </summary>
		public readonly List<byte[]> GateCommits = new List<byte[]>();
		/// <summary>
		/// 0x14..0x1F is banked: RSSEL (0x10, bits 2:0) picks which of eight register sets a
		/// read or write there reaches (the followers' settings, FOLNEGOFF, more GPRS fields).
		/// </summary>
		public readonly byte[,] FolBanks = new byte[8, 12];
		/// <summary>AOFOVERFLOW (0x81 bit 7): the acquisition FIFO overflowed; writing 1 clears it.</summary>
		public bool AcqOverflow;

		public uint Read(int offset, int size)
		{
			lock (this)
			{
				if (offset == 0x40 && Profile == 'B' && fifoWords > 0)
					return FifoPop();
				timerNow = timerLoad - (int)((clock.ElapsedTicks - timerStart) * 1000000 / Stopwatch.Frequency);
				uint v = 0;
				for (int i = 0; i < size; i++)
				{
					int a = (offset + i) & 0xFF;
					byte b = HardwareBits(a, Banked(a) ? FolBanks[Window[0x10] & 7, a - 0x14] : Window[a]);
					foreach (SimPart p in Parts)
						b = p.Read(a, b);
					v |= (uint)b << (8 * i);
				}
				return v;
			}
		}

		public void Write(int offset, int size, uint v)
		{
			lock (this)
			{
				for (int i = 0; i < size; i++)
				{
					int a = (offset + i) & 0xFF;
					byte b = (byte)(v >> (8 * i));
					Window[a] = Written(a, Window[a], b);
					if (Banked(a))
						FolBanks[Window[0x10] & 7, a - 0x14] = Window[a];
					if (a == 0x0F)
						GateCommits.Add((byte[])Window.Clone());
					foreach (SimPart p in Parts)
						p.Written(a, b);
				}
				if (offset <= 0x6B && offset + size > 0x68)
					Triggers = acquired = (int)Reg32(0x68);
				if (offset <= 0x6F && offset + size > 0x6C)
				{
					timerLoad = (int)Reg32(0x6C);
					timerStart = clock.ElapsedTicks;
				}
			}
		}

		bool Banked(int a)
		{
			return a >= 0x14 && a < 0x20;
		}

		/// <summary>
		/// Strobes and serial pins on a write; returns the byte the register keeps.
		/// </summary>
		byte Written(int a, byte old, byte b)
		{
			if (a == 0x00 && (b & 0x01) != 0)		// PDADDCLR
			{
				GateCommits.Clear();
				return (byte)(b & 0xFE);
			}
			if (a == 0x94 && (b & 0x80) != 0)		// SWTRIG
			{
				SoftwareTrigger();
				return (byte)(b & 0x7F);
			}
			if (a == 0x83 && Family == "NanoTrap" && b != 0)	// SWTRIG of the NanoTrap firmware
			{
				SoftwareTrigger();
				return 0;
			}
			if (a == 0x81 && (b & 0x80) != 0)		// AOFOVERFLOW: write 1 to clear
			{
				AcqOverflow = false;
				return (byte)(b & 0x7F);
			}
			if (a == 0xC4 && Profile == 'A')
				PllPins(old, b);
			return b;
		}

		void SoftwareTrigger()
		{
			Triggers++;
			if (Profile == 'B')
			{	// the acquisition is read word by word from DATA, MAXDMATFERCNT (0x70) words
				fifoWords = (int)Reg32(0x70);
				fifoLength = fifoWords * 4;
				fifoPos = 0;
			}
		}

		/// <summary>
		/// The PLL's serial port (AL212 rev 0/1, AL4108): bits shift in on SC (b4) rising, a word
		/// latches on LE (b6) rising. A function or initialisation latch (low bits 1x) selects with
		/// bits 6:4 what the status pin (b7) shows: 1 and 5 lock detect, 3 high, others low. The
		/// simulated PLL is always locked.
		/// </summary>
		void PllPins(byte old, byte b)
		{
			if ((b & 0x10) != 0 && (old & 0x10) == 0)
				pllShift = ((pllShift << 1) | (uint)((b >> 5) & 1)) & 0xFFFFFF;
			if ((b & 0x40) != 0 && (old & 0x40) == 0 && (pllShift & 3) >= 2)
			{
				uint mux = (pllShift >> 4) & 7;
				pllStatus = (mux == 1 || mux == 3 || mux == 5) ? 1 : 0;
			}
		}

		/// <summary>
		/// The bits the hardware sets, as a read sees them.
		/// </summary>
		byte HardwareBits(int a, byte b)
		{
			if (a >= 0x68 && a <= 0x6B)				// TRIGCNT
				return (byte)((uint)Triggers >> (8 * (a - 0x68)));
			switch (a)
			{
				case 0x03: return NumPeakDetectors;	// NGPR
				case 0x0F: return NumGates;			// PDGATENUM (writes are PDTRANS strobes)
				case 0x81:							// ACS = 0xB: pre-trigger buffer full
					b = (byte)((b & 0x43) | (0xB << 2) | (AcqOverflow ? 0x80 : 0));
					if (Profile == 'B')				// AOFEMPTY
						b = (byte)(fifoWords == 0 ? b | 0x40 : b & 0xBF);
					return b;
				case 0xFC:							// FCC: STATUS follows CONF, then DONE
					b &= 0xF3;
					if ((b & 0x01) != 0)
						b |= (byte)(FpgaFails ? 0x04 : 0x0C);
					return b;
			}
			if ((Profile == 'A' || Profile == 'B') && a >= 0x6C && a <= 0x6F)	// TIMER counts µs down
				return (byte)((uint)timerNow >> (8 * (a - 0x6C)));
			if (Profile == 'A')
			{
				if (a == 0x96) return (byte)(b & 0x7F);		// DACBUSY
				if (a == 0xC4) return (byte)((b & 0x7F) | (pllStatus << 7));
			}
			else if (Profile == '1')
			{
				if (a == 0x97 || a == 0x99 || a == 0x9B) return (byte)(b & 0x7F);	// DAC write flags
			}
			else if (Profile == 'B')
			{
				switch (a)
				{
					case 0xC0: case 0xC1: return (byte)(b & 0x7F);		// gain busy
					case 0xD0: return (byte)((b & 0x3D) | 0x02);		// IOBUSY, SI2CBUSY 0; PLLSTATUS 1
					case 0xD1: return (byte)((b & 0x9F) | 0x20);		// DEMUXSTATUS 1: aligned
					case 0x98: return (byte)(b | 0x40);					// MEMORYREADY
					case 0xE0: return (byte)(b & 0xED);					// CALCOMMAND, ADBUSY done
					case 0xF8: return (byte)((b & 0xFD) | 0x01);		// no over-temperature, power on
				}
			}
			return b;
		}

		uint FifoPop()
		{
			uint w = 0;
			for (int k = 0; k < 4; k++, fifoPos++)	// A and B samples alternate
				w |= (uint)(byte)(sbyte)PulseSample(fifoPos / 2, fifoLength / 2, Records, 127) << (8 * k);
			fifoWords--;
			return w;
		}

		/// <summary>Window contents as last written, without the read rules.</summary>
		public uint Reg8(int a) { return Window[a]; }
		public uint Reg16(int a) { return (uint)(Window[a] | Window[a + 1] << 8); }
		public uint Reg32(int a) { return Reg16(a) | Reg16(a + 2) << 16; }
		/// <summary>Byte a (0x14..0x1F) of register bank bank, and the word and dword from there.</summary>
		public byte Bank(int bank, int a) { return FolBanks[bank, a - 0x14]; }
		public uint Bank16(int bank, int a) { return (uint)(Bank(bank, a) | Bank(bank, a + 1) << 8); }
		public uint Bank32(int bank, int a) { return Bank16(bank, a) | Bank16(bank, a + 2) << 16; }
		#endregion

		#region Bridge registers and PCI configuration
		public byte PlxRead(int offset) { lock (this) return plx[offset & 0xFF]; }

		public uint PlxReadDWord(int offset)
		{
			lock (this) return (uint)(plx[offset] | plx[offset + 1] << 8 | plx[offset + 2] << 16 | plx[offset + 3] << 24);
		}

		public void PlxWrite(int offset, int v)
		{
			lock (this)
				for (int i = 0; i < 4; i++)
					plx[offset + i] = (byte)(v >> (8 * i));
		}

		public byte PciConfigByte(int offset)
		{
			byte[] c = new byte[64];
			PutU16(c, 0x00, 0x10B5);
			PutU16(c, 0x02, DeviceID);
			c[0x08] = (byte)Revision;
			c[0x0A] = 0x80;		// other data acquisition controller
			c[0x0B] = 0x11;
			PutU16(c, 0x2C, (ushort)SubVendorID);
			PutU16(c, 0x2E, SubSystemID);
			return c[offset & 0x3F];
		}
		#endregion

		#region DMA
		// One record builder per board family, each in that family's stubs file: it fills
		// data[0..size).
		partial void FillDMA_212(byte[] data, int size);
		partial void FillDMA_1G(byte[] data, int size);
		partial void FillDMA_4108(byte[] data, int size);
		partial void FillDMA_8XG(byte[] data, int size);
		partial void FillDMA_8xGT(byte[] data, int size);
		partial void FillDMA_NanoTrap(byte[] data, int size);

		public void DMA(byte[] data, int size)
		{
			lock (this)
			{
				if (size < 0 || size > data.Length)
					throw new exHardware("DMA transfer larger than its buffer");
				fifoWords = 0;
				switch (Family)
				{
					case "212": FillDMA_212(data, size); break;
					case "1G": FillDMA_1G(data, size); break;
					case "4108": FillDMA_4108(data, size); break;
					case "8XG": FillDMA_8XG(data, size); break;
					case "8xGT": FillDMA_8xGT(data, size); break;
					case "NanoTrap": FillDMA_NanoTrap(data, size); break;
				}
			}
		}
		#endregion

		#region Helpers for the record builders
		/// <summary>
		/// Number of the next record; counts it as acquired, so TRIGCNT covers every record
		/// delivered even without software triggers.
		/// </summary>
		public int NextRecord()
		{
			acquired++;
			if (acquired > Triggers)
				Triggers = acquired;
			return Records++;
		}

		/// <summary>
		/// The committed gates whose PDMODEEN (0x0E bit 1) is set, detector (0x0F) by detector,
		/// each detector's in the order committed up to its first disabled one.
		/// </summary>
		public List<byte[]> EnabledGates()
		{
			List<byte[]> l = new List<byte[]>();
			for (int pd = 0; pd < NumPeakDetectors; pd++)
				foreach (byte[] g in GateCommits.FindAll(c => c[0x0F] == pd))
				{
					if ((g[0x0E] & 2) == 0)
						break;
					l.Add(g);
				}
			return l;
		}

		/// <summary>
		/// The committed gates whose PDMODEEN (0x0E bit 1) is set, in the order committed (not
		/// grouped by detector nor cut at a disabled gate, as EnabledGates does).
		/// </summary>
		public List<byte[]> EnabledCommits()
		{
			return GateCommits.FindAll(c => (c[0x0E] & 0x02) != 0);
		}

		/// <summary>Sample where the pulse of this record peaks: from 1/4 of the length on, moving by 1/16 a record, over 8 records.</summary>
		public static int PulseCentre(int length, int record)
		{
			return length / 4 + (record % 8) * length / 16;
		}

		/// <summary>Peak height of this record's pulse as a part of full scale: 0.5 to 0.85.</summary>
		public static double PulseHeight(int record)
		{
			return 0.5 + 0.05 * (record % 8);
		}

		/// <summary>
		/// Sample index of a Gaussian pulse (width length/20) of a waveform of length samples,
		/// scaled to fullScale.
		/// </summary>
		public static int PulseSample(int index, int length, int record, int fullScale)
		{
			double sigma = Math.Max(1.0, length / 20.0);
			double d = (index - PulseCentre(length, record)) / sigma;
			return (int)Math.Round(fullScale * PulseHeight(record) * Math.Exp(-0.5 * d * d));
		}

		/// <summary>
		/// What a peak detector measures on samples [from, from + length) of signal (16-bit
		/// scale; |sample|, at most 32767, when rectified) against threshold: { positive peak, its
		/// sample, negative peak, its sample (the first on a tie), rising crossing, falling
		/// crossing (see Crossing), positive peak found, negative peak found (1 when the peak
		/// reaches the threshold's magnitude on its side) }. An empty window finds nothing.
		/// </summary>
		public static int[] Measure(Func<int, int> signal, int from, int length, int threshold, bool rectify)
		{
			int[] m = { 0, 0, 0, 0, -1, -1, 0, 0 };
			if (length <= 0)
				return m;
			m[0] = int.MinValue;
			m[2] = int.MaxValue;
			int[] v = new int[length];
			for (int h = from; h < from + length; h++)
			{
				int s = v[h - from] = Rectified(signal, h, rectify);
				if (s > m[0]) { m[0] = s; m[1] = h; }
				if (s < m[2]) { m[2] = s; m[3] = h; }
			}
			m[4] = Crossing(h => v[h - from], from, length, threshold, true, false);
			m[5] = Crossing(h => v[h - from], from, length, threshold, false, false);
			m[6] = m[0] >= Math.Abs(threshold) ? 1 : 0;
			m[7] = m[2] <= -Math.Abs(threshold) ? 1 : 0;
			return m;
		}

		/// <summary>
		/// Measure on the pulse of this record (PulseSample over length samples, sample × 256)
		/// over the part of samples [start, start + len) that lies in 0 .. length.
		/// </summary>
		static int[] MeasurePulse(int start, int len, int threshold, bool rectify, int length, int record)
		{
			int lo = Math.Max(start, 0), hi = Math.Min(start + len, length);
			return Measure(i => PulseSample(i, length, record, 127) << 8, lo, hi - lo, threshold, rectify);
		}

		/// <summary>
		/// The first sample of (from, from + length) of signal (as Measure sees it) at or above
		/// threshold after one below it (rising), or at or below it after one above it (falling);
		/// -1 when there is none.
		/// </summary>
		public static int Crossing(Func<int, int> signal, int from, int length, int threshold, bool rising, bool rectify)
		{
			for (int h = from, p = 0; h < from + length; h++)
			{
				int s = Rectified(signal, h, rectify);
				if (h > from && (rising ? p < threshold && s >= threshold : p > threshold && s <= threshold))
					return h;
				p = s;
			}
			return -1;
		}

		static int Rectified(Func<int, int> signal, int h, bool rectify)
		{
			int s = signal(h);
			return rectify ? Math.Min(Math.Abs(s), short.MaxValue) : s;
		}

		/// <summary>
		/// The five words of a gate measured by Measure: the positive (high half) and negative
		/// peak, then found bit 31 and sample of the positive peak, the negative peak, the rising
		/// and the falling crossing.
		/// </summary>
		public static void PutGate(byte[] data, int offset, int[] m)
		{
			PutU32(data, offset, (uint)(ushort)m[0] << 16 | (ushort)m[2]);
			PutU32(data, offset + 4, (m[6] != 0 ? 0x80000000u : 0) | ((uint)m[1] & 0x7FFFFFFF));
			PutU32(data, offset + 8, (m[7] != 0 ? 0x80000000u : 0) | ((uint)m[3] & 0x7FFFFFFF));
			PutU32(data, offset + 12, Found(m[4]));
			PutU32(data, offset + 16, Found(m[5]));
		}

		/// <summary>A follower's or a crossing's word: found bit 31 and the sample; 0 for -1 (none).</summary>
		public static uint Found(int sample)
		{
			return sample < 0 ? 0 : 0x80000000u | (uint)sample;
		}

		public static void PutU16(byte[] data, int offset, ushort v)
		{
			data[offset] = (byte)v;
			data[offset + 1] = (byte)(v >> 8);
		}

		public static void PutU32(byte[] data, int offset, uint v)
		{
			PutU16(data, offset, (ushort)v);
			PutU16(data, offset + 2, (ushort)(v >> 16));
		}
		#endregion
	}
}
