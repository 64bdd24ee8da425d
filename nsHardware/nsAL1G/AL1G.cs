using System;

namespace nsNorriRix.nsHardware.nsAL1G
{
	/// <summary>
	/// AL1G represents the 1 GHz 8-bit digitizer (AL1G, AL1G4) and is the base of its variants
	/// (AL1G_D, AL500, AL81G_RTG, ALSASA, ALNanoTrap). Its register block for acquisition, peak
	/// detectors and followers is the one of the 212, so the programming and the DMA record follow
	/// nsAL212.AL212: per trigger the 8-bit waveform, the marker dword, four follower words and
	/// five words per enabled gate. The 1G has no extended format, LEDs or transfer counter.
	/// </summary>
	public class AL1G : IALBoard, nsNorriRix.nsHardware.SupportHW.IProcessingCaps
	{
		/// <summary>
		/// The <see cref="HW_1G"/> hardware member provides hardware level access to the card.
		/// </summary>
		public HW_1G hardware;

		#region Constants
		// Acquisition memory layout of the 212 register block (blocks of 128 samples, the
		// pre/post trigger boundary at 130); 8-bit samples, four to a dword.
		private const int cAmountOfMemory = 524288;
		private const int cPrePostBoundary_AR = 130;
		private const int cBlockSize = 128;
		private const int cSamplesPerDWord = 4;
		/// <summary>
		/// Gain DAC code of each eInputRange_AL1G (1000, 500, 250, 125 mV): one third of the DAC
		/// span per doubling of the gain.
		/// </summary>
		private static readonly ushort[] GainDACCodes = { 0, 1365, 2730, 4095 };
		#endregion

		#region Constructors
		public AL1G(long BoardNumber) : this(BoardNumber, true)
		{
		}

		public AL1G(long BoardNumber, bool LoadRBF)
		{
			CreateHardware(BoardNumber, LoadRBF);
		}

		/// <summary>
		/// Builds the board's hardware (FPGA image, user EEPROM, DACs); the variants build theirs.
		/// </summary>
		protected virtual void CreateHardware(long BoardNumber, bool LoadRBF)
		{
			hardware = new HW_1G(BoardNumber, LoadRBF);
		}
		#endregion

		#region Identity
		public int SerialNumber
		{
			get
			{
				byte[] d = hardware.userEEPROM.Data;
				return d[8] << 24 | d[7] << 16 | d[6] << 8 | d[5];
			}
		}

