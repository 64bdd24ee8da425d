/*
 * Exercises the AL82G and AL83G boards on simulated boards 5 and 6, through the API classes and
 * directly on the hardware driver. The tests cover identity and diagnostics, switching the channel
 * mode, how parameters land in FPGA registers and DACs, and gate results from synchronous,
 * asynchronous, single-channel, averaged and free-running collections. Params builds the shared
 * acquisition. At 1000 MHz its two-channel form yields 2200-sample records (2.2 us), and the
 * one-channel form yields only G1's 2 us. Each test opens its own wrapper on the same board
 * number, and Probe makes the driver behind the API class readable.
 */
using System;
using System.Linq;
using System.Threading;
using nsNorriRix.nsAPI;
using LedColors = nsNorriRix.nsHardware.LedColors;
using nsNorriRix.nsHardware.SupportHW;
using Xunit;
using HW = nsNorriRix.nsHardware.nsAL8XG;

namespace nsNorriRix.Tests
{
	/// <summary>
	/// The AL82G (board 5 of the default list) and AL83G (board 6) through nsAPI.AL82G
	/// and AL83G, and their calibration at the hardware layer.
	/// </summary>
	public class AL8XGTests
	{
		/// <summary>The API board with its hardware driver in reach.</summary>
		class Probe : nsAPI.AL82G
		{
			/// <summary>
			/// Opens board 5 exactly as the API class does, so driver state can be read back after
			/// a collection.
			/// </summary>
			public Probe(int channels) : base(5, channels) {}
			/// <summary>
			/// Hands out the inherited driver field so asserts can read its FPGA registers, DAC
			/// values and calibration table.
			/// </summary>
			public HW.AL8XG Board { get { return board; } }
		}

		/// <summary>
		/// 1000 MHz; gate G1 on A (0..2 us, 10 %); with two channels follower F1 on B (falling
		/// through -10 %) and gate G2 on B from 0.1 us before F1's crossing for 0.3 us.
		/// </summary>
		static AcqParams_AL8XG Params(bool twoChannels = true)
		{
			AcqParams_AL8XG ap = new AcqParams_AL8XG();
			ap.SampleRate = new Frequency(1000.0);
			// The fourth argument to AddGate is the threshold, here 0.1 of the range. The two
			// times are start and length, so G1 covers 0 to 2 us under ABS on channel index 0.
			ap.AddGate("G1", new Time(0.0), new Time(2.0), 0.1, "ABS", 0);
			if (twoChannels)
			{
				// SyncCollection checks this falling crossing of -0.1 as the first channel B
				// sample at or below -13 whose predecessor is above -13.
				ap.AddGate("F1", new Time(0.0), new Time(2.0), -0.1, "ABS", eEdgeMode.Falling, 1);
				// Because G2's parent is F1, its -0.1 us start counts from F1's crossing. At 1000
				// MHz that is 100 samples before TFE, as SyncCollection asserts.
				ap.AddGate("G2", new Time(-0.1), new Time(0.3), 0.1, "F1", 1);
			}
			return ap;
		}

		[Fact]
		public void OpenGivesIdentityDiagnosticsTestVoltagesAndCapabilities()
		{
			nsAPI.AL82G b = new nsAPI.AL82G(5, 2);
			Assert.Equal("AL82G", b.BoardType);
			Assert.Equal(1006, b.SerialNumber);
			string d = b.Diagnostics;
			Assert.Contains("Serial Number : 1006", d);
			Assert.Contains("+5 Volts bus Supply", d);
			// Counts the lines that report a voltage or a temperature and expects 24 of them.
			Assert.Equal(24, d.Split('\n').Count(l => l.Contains(" Volts ") || l.Contains(" deg C ")));
			Capabilities c = b.GetCapabilities;
			Assert.Equal(2, c.Channels.Length);
			// In two-channel mode the rates begin 1000 and 500 MHz. The one-channel mode below
			// doubles the top rate to 2000 MHz.
			Assert.Equal(new[] { 1000.0, 500.0 }, c.SampleRates.Take(2).Select(f => f.MHz));
			Assert.Equal(24, c.Channels[1].GateCaps.Single(g => g.Name == "Gate").Count);
			nsAPI.AL83G b3 = new nsAPI.AL83G(6, 2);
			Assert.Equal("AL83G", b3.BoardType);
			Assert.Equal(1007, b3.SerialNumber);
			Assert.Equal(1500.0, b3.GetCapabilities.SampleRates[0].MHz);
		}

