/*
 * Tests the AL4108 through the COM wrapper and the API class, and checks the register bytes the
 * simulated board holds (Window, Reg16, Reg32). Open builds a 20 us root on all four channels at
 * 100 MHz, so each channel returns 2000 samples. ApiParams builds a 10 us tree on channel 0. The
 * streaming AL4108_C is driven at the hardware layer. All tests share board 2, and some read its
 * record counter before collecting to predict the pulse height.
 */
using System;
using System.Collections;
using System.Linq;
using System.Threading;
using AL4108_C = nsNorriRix.nsHardware.nsAL4108.AL4108_C;
using nsNorriRix.nsHardware.SupportHW;
using nsNorriRix.nsRALBETRA;
using Xunit;
using Api = nsNorriRix.nsAPI;

namespace nsNorriRix.Tests
{
	/// <summary>
	/// The AL4108 (board 2 of the default list) through nsRALBETRA.AL4108 and
	/// nsAPI.AL4108, and the streaming AL4108_C at the hardware layer.
	/// </summary>
	public class AL4108Tests
	{
		const int Board = 2;

		/// <summary>
		/// Each access opens a view of board 2's simulated registers.
		/// </summary>
		static SimBoard Sim { get { return SimBoard.Open(Board); } }

		/// <summary>The wrapper on the board at 100 MHz, a 20 us waveform (ABS root) on each channel.</summary>
		static AL4108 Open()
		{
			AL4108 b = new AL4108();
			b.InitializewBrdNum(Board);
			b.SetSamplingRate(eFrequencyUnits.MHz, 100);
			for (int c = 0; c < 4; c++)
				b.AddGate("ABS", 0, 20, 0, "", c);
			return b;
		}

		/// <summary>API parameters: 100 MHz, a 10 us waveform on channel 0 with gate G.</summary>
		static Api.AcqParams_AL4108 ApiParams()
		{
			Api.AcqParams_AL4108 ap = new Api.AcqParams_AL4108();
			ap.SampleRate = new Api.Frequency(100.0);
			ap.AddGate("ABS", new Api.Time(0.0), new Api.Time(10.0), 0, "", 0);
			// G runs from 1 to 9 us at 0.2 of full scale.
			ap.AddGate("G", new Api.Time(1.0), new Api.Time(8.0), 0.2, "ABS", 0);
			return ap;
		}

		[Fact]
		public void InitializeOpensTheBoardAndReportsItsIdentity()
		{
			HardwareBaseTests.WithBoards("0x4018,sn=77", () =>
			{
				AL4108 first = new AL4108();
				Assert.Equal(1, first.Initialize());
				Assert.Equal("77", first.SerialNumber);
			});
			AL4108 b = new AL4108();
			Assert.Equal(1, b.InitializewBrdNum(Board));
			Assert.Equal("AL4108", b.BoardType);
			Assert.Equal(Sim.SerialNumber.ToString(), b.SerialNumber);
			Assert.Contains("Serial Number : " + b.SerialNumber, b.Diagnostics);
			// Board 0 is not an AL4108, so opening it is refused.
			Assert.Contains("DeviceID does not match an AL4108", Assert.Throws<SystemException>(() => new AL4108().InitializewBrdNum(0)).Message);
		}

		[Fact]
		public void CapabilitiesFollowTheChannelMode()
		{
			Api.AL4108 api = new Api.AL4108(Board);
			foreach (int n in new[] { 4, 2, 1 })
			{
				api.SetNumChannels(n);
				Api.Capabilities caps = api.GetCapabilities;
				Assert.Equal(n, caps.Channels.Length);
				// The top rate is 400 MHz shared between the channels: 100 MHz for 4, 200 MHz for
				// 2 and 400 MHz for 1.
				Assert.Equal(400.0 / n, caps.SampleRates[0].MHz);
				// One gate capability covers every gate of every peak detector.
				Assert.Equal(Sim.NumPeakDetectors * Sim.NumGates, caps.Channels[0].GateCaps[1].Count);
				Assert.Equal(new[] { "ABS", "Follower" }, caps.Channels[0].GateCaps[0].CanFollow);
			}
			// The loop ends in one-channel mode.
			Assert.Equal("AL4108_1C", api.BoardType);
		}

		[Fact]
		public void ChannelModeSelectsTheBoardAndItsSampleLayout()
		{
			AL4108 b = Open();
			b.SetNumberOfChannels(2);
			Assert.Equal("AL4108_2C", b.BoardType);
			int rec = Sim.Records;
			short[] w = (short[])b.CollectWaveformBuffer(1);
			Assert.Equal(2000, w.Length);
			// In two-channel mode, channel 1 carries the pulse of record rec + 1.
			Assert.Equal(Math.Round(127 * SimBoard.PulseHeight(rec + 1)), w.Max());
			b.SetNumberOfChannels(1);
			Assert.Equal("AL4108_1C", b.BoardType);
			Assert.Equal(3, (Sim.Window[0xC4] >> 2) & 3);
			// Channel 1 does not exist in one-channel mode.
			Assert.Throws<SystemException>(() => b.CollectWaveformBuffer(1));
		}

