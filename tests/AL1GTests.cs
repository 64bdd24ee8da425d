using System;
using System.Linq;
using System.Threading;
using nsNorriRix.nsAPI;
using Xunit;
using HW = nsNorriRix.nsHardware;

namespace nsNorriRix.Tests
{
	/// <summary>
	/// Issue 8: the AL1G family on the simulated AL1G (board 3) and AL500 (board 4), the
	/// ALSASA (an AL500 ID) and the ALNanoTrap (an AL1G ID of the NanoTrap family).
	/// </summary>
	public class AL1GTests
	{
		static Time T(double us) { return new Time(us); }

		/// <summary>1000 MHz, 1 V; a 1 us window from the trigger with leaf gate A over it.</summary>
		static P Params<P>(P ap) where P : AcqParams_AL1G
		{
			ap.SampleRate = new Frequency(1000.0);
			ap.ChanParams[0].InputRange = new Voltage(1.0);
			ap.AddGate("ABS", T(0), T(1), 0, "", 0);
			ap.AddGate("A", T(0), T(0.9), 0.1, "ABS", 0);
			return ap;
		}

		[Fact]
		public void RelativeThresholdGateCrossesAtItsShareOfThePeak()
		{
			AL81G_RTG b = new AL81G_RTG_E(3);
			AcqParams_AL81G_RTG ap = Params(new AcqParams_AL81G_RTG());
			ap.AddGate("R", T(0), T(0.9), 0.1, "ABS", 0, 0.5, 0.5);
			ResultBase r = b.Collect_Sync(ap);
			sbyte[] wf = ((Result8)r).Waveform8;
			int peak = wf.Max(), at = Array.IndexOf(wf, (sbyte)peak);
			int tre = r.TRE_Samples("R", ResultBase.eTimeReference.FromWFStart);
			int tfe = r.TFE_Samples("R", ResultBase.eTimeReference.FromWFStart);
			Assert.True(r.REF("R") && r.FEF("R"));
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
			AutoResetEvent done = new AutoResetEvent(false);
			AL1G b = new AL1G(3);
			AL500 c = new AL500(4);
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
			protected override void ParseWaveformData(byte[] data, int Offset, int Len, HW.ResultBase r) {}
		}

		class AL1G16 : AL1G
		{
			protected override void CreateObjects(int boardnumber)
			{
				board = new Board16();
				m_APHW = new HW.AcqParams_AL1G(board);
			}
		}

		[Fact]
		public void SoftwarePeakDetectionRefuses16BitData()
		{
			AcqParams_AL1G ap = Params(new AcqParams_AL1G());
			ap.MultiTriggerCount = 1;
			Assert.Equal("SW Peak Detection Not Available for 16-bit Data", Assert.Throws<exAPI>(() => new AL1G16().Collect_Sync(ap)).Message);
		}

		[Fact]
		public void AGateThatNoPeakDetectorCanRunIsRefused()
		{
			AcqParams_AL1G ap = Params(new AcqParams_AL1G());
			for (int g = 1; g <= 6; g++)
				ap.AddGate("G" + g, T(0), T(0.5), 0.1, "ABS", 0);
			Assert.Equal("Can't find a peak detector to run gate G6", Assert.Throws<exAPI>(() => new AL1G(3).Collect_Sync(ap)).Message);
		}
	}
}
