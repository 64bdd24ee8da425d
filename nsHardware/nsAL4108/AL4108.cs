using System;
using System.Diagnostics;
using System.Threading;

namespace nsNorriRix.nsHardware.nsAL4108
{
	/// <summary>
	/// AL4108: four 8-bit channels, each sampled by its own converter (A to D) at 100 MHz. It is
	/// the base of the interleaved two- and one-channel modes (AL4108_2C, AL4108_1C) and of the
	/// streaming AL4108_C, which override the channel programming, the sample layout and the
	/// result shape.
	/// </summary>
	/// <remarks>
	/// One DMA record per trigger: the waveform, NumBytesPerSample bytes per sample time (the
	/// channels' signed bytes interleaved, A first), rounded to whole dwords; the marker dword
	/// (0x004411xx); the four follower dwords (bit 31 found, bits 30:0 time of flight); per enabled
	/// gate, in peak detector order, five dwords (HWGateResult).
	/// </remarks>
	public class AL4108 : IALBoard, nsNorriRix.nsHardware.SupportHW.IProcessingCaps
	{
		/// <summary>
		/// The <see cref="HW_4108"/> hardware member provides hardware level access to the card.
		/// </summary>
		public HW_4108 hardware;

		#region Acquisition constants
		/// <summary>Samples per block of the acquisition memory; the delays and CACQLEN count blocks.</summary>
		private const int BlockSize = 128;
		/// <summary>Blocks of acquisition memory, shared out between the waveforms it holds (NUMWF).</summary>
		private const int AmountOfMemory = 524288;
		#endregion

		#region Trace
		protected TraceSwitch tsMainTrace = new TraceSwitch("ZenveDex", "LORBERIO Hardware");
		protected TraceSwitch tsDataTrace = new TraceSwitch("ZenveDexData", "LORBERIO Hardware Data");

		protected void LogMessage(bool Log, string Message, string Title)
		{
			if (Log)
			{
				Trace.WriteLine(Message, DateTime.Now.ToString() + ":" + Title);
			}
		}

		/// <summary>
		/// Writes the parameters, SOAP-serialised, to the trace.
		/// </summary>
		protected void LogAcqParams(AcqParams_AL4108 ap)
		{
			System.IO.MemoryStream stream = new System.IO.MemoryStream();
			System.Runtime.Serialization.Formatters.Soap.SoapFormatter f = new System.Runtime.Serialization.Formatters.Soap.SoapFormatter();
			f.Serialize(stream, ap);
			Trace.Write(System.Text.Encoding.ASCII.GetString(stream.ToArray()), DateTime.Now.ToString() + ":AcqParams\n");
			stream.Close();
		}
		#endregion

		#region Constructors
		public AL4108(long BoardNumber) : this(BoardNumber, true)
		{
		}

		/// <summary>
		/// Opens the board (FPGA image, user EEPROM, DACs, PLL through HW_4108) and puts it in
		/// four-channel mode. The four-channel mode does not interleave the converters, so the
		/// EEPROM holds no skew words for it: all four skews get the mid-scale value.
		/// </summary>
		public AL4108(long BoardNumber, bool LoadRBF)
		{
			CreateHardware(BoardNumber, LoadRBF);
			hardware.FPGA.ADIMODE = 0;
			hardware.dacs["A_ClockSkew"] = 0x800;
			hardware.dacs["B_ClockSkew"] = 0x800;
			hardware.dacs["C_ClockSkew"] = 0x800;
			hardware.dacs["D_ClockSkew"] = 0x800;
			LogMessage(tsMainTrace.TraceInfo, this.Diagnostics, "Diagnostics");
		}

		protected virtual void CreateHardware(long BoardNumber, bool LoadRBF)
		{
			LogMessage(tsMainTrace.TraceInfo, string.Format("Board {0}", BoardNumber), "Creating 4108");
			hardware = new HW_4108(BoardNumber, LoadRBF);
		}
		#endregion

		#region Identity
		public int SerialNumber
		{
			get
			{
				return hardware.userEEPROM.Data[8] << 24 | hardware.userEEPROM.Data[7] << 16 | hardware.userEEPROM.Data[6] << 8 | hardware.userEEPROM.Data[5];
			}
		}

		public virtual string BoardType
		{
			get { return "AL4108"; }
		}

		public int FPGAVersion
		{
			get { return (int)hardware.FPGA.FPGAVERSION; }
		}

		public int OEMNumber
		{
			get { return hardware.FPGA.OEMNumber; }
			set { hardware.FPGA.OEMNumber = value; }
		}

		public int subSystemID
		{
			get { return hardware.FPGA.subSystemID; }
			set { hardware.FPGA.subSystemID = (ushort)value; }
		}

		public int subVendorID
		{
			get { return hardware.FPGA.subVendorID; }
			set { hardware.FPGA.subVendorID = (short)value; }
		}

		/// <summary>
		/// Kept in the user EEPROM (bytes 12, 13) and in its old place behind the bridge.
		/// </summary>
		public int CustomerNumber
		{
			get { return hardware.userEEPROM.Data[12] + (hardware.userEEPROM.Data[13] << 8); }
			set
			{
				hardware.userEEPROM.Data[12] = (byte)(value & 0xFF);
				hardware.userEEPROM.Data[13] = (byte)(value >> 8);
				hardware.FPGA.oldCustomerNumber = (ushort)value;
			}
		}

		public string DumpFPGARegs()
		{
			return hardware.FPGA.DumpRegs(true);
		}

		public string DumpPLXRegs()
		{
			return hardware.FPGA.PLXDumpRegs();
		}

