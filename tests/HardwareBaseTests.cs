/*
 * Covers board enumeration through both drivers, single-bit register fields, and FPGA image
 * loading. Tests that need a board list other than the default go through WithBoards. WithBoards
 * rewrites the config file and restores it afterwards, so the change reaches only the code run
 * inside it.
 */
using System;
using System.IO;
using nsNorriRix.nsAPI;
using nsNorriRix.nsHardware;
using nsNorriRix.nsHardware.nsAL212;
using nsNorriRix.nsHardware.SupportHW;
using Xunit;

// The simulated boards keep their state per board number, so tests must not open them at the
// same time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace nsNorriRix.Tests
{
	/// <summary>
	/// Board enumeration, the register layer over the board's window, FPGA image loading.
	/// </summary>
	public class HardwareBaseTests
	{
		/// <summary>
		/// Runs with the SimBoards setting of AL.NET.config set to list (and the more settings),
		/// then restores the file.
		/// </summary>
		internal static void WithBoards(string list, Action run, string more = "")
		{
			// The path is relative to the working directory, so this is the config file that the
			// drivers under test read.
			string path = Path.GetFullPath("AL.NET.config");
			// A null value means there was no file, so the restore step deletes the file instead
			// of writing it back.
			string saved = File.Exists(path) ? File.ReadAllText(path) : null;
			// The extra settings are inserted unescaped into the ALN_Hardware section.
			File.WriteAllText(path, "<configuration><ALN_Hardware><add key=\"SimBoards\" value=\"" + list + "\"/>" + more + "</ALN_Hardware></configuration>");
			try { run(); }
			finally
			{
				if (saved == null) File.Delete(path);
				else File.WriteAllText(path, saved);
			}
		}

		[Fact]
		public void BothDriversListTheBoardsWithTypeAndSerialNumber()
		{
			// These are the default simulated boards, in the order both drivers must list them.
			eBoardType[] expected = { eBoardType.AL212, eBoardType.AL8200, eBoardType.AL4108, eBoardType.AL1G,
				eBoardType.AL500, eBoardType.AL82G, eBoardType.AL83G, eBoardType.AL8xGT1 };
			ALDriver api = new ALDriver();
			nsHardware.nsALDriver.ALDriver hw = new nsHardware.nsALDriver.ALDriver();
			Assert.Equal(expected, Array.ConvertAll(api.boards, b => b.BoardType));
			Assert.Equal(expected, Array.ConvertAll(hw.boards, b => b.BoardType));
			int[] serials = Array.ConvertAll(hw.boards, b => b.SerialNumber);
			Assert.Equal(serials, Array.ConvertAll(api.boards, b => b.SerialNumber));
			// The serial numbers must all differ, because the set would drop duplicates.
			Assert.Equal(serials.Length, new System.Collections.Generic.HashSet<int>(serials).Count);
		}

		[Fact]
		public void UnknownIDsAreListedAsUnknownThroughTheOlderDriver()
		{
			// Entries are separated by semicolons and their settings by commas; the sn=77 of the
			// first entry comes back as that board's serial number.
			WithBoards("0x1234,sn=77,drv=35;0x20F7/0x777,drv=35", () =>
			{
				Assert.Equal(0, ALPLX_44.GetNumberofBoards());
				ALDriver api = new ALDriver();
				nsHardware.nsALDriver.ALDriver hw = new nsHardware.nsALDriver.ALDriver();
				Assert.Equal(new[] { eBoardType.Unknown, eBoardType.Unknown }, Array.ConvertAll(api.boards, b => b.BoardType));
				Assert.Equal(new[] { eBoardType.Unknown, eBoardType.Unknown }, Array.ConvertAll(hw.boards, b => b.BoardType));
				Assert.Equal(77, hw.boards[0].SerialNumber);
			});
		}

		[Fact]
		public void RegisterFieldsWriteOnlyTheirBitsAndRejectWideValues()
		{
			FPGA_212 fpga = new FPGA_212(0, false);
			// All these fields share register 0xC0, so each write has to change only its own bit.
			fpga.ADCCOUPLE = 1;
			fpga.A50TERM = 1;
			fpga.B50TERM = 1;
			fpga.A50TERM = 0;
			Assert.Equal(1, fpga.ADCCOUPLE);
			Assert.Equal(0, fpga.A50TERM);
			// Two fields remain set, leaving bits 0 and 3, which gives 0x09.
			Assert.Equal(0x09, fpga.ReadByte(0xC0));
			// The value 2 does not fit a one-bit field, and the next check shows the register kept
			// its value.
			Assert.Throws<exRegister>(() => fpga.B50TERM = 2);
			Assert.Equal(0x09, fpga.ReadByte(0xC0));
		}

		[Fact]
		public void FPGAImageLoadReachesDone()
		{
			FPGA_212 fpga = new FPGA_212(0, true);
			// The mask 0x0D keeps bits 0, 2 and 3, so all three flags must be set there.
			Assert.Equal((byte)(eFCC.CONF_DONE | eFCC.CONF_STATUS | eFCC.CONF_READY), (byte)(fpga.FCC & 0x0D));
		}

		[Fact]
		public void FPGALoadFailsWhenTheChipNeverReportsDoneOrTheNamedImageIsMissing()
		{
			// The fpga=fail setting makes the simulated chip never report done.
			WithBoards("0x102C,fpga=fail", () =>
			{
				exFPGALoadFailed e = Assert.Throws<exFPGALoadFailed>(() => new FPGA_212(0, true));
				Assert.Contains("Finish", e.Message);
			});
			// This names an image file that does not exist for the AL212 entry.
			WithBoards("0x102C", () => Assert.Throws<exRBFFile>(() => new FPGA_212(0, true)),
				"<add key=\"AL212_RBFFileName\" value=\"missing.rbf\"/>");
		}
	}
}
