using System;
using System.Collections;
using System.Threading;
using nsNorriRix.nsAPI;
using nsNorriRix.nsHardware.SupportHW;
using nsNorriRix.nsRALBETRA;
using Xunit;
using AL212 = nsNorriRix.nsAPI.AL212;
using AL8200 = nsNorriRix.nsAPI.AL8200;

namespace nsNorriRix.Tests
{
	/// <summary>
	/// The AL212 (board 0 of the stand-in) and the AL8200 (board 1), through the COM
	/// wrappers and the API classes down to the simulated board.
	/// </summary>
	public class AL212Tests
	{
		/// <summary>The wrapper of an open board, with new settings and no results for each test.</summary>
		class Com212 : nsRALBETRA.AL212
		{
			/// <summary>
			/// The wrapper's board is opened by number and its DAC settle times are zeroed before
			/// any test uses it.
			/// </summary>
			public Com212(int n) { InitializewBrdNum(n); Fast(board); }
			public AL212 Board { get { return board; } }
			public AcqParams_AL212 Params { get { return ap; } }
			/// <summary>
			/// Only the parameters and free-run results are replaced; the board stays open and its
			/// registers keep what the previous test wrote.
			/// </summary>
			public Com212 Reset() { ap = new AcqParams_AL212(); FreeRunResults.Clear(); return this; }
		}

		class Com8200 : nsRALBETRA.AL8200
		{
			public Com8200(int n) { InitializewBrdNum(n); Fast(board); }
			public Com8200 Reset() { ap = new AcqParams_AL8200(); FreeRunResults.Clear(); return this; }
		}

		/// <summary>
		/// These statics live for the whole test class; xUnit runs tests of one class one at a
		/// time, so they are not used concurrently.
		/// </summary>
		static AL212 api212;
		static AL8200 api8200;
		static Com212 com212;
		static Com8200 com8200;

		/// <summary>The boards, opened once; their DACs settle at once so collecting is fast.</summary>
		static AL212 Api212 { get { return api212 ?? (api212 = Fast(new AL212(0))); } }
		/// <summary>
		/// Fast returns the AL212 base type, so the result is cast back to AL8200.
		/// </summary>
		static AL8200 Api8200 { get { return api8200 ?? (api8200 = (AL8200)Fast(new AL8200(1))); } }
		/// <summary>
		/// Reset runs on every access, so each test starts with empty settings although the wrapper
		/// object is reused.
		/// </summary>
		static Com212 Wrapper212 { get { return (com212 ?? (com212 = new Com212(0))).Reset(); } }
		static Com8200 Wrapper8200 { get { return (com8200 ?? (com8200 = new Com8200(1))).Reset(); } }

		static AL212 Fast(AL212 b)
		{
			b.board.hardware.dacs.SetSettleTime(0, 0);
			b.board.hardware.dacs.SetSettleTime(1, 0);
			return b;
		}

		/// <summary>100 MHz, a 2 µs root gate and gate G1 from 0.2 µs to its end at 0.3 of full scale.</summary>
		static T Params<T>(T ap) where T : AcqParams_AL212
		{
			// At 100 MHz a sample is 0.01 us: G1 spans samples 20 to 198, and its 0.3 threshold is
			// 0.3 × 32767 ≈ 9830 counts, the level used in the crossing checks.
			ap.SampleRate = 100.0;
			ap.AddGate("ABS", new Time(0.0), new Time(2.0), 0, "", 0);
			ap.AddGate("G1", new Time(0.2), new Time(1.78), 0.3, "ABS", 0);
			return ap;
		}

		/// <summary>100 MHz, a 2 µs root gate, follower SF (0.2 of full scale, rising) and G1 for 0.5 µs from its crossing.</summary>
		static void FollowerTree(nsRALBETRA.AL212 c)
		{
			c.SetSamplingRate(eFrequencyUnits.MHz, 100.0);
			c.AddGate("ABS", 0.0, 2.0, 0.0, "", 0);
			// SF covers samples 10 to 180 at 0.2 × 32767 ≈ 6553 counts, and G1 then covers the 50
			// samples after SF's crossing.
			c.AddGate("SF", 0.1, 1.7, 0.2, "ABS", 0);
			c.AddGate("G1", 0.0, 0.5, 0.3, "SF", 0);
		}