		public string Diagnostics
		{
			get
			{
				string[] names = { "+12V Bus supply     ", "-12V Bus supply     ", "+5.0V Bus supply    ", "+3.3V Bus supply    ",
					"+3.3V analog supply ", "+1.8V FPGA supply   ", "+5V analog supply   ", "-5V analog supply   ",
					"+2.5V DAC reference ", "+7.2V PLL supply    ", "+3.3V PLL supply    ", "PLL tune voltage    ",
					"Trigger threshold   ", "BNC trigger ref     " };
				string[] ss = new Version().FullName().Split(new char[] { ',' }, 4);
				string ret = this.BoardType + " Hardware Diagnostics\n";
				ret += "------------------\n";
				ret += string.Format("ZenveDex{0}\n\n", ss[1]);
				ret += string.Format(" ALPLX Type:\n  {0}\n\n", hardware.FPGA.P.ToString());
				ret += "Serial Number : " + this.SerialNumber.ToString() + "\n";
				ret += "Customer #    : " + this.CustomerNumber.ToString() + "\n";
				ret += "FPGA Version  : " + this.FPGAVersion.ToString("X6") + "\n";
				ret += "\n        Voltages\n";
				ret += "----------------------------\n";
				for (int i = 0; i < names.Length; i++)
				{
					ret += string.Format("{0} {1, 5:F1}\n", names[i], hardware.ReadTestAD(i));
				}
				ret += "-----------------------------------------\n";
				ret += this.DumpFPGARegs();
				return ret;
			}
		}
		#endregion

		#region IProcessingCaps
		public int NumFollowers
		{
			get { return 4; }
		}

		public int NumPeakDetectors
		{
			get { return hardware.FPGA.NGPR; }
		}

		public int NumSPPeakDetectors
		{
			get { return hardware.FPGA.NSPR; }
		}

		public int NumGatesPerPeakDetector
		{
			get { return hardware.FPGA.PDGATENUM; }
		}
		#endregion

		#region Channel mode (the interleaved modes override these)
		/// <summary>
		/// Samples that one address of the acquisition memory holds per channel: the acquisition
		/// and the waveform gate start on a multiple of it.
		/// </summary>
		protected virtual int Granularity
		{
			get { return 1; }
		}

		/// <summary>
		/// Divides a start in samples into memory addresses.
		/// </summary>
		protected virtual int StartDivideFactor
		{
			get { return 1; }
		}

		/// <summary>
		/// Bytes of one sample time in the DMA data: one signed byte per channel.
		/// </summary>
		public virtual int NumBytesPerSample
		{
			get { return 4; }
		}
		#endregion

		#region Unit conversions
		private int RoundInt(int Value, int Gran)
		{
			int rem = Value % Gran;
			if (rem > 0)
				return Value + Gran - rem;
			else
				return Value;
		}

		/// <summary>
		/// Code of the BNC trigger reference DAC (12 bits, 0.98 mV a step around mid-scale).
		/// </summary>
		public int CalcBNCTriggerRange(int mV)
		{
			return (int)(mV / 0.98 + 2048);
		}

		/// <summary>
		/// Code of a channel's threshold trigger DAC: mid-scale is the middle of the input range
		/// (moved by the input offset DAC, a count of which is 1/4096 of the range), full scale its
		/// ends.
		/// </summary>
		public int CalcThresholdTriggerRange(int Thres_mV, int inOffset_cnt, double inRange_mV)
		{
			double offset_mV = inOffset_cnt * inRange_mV / 4096.0;
			int ret = (int)(((double)Thres_mV - offset_mV) / inRange_mV * 4096.0 + 2048.0);
			if (ret < 0) ret = 0;
			if (ret > 4095) ret = 4095;
			return ret;
		}

		/// <summary>
		/// Gain code (0 to 255) of the channel's variable gain amplifier for an input range of 20
		/// to 2000 mV: the gain is linear in dB, 40 dB over the codes, so 2000 mV gives 0 and 20 mV
		/// gives 255. The four front ends share this law.
		/// </summary>
		public short CalcInputRange(int chan, int mV)
		{
			if (mV < 20 || mV > 2000)
				throw new exHardware("Invalid InputRange");
			return (short)Math.Round(255.0 * Math.Log10(2000.0 / mV) / 2.0);
		}
		#endregion

		#region Programming
		/// <summary>
		/// Routes the trigger: source of the acquisition trigger, and what the BNC and SMC
		/// connectors put out.
		/// </summary>
		private eTriggerMode TriggerSource
		{
			set
			{
				switch (value)
				{
					case eTriggerMode.Software:
					case eTriggerMode.ManualSoftware:
						SetTriggerRouting(0, 7, 1, 3, 7, 3);
						break;
					case eTriggerMode.SoftwareSMCOutDisable:
						SetTriggerRouting(0, 7, 1, 3, 7, 0);
						break;
					case eTriggerMode.SMC:
						SetTriggerRouting(1, 1, 1, 3, 0, 0);
						break;
					case eTriggerMode.SMC_Sync:
						SetTriggerRouting(1, 7, 1, 3, 7, 0);
						break;
					case eTriggerMode.BNC:
						SetTriggerRouting(2, 0, 0, 0, 2, 3);
						break;
					case eTriggerMode.BNC_Sync:
						SetTriggerRouting(2, 0, 0, 0, 7, 3);
						break;
					case eTriggerMode.Encoder:
						SetTriggerRouting(3, 7, 1, 3, 7, 3);
						break;
					case eTriggerMode.Threshold:
						SetTriggerRouting(4, 4, 1, 1, 4, 3);
						break;
					case eTriggerMode.BNC_QTRIGtoSMC:
						SetTriggerRouting(2, 0, 0, 0, 3, 3);
						break;
					case eTriggerMode.BNC_wSMC_Enable:
						SetTriggerRouting(2, 0, 0, 0, 5, 3);
						hardware.FPGA.BNCTERM = 0;
						break;
				}
			}
		}

