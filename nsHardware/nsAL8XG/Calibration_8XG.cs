/*
 * Measures the timing mismatch between a board's A and B sides by capturing the same test signal
 * on both at once and comparing phases. Calibrate resets gains, offsets and delays, then calls
 * ReturnPhase. ReturnPhase calls CollectWaveform, which uses SetupAcquisition to save the
 * interleave and gain registers and force a calibration capture, reads the FIFO, and writes the
 * saved registers back. MeasurePhase turns the two sample arrays into a phase in samples.
 * SamplingRate is copied from board.Constants once, at construction.
 */
using System;
using System.Threading;
namespace nsNorriRix.nsHardware.nsAL8XG
{
	public class Calibration_8XG
	{
		private const double SIGNAL_FREQ = 60.0;
		/// <summary>
		/// Samples per side per capture; it must be even, because CollectWaveform fills two samples
		/// per side for each FIFO word.
		/// </summary>
		private const int NUMBEROFPOINTS = 2000;
		private double SamplingRate;
		protected AL8XG board;
		private byte InterleaveW, InterleaveR;
		private byte GainA,GainB;

		public Calibration_8XG(AL8XG board)
		{
			this.board = board;
			SamplingRate = board.Constants.SamplingRate;
		}
		protected void SetupAcquisition(int length)
		{
			board.hardware.FPGA.AENABLE = 0;
			board.hardware.FPGA.GENABLE = 0;
			board.hardware.FPGA.GENCLR = 1;
			board.hardware.FPGA.GENCLR = 0;
			board.hardware.FPGA.FIFOCLR = 1;
			board.hardware.FPGA.FIFOCLR = 0;

			board.hardware.FPGA.PDENABLE = 1;
			board.hardware.FPGA.FOVERRUN = 1;
			board.hardware.FPGA.AOFOVERFLOW = 1;

			board.hardware.FPGA.TRIGCNT = 0;

				//Save Off Interleave Values
			InterleaveR = board.hardware.FPGA.INTERLEAVER;
			InterleaveW = board.hardware.FPGA.INTERLEAVEW;

			board.hardware.FPGA.INTERLEAVER = 1;
			board.hardware.FPGA.INTERLEAVEW = 0;

				//Save Analog Input
			GainA = board.hardware.FPGA.AGAIN;
			GainB = board.hardware.FPGA.BGAIN;

				// Set the Analog Front End
			board.hardware.FPGA.AGAIN = 0;
			board.hardware.FPGA.BGAIN = 0;

			board.hardware.FPGA.INTPMODE = 0;
			board.hardware.FPGA.WDGOFF = 0;
			board.hardware.FPGA.WDGLEN = (uint)length;
			board.hardware.FPGA.WDGNA = 0;	// Shouldn't Be anti glitch since no gate
			board.hardware.FPGA.ACQLEN = (uint)length;
			// For length 2000, CACQLEN = 2000/1024 + 2 = 3 and MAXDMATFERCNT = 1000.
			board.hardware.FPGA.CACQLEN = (uint)(length/1024 + 2);
			board.hardware.FPGA.MAXDMATFERCNT = length/2;
			board.hardware.FPGA.NUMWF = 2;
			board.hardware.FPGA.FPOSTDELAY = 0;
			board.hardware.FPGA.SAMPLERATE = 0;
			board.hardware.FPGA.PRETRIGGER = 0;
			board.hardware.FPGA.TRIGSRC = 0; // software trigger
			board.hardware.FPGA.BNCOUT = 0;
			board.hardware.FPGA.BNCOUTPUT = 0;
			board.hardware.FPGA.SMCOUT = 0;
			board.hardware.FPGA.CALIBRATE = 1;
				//Set the timer and run the acquisition
			board.hardware.FPGA.TIMER = 500000;
			do{}while(board.hardware.FPGA.TIMER > 0); // just in case

			board.hardware.dacs.WaitForDACSettle();
		}