		static int ArgMax(Func<int, int> wf, int from, int to)
		{
			// Returns the first index of the largest value in [from, to), or from when the range
			// is empty.
			int m = from;
			for (int i = from; i < to; i++)
				if (wf(i) > wf(m)) m = i;
			return m;
		}

		[Fact]
		public void OpeningABoardReadsItsIdentity()
		{
			HardwareBaseTests.WithBoards("0x902C/0x212,sn=77", () =>
			{
				nsRALBETRA.AL212 c = new nsRALBETRA.AL212();
				Assert.Equal(1, c.Initialize());
				Assert.Equal("AL12200", c.BoardType);
				Assert.Equal("77", c.SerialNumber);
				Assert.Equal(0x212, c.subSystemID);
				Assert.Equal(0, c.OEMNumber);
				Assert.Contains("Serial Number : 77", c.Diagnostics);
			});
			Com8200 c8 = Wrapper8200;
			Assert.Equal("AL8200", c8.BoardType);
			Assert.Equal("1002", c8.SerialNumber);
			Assert.Contains("AL8200 Hardware Diagnostics", c8.Diagnostics);
			Assert.Contains("FPGA Version  : " + Api8200.FPGAVersion.ToString("X6"), c8.Diagnostics);
		}

		[Fact]
		public void CapabilitiesListTheRatesEachBoardTakes()
		{
			Capabilities c212 = Api212.GetCapabilities, c8200 = Api8200.GetCapabilities;
			Assert.Equal(new double[] { 200, 100, 66.667, 50, 40 }, Array.ConvertAll(c212.SampleRates, f => Math.Round(f.MHz, 3)));
			Assert.Equal(new double[] { 200, 100, 66.667, 50, 40, 400, 800, 1600 }, Array.ConvertAll(c8200.SampleRates, f => Math.Round(f.MHz, 3)));
			Assert.Equal(24, c212.Channels[0].GateCaps[0].Count);
			Assert.Equal(new[] { "A", "B" }, Array.ConvertAll(c212.Channels[0].Mode, m => m.Name));
		}

		[Fact]
		public void TheWrappersSettingsReachTheBoard()
		{
			Com212 c = Wrapper212;
			c.SetSamplingRate(eFrequencyUnits.MHz, 50);
			c.AddGate("ABS", 0.0, 2.0, 0.0, "", 0);
			c.SetTriggerSource(eTriggerSource.BNC);
			c.SetTriggerPolarity(0);
			c.SetBNCThreshold(0, eVoltageUnits.mV, 500);
			c.SetInputRange(0, eVoltageUnits.mV, 1000);
			c.SetOffset(0, 100);
			c.SetInputChannel(1);
			c.SetACCoupling(0, true);
			c.SetTerm50ohm(0, true);
			c.SetDirectChannelInputRange(2, eVoltageUnits.uV, 500000);
			double[] gains = { 500, 1000 };
			c.SetTGCProfile(eVoltageUnits.mV, ref gains, 0);
			c.SetTGCGated(eTimeUnits.us, 1.0, 2.0, 0, true);
			c.EncTriggerMode = eEncoderMode.StepDirection;
			c.EncTriggerIncrement = 5;
			c.SetIODirection(true, false);
			c.SetIOData(2);
			c.CollectWaveformBuffer(0);
			nsHardware.nsAL212.FPGA_212 f = c.Board.board.hardware.FPGA;
			Assert.Equal(3, f.SAMPLERATE);
			Assert.Equal(2, f.TRIGSRC);
			Assert.Equal(0, f.TRIGPOL);
			Assert.Equal(2558, c.Board.board.hardware.dacs["BNCTriggerRef"]);
			Assert.Equal(41 * 65, c.Board.InputRangeCnts);
			Assert.Equal(100, c.Board.board.hardware.dacs["B_InputOffset"]);
			Assert.Equal(new[] { 1, 1, 0 }, new int[] { f.CHANNELSEL, f.B50TERM, f.BDCCOUPLE });
			Assert.Equal(500, ((ChanParams_AL212)c.Params.ChanParams[0]).InputRangeDirect);
			Assert.Equal(new uint[] { 50, 95, 1, 1 }, new uint[] { f.TGCAPTW, f.TGCAPH, f.TGCTHRES, f.TGCFOLLOW });
			Assert.Equal(new[] { 1, 5, 1, 0 }, new int[] { f.ENCSDMODE, f.ENCINC, f.ENCLOWDIR, f.ENCHIDIR });
			Assert.Equal(2, c.GetIOData());
			c.SetTriggerSource(eTriggerSource.BNC_wSMC_Enable);
			c.CollectWaveformBuffer(0);
			Assert.Equal(new[] { 2, 5 }, new int[] { f.TRIGSRC, f.SMCSRC });
			c.SetTriggerSource(eTriggerSource.Advanced);
			c.Params.AdvancedTriggerValue = 0x05020A;	// ATC, then the BNC and SMC bridges
			c.CollectWaveformBuffer(0);
			Assert.Equal(new[] { 0x0A, 0x02, 0x05 }, new int[] { f.ATC, f.BNCCON, f.SMCCON });
			c.SetTriggerSource(eTriggerSource.ManualSoftware);
			c.CollectWaveformBuffer(0);
			Assert.Equal(AcqParams.eTriggerMode.ManualSoftware, c.Params.TriggerMode);
		}