		private void SetTriggerRouting(byte trigSrc, byte bncSrc, byte bncOutEn, byte bncOut, byte smcSrc, byte smcOut)
		{
			hardware.FPGA.TRIGSRC = trigSrc;
			hardware.FPGA.BNCSRC = bncSrc;
			hardware.FPGA.BNCOUTEN = bncOutEn;
			hardware.FPGA.BNCOUT = bncOut;
			hardware.FPGA.BNCPOL = 1;
			hardware.FPGA.SMCSRC = smcSrc;
			hardware.FPGA.SMCOUT = smcOut;
			hardware.FPGA.SMCPOL = 1;
		}

		/// <summary>
		/// Where the acquisition lies: the board starts on a multiple of Granularity samples, so
		/// the samples before AcqStart (isExtraStartSamples_SR) come first in the acquisition; the
		/// waveform gate starts on a multiple too, GranularityOffset samples before WaveformStart.
		/// isAStart_AR is the start in memory addresses (clock ticks a StartDivideFactor).
		/// </summary>
		protected virtual void CalculateISvars(AcqParams_AL4108 ap)
		{
			int gran = Granularity;
			int x = ap.SampleRateDivisor + 1;
			int y = ap.InterpolationFactor;
			int ex = ap.AcqStart % gran;
			if (ex < 0)
				ex += gran;
			ap.isExtraStartSamples_SR = ex;
			ap.isIStart_SR = ap.AcqStart - ex;
			ap.isAStart_AR = ap.isIStart_SR * x / (y * StartDivideFactor);
			ap.isDStart_DR = ap.isAStart_AR;
			ap.GranularityOffset = (ap.WaveformStart + ex) % gran;
			ap.isILength = RoundInt(ap.AcqLength + ex, gran);
			ap.isALength = ap.isILength * x / (y * StartDivideFactor);
			ap.isDLength = ap.isALength;
		}

		protected virtual void ProgramAcqSection(AcqParams_AL4108 ap)
		{
			int x = ap.SampleRateDivisor + 1;
			int gran = Granularity;
			int mtcnt = ap.MultiTriggerCount;
			int mtholdoff = ap.MultiTriggerHoldoff;

			// A start before the trigger fills the pre-trigger buffer; the delay counts addresses
			// from the trigger, in whole blocks and the rest.
			bool prebuffer = ap.isAStart_AR < 0;
			int delay = prebuffer ? -ap.isAStart_AR : ap.isAStart_AR;
			uint cdelay = (uint)(delay / BlockSize);
			ushort fdelay = (ushort)(delay % BlockSize);
			uint cacqLength = (uint)((ap.isALength + fdelay + BlockSize * 2 - 1) / BlockSize);
			if (prebuffer && cacqLength <= cdelay + 1)
				cacqLength = cdelay + 2;

			hardware.FPGA.SAMPLERATE = (byte)(x - 1);
			hardware.FPGA.PRETRIGGER = (byte)(prebuffer ? 1 : 0);
			hardware.FPGA.ACQLEN = (uint)ap.isILength;
			hardware.FPGA.CACQLEN = cacqLength;
			hardware.FPGA.FPOSTDELAY = fdelay;
			hardware.FPGA.CPOSTDELAY = cdelay;
			hardware.FPGA.NUMWF = (uint)AmountOfMemory / (cacqLength + 1);

			int wfLength = RoundInt(ap.WaveformLength + ap.GranularityOffset, gran);
			hardware.FPGA.WDGOFF = (uint)(ap.WaveformStart + ap.isExtraStartSamples_SR - ap.GranularityOffset);
			hardware.FPGA.WDGLEN = (uint)wfLength;
			hardware.FPGA.WDGNA = (uint)ap.FullWaveFormDownloads;

			// The board retriggers itself MultiTriggerCount times only with a holdoff, at least as
			// long as the acquisition.
			if (mtholdoff > 0)
			{
				if (mtcnt == 0)
					mtcnt = 1;
				if (mtholdoff < (32 * (cdelay + cacqLength + 3) + 10))
					mtholdoff = 32 * ((int)cdelay + (int)cacqLength + 3) + 10;
			}
			else
			{
				mtcnt = 1;
			}
			hardware.FPGA.MTCNT = (byte)(mtcnt - 1);
			hardware.FPGA.MTHOLDOFF = (uint)(mtholdoff - 2);

			switch (ap.InterpolationFactor)
			{
				case 1:
					hardware.FPGA.INTPMODE = 0;
					break;
				case 2:
					hardware.FPGA.INTPMODE = 1;
					break;
				case 4:
					hardware.FPGA.INTPMODE = 2;
					break;
				case 8:
					hardware.FPGA.INTPMODE = 3;
					break;
				default:
					throw new exInvalidAcqParam("Interpolation Factor Invalid");
			}
			hardware.FPGA.CMS = (byte)ap.ClockSource;

			ap.isDMAWaveformLength = wfLength * NumBytesPerSample;
			ap.isDMAFullWaveformLength = ap.isILength * NumBytesPerSample;
		}

