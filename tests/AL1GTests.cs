using System;
using System.Collections;
using System.Linq;
using System.Threading;
using nsNorriRix.nsAPI;
using nsNorriRix.nsHardware.SupportHW;
using Xunit;
using COM = nsNorriRix.nsRALBETRA;
using HW = nsNorriRix.nsHardware;

namespace nsNorriRix.Tests
{
	/// <summary>
	/// The AL1G family on the simulated AL1G (board 3) and AL500 (board 4), the
	/// ALSASA (an AL500 ID) and the ALNanoTrap (an AL1G ID of the NanoTrap family).
	/// </summary>
	public class AL1GTests
	{
		static Time T(double us) { return new Time(us); }

		/// <summary>1000 MHz, 1 V; a 1 us window from the trigger with leaf gate A over it.</summary>
		static P Params<P>(P ap) where P : AcqParams_AL1G
		{
			// At 1000 MHz one sample is 1 ns, so the 1 us ABS window is 1000 samples, and gate A
			// covers samples 0 to 899 with a threshold of 0.1 of full scale.
			ap.SampleRate = new Frequency(1000.0);
			ap.ChanParams[0].InputRange = new Voltage(1.0);
			ap.AddGate("ABS", T(0), T(1), 0, "", 0);
			ap.AddGate("A", T(0), T(0.9), 0.1, "ABS", 0);
			return ap;
		}

		/// <summary>
		/// Opens board n through a COM wrapper at 1000 MHz, 1 V, with a 1 us window from the
		/// trigger holding leaf gate A and, when asked, follower F (rising at 1/4 full scale) with
		/// gate C 0.01 us behind its crossing.
		/// </summary>
		static W Open<W>(int n, bool follower = true) where W : COM.AL1G, new()
		{
			W w = new W();
			// The test takes a return value of 1 as the sign that board n opened; anything else
			// fails here, before any setting is made.
			Assert.Equal(1, w.InitializewBrdNum(n));
			w.SetSamplingRate(COM.eFrequencyUnits.MHz, 1000);
			w.SetInputRange(0, COM.eVoltageUnits.mV, 1000);
			w.AddGate("ABS", 0, 1, 0, "", 0);
			w.AddGate("A", 0, 0.9, 0.1, "ABS", 0);
			if (follower)
			{
				w.AddGate("F", 0, 0.7, 0.25, "ABS", 0);
				// C starts 0.01 us (10 samples) after F's crossing and lasts 0.2 us (200 samples);
				// AssertResultsReport relies on exactly these counts.
				w.AddGate("C", 0.01, 0.2, 0.1, "F", 0);
			}
			return w;
		}

		/// <summary>
		/// The gate results (times in us from the trigger, which is where the waveform starts)
		/// report the pulse of the waveform wf.
		/// </summary>
		static void AssertResultsReport(COM.AL1G w, short[] wf)
		{
			ArrayList a = w.GetGateResults("A", 0), f = w.GetGateResults("F", 0), c = w.GetGateResults("C", 0);
			// IndexOf returns the first sample equal to the maximum, so with a flat top the board
			// must report the earliest of the tied samples.
			int peak = wf.Max(), at = Array.IndexOf(wf, (short)peak);
			Assert.True((bool)a[0]);
			// The unboxing cast needs a[1] to be stored as an sbyte; a value boxed as any other
			// type would throw here.
			Assert.Equal(peak, (int)(sbyte)a[1]);
			// Peak time in us is the sample index divided by 1000, for example sample 350 → 0.35
			// us, compared to 6 decimals.
			Assert.Equal(at / 1000.0, (double)a[2], 6);
			// F's rising-edge time is turned back into a sample index: 0.123 us → 123.
			int tre = (int)Math.Round((double)f[3] * 1000);
			// A crossing at a quarter of full scale (127) means the sample before it is below
			// 31.75 and the crossing sample is at or above it.
			Assert.True((bool)f[8] && wf[tre - 1] * 4 < 127 && wf[tre] * 4 >= 127);
			Assert.Equal(tre + 10, (int)Math.Round((double)c[10] * 1000));
			// C's reported peak must be the maximum of its 200-sample window starting 10 samples
			// after F's crossing.
			Assert.Equal(wf.Skip(tre + 10).Take(200).Max(), (int)(sbyte)c[1]);
		}

