using System;
using System.Threading;
namespace nsNorriRix.nsHardware.nsAL8xGT
{
	/// <summary>
	/// Calibrates the two converter halves of the AL8xGT from captures read word by word through
	/// the data FIFO: the timing phase between them on the internal test signal, and their fine
	/// offsets and fine gains.
	/// </summary>
	public class Calibration_8xGT
	{
		private const int NUMBEROFPOINTS = 2000;
		private double SamplingRate;
		protected AL8xGT board;
		private byte InterleaveW, SingleChan;
		private byte GainA, GainB;

		public Calibration_8xGT(AL8xGT board)
		{
			this.board = board;
			SamplingRate = board.Constants.SamplingRate;
		}

		/// <summary>
		/// Saves the channel mode and gain registers, then sets up one software-triggered capture
		/// of length samples on each channel at 0 dB, with or without the test signal;
		/// CollectWaveform restores them, so both must run as a pair.
		/// </summary>
		protected void SetupAcquisition(int length, bool signal)
		{
			FPGA_8xGT fpga = board.hardware.FPGA;
			fpga.AENABLE = 0;
			fpga.GENABLE = 0;
			fpga.GENCLR = 1;
			fpga.GENCLR = 0;
			fpga.FIFOCLR = 1;
			fpga.FIFOCLR = 0;

			fpga.PDENABLE = 0;
			fpga.FOVERRUN = 1;
			fpga.AOFOVERFLOW = 1;

			fpga.TRIGCNT = 0;

			//Save Off the channel mode; both channels are captured apart
			InterleaveW = fpga.INTERLEAVEW;
			SingleChan = fpga.SINGLE_CHAN;
			fpga.INTERLEAVEW = 0;
			fpga.SINGLE_CHAN = 0;

			//Save Analog Input
			GainA = fpga.AGAIN;
			GainB = fpga.BGAIN;
			fpga.AGAIN = 0;
			fpga.BGAIN = 0;

			fpga.INTPMODE = 0;
			fpga.WDGOFF = 0;
			fpga.WDGLEN = (uint)length;
			fpga.WDGNA = 0;
			fpga.ACQLEN = (uint)length;
			fpga.CACQLEN = (uint)(length/1024 + 2);
			// Each transfer word holds two samples per channel.
			fpga.MAXDMATFERCNT = length/2;
			fpga.NUMWF = 2;
			fpga.FPOSTDELAY = 0;
			fpga.SAMPLERATE = 0;
			fpga.PRETRIGGER = 0;
			fpga.TRIGSRC = 0; // software trigger
			fpga.BNCOUT = 0;
			fpga.BNCOUTPUT = 0;
			fpga.SMCOUT = 0;
			fpga.CALIBRATE = (byte)(signal ? 1 : 0);

			board.hardware.dacs.WaitForDACSettle();
			// 1 ms for the front end to settle on the new input.
			board.hardware.HWWait(1000);
		}

		protected void CollectWaveform(out sbyte[] wf0, out sbyte[] wf1, int length, bool signal)
		{
			FPGA_8xGT fpga = board.hardware.FPGA;
			SetupAcquisition(length, signal);
			fpga.GENABLE = 1;
			fpga.AENABLE = 1;
			// Need to delay a Microsecond
			Thread.Sleep(new TimeSpan(50));
			fpga.SWTRIG = 1;
			wf0 = new sbyte[length];
			wf1 = new sbyte[length];
			// Each 32-bit word holds channel A and B samples alternately, two of each.
			for (int i = 0; i < length; i += 2)
			{
				fpga.TIMER = 500000;
				while (fpga.AOFEMPTY == 1)
				{
					if (fpga.TIMER < 0)
						throw new exHardware("<Calibration_8xGT> Timeout waiting for Data");
				}
				uint data = fpga.DATA;
				wf0[i] = (sbyte)(data & 0x000000FFu);
				wf1[i] = (sbyte)((data & 0x0000FF00u) >> 8);
				wf0[i+1] = (sbyte)((data & 0x00FF0000u) >> 16);
				wf1[i+1] = (sbyte)((data & 0xFF000000u) >> 24);
			}
			// Drains what is left so the next capture starts empty.
			while (fpga.AOFEMPTY == 0)
			{
				uint tempdata = fpga.DATA;
			}

			fpga.GENABLE = 0;
			fpga.AENABLE = 0;

			fpga.INTERLEAVEW = InterleaveW;
			fpga.SINGLE_CHAN = SingleChan;
			fpga.AGAIN = GainA;
			fpga.BGAIN = GainB;
			fpga.CALIBRATE = 0;
		}