		/// <summary>
		/// Followers, peak detector references and gates. The offsets of ABS followers and of the
		/// first gate of an ABS peak detector count from AcqStart, so the samples before it are
		/// added.
		/// </summary>
		protected virtual void ProgramProcessingSection(AcqParams_AL4108 ap)
		{
			// The gate registers share the waveform gate's addresses: saved here, restored below.
			uint wdgOffset = hardware.FPGA.WDGOFF;
			uint wdgLen = hardware.FPGA.WDGLEN;
			uint wdgNext = hardware.FPGA.WDGNA;
			ProcessingSetup ps = ap.Processing;
			int isEXSamples = ap.isExtraStartSamples_SR;

			hardware.FPGA.PDENABLE = 0;
			hardware.FPGA.PDADDCLR = 1;
			hardware.FPGA.FOLNEGOFF = (ushort)ps.NegativeOffsetDelay;

			hardware.FPGA.FOL1OFF = (uint)ps.Followers[0].Offset + (uint)isEXSamples;
			hardware.FPGA.FOL1LEN = (uint)ps.Followers[0].Length;
			hardware.FPGA.FOL1THRES = (ushort)ps.Followers[0].Threshold;
			hardware.FPGA.FOL1MODEA = (byte)(ps.Followers[0].AbsValue ? 1 : 0);
			hardware.FPGA.FOL1MODEPT = (byte)(ps.Followers[0].PosThresCross ? 1 : 0);
			hardware.FPGA.FOL1CHAN = ps.Followers[0].Channel;

			hardware.FPGA.FOL2OFF = (uint)ps.Followers[1].Offset + (ps.Followers[1].Reference == 1 ? (uint)isEXSamples : 0);
			hardware.FPGA.FOL2LEN = (uint)ps.Followers[1].Length;
			hardware.FPGA.FOL2THRES = (ushort)ps.Followers[1].Threshold;
			hardware.FPGA.FOL2MODEA = (byte)(ps.Followers[1].AbsValue ? 1 : 0);
			hardware.FPGA.FOL2MODEPT = (byte)(ps.Followers[1].PosThresCross ? 1 : 0);
			hardware.FPGA.FOL2CHAN = ps.Followers[1].Channel;
			hardware.FPGA.FOL2REF = ps.Followers[1].Reference;

			hardware.FPGA.FOL3OFF = (uint)ps.Followers[2].Offset + (uint)isEXSamples;
			hardware.FPGA.FOL3LEN = (uint)ps.Followers[2].Length;
			hardware.FPGA.FOL3THRES = (ushort)ps.Followers[2].Threshold;
			hardware.FPGA.FOL3MODEA = (byte)(ps.Followers[2].AbsValue ? 1 : 0);
			hardware.FPGA.FOL3MODEPT = (byte)(ps.Followers[2].PosThresCross ? 1 : 0);
			hardware.FPGA.FOL3CHAN = ps.Followers[2].Channel;

			hardware.FPGA.FOL4OFF = (uint)ps.Followers[3].Offset + (ps.Followers[3].Reference == 1 ? (uint)isEXSamples : 0);
			hardware.FPGA.FOL4LEN = (uint)ps.Followers[3].Length;
			hardware.FPGA.FOL4THRES = (ushort)ps.Followers[3].Threshold;
			hardware.FPGA.FOL4MODEA = (byte)(ps.Followers[3].AbsValue ? 1 : 0);
			hardware.FPGA.FOL4MODEPT = (byte)(ps.Followers[3].PosThresCross ? 1 : 0);
			hardware.FPGA.FOL4CHAN = ps.Followers[3].Channel;
			hardware.FPGA.FOL4REF = ps.Followers[3].Reference;

			for (int i = 0; i < ps.PeakDetectors.Length; i++)
			{
				hardware.FPGA.SetReference(i, (byte)ps.PeakDetectors[i].Reference);
			}

			// Each gate is staged in the shared registers and committed by PDTRANS; a disabled
			// entry with offset 0 ends a detector's list.
			for (int i = 0; i < ps.PeakDetectors.Length; i++)
			{
				for (int k = 0; k < ps.PeakDetectors[i].Gates.Length; k++)
				{
					GateSetup g = ps.PeakDetectors[i].Gates[k];
					if (g == null)
						break;
					if (k == 0 && ps.PeakDetectors[i].Reference == eReference.ABSData)
						hardware.FPGA.PDOFF = (uint)g.Offset - 1 + (uint)isEXSamples;
					else
						hardware.FPGA.PDOFF = (uint)g.Offset - 1;
					hardware.FPGA.PDGLEN = (uint)g.Length;
					hardware.FPGA.PDTHRES = (ushort)g.Threshold;
					hardware.FPGA.PDMODEABS = (byte)(g.Absmode ? 1 : 0);
					hardware.FPGA.PDMODEEN = (byte)(g.Enable ? 1 : 0);
					hardware.FPGA.PDCHAN = g.Channel;
					hardware.FPGA.PDTRANS = (byte)i;
				}
				hardware.FPGA.PDOFF = 0;
				hardware.FPGA.PDMODEEN = 0;
				hardware.FPGA.PDTRANS = (byte)i;
			}

			hardware.FPGA.PDENABLE = 1;

			hardware.FPGA.WDGOFF = wdgOffset;
			hardware.FPGA.WDGLEN = wdgLen;
			hardware.FPGA.WDGNA = wdgNext;
			// marker, four followers, five dwords a gate
			ap.isDMAResultSize = 20 + ps.NumberOfTotalGates * 20;
		}