		[Fact]
		public void BoardsOpenWithIdentityTemperatureDiagnosticsAndCapabilities()
		{
			COM.AL1G w = Open<COM.AL1G>(3);
			Assert.Equal("AL1G", w.BoardType);
			Assert.Equal("1004", w.SerialNumber);
			Assert.Contains("Serial Number : 1004", w.Diagnostics);
			Assert.Equal("1004", Open<COM.AL1G_D>(3).SerialNumber);
			COM.AL500 v = Open<COM.AL500>(4);
			Assert.Equal("AL500", v.BoardType);
			Assert.Equal("1005", v.SerialNumber);
			v.SetSamplingRate(COM.eFrequencyUnits.MHz, 2000);
			// The 2000 MHz rate is accepted by SetSamplingRate; the refusal only appears once a
			// collection is attempted.
			Assert.Equal("SampleRate is Invalid", Assert.Throws<SystemException>(() => v.CollectWaveformBuffer(0)).Message);

			AL1G b = new AL1G(3);
			Assert.Equal(27.0, b.Temperature, 3);
			Capabilities caps = b.GetCapabilities;
			Assert.Equal(1000.0, caps.SampleRates[0].MHz, 3);
			// Entry 2 matches 1000 MHz divided by 3.
			Assert.Equal(333.333, caps.SampleRates[2].MHz, 3);
			Assert.Equal(24, caps.Channels.Single().GateCaps.Single(g => g.Name == "Gate").Count);
			Assert.Equal(500.0, new AL500(4).GetCapabilities.SampleRates[0].MHz, 3);
		}

		[Fact]
		public void RateTriggerRangeAndOffsetReachTheBoard()
		{
			COM.AL1G w = Open<COM.AL1G>(3, false);
			w.SetSamplingRate(COM.eFrequencyUnits.MHz, 500);
			w.SetTriggerSource(COM.eTriggerSource.BNC);
			w.SetTriggerPolarity(0);
			w.SetInputRange(0, COM.eVoltageUnits.mV, 250);
			w.SetOffset(0, 100);
			w.SetSignalThreshold(0, COM.eVoltageUnits.mV, 125);
			// At 500 MHz the same 1 us window holds 500 samples.
			Assert.Equal(500, ((short[])w.CollectWaveformBuffer(0)).Length);
			HW.nsAL1G.FPGA_1G fpga = new HW.nsAL1G.FPGA_1G(3, false);
			// A fresh FPGA_1G view of board 3 reads the registers back, so these are the values
			// the wrapper actually wrote.
			Assert.Equal(new byte[] { 1, 2, 0 }, new[] { fpga.SAMPLERATE, fpga.TRIGSRC, fpga.TRIGPOL });
			// Offset, gain and threshold DACs (10-bit parts taking the top of a 12-bit code).
			Assert.Equal(new[] { 2148 >> 2, 2730 >> 2, 3071 >> 2 },
				SimBoard.Open(3).Parts.OfType<SimDACPort>().Select(p => (int)p.Dacs[0].Output[0]));
			w.SetOffset(0, 128);	// bit 7 of the offset code is set, and the DAC is not busy
			w.CollectWaveformBuffer(0);
			Assert.Equal(0, fpga.DACBUSY);
			w.SetTriggerSource(COM.eTriggerSource.ManualSoftware);
			w.CollectWaveformBuffer(0);
			Assert.Equal(COM.eTriggerSource.ManualSoftware, w.GetTriggerSource());
			// The software trigger source is written as register value 0 and reads back unchanged
			// through the wrapper.
			Assert.Equal(0, fpga.TRIGSRC);
		}

		[Fact]
		public void SingleShotGateResultsReportThePulse()
		{
			COM.AL1G w = Open<COM.AL1G>(3);
			short[] wf = (short[])w.CollectWaveformBuffer(0);
			Assert.Equal(1000, wf.Length);
			AssertResultsReport(w, wf);
		}