		[Fact]
		public void GateResultsComeBackForTheGatesOfTheTree()
		{
			Com212 c = Wrapper212;
			c.RisingEdgeMode = true;
			FollowerTree(c);
			short[] wf = (short[])c.CollectWaveformBuffer(0);
			int cross = SimBoard.Crossing(i => wf[i], 10, 170, 6553, true, false), peak = ArgMax(i => wf[i], cross, cross + 50);
			ArrayList sf = c.GetGateResults("SF", 0), g1 = c.GetGateResults("G1", 0);
			Assert.True((bool)sf[0] && (bool)sf[8]);
			Assert.Equal(cross / 100.0, (double)sf[2], 6);
			Assert.True((bool)g1[0]);
			Assert.Equal(wf[peak], (short)g1[1]);
			Assert.Equal(peak / 100.0, (double)g1[2], 6);
			// G1 starts 0 us after SF's crossing, so its absolute start must equal that crossing.
			Assert.Equal(cross / 100.0, (double)g1[10], 6);
			GateResults g = c.GetGateResults1("G1", 0);
			// GetGateResults1 reports TPP relative to the gate's start, here the crossing.
			Assert.Equal((peak - cross) / 100.0, g.TPP, 6);
			Assert.Equal(cross / 100.0, g.AbsStart, 6);
		}

