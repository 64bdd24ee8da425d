/*
 * Drives simulated AL81GT board 7 through two layers, the COM-style wrapper (COM.AL8xGT) and the
 * API (API.AL8xGT), and checks the results they return against raw simulated registers and the
 * simulated offset/threshold DAC. Open and Params build the standard wrapper and API setups that
 * most tests start from. PowerBits, attached only for the length of a WithPower call, forces bits
 * of register 0xF8 so that board faults can be provoked. Register checks read the board through
 * Sim after the code under test has run.
 */
using System;
using System.Collections;
using System.Linq;
using System.Threading;
using nsNorriRix.nsHardware.SupportHW;
using API = nsNorriRix.nsAPI;
using COM = nsNorriRix.nsRALBETRA;
using HW = nsNorriRix.nsHardware;
using Xunit;

namespace nsNorriRix.Tests
{
	/// <summary>
	/// The AL8xGT (simulated board 7, AL81GT) through nsRALBETRA.AL8xGT and nsAPI.AL8xGT.
	/// The pulse moves from trigger to trigger, so the checks compare results with the waveform
	/// they came with.
	/// </summary>
	public class AL8xGTTests
	{
		/// <summary>
		/// Calls SimBoard.Open(7) on every access instead of keeping a field, so each check reads
		/// the board as it stands at that moment.
		/// </summary>
		static SimBoard Sim { get { return SimBoard.Open(7); } }

		/// <summary>Wrapper on board 7 at 1 GHz, 1 V ranges, a 1 us window on both channels.</summary>
		static COM.AL8xGT Open()
		{
			COM.AL8xGT w = new COM.AL8xGT();
			w.InitializewBrdNum(7, false);
			w.SetSamplingRate(COM.eFrequencyUnits.MHz, 1000);
			for (short c = 0; c < 2; c++)
			{
				w.SetInputRange(c, COM.eVoltageUnits.mV, 1000);
				// ABS spans 0 to 1 us with no follower; at 1 GHz that is the 1000-sample waveform
				// the single-shot test expects.
				w.AddGate("ABS", 0, 1, 0, "", c);
			}
			return w;
		}

		/// <summary>API parameters at 1 GHz: a 2 us window and gate G1 over most of it on channel 0.</summary>
		static API.AcqParams_AL8xGT Params()
		{
			API.AcqParams_AL8xGT ap = new API.AcqParams_AL8xGT();
			ap.SampleRate = new API.Frequency(1000.0);
			// A 2 us window is 2000 samples at 1000 MHz, which is the FullWFDownloadLength the
			// free-running API test asserts.
			ap.AddGate("ABS", new API.Time(0.0), new API.Time(2.0), 0, "", 0);
			ap.AddGate("G1", new API.Time(0.1), new API.Time(1.8), 0.3, "ABS", 0);
			return ap;
		}

		/// <summary>Forces power control bits (0xF8) of the simulated board while it is attached.</summary>
		class PowerBits : SimPart
		{
			/// <summary>
			/// Set bits are ORed in and Clear bits masked off, but only on reads of offset 0xF8;
			/// every other offset returns the stored byte.
			/// </summary>
			public byte Set, Clear;
			public override byte Read(int offset, byte stored)
			{
				// Example: with stored 0x01 and Clear = 0x01 the read gives 0x00, which the
				// refusal test turns into "A/D Power is Turned Off."; with Set = 0x02 the read
				// gives 0x03, which gives the thermal error.
				return offset == 0xF8 ? (byte)((stored | Set) & ~Clear) : stored;
			}
		}

		static void WithPower(PowerBits p, Action run)
		{
			Sim.Parts.Add(p);
			// The finally block detaches the part even when an assertion inside run throws, so
			// later reads of 0xF8 are not forced.
			try { run(); }
			finally { Sim.Parts.Remove(p); }
		}