		[Fact]
		public void SoftwarePeakDetectionReportsThePulse()
		{
			COM.AL1G w = Open<COM.AL1G>(3);
			// The same checks as the single-shot test must hold when averaging is disabled.
			w.SetDisableAveraging(true);
			AssertResultsReport(w, (short[])w.CollectWaveformBuffer(0));
		}

		[Fact]
		public void AveragingAndTheFIRFilterWorkOnTheTriggersWaveforms()
		{
			// The simulated pulse repeats every 8 triggers.
			COM.AL1G w = Open<COM.AL1G>(3, false);
			// Eight single shots give one waveform for each pulse position.
			short[][] single = Enumerable.Range(0, 8).Select(i => (short[])w.CollectWaveformBuffer(0)).ToArray();
			w.SetMultiTriggerCount(4);
			// These are triggers 9 to 12; because the pulse repeats every 8 triggers, they match
			// single shots 0 to 3, so each averaged sample must equal the rounded mean of those
			// four.
			short[] avg = (short[])w.CollectWaveformBuffer(0);
			for (int j = 0; j < avg.Length; j++)
				Assert.Equal(Math.Round(single.Take(4).Average(s => (double)s[j])), avg[j]);
			Assert.Equal(avg.Max(), (int)(sbyte)w.GetGateResults("A", 0)[1]);

			w.SetMultiTriggerCount(0);
			// After 8 single shots and 4 averaged triggers this collection is trigger 13, position
			// 12 mod 8 = 4, hence single[4]. The two-tap filter averages each sample with its
			// predecessor, so the check starts at j = 1.
			double[] h = { 0.5, 0.5 };
			w.SetFIRFilter(ref h);
			short[] fir = (short[])w.CollectWaveformBuffer(0);
			for (int j = 1; j < fir.Length; j++)
				Assert.Equal(Math.Round((single[4][j - 1] + single[4][j]) / 2.0), fir[j]);
		}

		[Fact]
		public void FreeRunningCollectsGateResultsAndFullWaveforms()
		{
			COM.AL1G w = Open<COM.AL1G>(3);
			w.AddGate("WF", 0.1, 0.5, 0, "ABS", 0);
			// B runs from 0.9 to 1.2 us, past ABS's 1 us end; the full waveform checked below is
			// 1200 samples, 1.2 us at 1000 MHz.
			w.AddGate("B", 0.9, 0.3, 0.1, "ABS", 0);
			w.StartCollection(2);
			Assert.Equal(4, w.CollectFreeRunning(4, 0));
			w.StopCollection();
			Assert.Equal(4, w.ResultCount);
			Assert.Equal(4, w.TriggerCount);
			short[] pp = (short[])w.GetPeakResults("A", COM.eResultType.PP, 0);
			double[] tpp = (double[])w.GetTimeResults("A", COM.eResultType.TPP, 0);
			for (int i = 0; i < 4; i++)
			{
				short[] wf = (short[])w.GetFreeRunningWaveform(i, 0);
				Assert.Equal(1000, wf.Length);
				Assert.Equal(wf.Max(), pp[i]);
				Assert.Equal(Array.IndexOf(wf, wf.Max()) / 1000.0, tpp[i], 6);
			}
			// With a full-waveform interval of 2, the last of the four results carries the full
			// waveform, and its first 1000 samples equal that result's normal waveform.
			short[] full = (short[])w.GetLastWaveform(0);
			Assert.Equal(1200, full.Length);
			Assert.Equal((short[])w.GetFreeRunningWaveform(3, 0), full.Take(1000));

			// averaged in pairs whose second trigger is a full waveform: that one stays out
			AL1G b = new AL1G(3);
			AcqParams_AL1G ap = Params(new AcqParams_AL1G());
			ap.MultiTriggerCount = 2;
			// The record counter is read before starting so PulseHeight can predict the first
			// trigger's pulse. Only that trigger enters the average, because the pair's second
			// trigger is the full one, so the averaged peak equals round(127 × its height).
			int rec = SimBoard.Open(3).Records;
			b.StartCollection(ap, 2);
			Assert.Contains("Already Collecting", Assert.Throws<exAPI>(() => b.Collect_Sync(ap)).Message);
			Assert.Contains("Already Collecting", Assert.Throws<exAPI>(() => b.Collect_Sync(ap)).Message);	// the refusal left the running collection marked
			sbyte[] avg = ((Result8)b.CollectFreeRunning(1)[0]).Waveform8;
			b.StopCollection();
			Assert.Equal(Math.Round(127 * SimBoard.PulseHeight(rec)), avg.Max());
		}