		[Fact]
		public void SingleShotReturnsTheWaveformAndTheBoardsGateResultsOfItsPulse()
		{
			ResultBase r = Api212.Collect_Sync(Params(new AcqParams_AL212()));
			short[] wf = ((Result16)r).Waveform16;
			Assert.Equal(200, wf.Length);
			int peak = ArgMax(i => wf[i], 20, 198);
			Assert.True(wf[peak] > 16000);
			Assert.True(r.PPF("G1"));
			Assert.Equal(wf[peak], r.PP_Short("G1"));
			Assert.Equal(peak / 100.0, r.TPP_Time("G1", ResultBase.eTimeReference.Absolute).us, 6);
			// The rising edge is searched over G1's 178 samples from sample 20 at 9830 counts.
			Assert.Equal(SimBoard.Crossing(i => wf[i], 20, 178, 9830, true, false), r.TRE_Samples("G1", ResultBase.eTimeReference.Absolute));
			Assert.Equal(20, r.Start_Samples("G1", ResultBase.eTimeReference.Absolute));
			Assert.Equal(200, Api212.FullWFDownloadLength);	// no follower's span after a trigger-referenced gate
			AcqParams_AL212 late = new AcqParams_AL212();	// the waveform is the root gate's window
			late.SampleRate = 100.0;
			late.AddGate("ABS", new Time(0.5), new Time(1.5), 0, "", 0);
			// The root gate 0.5 to 2.0 us gives 150 samples, and the window offset is 50 samples
			// (0.5 us).
			Assert.Equal(150, ((Result16)Api212.Collect_Sync(late)).Waveform16.Length);
			Assert.Equal(50u, Api212.board.hardware.FPGA.WDGOFF);
			AcqParams_AL212 five = new AcqParams_AL212();	// G1..G4 fill detector 0, so G5 opens detector 1 from the trigger
			five.SampleRate = 100.0;
			five.AddGate("ABS", new Time(0.0), new Time(2.0), 0, "", 0);
			for (int g = 0; g < 4; g++)
				five.AddGate("G" + (g + 1), new Time(0.05 + 0.3 * g), new Time(0.05), 0.3, "ABS", 0);
			five.AddGate("G5", new Time(1.1), new Time(0.8), 0.3, "ABS", 0);
			ResultBase r5 = Api212.Collect_Sync(five);
			short[] w5 = ((Result16)r5).Waveform16;
			Assert.Equal(w5[ArgMax(i => w5[i], 110, 190)], r5.PP_Short("G5"));

			ResultBase[] rs = Api8200.Collect_Sync(Params(new AcqParams_AL8200()), 2);
			sbyte[] w8 = ((Result8)rs[1]).Waveform8;
			int p8 = ArgMax(i => w8[i], 20, 198);
			Assert.Equal(2, rs.Length);
			Assert.Equal(w8[p8], rs[1].PP_Byte("G1"));
			// Only the second of the two AL8200 results is checked, so more than one record must
			// be parsed correctly.
			Assert.Equal(p8, rs[1].TPP_Samples("G1", ResultBase.eTimeReference.Absolute));
		}

		[Fact]
		public void AveragingAlignedOnTheFollowerKeepsThePulseAndTheFIRFilterShapesIt()
		{
			AcqParams_AL212 ap = Params(new AcqParams_AL212());
			ap.AddGate("SF", new Time(0.1), new Time(1.7), 0.2, "ABS", eEdgeMode.Rising, 0);
			ap.AddGate("G2", new Time(0.0), new Time(0.3), 0.3, "SF", 0);
			ap.MultiTriggerCount = 8;	// the pulse takes 8 positions
			// A plain average of triggers whose pulse sits at different positions spreads the
			// pulse out; aligning on SF's crossing must leave a peak more than twice as high.
			short[] plain = ((Result16)Api212.Collect_Sync(ap)).Waveform16;
			ap.AlignedAveraging = true;
			ResultBase r = Api212.Collect_Sync(ap);
			short[] aligned = ((Result16)r).Waveform16;
			Assert.True(aligned[ArgMax(i => aligned[i], 0, 200)] > 2 * plain[ArgMax(i => plain[i], 0, 200)]);
			Assert.Equal(aligned[ArgMax(i => aligned[i], 20, 198)], r.PP_Short("G1"));

			Com8200 c = Wrapper8200;
			c.SetSamplingRate(eFrequencyUnits.MHz, 100.0);
			c.AddGate("ABS", 0.0, 2.0, 0.0, "", 0);
			c.AddGate("G1", 0.2, 1.78, 0.3, "ABS", 0);
			// The taps {0, -1} output each sample's negated predecessor, so the pulse turns
			// negative: G1's positive flag g1[0] is clear and g1[5] must equal the most negative
			// sample of its window.
			double[] h = { 0.0, -1.0 };
			c.SetFIRFilter(ref h);
			short[] wf = (short[])c.CollectWaveformBuffer(0);
			ArrayList g1 = c.GetGateResults("G1", 0);
			Assert.True((bool)g1[4] && !(bool)g1[0]);
			Assert.Equal(wf[ArgMax(i => -wf[i], 20, 198)], (sbyte)g1[5]);
			Assert.True((sbyte)g1[5] < -60);
		}