		[Fact]
		public void RateTriggerAndThresholdLogicReachTheBoard()
		{
			AL4108 b = Open();
			b.SetSamplingRate(eFrequencyUnits.MHz, 25);
			b.SetTriggerSource(eTriggerSource.Threshold);
			b.SetThresholdTriggerSource(eThresholdTriggerSource.LogicExp2);
			b.SetThresholdTriggerEdgePolarity(false);
			b.SetThresholdTriggerLogicMask(1, 2, true);
			b.SetThresholdTriggerLogicPolarity(2, 3, false);
			// Expression 2 is enabled after its mask and polarity bits are set.
			b.EnableThresholdTriggerLogicExp(2, true);
			b.CollectWaveformBuffer(0);
			Assert.Equal(3, Sim.Window[0x97]);			// 100 MHz / 4
			Assert.Equal(4, Sim.Window[0x94] & 7);		// trigger from the threshold logic
			Assert.Equal(0x15, Sim.Window[0xB0]);		// expression 2 on, falling edge, source LogicExp2
			Assert.Equal(0x5D, Sim.Window[0xB1]);		// expression 1: C masked, every polarity set
			Assert.Equal(0x54, Sim.Window[0xB2]);		// expression 2: D polarity cleared
			b.SetTriggerSource(eTriggerSource.ManualSoftware);
			b.CollectWaveformBuffer(0);
			Assert.Equal(0, Sim.Window[0x94] & 7);		// software triggers
		}

		[Fact]
		public void FrontEndSettingsAndDirectChannelReachTheBoard()
		{
			AL4108 b = Open();
			b.SetInputRange(2, eVoltageUnits.mV, 200);
			b.SetOffset(3, 100);
			b.SetACCoupling(1, true);
			b.SetTerm50ohm(2, true);
			b.SetDirectChannel(1, true);
			b.SetDirectChannelInputRange(1, eVoltageUnits.mV, 500);
			// Starting and stopping writes the settings to the board without collecting data.
			b.StartCollection(0);
			b.StopCollection();
			Assert.Equal(0xFF - 128, Sim.Window[0xDD]);	// gain of C for 200 mV, stored inverted
			Assert.Equal(100, Sim.Parts.OfType<SimDACPort>().Single().Dacs[1].Output[4]);	// D input offset
			Assert.Equal(0x20, Sim.Window[0xC0] & 0x30);	// A: DC, not terminated
			Assert.Equal(0x40 | 2, Sim.Window[0xC1] & 0xF3);	// B: AC, direct, 500 mV range
			Assert.Equal(0x30, Sim.Window[0xC2] & 0x30);	// C: DC, 50 ohm
		}

		[Fact]
		public void TGCEncoderAndDigitalIOReachTheBoard()
		{
			AL4108 b = Open();
			double[] gains = { 1000, 800, 600, 400, 300 };
			b.SetTGCProfile(eVoltageUnits.mV, ref gains, 0);
			// The registers asserted below hold 50 counts for the 1 us start, and 25 − 5 = 20 for
			// the 0.5 us holdoff.
			b.SetTGCGated(eTimeUnits.us, 1, 0.5, 0, true);
			b.EncTriggerMode = eEncoderMode.StepDirection;
			b.EncTriggerIncrement = 5;
			b.EncTriggerLowerLimit = 10;
			b.EncTriggerUpperLimit = 1000;
			b.EncTriggerSelect = 2;
			b.SetIODirection(true, false);
			// Port 0 is an output, so the value written is read back.
			b.SetIOData(0x1234);
			b.StartCollection(0);
			b.StopCollection();
			Assert.Equal(0x07, Sim.Window[0xD0] & 0x0F);	// on, gated, rising edge
			Assert.Equal(3u, Sim.Reg16(0xD8));			// five points
			Assert.Equal(105, Sim.Window[0xDF]);			// last point: 300 mV on A
			Assert.Equal(50u, Sim.Reg32(0xD4));			// gate start 1 us
			Assert.Equal(20u, Sim.Reg16(0xD2));			// holdoff 0.5 us less 5 counts
			Assert.Equal(new uint[] { 5, 10, 1000 }, new[] { Sim.Reg16(0x22), Sim.Reg32(0x24), Sim.Reg32(0x28) });
			Assert.Equal(0x14, Sim.Window[0x21] & 0x3C);	// step/direction, select 2
			Assert.Equal(0x01, Sim.Window[0x32] & 0x05);	// port 0 out, port 1 in
			Assert.Equal(0x1234, b.GetIOData());
		}

