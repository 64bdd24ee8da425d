using System;

namespace nsNorriRix
{
	namespace nsHardware
	{
		namespace SupportHW
		{
			#region DAC_Base
			/// <summary>
			/// What every DAC chip driver shares: the channel check, the copy of the last value
			/// written to each channel (the parts are write-only), the settle times and the
			/// power-up state. A subclass only sends one channel's value to its part.
			/// </summary>
			[Serializable()]
			public abstract class DAC_Base : IDAC
			{
				private ushort[] values;
				private bool[] written;
				private int[] settleTimes;
				private int maxValue;
				private int resolution;
				private bool poweredUp;

				protected DAC_Base(int channels, int maxValue, int resolution, int settleTime)
				{
					values = new ushort[channels];
					written = new bool[channels];
					settleTimes = new int[channels];
					for (int i = 0; i < channels; i++)
						settleTimes[i] = settleTime;
					this.maxValue = maxValue;
					this.resolution = resolution;
				}

				/// <summary>
				/// Sends value to the channel of the part.
				/// </summary>
				protected abstract void Load(byte channel, ushort value);

				public ushort this[byte channel]
				{
					get
					{
						CheckChannel(channel);
						if (!written[channel])
							throw new exDACUninitlized();
						return values[channel];
					}
					set
					{
						CheckChannel(channel);
						if (!poweredUp)
							throw new exDACPoweredDown();
						Load(channel, value);
						values[channel] = value;
						written[channel] = true;
						if (settleTimes[channel] > SettleTime)
							SettleTime = settleTimes[channel];
					}
				}

				public int MaxValue { get { return maxValue; } }
				public int MinValue { get { return 0; } }
				public int Resolution { get { return resolution; } }
				public int SettleTime { get; set; }

				public void SetSettleTime(byte channel, int microseconds)
				{
					CheckChannel(channel);
					settleTimes[channel] = microseconds;
				}

				public virtual void PowerUp()
				{
					poweredUp = true;
				}

				private void CheckChannel(byte channel)
				{
					if (channel >= values.Length)
						throw new exInvalidChannel(channel);
				}

				/// <summary>
				/// Shifts one serial word out through the FPGA: waits until the port is idle,
				/// writes the word, sets Busy to start the shift (the 212 port starts only then)
				/// and waits until it is done.
				/// </summary>
				protected static void Shift(IRegDAC port, ushort word)
				{
					WaitIdle(port);
					port.Data = word;
					port.Busy = true;
					WaitIdle(port);
				}

				private static void WaitIdle(IRegDAC port)
				{
					for (int i = 0; port.Busy; i++)
						if (i > 1000000)
							throw new exDACException("Timeout Waiting for the DAC to Shift its Data");
				}
			}
			#endregion

			#region Max5306
			/// <summary>
			/// Octal 12-bit serial DAC behind an FPGA DAC port. Its 16-bit word holds the control
			/// code in the top four bits, 0001 to 1000 loading and updating DAC A to H, and the
			/// 12 data bits below.
			/// </summary>
			[Serializable()]
			public class Max5306 : DAC_Base
			{
				private IRegDAC port;

				public Max5306(ref IRegDAC port) : base(8, 4095, 12, 10)
				{
					this.port = port;
				}

				protected override void Load(byte channel, ushort value)
				{
					Shift(port, (ushort)(((channel + 1) << 12) | (value & 0x0FFF)));
				}
			}
			#endregion

			#region Max504
			/// <summary>
			/// Single 10-bit serial DAC behind an FPGA DAC port. Its 16-bit word is four dummy
			/// bits, the 10 data bits and two sub-LSB bits, so a 12-bit code (0..4095) goes into
			/// the low 12 bits and the part keeps its top 10.
			/// </summary>
			[Serializable()]
			public class Max504 : DAC_Base
			{
				private IRegDAC port;

				public Max504(ref IRegDAC port) : base(1, 4095, 10, 25)
				{
					this.port = port;
				}

				protected override void Load(byte channel, ushort value)
				{
					Shift(port, (ushort)(value & 0x0FFF));
				}
			}
			#endregion

			#region Max5841
			/// <summary>
			/// Quad 10-bit I2C DAC. Each write is two bytes: a four-bit command (0000 to 0011
			/// load DAC A to D and update the outputs, 1111 the extended power command) and the
			/// 10 data bits with two sub-LSB bits, so a 12-bit code (0..4095) fills the low 12
			/// bits of the word.
			/// </summary>
			[Serializable()]
			public class Max5841 : DAC_Base
			{
				private II2C i2c;
				private int address;

				public Max5841(ref II2C i2c, int address) : base(4, 4095, 10, 10)
				{
					this.i2c = i2c;
					this.address = address;
				}

				protected override void Load(byte channel, ushort value)
				{
					ushort word = (ushort)((channel << 12) | (value & 0x0FFF));
					I2C_Transfer.Write(i2c, address, (byte)(word >> 8), (byte)word);
				}

				/// <summary>
				/// Extended command: all four DACs selected, power mode 00 = powered up.
				/// </summary>
				public override void PowerUp()
				{
					I2C_Transfer.Write(i2c, address, 0xFF, 0x00);
					base.PowerUp();
				}
			}
			#endregion

			#region AD5315
			/// <summary>
			/// Quad 10-bit I2C DAC. A write is a pointer byte selecting the DAC (bit n = DAC n),
			/// then a data word: power-down bits 00, CLR = 1 (no clear), LDAC = 1 (update the
			/// outputs now) and the data left-justified in 12 bits, so a 12-bit code (0..4095)
			/// goes in whole and the part keeps its top 10 bits.
			/// </summary>
			[Serializable()]
			public class AD5315 : DAC_Base
			{
				private II2C i2c;
				private int address;

				public AD5315(ref II2C i2c, int address) : base(4, 4095, 10, 10)
				{
					this.i2c = i2c;
					this.address = address;
				}

				protected override void Load(byte channel, ushort value)
				{
					I2C_Transfer.Write(i2c, address, (byte)(1 << channel),
						(byte)(0x30 | ((value >> 8) & 0x0F)), (byte)value);
				}
			}
			#endregion
		}
	}
}
