// Plain stand-in: the simulated chips on the simulated boards (serial EEPROMs, DACs, A/Ds,
// temperature monitors and the bus slaves in front of them), not the real devices.
using System;
using System.Collections.Generic;

namespace nsNorriRix.nsHardware.SupportHW
{
	#region Board: the chips of each board kind
	public partial class SimBoard
	{
		/// <summary>
		/// The user EEPROM's contents (24xx64 or 93CS56); writes through the bus land here.
		/// </summary>
		public byte[] UserEEPROM;

		/// <summary>
		/// The customer number that the user EEPROM holds at bytes 12..13.
		/// </summary>
		public const int CustomerNumber = 0;

		partial void AttachChips()
		{
			switch (Family)
			{
				case "212":		// AL212, AL8200
				{
					SimI2CBus bus = new SimI2CBus();
					UserEEPROM = UserEEPROMContents(8192);
					bus.Devices.Add(new SimI2CEEPROM(0xA0, UserEEPROM, 2, 32));
					Parts.Add(new SimBitBangI2C(0x9F, bus));
					Parts.Add(new SimDACPort(0x98, 0x96, 0xFFFF, -1, new SimMax5306()));
					break;
				}
				case "4108":
				{
					SimI2CBus bus = new SimI2CBus();
					UserEEPROM = UserEEPROMContents(8192);
					bus.Devices.Add(new SimI2CEEPROM(0xA0, UserEEPROM, 2, 32));
					bus.Devices.Add(new SimMax5841(0xB8));
					bus.Devices.Add(new SimMax5841(0xBA));
					Parts.Add(new SimI2CEngine(0xAC, 0xAD, bus));
					Parts.Add(new SimDACPort(0x98, 0x96, 0xFFFF, 0x9D, new SimMax5306(), new SimMax5306(), new SimMax504()));
					break;
				}
				case "1G":		// AL1G, AL500 and their variants
				case "NanoTrap":
				{
					UserEEPROM = UserEEPROMContents(256);
					Parts.Add(new SimMicrowireEEPROM(0x95, UserEEPROM));
					Parts.Add(new SimDACPort(0x96, 0x97, 0x0FFF, -1, new SimMax504()));
					Parts.Add(new SimDACPort(0x98, 0x99, 0x0FFF, -1, new SimMax504()));
					Parts.Add(new SimDACPort(0x9A, 0x9B, 0x0FFF, -1, new SimMax504()));
					break;
				}
				case "8XG":		// AL82G, AL83G
				case "8xGT":
				{
					bool gt = Family == "8xGT";
					SimI2CBus bus1 = new SimI2CBus();
					SimI2CBus memoryBus = new SimI2CBus();
					UserEEPROM = UserEEPROMContents(8192);
					bus1.Devices.Add(new SimI2CEEPROM(0xA0, UserEEPROM, 2, 32));
					bus1.Devices.Add(new SimADS7830(0x90));
					bus1.Devices.Add(new SimADS7830(0x92));
					bus1.Devices.Add(new SimADS7830(0x94));
					memoryBus.Devices.Add(new SimI2CEEPROM(0xA0, SPDContents(), 1, 8));
					memoryBus.Devices.Add(new SimI2CEEPROM(0xA2, SPDContents(), 1, 8));
					Parts.Add(new SimI2CEngine(0xAC, 0xAD, bus1));
					Parts.Add(new SimBitBangI2C(0xF4, memoryBus));
					if (gt)
					{
						bus1.Devices.Add(new SimAD5315(0x1A));
						bus1.Devices.Add(new SimADM1032(0x98));
						memoryBus.Devices.Add(new SimADM1032(0x98));
						Parts.Add(new SimADC08D1500(0xE4));
					}
					else
					{
						SimI2CBus bus2 = new SimI2CBus();
						bus1.Devices.Add(new SimAD5315(0x18));
						bus1.Devices.Add(new SimAD5315(0x1A));
						bus2.Devices.Add(new SimAD5315(0x18));
						Parts.Add(new SimI2CEngine(0xD2, 0xD3, bus2));
					}
					break;
				}
			}
		}

		/// <summary>
		/// The calibration words of the AL82G/AL83G and the AL8xGT, in the layout their
		/// Calibration_Data reads (the family's stubs file); left erased otherwise.
		/// </summary>
		partial void FillUserEEPROM_8XG(byte[] eeprom);
		partial void FillUserEEPROM_8xGT(byte[] eeprom);

