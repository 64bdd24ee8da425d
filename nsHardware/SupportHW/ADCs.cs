using System;

namespace nsNorriRix
{
	namespace nsHardware
	{
		namespace SupportHW
		{
			#region ADS7830
			/// <summary>
			/// 8-channel 8-bit I2C A/D converter. A conversion is a command byte (single-ended,
			/// the channel select bits, internal reference and converter on) followed by reading
			/// one byte.
			/// </summary>
			[Serializable()]
			public class ADS7830
			{
				private II2C i2c;
				private int address;

				public ADS7830(ref II2C i2c, int address)
				{
					this.i2c = i2c;
					this.address = address;
				}

				public byte ReadADC(byte channel)
				{
					if (channel > 7)
						throw new exInvalidChannel(channel);
					// SD = 1, C2 = channel bit 0, C1 C0 = channel bits 2..1, PD1 PD0 = 11
					byte command = (byte)(0x80 | ((channel & 1) << 6) | ((channel >> 1) << 4) | 0x0C);
					byte[] result = new byte[1];
					I2C_Transfer.Read(i2c, address, new byte[] { command }, result);
					return result[0];
				}
			}
			#endregion

			#region ADM1032
			/// <summary>
			/// I2C temperature monitor: the local (board) temperature in register 0x00 and the
			/// remote diode's in register 0x01, whole degrees C in two's complement.
			/// </summary>
			[Serializable()]
			public class ADM1032
			{
				private II2C i2c;
				private int address;

				public ADM1032(II2C i2c, int address)
				{
					this.i2c = i2c;
					this.address = address;
				}

				public int Int_Temp
				{
					get { return ReadTemperature(0x00); }
				}

				public int Ext_Temp
				{
					get { return ReadTemperature(0x01); }
				}

				private int ReadTemperature(byte register)
				{
					byte[] value = new byte[1];
					I2C_Transfer.Read(i2c, address, new byte[] { register }, value);
					return (sbyte)value[0];
				}
			}
			#endregion

			#region ADC08D1500
			/// <summary>
			/// The ADC08D1500's serial setup. The FPGA shifts a 32-bit frame to the converter: the
			/// header 0000 0000 0001, the register address in four bits and 16 data bits; busy is
			/// set while it shifts. The registers are write-only, so the driver keeps a copy.
			/// Configuration register (1h): bit 15 = 1, DCS 14, DCP 13, nDE 12, OV 11, OE 10,
			/// bits 9..0 = 1. Extended configuration register (9h): DES 15, IS 14, bits 12..0 = 1.
			/// </summary>
			[Serializable()]
			public class ADC08D1500
			{
				private const uint HEADER = 0x00100000;
				private const int CONFIG = 0x1;
				private const int EXTCONFIG = 0x9;
				private IRegister serial;
				private IRegister busy;
				private ushort config = 0xB3FF;
				private ushort extConfig = 0x1FFF;

				public ADC08D1500(IRegister serial, IRegister busy)
				{
					this.serial = serial;
					this.busy = busy;
				}

				public int DCS { get { return Get(config, 14); } set { SetConfig(14, value); } }
				public int DCP { get { return Get(config, 13); } set { SetConfig(13, value); } }
				public int nDE { get { return Get(config, 12); } set { SetConfig(12, value); } }
				public int OV { get { return Get(config, 11); } set { SetConfig(11, value); } }
				public int OE { get { return Get(config, 10); } set { SetConfig(10, value); } }
				public int DES { get { return Get(extConfig, 15); } set { SetExtConfig(15, value); } }
				public int IS { get { return Get(extConfig, 14); } set { SetExtConfig(14, value); } }

				private static int Get(ushort register, int bit)
				{
					return (register >> bit) & 1;
				}

				private static ushort With(ushort register, int bit, int value)
				{
					return (ushort)((register & ~(1 << bit)) | ((value & 1) << bit));
				}

				private void SetConfig(int bit, int value)
				{
					config = With(config, bit, value);
					WriteRegister(CONFIG, config);
				}

				private void SetExtConfig(int bit, int value)
				{
					extConfig = With(extConfig, bit, value);
					WriteRegister(EXTCONFIG, extConfig);
				}

				/// <summary>
				/// Sends one register frame and waits until the FPGA has shifted it.
				/// </summary>
				internal void WriteRegister(int address, ushort value)
				{
					WaitIdle();
					serial.Set(HEADER | (uint)(address << 16) | value);
					WaitIdle();
				}

				private void WaitIdle()
				{
					for (int i = 0; busy.Get() != 0; i++)
						if (i > 1000000)
							throw new exHardware("Timeout Waiting for the ADC08D1500 Serial Interface");
				}
			}

			/// <summary>
			/// The ADC08D1500's offset registers as a DAC: channel 0 = I (2h), 1 = Q (Ah). The
			/// register holds an 8-bit magnitude (bits 15..8) and a sign (bit 7, 1 = negative),
			/// bits 6..0 = 1; the DAC code 0..510 maps to -255..+255, mid-scale 255 = no offset.
			/// </summary>
			[Serializable()]
			public class ADC08D1500_OFFSET : DAC_Base
			{
				private static readonly int[] registers = { 0x2, 0xA };
				private ADC08D1500 chip;

				public ADC08D1500_OFFSET(ADC08D1500 chip) : base(2, 510, 9, 1)
				{
					this.chip = chip;
				}

				protected override void Load(byte channel, ushort value)
				{
					int offset = Math.Min((int)value, MaxValue) - 255;
					int sign = (offset < 0) ? 0x80 : 0;
					chip.WriteRegister(registers[channel], (ushort)((Math.Abs(offset) << 8) | sign | 0x7F));
				}
			}

			/// <summary>
			/// The ADC08D1500's full-scale voltage adjust registers as a DAC: channel 0 = I (3h),
			/// 1 = Q (Bh). The 9-bit code 0..511 goes into bits 15..7, bits 6..0 = 1; mid-scale
			/// is the nominal full scale.
			/// </summary>
			[Serializable()]
			public class ADC08D1500_FSVA : DAC_Base
			{
				private static readonly int[] registers = { 0x3, 0xB };
				private ADC08D1500 chip;

				public ADC08D1500_FSVA(ADC08D1500 chip) : base(2, 511, 9, 1)
				{
					this.chip = chip;
				}

				protected override void Load(byte channel, ushort value)
				{
					chip.WriteRegister(registers[channel], (ushort)(((value & 0x1FF) << 7) | 0x7F));
				}
			}
			#endregion
		}
	}
}