		[Fact]
		public void FreeRunningCollectsGateResultsAndEveryThirdAFullWaveform()
		{
			Com212 c = Wrapper212;
			FollowerTree(c);
			c.AddGate("WF", 0.0, 2.0, 0.0, "ABS", 0);
			c.StartCollection(3);
			Assert.Equal(6, c.CollectFreeRunning(6, 0));
			c.StopCollection();
			Assert.Equal(6, c.ResultCount);
			// With an interval of 3 the last waveform has the board's full download length, while
			// each free-running waveform keeps the 200-sample root window.
			Assert.Equal(c.Board.FullWFDownloadLength, ((short[])c.GetLastWaveform(0)).Length);
			double[] tpp = (double[])c.GetTimeResults("G1", eResultType.TPP, 0);
			short[] pp = (short[])c.GetPeakResults("G1", eResultType.PP, 0);
			Assert.Equal(new[] { true, true, true, true, true, true }, (bool[])c.GetResultFlags("SF", eResultType.REF, 0));
			for (int i = 0; i < 6; i++)
			{
				short[] wf = (short[])c.GetFreeRunningWaveform(i, 0);
				Assert.Equal(200, wf.Length);
				// TPP in us times 100 gives the peak's sample index.
				Assert.Equal(ArgMax(k => wf[k], 0, 200), (int)Math.Round(tpp[i] * 100));
				Assert.Equal(wf[ArgMax(k => wf[k], 0, 200)], pp[i]);
			}
			c.ClearResults();
			Assert.Equal(0, c.ResultCount);
		}

		[Fact]
		public void AsynchronousCollectionRaisesTheResultAndTheErrorEvents()
		{
			ResultBase got = null;
			string error = null;
			ManualResetEvent done = new ManualResetEvent(false);
			ResultDelegate onResult = (s, a) => { got = a.results; done.Set(); };
			ErrorDelegate onError = (s, m) => { error = m; done.Set(); };
			Api212.ResultsReturnedEvent += onResult;
			Api212.ErrorEvent += onError;
			try
			{
				AcqParams_AL212 ap = Params(new AcqParams_AL212());
				Api212.Collect_Async(ap);
				Assert.True(done.WaitOne(10000));
				Assert.True(got.PPF("G1"));
				// A ManualResetEvent stays set until reset; without this the next WaitOne would
				// return at once and the error assertion would race the collection.
				done.Reset();
				ap.TriggerMode = AcqParams.eTriggerMode.StaticHigh;
				Api212.Collect_Async(ap);
				Assert.True(done.WaitOne(10000));
				Assert.Contains("Invalid Trigger Mode", error);
				ap.SampleRate = 300.0;	// refused while setting up, before any collection starts
				Api212.Collect_Async(ap);
				// error is read right after Collect_Async without waiting, so this refusal must be
				// raised inside the call, before it returns.
				Assert.Equal("Invalid SampleRate", error);
			}
			finally
			{
				// Unsubscribing keeps these handlers from firing for later tests on the shared
				// Api212.
				Api212.ResultsReturnedEvent -= onResult;
				Api212.ErrorEvent -= onError;
			}
		}

		[Fact]
		public void SoftwareTriggersAreCounted()
		{
			// Stopping first makes sure the count changes only through the two software triggers
			// below, one each.
			Api212.StopCollection();
			uint before = Api212.TriggerCount;
			Api212.SoftwareTrigger();
			Api212.IssueSoftwareTrigger();
			Assert.Equal(before + 2, Api212.TriggerCount);
		}