		[Fact]
		public void RelativeThresholdGateCrossesAtItsShareOfThePeak()
		{
			AL81G_RTG b = new AL81G_RTG_E(3);
			AcqParams_AL81G_RTG ap = Params(new AcqParams_AL81G_RTG());
			// The two trailing arguments set the relative rising and falling levels, here half of
			// the gate's peak.
			ap.AddGate("R", T(0), T(0.9), 0.1, "ABS", 0, 0.5, 0.5);
			ResultBase r = b.Collect_Sync(ap);
			sbyte[] wf = ((Result8)r).Waveform8;
			int peak = wf.Max(), at = Array.IndexOf(wf, (sbyte)peak);
			int tre = r.TRE_Samples("R", ResultBase.eTimeReference.FromWFStart);
			int tfe = r.TFE_Samples("R", ResultBase.eTimeReference.FromWFStart);
			Assert.True(r.REF("R") && r.FEF("R"));
			// tre is the first sample at or above half the peak on the way up, and it lies before
			// the peak; tfe is the first sample at or below half on the way down, after it.
			Assert.True(2 * wf[tre - 1] < peak && 2 * wf[tre] >= peak && tre < at);
			Assert.True(2 * wf[tfe - 1] > peak && 2 * wf[tfe] <= peak && tfe > at);
			Assert.Equal(peak, r.PP_Byte("A"));
			Assert.Equal(at, r.TPP_Samples("A", ResultBase.eTimeReference.FromWFStart));

			ap.AddGate("R2", T(0), T(0.5), 0.1, "ABS", 0, 0.3, 0.3);
			Assert.Equal("There can be only one Relative Theshold Gate.", Assert.Throws<exAPI>(() => b.Collect_Sync(ap)).Message);
		}

		[Fact]
		public void SasaProgramsItsDataFormatAndDivisor1To3()
		{
			HW.nsALSASA.ALSASA s = new HW.nsALSASA.ALSASA(4);
			HW.AcqParams_ALSASA ap = new HW.AcqParams_ALSASA(s);
			ap.AcqLength = ap.WaveformLength = 200;
			ap.SampleRateDivisor = 3;
			HW.ResultBase r = s.CollectData(ap);
			HW.nsALSASA.FPGA_SASA fpga = new HW.nsALSASA.FPGA_SASA(4, false);
			// The divisor is read from the low 6 bits of SAMPLERATE.
			Assert.Equal(3, fpga.SAMPLERATE & 0x3F);
			Assert.Equal((byte)HW.eDataFormat_ALSASA.Fmt_8Bit, fpga.DATAFMT);
			Assert.Equal(200, ((HW.Result8)r).Waveform8.Length);
			Assert.Contains(((HW.Result8)r).Waveform8, v => v > 50);

			ap.SampleRateDivisor = 0;
			Assert.Equal("Minimum Sample Rate Divisor is 1", Assert.Throws<HW.exInvalidAcqParam>(() => s.CollectData(ap)).Message);
			ap.SampleRateDivisor = 4;
			Assert.Equal("Maximum Sample Rate Divisor is 3", Assert.Throws<HW.exInvalidAcqParam>(() => s.CollectData(ap)).Message);
		}