		/// <summary>
		/// An erased part (0xFF) holding the serial number at 5..8 (little-endian), the PCB
		/// revision at 9, the customer number at 12..13, the calibration words of the board kinds
		/// whose classes read them, and the feature map in the last 8 bytes: byte 5 of the map =
		/// interleave, dual channel, 1.0 and 1.5 GHz PLL; byte 6 = linear, custom and relative
		/// threshold gates; byte 7 = 0x01, a valid map.
		/// </summary>
		private byte[] UserEEPROMContents(int size)
		{
			byte[] m = new byte[size];
			for (int i = 0; i < size; i++)
				m[i] = 0xFF;
			for (int i = 0; i < 4; i++)
				m[5 + i] = (byte)(SerialNumber >> (8 * i));
			m[9] = (byte)Revision;
			PutU16(m, 12, CustomerNumber);
			switch (Family)
			{
				case "212":
					// 16..23: A/D offset (two words) and channel A/B input offset corrections;
					// 24..279: the fast-offset tables of channels A and B (64 words each);
					// 280..535: the input-range gain DAC tables (64 words each), one code step
					// per entry of the board's 64 logarithmic ranges.
					for (int i = 16; i < 280; i += 2)
						PutU16(m, i, 0);
					for (int i = 0; i < 64; i++)
					{
						PutU16(m, 280 + 2 * i, (ushort)(i * 65));
						PutU16(m, 408 + 2 * i, (ushort)(i * 65));
					}
					break;
				case "4108":
					// 16..19, 84..87, 152..155, 220..223: input and A/D offset corrections of
					// channels 0 to 3.
					// Per converter A..D, 18 bytes from 288 (two-channel mode) and from 360 (one-
					// channel mode): four fine gain words (one per input range), four A/D offset
					// words, the clock skew word.
					for (int i = 16; i < 20; i += 2)
					{
						PutU16(m, i, 0);
						PutU16(m, i + 68, 0);
						PutU16(m, i + 136, 0);
						PutU16(m, i + 204, 0);
					}
					for (int block = 288; block < 432; block += 18)
					{
						for (int r = 0; r < 4; r++)
						{
							PutU16(m, block + 2 * r, 2048);
							PutU16(m, block + 8 + 2 * r, 0);
						}
						PutU16(m, block + 16, 0x800);
					}
					break;
				case "8XG":
					FillUserEEPROM_8XG(m);
					break;
				case "8xGT":
					FillUserEEPROM_8xGT(m);
					break;
			}
			m[size - 8 + 5] = 0x0F;
			m[size - 8 + 6] = 0x07;
			m[size - 1] = 0x01;
			for (int i = size - 8; i < size - 3; i++)
				m[i] = 0;
			return m;
		}

		/// <summary>
		/// The SPD EEPROM of a 512 MB DDR2 unbuffered, non-ECC, single-rank module of x8 chips,
		/// with its checksum at 63. Byte 254 (module size code 1 = 512 MB) and byte 255 (format
		/// version 1) are the maker's bytes that the boards read.
		/// </summary>
		private static byte[] SPDContents()
		{
			byte[] m = new byte[256];
			byte[] head = { 0x80, 0x08, 0x08, 0x0E, 0x0A, 0x60, 0x40, 0x00, 0x05, 0x3D, 0x50, 0x00,
				0x82, 0x08, 0x00, 0x00, 0x0C, 0x04, 0x38, 0x00, 0x02, 0x00, 0x03 };
			head.CopyTo(m, 0);
			m[31] = 0x80;
			m[62] = 0x12;
			int sum = 0;
			for (int i = 0; i < 63; i++)
				sum += m[i];
			m[63] = (byte)sum;
			m[254] = 1;
			m[255] = 1;
			return m;
		}
	}
	#endregion

	#region I2C: bus, bus masters' registers, slaves
	/// <summary>
	/// An I2C slave; Address is in the 8-bit form (write address).
	/// </summary>
	public abstract class SimI2CDevice
	{
		public readonly int Address;

		protected SimI2CDevice(int address)
		{
			Address = address;
		}

		/// <summary>
		/// START and this device's address were seen.
		/// </summary>
		public virtual void Selected(bool reading) {}

		/// <summary>
		/// A byte from the master; the result is the acknowledge.
		/// </summary>
		public virtual bool Write(byte b) { return true; }

