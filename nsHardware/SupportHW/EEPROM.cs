using System;
using System.Threading;

namespace nsNorriRix
{
	namespace nsHardware
	{
		namespace SupportHW
		{
			#region I2C transfers
			/// <summary>
			/// The transfers that the I2C chip drivers make over any II2C master, bit-banged or
			/// engine. Addresses are in the 8-bit form (0xA0 = 1010000 plus the write bit). Every
			/// transfer starts with START, so the bit-banged masters accept it on an idle bus,
			/// and ends with STOP, so it leaves the bus idle, also when it fails.
			/// </summary>
			public static class I2C_Transfer
			{
				/// <summary>
				/// START, the address byte for writing, then the bytes; the last one carries STOP.
				/// </summary>
				public static void Write(II2C i2c, int address, params byte[] bytes)
				{
					Address(i2c, (byte)(address & 0xFE));
					for (int i = 0; i < bytes.Length; i++)
						Send(i2c, address, bytes[i], i == bytes.Length - 1);
				}

				/// <summary>
				/// Writes the preamble (a word address or a command byte), then a repeated START
				/// with the address for reading, and reads dest.Length bytes: each acknowledged by
				/// the master but the last, which carries STOP.
				/// </summary>
				public static void Read(II2C i2c, int address, byte[] preamble, byte[] dest)
				{
					Address(i2c, (byte)(address & 0xFE));
					for (int i = 0; i < preamble.Length; i++)
						Send(i2c, address, preamble[i], false);
					Address(i2c, (byte)(address | 0x01));
					for (int i = 0; i < dest.Length; i++)
					{
						bool last = (i == dest.Length - 1);
						i2c.send_cmd((byte)(I2C_CMD.READ | (last ? I2C_CMD.STOP : I2C_CMD.SEND_ACK)));
						dest[i] = i2c.Data;
					}
				}

				private static void Address(II2C i2c, byte address)
				{
					i2c.Data = address;
					if (!i2c.send_cmd(I2C_CMD.START))
						Fail(i2c, address, "did not acknowledge its address");
				}

				private static void Send(II2C i2c, int address, byte b, bool stop)
				{
					i2c.Data = b;
					if (!i2c.send_cmd(stop ? I2C_CMD.STOP : I2C_CMD.WRITE))
					{
						if (stop)
							throw new exI2C(string.Format("I2C device 0x{0:X2} did not acknowledge a data byte", address & 0xFE));
						Fail(i2c, address, "did not acknowledge a data byte");
					}
				}

				/// <summary>
				/// Ends the transfer with an all-ones byte and STOP (no device is listening after a
				/// NACK), then throws exI2C.
				/// </summary>
				private static void Fail(II2C i2c, int address, string what)
				{
					i2c.Data = 0xFF;
					i2c.send_cmd(I2C_CMD.STOP);
					throw new exI2C(string.Format("I2C device 0x{0:X2} {1}", address & 0xFE, what));
				}
			}
			#endregion

			#region EEPROM_24xx64
			/// <summary>
			/// The user EEPROM: a 64 Kbit (8192 byte) I2C serial EEPROM at address 0xA0 with a
			/// two-byte word address. The whole part is read at construction; Data serves reads
			/// from that copy and writes each byte through to the part.
			/// </summary>
			[Serializable()]
			public class EEPROM_24xx64
			{
				private const int ADDRESS = 0xA0;
				private const int SIZE = 8192;
				/// <summary>
				/// Write cycle time of the part: it accepts nothing until the byte is programmed.
				/// </summary>
				private const int WRITE_CYCLE_MS = 5;

				private II2C i2c;
				public EEPROMBytes Data;

				public EEPROM_24xx64(II2C i2c)
				{
					this.i2c = i2c;
					byte[] contents = new byte[SIZE];
					I2C_Transfer.Read(i2c, ADDRESS, new byte[] { 0, 0 }, contents);
					Data = new EEPROMBytes(contents, WriteByte);
				}

				private void WriteByte(int address, byte value)
				{
					I2C_Transfer.Write(i2c, ADDRESS, (byte)(address >> 8), (byte)address, value);
					Thread.Sleep(WRITE_CYCLE_MS);
				}
			}

			/// <summary>
			/// The contents of a serial EEPROM as read at construction. Reading a byte uses the
			/// copy; writing a byte programs it in the part and in the copy. It converts to the
			/// byte[] of the whole part.
			/// </summary>
			[Serializable()]
			public class EEPROMBytes
			{
				private byte[] contents;
				private Action<int, byte> write;

