/*
 * Drives a multi-channel digitizer board through the `hardware` object's FPGA registers, DACs, A/D
 * chip, EEPROM and temperature monitors. The constructor builds the hardware, then the memory-size
 * constants, and picks a base rate from the board style. A collection runs StartCollection, then
 * CollectFreeRunData, then StopCollection. StartCollection clones the parameters, clears and
 * disables the board, and calls ProgramAcqParams, which derives the is* values in CalculateISvars
 * before writing acquisition, processing, channel and encoder registers, and then re-enables.
 * CollectFreeRunData issues any software triggers, reads one DMA block sized by CalcDMASize, and
 * splits it per trigger with ParseReturnData. The is* fields written on the cloned parameters are
 * the state those steps share, so they must be set before sizing or parsing.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Soap;
using nsNorriRix.nsHardware.nsAL8XG;
using eInputChannel = nsNorriRix.nsAPI.eInputChannel;

namespace nsNorriRix.nsHardware.nsAL8xGT
{
	/// <summary>
	/// Nomenclature notes
	///
	/// ABC_DEF
	/// ABC can be read as "A in D equals B"
	/// _AR = A/D Ram  (the samples while DAQing)
	/// _DR = D/A Ram  (the samples to be DA'ed)
	/// _SR = Sample Rate
	/// _BR = Byte Rate
	/// </summary>

	[Serializable]
	public partial class AL8xGT : IALBoard, nsHardware.SupportHW.IProcessingCaps
	{
		/// <summary>
		/// Created by CreateHardware in the constructor before anything else reads it; the
		/// register, DAC and sensor accesses in this class go through it.
		/// </summary>
		public HW_8xGT hardware;

		/// <summary>
		/// Copied from the hardware after it is created and handed to CreateConstants, so it is
		/// zero only until construction finishes.
		/// </summary>
		protected long AmountOfMemory = 0;
		/// <summary>
		/// Built from the board's memory size; supplies the block size and the correction offsets
		/// that CalculateISvars and ProgramAcqSection add to starts and lengths.
		/// </summary>
		public Constants_AL8xGT Constants;

		/// <summary>
		/// Created at the end of the constructor, once the sample rate and the interleave register
		/// are set; the Adjustoffsets and AdjustGain overloads delegate to it.
		/// </summary>
		private Calibration_8xGT	cal8xgt;

		/// <summary>
		/// Levels come from the application's trace configuration; this switch gates control-flow
		/// and register-dump messages, while tsDataTrace gates hex dumps of DMA data.
		/// </summary>
		protected System.Diagnostics.TraceSwitch tsMainTrace = 
			new System.Diagnostics.TraceSwitch("ALNHardware", "ALN Hardware");
		protected System.Diagnostics.TraceSwitch tsDataTrace = 
			new System.Diagnostics.TraceSwitch("ALNHardwareData", "ALN Hardware Data");

		/// <summary>
		/// Writes only when Log is true, so callers pass a switch level such as
		/// tsMainTrace.TraceInfo; the category is the current time joined to Title.
		/// </summary>
		protected void LogMessage(bool Log, string Message, string Title)
		{
			if (Log)
				System.Diagnostics.Trace.WriteLine(Message,
					 System.DateTime.Now.ToString() + ":" + Title);
		}

		#region Logging Helpers

		/// <summary>
		/// SOAP-serializes the parameters into memory and turns each byte into one char with no
		/// text decoding, then writes the whole document as a single trace entry; StartCollection
		/// calls it only at verbose level.
		/// </summary>
		protected void LogAcqParams(AcqParams_AL8xGT ap)
		{
			//Serialize Object
			MemoryStream s = new System.IO.MemoryStream();
			SoapFormatter f = new SoapFormatter();							
			f.Serialize(s, ap);	
			byte[] sBytes = s.ToArray();
			s.Close();
			
			//Convert bytes to ASCII.
			char[] cs = new char[sBytes.Length];
			int i;
			for(i=0; i<cs.Length; i++)
			{
				cs[i] = (char)sBytes[i];
			}
			
			//Log Data.
			string output =  new string(cs);
			System.Diagnostics.Trace.Write(output, System.DateTime.Now.ToString() + ":" + "AcqParams" + "\n");
		}

		/// <summary>
		/// Hex dump of length bytes starting at data[start]: a line goes out each time 16 bytes
		/// have been appended, and each new line is prefixed with the six-digit hex offset of its
		/// first byte relative to start, so the second line starts "000010: ".
		/// </summary>
		protected void LogDataBlock(byte[] data, int start, int length)
		{
			System.Diagnostics.Trace.WriteLine(
				"Start=" + start + ", Length=" + length, "DataBlock");

			//Convert to string
			string str="000000: ";
			for(int x=0;x<length;x++)
			{
				str +=  data[x + start].ToString("X2") + " ";
				// Adds a "- " separator after the 8th byte of each group of 16; the second test
				// keeps it off the 16th byte, where the line is written out instead.
				if(((x+1) % 8) == 0 && ((x+1) % 16) != 0)
					str += "- ";
				if(((x+1) % 16) == 0)
				{
					System.Diagnostics.Trace.WriteLine(str, "Data Dump");
					str = (x+1).ToString("X6") + ": ";
				}						
			}
		} 

		#endregion

		/// <summary>
		/// Reports the highest level enabled on each switch, testing from Verbose down; a switch
		/// set to Off produces no line. The constructor calls it first thing.
		/// </summary>
		public void DisplayLogLevels()
		{
			if(tsMainTrace.TraceVerbose)
				LogMessage(true, "Verbose", "tsMainTrace");
			else if(tsMainTrace.TraceInfo)
				LogMessage(true, "Info", "tsMainTrace");
			else if(tsMainTrace.TraceWarning)
				LogMessage(true, "Warning", "tsMainTrace");
			else if(tsMainTrace.TraceError)
				LogMessage(true, "Error", "tsMainTrace");

			if(tsDataTrace.TraceVerbose)
				LogMessage(true, "Verbose", "tsDataTrace");
			else if(tsDataTrace.TraceInfo)
				LogMessage(true, "Info", "tsDataTrace");
			else if(tsDataTrace.TraceWarning)
				LogMessage(true, "Warning", "tsDataTrace");
			else if(tsDataTrace.TraceError)
				LogMessage(true, "Error", "tsDataTrace");
		}

		/// <summary>
		/// Set only in the constructor: 1500 for a GT board in high-speed mode, 1000 otherwise, 500
		/// for D500, and left at 0 for any other board style. BaseRate and SamplingRate return it.
		/// </summary>
		protected int SampleRate;

		/// <summary>
		/// Loads the FPGA image (LoadRBF true) and runs at normal speed.
		/// </summary>
		public AL8xGT(long BoardNumber)
			: this(BoardNumber, true, false)
		{}           

		/// <summary>
		/// Selects the acquisition offset correction in Constants, the per-block holdoff factor in
		/// ProgramAcqSection and the PLL line in Diagnostics.
		/// </summary>
		private bool highSpeed;

		//Precaches
		private Result8MultiChannel[] R8MCCache;
		/// <summary>
		/// Scratch space for the five dwords of one gate record, refilled for every gate in
		/// ParseReturnData.
		/// </summary>
		private uint[] GateDataCache = new uint[5];
		/// <summary>
		/// Next free gate slot per channel, reallocated for each parsed trigger.
		/// </summary>
		private int[] WhichGateCache;
		/// <summary>
		/// Gate counts for channels 0 and 1, computed in StartCollection and used to size the gate
		/// arrays of each new result.
		/// </summary>
		private int[] NumGatesCache;

		/// <summary>
		/// Order matters: the hardware must exist before its memory size can build Constants, and
		/// the calibration helper is created last because it receives this fully set up object. Any
		/// failure is logged at error level and rethrown.
		/// </summary>
		public AL8xGT(long BoardNumber, bool LoadRBF, bool HighSpeed)
		{
			LogMessage(tsMainTrace.TraceInfo, "Board " + BoardNumber, "Creating 8xGT");
			DisplayLogLevels();

			//Initialize hardware
			try
			{
				bool OK = false;
				highSpeed = HighSpeed;

				while(!OK)
				{
					CreateHardware(BoardNumber, LoadRBF, HighSpeed);
					OK = true;
				}

				AmountOfMemory = hardware.AmountOfMemory;		
				CreateConstants(AmountOfMemory);

				if(hardware.boardStyle == eBoardStyle.GT)
				{
					if(HighSpeed)
						SampleRate = 1500;
					else
						SampleRate = 1000;
				}
				else if(hardware.boardStyle == eBoardStyle.D500)
				{
					SampleRate = 500;
				}
				
				// Default only; ProgramChannelParams rewrites INTERLEAVEW from ap.Interleave on
				// every acquisition that sets all parameters.
				hardware.FPGA.INTERLEAVEW = 1; //Run Async by default.

				cal8xgt = new Calibration_8xGT(this);

				// The Diagnostics string, which reads registers, A/D test strings and
				// temperatures, is built before LogMessage checks the flag, so this runs on every
				// construction.
				LogMessage(tsMainTrace.TraceInfo, Diagnostics, "Diagnostics");
			}				
			catch(Exception Ex)
			{			
				LogMessage(tsMainTrace.TraceError, Ex.ToString(), "Exception");				
				throw Ex;
			}								
		}

		#region Virtual Methods for Constructor

		protected void CreateConstants(long MemoryAmount)
		{
			Constants = new Constants_AL8xGT(MemoryAmount);
		}

		/// <summary>
		/// Virtual so a derived board can create a different hardware object; it runs before any
		/// member reads `hardware`.
		/// </summary>
		protected virtual void CreateHardware(long BoardNumber, bool LoadRBF, bool HighSpeed)
		{
			hardware = new HW_8xGT(BoardNumber, LoadRBF, HighSpeed);								
		}

		#endregion

		#region IALBoard Members

		/// <summary>
		/// Maps the FPGA sub-system ID to a model name; an unknown ID gives the generic "AL8xGT".
		/// Diagnostics uses the result as its heading.
		/// </summary>
		virtual public string BoardType
		{
			get
			{
				string Ret;

				switch(hardware.FPGA.subSystemID)
				{
					case (int)eBoardSubSystemID.AL81GT:
						Ret = "AL81GT";
						break;
					case (int)eBoardSubSystemID.AL82GT:
						Ret = "AL82GT";
						break;
					case (int)eBoardSubSystemID.AL83GT:
						Ret = "AL83GT";
						break;
					case (int)eBoardSubSystemID.AL815GT:
						Ret = "AL815GT";
						break;
					case (int)eBoardSubSystemID.AL805GT:
						Ret = "AL805GT";
						break;
					case (int)eBoardSubSystemID.AL81GTS:
						Ret = "AL81GTS";
						break;
					case (int)eBoardSubSystemID.AL82GTS:
						Ret = "AL82GTS";
						break;
					case (int)eBoardSubSystemID.AL83GTS:
						Ret = "AL83GTS";
						break;
					case (int)eBoardSubSystemID.AL815GTS:
						Ret = "AL815GTS";
						break;
					case (int)eBoardSubSystemID.AL805GTS:
						Ret = "AL805GTS";
						break;

                    default:
						Ret = "AL8xGT";
						break;
				}

				return Ret;
			}
		}
		
		public int BaseRate
		{	get{return SampleRate;}	}

		public nsHardware.SupportHW.IProcessingCaps PC
		{get{return (nsHardware.SupportHW.IProcessingCaps)this;}}

		#endregion

		#region IBoardCaps Members

		/// <summary>
		/// Assembles EEPROM bytes 5 to 8 into one int with index 8 as the most significant byte;
		/// for example 0x01, 0x00, 0x00, 0x00 at indexes 5 to 8 gives 1.
		/// </summary>
		public int SerialNumber
		{
			get
			{
				int TempSerial;
				TempSerial   = hardware.userEEPROM.Data[8] << 24;
				TempSerial  += hardware.userEEPROM.Data[7] << 16;
				TempSerial  += hardware.userEEPROM.Data[6] << 8;
				TempSerial  += hardware.userEEPROM.Data[5] << 0;
				return TempSerial;
			}
		}

		public double SamplingRate
		{
			get{return BaseRate;}
		}

		public int FPGAVersion
		{
			get{ return (int)hardware.FPGA.FPGAVERSION;}
		}
        
		public int OEMNumber
		{
			get {return hardware.FPGA.OEMNumber;}
			set {hardware.FPGA.OEMNumber = value;}
		}

		public int subSystemID
		{
			get{return hardware.FPGA.subSystemID;}
			// The setter narrows to ushort, and the subVendorID setter narrows to short, so higher
			// bits are dropped before the register write.
			set{hardware.FPGA.subSystemID = (ushort)value;}
		}

		public int subVendorID
		{			
			get{return hardware.FPGA.subVendorID;}
			set{hardware.FPGA.subVendorID = (short)value;}
		}

		public int CustomerNumber
		{
			get{return 0;} //Was a User Serial Number Can't Use anymore. 
			set{}		//Was a User Serial Number Can't Use anymore. 
		}

		public string DumpFPGARegs()
		{
			return hardware.FPGA.DumpRegs(true);
		}

		public string DumpPLXRegs()
		{
			return hardware.FPGA.PLXDumpRegs();
		}

		public string DumpPciConfig()
		{
			return hardware.FPGA.DumpPciConfig();
		}

		/// <summary>
		/// Builds a multi-line text report of the board identity, versions, serial, memory, PLL,
		/// A/D test strings, temperatures and the full FPGA register dump. Each access reads live
		/// hardware, so the report reflects the board state at the moment of the call.
		/// </summary>
		public string Diagnostics
		{
			get
			{
				string Ret;

				Ret = BoardType + " Diagnostics\n";
				Ret += "------------------\n";
				//Get Version Info
				Version v = new Version();
				string FullVersion = v.FullName();
				// Split with a count of 4 yields at most four pieces, so any further commas stay
				// in the last piece; the second piece is shown after "ALN_Hardware".
				string[] FVSplit = FullVersion.Split(new char[] {','}, 4);
				Ret += string.Format("ALN_Hardware{0}\n\n", FVSplit[1]);

				//Get FPGAInfo
				Ret += string.Format(" ALPLX Type:\n  {0}\n\n", hardware.FPGA.P.ToString());

				Ret += "Serial Number : " + SerialNumber.ToString() + "\n";
				Ret += "Customer #    : " + CustomerNumber.ToString() + "\n";
				Ret += "FPGA Version  : " + FPGAVersion.ToString("X6") + "\n";

				long LongMemAmount = hardware.AmountOfMemory;				
				// Dividing by 1048576 gives whole mebibytes, so 268435456 bytes prints as 256MB.
				Ret += string.Format("Memory Size   : {0}, {1}MB\n", LongMemAmount , LongMemAmount/1048576);

                if (hardware.boardStyle == eBoardStyle.GT)
                { 
				    if(highSpeed)
					    Ret += "PLL Speed     : 1.5 GHz\n";
				    else
					    Ret += "PLL Speed     : 1.0 GHz\n";
                }
                else if (hardware.boardStyle == eBoardStyle.D500)
                {
                    Ret += "PLL Speed     : 0.5 GHz\n";
                }

				// Only an unlocked PLL is reported; when PLLSTATUS reads 1 no status line appears.
				if(hardware.FPGA.PLLSTATUS != 1)
				{
					Ret += "PLL Status    : UNLOCKED\n";
				}

				Ret += "-----------------------------------------\n";

				// Adds one line per A/D test string for indexes 0 through 23.
				for(byte i=0;i<24;i++)
				{
					Ret += hardware.testads.GetADString(i) + "\n";
				}

				Ret += "-----------------------------------------\n";

				// Each monitor supplies two readings: the FPGA monitor's external and internal
				// sensors are labelled FPGA and Osc, and the ADC monitor's are labelled A/D and
				// board.
				Ret += string.Format("FPGA Temperature : {0:d} deg C\n", hardware.TempMonitorFPGA.Ext_Temp);
				Ret += string.Format("A/D  Temperature : {0:d} deg C\n", hardware.TempMonitorADC.Ext_Temp);
				Ret += string.Format("Osc  Temperature : {0:d} deg C\n", hardware.TempMonitorFPGA.Int_Temp);
				Ret += string.Format("Brd  Temperature : {0:d} deg C\n", hardware.TempMonitorADC.Int_Temp);

				Ret += "-----------------------------------------\n";

				//FPGA Registers
				Ret += DumpFPGARegs();

				return Ret;
			}
		}

		#endregion

		#region IProcessingCaps Members

		public int NumFollowers
		{
			// Fixed at four, matching the four follower register sets programmed in
			// ProgramProcessingSection and the four follower dwords read per trigger in
			// ParseReturnData.
			get{return 4;}
		}

		public int NumPeakDetectors
		{
			// The low nibble of NGPR holds the normal detector count and the high nibble the SP
			// count, so NGPR 0x23 gives 3 normal and 2 SP detectors.
			get{return (hardware.FPGA.NGPR & 0x0F);} //Normal Number of PD's
		}

		public int NumSPPeakDetectors 
		{
			get{return ((hardware.FPGA.NGPR & 0xF0) >> 4);} //Number of SP PD's
		}

		public int NumGatesPerPeakDetector
		{
			get{return hardware.FPGA.PDGATENUM;}
		}

		#endregion

		#region aData Analysis Support

		/// <summary>
		/// For the A in D replacement detector, translate mV into SigCon counts.
		/// </summary>
		/// <param name="mV">Millivolt</param>
		/// <returns>SigCon Value</returns>
		public int CalcBNCTriggerRange(int mV)
		{
			int SigCon = 0;

			// A linear map that gives 2031 at 0 mV and falls by one count per 3.132 mV; the cast
			// truncates toward zero. For 313 mV, 313/3.132 is 99.94, which truncates to 99, giving
			// 1932. Negative millivolts raise the value, and the result is clamped to 0..4095.
			SigCon = (2031 - (int)((double)mV/3.132));
			if(SigCon < 0)  SigCon = 0; if(SigCon > 4095) SigCon = 4095;

			return SigCon;
		}

		/// <summary>
		/// For the A in D replacement detector, translate mV into SigCon counts.
		/// </summary>
		/// <param name="Thres_mV">Millivolt</param>
		/// <param name="inRange_mV">Mv in Range</param>
		/// <returns>SigCon Value</returns>
		public int CalcThresholdTriggerRange(int Thres_mV, double inRange_mV)
		{
			int SigCon = 0;

			// Scales the threshold as a fraction of the range onto 256 steps, then clamps to the
			// signed byte range. For example, 100 of 400 mV gives 64, and 200 of 400 mV gives 128,
			// which is clamped to 127.
			SigCon = (int)((Thres_mV/inRange_mV)*256);
			if(SigCon > 127) SigCon = 127;
			else if(SigCon < -128) SigCon = -128;

			return SigCon;
		}

		/// <summary>
		/// Rounds up to the nearest multiple of the Gran Value.
		/// </summary>
		private int RoundInt(int Value, int Gran)
		{
			int Ret;

			// C# remainder takes the sign of Value, so a negative Value gives mod4 <= 0 and is
			// returned unchanged; for instance RoundInt(13, 4) has remainder 1 and returns 16. A
			// Gran of 0 throws DivideByZeroException. The callers here pass 2 or 4.
			int mod4 = Value % Gran;
			if(mod4 > 0)
				Ret = Value + Gran - mod4;
			else
				Ret = Value;

			return Ret;
		}

		/// <summary>
		/// Reading always gives Undefined, whatever was last written. Each listed mode writes
		/// TRIGSRC plus the BNC and SMC connector source, output and polarity registers. Modes not
		/// listed, including Advanced and InternalRepRate, write nothing, so those registers keep
		/// whatever an earlier acquisition left.
		/// </summary>
		private eTriggerMode TriggerSource
		{
			get
			{
				return eTriggerMode.Undefined;
			}
			set
			{
				switch(value)
				{			
					case eTriggerMode.Software:
                    case eTriggerMode.ManualSoftware:
                        hardware.FPGA.TRIGSRC = 0;
						hardware.FPGA.BNCSRC = 0;
						hardware.FPGA.BNCOUT = 3;
						hardware.FPGA.BNCOUTPUT = 1;
						hardware.FPGA.BNCPOL = 1;;
						hardware.FPGA.SMCSRC = 0;
						hardware.FPGA.SMCOUT = 3;
						hardware.FPGA.SMCPOL = 1;
						break;					
					// Same routing as Software except SMCOUT is 0 instead of 3.
					case eTriggerMode.SoftwareSMCOutDisable:
						hardware.FPGA.TRIGSRC = 0;
						hardware.FPGA.BNCOUTPUT = 1;
						hardware.FPGA.BNCSRC = 0;
						hardware.FPGA.BNCOUT = 3;
						hardware.FPGA.BNCPOL = 1;;
						hardware.FPGA.SMCSRC = 0;
						hardware.FPGA.SMCOUT = 0;
						hardware.FPGA.SMCPOL = 1;
						break;
					case eTriggerMode.SMC:
						hardware.FPGA.TRIGSRC = 1;
						hardware.FPGA.BNCSRC = 1;
						hardware.FPGA.BNCOUT = 3;
						hardware.FPGA.BNCOUTPUT = 1;
						hardware.FPGA.BNCPOL = 1;;
						hardware.FPGA.SMCSRC = 0;
						hardware.FPGA.SMCOUT = 0;
						hardware.FPGA.SMCPOL = 1;
						break;
					// Differs from SMC only in BNCSRC (7 instead of 1).
					case eTriggerMode.SMC_Sync:
						hardware.FPGA.TRIGSRC = 1;
						hardware.FPGA.BNCSRC = 7;
						hardware.FPGA.BNCOUT = 3;
						hardware.FPGA.BNCOUTPUT = 1;
						hardware.FPGA.BNCPOL = 1;;
						hardware.FPGA.SMCSRC = 0;
						hardware.FPGA.SMCOUT = 0;
						hardware.FPGA.SMCPOL = 1;
						break;
					// The BNC-input modes turn BNC output off and set BNC50OHMS to 1; the modes
					// that do not write BNC50OHMS leave its previous value in place.
					case eTriggerMode.BNC:
						hardware.FPGA.TRIGSRC = 2;
						hardware.FPGA.BNCSRC = 0; 
						hardware.FPGA.BNCOUT = 0;
						hardware.FPGA.BNCOUTPUT = 0;
						hardware.FPGA.SMCSRC = 2;
						hardware.FPGA.SMCOUT = 3;
						hardware.FPGA.SMCPOL = 1;
						hardware.FPGA.BNC50OHMS = 1;
						break;
					// Differs from BNC only in SMCSRC (7 instead of 2).
					case eTriggerMode.BNC_Sync:
						hardware.FPGA.TRIGSRC = 2;
						hardware.FPGA.BNCSRC = 0; 
						hardware.FPGA.BNCOUT = 0;
						hardware.FPGA.BNCOUTPUT = 0;
						hardware.FPGA.SMCSRC = 7;
						hardware.FPGA.SMCOUT = 3;
						hardware.FPGA.SMCPOL = 1;
						hardware.FPGA.BNC50OHMS = 1;
						break;
					case eTriggerMode.Encoder:
						hardware.FPGA.TRIGSRC = 3;
						hardware.FPGA.BNCSRC = 7;
						hardware.FPGA.BNCOUT = 3;
						hardware.FPGA.BNCOUTPUT = 1;
						hardware.FPGA.BNCPOL = 1;;
						hardware.FPGA.SMCSRC = 7;
						hardware.FPGA.SMCOUT = 3;
						hardware.FPGA.SMCPOL = 1;
						break;
					case eTriggerMode.Threshold:
						hardware.FPGA.TRIGSRC = 4;
						hardware.FPGA.BNCSRC = 4;
						hardware.FPGA.BNCOUT = 3;
						hardware.FPGA.BNCOUTPUT = 1;
						hardware.FPGA.BNCPOL = 1;;
						hardware.FPGA.SMCSRC = 4;
						hardware.FPGA.SMCOUT = 3;
						hardware.FPGA.SMCPOL = 1;
						break;
					// Writes exactly the same values as Threshold; ProgramChannelParams also
					// treats the two alike when choosing the threshold channel.
					case eTriggerMode.A_Threshold:
						hardware.FPGA.TRIGSRC = 4;
						hardware.FPGA.BNCSRC = 4;
						hardware.FPGA.BNCOUT = 3;
						hardware.FPGA.BNCOUTPUT = 1;
						hardware.FPGA.BNCPOL = 1;;
						hardware.FPGA.SMCSRC = 4;
						hardware.FPGA.SMCOUT = 3;
						hardware.FPGA.SMCPOL = 1;
						break;
					case eTriggerMode.B_Threshold:
						hardware.FPGA.TRIGSRC = 5;
						hardware.FPGA.BNCSRC = 5;
						hardware.FPGA.BNCOUT = 3;
						hardware.FPGA.BNCOUTPUT = 1;
						hardware.FPGA.BNCPOL = 1;;
						hardware.FPGA.SMCSRC = 5;
						hardware.FPGA.SMCOUT = 3;
						hardware.FPGA.SMCPOL = 1;
						break;
					case eTriggerMode.BNC_QTRIGtoSMC:
						hardware.FPGA.TRIGSRC = 2;
						hardware.FPGA.BNCSRC = 0; 
						hardware.FPGA.BNCOUT = 0;
						hardware.FPGA.BNCOUTPUT = 0;
						hardware.FPGA.SMCSRC = 3;
						hardware.FPGA.SMCOUT = 3;
						hardware.FPGA.SMCPOL = 1;
						hardware.FPGA.BNC50OHMS = 1;
						break;
					// Unlike the other BNC modes, this one sets BNC50OHMS to 0 and takes SMCSRC 5.
					case eTriggerMode.BNC_wSMC_Enable:
						hardware.FPGA.TRIGSRC = 2;
						hardware.FPGA.BNCSRC = 0; 
						hardware.FPGA.BNCOUT = 0;
						hardware.FPGA.BNCOUTPUT = 0;
						hardware.FPGA.BNC50OHMS = 0;
						hardware.FPGA.SMCSRC = 5;
						hardware.FPGA.SMCOUT = 3;
						hardware.FPGA.SMCPOL = 1;                        
						break;
					default:
						break;
				}
			}
		}        

		/// <summary>
		/// Converts the requested acquisition start and length into start and length values for the
		/// A/D, D/A and interpolated sample domains, and stores them as is* fields on ap for
		/// ProgramAcqSection and ParseReturnData. With every Constants correction taken as 0,
		/// AcqStart 10, AcqLength 100, InterpFactor 4 and divisor 1, the result is start 8, 2 extra
		/// start samples and length 104. That window covers samples 8 to 111 and so contains the
		/// requested 10 to 109.
		/// </summary>
		protected virtual void CalculateISvars(AcqParams_AL8xGT ap)
		{
			int WaveFormStart = ap.AcqStart;
			int WaveFormLength = ap.AcqLength;
			int WDGStart = ap.WaveformStart;
			int WDGLen = ap.WaveformLength;
			eTriggerMode TriggerMode = ap.TriggerMode;
			// The stored divisor is zero-based: ap.SampleRateDivisor 0 means divide by 1, and
			// ProgramAcqSection writes back SampleRateDivisor - 1.
			int SampleRateDivisor = ap.SampleRateDivisor+1;		
			int InterpFactor = ap.InterpolationFactor;
			// Zero when interleaved, otherwise the channel count; it only selects the acquisition
			// offset correction.
			int IsDoubleRate = ap.Interleave ? 0 : ap.numChannels;

			int iSRD = SampleRateDivisor;
			// Fixed at 0, so the division by 2^iPriDeci below leaves iAStart unchanged and WDEC is
			// written as 0.
			int iPriDeci = 0;

			ap.isPriDeci = iPriDeci;
			ap.isSRD = iSRD;

			//Samplerate is by the sum of both chana and chanb
			SampleRateDivisor = iSRD;
			
			//Start
			int iAStart = WaveFormStart;
			iAStart += Constants.AcqOffsetCorrection_AR(TriggerMode, IsDoubleRate, highSpeed) * InterpFactor / SampleRateDivisor;
			iAStart += Constants.PrimaryDecimationCorrection_AR(iPriDeci);
			iAStart = iAStart / (int)Math.Pow(2, iPriDeci);				
	
			int iDStart;
			// C# integer division truncates toward zero, so the negative branch subtracts
			// InterpFactor - 1 first to round down. For iAStart -5 and factor 4, (-5 - 3) / 4
			// gives -2, where plain -5 / 4 would give -1.
			if(iAStart >= 0)
				iDStart = iAStart / InterpFactor * SampleRateDivisor;
			else
				iDStart = (iAStart - InterpFactor + 1) / InterpFactor * SampleRateDivisor;

			iDStart -= Constants.IntOffset_AR(InterpFactor);
			int iISTART = iDStart;

			// Adds back the offset subtracted just above, so iISTART equals the rounded start
			// before the correction while iDStart keeps it.
			iISTART += Constants.IntOffset_AR(InterpFactor);
			int RestartIStart;
			RestartIStart = iISTART * InterpFactor / SampleRateDivisor;
			int iIExtraStartSamples;

			// The number of samples by which the hardware's interpolated output begins before the
			// requested start. It is added to WDGOFF and later skipped or subtracted when results
			// are parsed.
			iIExtraStartSamples = iAStart - RestartIStart;

			//Length
			int iALength = (WaveFormLength + iIExtraStartSamples + Constants.ILengthCorrection_SR(InterpFactor) + (InterpFactor-1)) / InterpFactor * SampleRateDivisor; 
			// Ceiling of iALength divided by the divisor; for example, 26 with divisor 1 stays 26,
			// and 27 with divisor 2 gives 14.
			int iDLength = (iALength - 1) / SampleRateDivisor + 1;
			int iILength = iDLength * InterpFactor - Constants.ILengthCorrection_SR(InterpFactor);
			
			ap.isExtraStartSamples_SR = iIExtraStartSamples;
			ap.isAStart_AR = iDStart;
			ap.isDStart_DR = iDStart;
			ap.isIStart_SR = RestartIStart;
			
			ap.isALength = iALength;
			ap.isDLength = iDLength;
			ap.isILength = iILength;
		}

		/// <summary>
		/// Places the acquisition window against Constants.PrePostBoundary_AR in whole blocks plus
		/// a remainder, writes lengths, the waveform download window, multi-trigger, interpolation
		/// and trigger routing. It finishes by storing the per-trigger DMA waveform lengths on ap.
		/// It needs CalculateISvars to have run first.
		/// </summary>
		protected virtual void ProgramAcqSection(AcqParams_AL8xGT ap)
		{
			int WDGStart = ap.WaveformStart;
			int WDGLen = ap.WaveformLength;
			int FullWaveFormDownloads = ap.FullWaveFormDownloads;
			eTriggerMode TriggerMode = ap.TriggerMode;
			int InterpFactor = ap.InterpolationFactor;
			int MultiTriggerCount = ap.MultiTriggerCount;
			int MultiTriggerHoldoff = ap.MultiTriggerHoldoff;

			int SampleRateDivisor = ap.isSRD;
			int iAStart = ap.isAStart_AR;
			int iIStart = ap.isIStart_SR;
			int iALength = ap.isALength;
			int iILength = ap.isILength;			
			int iIExtraStartSamples = ap.isExtraStartSamples_SR;		
			
			int SampleBlockSize = Constants.BlockSize;

			if(ap.numChannels == 2 && !hardware.Features.DualChannel)
			{
				throw new exHardware("This board does not support dual Channel Mode.");
			}
			else if(ap.Interleave && !hardware.Features.Interleave)
			{
				throw new exHardware("This board does not support Interleave Mode.");
			}
			
			//Double the Sample Blocksize if only using 1 channel.
			if(ap.numChannels ==1) 			
				SampleBlockSize = SampleBlockSize * 2;

			bool _IsPre;
			int RestartTemp;
			ushort PreTrigLeft;
			uint Block;
			uint StartPBlock;

			//Set Trigger Dir
			if(iAStart >= Constants.PrePostBoundary_AR)
			{
				_IsPre = false;
				RestartTemp = iAStart - Constants.PrePostBoundary_AR;
				PreTrigLeft = (ushort)(RestartTemp % SampleBlockSize);
				Block = (uint)(RestartTemp / SampleBlockSize);
				// Adding 2*SampleBlockSize - 1 before the division rounds up and leaves one spare
				// block, and 16 samples per divisor step are added on top.
				StartPBlock = (uint)((iALength + PreTrigLeft + ((2*SampleBlockSize) - 1) + (16*SampleRateDivisor)) / SampleBlockSize);
			}
			else //Pre Trigger
			{
				//Set PreTrigger Flag
				_IsPre = true;
				// Pre-trigger case: the distance is counted backward from one sample before the
				// boundary, 256 more samples are allowed, and the block count is raised to at
				// least Block + 2 and at least 4.
				RestartTemp = (Constants.PrePostBoundary_AR - 1) - iAStart;
				PreTrigLeft = (ushort)(RestartTemp % SampleBlockSize);
				Block = (uint)(RestartTemp / SampleBlockSize);
				StartPBlock = (uint)((iALength + PreTrigLeft + ((2*SampleBlockSize) - 1) + (16*SampleRateDivisor) + 256) / SampleBlockSize);

				//Add some extra sample blocks, actually numsamples/256, both pre & post. ok?
				if(StartPBlock <= Block + 1)
					StartPBlock = Block + 2;

				if(StartPBlock < 4)
				{
					//4 is the minimum block.
					StartPBlock = 4;
				}
			}

			//Write Values
			hardware.FPGA.WDEC = (byte)ap.isPriDeci;
			// Read back so that a register write the hardware did not accept is reported as an
			// exception.
			hardware.FPGA.SAMPLERATE = (byte)(SampleRateDivisor - 1);
			if(hardware.FPGA.SAMPLERATE != (byte)(SampleRateDivisor - 1))
				throw new exHardware("Invalid Sample Rate"); //Write Error?

			if(_IsPre == true) 
				hardware.FPGA.PRETRIGGER = 1;
			else
				hardware.FPGA.PRETRIGGER = 0;

			hardware.FPGA.ACQLEN = (uint)(iALength + Constants.ALengthCorrection_AR); //Just write actual Length.
			hardware.FPGA.CACQLEN = StartPBlock;  // Number of CBLOCKs.

			// The remainder is doubled when two channels share the sample stream.
			if(ap.numChannels == 1)
				hardware.FPGA.FPOSTDELAY = PreTrigLeft;  //Okay, this uses 8 byte blocks.
			else
				hardware.FPGA.FPOSTDELAY = (ushort)(PreTrigLeft*2);  //Okay, this uses 8 byte blocks.

			hardware.FPGA.CPOSTDELAY = Block;
			
			// Counts how many records of StartPBlock + 1 blocks fit in memory measured in units of
			// 2*BlockSize, less one. For example, 268435456 bytes with BlockSize 256 gives 524288
			// units, and with StartPBlock 7 that makes 65536, written as 65535.
			uint NUM_WAVEFORMS = (uint)(Constants.AmountOfMemory / (2*Constants.BlockSize) / (StartPBlock + 1)) - 1;
			hardware.FPGA.NUMWF = NUM_WAVEFORMS;

			// Shifted by the extra start samples because the hardware's data begins that many
			// samples before the requested start.
			hardware.FPGA.WDGOFF = (uint)iIExtraStartSamples + (uint)WDGStart;
			hardware.FPGA.WDGLEN = (uint)(WDGLen + Constants.WFLengthCorrection_SR);
			hardware.FPGA.WDGNA = (uint)FullWaveFormDownloads;

			int AboutUs;

			int TriggerTimeOut;			

			// Per-block factor for the minimum multi-trigger holdoff. With Block 2, StartPBlock 7,
			// two channels and normal speed, the floor is (2 + 3 + 7) * 151 = 1812. One channel
			// counts StartPBlock twice.
			if(highSpeed == true)
				AboutUs = 128;
			else
				AboutUs = 151;

			if(MultiTriggerHoldoff > 0)
			{
				// A holdoff with a count of 0 is treated as one trigger; without a holdoff the
				// count is forced to 1. The local holdoff is raised to the floor, but ap keeps the
				// value the caller gave.
				if (MultiTriggerCount == 0)
					MultiTriggerCount = 1;

				if(ap.numChannels == 2) //Dual Channel
					TriggerTimeOut = (int)((Block + 3 + StartPBlock)) * AboutUs;
				else //1 channel.
					TriggerTimeOut = (int)((Block + 3 + (StartPBlock*2))) * AboutUs;

				if (MultiTriggerHoldoff < TriggerTimeOut)
					MultiTriggerHoldoff = TriggerTimeOut; //Lower limit.
			}
			else
			{
				MultiTriggerCount = 1;
			}

			// MTCNT holds the count minus one, except InternalRepRate, which writes 255.
			if(ap.TriggerMode == eTriggerMode.InternalRepRate)
				hardware.FPGA.MTCNT = 255;
			else
				hardware.FPGA.MTCNT = (byte)(MultiTriggerCount - 1);

			// Written as holdoff minus 2, with 2 or less giving 0.
			if (MultiTriggerHoldoff > 2)
				hardware.FPGA.MTHOLDOFF = (uint)(MultiTriggerHoldoff - 2);
			else 
				hardware.FPGA.MTHOLDOFF = 0;

			// Factor 2 maps to mode 1 and 4 to mode 2; any other factor, including 1, maps to mode
			// 0.
			switch(ap.InterpolationFactor)
			{
				case 2:
					hardware.FPGA.INTPMODE = 1;
					break;
				case 4:
					hardware.FPGA.INTPMODE = 2;
					break;
				default:
					hardware.FPGA.INTPMODE = 0;
					break;
			}

			TriggerSource = ap.TriggerMode;

			hardware.FPGA.TRIGPOL = ap.TriggerPol;

			// AdvancedTriggerValue packs three fields: bits 0-3 go to ATC, bits 8-15 to BNCCON and
			// bits 16-21 to SMCCON, while bits 4-7 are ignored. For example, 0x2A1305 gives ATC 5,
			// BNCCON 0x13 and SMCCON 0x2A.
			if(ap.TriggerMode == eTriggerMode.Advanced)
			{				
				byte temp;
				temp = (byte) (ap.AdvancedTriggerValue & 0xF);
				hardware.FPGA.ATC = temp;
				temp = (byte)((ap.AdvancedTriggerValue >> 8) & 0xFF);
				hardware.FPGA.BNCCON = temp;
				temp = (byte)((ap.AdvancedTriggerValue >> 16) & 0x3F);
				hardware.FPGA.SMCCON = temp;
			}

			switch(ap.triggerWidth)
			{
				case AcqParams_AL8xGT.eTriggerWidth.Normal:
					hardware.FPGA.TRIGWIDTH = 0x00;
					break;
				case AcqParams_AL8xGT.eTriggerWidth.Medium:
					hardware.FPGA.TRIGWIDTH = 0x01;
					break;
				case AcqParams_AL8xGT.eTriggerWidth.Long:
					hardware.FPGA.TRIGWIDTH = 0x02;
					break;
				case AcqParams_AL8xGT.eTriggerWidth.EntireAcq:
					hardware.FPGA.TRIGWIDTH = 0x03;
					break;
				default:
					hardware.FPGA.TRIGWIDTH = 0x00;
					break;

			}

			// 0xFF is the value used for arm-trigger mode, which is why ArmTriggers refuses it as
			// a count.
			if(ap.UseArmTrigger==true)
				hardware.FPGA.ARMCNT = 0xFF;
			else
				hardware.FPGA.ARMCNT = 0x00;

			//Set the DMA Length
			int Multiple;
			if(ap.numChannels == 1)
				Multiple = 4;
			else
				Multiple = 2;

			//Data chunks must be in multiples of 2 (8 bit) or 4 (16 bit);
			ap.isDMAWaveformLength = RoundInt(WDGLen,Multiple) * ap.numChannels;
			if(ap.isDMAWaveformLength < 4) 
				ap.isDMAWaveformLength = 4;

			ap.isDMAFullWaveformLength = RoundInt(iILength,Multiple) * ap.numChannels;
			if(ap.isDMAFullWaveformLength < 4)
				ap.isDMAFullWaveformLength = 4;

			// Set only for one non-interleaved channel; interleaved single-channel runs use
			// SINGLE_CHAN 0.
			if(ap.numChannels == 1 && !ap.Interleave)
				hardware.FPGA.SINGLE_CHAN = 1;
			else
				hardware.FPGA.SINGLE_CHAN = 0;
		}

		/// <summary>
		/// Programs the four followers and every detector's gates, then sets isDMAResultSize, the
		/// per-trigger result bytes after the waveform. With processing off it stays at 4, the
		/// marker dword ParseReturnData checks. The three download-window registers are read first
		/// and rewritten at the end with those values.
		/// </summary>
		protected virtual void ProgramProcessingSection(AcqParams_AL8xGT ap)
		{
			// Added only to offsets measured from the trigger: always for followers 1 and 3, for
			// followers 2 and 4 only when their Reference is 0, and for a detector's first gate
			// only when that detector's Reference is 0.
			int Gran = ap.GranularityOffset;

			uint WDGOFF = hardware.FPGA.WDGOFF; //Store WDGOFF
			uint WDGLEN = hardware.FPGA.WDGLEN; //Store WDGLEN
			uint WDGNA = hardware.FPGA.WDGNA; //Store WDGNA

			ProcessingSetup proc = ap.Processing;
			
			hardware.FPGA.PDENABLE = 0; //Turn Off Peak Detectors

			//Results will be this big.
			ap.isDMAResultSize = 4; //Clock Pad

			if(ap.Processing.Enable == true)
			{
				//Turn off PD Adders
				hardware.FPGA.PDADDCLR = 1;

				//Program Processing Params
				hardware.FPGA.FOLNEGOFF = (ushort)ap.Processing.NegativeOffsetDelay;

				hardware.FPGA.FOL1OFF = (uint)(proc.Followers[0].Offset + Gran);
				hardware.FPGA.FOL1LEN = (uint)proc.Followers[0].Length;
				hardware.FPGA.FOL1THRES = (ushort)proc.Followers[0].Threshold;
				hardware.FPGA.FOL1MODEA = (byte)(proc.Followers[0].AbsValue ? 1 : 0);
				hardware.FPGA.FOL1MODEPT = (byte)(proc.Followers[0].PosThresCross ? 1 : 0);
				hardware.FPGA.FOL1CHAN = proc.Followers[0].Channel;

				//Follower 2 definition should follow follower 1.
				if(proc.Followers[1].Reference == 0)
					hardware.FPGA.FOL2OFF = (uint)(proc.Followers[1].Offset + Gran);
				else
					hardware.FPGA.FOL2OFF = (uint)proc.Followers[1].Offset;
				hardware.FPGA.FOL2LEN = (uint)proc.Followers[1].Length;
				hardware.FPGA.FOL2THRES = (ushort)proc.Followers[1].Threshold;
				hardware.FPGA.FOL2MODEA = (byte)(proc.Followers[1].AbsValue ? 1 : 0);
				hardware.FPGA.FOL2MODEPT = (byte)(proc.Followers[1].PosThresCross ? 1 : 0);
				hardware.FPGA.FOL2CHAN = proc.Followers[1].Channel;
				hardware.FPGA.FOL2REF = proc.Followers[1].Reference;
				
				hardware.FPGA.FOL3OFF = (uint)(proc.Followers[2].Offset + Gran);
				hardware.FPGA.FOL3LEN = (uint)proc.Followers[2].Length;
				hardware.FPGA.FOL3THRES = (ushort)proc.Followers[2].Threshold;
				hardware.FPGA.FOL3MODEA = (byte)(proc.Followers[2].AbsValue ? 1 : 0);
				hardware.FPGA.FOL3MODEPT = (byte)(proc.Followers[2].PosThresCross ? 1 : 0);
				hardware.FPGA.FOL3CHAN = proc.Followers[2].Channel;

				//Follower 4 definition should follow follower 1.
				if(proc.Followers[3].Reference == 0)
					hardware.FPGA.FOL4OFF = (uint)(proc.Followers[3].Offset + Gran);
				else
					hardware.FPGA.FOL4OFF = (uint)proc.Followers[3].Offset;
				hardware.FPGA.FOL4LEN = (uint)proc.Followers[3].Length;
				hardware.FPGA.FOL4THRES = (ushort)proc.Followers[3].Threshold;
				hardware.FPGA.FOL4MODEA = (byte)(proc.Followers[3].AbsValue ? 1 : 0);
				hardware.FPGA.FOL4MODEPT = (byte)(proc.Followers[3].PosThresCross ? 1 : 0);
				hardware.FPGA.FOL4CHAN = proc.Followers[3].Channel;
				hardware.FPGA.FOL4REF = proc.Followers[3].Reference;
			
				for(int i=0; i<proc.PeakDetectors.Length; i++)
				{
					// Each detector's reference is set by its index before any of its gates are
					// written.
					hardware.FPGA.SetReference(i, (byte)proc.PeakDetectors[i].Reference);
				}

				// For each gate the offset, length, threshold, modes and channel are written first
				// and PDTRANS last. A null gate ends that detector's list early, and a disabled
				// entry with offset 0 is written after every detector's gates.
				for(int trans=0; trans<proc.PeakDetectors.Length; trans++)
				{					
					for(int i=0;i<proc.PeakDetectors[trans].Gates.Length;i++)					
					{
						GateSetup Gate = proc.PeakDetectors[trans].Gates[i];

						if(Gate == null)
							break;
						
						// Gate offsets are written one less than configured, and the first gate of
						// a trigger-referenced detector also takes the granularity offset.
						if(i==0 && proc.PeakDetectors[trans].Reference == 0)
							hardware.FPGA.PDOFF = (uint)(Gate.Offset + Gran - 1);
						else 
							hardware.FPGA.PDOFF = (uint)(Gate.Offset - 1);

						hardware.FPGA.PDGLEN = (uint)(Gate.Length);
						hardware.FPGA.PDTHRES = (ushort)(Gate.Threshold);								
						hardware.FPGA.PDMODEABS = (byte)(Gate.Absmode ? 1:0);
						hardware.FPGA.PDMODEEN = (byte)(Gate.Enable ? 1:0);							
						hardware.FPGA.PDCHAN = Gate.Channel;
						hardware.FPGA.PDTRANS = (byte)trans;
					}
					
					//This flushes out store in FIFO Power up with bad WhichGate's.
					hardware.FPGA.PDOFF = 0x0000;
					hardware.FPGA.PDMODEEN = 0;
					hardware.FPGA.PDTRANS = (byte)trans;
				}

				//Enable Peak detectors
				hardware.FPGA.PDENABLE = 1;

				//Continue to increment ISDMA Length
				//16 = 4 Clockpad + 3 Followers + 5 SumPocket + 3 Sum Follower + 1 NumFolOverflow
				ap.isDMAResultSize += 16 + (ap.Processing.NumberOfTotalGates * 20);
			}
			
			//Restore Values
			hardware.FPGA.WDGOFF = WDGOFF;
			hardware.FPGA.WDGLEN = WDGLEN;
			hardware.FPGA.WDGNA = WDGNA;

		}

		/// <summary>
		/// Chooses calibration per channel for the interleaved or normal mode, sets the A/D and
		/// FPGA mode bits, and writes step gain and DAC offsets with the user offsets added. The
		/// BNC threshold DAC and the trigger threshold follow. In single-channel runs channel B
		/// takes A's settings, and in interleaved runs the selected channel's fine gain and offsets
		/// are written to both DAC sets.
		/// </summary>
		protected virtual void ProgramChannelParams(AcqParams_AL8xGT ap)
		{
			// Easier to type...
			int ChAInputRange = ap.ChanParams[0].InputRange;
			int ChBInputRange = ap.ChanParams[1].InputRange;
			int ChAInputOffset = ap.ChanParams[0].InputOffset;
			int ChBInputOffset = ap.ChanParams[1].InputOffset;
			int ChAADOffset = ap.ChanParams[0].ADOffset;
			int ChBADOffset = ap.ChanParams[1].ADOffset;

			if(ap.numChannels == 1) //Rewrite Channel B values.
			{
				ChBInputRange = ChAInputRange;
				ChBInputOffset = ChAInputOffset;
				ChBADOffset = ChAADOffset;
			}

			Calibration chana;
			Calibration chanb;

			if(ap.Interleave == false)
			{
				chana = hardware.cal.GetChanA(ChAInputRange);
				chanb = hardware.cal.GetChanB(ChBInputRange);
				hardware.ADChip.DES = 0;
				hardware.FPGA.INTERLEAVEW = 0;
			}
			else
			{
				chana = hardware.cal.GetInterleaveChanA(ChAInputRange);
				chanb = hardware.cal.GetInterleaveChanB(ChBInputRange);
				hardware.ADChip.DES = 1;
				hardware.FPGA.INTERLEAVEW = 1;
			}

			//Set the eTriggerMode Channel
			if(ap.InputChannel == eInputChannel.A)
			{
				hardware.FPGA.CHANNEL_B = 0;
				hardware.ADChip.IS = 0;
			}
			else
			{
				hardware.FPGA.CHANNEL_B = 1;
				hardware.ADChip.IS = 1;
			}

			if(ap.Interleave == false)			
			{
				//Set the Gain!
				hardware.FPGA.AGAIN = (byte)chana.StepGain;
				hardware.dacs["A_INPUTOFFSET"] = (ushort)(chana.In_Offset + ChAInputOffset);
				hardware.dacs["A_FINEGAIN"] = chana.Gain;
				hardware.dacs["A_FINEOFFSET"] = (ushort)(chana.AD_Offset + ChAADOffset);
				
				hardware.FPGA.BGAIN = (byte)chanb.StepGain;
				hardware.dacs["B_INPUTOFFSET"] = (ushort)(chanb.In_Offset + ChBInputOffset);
				hardware.dacs["B_FINEGAIN"] = chanb.Gain;
				hardware.dacs["B_FINEOFFSET"] = (ushort)(chanb.AD_Offset + ChBADOffset);
			}
			else if(ap.InputChannel == eInputChannel.A)
			{
				hardware.FPGA.AGAIN = (byte)chana.StepGain;
				hardware.dacs["A_INPUTOFFSET"] = (ushort)(chana.In_Offset + ChAInputOffset);				
				hardware.dacs["A_FINEGAIN"] = chana.Gain;
				hardware.dacs["B_FINEGAIN"] = chana.Gain; //Dangerous! Make sure A625 is acquiring.
				hardware.dacs["A_FINEOFFSET"] = (ushort)(chana.AD_Offset + ChAADOffset);
				hardware.dacs["B_FINEOFFSET"] = (ushort)(chana.AD_Offset + ChAADOffset);
			}
			else
			{
				hardware.FPGA.BGAIN = (byte)chanb.StepGain;
				hardware.dacs["B_INPUTOFFSET"] = (ushort)(chanb.In_Offset + ChBInputOffset);
				hardware.dacs["B_FINEGAIN"] = chanb.Gain;
				hardware.dacs["A_FINEGAIN"] = chanb.Gain; //Dangerous! Make sure A625 is acquiring.
				hardware.dacs["B_FINEOFFSET"] = (ushort)(chanb.AD_Offset + ChBADOffset);
				hardware.dacs["A_FINEOFFSET"] = (ushort)(chanb.AD_Offset + ChBADOffset);
			}

			hardware.dacs["BNCTHRESHOLD"] = (ushort)ap.BNCThreshold;			

			// Threshold and A_Threshold take channel 0's signal threshold and B_Threshold takes
			// channel 1's; other modes leave THRESHOLD as it was.
			if(ap.TriggerMode == eTriggerMode.A_Threshold || ap.TriggerMode == eTriggerMode.Threshold)
				hardware.FPGA.THRESHOLD = (byte)ap.ChanParams[0].SignalThreshold;
			else if(ap.TriggerMode == eTriggerMode.B_Threshold)
				hardware.FPGA.THRESHOLD = (byte)ap.ChanParams[1].SignalThreshold;
		}

		/// <summary>
		/// Writes the encoder increment, limits, mode, I/O directions and data, and enables encoder
		/// triggering. It then either clears the counters or starts a scan line. Quadrature writes
		/// only ENCSDMODE, so ENCCWMODE keeps its earlier value.
		/// </summary>
		protected virtual void ProgramEncoderParams(AcqParams_AL8xGT ap)
		{
			hardware.FPGA.ENCINC = (ushort)ap.EncTrigger.Increment;	
			hardware.FPGA.ENCLLP = (uint)ap.EncTrigger.LowerLimitPosition;
			hardware.FPGA.ENCULP = (uint)ap.EncTrigger.UpperLimitPosition;
			
			switch(ap.EncTrigger.Mode)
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
			hardware.FPGA.ENCLOWDIR = (byte)(ap.EncTrigger.DigitalIO_Dir0?1:0);
			hardware.FPGA.ENCHIDIR = (byte)(ap.EncTrigger.DigitalIO_Dir1?1:0);
			hardware.FPGA.ENCDATA = (ushort)(ap.EncTrigger.DigitalIO);
			hardware.FPGA.ENCTRIGEN = 1;

			if(ap.EncTrigger.ClearCounters)
				hardware.FPGA.ENCCLRCNT = 1;
			else
				hardware.FPGA.ENCSLSTART = 1;
		}

		/// <summary>
		/// The order is fixed. CalculateISvars fills the is* fields ProgramAcqSection reads,
		/// ProgramAcqSection sets the download window and waveform DMA lengths, and
		/// ProgramProcessingSection adds the result size. Channel and encoder registers, followed
		/// by the DAC settle wait, are written only when SetAllAcqParameters is true.
		/// </summary>
		protected virtual void ProgramAcqParams(AcqParams_AL8xGT ap)
		{
			if(ap.Interleave && (ap.numChannels==2))
				throw new exHardware("<ProgramAcqParams> Interleave must have numChannels of 1.");

			CalculateISvars(ap);
			ProgramAcqSection(ap);
			ProgramProcessingSection(ap);
			
			if(ap.SetAllAcqParameters)
			{
				ProgramChannelParams(ap);
				ProgramEncoderParams(ap);
				hardware.WaitForDACSettle();
			}
		}

		protected virtual AcqParams_AL8xGT validate(AcqParams_AL8xGT ap)
		{
			// StartCollection programs and returns this object, and the later steps write the is*
			// values and ProcessedTriggers on it.
			AcqParams_AL8xGT valid = (AcqParams_AL8xGT)ap.Clone();
			return valid;
		}

		/// <summary>
		/// Multiplies one record (waveform plus results) by the trigger count. When full downloads
		/// are on, it counts which of the coming triggers, ProcessedTriggers+1 onward, are
		/// multiples of FullWaveFormDownloads and adds the extra full-waveform bytes for each. With
		/// FullWaveFormDownloads 3, ProcessedTriggers 0 and 7 triggers, triggers 3 and 6 qualify,
		/// so two extras are added.
		/// </summary>
		protected virtual int CalcDMASize(AcqParams_AL8xGT ap, int numTriggers)
		{
			int FullSize = ap.isDMAWaveformLength + ap.isDMAResultSize;		
			int Ret = FullSize * numTriggers;

			if(ap.FullWaveFormDownloads > 0)
			{
				int pt = ap.ProcessedTriggers;
				int RepeatCount = 0;

				int Temp;
				for(Temp=0; Temp<numTriggers; Temp++)
				{
					pt++;
					if(pt % ap.FullWaveFormDownloads == 0)
						RepeatCount++;
				}

				int Diff = ap.isDMAFullWaveformLength - ap.isDMAWaveformLength;

				Ret = Ret + (RepeatCount * Diff);
			}

			return Ret;
		}

		/// <summary>
		/// One channel takes consecutive bytes; two channels take byte pairs, channel A first.
		/// GranOff bytes at the start are skipped, and each byte is reinterpreted as signed, so
		/// 0xFF becomes -1.
		/// </summary>
		protected virtual void ParseWaveformData(byte[] data, int Offset, int Len, int GranOff, Result8MultiChannel r, AcqParams_AL8xGT ap)
		{	
			if(ap.numChannels == 1)
			{	
				sbyte[] ChanA = (sbyte[])r.Channel[0].Waveform;
				
				for(int i=0;i<Len;i++)
				{
					ChanA[i] = (sbyte)data[i+Offset+GranOff];
				}
			}
			else
			{
				sbyte[] ChanA = (sbyte[])r.Channel[0].Waveform;
				sbyte[] ChanB = (sbyte[])r.Channel[1].Waveform;

				for(int i=0;i<Len;i++)
				{
					ChanA[i] = (sbyte)data[(i*2)+Offset+GranOff];		
					ChanB[i] = (sbyte)data[(i*2)+Offset+GranOff+1];
				}
			}
		}

		protected virtual Result8MultiChannel BuildNewResult(AcqParams_AL8xGT ap, 
			int WaveformLength, int[] NumGates)
		{
			// NumGates sizes each channel's gate array; the other arguments are the same for one
			// or two channels apart from the channel count.
			if(ap.numChannels == 1)
				return new Result8MultiChannel(1, ap, WaveformLength, 4, NumGates);
			else
				return new Result8MultiChannel(2, ap, WaveformLength, 4, NumGates);
		}

		/// <summary>
		/// Parses one trigger's record: the waveform (isDMAWaveformLength bytes; on every
		/// FullWaveFormDownloads-th trigger the whole acquisition, isDMAFullWaveformLength bytes,
		/// whose first isExtraStartSamples_SR samples lie before the requested start), the status
		/// dword (0x004467xx, the 8X record marker), then with processing the four follower dwords
		/// and five dwords per enabled gate, detector by detector. Every channel gets the follower
		/// words; each gate goes to the channel it measured. The hardware counts times from its
		/// own start, isExtraStartSamples_SR samples early. A new result is built each time, so
		/// results handed out earlier keep their data.
		/// </summary>
		protected virtual void ParseReturnData(byte[] data, int Offset, AcqParams_AL8xGT ap, out int SizeOfResult, ref Result8MultiChannel r)
		{
			int exsamples = ap.isExtraStartSamples_SR;
			bool fullwaveform = ap.FullWaveFormDownloads > 0 && (ap.ProcessedTriggers % ap.FullWaveFormDownloads) == 0;
			int wavelength = fullwaveform ? ap.AcqLength : ap.WaveformLength;
			int dmawavelength = fullwaveform ? ap.isDMAFullWaveformLength : ap.isDMAWaveformLength;

			r = BuildNewResult(ap, wavelength, ap.Processing.Enable ? NumGatesCache : new int[2]);
			// For a full download the leading extra samples are skipped, one byte per channel per
			// sample, so the waveform starts at the requested sample.
			ParseWaveformData(data, Offset, wavelength, fullwaveform ? exsamples * ap.numChannels : 0, r, ap);

			int offset = Offset + dmawavelength;
			uint marker = BitConverter.ToUInt32(data, offset);
			// Only the middle two bytes are compared. On a mismatch the record up to and including
			// the bad dword is dumped at data-trace Info level, and the exception gives the value
			// and its byte offset within the record.
			if((marker & 0x00FFFF00) != 0x00446700)
			{
				string sError = marker.ToString("X8") + " at " + (offset - Offset).ToString();
				if(tsDataTrace.TraceInfo)
					LogDataBlock(data, Offset, offset - Offset + 4);
				throw new exInvalidMarkerDWord(sError);
			}
			offset += 4;
			foreach(Result8 c in r.Channel)
			{
				c.Status = (int)marker;
				c.FullWaveform = fullwaveform;
			}

			if(ap.Processing.Enable)
			{
				ProcessingSetup ps = ap.Processing;
				for(int j=0; j<4; j++)
				{
					foreach(Result8 c in r.Channel)
					{
						c.Followers[j].SetData(BitConverter.ToUInt32(data, offset));
						// Times are rebased to the requested start only when larger than the extra
						// start samples; smaller values stay as read.
						if(c.Followers[j].TOF > exsamples)
							c.Followers[j].TOF -= exsamples;
					}
					offset += 4;
				}

				// The next free gate slot of each channel.
				WhichGateCache = new int[r.Channel.Length];
				for(int i=0; i<ps.PeakDetectors.Length; i++)
				{
					HWGateResult last = null;
					for(int k=0; k<ps.PeakDetectors[i].NumberOfEnabledGates; k++)
					{
						GateSetup g = ps.PeakDetectors[i].Gates[k];
						for(int w=0; w<5; w++)
							GateDataCache[w] = BitConverter.ToUInt32(data, offset + 4*w);
						offset += 20;
						HWGateResult hwgr = new HWGateResult(GateDataCache);
						hwgr.Enabled = true;
						hwgr.Name = g.GateName;
						hwgr.Length = g.Length;
						hwgr.Threshold = g.Threshold;
						if(k == 0)
						{
							// The first gate follows its detector's reference: the trigger, or a
							// follower's crossing (its programmed start when none was found; the
							// second and fourth followers may follow the first and third).
							int lastStart = 0;
							// References 1 to 4 select followers 0 to 3 of channel 0; any other
							// reference leaves the start at 0, the trigger.
							int f = (int)ps.PeakDetectors[i].Reference - 1;
							if(f >= 0 && f < 4)
								lastStart = ps.FollowerStart(f, r.Channel[0].Followers);
							hwgr.Start = g.Offset + lastStart - ps.NegativeOffsetDelay;
						}
						else
							hwgr.Start = g.Offset + last.Start + last.Length;

						hwgr.FromAcqStart(exsamples);

						// With a single channel every gate goes to channel 0 regardless of its
						// configured channel.
						int ch = r.Channel.Length == 1 ? 0 : g.Channel;
						r.Channel[ch].Gates[WhichGateCache[ch]++] = hwgr;
						last = hwgr;
					}
				}
			}
			// Bytes consumed by this record, which CollectFreeRunData uses to reach the next one.
			SizeOfResult = offset - Offset;
		}

		/// <summary>
		/// Blanks two LEDs and disables acquisition. It pulses the clears, resets the overrun flags
		/// and the transfer count, programs the validated copy, and then resets the trigger
		/// counters before enabling. The returned copy must be passed to CollectFreeRunData, since
		/// it carries the is* values and the trigger count.
		/// </summary>
		public virtual AcqParams_AL8xGT StartCollection(AcqParams_AL8xGT ap)
		{
			LogMessage(this.tsMainTrace.TraceInfo, "", "Start Collection");

			hardware.FPGA.LED3 = LedColors.Black;
			hardware.FPGA.LED4 = LedColors.Black;

			AcqParams_AL8xGT validAP = validate(ap);
			R8MCCache = null;
            // Computed from the validated copy before programming, so every result of this
            // collection has the same gate layout.
            NumGatesCache = new int[] { validAP.Processing.NumberOfGatesOnChannel(0), validAP.Processing.NumberOfGatesOnChannel(1) };

			hardware.FPGA.AENABLE = 0;
			hardware.FPGA.GENABLE = 0;

			// Each clear register is written 1 then 0, a pulse that leaves the clear inactive
			// afterwards.
			hardware.FPGA.GENCLR = 1;
			hardware.FPGA.GENCLR = 0;

			hardware.FPGA.FIFOCLR = 1;
			hardware.FPGA.FIFOCLR = 0;

			hardware.FPGA.PDENABLE = 0;
			hardware.FPGA.FOVERRUN = 1;
            hardware.FPGA.AOFOVERFLOW = 1;
            hardware.FPGA.TRANSFERCNT = 0;

			ProgramAcqParams(validAP); 
						
			if(tsMainTrace.TraceVerbose) 
				LogAcqParams(validAP);

			// Reset so the full-waveform cadence in CalcDMASize and ParseReturnData counts from
			// the first trigger of this collection.
			validAP.ProcessedTriggers = 0;			
			hardware.FPGA.TRIGCNT = 0;
			hardware.FPGA.GENABLE = 1;
			hardware.FPGA.AENABLE = 1;
			
			// A TimeSpan of 50 ticks of 100 ns each, 5 microseconds.
			TimeSpan WaitTime = new TimeSpan(50);
			System.Threading.Thread.Sleep(WaitTime);

			if(ap.TriggerMode == eTriggerMode.InternalRepRate)
				hardware.FPGA.SWTRIG = 1;

			return validAP;
		}

		/// <summary>
		/// Refuses to run when the A/D reports over-temperature or power off. It sizes the buffer
		/// with CalcDMASize, issues software triggers for the two software modes, reads everything
		/// in one DMA and parses it record by record. ManualSoftware is not in the software test,
		/// so no trigger is issued here for it.
		/// </summary>
		public Result8MultiChannel[] CollectFreeRunData(AcqParams_AL8xGT ValidAP, int numTriggers)
		{
			//Check errors
			if(hardware.FPGA.PCR_OVERTEMP == 1)
				throw new exHardware("A/D Thermal Protection showing Over Temperature.");

			if(hardware.FPGA.PCR_POWERON == 0)
				throw new exHardware("A/D Power is Turned Off.");
			
			int fullsize = this.CalcDMASize(ValidAP, numTriggers);

			byte[] data = new byte[fullsize];

			//For debug purposes, set the amount read to 0xAD.
			int Index;
			for(Index=0;Index<fullsize;Index++)
				data[Index] = 0xAD;			

			if(ValidAP.TriggerMode == eTriggerMode.Software
                ||ValidAP.TriggerMode == eTriggerMode.SoftwareSMCOutDisable)
			{				
				// Starts a countdown; with pretrigger on, it waits until ACS reads 0xB and throws
				// once the timer goes negative.
				hardware.FPGA.TIMER = 500000; 
		
				if(hardware.FPGA.PRETRIGGER == 1)
				{
					while(hardware.FPGA.ACS != 0xB)
					{
						if(hardware.FPGA.TIMER < 0)
							throw new exHardware("Timeout Waiting for PreTrigger Fill");
					}
				}

				hardware.FPGA.SWTRIG = 1;

				// With a multi-trigger count of 0 the remaining numTriggers - 1 triggers are
				// issued by software, 1 ms apart (10000 ticks).
				if(ValidAP.MultiTriggerCount == 0)
				{
					for(Index=0; Index<numTriggers-1; Index++)
					{
						System.Threading.Thread.Sleep(new TimeSpan(10000)); //1 mS
						hardware.FPGA.SWTRIG = 1;
					}
				}
			}

			// The limit is given in dwords, a quarter of the byte size.
			hardware.FPGA.MAXDMATFERCNT = fullsize/4;

			try
			{
                SetProfile(eProfileRegister.DMAInProgress);
				hardware.FPGA.DoDMATransfer(data);			
			}
			catch(Exception ex)
			{
                // On failure the profile register and LED3 mark the timeout, registers and the
                // partly filled buffer are dumped when tracing allows, and the error is rethrown
                // with the register dump appended.
                SetProfile(eProfileRegister.DMATimeout);
				hardware.FPGA.LED3 = LedColors.Red;
				if(this.tsMainTrace.TraceError)
					LogMessage(true,string.Format("\n{0}", hardware.FPGA.DumpRegs(true)), "DMA Timeout");
				
				if(this.tsDataTrace.TraceError)
					LogDataBlock(data, 0, data.Length);

				throw new exDMATimeout(ex.Message + "\n" + hardware.FPGA.DumpRegs(true));
			}
	
            SetProfile(eProfileRegister.DMADoneALNProcessing);

            // Overruns are only flagged in the profile register; the data are parsed as usual.
            if (hardware.FPGA.OVERRUNCNT > 0)
                SetProfile(eProfileRegister.OverRuns);

			int offset = 0;	
			int inc;

            //Lets cache incase we are looping.
            if (R8MCCache == null || R8MCCache.Length != numTriggers)
                R8MCCache = new Result8MultiChannel[numTriggers];

            Result8MultiChannel[] ret = R8MCCache;

			for(Index=0;Index<numTriggers;Index++)
			{
				// Incremented before parsing, so the n-th record is a full download when n is a
				// multiple of FullWaveFormDownloads, matching CalcDMASize.
				ValidAP.ProcessedTriggers++;
				ParseReturnData(data, offset, ValidAP, out inc, ref ret[Index]);
				offset += inc;
			}

            SetProfile(eProfileRegister.ALNDone);
		
			return ret;
		}

		public void StopCollection()
		{
			LogMessage(tsMainTrace.TraceInfo, "", "Stop Collection");

			// Disables in the reverse order of the enable in StartCollection.
			hardware.FPGA.AENABLE = 0;
			hardware.FPGA.GENABLE = 0;
		}

        //Uses StartCollection and CollectFreeRunData.
		public Result8MultiChannel[] CollectMultiChannelData(AcqParams_AL8xGT ap, int numTriggers)
		{				
			LogMessage(tsMainTrace.TraceVerbose, "", "CollectMultiChannelData");

            Result8MultiChannel[] r;

            //Collect Data.
            AcqParams_AL8xGT valid = StartCollection(ap);                        
            r = CollectFreeRunData(valid, numTriggers);
            StopCollection();

			return r;
		}

		public Result8MultiChannel CollectMultiChannelData(AcqParams_AL8xGT ap)
		{
			Result8MultiChannel[] r = CollectMultiChannelData(ap, 1);
			return r[0];
		}

        /// <summary>
        /// Keeps only channel 0 of each trigger's result.
        /// </summary>
        public ResultBase[] CollectData(AcqParams_AL8xGT ap, int numTriggers)
        {
            LogMessage(tsMainTrace.TraceVerbose, "", "CollectData");

            Result8[] ret = new Result8[numTriggers];
            Result8MultiChannel[] bigret = CollectMultiChannelData(ap, numTriggers);

            for (int i = 0; i < numTriggers; i++)
            {
                ret[i] = bigret[i].Channel[0];
            }

            return ret;
        }

        public ResultBase CollectData(AcqParams_AL8xGT ap)
		{
			try
			{
				Result8MultiChannel r = CollectMultiChannelData(ap);
				return r.Channel[0];
			}
			catch(Exception ex)
			{
				LogMessage(tsMainTrace.TraceError, ex.ToString(), "Collect Error");
				throw ex;
			}
		}

		/// <summary>
		/// Allocates a buffer of Amount bytes and fills it through the overload below.
		/// </summary>
		public virtual byte[] CollectRawData(int Amount)
		{
			LogMessage(tsMainTrace.TraceVerbose, "", "CollectRawData");

			byte[] data = new byte[Amount];
			
			CollectRawData(data, data.Length);
		
			return data;
		}

		/// <summary>
		/// Transfers Amount bytes with the limit set to Amount/4 dwords; any failure becomes
		/// exDMATimeout carrying the register dump instead of the original message.
		/// </summary>
		public virtual void CollectRawData(byte[] data, int Amount)
		{
			LogMessage(tsMainTrace.TraceInfo, "", "CollectRawData");

			hardware.FPGA.MAXDMATFERCNT = Amount/4;
			
			try
			{
				hardware.FPGA.DoDMATransferWithSize(data, Amount);
			}
			catch
			{
				throw new exDMATimeout("\n" + hardware.FPGA.DumpRegs(true));
			}			
		}

		#endregion

		#region Extra IAL625Board Functions

		public void EncTriggerScanLineStart()
		{
			LogMessage(tsMainTrace.TraceInfo, "", "EncTriggerScanLineStart");
			hardware.FPGA.ENCSLSTART = 1;
		}

		public void IssueSoftwareTrigger()
		{
			LogMessage(tsMainTrace.TraceInfo, "", "IssueSoftwareTrigger");
			hardware.FPGA.SWTRIG = 1;
		}

		public int EncCount
		{
			get
			{
				// The raw counter is cast to int.
				int Ret = (int)hardware.FPGA.ENCCP;
				return Ret;
			}
		}

		public void ClearEncCount()
		{
			hardware.FPGA.ENCCLRCNT = 1;
		}

		/// <summary>
		/// Writes up to 2000 dword reads to debug.log in the working directory, one hex line each,
		/// and stops early once bit 7 of the status byte it polls is set.
		/// </summary>
		private void ReadDebug()
		{
			FileStream fs = new FileStream("debug.log", FileMode.Create);
			StreamWriter sw = new StreamWriter(fs);

			for(int Count = 2000; Count > 0 && (hardware.FPGA.ReadByte(0x9A) & 0x80)==0; Count--)
			{
				long dbg = hardware.FPGA.ReadDWord(0xB8);
				
				sw.WriteLine(dbg.ToString("X"));
			}	
			
			sw.Close();
			fs.Close();
		}

		#endregion

		#region Depricated but in use on ALUltra2

		/// <summary>
		/// CollectFreeRunData writes these stage markers at DMA start, on timeout, on completion,
		/// on overrun and when parsing is done.
		/// </summary>
		public void SetProfile(eProfileRegister Val)
		{
			hardware.FPGA.PROFILE = (byte)Val;
		}

		/// <summary>
		/// Does nothing.
		/// </summary>
		public void AlignDeMux() {}

		public void CalibrateSignal(bool onoff)
		{
			hardware.FPGA.CALIBRATE = (byte)(onoff?1:0);
		}

		public void SetOffsets(byte A, byte B)
		{
			hardware.FPGA.A_OFFSET = A;
			hardware.FPGA.B_OFFSET = B;
		}

		public void SetDelays(ushort A, ushort B)
		{
			hardware.FPGA.IODELAYA = A;
			hardware.FPGA.IODELAYB = B;
		}

		public void SetGains(ushort A, ushort B)
		{
			hardware.dacs["A_FINEGAIN"] = A;
			hardware.dacs["B_FINEGAIN"] = B;
		}

		public void SetFOffsets(ushort A, ushort B)
		{
			hardware.dacs["A_FINEOFFSET"] = A;
			hardware.dacs["B_FINEOFFSET"] = B;
		}

		/// <summary>
		/// Moves the two delay DACs in opposite directions around 2048 by 4 per step; Delay 10
		/// gives A 2088 and B 2008.
		/// </summary>
		public void SetFineDelay(int Delay)
		{
			ushort ADelay = (ushort)(Delay * 4 + 2048);
			ushort BDelay = (ushort)(Delay * -4 + 2048);

			hardware.dacs["A_FINEDELAY"] = ADelay;
			hardware.dacs["B_FINEDELAY"] = BDelay;
		}

		/// <summary>
		/// Clears the whole-sample offsets, then splits the measured delay. A whole part above 1
		/// goes to A_OFFSET, and a negative delay is raised by whole samples written to B_OFFSET.
		/// The remaining fraction becomes fine delay steps. For example 2.7 gives A_OFFSET 2 and
		/// fraction 0.7; with SamplingRate 1000 that is (0.2 * 216 + 0.5), which truncates to 43,
		/// written to IODELAYA.
		/// </summary>
		public void Calibrate()
		{
			Calibration_8xGT Cal = new Calibration_8xGT(this);

			// Reset any delay
			hardware.FPGA.A_OFFSET = 0;
			hardware.FPGA.B_OFFSET = 0;

			// Apply delay from cable adjustments.
			double Delay = Cal.Calibrate();

			byte AWhole;
			byte BWhole;

			if(Delay > 1.0)
			{
				AWhole = (byte)Delay;
				hardware.FPGA.A_OFFSET = AWhole;
				Delay -= AWhole;
			}
			else if(Delay < 0.0)
			{
				// The cast truncates 1 - Delay, so -0.3 gives 1 (fraction 0.7) and -1.2 gives 2
				// (fraction 0.8).
				BWhole = (byte)((1.0d- Delay));
				hardware.FPGA.B_OFFSET = BWhole;	//fine for 1GHz
				Delay += BWhole;				// 1G digital clock is 216ps.
			}

			double PeriodDivOffSteps = 216000.0 / Constants.SamplingRate;

			//Apply delay for interleaved mode.
			int InterleavedDelay = (int)((Delay -  0.5) * PeriodDivOffSteps + 0.5);
			// Only one of the two delay registers is written: IODELAYB gets the magnitude of a
			// negative value, IODELAYA a non-negative one, and the other keeps its earlier value.
			if(InterleavedDelay < 0)
				hardware.FPGA.IODELAYB = (ushort)(-InterleavedDelay);
			else
				hardware.FPGA.IODELAYA = (ushort)InterleavedDelay;
		}

		public double ReturnPhase()
		{
			// Builds a new calibration object on each call rather than using cal8xgt.
			Calibration_8xGT Cal = new Calibration_8xGT(this);
			return Cal.ReturnPhase();
		}

		public int ADCTemperature
		{
			get{return hardware.TempMonitorADC.Ext_Temp;}
		}

		public int FPGATemperature
		{
			get{return hardware.TempMonitorFPGA.Ext_Temp;}
		}

		public void Adjustoffsets(string A_DAC, string B_DAC)
		{
			// Both overloads pass a fixed target of -0.5 to the calibration helper.
			cal8xgt.AdjustOffsets(A_DAC, B_DAC, -0.5);
		}

		public void Adjustoffsets(string DAC)
		{
			cal8xgt.AdjustOffsets(DAC, -0.5);
		}

		public void AdjustGain()
		{
			cal8xgt.AdjustGain();
		}

		public void AdjustGain(bool IsChannelA)
		{
			cal8xgt.AdjustGain(IsChannelA);
		}

		public void ArmTriggers(byte NumTriggers)
		{
			// 0xFF is the value ProgramAcqSection writes for arm-trigger mode, so explicit counts
			// are limited to 0 through 254.
			if(NumTriggers == 0xFF)
				throw new System.ApplicationException("NumTriggers must be less than 255");

			hardware.FPGA.ARMCNT = NumTriggers;
		}

		#endregion

    }
}