		protected void CollectWaveform(out sbyte[] wf0, out sbyte[] wf1, int length)
		{
			SetupAcquisition(length);
			board.hardware.FPGA.FOVERRUN = 1;
			board.hardware.FPGA.GENABLE = 1;
			board.hardware.FPGA.AENABLE = 1;
				// Need to delay a Microsecond
			TimeSpan span = new TimeSpan(50);
			Thread.Sleep(span);
			board.hardware.FPGA.SWTRIG = 1;
			wf0 = new sbyte[length];
			wf1 = new sbyte[length];
			int i;
			uint data;
			// Each 32-bit FIFO word carries four samples alternating between sides: bytes 0 and 2
			// go to wf0, bytes 1 and 3 to wf1. Length 2000 therefore takes 1000 reads, and an odd
			// length would overrun at i+1.
			for (i = 0; i < length; i+=2)
			{

				// The countdown is reloaded for every word, so the timeout limits each wait, not
				// the whole capture.
				board.hardware.FPGA.TIMER = 500000;
				while(board.hardware.FPGA.AOFEMPTY == 1)
				{
					if (board.hardware.FPGA.TIMER < 0)
						throw new exHardware("<Calibration_8XG> Timeout waiting for Data");
				}
				data = board.hardware.FPGA.DATA;
				wf0[i] = (sbyte)(data & 0x000000FFu);
				wf1[i] = (sbyte)((data & 0x0000FF00u)>>8);
				wf0[i+1] = (sbyte)((data & 0x00FF0000u)>>16);
				wf1[i+1] = (sbyte)((data & 0xFF000000u)>>24);
			}
				//Clear out any overflow
			uint tempdata;
			int NoData = 0, WBF = 0;
			// Drains any words left after the capture so the FIFO starts empty next time.
			while (board.hardware.FPGA.AOFEMPTY == 0)
			{
				 tempdata = board.hardware.FPGA.DATA;
				NoData ++;
				if ((tempdata & 0x00FFFF00u)== 0x00446700u)
					WBF ++;
				 }



			board.hardware.FPGA.GENABLE = 0;
			board.hardware.FPGA.AENABLE = 0;

			// Restores what SetupAcquisition saved; if the timeout throws, these writes are
			// skipped and CALIBRATE stays 1.
			board.hardware.FPGA.INTERLEAVER = InterleaveR;
			board.hardware.FPGA.INTERLEAVEW = InterleaveW;

			board.hardware.FPGA.AGAIN = GainA;
			board.hardware.FPGA.BGAIN = GainB;
			board.hardware.FPGA.CALIBRATE = 0;
		}

		protected double MeasurePhase(sbyte[] wf0, sbyte[]wf1)
		{
			return MeasurePhase(SamplingRate, wf0, wf1, "Calibration_8XG");
		}

		/// <summary>
		/// Phase between the two channels' captures of the 60 Hz test signal, in samples; touches
		/// no register, so Calibration_8xGT measures with it too. Tag names the calling class in
		/// the exception message.
		/// </summary>
		internal static double MeasurePhase(double SamplingRate, sbyte[] wf0, sbyte[]wf1, string Tag)
		{
			// With SamplingRate 1000, T = 1000/120 ≈ 8.33, so each sum correlates against a cosine
			// and sine repeating every 8.33 samples.
			double T = SamplingRate/(2.0*SIGNAL_FREQ);
			double A = 0,B = 0,C = 0,D = 0;

			if (wf0.Length != wf1.Length)
				throw new exHardware("<" + Tag + "> Waveform Lenghts must be the same length");
			int i;
			for (i = 0; i < wf0.Length; i++)
			{
				A += Math.Cos(i*2.0*Math.PI/T)*wf0[i];
				B += Math.Sin(i*2.0*Math.PI/T)*wf0[i];
				C += Math.Cos(i*2.0*Math.PI/T)*wf1[i];
				D += Math.Sin(i*2.0*Math.PI/T)*wf1[i];
				}
			// Scaling by 2/(N*127) brings a full-scale sine at that period to an amplitude near 1;
			// empty arrays give 0/0, so the result is NaN.
			A = 2*A/(wf0.Length*127);
			B = 2*B/(wf0.Length*127);
			C = 2*C/(wf1.Length*127);
			D = 2*D/(wf1.Length*127);
			// i1 and q are the real and imaginary parts of one side's phasor times the other's
			// conjugate. Atan2 gives their difference in (-π, π], and T/2π converts it to samples
			// within ±T/2.
			double i1 = A*C + B*D;
			double q = C*B - A*D;
			double phase = Math.Atan2(q,i1)*T/(Math.PI*2.0);
			return phase;
		}
		public double Calibrate()
		{
				//Set FE to 0dB
			board.hardware.FPGA.AGAIN = 0;
			board.hardware.FPGA.BGAIN = 0;
			// Zero gain and 2048 on every fine gain, offset and delay DAC, with the FPGA delays
			// and offsets at 0, so the phase is measured without any correction applied.
			board.hardware.dacs["A_FINEGAIN"] = (ushort)2048;
			board.hardware.dacs["B_FINEGAIN"] = (ushort)2048;
			board.hardware.dacs["A_FINEOFFSET"] = (ushort)2048;
			board.hardware.dacs["B_FINEOFFSET"] = (ushort)2048;
			board.hardware.dacs["A_INPUTOFFSET"] = (ushort)2048;
			board.hardware.dacs["B_INPUTOFFSET"] = (ushort)2048;
			board.hardware.dacs["A_FINEDELAY"] = (ushort)2048;
			board.hardware.dacs["B_FINEDELAY"] = (ushort)2048;
			board.hardware.FPGA.IODELAYA = 0;
			board.hardware.FPGA.IODELAYB = 0;
            board.hardware.FPGA.A_OFFSET = 0;
            board.hardware.FPGA.B_OFFSET = 0;
			return ReturnPhase();
			}

		/// <summary>
		/// Measures with the current settings, unlike Calibrate, which resets them first.
		/// </summary>
		public double ReturnPhase()
		{
			sbyte[] wf0, wf1;
			CollectWaveform(out wf0, out wf1, NUMBEROFPOINTS);
			double phase = MeasurePhase(wf0, wf1);
			return phase;
		}
	}
}