		[Fact]
		public void ChannelModeSwitchesTheDriverBothWays()
		{
			nsAPI.AL82G b = new nsAPI.AL82G(5, 2);
			b.SetNumChannels(1);
			Assert.Equal("AL82G_1C", b.BoardType);
			Assert.Equal(2000.0, b.GetCapabilities.SampleRates[0].MHz);
			// Params(false) drops F1 and G2, which would need the missing channel B. That leaves
			// G1's 2 us, or 4000 samples at 2000 MHz.
			AcqParams_AL8XG ap = Params(false);
			ap.SampleRate = new Frequency(2000.0);
			Result8MultiChannel r = b.CollectAllChannels_Sync(ap);
			Assert.Equal(4000, r.Channel.Single().Waveform8.Length);
			Assert.True(r.Channel[0].PPF("G1"));
			// Switching back must restore the two-channel type and capabilities, so the mode
			// change works in both directions.
			b.SetNumChannels(2);
			Assert.Equal("AL82G", b.BoardType);
			Assert.Equal(2, b.GetCapabilities.Channels.Length);
		}

		[Fact]
		public void SampleRateTriggerInputRangeOffsetsAndGatesReachTheBoard()
		{
			Probe b = new Probe(2);
			AcqParams_AL8XG ap = Params();
			// These settings change channel A only, so each one can be traced to a single FPGA
			// register or DAC.
			ap.SampleRate = new Frequency(500.0);
			ap.TriggerMode = AcqParams.eTriggerMode.BNC;
			ap.ChanParams[0].InputRange = new Voltage(0.5);
			((ChanParams_AL8XG)ap.ChanParams[0]).InputOffset = 10;
			ap.ChanParams[0].ADOffset = 5;
			Result8MultiChannel r = b.CollectAllChannels_Sync(ap);
			HW.FPGA_8XG fpga = b.Board.hardware.FPGA;
			HW.Calibration a = b.Board.hardware.cal.GetChanA(500);
			// The asserts pin the encodings. 500 MHz writes SAMPLERATE 1 and the BNC trigger
			// writes TRIGSRC 2. A's 0.5 V range writes AGAIN 6, while B, left at its default
			// range, keeps BGAIN 0.
			Assert.Equal(1, fpga.SAMPLERATE);
			Assert.Equal(2, fpga.TRIGSRC);
			Assert.Equal(6, fpga.AGAIN);
			Assert.Equal(0, fpga.BGAIN);
			// The DAC values add the 500 MHz calibration of channel A to the requested offsets.
			// For example, an input offset of 10 with In_Offset c writes 10 + c.
			Assert.Equal(10 + a.In_Offset, b.Board.hardware.dacs["A_INPUTOFFSET"]);
			Assert.Equal(5 + a.AD_Offset, b.Board.hardware.dacs["A_FINEOFFSET"]);
			// 2.2 us at 500 MHz; channel A at twice the gain of B shows the pulse twice as high
			Assert.Equal(1100, r.Channel[0].Waveform8.Length);
			// A's peak and twice the depth of B's negative pulse may differ by up to 2 codes.
			Assert.InRange(r.Channel[0].Waveform8.Max() - 2 * -r.Channel[1].Waveform8.Min(), -2, 2);
		}

		[Fact]
		public void SyncCollectionOfAllChannelsReportsThePulseInTheGates()
		{
			Result8MultiChannel r = new nsAPI.AL82G(5, 2).CollectAllChannels_Sync(Params());
			sbyte[] a = r.Channel[0].Waveform8, b = r.Channel[1].Waveform8;
			Assert.Equal(2200, a.Length);
			Assert.True(r.Channel[0].PPF("G1"));
			// PP_Int gives the 8-bit peak shifted into 16 bits, so it equals the waveform maximum
			// << 8.
			Assert.Equal(a.Max() << 8, r.Channel[0].PP_Int("G1"));
			// A peak time measured from the waveform start is an index into Waveform8 and must
			// land on the maximum.
			Assert.Equal(a.Max(), a[r.Channel[0].TPP_Samples("G1", ResultBase.eTimeReference.FromWFStart)]);
			GateResultNode f1 = r.Channel[1].GateResultTree.Gate("F1"), g2 = r.Channel[1].GateResultTree.Gate("G2");
			Assert.True(f1.FEF);
			Assert.True(b[f1.TFE] <= -13 && b[f1.TFE - 1] > -13);
			// G2's start is 100 samples before F1's crossing: -0.1 us at 1000 MHz.
			Assert.Equal(f1.TFE - 100, g2.Start);
			Assert.True(g2.NPF);
			// G2 spans 0.3 us, or 300 samples from its start, and its NPA is the minimum over
			// them, shifted by 8.
			Assert.Equal(b.Skip(g2.Start).Take(300).Min() << 8, g2.NPA);
		}