		[Fact]
		public void GateTreesOfEachChannelReportThePulseTheyMeasure()
		{
			AL4108 b = Open();
			for (int c = 0; c < 4; c++)
				b.AddGate("G" + c, 1, 18, 0.2, "ABS", c);
			b.AddGate("F0", 1, 18, 0.3, "ABS", 0);
			// E0 covers 1 us, or 100 samples, from F0's crossing.
			b.AddGate("E0", 0, 1, 0.1, "F0", 0);
			for (int c = 0; c < 4; c++)
			{
				// Each call collects one channel, and the gate results are checked for that
				// channel.
				short[] w = (short[])b.CollectWaveformBuffer(c);
				ArrayList g = b.GetGateResults("G" + c, c);
				Assert.True((bool)g[0]);
				Assert.Equal(w.Max(), (sbyte)g[1]);
				Assert.Equal(Array.IndexOf(w, w.Max()) / 100.0, (double)g[2], 4);
				if (c == 0)
				{
					// 0.3 × 127 = 38.1, so the first sample at or above 39 is the crossing.
					int edge = Array.FindIndex(w, s => s >= 39);	// 0.3 of full scale
					Assert.Equal(edge / 100.0, (double)b.GetGateResults("F0", 0)[3], 4);
					Assert.Equal(w.Skip(edge).Take(100).Max(), (sbyte)b.GetGateResults("E0", 0)[1]);
				}
			}
		}

		[Fact]
		public void SingleChannelCollectionUsesTheClockSource()
		{
			Api.AL4108 api = new Api.AL4108(Board);
			Api.AcqParams_AL4108 ap = ApiParams();
			ap.ClockSource = Api.AcqParams_AL4108.eClockSource.ExternalClock;
			Api.Result8 r = api.CollectSingleChannel(ap);
			// 10 us at 100 MHz gives 1000 samples.
			Assert.Equal(1000, r.Waveform8.Length);
			Assert.Equal(r.Waveform8.Max(), r.PP_Byte("G"));
			Assert.Equal(2, Sim.Window[0xC4] & 3);
		}

		[Fact]
		public void AveragingAlignsAndAveragesTheTriggers()
		{
			AL4108 b = Open();
			b.AddGate("F", 0, 20, 0.25, "ABS", 0);		// the follower the triggers are aligned on
			b.AddGate("FG", 0, 1, 0.2, "F", 0);
			b.AddGate("G0", 1, 18, 0.2, "ABS", 0);
			b.SetMultiTriggerCount(4);
			b.AlignedAveraging = true;
			int rec = Sim.Records;
			short[] w = (short[])b.CollectWaveformBuffer(0);
			// The expected peak is the mean of the rounded heights of the four records averaged.
			// The tolerance of ±1 allows for rounding.
			double mean = Enumerable.Range(rec, 4).Average(k => Math.Round(127 * SimBoard.PulseHeight(k)));
			Assert.InRange(w.Max(), mean - 1, mean + 1);
			Assert.Equal(w.Max(), (sbyte)b.GetGateResults("G0", 0)[1]);
		}

		[Fact]
		public void FIRFilterIsAppliedUntilCleared()
		{
			AL4108 b = Open();
			// A single tap of −1 inverts the waveform until ClearFIRFilter removes it.
			double[] fir = { -1.0 };
			b.SetFIRFilter(ref fir);
			b.SetDisableAveraging(true);
			short[] w = (short[])b.CollectWaveformBuffer(0);
			Assert.True(w.Min() < -50 && w.Max() <= 0);
			b.ClearFIRFilter();
			Assert.True(((short[])b.CollectWaveformBuffer(0)).Max() > 50);
		}

		[Fact]
		public void AsyncCollectionRaisesResultsOrError()
		{
			Api.AL4108 api = new Api.AL4108(Board);
			Api.AcqParams_AL4108 ap = ApiParams();
			Api.Result8MultiChannel got = null;
			string error = null;
			AutoResetEvent done = new AutoResetEvent(false);
			api.ResultsReturnedEvent += (s, a) => { got = a.results; done.Set(); };
			api.ErrorEvent += (s, m) => { error = m; done.Set(); };
			api.CollectAllChannels_Async(ap);
			Assert.True(done.WaitOne(5000));
			Assert.Equal(4, got.Channel.Length);
			Assert.Equal(got.Channel[0].Waveform8.Max(), got.Channel[0].PP_Byte("G"));
			// A two-point gain profile is refused, and the message arrives through ErrorEvent.
			ap.ChanParams[0].TGC.GainProfile = new[] { new Api.Voltage(0.5), new Api.Voltage(0.4) };
			api.CollectAllChannels_Async(ap);
			Assert.True(done.WaitOne(5000));
			Assert.Contains("at least 4", error);
		}