		[Fact]
		public void OpenReportsIdentityDiagnosticsTemperaturesAndCapabilities()
		{
			COM.AL8xGT w = new COM.AL8xGT();
			Assert.Equal(1, w.InitializewBrdNum(7, true));
			Assert.Equal("AL81GT", w.BoardType);
			Assert.Equal("1008", w.SerialNumber);
			Assert.Equal(1, w.subSystemID);
			Assert.Contains("PLL Speed     : 1.5 GHz", w.Diagnostics);
			Assert.Contains("1024MB", w.Diagnostics);

			API.AL8xGT b = new API.AL8xGT(7, 2, true);
			API.Capabilities caps = b.GetCapabilities;
			// The top sample rate is asserted as four times the 1.5 GHz PLL speed shown in the
			// diagnostics.
			Assert.Equal(4 * 1500.0, caps.SampleRates[0].MHz);
			Assert.Equal(2, caps.Channels.Length);
			Assert.Equal(6 * 4, caps.Channels[0].GateCaps[1].Count);
			Assert.Equal(55, b.board.ADCTemperature);
			Assert.Equal(55, b.board.FPGATemperature);
			HW.nsAL8xGT.FPGA_8xGT f = b.board.hardware.FPGA;
			Assert.Equal(new byte[] { 0, 0, 0 }, new[] { f.FANPWRFAULT, f.BTRIGLOCK, f.ATRIGLOCK });

			// Inside WithBoards, Initialize with no board number opens the board described by the
			// string, which reports serial 42 and a 1.0 GHz PLL.
			HardwareBaseTests.WithBoards("0x20F7/1,sn=42", () =>
			{
				COM.AL8xGT w0 = new COM.AL8xGT();
				w0.Initialize(false);
				Assert.Equal("42", w0.SerialNumber);
				Assert.Contains("PLL Speed     : 1.0 GHz", w0.Diagnostics);
			});
		}

		[Fact]
		public void OneChannelModeInterleavesAtTwiceTheBaseRate()
		{
			COM.AL8xGT w = Open();
			w.SetNumberOfChannels(1);
			// This doubles the 1000 MHz set by Open, so the 1 us ABS window now holds 2000
			// samples.
			w.SetSamplingRate(COM.eFrequencyUnits.MHz, 2000);
			short[] wf = (short[])w.CollectWaveformBuffer(0);
			Assert.Equal(2000, wf.Length);
			Assert.True(wf.Max() >= 64);
			Assert.Equal(8u, Sim.Reg8(0xD8) & 0x08);		// INTERLEAVEW
			Assert.Throws<SystemException>(() => w.SetNumberOfChannels(3));
		}

		[Fact]
		public void SettingsReachTheBoardAtTheNextCollection()
		{
			COM.AL8xGT w = Open();
			w.SetSamplingRate(COM.eFrequencyUnits.MHz, 500);
			w.SetTriggerSource(COM.eTriggerSource.ManualSoftware);
			w.SetTriggerOutputWidth(2);
			w.SetTriggerArmControl(true);
			w.SetInputRange(0, COM.eVoltageUnits.mV, 500);
			w.SetOffset(0, 40);
			w.EncTriggerIncrement = 3;
			w.EncTriggerMode = COM.eEncoderMode.CWCCW;
			w.SetIODirection(true, false);
			w.SetIOData(5);
			// None of the settings above are checked until this collection, because they reach the
			// registers only when one runs.
			w.CollectWaveformBuffer(0);

			Assert.Equal(COM.eTriggerSource.ManualSoftware, w.GetTriggerSource());
			// 500 MHz from the 1000 MHz base is divisor 2, which the register holds as 1.
			Assert.Equal(1u, Sim.Reg8(0x97));					// divisor 2
			Assert.Equal(0u, Sim.Reg8(0x94) & 0x07);			// software trigger source
			Assert.Equal(2u, (Sim.Reg8(0x94) >> 4) & 3);		// output width
			Assert.Equal(0xFFu, Sim.Reg8(166));				// arm control
			Assert.Equal(6u, Sim.Reg8(0xC0) & 0x1F);			// 500 mV: 6 dB step gain
			SimAD5315 dac = Sim.Parts.OfType<SimI2CEngine>().First().Bus.Devices.OfType<SimAD5315>().First();
			// The offset of 40 is added to the midscale code 2048, and the sum is shifted to 10
			// bits: (2048 + 40) >> 2 = 522.
			Assert.Equal((2048 + 40) >> 2, dac.Output[0]);		// A input offset
			Assert.Equal(3u, Sim.Reg16(34));					// encoder increment
			Assert.Equal(0x24u, Sim.Reg8(33) & 0x24);			// CW/CCW
			// Directions (true, false) set bit 0 and leave bit 2 clear.
			Assert.Equal(1u, Sim.Reg8(50) & 0x05);				// I/O directions
			Assert.Equal(5, w.GetIOData());

			// trigger levels: the BNC DAC code 2031 - mV / 3.132 (kept to 10 bits), THRESHOLD 256ths of the range
			w.SetTriggerSource(COM.eTriggerSource.Threshold);
			w.SetInputRange(0, COM.eVoltageUnits.mV, 1000);
			// BNC mV, signal mV, BNC DAC code, THRESHOLD
			foreach (int[] lv in new[] { new[] { -500, 250, 2190, 64 }, new[] { 2000, -250, 1393, 0xC0 } })
			{
				w.SetBNCThreshold(0, COM.eVoltageUnits.mV, lv[0]);
				w.SetSignalThreshold(0, COM.eVoltageUnits.mV, lv[1]);
				w.CollectWaveformBuffer(0);
				Assert.Equal(lv[2] >> 2, dac.Output[3]);
				Assert.Equal((uint)lv[3], Sim.Reg8(176));
			}
		}