		[Fact]
		public void SingleChannelCollectionGivesChannelAOncePerTrigger()
		{
			nsAPI.AL82G b = new nsAPI.AL82G(5, 2);
			// Only channel A comes back, as a plain Result8.
			Result8 one = b.CollectSingleChannel(Params());
			Assert.True(one.PPF("G1"));
			Assert.Equal(one.Waveform8.Max() << 8, one.PP_Int("G1"));
			Result8[] three = b.CollectSingleChannel(Params(), 3);
			// Three distinct peak positions show that each result comes from its own trigger,
			// because the pulse moves.
			Assert.Equal(3, three.Select(x => x.TPP_Samples("G1", ResultBase.eTimeReference.FromWFStart)).Distinct().Count());
		}

		[Fact]
		public void MultiTriggerAveragingAveragesTheRecordsAndMeasuresInSoftware()
		{
			nsAPI.AL82G b = new nsAPI.AL82G(5, 2);
			// eight records cover every place and height the pulses take, whichever comes first
			Result8[] single = b.CollectSingleChannel(Params(), 8);
			AcqParams_AL8XG ap = Params();
			// A count of 8 makes one synchronous collection return the average of eight triggers
			// rather than a single record.
			ap.MultiTriggerCount = 8;
			Result8 avg = b.CollectAllChannels_Sync(ap).Channel[0];
			// Math.Round rounds halves to even, so on ties the board's average must follow that
			// same rule.
			sbyte[] expected = Enumerable.Range(0, 2200).Select(i => (sbyte)Math.Round(single.Sum(s => s.Waveform8[i]) / 8.0)).ToArray();
			Assert.Equal(expected, avg.Waveform8);
			// The peak is measured on the averaged waveform, not averaged from the individual
			// peaks.
			Assert.Equal(expected.Max() << 8, avg.PP_Int("G1"));
		}

		[Fact]
		public void AsyncCollectionRaisesResultsAndErrors()
		{
			nsAPI.AL82G b = new nsAPI.AL82G(5, 2);
			// An AutoResetEvent clears itself when WaitOne returns, so the same event can serve
			// both collections without a Reset.
			AutoResetEvent done = new AutoResetEvent(false);
			Result8MultiChannel got = null;
			string error = null;
			b.ResultsReturnedEvent += (s, e) => { got = e.results; done.Set(); };
			// An error arrives through ErrorEvent and is not thrown, so both handlers release the
			// same wait.
			b.ErrorEvent += (s, m) => { error = m; done.Set(); };
			b.CollectAllChannels_Async(Params());
			Assert.True(done.WaitOne(5000));
			Assert.True(got.Channel[0].PPF("G1"));
			AcqParams_AL8XG ap = Params();
			ap.ChanParams[0].InputRange = new Voltage(0.3);		// not in the calibration table
			b.CollectAllChannels_Async(ap);
			Assert.True(done.WaitOne(5000));
			Assert.Equal("Invalid InputRange", error);
		}

		[Fact]
		public void FreeRunningDownloadsEveryNthFullWaveformAlsoInArrayForm()
		{
			nsAPI.AL82G b = new nsAPI.AL82G(5, 2);
			// The 3 makes every third record a full-length download, as the pattern of lengths
			// below shows.
			b.StartCollection(Params(), 3);
			Result8MultiChannel[] r = b.CollectFreeRunning(6);
			int full = b.FullWFDownloadLength;
			// A full record is longer than the 2200-sample window.
			Assert.True(full > 2200);
			Assert.Equal(new[] { 2200, 2200, full, 2200, 2200, full }, r.Select(x => x.Channel[1].Waveform8.Length));
			Result8ArrayMultiChannel[] ra = b.CollectFreeRunningArray(3);
			// In the array form, the third record is the full-length one.
			Assert.Equal(full, ra[2].Channel[0].Waveform8.Length);
			// The array results hold gate results as a flat list found by name instead of a tree.
			GateResult g1 = ra[0].Channel[0].GateResults.Single(g => g.Name == "G1");
			Assert.True(g1.PPF);
			Assert.Equal(ra[0].Channel[0].Waveform8.Max() << 8, g1.PPA);
			Assert.Contains(ra[0].Channel[1].GateResults, g => g.Name == "F1" && g.FEF);
			// The collection is stopped before it is restarted with new parameters.
			b.StopCollection();
			// averaged in pairs, a full waveform is averaged only with full ones
			AcqParams_AL8XG ap = Params();
			ap.MultiTriggerCount = 2;
			b.StartCollection(ap, 3);
			Assert.Equal(new[] { 2200, full, 2200 }, b.CollectFreeRunning(3).Select(x => x.Channel[0].Waveform8.Length));
			b.StopCollection();
		}