		[Fact]
		public void NanoTrapReportsThePeaksOfEachInterval()
		{
			// This board set holds a single board, ID 0x10A8 of the NanoTrap family, which is
			// opened as board 0.
			HardwareBaseTests.WithBoards("0x10A8,family=NanoTrap", () =>
			{
				HW.nsALNanoTrap.ALNanoTrap n = new HW.nsALNanoTrap.ALNanoTrap(0);
				HW.AcqParams_ALNanoTrap ap = new HW.AcqParams_ALNanoTrap(n);
				ap.IntervalLength = 1000;
				HW.Result_NanoTrap[] r = n.CollectData(ap, 3);
				Assert.Equal(1000u, new HW.nsALNanoTrap.FPGA_NanoTrap(0, false).INTERVALLEN);
				for (int k = 0; k < 3; k++)
				{
					Assert.True(r[k].MaxA > 50 && r[k].MinA < r[k].MaxA);
					// Each result's times must fall inside its own interval, so result k lies
					// between 1000k and 1000(k+1) clocks from the start of the collection.
					Assert.True(r[k].TOFMax >= 1000 * k && r[k].TOFMax < 1000 * (k + 1));
					Assert.True(r[k].TOFMin >= 1000 * k && r[k].TOFMin < 1000 * (k + 1));
				}

				ap.IntervalLength = 127;
				Assert.Equal("Minimum IntervalLength is 128", Assert.Throws<HW.exInvalidAcqParam>(() => n.CollectData(ap)).Message);
			});
		}

		[Fact]
		public void AsynchronousCollectionRaisesTheResultAndTheErrorEvents()
		{
			ResultBase result = null;
			string error = null;
			// AutoResetEvent clears itself after each successful wait, so the second WaitOne needs
			// a fresh Set, from the AL500's error handler.
			AutoResetEvent done = new AutoResetEvent(false);
			AL1G b = new AL1G(3);
			AL500 c = new AL500(4);
			// The same handlers are attached to both boards; the AL500 refuses the 1000 MHz
			// parameters and reports this through ErrorEvent instead of throwing.
			foreach (AL1G x in new[] { b, c })
			{
				x.ResultsReturnedEvent += (s, a) => { result = a.results; done.Set(); };
				x.ErrorEvent += (s, m) => { error = m; done.Set(); };
			}
			b.Collect_Async(Params(new AcqParams_AL1G()));
			Assert.True(done.WaitOne(5000));
			Assert.True(result.PPF("A") && result.PP_Byte("A") > 50);
			c.Collect_Async(Params(new AcqParams_AL1G()));
			Assert.True(done.WaitOne(5000));
			Assert.Equal("SampleRate is Invalid", error);
		}

		/// <summary>A 1G board whose records carry 16-bit samples.</summary>
		class Board16 : HW.nsAL1G.AL1G
		{
			public Board16() : base(3) {}
			protected override HW.ResultBase BuildNewResult(HW.AcqParams_AL1G ap, int len, int gates) { return new HW.Result16(ap, len, NumFollowers, gates); }
			/// <summary>
			/// Parsing nothing leaves the 16-bit result as it was built; only its sample width
			/// matters for the refusal.
			/// </summary>
			protected override void ParseWaveformData(byte[] data, int Offset, int Len, HW.ResultBase r) {}
		}

		class AL1G16 : AL1G
		{
			protected override void CreateObjects(int boardnumber)
			{
				// The API class is given Board16 in place of its normal board, and its hardware
				// parameters are built for that board.
				board = new Board16();
				m_APHW = new HW.AcqParams_AL1G(board);
			}
		}

		[Fact]
		public void SoftwarePeakDetectionRefuses16BitData()
		{
			AcqParams_AL1G ap = Params(new AcqParams_AL1G());
			// With MultiTriggerCount 1 on a 16-bit result, Collect_Sync must throw the refusal.
			ap.MultiTriggerCount = 1;
			Assert.Equal("SW Peak Detection Not Available for 16-bit Data", Assert.Throws<exAPI>(() => new AL1G16().Collect_Sync(ap)).Message);
		}

		[Fact]
		public void AGateThatNoPeakDetectorCanRunIsRefused()
		{
			AcqParams_AL1G ap = Params(new AcqParams_AL1G());
			// With A already on ABS, G1 to G5 find a peak detector and G6, the last one added,
			// does not.
			for (int g = 1; g <= 6; g++)
				ap.AddGate("G" + g, T(0), T(0.5), 0.1, "ABS", 0);
			Assert.Equal("Can't find a peak detector to run gate G6", Assert.Throws<exAPI>(() => new AL1G(3).Collect_Sync(ap)).Message);
		}
	}
}
