/*
 * Checks the chip drivers that sit on each board's bus master: the user EEPROM read at open,
 * EEPROM writes, a chip that gives no acknowledge, and DAC channel mapping. Each test builds a
 * hardware object on a default simulated board and then checks the simulated chip through
 * SimBoard.Open. The write test restores the byte it changes.
 */
using System;
using System.Linq;
using nsNorriRix.nsHardware.nsAL1G;
using nsNorriRix.nsHardware.nsAL212;
using nsNorriRix.nsHardware.nsAL4108;
using nsNorriRix.nsHardware.SupportHW;
using Xunit;

namespace nsNorriRix.Tests
{
	/// <summary>
	/// The chip drivers over the boards' bus masters and the simulated chips behind them.
	/// Default boards: 0 = AL212 (bit-banged I2C), 2 = AL4108 (I2C engine), 3 = AL1G (Microwire).
	/// </summary>
	public class ChipTests
	{
		/// <summary>
		/// Reads bytes 5 to 8 as a little-endian int, because shifts bind tighter than the ors;
		/// bytes 01 02 00 00 give 0x0201, which is 513.
		/// </summary>
		static int Serial(byte[] eeprom)
		{
			return eeprom[5] | eeprom[6] << 8 | eeprom[7] << 16 | eeprom[8] << 24;
		}

		[Fact]
		public void OpeningBoardsReadsTheirUserEEPROMThroughEachBusKind()
		{
			HW_212 al212 = new HW_212(0);
			Assert.Equal(SimBoard.Open(0).SerialNumber, Serial(al212.userEEPROM.Data));
			Assert.Equal(SimBoard.CustomerNumber, al212.userEEPROM.Data[12] | al212.userEEPROM.Data[13] << 8);

			HW_4108 al4108 = new HW_4108(2, false);
			Assert.Equal(SimBoard.Open(2).SerialNumber, Serial(al4108.userEEPROM.Data));
			Assert.True(al4108.featureMap.ValidFearuteMap && al4108.featureMap.DualChannel);

			HW_1G al1g = new HW_1G(3);
			Assert.Equal(SimBoard.Open(3).SerialNumber, Serial(al1g.userEEPROM.Data));
			Assert.Equal(SimBoard.Open(3).Revision, al1g.FPGA.PCBREV);
			Assert.True(al1g.featureMap.ValidFearuteMap);
		}

		[Fact]
		public void EEPROMByteWrittenIsReadBackByTheNextOpen()
		{
			// the AL212's 24xx64 (board 0) and the AL1G's 93CS56 (board 3)
			foreach (int n in new[] { 0, 3 })
			{
				// Each call opens the board again, so the read on the next line shows the byte
				// survived a new open.
				Func<EEPROMBytes> open = () => n == 0 ? new HW_212(0).userEEPROM.Data : new HW_1G(3).userEEPROM.Data;
				byte old = open()[13];
				try
				{
					open()[13] = 0xA5;
					Assert.Equal(0xA5, open()[13]);
					Assert.Equal(0xA5, SimBoard.Open(n).UserEEPROM[13]);
				}
				finally
				{
					// Puts the old byte back, because the simulated board keeps its state for
					// later tests.
					open()[13] = old;
				}
			}
		}

		[Fact]
		public void ChipThatDoesNotAcknowledgeThrowsAndLeavesTheBusIdle()
		{
			FPGA_212 fpga = new FPGA_212(0, false);
			// No chip answers at 0xA4; the next read on the same bus shows the failure left the
			// bus usable.
			Assert.Throws<exI2C>(() => new EEPROM_24xx02(fpga.i2c, 0xA4));
			Assert.Equal(SimBoard.Open(0).SerialNumber, Serial(new EEPROM_24xx64(fpga.i2c).Data));
		}

		[Fact]
		public void DACValuesReachTheChipTheChannelMapsTo()
		{
			HW_4108 hw = new HW_4108(2, false);
			hw.dacs["B_ADOffset"] = 1234;
			hw.dacs["C_InputOffset"] = 777;
			hw.dacs["A_FineGain"] = 2048;
			hw.dacs["BNCTriggerRef"] = 4092;
			SimBoard board = SimBoard.Open(2);
			SimDAC[] port = board.Parts.OfType<SimDACPort>().Single().Dacs;
			// Index 6 on the following lines reads back the same 1234, so B_ADOffset is channel 6.
			Assert.Equal(1234, port[0].Output[6]);
			Assert.Equal(777, port[1].Output[0]);
			// The chip receives the value shifted right by two: 4092 >> 2 gives 1023.
			Assert.Equal(4092 >> 2, port[2].Output[0]);
			// This fine gain value goes over the I2C engine's bus to the MAX5841 at 0xBA, where
			// 2048 >> 2 gives 512.
			Assert.Equal(2048 >> 2, board.Parts.OfType<SimI2CEngine>().Single().Bus.Devices.OfType<SimMax5841>().Single(d => d.Address == 0xBA).Output[0]);
			Assert.Equal(1234, hw.dacs[6]);
		}

		[Fact]
		public void DACChannelOutOfRangeIsRejected()
		{
			HW_212 hw = new HW_212(0);
			Assert.Throws<exInvalidChannel>(() => hw.dacs[8] = 1);
			Assert.Throws<exInvalidChannel>(() => new HW_4108(2, false).dacs.SetDAC(25, 1));
		}
	}
}