		[Fact]
		public void HardwareOpensAlignsAndCalibratesTheChannels()
		{
			// The hardware driver is opened directly on board 5, without the API layer.
			HW.AL82G hw = new HW.AL82G(5);
			Assert.True(hw.hardware.DemuxAlignedOK);
			Assert.Equal(LedColors.Green, hw.hardware.FPGA.LED1);
			Assert.Equal(512 * 1048576L, hw.hardware.AmountOfMemory);
			// The calibration table offers only these input ranges; 0.3 V is missing, which
			// AsyncCollection relies on.
			Assert.Equal(new[] { 50, 100, 200, 500, 1000 }, hw.hardware.cal.InputRanges);
			hw.SetOffsets(1, 2);
			hw.SetGains(2000, 2100);
			hw.SetFOffsets(2010, 2020);
			hw.SetFineDelay(3);
			Assert.Equal(new[] { 1, 2 }, new[] { hw.hardware.FPGA.A_OFFSET, hw.hardware.FPGA.B_OFFSET }.Select(x => (int)x));
			// SetFineDelay(3) moves A and B by 12 in opposite directions around 2048 (2060 and
			// 2036), that is 4 x 3 each.
			Assert.Equal(new ushort[] { 2000, 2100, 2010, 2020, 2060, 2036 }, new[] { "A_FINEGAIN", "B_FINEGAIN",
				"A_FINEOFFSET", "B_FINEOFFSET", "A_FINEDELAY", "B_FINEDELAY" }.Select(n => hw.hardware.dacs[n]));
			// The delays are set to non-zero values first, so the asserts show that Calibrate
			// overwrites them.
			hw.SetDelays(3, 4);
			// both converters see the same test signal: no phase, so half a sample of IO delay on B
			hw.Calibrate();
			Assert.Equal(0.0, hw.ReturnPhase(), 6);
			// Calibrate also zeroes the offsets and resets A's fine gain to 2048. IODELAYB gets
			// the same 107 as in the AL8xGT calibration test.
			Assert.Equal(new[] { 0, 0, 0, 107 }, new[] { hw.hardware.FPGA.A_OFFSET, hw.hardware.FPGA.B_OFFSET,
				hw.hardware.FPGA.IODELAYA, hw.hardware.FPGA.IODELAYB }.Select(x => (int)x));
			Assert.Equal(2048, hw.hardware.dacs["A_FINEGAIN"]);
			// LED2 is forced red so that AlignDeMux can be seen setting it green again.
			hw.hardware.FPGA.LED2 = LedColors.Red;
			hw.AlignDeMux();
			Assert.Equal(LedColors.Green, hw.hardware.FPGA.LED2);
		}

		[Fact]
		public void InvalidRequestsAreRefused()
		{
			// Three channels are refused when the object is constructed.
			Assert.Equal("Invalid number of Channels", Assert.Throws<exAPI>(() => new nsAPI.AL82G(5, 3)).Message);
			nsAPI.AL82G b = new nsAPI.AL82G(5, 2);
			AcqParams_AL8XG ap = Params();
			ap.AddGate("G3", new Time(-9.0), new Time(0.3), 0.1, "F1", 1);		// 9000 samples before F1
			Assert.Equal("Negative Offset Must be less than 8000 Samples",
				Assert.Throws<exAPI>(() => b.CollectAllChannels_Sync(ap)).Message);
			ap = Params();
			ap.MultiTriggerCount = 2;
			b.StartCollection(ap, 0);
			// An averaging count is refused only when the array form is collected, after
			// StartCollection has accepted it.
			Assert.Equal("MultiTriggerCount not supported in Array Mode",
				Assert.Throws<exAPI>(() => b.CollectFreeRunningArray(1)).Message);
			b.StopCollection();
			// After StopCollection a synchronous collection works again, so the refused call left
			// no collection running.
			Assert.True(b.CollectAllChannels_Sync(Params()).Channel[0].PPF("G1"));
			// the test A/Ds have channels 0..23
			Assert.Throws<exInvalidChannel>(() => new HW.AL83G(6).hardware.testads.GetADValue(24));
		}
	}
}