		/// <summary>
		/// The next byte to the master.
		/// </summary>
		public virtual byte Read() { return 0xFF; }
	}

	/// <summary>
	/// The bytes on one I2C bus: after START the first byte selects a device and the direction.
	/// A byte nobody acknowledges leaves the bus unselected.
	/// </summary>
	public class SimI2CBus
	{
		public readonly List<SimI2CDevice> Devices = new List<SimI2CDevice>();
		private SimI2CDevice selected;
		private bool reading;
		private bool addressNext;

		public bool Reading { get { return selected != null && reading; } }

		public void Start()
		{
			addressNext = true;
		}

		public bool Write(byte b)
		{
			if (addressNext)
			{
				addressNext = false;
				selected = Devices.Find(d => d.Address == (b & 0xFE));
				reading = (b & 1) != 0;
				if (selected != null)
					selected.Selected(reading);
				return selected != null;
			}
			return selected != null && !reading && selected.Write(b);
		}

		public byte Read()
		{
			return Reading ? selected.Read() : (byte)0xFF;
		}

		public void Stop()
		{
			selected = null;
			addressNext = false;
		}
	}

	/// <summary>
	/// An FPGA I2C engine: a command register (START 0x08, STOP 0x04, SEND_ACK 0x02, READ 0x01,
	/// run with EXECUTE 0x10) and a data register. The command runs at once: reading the command
	/// register gives busy clear and WAS_ACK (0x20) when the ninth bit was low; after a READ the
	/// data register gives the byte received.
	/// </summary>
	public class SimI2CEngine : SimPart
	{
		private readonly int cmdReg, dataReg;
		public readonly SimI2CBus Bus;
		private byte tx, rx, status;
		private bool received;

		public SimI2CEngine(int cmdReg, int dataReg, SimI2CBus bus)
		{
			this.cmdReg = cmdReg;
			this.dataReg = dataReg;
			Bus = bus;
		}

		public override void Written(int offset, byte value)
		{
			if (offset == dataReg)
			{
				tx = value;
				received = false;
			}
			else if (offset == cmdReg && (value & I2C_CMD.EXECUTE) != 0)
			{
				bool ack;
				if ((value & I2C_CMD.START) != 0)
					Bus.Start();
				if ((value & I2C_CMD.READ) != 0)
				{
					rx = Bus.Read();
					received = true;
					ack = (value & I2C_CMD.SEND_ACK) != 0;
				}
				else
					ack = Bus.Write(tx);
				if ((value & I2C_CMD.STOP) != 0)
					Bus.Stop();
				status = (byte)((value & 0x0F) | (ack ? I2C_CMD.WAS_ACK : 0));
			}
		}

		public override byte Read(int offset, byte stored)
		{
			if (offset == cmdReg)
				return status;
			if (offset == dataReg && received)
				return rx;
			return stored;
		}
	}

	/// <summary>
	/// The open-drain lines of a bit-banged I2C bus at one register: bit 0 written 1 pulls the
	/// clock low, bit 1 written 1 pulls data low; bit 2 reads the clock line, bit 3 the data
	/// line. The slave side follows the lines: START/STOP while the clock is high, bits taken
	/// on the rising clock edge, its own bits (acknowledge, read data) put out after the
	/// falling edge.
	/// </summary>
	public class SimBitBangI2C : SimPart
	{
		private enum eState { Idle, Receive, AckOut, Send, AckIn }

		private readonly int reg;
		public readonly SimI2CBus Bus;
		private bool scl = true, masterSda = true, slaveSda = true;
		private eState state = eState.Idle;
		private int bits;
		private byte shift;
		private bool ack;

		public SimBitBangI2C(int reg, SimI2CBus bus)
		{
			this.reg = reg;
			Bus = bus;
		}

		private bool Sda { get { return masterSda && slaveSda; } }

		public override void Written(int offset, byte value)
		{
			if (offset != reg)
				return;
			bool newScl = (value & 0x01) == 0;
			bool oldSda = Sda;
			masterSda = (value & 0x02) == 0;
			if (scl && newScl && oldSda != Sda)
			{
				if (Sda)
				{
					Bus.Stop();
					state = eState.Idle;
				}
				else
				{
					Bus.Start();
					state = eState.Receive;
					bits = 0;
				}
				slaveSda = true;
			}
			if (newScl != scl)
			{
				scl = newScl;
				if (scl)
					Rising();
				else
					Falling();
			}
		}