		[Fact]
		public void SingleShotReturnsTheWaveformAndTheGatePeakFoundInIt()
		{
			COM.AL8xGT w = Open();
			// G1 starts at 0.1 us, is 0.6 us long and triggers at 0.3 on the ABS gate.
			w.AddGate("G1", 0.1, 0.6, 0.3, "ABS", 0);
			short[] wf = (short[])w.CollectWaveformBuffer(0);
			ArrayList g = w.GetGateResults("G1", 0);
			Assert.Equal(1000, wf.Length);
			Assert.True((bool)g[0]);
			// Samples 100 to 699 are the G1 window at 1 GHz; the peak comes back as an 8-bit
			// value.
			Assert.Equal(wf.Skip(100).Take(600).Max(), (sbyte)g[1]);
			// g[2] is the peak time in us, so multiplying by 1000 gives the sample index holding
			// that peak.
			Assert.Equal(wf[(int)Math.Round((double)g[2] * 1000)], (sbyte)g[1]);
			Assert.Equal(0.1, (double)g[10], 3);
		}

		[Fact]
		public void ApiCollectionsRunTheGatesAndAverageTriggersAlignedOnTheFollower()
		{
			API.AL8xGT b = new API.AL8xGT(7, 2);
			API.AcqParams_AL8xGT ap = Params();
			API.Result8 one = b.CollectSingleChannel(ap);
			Assert.Equal(one.Waveform8.Max(), one.PP_Byte("G1"));
			ap.AddGate("IF", new API.Time(0.0), new API.Time(2.0), 0.3, "ABS", API.eEdgeMode.Rising, 0);
			ap.AddGate("G2", new API.Time(-0.1), new API.Time(0.3), 0.3, "IF", 0);
			API.GateResultNode t = b.CollectAllChannels_Sync(ap).Channel[0].GateResultTree;
			// G2 starts 0.1 us before the IF crossing, which is 100 samples at 1 GHz.
			Assert.Equal(t.Gate("IF").TRE - 100, t.Gate("G2").Start);
			Assert.Equal(0.0, ap.AcqStart.us);		// a gate before its follower's crossing leaves it
			ap = new API.AcqParams_AL8xGT();
			ap.SampleRate = new API.Frequency(1000.0);
			ap.AcqStart = new API.Time(0.1);				// the waveform starts 200 samples after it
			ap.AddGate("ABS", new API.Time(0.3), new API.Time(2.0), 0, "", 0);
			ap.AddGate("G1", new API.Time(0.3), new API.Time(2.0), 0.3, "ABS", 0);
			API.Result8 late = b.CollectAllChannels_Sync(ap).Channel[0];
			// The peak time measured from the waveform start must land on the index of the
			// waveform maximum even though the acquisition starts late.
			Assert.Equal(Array.IndexOf(late.Waveform8, late.Waveform8.Max()), late.TPP_Samples("G1", API.ResultBase.eTimeReference.FromWFStart));
			ap = Params();
			API.Result8[] three = b.CollectSingleChannel(ap, 3);
			Assert.Equal(3, three.Length);
			// The pulse moves between triggers, so the peaks of separate records fall at different
			// absolute times.
			Assert.NotEqual(three[0].TPP_Samples("G1", API.ResultBase.eTimeReference.Absolute), three[1].TPP_Samples("G1", API.ResultBase.eTimeReference.Absolute));

			ap.MultiTriggerCount = 4;
			API.Result8 avg = b.CollectAllChannels_Sync(ap).Channel[0];
			Assert.True(avg.Waveform8.Max() < 60);			// the pulses of 4 triggers lie apart
			Assert.Equal(avg.Waveform8.Max(), avg.PP_Byte("G1"));

			ap = new API.AcqParams_AL8xGT();
			ap.SampleRate = new API.Frequency(1000.0);
			ap.MultiTriggerCount = 4;
			// Aligning each trigger on the IF crossing before averaging keeps the pulses on top of
			// one another, so the peak stays above the unaligned case's 60.
			ap.AlignedAveraging = true;
			ap.AddGate("ABS", new API.Time(0.0), new API.Time(2.0), 0, "", 0);
			ap.AddGate("IF", new API.Time(0.0), new API.Time(2.0), 0.3, "ABS", API.eEdgeMode.Rising, 0);
			ap.AddGate("G2", new API.Time(0.0), new API.Time(0.3), 0.3, "IF", 0);
			Assert.True(b.CollectAllChannels_Sync(ap).Channel[0].Waveform8.Max() > 60);
		}

