using System;
using System.Threading;
using nsNorriRix.nsAPI;
using Xunit;

namespace nsNorriRix.Tests
{
	/// <summary>
	/// Issue 7: the AL212 (board 0 of the stand-in) and the AL8200 (board 1), through the API
	/// classes down to the simulated board.
	/// </summary>
	public class AL212Tests
	{
		static AL212 api212;
		static AL8200 api8200;

		/// <summary>The boards, opened once; their DACs settle at once so collecting is fast.</summary>
		static AL212 Api212 { get { return api212 ?? (api212 = Fast(new AL212(0))); } }
		static AL8200 Api8200 { get { return api8200 ?? (api8200 = (AL8200)Fast(new AL8200(1))); } }

		static AL212 Fast(AL212 b)
		{
			b.board.hardware.dacs.SetSettleTime(0, 0);
			b.board.hardware.dacs.SetSettleTime(1, 0);
			return b;
		}

		/// <summary>100 MHz, a 2 µs root gate and gate G1 from 0.2 µs for 1.5 µs at 0.3 of full scale.</summary>
		static T Params<T>(T ap) where T : AcqParams_AL212
		{
			ap.SampleRate = 100.0;
			ap.AddGate("ABS", new Time(0.0), new Time(2.0), 0, "", 0);
			ap.AddGate("G1", new Time(0.2), new Time(1.5), 0.3, "ABS", 0);
			return ap;
		}

		static int ArgMax(Func<int, int> wf, int from, int to)
		{
			int m = from;
			for (int i = from; i < to; i++)
				if (wf(i) > wf(m)) m = i;
			return m;
		}

		static int Rising(Func<int, int> wf, int from, int to, int threshold)
		{
			for (int i = from + 1; i < to; i++)
				if (wf(i - 1) < threshold && wf(i) >= threshold) return i;
			return -1;
		}

		[Fact]
		public void SingleShotReturnsTheWaveformAndTheBoardsGateResultsOfItsPulse()
		{
			ResultBase r = Api212.Collect_Sync(Params(new AcqParams_AL212()));
			short[] wf = ((Result16)r).Waveform16;
			Assert.Equal(200, wf.Length);
			int peak = ArgMax(i => wf[i], 20, 170);
			Assert.True(wf[peak] > 16000);
			Assert.True(r.PPF("G1"));
			Assert.Equal(wf[peak], r.PP_Short("G1"));
			Assert.Equal(peak / 100.0, r.TPP_Time("G1", ResultBase.eTimeReference.Absolute).us, 6);
			Assert.Equal(Rising(i => wf[i], 20, 170, 9830), r.TRE_Samples("G1", ResultBase.eTimeReference.Absolute));
			Assert.Equal(20, r.Start_Samples("G1", ResultBase.eTimeReference.Absolute));

			ResultBase[] rs = Api8200.Collect_Sync(Params(new AcqParams_AL8200()), 2);
			sbyte[] w8 = ((Result8)rs[1]).Waveform8;
			int p8 = ArgMax(i => w8[i], 20, 170);
			Assert.Equal(2, rs.Length);
			Assert.Equal(w8[p8], rs[1].PP_Byte("G1"));
			Assert.Equal(p8, rs[1].TPP_Samples("G1", ResultBase.eTimeReference.Absolute));
		}

		[Fact]
		public void GatesFollowTheFollowerCrossing()
		{
			AcqParams_AL212 ap = new AcqParams_AL212();
			ap.SampleRate = 100.0;
			ap.AddGate("ABS", new Time(0.0), new Time(2.0), 0, "", 0);
			ap.AddGate("SF", new Time(0.1), new Time(1.7), 0.2, "ABS", eEdgeMode.Rising, 0);
			ap.AddGate("G2", new Time(0.0), new Time(0.5), 0.3, "SF", 0);
			ResultBase r = Api212.Collect_Sync(ap);
			short[] wf = ((Result16)r).Waveform16;
			int cross = Rising(i => wf[i], 10, 180, 6553);
			Assert.True(r.REF("SF"));
			Assert.Equal(cross, r.TRE_Samples("SF", ResultBase.eTimeReference.Absolute));
			Assert.Equal(cross, r.Start_Samples("G2", ResultBase.eTimeReference.Absolute));
			Assert.Equal(ArgMax(i => wf[i], cross, cross + 50), r.TPP_Samples("G2", ResultBase.eTimeReference.Absolute));
		}
		[Fact]
		public void CapabilitiesListTheRatesEachBoardTakes()
		{
			Capabilities c212 = Api212.GetCapabilities, c8200 = Api8200.GetCapabilities;
			Assert.Equal(new double[] { 200, 100, 66, 50, 40 }, Array.ConvertAll(c212.SampleRates, f => f.MHz));
			Assert.Equal(new double[] { 200, 100, 66, 50, 40, 400, 800, 1600 }, Array.ConvertAll(c8200.SampleRates, f => f.MHz));
			Assert.Equal(24, c212.Channels[0].GateCaps[0].Count);
			Assert.Equal(new[] { "A", "B" }, Array.ConvertAll(c212.Channels[0].Mode, m => m.Name));
		}