		public override byte Read(int offset, byte stored)
		{
			if (offset != reg)
				return stored;
			return (byte)((stored & ~0x0C) | (scl ? 0x04 : 0) | (Sda ? 0x08 : 0));
		}

		private void Rising()
		{
			if (state == eState.Receive)
			{
				shift = (byte)((shift << 1) | (Sda ? 1 : 0));
				if (++bits == 8)
					ack = Bus.Write(shift);
			}
			else if (state == eState.AckIn)
				ack = !Sda;
		}

		private void Falling()
		{
			switch (state)
			{
				case eState.Receive:
					if (bits == 8)
					{
						state = eState.AckOut;
						slaveSda = !ack;
					}
					break;
				case eState.AckOut:
					slaveSda = true;
					if (!ack)
						state = eState.Idle;
					else if (Bus.Reading)
						NextByte();
					else
					{
						state = eState.Receive;
						bits = 0;
					}
					break;
				case eState.Send:
					if (--bits > 0)
						slaveSda = ((shift >> (bits - 1)) & 1) != 0;
					else
					{
						slaveSda = true;
						state = eState.AckIn;
					}
					break;
				case eState.AckIn:
					if (ack)
						NextByte();
					else
						state = eState.Idle;
					break;
			}
		}

		private void NextByte()
		{
			shift = Bus.Read();
			bits = 8;
			slaveSda = (shift & 0x80) != 0;
			state = eState.Send;
		}
	}

	/// <summary>
	/// A 24xx serial EEPROM: one or two word-address bytes (most significant first) set the
	/// pointer; bytes written after them are programmed at once, the pointer wrapping inside
	/// the page; reads go on from the pointer.
	/// </summary>
	public class SimI2CEEPROM : SimI2CDevice
	{
		public readonly byte[] Memory;
		private readonly int addressBytes, pageSize;
		private int pointer, count;

		public SimI2CEEPROM(int address, byte[] memory, int addressBytes, int pageSize) : base(address)
		{
			Memory = memory;
			this.addressBytes = addressBytes;
			this.pageSize = pageSize;
		}

		public override void Selected(bool reading)
		{
			count = 0;
		}

		public override bool Write(byte b)
		{
			if (count < addressBytes)
			{
				pointer = (count == 0 ? 0 : pointer << 8) | b;
				pointer %= Memory.Length;
			}
			else
			{
				Memory[pointer] = b;
				pointer = (pointer & ~(pageSize - 1)) | ((pointer + 1) & (pageSize - 1));
			}
			count++;
			return true;
		}

		public override byte Read()
		{
			byte b = Memory[pointer];
			pointer = (pointer + 1) % Memory.Length;
			return b;
		}
	}

	/// <summary>
	/// 8-channel 8-bit A/D converter. The command byte's channel select (C2 = channel bit 0,
	/// C1 C0 = channel bits 2..1) picks the input; input n sits at (n + 1) / 9 of the reference.
	/// </summary>
	public class SimADS7830 : SimI2CDevice
	{
		public byte Command;

		public SimADS7830(int address) : base(address) {}

		public override bool Write(byte b)
		{
			Command = b;
			return true;
		}

		public override byte Read()
		{
			int channel = ((Command >> 6) & 1) | (((Command >> 4) & 3) << 1);
			return (byte)((channel + 1) * 255 / 9);
		}
	}

	/// <summary>
	/// Temperature monitor: the first byte written is the register pointer; reads give the
	/// local temperature (0x00), the remote diode's (0x01) or the maker ID (0xFE).
	/// </summary>
	public class SimADM1032 : SimI2CDevice
	{
		public sbyte LocalTemperature = 40;
		public sbyte RemoteTemperature = 55;
		private byte pointer;
		private bool first;

		public SimADM1032(int address) : base(address) {}

		public override void Selected(bool reading)
		{
			first = !reading;
		}

		public override bool Write(byte b)
		{
			if (first)
				pointer = b;
			first = false;
			return true;
		}

		public override byte Read()
		{
			switch (pointer)
			{
				case 0x00: return (byte)LocalTemperature;
				case 0x01: return (byte)RemoteTemperature;
				case 0xFE: return 0x41;
				default: return 0;
			}
		}
	}
	#endregion

	#region DACs
	/// <summary>
	/// A DAC chip of the stand-in; Output holds each channel's code as the part resolves it.
	/// The I2C DACs take their words as a slave; the DACs behind an FPGA DAC port (address 0)
	/// take them through Shift.
	/// </summary>
	public abstract class SimDAC : SimI2CDevice
	{
		public readonly ushort[] Output;