		[Fact]
		public void AsyncCollectionRaisesTheResultsOrTheBoardsError()
		{
			API.AL8xGT b = new API.AL8xGT(7, 2);
			API.AcqParams_AL8xGT ap = Params();
			// Either handler sets this event, so a single wait covers both success and failure;
			// 5000 ms bounds the wait.
			ManualResetEvent done = new ManualResetEvent(false);
			API.Result8MultiChannel res = null;
			string err = null;
			b.ResultsReturnedEvent += (s, a) => { res = a.results; done.Set(); };
			b.ErrorEvent += (s, m) => { err = m; done.Set(); };

			b.CollectAllChannels_Async(ap);
			Assert.True(done.WaitOne(5000));
			Assert.Equal(res.Channel[0].Waveform8.Max(), res.Channel[0].PP_Byte("G1"));

			// The event must be reset, or the second wait would return at once on the first
			// result.
			done.Reset();
			WithPower(new PowerBits { Set = 0x02 }, () =>
			{
				b.CollectAllChannels_Async(ap);
				Assert.True(done.WaitOne(5000));
			});
			// err is checked after WithPower has detached the part, but it was recorded by the
			// error handler while the bit was forced.
			Assert.Equal("A/D Thermal Protection showing Over Temperature.", err);
		}

		[Fact]
		public void FreeRunningCutsTheWFGateBehindItsFollowerFromShortAndFullRecords()
		{
			COM.AL8xGT w = Open();
			w.RisingEdgeMode = true;
			w.AddGate("IF", 0.05, 0.9, 0.3, "ABS", 0);
			// WF follows IF, so its 0.2 us window is placed from each record's rising crossing of
			// 0.3.
			w.AddGate("WF", 0.0, 0.2, 0.0, "IF", 0);
			w.StartCollection(3);
			// The call returns the number of records collected, six here.
			Assert.Equal(6, w.CollectFreeRunning(6, 0));
			w.StopCollection();

			double[] tre = (double[])w.GetTimeResults("IF", COM.eResultType.TRE, 0);
			short[] full = (short[])w.GetLastWaveform(0);			// record 5 (every third is full)
			short[] cut = (short[])w.GetFreeRunningWaveform(5, 0);
			int edge = (int)Math.Round(tre[5] * 1000) + 50;			// the window starts at 0.05 us
			Assert.Equal(1100, cut.Length);						// widened to take in WF
			Assert.True(full.Length > 1100);
			// The first 100 samples of the short record must match the full record from the
			// crossing onward.
			Assert.Equal(full.Skip(edge).Take(100), cut.Take(100));
			for (int i = 0; i < 6; i++)
				Assert.True(((short[])w.GetFreeRunningWaveform(i, 0))[0] >= 39);	// at the crossing of 0.3
		}