		/// <summary>
		/// Four-channel mode: each channel's front end (offset, balance, threshold trigger
		/// reference, coupling, termination) and the source of its converter (0: the processed
		/// input; channels 0 and 1 can take their direct input, whose range is AINRANGE/BINRANGE).
		/// The offset calibration words of channel n are EEPROM words 16 + 68n (input offset) and
		/// 18 + 68n (A/D offset).
		/// </summary>
		protected virtual void ProgramChannelParams(AcqParams_AL4108 ap)
		{
			string[] conv = { "A", "B", "C", "D" };
			byte[] e = hardware.userEEPROM.Data;
			for (int c = 0; c < 4; c++)
			{
				ChanParams_AL4108 cp = ap.ChanParams[c];
				int cal = 16 + 68 * c;
				// the input offset moves the video balance too, so it goes first
				hardware.dacs[conv[c] + "_InputOffset"] = (UInt16)(cp.InputOffset + e[cal + 1] * 256 + e[cal]);
				hardware.dacs[conv[c] + "_VideoBalance"] = (UInt16)cp.VideoBalance;
				hardware.dacs[conv[c] + "_ADOffset"] = (UInt16)(cp.ADOffset + e[cal + 3] * 256 + e[cal + 2]);
				hardware.dacs[conv[c] + "_ThresholdTrigRef"] = (UInt16)cp.SignalThreshold;
			}
			hardware.FPGA.ADCCOUPLE = (byte)(ap.ChanParams[0].ACCoupled ? 0 : 1);
			hardware.FPGA.BDCCOUPLE = (byte)(ap.ChanParams[1].ACCoupled ? 0 : 1);
			hardware.FPGA.CDCCOUPLE = (byte)(ap.ChanParams[2].ACCoupled ? 0 : 1);
			hardware.FPGA.DDCCOUPLE = (byte)(ap.ChanParams[3].ACCoupled ? 0 : 1);
			hardware.FPGA.A50TERM = (byte)(ap.ChanParams[0].Term50Ohm ? 1 : 0);
			hardware.FPGA.B50TERM = (byte)(ap.ChanParams[1].Term50Ohm ? 1 : 0);
			hardware.FPGA.C50TERM = (byte)(ap.ChanParams[2].Term50Ohm ? 1 : 0);
			hardware.FPGA.D50TERM = (byte)(ap.ChanParams[3].Term50Ohm ? 1 : 0);
			hardware.FPGA.AADSRC = (byte)ap.ChanParams[0].Source;
			hardware.FPGA.BADSRC = (byte)ap.ChanParams[1].Source;
			hardware.FPGA.CADSRC = (byte)ap.ChanParams[2].Source;
			hardware.FPGA.DADSRC = (byte)ap.ChanParams[3].Source;
			hardware.FPGA.AINRANGE = (byte)ap.ChanParams[0].InputRangeDirect;
			hardware.FPGA.BINRANGE = (byte)ap.ChanParams[1].InputRangeDirect;

			if (ap.TriggerMode == eTriggerMode.BNC) hardware.dacs["BNCTriggerRef"] = (UInt16)ap.BNCThreshold;
		}

		/// <summary>
		/// The threshold trigger: which channel or logic expression triggers and on which edge,
		/// and the two expressions (per channel a mask and a polarity bit).
		/// </summary>
		protected virtual void ProgramThresholdParams(AcqParams_AL4108 ap)
		{
			ThresholdTriggerSettings_AL4108 t = ap.ThresholdTriggerSettings;
			hardware.FPGA.TCRSRC = (byte)t.Source;
			hardware.FPGA.TCRPOL = (byte)(t.EdgePol ? 1 : 0);
			hardware.FPGA.TCRLE1E = (byte)(t.LogicExp1Enable ? 1 : 0);
			hardware.FPGA.TCRLE2E = (byte)(t.LogicExp2Enable ? 1 : 0);
			hardware.FPGA.TLE1AMASK = (byte)(t.LogicExp1.Mask_A ? 1 : 0);
			hardware.FPGA.TLE1APOL = (byte)(t.LogicExp1.Pol_A ? 1 : 0);
			hardware.FPGA.TLE1BMASK = (byte)(t.LogicExp1.Mask_B ? 1 : 0);
			hardware.FPGA.TLE1BPOL = (byte)(t.LogicExp1.Pol_B ? 1 : 0);
			hardware.FPGA.TLE1CMASK = (byte)(t.LogicExp1.Mask_C ? 1 : 0);
			hardware.FPGA.TLE1CPOL = (byte)(t.LogicExp1.Pol_C ? 1 : 0);
			hardware.FPGA.TLE1DMASK = (byte)(t.LogicExp1.Mask_D ? 1 : 0);
			hardware.FPGA.TLE1DPOL = (byte)(t.LogicExp1.Pol_D ? 1 : 0);
			hardware.FPGA.TLE2AMASK = (byte)(t.LogicExp2.Mask_A ? 1 : 0);
			hardware.FPGA.TLE2APOL = (byte)(t.LogicExp2.Pol_A ? 1 : 0);
			hardware.FPGA.TLE2BMASK = (byte)(t.LogicExp2.Mask_B ? 1 : 0);
			hardware.FPGA.TLE2BPOL = (byte)(t.LogicExp2.Pol_B ? 1 : 0);
			hardware.FPGA.TLE2CMASK = (byte)(t.LogicExp2.Mask_C ? 1 : 0);
			hardware.FPGA.TLE2CPOL = (byte)(t.LogicExp2.Pol_C ? 1 : 0);
			hardware.FPGA.TLE2DMASK = (byte)(t.LogicExp2.Mask_D ? 1 : 0);
			hardware.FPGA.TLE2DPOL = (byte)(t.LogicExp2.Pol_D ? 1 : 0);
		}