				public EEPROMBytes(byte[] contents, Action<int, byte> write)
				{
					this.contents = contents;
					this.write = write;
				}

				public byte this[int address]
				{
					get { return contents[address]; }
					set
					{
						write(address, value);
						contents[address] = value;
					}
				}

				public static implicit operator byte[](EEPROMBytes e)
				{
					return e.contents;
				}
			}
			#endregion

			#region EEPROM_24xx02
			/// <summary>
			/// A 2 Kbit (256 byte) I2C serial EEPROM, such as the SPD EEPROM of a memory module,
			/// with a one-byte word address. The whole part is read at construction; a part that
			/// does not answer throws exI2C.
			/// </summary>
			[Serializable()]
			public class EEPROM_24xx02
			{
				public byte[] Data = new byte[256];

				public EEPROM_24xx02(II2C i2c, int address)
				{
					I2C_Transfer.Read(i2c, address, new byte[] { 0 }, Data);
				}
			}
			#endregion

			#region EEPROM_93CS56
			/// <summary>
			/// A 2 Kbit Microwire serial EEPROM (128 words of 16 bits) on the FPGA's user PROM
			/// lines. Each word is read with its own READ instruction: chip select, start bit 1,
			/// opcode 10, eight address bits clocked in on the rising clock edge; the part answers
			/// with a dummy 0 and the sixteen data bits, most significant first. Word n is kept
			/// in Data[2n] (low byte) and Data[2n+1] (high byte). Writing a byte of Data programs
			/// the word that holds it: erase/write enable, WRITE with the sixteen data bits, the
			/// wait until the part shows ready on its data out, erase/write disable.
			/// </summary>
			[Serializable()]
			public class EEPROM_93CS56
			{
				private const int WORDS = 128;
				/// <summary>
				/// Polls of the ready line before a write is taken as failed.
				/// </summary>
				private const int WRITE_POLLS = 100000;
				private ISerialEEProm port;
				private byte[] contents = new byte[2 * WORDS];
				public EEPROMBytes Data;

				public EEPROM_93CS56(ISerialEEProm port)
				{
					this.port = port;
					port.UPCS = 0;
					port.UPCLK = 0;
					port.UPPRE = 0;
					port.UPEN = 0;
					for (int w = 0; w < WORDS; w++)
					{
						ushort v = ReadWord(w);
						contents[2 * w] = (byte)v;
						contents[2 * w + 1] = (byte)(v >> 8);
					}
					Data = new EEPROMBytes(contents, WriteByte);
				}

				private void WriteByte(int address, byte value)
				{
					int w = address / 2;
					int word = (address % 2 == 0) ? (value | contents[2 * w + 1] << 8) : (contents[2 * w] | value << 8);
					port.UPEN = 1;
					// EWEN: start bit, opcode 00, address 11xxxxxx
					Send(0x4C0, 11, true);
					// WRITE: start bit, opcode 01, the word address, then the data
					Send(0x500 | w, 11, false);
					Send(word, 16, true);
					// The part programs the word, then shows ready (1) on data out while selected.
					port.UPCS = 1;
					for (int i = 0; port.UPDATA == 0; i++)
						if (i > WRITE_POLLS)
						{
							port.UPCS = 0;
							throw new exHardware("The serial EEPROM did not finish its write");
						}
					port.UPCS = 0;
					// EWDS: start bit, opcode 00, address 00xxxxxx
					Send(0x400, 11, true);
					port.UPEN = 0;
				}

				/// <summary>
				/// Clocks out the low count bits of bits, most significant first, with the part
				/// selected; it stays selected unless deselect is set.
				/// </summary>
				private void Send(int bits, int count, bool deselect)
				{
					port.UPCS = 1;
					for (int i = count - 1; i >= 0; i--)
						Clock((byte)((bits >> i) & 1));
					if (deselect)
						port.UPCS = 0;
				}

				private ushort ReadWord(int address)
				{
					// start bit, READ opcode 10, address A7..A0
					Send((0x6 << 8) | address, 11, false);
					// A part that is there drives the dummy 0 after the last address bit.
					if (port.UPDATA != 0)
					{
						port.UPCS = 0;
						throw new exHardware("The serial EEPROM does not answer");
					}
					ushort v = 0;
					for (int i = 15; i >= 0; i--)
					{
						port.UPCLK = 1;
						v |= (ushort)(port.UPDATA << i);
						port.UPCLK = 0;
					}
					port.UPCS = 0;
					return v;
				}

				private void Clock(byte bit)
				{
					port.UPDRIVE = bit;
					port.UPCLK = 1;
					port.UPCLK = 0;
				}
			}
			#endregion
		}
	}
}