		[Fact]
		public void EncoderTriggersFireAtTheirPositionsAndAreCounted()
		{
			Com212 c = Wrapper212;
			FollowerTree(c);
			c.SetTriggerSource(eTriggerSource.Encoder);
			c.EncTriggerLowerLimit = 100;
			c.EncTriggerUpperLimit = 1000;
			c.EncTriggerIncrement = 10;
			c.EncClearCounters();
			c.StartCollection(0);
			c.CollectFreeRunning(3, 0);
			Assert.Equal(120, c.EncCount);
			Assert.Equal(3, c.TriggerCount);
			// The scan-line start restarts the trigger count but not the position, so the next
			// trigger is back at the lower limit, 100.
			c.EncTriggerScanLineStart();
			c.CollectFreeRunning(1, 0);
			Assert.Equal(100, c.EncCount);
			c.StopCollection();
			c.EncClearCountersNow();
			Assert.Equal(0, c.EncCount);
		}

		[Fact]
		public void ALBoardOpensTheFirstBoardFoundAndRefusesAnUnsupportedOne()
		{
			nsHardware.ALBoard b = new nsHardware.ALBoard();
			Assert.Equal("AL12200", b.BoardType);
			// The parameterless ALBoard opens the first board of the default set, here the AL12200
			// with serial 1001.
			Assert.Equal(1001, b.SerialNumber);
			HardwareBaseTests.WithBoards("0x20A7;0x102C", () =>
				Assert.Equal("No Supported A/D boards Found.", Assert.Throws<nsHardware.exALBoard>(() => new nsHardware.ALBoard()).Message));
		}

		[Fact]
		public void RatesAndRangesTheBoardCannotTakeAndASecondCollectionAreRefused()
		{
			AcqParams_AL212 ap = Params(new AcqParams_AL212());
			ap.SampleRate = 300.0;
			Assert.Equal("API-Invalid SampleRate", Assert.Throws<exAPI>(() => Api212.Collect_Sync(ap)).Message);
			ap.SampleRate = 100.0;
			// Both 0.01 V and 6 V are refused with the same message.
			ap.ChanParams[0].InputRange = new Voltage(0.01);
			Assert.Equal("API-Invalid InputRange", Assert.Throws<exAPI>(() => Api212.Collect_Sync(ap)).Message);
			ap.ChanParams[0].InputRange = new Voltage(6.0);
			Assert.Equal("API-Invalid InputRange", Assert.Throws<exAPI>(() => Api212.Collect_Sync(ap)).Message);
			ap.ChanParams[0].InputRange = new Voltage(1.0);
			AcqParams_AL212 crowded = Params(new AcqParams_AL212());	// more gates on follower F than detectors
			// The twenty gates under F ask for more detectors than the board has; setup throws
			// before anything is collected.
			crowded.AddGate("F", new Time(0.1), new Time(1.7), 0.2, "ABS", 0);
			for (int g = 0; g < 20; g++)
				crowded.AddGate("H" + g, new Time(0.0), new Time(0.5), 0.3, "F", 0);
			Assert.Equal("API-Can't set up peak detectors", Assert.Throws<exAPI>(() => Api212.Collect_Sync(crowded)).Message);
			Api212.StartCollection(ap, 0);
			try
			{
				Assert.Contains("Already Collecting", Assert.Throws<exAPI>(() => Api212.Collect_Sync(ap)).Message);
				Assert.Contains("Already Collecting", Assert.Throws<exAPI>(() => Api212.Collect_Sync(ap)).Message);	// the refusal left the running collection marked
			}
			finally
			{
				// The collection is stopped in finally so a failed assertion does not leave the
				// shared Api212 collecting for later tests.
				Api212.StopCollection();
			}
		}

		[Fact]
		public void UnknownGatesAndDirectChannelsOutOfRangeAreRefused()
		{
			Com212 c = Wrapper212;
			FollowerTree(c);
			c.CollectWaveformBuffer(0);
			// Asking for a gate not in the tree throws SystemException instead of returning empty
			// results.
			Assert.Equal("Results for G9 not available", Assert.Throws<SystemException>(() => c.GetGateResults("G9", 0)).Message);
			Assert.Equal("Direct Channel is available for channels 1 and 2 only.",
				Assert.Throws<SystemException>(() => c.SetDirectChannelInputRange(3, eVoltageUnits.mV, 500)).Message);
		}
	}
}