		/// <summary>
		/// The gain of each channel (its input range) and its time profile; mode, gate start and
		/// holdoff are channel 0's, as the board has one TGC sequencer.
		/// </summary>
		protected virtual void ProgramTGC(AcqParams_AL4108 ap)
		{
			short[][] gains = new short[4][];
			for (int c = 0; c < 4; c++)
			{
				TGC t = ap.ChanParams[c].TGC;
				gains[c] = (t.ApplyFilter && t.GainProfile.Length > 0) ?
					hardware.CorrectedGains((short)ap.ChanParams[c].InputRange, t.GainProfile) : t.GainProfile;
			}
			TGC t0 = ap.ChanParams[0].TGC;
			hardware.FPGA.SetTGC((byte)ap.ChanParams[0].InputRange, (byte)ap.ChanParams[1].InputRange, (byte)ap.ChanParams[2].InputRange, (byte)ap.ChanParams[3].InputRange,
				gains[0], gains[1], gains[2], gains[3], t0.Mode, (ushort)t0.GateStart, (ushort)t0.Holdoff);
			hardware.FPGA.TGCTHRES = (byte)(t0.Mode == eTGCMode.Gated_Rising ? 1 : 0);
		}

		protected virtual void ProgramEncoderParams(AcqParams_AL4108 ap)
		{
			hardware.FPGA.ENCTRIGEN = 0;
			hardware.FPGA.ENCINC = (ushort)ap.EncTrigger.Increment;
			hardware.FPGA.ENCLLP = (uint)ap.EncTrigger.LowerLimitPosition;
			hardware.FPGA.ENCULP = (uint)ap.EncTrigger.UpperLimitPosition;
			switch (ap.EncTrigger.Mode)
			{
				case eEncoderMode.Quadrature:
					hardware.FPGA.ENCSDMODE = 0;
					break;
				case eEncoderMode.StepDirection:
					hardware.FPGA.ENCSDMODE = 1;
					hardware.FPGA.ENCCWMODE = 0;
					break;
				case eEncoderMode.CWCCW:
					hardware.FPGA.ENCSDMODE = 1;
					hardware.FPGA.ENCCWMODE = 1;
					break;
			}
			hardware.FPGA.ENCSELECT = ap.EncTrigger.Select;
			if (ap.EncTrigger.UpdateDigitalIO)
			{
				hardware.FPGA.ENCLOWDIR = (byte)(ap.EncTrigger.DigitalIO_Dir0 ? 1 : 0);
				hardware.FPGA.ENCHIDIR = (byte)(ap.EncTrigger.DigitalIO_Dir1 ? 1 : 0);
				hardware.FPGA.ENCDATA = (ushort)ap.EncTrigger.DigitalIO;
			}
			hardware.FPGA.ENCTRIGEN = 1;
			if (ap.EncTrigger.ClearCounters)
				hardware.FPGA.ENCCLRCNT = 1;
			else
				hardware.FPGA.ENCSLSTART = 1;
		}

		protected virtual void ProgramAcqParams(AcqParams_AL4108 ap)
		{
			CalculateISvars(ap);
			ProgramAcqSection(ap);
			ProgramProcessingSection(ap);
			ProgramChannelParams(ap);
			hardware.FPGA.TRIGPOL = ap.TriggerPol;
			TriggerSource = ap.TriggerMode;
			if (ap.TriggerMode == eTriggerMode.Threshold)
				ProgramThresholdParams(ap);
			if (ap.TriggerMode == eTriggerMode.Advanced)
			{
				hardware.FPGA.ATC = (byte)(ap.AdvancedTriggerValue & 0x0F);
				hardware.FPGA.BNCCON = (byte)((ap.AdvancedTriggerValue >> 8) & 0xFF);
				hardware.FPGA.SMCCON = (byte)((ap.AdvancedTriggerValue >> 16) & 0x3F);
			}
			ProgramTGC(ap);
			ProgramEncoderParams(ap);
			hardware.WaitForDACSettle();
		}

		/// <summary>
		/// A copy of the parameters that the board can run: the rate divisor must fit its
		/// register.
		/// </summary>
		protected virtual AcqParams_AL4108 validate(AcqParams_AL4108 ap)
		{
			AcqParams_AL4108 ValidAP = (AcqParams_AL4108)ap.Clone();
			if (ValidAP.SampleRateDivisor < 0 || ValidAP.SampleRateDivisor > 255)
				throw new exInvalidAcqParam("SampleRate is Invalid");
			return ValidAP;
		}
		#endregion

		#region Results
		/// <summary>
		/// Four-channel mode: a sample time is four bytes, channel A first; GranOff samples lead.
		/// </summary>
		protected virtual void ParseWaveformData(Byte[] data, int Offset, int Len, int GranOff, Result8MultiChannel r, AcqParams_AL4108 ap)
		{
			for (int c = 0; c < r.Channel.Length; c++)
			{
				sbyte[] wf = (sbyte[])r.Channel[c].Waveform;
				for (int ii = 0; ii < Len; ii++)
				{
					wf[ii] = (sbyte)data[ii * 4 + c + Offset + GranOff * 4];
				}
			}
		}

		protected virtual Result8MultiChannel BuildNewResult(AcqParams_AL4108 ap, int WaveformLength, int[] NumGates)
		{
			return new Result8MultiChannel(4, ap, WaveformLength, 4, NumGates);
		}