		protected SimDAC(int address, int channels) : base(address)
		{
			Output = new ushort[channels];
		}

		/// <summary>
		/// A serial word shifted in by an FPGA DAC port.
		/// </summary>
		public virtual void Shift(ushort word) {}
	}

	/// <summary>
	/// Octal 12-bit DAC: control code 1..8 in the top four bits loads DAC A..H.
	/// </summary>
	public class SimMax5306 : SimDAC
	{
		public SimMax5306() : base(0, 8) {}

		public override void Shift(ushort word)
		{
			int code = word >> 12;
			if (code >= 1 && code <= 8)
				Output[code - 1] = (ushort)(word & 0x0FFF);
		}
	}

	/// <summary>
	/// Single 10-bit DAC: four dummy bits, ten data bits, two sub-LSB bits.
	/// </summary>
	public class SimMax504 : SimDAC
	{
		public SimMax504() : base(0, 1) {}

		public override void Shift(ushort word)
		{
			Output[0] = (ushort)((word >> 2) & 0x3FF);
		}
	}

	/// <summary>
	/// Quad 10-bit I2C DAC: words of two bytes; command 0..3 loads and updates DAC A..D, command
	/// 15 sets the power mode (bits 7..6) of the DACs selected in bits 11..8.
	/// </summary>
	public class SimMax5841 : SimDAC
	{
		public readonly bool[] Powered = new bool[4];
		private byte high;
		private bool second;

		public SimMax5841(int address) : base(address, 4) {}

		public override void Selected(bool reading)
		{
			second = false;
		}

		public override bool Write(byte b)
		{
			if (!second)
				high = b;
			else
			{
				int word = (high << 8) | b;
				int command = word >> 12;
				if (command < 4)
					Output[command] = (ushort)((word >> 2) & 0x3FF);
				else if (command == 15)
					for (int i = 0; i < 4; i++)
						if ((word & (0x800 >> i)) != 0)
							Powered[i] = ((word >> 6) & 3) == 0;
			}
			second = !second;
			return true;
		}
	}

	/// <summary>
	/// Quad 10-bit I2C DAC: a pointer byte selects DACs (bit n = DAC n), then two-byte words:
	/// power-down bits, CLR (0 clears all), LDAC (1 updates the outputs), data left-justified
	/// in 12 bits.
	/// </summary>
	public class SimAD5315 : SimDAC
	{
		private readonly ushort[] input = new ushort[4];
		private int count;
		private byte pointer, high;

		public SimAD5315(int address) : base(address, 4) {}

		public override void Selected(bool reading)
		{
			count = 0;
		}

		public override bool Write(byte b)
		{
			if (count == 0)
				pointer = b;
			else if (count % 2 == 1)
				high = b;
			else
			{
				ushort code = (ushort)((((high & 0x0F) << 8) | b) >> 2);
				for (int i = 0; i < 4; i++)
					if ((high & 0x20) == 0)
						input[i] = 0;
					else if ((pointer & (1 << i)) != 0)
						input[i] = code;
				if ((high & 0x30) != 0x20)
					Array.Copy(input, Output, 4);
			}
			count++;
			return true;
		}
	}

	/// <summary>
	/// An FPGA DAC port: a data word and a busy bit (bit 7) that starts the shift when written 1;
	/// the shift is done at once (the board's register rules show busy clear). With several
	/// DACs on the port, bit 6 of the busy byte and bit 6 of selectReg choose the DAC (DAC number
	/// bits 0 and 1).
	/// </summary>
	public class SimDACPort : SimPart
	{
		private readonly int dataReg, busyReg, selectReg;
		private readonly ushort dataMask;
		public readonly SimDAC[] Dacs;
		private byte low, high, select;

		public SimDACPort(int dataReg, int busyReg, ushort dataMask, int selectReg, params SimDAC[] dacs)
		{
			this.dataReg = dataReg;
			this.busyReg = busyReg;
			this.dataMask = dataMask;
			this.selectReg = selectReg;
			Dacs = dacs;
		}