		[Fact]
		public void FreeRunningCollectsGatedAndFullWaveforms()
		{
			AL4108 b = Open();
			b.AddGate("G0", 1, 18, 0.2, "ABS", 0);
			b.AddGate("WF", 2, 5, 0, "ABS", 0);
			b.StartCollection(2);
			Assert.Equal(4, b.CollectFreeRunning(4, 0));
			b.StopCollection();
			// Each trigger returns the 20 us root as 2000 samples.
			Assert.Equal(2000, ((short[])b.GetFreeRunningWaveform(0, 0)).Length);
			Assert.Equal(2100, ((short[])b.GetLastWaveform(0)).Length);	// the root moved to G0's 1 us
			Assert.All((short[])b.GetPeakResults("G0", eResultType.PP, 0), pp => Assert.True(pp > 50));

			// averaged in pairs whose second trigger is a full waveform: that one stays out
			Api.AL4108 api = new Api.AL4108(Board);
			Api.AcqParams_AL4108 ap = ApiParams();
			ap.MultiTriggerCount = 2;
			int rec = Sim.Records;
			api.StartCollection(ap, 2);
			// The second record of each pair is the full waveform and is left out, so the maximum
			// is record rec's pulse.
			sbyte[] avg = api.CollectFreeRunning(1)[0].Channel[0].Waveform8;
			api.StopCollection();
			Assert.Equal(Math.Round(127 * SimBoard.PulseHeight(rec)), avg.Max());
		}

		[Fact]
		public void StreamingDeliversEveryChannelAndReportsOverflow()
		{
			AL4108_C s = new AL4108_C(Board);
			nsHardware.AcqParams_AL4108 ap = new nsHardware.AcqParams_AL4108(s);
			ap.SampleRateDivisor = 255;
			s.StartCollection(ap);
			byte[] data = new byte[4096];
			// The bytes interleave the channels, so byte i belongs to channel i mod 4.
			s.CollectStreamData(data, data.Length, true);
			for (int c = 0; c < 4; c++)
				Assert.True(data.Where((v, i) => i % 4 == c).Max(v => (sbyte)v) > 50);
			s.CollectStreamData(data, data.Length, false);
			Assert.False(s.Overflow);
			Assert.Equal(2048u, s.hardware.FPGA.TRANSFERCNT);
			Thread.Sleep(250);		// longer than the FIFO holds at 100/256 MHz
			s.CollectStreamData(data, data.Length, false);
			Assert.True(s.Overflow);
		}

		[Fact]
		public void ChannelCountLogicExpressionMaskPolarityAndDirectChannelAreChecked()
		{
			AL4108 b = Open();
			Assert.Equal("Valid Number of Channels = 1, 2 or 4", Assert.Throws<SystemException>(() => b.SetNumberOfChannels(3)).Message);
			Assert.Equal("Logic Expression must be 1 or 2", Assert.Throws<SystemException>(() => b.SetThresholdTriggerLogicMask(3, 0, true)).Message);
			Assert.Equal("Mask must be 0, 1, 2 or 3", Assert.Throws<SystemException>(() => b.SetThresholdTriggerLogicMask(1, 4, true)).Message);
			Assert.Equal("Pol must be 0, 1, 2 or 3", Assert.Throws<SystemException>(() => b.SetThresholdTriggerLogicPolarity(2, -1, true)).Message);
			Assert.Equal("Direct Channel is available for channels 0 and 1 only.", Assert.Throws<SystemException>(() => b.SetDirectChannel(2, true)).Message);
			Assert.Equal("AL4108", b.BoardType);
		}

		[Fact]
		public void MoreGatesThanPeakDetectorsAreRefused()
		{
			AL4108 b = Open();
			// Seven gates on channel 0 need more peak detectors than the channel has.
			for (int i = 0; i < 7; i++)
				b.AddGate("G" + i, 1, 5, 0.2, "ABS", 0);
			Assert.Contains("Out of Peak Detectors", Assert.Throws<SystemException>(() => b.CollectWaveformBuffer(0)).Message);
		}

		[Fact]
		public void CollectionWhileOneRunsIsRefused()
		{
			AL4108 b = Open();
			b.StartCollection(0);
			Assert.Contains("Already Collecting", Assert.Throws<SystemException>(() => b.CollectWaveformBuffer(0)).Message);
			Assert.Contains("Already Collecting", Assert.Throws<SystemException>(() => b.CollectWaveformBuffer(0)).Message);	// the refusal left the running collection marked
			b.StopCollection();
			// After StopCollection, collecting works again.
			Assert.Equal(2000, ((short[])b.CollectWaveformBuffer(0)).Length);
		}
	}
}