		protected virtual int CalcDMASize(AcqParams_AL4108 ap, int numTriggers)
		{
			int bufferTotal = (ap.isDMAWaveformLength + ap.isDMAResultSize) * numTriggers;
			if (ap.FullWaveFormDownloads > 0)
			{
				int fullCount = ap.ProcessedTriggers;
				int fullEnabled = 0;
				for (int i = 0; i < numTriggers; i++)
				{
					fullCount++;
					if ((fullCount % ap.FullWaveFormDownloads) == 0)
						fullEnabled++;
				}
				bufferTotal += fullEnabled * (ap.isDMAFullWaveformLength - ap.isDMAWaveformLength);
			}
			return bufferTotal;
		}

		/// <summary>
		/// One trigger's record at Offset (see the class remarks). Every FullWaveFormDownloads-th
		/// record carries the whole acquisition instead of the waveform gate. Times come back
		/// counted from AcqStart; each channel's result gets the followers and its own gates.
		/// </summary>
		protected virtual Result8MultiChannel ParseReturnData(byte[] data, int Offset, AcqParams_AL4108 ap, out int SizeOfResult)
		{
			int exsamples = ap.isExtraStartSamples_SR;
			bool fullwaveform = ap.FullWaveFormDownloads > 0 && (ap.ProcessedTriggers % ap.FullWaveFormDownloads) == 0;
			int wavelength = fullwaveform ? ap.AcqLength : ap.WaveformLength;
			int dmawavelength = fullwaveform ? ap.isDMAFullWaveformLength : ap.isDMAWaveformLength;
			int granoff = fullwaveform ? exsamples : ap.GranularityOffset;

			int MarkerOffset = dmawavelength + Offset;
			int markerdword = BitConverter.ToInt32(data, MarkerOffset);
			if ((markerdword & 0x00ffff00) != 0x00441100)
			{
				string sError = markerdword.ToString("X8") + " at " + MarkerOffset.ToString();
				if (tsMainTrace.TraceError)
				{
					LogMessage(true, sError, "Invalid Marker DWord");
					LogMessage(true, "\n" + hardware.FPGA.DumpRegs(true), "Invalid Marker DWord");
					LogAcqParams(ap);
				}
				throw new exInvalidMarkerDWord(sError);
			}

			ProcessingSetup ps = ap.Processing;
			int[] numGates = new int[ap.NumberChannels];
			for (int c = 0; c < numGates.Length; c++)
				numGates[c] = ps.NumberOfGatesOnChannel(c);
			Result8MultiChannel r = BuildNewResult(ap, wavelength, numGates);
			ParseWaveformData(data, Offset, wavelength, granoff, r, ap);

			int offset = dmawavelength + 4;
			foreach (Result8 ch in r.Channel)
			{
				ch.FullWaveform = fullwaveform;
				ch.Status = markerdword;
				ch.EncoderValue = int.MinValue;
				ch.HighTime = int.MinValue;
				ch.LowTime = int.MinValue;
				for (int j = 0; j < 4; j++)
				{
					ch.Followers[j].SetData(BitConverter.ToUInt32(data, Offset + offset + j * 4));
					if (ch.Followers[j].TOF > exsamples)
						ch.Followers[j].TOF -= exsamples;
				}
			}
			offset += 16;

			HWFollowerResult[] fol = r.Channel[0].Followers;
			int[] next = new int[r.Channel.Length];
			uint[] gr = new uint[5];
			for (int i = 0; i < ps.PeakDetectors.Length; i++)
			{
				HWGateResult lgr = null;
				for (int k = 0; k < ps.PeakDetectors[i].NumberOfEnabledGates; k++)
				{
					GateSetup g = ps.PeakDetectors[i].Gates[k];
					for (int j = 0; j < 5; j++)
						gr[j] = BitConverter.ToUInt32(data, Offset + offset + j * 4);
					offset += 20;
					HWGateResult hwgr = new HWGateResult(gr);
					hwgr.Enabled = true;
					hwgr.Name = g.GateName;
					if (k == 0)
					{
						int lastStart = 0;
						eReference rf = ps.PeakDetectors[i].Reference;
						if (rf != eReference.ABSData)
						{
							// follower slot 0..3; an unfound one is taken at its offset, after its
							// parent follower's crossing when it follows one
							int f = (int)rf - 1;
							if (fol[f].Found)
								lastStart = fol[f].TOF;
							else if (ps.Followers[f].Reference == 0 && f > 0)
								lastStart = (fol[f - 1].Found ? fol[f - 1].TOF : ps.Followers[f - 1].Offset) + ps.Followers[f].Offset;
							else
								lastStart = ps.Followers[f].Offset;
						}
						hwgr.Start = g.Offset + lastStart - ps.NegativeOffsetDelay;
					}
					else
					{
						hwgr.Start = g.Offset + lgr.Start + lgr.Length;
					}
					hwgr.Length = g.Length;
					hwgr.Threshold = g.Threshold;
					hwgr.FromAcqStart(exsamples);
					lgr = hwgr;
					// a gate on a channel this mode does not have is read past
					if (g.Channel < r.Channel.Length)
						r.Channel[g.Channel].Gates[next[g.Channel]++] = hwgr;
				}
			}
			SizeOfResult = offset;
			return r;
		}
		#endregion