		public override void Written(int offset, byte value)
		{
			if (offset == dataReg)
				low = value;
			if (offset == dataReg + 1)
				high = value;
			if (offset == selectReg)
				select = (byte)((value >> 6) & 1);
			if (offset == busyReg && (value & 0x80) != 0)
			{
				int n = (Dacs.Length == 1) ? 0 : ((value >> 6) & 1) | (select << 1);
				if (n < Dacs.Length)
					Dacs[n].Shift((ushort)(((high << 8) | low) & dataMask));
			}
		}
	}
	#endregion

	#region Microwire EEPROM and the A/D converter's serial port
	/// <summary>
	/// A 93CS56 on the user PROM lines (bit 3 chip select, bit 2 clock, bit 0 data in, bit 1
	/// data out): on rising clock edges it takes the start bit, the opcode and eight address
	/// bits; for READ (10) it answers with a dummy 0 and then the words from that address on,
	/// 16 bits each, most significant first. Word n is bytes 2n (low) and 2n+1 (high). EWEN
	/// (00 11xxxxxx) and EWDS (00 00xxxxxx) allow and forbid writing; WRITE (01) takes the 16
	/// data bits that follow into the word at once, and is ignored while writing is forbidden.
	/// Selected again, the part shows ready (1) on data out.
	/// </summary>
	public class SimMicrowireEEPROM : SimPart
	{
		private enum eState { Start, Instruction, Output, Input, Ignore }

		private readonly int reg;
		private readonly byte[] memory;
		private bool cs, clk, writable;
		private int dataOut = 1;
		private eState state;
		private int instruction, bits, address;

		public SimMicrowireEEPROM(int reg, byte[] memory)
		{
			this.reg = reg;
			this.memory = memory;
		}

		public override void Written(int offset, byte value)
		{
			if (offset != reg)
				return;
			bool newCs = (value & 0x08) != 0;
			bool newClk = (value & 0x04) != 0;
			if (!newCs || !cs)
			{
				state = eState.Start;
				dataOut = 1;
			}
			cs = newCs;
			if (cs && newClk && !clk)
				Rising(value & 1);
			clk = newClk;
		}

		public override byte Read(int offset, byte stored)
		{
			return (offset == reg) ? (byte)((stored & ~0x02) | (dataOut << 1)) : stored;
		}

		private void Rising(int bit)
		{
			switch (state)
			{
				case eState.Start:
					if (bit == 1)
					{
						state = eState.Instruction;
						instruction = 0;
						bits = 0;
					}
					break;
				case eState.Instruction:
					instruction = (instruction << 1) | bit;
					if (++bits == 10)
					{
						address = instruction & 0x7F;
						int sub = (instruction >> 6) & 3;
						if ((instruction >> 8) == 0 && (sub == 0 || sub == 3))
							writable = (sub == 3);
						state = ((instruction >> 8) == 2) ? eState.Output : ((instruction >> 8) == 1) ? eState.Input : eState.Ignore;
						dataOut = (state == eState.Output) ? 0 : 1;
						bits = 0;
					}
					break;
				case eState.Output:
					int word = memory[2 * address] | (memory[2 * address + 1] << 8);
					dataOut = (word >> (15 - bits)) & 1;
					if (++bits == 16)
					{
						bits = 0;
						address = (address + 1) & 0x7F;
					}
					break;
				case eState.Input:
					instruction = (instruction << 1) | bit;
					if (++bits < 16)
						break;
					if (writable)
					{
						memory[2 * address] = (byte)instruction;
						memory[2 * address + 1] = (byte)(instruction >> 8);
					}
					state = eState.Ignore;
					break;
			}
		}
	}

	/// <summary>
	/// The ADC08D1500's serial port: the FPGA shifts the 32-bit frame written at serialReg
	/// (header 0x001 in bits 31..20, register address in 19..16, data in 15..0) into the
	/// converter's register when the frame's top byte is written, at once (the board's register
	/// rules show its busy bit clear).
	/// </summary>
	public class SimADC08D1500 : SimPart
	{
		public readonly ushort[] Registers = new ushort[16];
		private readonly int serialReg;
		private readonly byte[] frame = new byte[4];

		public SimADC08D1500(int serialReg)
		{
			this.serialReg = serialReg;
		}

		public override void Written(int offset, byte value)
		{
			if (offset < serialReg || offset > serialReg + 3)
				return;
			frame[offset - serialReg] = value;
			uint f = BitConverter.ToUInt32(frame, 0);
			if (offset == serialReg + 3 && (f >> 20) == 0x001)
				Registers[(f >> 16) & 0xF] = (ushort)f;
		}
	}
	#endregion
}