		protected double MeasurePhase(sbyte[] wf0, sbyte[] wf1)
		{
			return nsAL8XG.Calibration_8XG.MeasurePhase(SamplingRate, wf0, wf1, "Calibration_8xGT");
		}

		private static double Mean(sbyte[] wf)
		{
			double sum = 0;
			foreach (sbyte s in wf)
				sum += s;
			return sum / wf.Length;
		}

		private static double Rms(sbyte[] wf)
		{
			double mean = Mean(wf), sum = 0;
			foreach (sbyte s in wf)
				sum += (s - mean) * (s - mean);
			return Math.Sqrt(sum / wf.Length);
		}

		/// <summary>
		/// Resets the front end to 0 dB, every fine DAC to mid-scale and every delay and offset to
		/// zero before measuring, so the phase is taken with no correction applied.
		/// </summary>
		public double Calibrate()
		{
			DACS_8xGT dacs = board.hardware.dacs;
			board.hardware.FPGA.AGAIN = 0;
			board.hardware.FPGA.BGAIN = 0;
			foreach (string dac in new string[] { "A_FINEGAIN", "B_FINEGAIN", "A_FINEOFFSET", "B_FINEOFFSET", "A_INPUTOFFSET", "B_INPUTOFFSET" })
				dacs[dac] = (ushort)((dacs.MaxValue(dac) + dacs.MinValue(dac))/2);
			board.hardware.FPGA.IODELAYA = 0;
			board.hardware.FPGA.IODELAYB = 0;
			board.hardware.FPGA.A_OFFSET = 0;
			board.hardware.FPGA.B_OFFSET = 0;
			return ReturnPhase();
		}

		public double ReturnPhase()
		{
			sbyte[] wf0, wf1;
			CollectWaveform(out wf0, out wf1, NUMBEROFPOINTS, true);
			return MeasurePhase(wf0, wf1);
		}

		/// <summary>
		/// Halves the range of the named DAC: each step sets it to the middle code and captures both
		/// channels, with or without the test signal; when Above finds the level too high in those
		/// captures the upper half is dropped, else the lower. The DAC is left at the low end of
		/// the last range.
		/// </summary>
		private void Bisect(string DAC, bool signal, Func<sbyte[], sbyte[], bool> Above)
		{
			DACS_8xGT dacs = board.hardware.dacs;
			int lo = dacs.MinValue(DAC), hi = dacs.MaxValue(DAC);
			while (hi - lo > 1)
			{
				int mid = (lo + hi)/2;
				dacs[DAC] = (ushort)mid;
				sbyte[] wf0, wf1;
				CollectWaveform(out wf0, out wf1, NUMBEROFPOINTS, signal);
				if (Above(wf0, wf1))
					hi = mid;
				else
					lo = mid;
			}
			dacs[DAC] = (ushort)lo;
		}

		/// <summary>
		/// Halves the range of the named offset DAC until the mean of its channel (A for the "A_"
		/// DACs, else B) with no input signal sits at Target counts; a higher code raises the
		/// level.
		/// </summary>
		public void AdjustOffsets(string DAC, double Target)
		{
			bool chanA = DAC.StartsWith("A_");
			Bisect(DAC, false, delegate(sbyte[] wf0, sbyte[] wf1)
			{
				return Mean(chanA ? wf0 : wf1) > Target;
			});
		}

		public void AdjustOffsets(string A_DAC, string B_DAC, double Target)
		{
			AdjustOffsets(A_DAC, Target);
			AdjustOffsets(B_DAC, Target);
		}

		/// <summary>
		/// Halves the range of the channel's fine gain DAC until its amplitude on the test signal
		/// matches the other channel's; a higher code raises the gain.
		/// </summary>
		public void AdjustGain(bool IsChannelA)
		{
			string DAC = IsChannelA ? "A_FINEGAIN" : "B_FINEGAIN";
			Bisect(DAC, true, delegate(sbyte[] wf0, sbyte[] wf1)
			{
				return Rms(IsChannelA ? wf0 : wf1) > Rms(IsChannelA ? wf1 : wf0);
			});
		}

		/// <summary>
		/// Matches channel B's gain to channel A's.
		/// </summary>
		public void AdjustGain()
		{
			AdjustGain(false);
		}
	}
}