		public virtual string BoardType
		{
			get { return "AL1G"; }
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

		/// <summary>
		/// Board temperature in degrees C: channel 15 of the test A/D.
		/// </summary>
		public double Temperature
		{
			get { return hardware.ReadTestAD(15); }
		}

		public string Diagnostics
		{
			get
			{
				string ret = this.BoardType + " Hardware Diagnostics\n";
				ret += "------------------\n";
				string[] ss = new Version().FullName().Split(new char[]{','}, 4);
				ret += string.Format("ZenveDex{0}\n\n", ss[1]);
				ret += string.Format(" ALPLX Type:\n  {0}\n\n", hardware.FPGA.P.ToString());
				ret += "Serial Number : " + this.SerialNumber.ToString() + "\n";
				ret += "Customer #    : " + this.CustomerNumber.ToString() + "\n";
				ret += "FPGA Version  : " + this.FPGAVersion.ToString("X6") + "\n";
				ret += "\n        Test A/D\n";
				ret += "----------------------------\n";
				for(int ch=0; ch<15; ch++)
					ret += string.Format("Channel {0,2}           {1, 5:F1}\n", ch, hardware.ReadTestAD(ch));
				ret += string.Format("Temperature          {0, 5:F1}\n", this.Temperature);
				ret += "-----------------------------------------\n";
				ret += this.DumpFPGARegs();
				return ret;
			}
		}

		public uint GetTriggerCount()
		{
			return hardware.FPGA.TRIGCNT;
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
			get { return 0; }
		}

		public int NumGatesPerPeakDetector
		{
			get { return hardware.FPGA.PDGATENUM; }
		}
		#endregion

		#region Conversions
		private int RoundInt(int Value, int Gran)
		{
			int rem = Value % Gran;
			if(rem > 0)
				return Value + Gran - rem;
			else
				return Value;
		}

		/// <summary>
		/// Signal threshold DAC code: the input range spans the 12-bit DAC around its middle.
		/// </summary>
		public int CalcThresholdTriggerRange(int Thres_mV, double inRange_mV)
		{
			return (int)((double)Thres_mV / inRange_mV * 2047.0 + 2048.0);
		}

		public int CalcBNCTriggerRange(int mV)
		{
			return (int)(mV/0.98 + 2048);
		}
		#endregion

		#region Programming
		/// <summary>
		/// The TRIGSRC, BNC and SMC routing of each trigger mode, as on the 212; a mode not listed
		/// leaves the routing as it is.
		/// </summary>
		protected eTriggerMode TriggerSource
		{
			set
			{
				byte[] r;	// TRIGSRC, BNCSRC, BNCOUTEN, BNCOUT, SMCSRC, SMCOUT
				switch(value)
				{
					case eTriggerMode.Software:
					case eTriggerMode.ManualSoftware:	r = new byte[]{0, 7, 1, 3, 7, 3}; break;
					case eTriggerMode.SoftwareSMCOutDisable:	r = new byte[]{0, 7, 1, 3, 7, 0}; break;
					case eTriggerMode.SMC:				r = new byte[]{1, 1, 1, 3, 0, 0}; break;
					case eTriggerMode.SMC_Sync:			r = new byte[]{1, 7, 1, 3, 7, 0}; break;
					case eTriggerMode.BNC:				r = new byte[]{2, 0, 0, 0, 2, 3}; break;
					case eTriggerMode.BNC_Sync:			r = new byte[]{2, 0, 0, 0, 7, 3}; break;
					case eTriggerMode.Encoder:			r = new byte[]{3, 7, 1, 3, 7, 3}; break;
					case eTriggerMode.Threshold:		r = new byte[]{4, 4, 1, 1, 4, 3}; break;
					case eTriggerMode.BNC_QTRIGtoSMC:	r = new byte[]{2, 0, 0, 0, 3, 3}; break;
					case eTriggerMode.BNC_wSMC_Enable:	r = new byte[]{2, 0, 0, 0, 5, 3}; break;
					default: return;
				}
				hardware.FPGA.TRIGSRC = r[0];
				hardware.FPGA.BNCSRC = r[1];
				hardware.FPGA.BNCOUTEN = r[2];
				hardware.FPGA.BNCOUT = r[3];
				if(value == eTriggerMode.BNC_wSMC_Enable)
					hardware.FPGA.BNCTERM = 0;
				else
					hardware.FPGA.BNCPOL = 1;
				hardware.FPGA.SMCSRC = r[4];
				hardware.FPGA.SMCOUT = r[5];
				hardware.FPGA.SMCPOL = 1;
			}
		}

		/// <summary>
		/// Acquisition window in A/D clocks (AR), decimated (DR) and interpolated samples (SR); the
		/// extra samples are those acquired before AcqStart when interpolating.
		/// </summary>
		protected virtual void CalculateISvars(AcqParams_AL1G ap)
		{
			int x = ap.SampleRateDivisor + 1;
			int y = ap.InterpolationFactor;
			int isOffset = ap.AcqStart;
			int isAStart;
			if(isOffset >= 0)
				isAStart = (isOffset / y) * x;
			else
				isAStart = ((isOffset-y+1) / y) * x;
			int isIStart = (isAStart * y) / x;
			int isEXSamples = isOffset - isIStart;
			int isALength = ((ap.AcqLength + isEXSamples + (y-1)) / y) * x;
			int isDLength = ((isALength - 1) / x) + 1;
			ap.isExtraStartSamples_SR = isEXSamples;
			ap.isAStart_AR = isAStart;
			ap.isDStart_DR = isAStart;
			ap.isIStart_SR = isIStart;
			ap.isALength = isALength;
			ap.isDLength = isDLength;
			ap.isILength = isDLength * y;
		}

		protected virtual void ProgramAcqSection(AcqParams_AL1G ap)
		{
			int x = ap.SampleRateDivisor + 1;
			int mtcnt = ap.MultiTriggerCount;
			int mtholdoff = ap.MultiTriggerHoldoff;
			int azero = ap.isAStart_AR;
			int exsamples = ap.isExtraStartSamples_SR;

			bool prebuffer;
			int pretrigger;
			int postdelay;
			if(azero >= cPrePostBoundary_AR)
			{
				prebuffer = false;
				pretrigger = azero - cPrePostBoundary_AR;
				postdelay = pretrigger % cBlockSize;
			}
			else
			{
				prebuffer = true;
				pretrigger = cPrePostBoundary_AR - 1 - azero;
				postdelay = cBlockSize - 1 - (pretrigger % cBlockSize);
			}
			uint cpretrigger = (uint)(pretrigger / cBlockSize);
			uint cacqLength = (uint)((ap.isALength + postdelay + (cBlockSize*2 - 1) + 16*x) / cBlockSize);
			if(prebuffer && (cacqLength <= (cpretrigger + 1)))
				cacqLength = cpretrigger + 2;

			hardware.FPGA.SAMPLERATE = (byte)(x-1);
			hardware.FPGA.PRETRIGGER = (byte)(prebuffer ? 1 : 0);
			hardware.FPGA.ACQLEN = (uint)ap.isALength;
			hardware.FPGA.CACQLEN = cacqLength;
			hardware.FPGA.FPOSTDELAY = (ushort)postdelay;
			hardware.FPGA.CPOSTDELAY = cpretrigger;
			hardware.FPGA.NUMWF = (uint)cAmountOfMemory / (cacqLength + 1);

			hardware.FPGA.WDGOFF = (uint)(ap.WaveformStart + exsamples);
			hardware.FPGA.WDGLEN = (uint)ap.WaveformLength;
			hardware.FPGA.WDGNA = (uint)ap.FullWaveFormDownloads;

			if(mtholdoff > 0)
			{
				if(mtcnt == 0)
					mtcnt = 1;
				if(mtholdoff < (32*(cpretrigger + cacqLength + 3) + 10))
					mtholdoff = 32*((int)cpretrigger + (int)cacqLength + 3) + 10;
			}
			else
			{
				mtcnt = 1;
			}
			hardware.FPGA.MTCNT = (byte)(mtcnt - 1);
			// MTHOLDOFF has 24 bits.
			hardware.FPGA.MTHOLDOFF = (uint)(mtholdoff - 2) & 0xFFFFFF;

			switch(ap.InterpolationFactor)
			{
				case 1: hardware.FPGA.INTPMODE = 0; break;
				case 2: hardware.FPGA.INTPMODE = 1; break;
				case 4: hardware.FPGA.INTPMODE = 2; break;
				case 8: hardware.FPGA.INTPMODE = 3; break;
				default:
					throw new exInvalidAcqParam("Interpolation Factor Invalid");
			}

			ap.isDMAWaveformLength = RoundInt(ap.WaveformLength, cSamplesPerDWord);
			ap.isDMAFullWaveformLength = RoundInt(ap.isILength, cSamplesPerDWord);
		}

		/// <summary>
		/// Followers, then the gates of each peak detector, each committed with a PDTRANS write of
		/// its detector; the waveform gate registers share the addresses and are restored. The
		/// result block per trigger is the marker, four followers and five words per gate.
		/// </summary>
		protected virtual void ProgramProcessingSection(AcqParams_AL1G ap)
		{
			uint wdgOffset = hardware.FPGA.WDGOFF;
			uint wdgLen = hardware.FPGA.WDGLEN;
			uint wdgNext = hardware.FPGA.WDGNA;
			ProcessingSetup ps = ap.Processing;
			uint isEXSamples = (uint)ap.isExtraStartSamples_SR;

			hardware.FPGA.PDENABLE = 0;
			hardware.FPGA.PDADDCLR = 1;
			hardware.FPGA.FOLNEGOFF = (ushort)ps.NegativeOffsetDelay;

			hardware.FPGA.FOL1OFF = (uint)ps.Followers[0].Offset + isEXSamples;
			hardware.FPGA.FOL1LEN = (uint)ps.Followers[0].Length;
			hardware.FPGA.FOL1THRES = (ushort)ps.Followers[0].Threshold;
			hardware.FPGA.FOL1MODEA = (byte)(ps.Followers[0].AbsValue ? 1 : 0);
			hardware.FPGA.FOL1MODEPT = (byte)(ps.Followers[0].PosThresCross ? 1 : 0);

			hardware.FPGA.FOL2OFF = (uint)ps.Followers[1].Offset + (ps.Followers[1].Reference == 1 ? isEXSamples : 0);
			hardware.FPGA.FOL2LEN = (uint)ps.Followers[1].Length;
			hardware.FPGA.FOL2THRES = (ushort)ps.Followers[1].Threshold;
			hardware.FPGA.FOL2MODEA = (byte)(ps.Followers[1].AbsValue ? 1 : 0);
			hardware.FPGA.FOL2MODEPT = (byte)(ps.Followers[1].PosThresCross ? 1 : 0);
			hardware.FPGA.FOL2REF = ps.Followers[1].Reference;

			hardware.FPGA.FOL3OFF = (uint)ps.Followers[2].Offset + isEXSamples;
			hardware.FPGA.FOL3LEN = (uint)ps.Followers[2].Length;
			hardware.FPGA.FOL3THRES = (ushort)ps.Followers[2].Threshold;
			hardware.FPGA.FOL3MODEA = (byte)(ps.Followers[2].AbsValue ? 1 : 0);
			hardware.FPGA.FOL3MODEPT = (byte)(ps.Followers[2].PosThresCross ? 1 : 0);

			hardware.FPGA.FOL4OFF = (uint)ps.Followers[3].Offset + (ps.Followers[3].Reference == 1 ? isEXSamples : 0);
			hardware.FPGA.FOL4LEN = (uint)ps.Followers[3].Length;
			hardware.FPGA.FOL4THRES = (ushort)ps.Followers[3].Threshold;
			hardware.FPGA.FOL4MODEA = (byte)(ps.Followers[3].AbsValue ? 1 : 0);
			hardware.FPGA.FOL4MODEPT = (byte)(ps.Followers[3].PosThresCross ? 1 : 0);
			hardware.FPGA.FOL4REF = ps.Followers[3].Reference;

			for(int i=0; i<ps.PeakDetectors.Length && i<8; i++)
			{
				byte r = (byte)ps.PeakDetectors[i].Reference;
				switch(i)
				{
					case 0: hardware.FPGA.GPRS0 = r; break;
					case 1: hardware.FPGA.GPRS1 = r; break;
					case 2: hardware.FPGA.GPRS2 = r; break;
					case 3: hardware.FPGA.GPRS3 = r; break;
					case 4: hardware.FPGA.GPRS4 = r; break;
					case 5: hardware.FPGA.GPRS5 = r; break;
					case 6: hardware.FPGA.GPRS6 = r; break;
					case 7: hardware.FPGA.GPRS7 = r; break;
				}
			}

			for(int i=0; i<ps.PeakDetectors.Length; i++)
			{
				for(int k=0; k<ps.PeakDetectors[i].Gates.Length; k++)
				{
					GateSetup g = ps.PeakDetectors[i].Gates[k];
					if(g == null)
						break;
					// The first gate of a trigger-timed detector counts from the acquired
					// buffer, which starts the extra samples before AcqStart.
					if(k == 0 && ps.PeakDetectors[i].Reference == eReference.Absolute)
						hardware.FPGA.PDOFF = (uint)g.Offset - 1 + isEXSamples;
					else
						hardware.FPGA.PDOFF = (uint)g.Offset - 1;
					hardware.FPGA.PDGLEN = (uint)g.Length;
					hardware.FPGA.PDTHRES = (ushort)g.Threshold;
					hardware.FPGA.PDMODEABS = (byte)(g.Absmode ? 1 : 0);
					hardware.FPGA.PDMODEEN = (byte)(g.Enable ? 1 : 0);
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
			ap.isDMAResultSize = 20 + ps.NumberOfTotalGates * 20;
			ap.isExtendedFormat = false;
		}

		/// <summary>
		/// The three DACs: A/D offset around mid scale, gain from the input range, signal
		/// threshold.
		/// </summary>
		protected virtual void ProgramChannelParams(AcqParams_AL1G ap)
		{
			hardware.dacs["Offset"] = (ushort)(2048 + ap.ADOffset);
			hardware.dacs["Gain"] = GainDACCodes[(int)ap.InputRange];
			hardware.dacs["ThresholdTrigRef"] = (ushort)ap.SignalThreshold;
		}

		protected virtual void ProgramEncoderParams(AcqParams_AL1G ap)
		{
			hardware.FPGA.ENCTRIGEN = 0;
			hardware.FPGA.ENCINC = (ushort)ap.EncTrigger.Increment;
			hardware.FPGA.ENCLLP = (uint)ap.EncTrigger.LowerLimitPosition;
			hardware.FPGA.ENCULP = (uint)ap.EncTrigger.UpperLimitPosition;
			hardware.FPGA.ENCSDMODE = (byte)(ap.EncTrigger.Mode == eEncoderMode.Quadrature ? 0 : 1);
			hardware.FPGA.ENCCWMODE = (byte)(ap.EncTrigger.Mode == eEncoderMode.CWCCW ? 1 : 0);
			if(ap.EncTrigger.UpdateDigitalIO)
			{
				hardware.FPGA.ENCLOWDIR = (byte)(ap.EncTrigger.DigitalIO_Dir0 ? 1 : 0);
				hardware.FPGA.ENCHIDIR = (byte)(ap.EncTrigger.DigitalIO_Dir1 ? 1 : 0);
				hardware.FPGA.ENCDATA = (ushort)ap.EncTrigger.DigitalIO;
			}
			hardware.FPGA.ENCTRIGEN = 1;
			if(ap.EncTrigger.ClearCounters)
				hardware.FPGA.ENCCLRCNT = 1;
			else
				hardware.FPGA.ENCSLSTART = 1;
		}

		protected virtual void ProgramAcqParams(AcqParams_AL1G ap)
		{
			CalculateISvars(ap);
			ProgramAcqSection(ap);
			ProgramProcessingSection(ap);
			ProgramChannelParams(ap);
			hardware.FPGA.TRIGPOL = ap.TriggerPol;
			TriggerSource = ap.TriggerMode;
			if(ap.TriggerMode == eTriggerMode.Advanced)
			{
				hardware.FPGA.ATC = (byte)(ap.AdvancedTriggerValue & 0x0F);
				hardware.FPGA.BNCCON = (byte)((ap.AdvancedTriggerValue >> 8) & 0xFF);
				hardware.FPGA.SMCCON = (byte)((ap.AdvancedTriggerValue >> 16) & 0x3F);
			}
			ProgramEncoderParams(ap);
			hardware.WaitForDACSettle();
		}

		/// <summary>
		/// Returns the copy of the parameters that the collection works on; the variants add their
		/// own checks.
		/// </summary>
		protected virtual AcqParams_AL1G validate(AcqParams_AL1G ap)
		{
			return (AcqParams_AL1G)ap.Clone();
		}
		#endregion

		#region Data Acquisition
		protected virtual void ParseWaveformData(byte[] data, int Offset, int Len, ResultBase r)
		{
			sbyte[] wf = (sbyte[])r.Waveform;
			for(int i=0; i<Len; i++)
				wf[i] = (sbyte)data[i + Offset];
		}

		protected virtual ResultBase BuildNewResult(AcqParams_AL1G ap, int WaveformLength, int NumGates)
		{
			return new Result8(ap, WaveformLength, this.NumFollowers, NumGates);
		}

		/// <summary>
		/// One trigger's record at Offset: the waveform (every FullWaveFormDownloads-th trigger
		/// the whole acquisition, from the extra samples on), the marker dword, the four
		/// followers and the enabled gates, with times from the acquired buffer moved to
		/// AcqStart. The result keeps room for every gate on channel 0.
		/// </summary>
		protected virtual ResultBase ParseReturnData(byte[] data, int Offset, AcqParams_AL1G ap, out int SizeOfResult)
		{
			int exsamples = ap.isExtraStartSamples_SR;
			bool fullwaveform = ap.FullWaveFormDownloads > 0 && (ap.ProcessedTriggers % ap.FullWaveFormDownloads) == 0;
			int wavelength = fullwaveform ? ap.AcqLength : ap.WaveformLength;
			int dmawavelength = fullwaveform ? ap.isDMAFullWaveformLength : ap.isDMAWaveformLength;

			int offset = dmawavelength + Offset;
			int markerdword = (int)BitConverter.ToUInt32(data, offset);
			if((markerdword & 0x00ffff00) != 0x00441100)
				throw new exInvalidMarkerDWord(markerdword.ToString("X8") + " at " + offset.ToString());
			ResultBase r = BuildNewResult(ap, wavelength, ap.Processing.NumberOfGatesOnChannel(0));
			ParseWaveformData(data, Offset + (fullwaveform ? exsamples : 0), wavelength, r);
			r.FullWaveform = fullwaveform;
			r.Status = markerdword;
			r.EncoderValue = int.MinValue;
			r.HighTime = int.MinValue;
			r.LowTime = int.MinValue;
			offset += 4;

			for(int f=0; f<4; f++)
			{
				r.Followers[f].SetData(BitConverter.ToUInt32(data, offset));
				if(r.Followers[f].TOF > exsamples)
					r.Followers[f].TOF -= exsamples;
				offset += 4;
			}

			ProcessingSetup ps = ap.Processing;
			int rOffset = 0;
			HWGateResult lgr = new HWGateResult();
			uint[] gr = new uint[5];
			for(int i=0; i<ps.PeakDetectors.Length; i++)
			{
				for(int k=0; k<ps.PeakDetectors[i].NumberOfEnabledGates; k++)
				{
					for(int j=0; j<5; j++)
						gr[j] = BitConverter.ToUInt32(data, offset + j*4);
					HWGateResult hwgr = new HWGateResult(gr);
					GateSetup g = ps.PeakDetectors[i].Gates[k];
					hwgr.Enabled = true;
					hwgr.Name = g.GateName;
					if(k == 0)
					{
						// The first gate starts from its detector's follower (FSF1..FSF4), otherwise
						// from the trigger.
						int f = (int)ps.PeakDetectors[i].Reference - 1;
						hwgr.Start = g.Offset + (f >= 0 && f < 4 ? ps.FollowerStart(f, r.Followers) : 0) - ps.NegativeOffsetDelay;
					}
					else
						hwgr.Start = g.Offset + lgr.Start + lgr.Length;
					hwgr.Length = g.Length;
					hwgr.Threshold = g.Threshold;
					hwgr.FromAcqStart(exsamples);
					r.Gates[rOffset++] = hwgr;
					lgr = hwgr;
					offset += 20;
				}
			}
			SizeOfResult = offset - Offset;
			return r;
		}

		public virtual AcqParams_AL1G StartCollection(AcqParams_AL1G ap)
		{
			AcqParams_AL1G ValidAP = validate(ap);
			hardware.FPGA.AENABLE = 0;
			hardware.FPGA.GENABLE = 0;
			hardware.FPGA.GENCLR = 1;
			hardware.FPGA.GENCLR = 0;
			hardware.FPGA.FIFOCLR = 1;
			hardware.FPGA.FIFOCLR = 0;
			hardware.FPGA.FOVERRUN = 1;
			hardware.FPGA.AOFOVERFLOW = 1;
			ProgramAcqParams(ValidAP);

			ValidAP.ProcessedTriggers = 0;
			hardware.FPGA.TRIGCNT = 0;
			hardware.FPGA.GENABLE = 1;
			hardware.FPGA.AENABLE = 1;
			System.Threading.Thread.Sleep(new System.TimeSpan(50));
			return ValidAP;
		}

		protected virtual int CalcDMASize(AcqParams_AL1G ap, int numTriggers)
		{
			int bufferTotal = (ap.isDMAWaveformLength + ap.isDMAResultSize) * numTriggers;
			if(ap.FullWaveFormDownloads > 0)
			{
				int fullEnabled = 0;
				for(int i=1; i<=numTriggers; i++)
				{
					if(((ap.ProcessedTriggers + i) % ap.FullWaveFormDownloads) == 0)
						fullEnabled++;
				}
				bufferTotal += fullEnabled * (ap.isDMAFullWaveformLength - ap.isDMAWaveformLength);
			}
			return bufferTotal;
		}

		protected virtual ResultBase[] SplitData(AcqParams_AL1G ap, int numTriggers, byte[] data)
		{
			int offset = 0;
			int sizeofresult;
			ResultBase[] rArray = new ResultBase[numTriggers];
			for(int i=0; i<numTriggers; i++)
			{
				ap.ProcessedTriggers++;
				rArray[i] = ParseReturnData(data, offset, ap, out sizeofresult);
				offset += sizeofresult;
			}
			return rArray;
		}

		/// <summary>
		/// Collects numTriggers records of a started collection. With a software trigger mode the
		/// triggers are issued here (one when the board multi-triggers), after the pre-trigger
		/// buffer has filled.
		/// </summary>
		public virtual ResultBase[] CollectFreeRunData(AcqParams_AL1G ValidAP, int numTriggers)
		{
			byte[] DMAData = new byte[CalcDMASize(ValidAP, numTriggers)];
			if(ValidAP.TriggerMode == eTriggerMode.Software ||
				ValidAP.TriggerMode == eTriggerMode.SoftwareSMCOutDisable)
			{
				if(hardware.FPGA.PRETRIGGER == 1)
				{
					int Counter = 0;
					while(hardware.FPGA.ACS != 11)
					{
						if(++Counter > 1000000)
							throw new exHardware("Timeout Waiting for PreTrigger Fill");
					}
				}
				hardware.FPGA.SWTRIG = 1;
				if(ValidAP.MultiTriggerCount == 0)
				{
					for(int i=0; i<numTriggers-1; i++)
					{
						System.Threading.Thread.Sleep(new System.TimeSpan(10000));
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
				throw new exDMATimeout("\n" + hardware.FPGA.DumpRegs(true));
			}
			return SplitData(ValidAP, numTriggers, DMAData);
		}

		public virtual void StopCollection()
		{
			hardware.FPGA.AENABLE = 0;
			hardware.FPGA.GENABLE = 0;
		}

		public virtual ResultBase[] CollectData(AcqParams_AL1G ap, int numTriggers)
		{
			try
			{
				AcqParams_AL1G ValidAP = this.StartCollection(ap);
				ResultBase[] r = this.CollectFreeRunData(ValidAP, numTriggers);
				this.StopCollection();
				return r;
			}
			catch
			{
				this.StopCollection();
				throw;
			}
		}

		public virtual ResultBase CollectData(AcqParams_AL1G ap)
		{
			return CollectData(ap, 1)[0];
		}

		public void EncTriggerScanLineStart()
		{
			hardware.FPGA.ENCSLSTART = 1;
		}

		public void IssueSoftwareTrigger()
		{
			hardware.FPGA.SWTRIG = 1;
		}
		#endregion
	}
}