		#region Collection
		/// <summary>
		/// Validates and programs the parameters, clears the trigger count and starts the
		/// acquisition. Returns the parameters the board runs, which CollectFreeRunData needs.
		/// </summary>
		public virtual AcqParams_AL4108 StartCollection(AcqParams_AL4108 ap)
		{
			LogMessage(tsMainTrace.TraceVerbose, "", "Start Collection");
			AcqParams_AL4108 ValidAP = validate(ap);
			hardware.FPGA.TRANSFERCNT = 0;
			hardware.FPGA.AENABLE = 0;
			hardware.FPGA.GENABLE = 0;
			hardware.FPGA.GENCLR = 1;
			hardware.FPGA.GENCLR = 0;
			hardware.FPGA.FIFOCLR = 1;
			hardware.FPGA.FIFOCLR = 0;
			hardware.FPGA.FOVERRUN = 1;
			hardware.FPGA.AOFOVERFLOW = 1;
			ProgramAcqParams(ValidAP);
			if (tsMainTrace.TraceVerbose)
				LogAcqParams(ValidAP);

			ValidAP.ProcessedTriggers = 0;
			hardware.FPGA.TRIGCNT = 0;
			hardware.FPGA.LED1 = 1;
			hardware.FPGA.GENABLE = 1;
			hardware.FPGA.AENABLE = 1;
			Thread.Sleep(new TimeSpan(50));
			return ValidAP;
		}

		/// <summary>
		/// Fetches numTriggers records of a running collection (issuing the software triggers
		/// when the board triggers from software) and splits them into results.
		/// </summary>
		public virtual Result8MultiChannel[] CollectFreeRunData(AcqParams_AL4108 ValidAP, int numTriggers)
		{
			int fileSize = CalcDMASize(ValidAP, numTriggers);
			LogMessage(tsMainTrace.TraceVerbose, string.Format("numTriggers={0}, SizeofDMA={1}", numTriggers, fileSize), "Collect Free Run Data");
			byte[] DMAData = new byte[fileSize];

			if (ValidAP.TriggerMode == eTriggerMode.Software ||
				ValidAP.TriggerMode == eTriggerMode.SoftwareSMCOutDisable)
			{
				hardware.FPGA.TIMER = 500000;
				if (hardware.FPGA.PRETRIGGER == 1)
				{
					while (hardware.FPGA.ACS != 11)
					{
						if (hardware.FPGA.TIMER < 0)
							throw new exHardware("Timeout Waiting for PreTrigger Fill");
					}
				}
				hardware.FPGA.SWTRIG = 1;
				if (ValidAP.MultiTriggerCount == 0)
				{
					for (int i = 0; i < numTriggers - 1; i++)
					{
						Thread.Sleep(new TimeSpan(10000));
						hardware.FPGA.SWTRIG = 1;
					}
				}
			}
			try
			{
				hardware.FPGA.DoDMATransfer(DMAData);
			}
			catch
			{
				if (tsMainTrace.TraceError)
					LogMessage(true, string.Format("\n{0}\n", hardware.FPGA.DumpRegs(true)), "DMA Timeout");
				throw new exDMATimeout("\n" + hardware.FPGA.DumpRegs(true));
			}

			int offset = 0;
			int sizeofresult = 0;
			Result8MultiChannel[] rArray = new Result8MultiChannel[numTriggers];
			for (int i = 0; i < numTriggers; i++)
			{
				ValidAP.ProcessedTriggers++;
				rArray[i] = ParseReturnData(DMAData, offset, ValidAP, out sizeofresult);
				offset += sizeofresult;
			}
			return rArray;
		}

		public virtual void StopCollection()
		{
			LogMessage(tsMainTrace.TraceVerbose, "", "Stop Collection");
			hardware.FPGA.AENABLE = 0;
			hardware.FPGA.GENABLE = 0;
			hardware.FPGA.LED1 = 0;
		}

		/// <summary>
		/// A whole collection: start, numTriggers records, stop (also when it fails).
		/// </summary>
		public Result8MultiChannel[] CollectMultiChannelData(AcqParams_AL4108 ap, int numTriggers)
		{
			LogMessage(tsMainTrace.TraceVerbose, string.Format("NumTrigs={0}", numTriggers), "CollectMultiChannelData");
			Result8MultiChannel[] r;
			try
			{
				hardware.FPGA.LED0 = 1;
				AcqParams_AL4108 ValidAP = this.StartCollection(ap);
				r = this.CollectFreeRunData(ValidAP, numTriggers);
				this.StopCollection();
				hardware.FPGA.LED0 = 0;
			}
			catch (Exception e)
			{
				this.StopCollection();
				throw e;
			}
			return r;
		}

		public Result8MultiChannel CollectMultiChannelData(AcqParams_AL4108 ap)
		{
			return CollectMultiChannelData(ap, 1)[0];
		}

		/// <summary>
		/// Channel 0 (the first channel of the mode) of each record.
		/// </summary>
		public Result8[] CollectData(AcqParams_AL4108 ap, int numTriggers)
		{
			Result8MultiChannel[] r = CollectMultiChannelData(ap, numTriggers);
			Result8[] ret = new Result8[numTriggers];
			for (int i = 0; i < numTriggers; i++)
				ret[i] = r[i].Channel[0];
			return ret;
		}

		public Result8 CollectData(AcqParams_AL4108 ap)
		{
			return CollectMultiChannelData(ap).Channel[0];
		}

		public void IssueSoftwareTrigger()
		{
			LogMessage(tsMainTrace.TraceVerbose, "", "IssueSoftwareTrigger");
			hardware.FPGA.SWTRIG = 1;
		}
		#endregion

		#region Encoder
		public void EncTriggerScanLineStart()
		{
			LogMessage(tsMainTrace.TraceVerbose, "", "EncTriggerScanLineStart");
			hardware.FPGA.ENCSLSTART = 1;
		}

		public int EncCount
		{
			get { return (int)hardware.FPGA.ENCCP; }
		}

		public void ClearEncCount()
		{
			LogMessage(tsMainTrace.TraceVerbose, "", "ClearEncCount");
			hardware.FPGA.ENCCLRCNT = 1;
		}
		#endregion
	}
}