		[Fact]
		public void AveragingAlignedOnTheFollowerKeepsThePulseThatPlainAveragingSmears()
		{
			AcqParams_AL212 ap = Params(new AcqParams_AL212());
			ap.AddGate("SF", new Time(0.1), new Time(1.7), 0.2, "ABS", eEdgeMode.Rising, 0);
			ap.AddGate("G2", new Time(0.0), new Time(0.3), 0.3, "SF", 0);
			ap.MultiTriggerCount = 8;	// the pulse takes 8 positions
			short[] plain = ((Result16)Api212.Collect_Sync(ap)).Waveform16;
			ap.AlignedAveraging = true;
			ResultBase r = Api212.Collect_Sync(ap);
			short[] aligned = ((Result16)r).Waveform16;
			Assert.True(aligned[ArgMax(i => aligned[i], 0, 200)] > 2 * plain[ArgMax(i => plain[i], 0, 200)]);
			Assert.Equal(aligned[ArgMax(i => aligned[i], 20, 170)], r.PP_Short("G1"));

			AcqParams_AL8200 ap8 = Params(new AcqParams_AL8200());
			ap8.ApplyWaveFormFIRFilter = true;
			ap8.WaveFormFIRFilter = new double[] { 0.0, -1.0 };
			r = Api8200.Collect_Sync(ap8);
			Assert.Equal(1, ap8.MultiTriggerCount);
			Assert.True(r.NPF("G1") && !r.PPF("G1"));
			Assert.True(r.NP_Byte("G1") < -60);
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
				done.Reset();
				ap.TriggerMode = AcqParams.eTriggerMode.Advanced;
				Api212.Collect_Async(ap);
				Assert.True(done.WaitOne(10000));
				Assert.Contains("Invalid Trigger Mode", error);
			}
			finally
			{
				Api212.ResultsReturnedEvent -= onResult;
				Api212.ErrorEvent -= onError;
			}
		}

		[Fact]
		public void SoftwareTriggersAreCounted()
		{
			Api212.StopCollection();
			uint before = Api212.TriggerCount;
			Api212.SoftwareTrigger();
			Api212.IssueSoftwareTrigger();
			Assert.Equal(before + 2, Api212.TriggerCount);
		}

		[Fact]
		public void RatesAndRangesTheBoardCannotTakeAndASecondCollectionAreRefused()
		{
			AcqParams_AL212 ap = Params(new AcqParams_AL212());
			ap.SampleRate = 300.0;
			Assert.Equal("API-Invalid SampleRate", Assert.Throws<exAPI>(() => Api212.Collect_Sync(ap)).Message);
			ap.SampleRate = 100.0;
			ap.ChanParams[0].InputRange = new Voltage(0.01);
			Assert.Equal("API-Invalid InputRange", Assert.Throws<exAPI>(() => Api212.Collect_Sync(ap)).Message);
			ap.ChanParams[0].InputRange = new Voltage(6.0);
			Assert.Equal("API-Invalid InputRange", Assert.Throws<exAPI>(() => Api212.Collect_Sync(ap)).Message);
			ap.ChanParams[0].InputRange = new Voltage(1.0);
			Api212.StartCollection(ap, 0);
			try
			{
				Assert.Contains("Already Collecting", Assert.Throws<exAPI>(() => Api212.Collect_Sync(ap)).Message);
			}
			finally
			{
				Api212.StopCollection();
			}
		}
		[Fact]
		public void ALBoardOpensTheFirstBoardFoundAndRefusesAnUnsupportedOne()
		{
			nsHardware.ALBoard b = new nsHardware.ALBoard();
			Assert.Equal("AL12200", b.BoardType);
			Assert.Equal(1001, b.SerialNumber);
			Assert.Contains("FPGA", b.DumpFPGARegs());
			HardwareBaseTests.WithBoards("0x20A7;0x102C", () =>
				Assert.Equal("No Supported A/D boards Found.", Assert.Throws<nsHardware.exALBoard>(() => new nsHardware.ALBoard()).Message));
		}
	}
}
