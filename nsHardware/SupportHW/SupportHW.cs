using System;

namespace nsNorriRix
{
	namespace nsHardware
	{
		namespace SupportHW
		{
			#region Registers
			/// <summary>
			/// Sizes of a register access. The plain sizes write the whole register; the RBW sizes
			/// read, modify and write, keeping the bits outside the field's mask.
			/// </summary>
			public enum eREG_SIZE { BYTE, WORD, LONG, RBW_BYTE, RBW_WORD, RBW_LONG };

			/// <summary>
			/// A field of a hardware register. Get reads the hardware every time, so a caller may
			/// poll it.
			/// </summary>
			public interface IRegister
			{
				uint Get();
				void Set(uint V);
			}

			/// <summary>
			/// Byte, word and dword access at a byte offset of a board's register window; words and
			/// dwords are little-endian.
			/// </summary>
			public interface ISizedRegister
			{
				byte Get_byte(int address);
				ushort Get_ushort(int address);
				uint Get_uint(int address);
				void Set_byte(int address, byte v);
				void Set_ushort(int address, ushort v);
				void Set_uint(int address, uint v);
			}
			#endregion

			#region Serial buses
			/// <summary>
			/// Command flags of the bit-banged I2C masters. They have the values of I2C_CMD, so one
			/// chip driver talks to bit-banged and engine buses alike: WRITE_CMD clocks a byte in
			/// from the bus, ACK_CLOSE drives the acknowledge of the ninth clock.
			/// </summary>
			public enum eI2C_CMD { WRITE_CMD = 0x01, ACK_CLOSE = 0x02, STOP = 0x04, START = 0x08 };

			/// <summary>
			/// An I2C bus master. send_cmd runs one byte cycle of nine clocks, with the START, STOP,
			/// READ and SEND_ACK flags of I2C_CMD; Data holds the byte sent or received. The result
			/// is true when the ninth bit was acknowledged (the data line low).
			/// </summary>
			public interface II2C
			{
				byte Data { get; set; }
				bool send_cmd(byte command);
			}

			/// <summary>
			/// The FPGA port of a serial DAC: Data shifts one word out, Busy is true while it
			/// shifts.
			/// </summary>
			public interface IRegDAC
			{
				ushort Data { set; }
				bool Busy { get; set; }
			}

			/// <summary>
			/// A DAC chip. The parts are write-only, so reading a channel returns the last value
			/// written. A write raises SettleTime (in microseconds) to that channel's settle time;
			/// the board classes wait for it and set it back to 0.
			/// </summary>
			public interface IDAC
			{
				ushort this[byte channel] { get; set; }
				int MaxValue { get; }
				int MinValue { get; }
				int Resolution { get; }
				int SettleTime { get; set; }
				void SetSettleTime(byte channel, int microseconds);
				void PowerUp();
			}

			/// <summary>
			/// The lines of a Microwire serial EEPROM as the FPGA drives them: PRE, program enable,
			/// chip select, clock, the data in from the part (UPDATA) and the data out to it
			/// (UPDRIVE).
			/// </summary>
			public interface ISerialEEProm
			{
				byte UPPRE { get; set; }
				byte UPEN { get; set; }
				byte UPCS { get; set; }
				byte UPCLK { get; set; }
				byte UPDATA { get; }
				byte UPDRIVE { get; set; }
			}
			#endregion
		}
	}
}