		[Fact]
		public void FreeRunningArraysAndHardwareResultsCarryTheGatePeaks()
		{
			API.AL8xGT b = new API.AL8xGT(7, 2);
			API.AcqParams_AL8xGT ap = Params();
			ap.AddGate("ABS", new API.Time(0.0), new API.Time(2.0), 0, "", 1);
			// Channel 1 gets its own ABS and falling-edge IF gates; G3 follows that IF.
			ap.AddGate("IF", new API.Time(0.0), new API.Time(1.0), -0.3, "ABS", API.eEdgeMode.Falling, 1);
			ap.AddGate("G3", new API.Time(0.0), new API.Time(0.3), -0.3, "IF", 1);
			b.StartCollection(ap, 0);
			API.Result8ArrayMultiChannel[] arr = b.CollectFreeRunningArray(3);
			Assert.Equal(2000, b.FullWFDownloadLength);		// G1 is not sized by channel 1's follower
			Assert.Equal(3, arr.Length);
			foreach (API.Result8ArrayMultiChannel r in arr)
			{
				Assert.Single(r.Channel[0].GateResults);	// channel 1's follower is not among them
				// PPA carries the 8-bit peak shifted left by 8.
				Assert.Equal(r.Channel[0].Waveform8.Max() << 8, r.Channel[0].GateResults[0].PPA);
			}

			b.SetProfile(HW.nsAL8xGT.eProfileRegister.OverRuns);
			HW.Result8MultiChannel[] hw = b.CollectFreeRunningHW(2);
			b.StopCollection();
			Assert.Equal(2, hw.Length);
			Assert.Equal(hw[1].Channel[0].Waveform8.Max() << 8, hw[1].Channel[0].Gates[0].PPA);
			// After StopCollection, the profile register is back to Idle.
			Assert.Equal((uint)HW.nsAL8xGT.eProfileRegister.Idle, Sim.Reg8(158));
		}

		[Fact]
		public void TriggersAreCountedAndArmed()
		{
			API.AL8xGT b = new API.AL8xGT(7, 2);
			uint before = b.TriggerCount;
			b.IssueSoftwareTrigger();
			// Each software trigger adds exactly one to the count.
			Assert.Equal(before + 1, b.TriggerCount);

			COM.AL8xGT w = Open();
			w.ArmTriggers(3);
			Assert.Equal(3u, Sim.Reg8(166));
			// An arm count of 255 is rejected, and the register keeps the 3 written before.
			Assert.Throws<ApplicationException>(() => w.ArmTriggers(255));
			Assert.Equal(3u, Sim.Reg8(166));
			// Both layers read the same trigger counter on board 7.
			Assert.Equal((int)b.TriggerCount, w.TriggerCount);
		}

		[Fact]
		public void CalibrationSetsTheInterleaveDelayFromTheMeasuredPhase()
		{
			API.AL8xGT b = new API.AL8xGT(7, 2);
			b.board.Calibrate();
			Assert.Equal(0.0, b.board.ReturnPhase());
			Assert.Equal(107u, Sim.Reg16(222));		// IODELAYB: (0 - 0.5) x 216 steps
			// Only the B delay register moves; the other delay register stays at 0.
			Assert.Equal(0u, Sim.Reg16(220));
		}

		[Fact]
		public void CollectionsAreRefusedOnInvalidModesBoardFaultsAndWhileOneRuns()
		{
			API.AL8xGT b = new API.AL8xGT(7, 2);
			HW.AcqParams_AL8xGT hwap = new HW.AcqParams_AL8xGT(b.board);
			hwap.Interleave = true;
			// Interleave is refused while the parameters keep their default channel count.
			Assert.Contains("Interleave must have numChannels of 1", Assert.Throws<HW.exHardware>(() => b.board.CollectMultiChannelData(hwap)).Message);

			b.StartCollection(Params(), 0);
			Assert.Equal("Already Collecting, Can't start another collection.", Assert.Throws<API.exAPI>(() => b.CollectAllChannels_Sync(Params())).Message);
			Assert.Equal("Already Collecting, Can't start another collection.", Assert.Throws<API.exAPI>(() => b.CollectAllChannels_Sync(Params())).Message);	// the refusal left the running collection marked
			// The collection must be stopped here, or every later collection in this test would be
			// refused in the same way.
			b.StopCollection();
			// the test A/Ds have channels 0..23
			Assert.Throws<exInvalidChannel>(() => b.board.hardware.testads.GetADValue(24));

			COM.AL8xGT w = Open();
			// Clearing bit 0x01 of 0xF8 makes the next collection fail with the power-off message.
			WithPower(new PowerBits { Clear = 0x01 }, () =>
				Assert.Equal("A/D Power is Turned Off.", Assert.Throws<SystemException>(() => w.CollectWaveformBuffer(0)).Message));
		}
	}
}
