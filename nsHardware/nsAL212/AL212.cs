/*
 * AL212 drives one acquisition board through its HW_212 hardware object and turns the board's DMA
 * output into result objects. The constructors build the constants and then the hardware, and the
 * identity properties read FPGA registers or the user EEPROM copy. A collection runs in this
 * order: StartCollection clones and programs the parameters, CollectFreeRunData sizes the buffer,
 * issues any software triggers, runs the DMA and splits the buffer per trigger, and StopCollection
 * disables acquisition. CalculateISvars stores the is* values in the parameter object, and every
 * later programming and parsing step reads them. Constants_AL212 holds the board numbers, and
 * derived boards replace it through CreateConstants.
 */
using System;
using eInputChannel = nsNorriRix.nsAPI.eInputChannel;

namespace nsNorriRix.nsHardware.nsAL212
{

	/// <summary>
	/// AL212 represents a 212+ - 12200 x2.
	/// </summary>
	public class AL212 : IALBoard, nsNorriRix.nsHardware.SupportHW.IProcessingCaps
	{
		/// <summary>
		/// The <see cref="HW_212"/> hardware member provides hardware level access to the card.
		/// </summary>
		public HW_212 hardware;

		/// <summary>
		/// An instance of the AL212.Constants_AL212 object.
		/// </summary>
		public Constants_AL212 Constants;

		/// <summary>
		/// Callers pass a trace switch level as Log, so the level check is made here in one place.
		/// The trace category is the current time joined to Title.
		/// </summary>
		protected void LogMessage(bool Log, string Message, string Title)
		{
			if(Log)
			{
				System.Diagnostics.Trace.WriteLine(Message, System.DateTime.Now.ToString() + ":" + Title);
			}
		}

		/// <summary>
		/// The parameter object goes through the SOAP formatter into memory, and each byte is
		/// widened to one char with no text decoding. The result is written as one trace block.
		/// Serialize throws if the object is not serializable.
		/// </summary>
		protected void LogAcqParams(AcqParams_AL212 ap)
		{
			System.IO.MemoryStream stream = new System.IO.MemoryStream();
			System.Runtime.Serialization.Formatters.Soap.SoapFormatter f = new System.Runtime.Serialization.Formatters.Soap.SoapFormatter();
			f.Serialize(stream, ap);
			byte[] a = stream.ToArray();
			stream.Close();

			char[] c = new char[a.Length];
			for(int i=0;i<c.Length;i++)
			{
				c[i] = (char)a[i];
			}
			string s = new string(c);
			System.Diagnostics.Trace.Write(s, System.DateTime.Now.ToString() + ":AcqParams\n");
		}

		/// <summary>
		/// Writes a hex dump with 16 bytes per row and a "- " after the eighth byte. Each row is
		/// labelled with its offset from start in six hex digits. A row is written only once it
		/// holds 16 bytes, so for length 20 one row goes out.
		/// </summary>
		protected void LogDataBlock(byte[] data, int start, int length)
		{
			System.Diagnostics.Trace.WriteLine(string.Format("Start={0}, Length={1}", start, length), "DataBlock");
			string sRow = "000000: ";
			for(int i=0;i<length;i++)
			{
				// Reads data[start+i], so start+length must not exceed data.Length.
				sRow = sRow + data[i+start].ToString("X2") + " ";
				if((i+1)%8 == 0 && (i+1)%16 != 0)
				{
					sRow += "- ";
				}
				if((i+1)%16 == 0)
				{
					System.Diagnostics.Trace.WriteLine(sRow, "Data Dump");
					// The next row label is the count of bytes so far, so after 16 bytes it is
					// "000010: ".
					sRow = (i+1).ToString("X6") + ": ";
				}
			}
		}

		/// <summary>
		/// A switch at Verbose also reports Info, Warning and Error as true. The else-if chains
		/// therefore log only the most detailed level of each switch. A switch that is off logs
		/// nothing.
		/// </summary>
		public void DisplayLogLevels()
		{
			if (tsMainTrace.TraceVerbose == true) LogMessage(true, "Verbose", "tsMainTrace");
			else if (tsMainTrace.TraceInfo == true) LogMessage(true, "Info", "tsMainTrace");
			else if (tsMainTrace.TraceWarning == true) LogMessage(true, "Warning", "tsMainTrace");
			else if (tsMainTrace.TraceError == true) LogMessage(true, "Error", "tsMainTrace");
			if (tsDataTrace.TraceVerbose == true) LogMessage(true, "Verbose", "tsDataTrace");
			else if (tsDataTrace.TraceInfo == true) LogMessage(true, "Info", "tsDataTrace");
			else if (tsDataTrace.TraceWarning == true) LogMessage(true, "Warning", "tsDataTrace");
			else if (tsDataTrace.TraceError == true) LogMessage(true, "Error", "tsDataTrace");
		}

		/// <summary>
		/// Each switch's level comes from application configuration under its name. The first
		/// switch gates control and register logging, and the second gates raw data dumps.
		/// </summary>
		protected System.Diagnostics.TraceSwitch tsMainTrace = new System.Diagnostics.TraceSwitch("ZenveDex", "LORBERIO Hardware");
		protected System.Diagnostics.TraceSwitch tsDataTrace = new System.Diagnostics.TraceSwitch("ZenveDexData", "LORBERIO Hardware Data");

		/// <summary>
		/// CollectFreeRunData compares this with TRIGCNT in verbose logging to show how many
		/// triggers are waiting on the board.
		/// </summary>
		private int numProcessedTriggers = 0;

		/// <summary>
		/// Opens board 0 and passes true for LoadRBF.
		/// </summary>
		public AL212() : this(0, true)
		{
		}

		public AL212(long BoardNumber) : this(BoardNumber, true)
		{
		}

		/// <summary>
		/// Diagnostics reads the hardware, so it can only be built after CreateHardware. Its
		/// argument is evaluated before LogMessage checks the level. Each construction therefore
		/// reads the test A/D channels and dumps registers even when Info tracing is off.
		/// </summary>
		public AL212(long BoardNumber, bool LoadRBF)
		{
			CreateConstants();
			CreateHardware(BoardNumber, LoadRBF);
			LogMessage(tsMainTrace.TraceInfo, this.Diagnostics, "Diagnostics");
		}

		/// <summary>
		/// Virtual so that a derived board can create different hardware. An override must assign
		/// the hardware field, because every later member reads it.
		/// </summary>
		protected virtual void CreateHardware(long BoardNumber, bool LoadRBF)
		{
			LogMessage(tsMainTrace.TraceInfo, string.Format("Board {0}", BoardNumber), "Creating 12200");
			DisplayLogLevels();
			hardware = new HW_212(BoardNumber, LoadRBF);
		}

		/// <summary>
		/// A derived board returns a subclass of Constants_AL212 here to change memory size, block
		/// size or corrections.
		/// </summary>
		protected virtual void CreateConstants()
		{
			Constants = new Constants_AL212();
		}

		/// <summary>
		/// Returns the board itself, because AL212 implements the capability interface directly.
		/// </summary>
		public nsNorriRix.nsHardware.SupportHW.IProcessingCaps PC
		{
			get
			{
				return this;
			}
		}

		public int SerialNumber
		{
			get
			{
				int ret;
				// EEPROM bytes 5 to 8 form a little-endian int, with byte 8 most significant.
				// Bytes 0x10,0,0,0 give 16, and a byte 8 of 0x80 or more gives a negative number.
				ret = hardware.userEEPROM.Data[8] << 24 | hardware.userEEPROM.Data[7] << 16 | hardware.userEEPROM.Data[6] << 8 | hardware.userEEPROM.Data[5];
				return ret;
			}
		}

		public virtual string BoardType
		{
			get
			{
				return "AL12200";
			}
		}

		public int FPGAVersion
		{
			get
			{
				// Diagnostics prints this value as six hex digits.
				return (int)hardware.FPGA.FPGAVERSION;
			}
		}

		public int OEMNumber
		{
			get
			{
				return hardware.FPGA.OEMNumber;
			}
			set
			{
				hardware.FPGA.OEMNumber = value;
			}
		}

		public int subSystemID
		{
			get
			{
				return hardware.FPGA.subSystemID;
			}
			set
			{
				// The setter truncates to ushort, so 0x12345 becomes 0x2345.
				hardware.FPGA.subSystemID = (ushort)value;
			}
		}

		public int subVendorID
		{
			get
			{
				return hardware.FPGA.subVendorID;
			}
			set
			{
				// The setter casts to short, so values above 32767 come out negative.
				hardware.FPGA.subVendorID = (short)value;
			}
		}

		public int CustomerNumber
		{
			get
			{
				// A little-endian 16-bit value at EEPROM bytes 12 and 13. Bytes 0x34 and 0x12 give
				// 0x1234.
				return hardware.userEEPROM.Data[12] + (hardware.userEEPROM.Data[13] << 8);
			}
			set
			{
				hardware.userEEPROM.Data[12] = (byte)(value & 0xFF);
				// Only bits 8 to 15 survive the byte cast, so a value of 0x12345 stores 0x23 here.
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
				string ret;
				ret = this.BoardType + " Hardware Diagnostics\n";
				ret += "------------------\n";
				Version v = new Version();
				string o = v.FullName();
				// Splits FullName at its first three commas and prints the second field, together
				// with its leading space. A string with no comma makes ss[1] throw.
				string[] ss = o.Split(new char[]{','}, 4);
				ret += string.Format("ZenveDex{0}\n\n", ss[1]);
				ret += string.Format(" ALPLX Type:\n  {0}\n\n", hardware.FPGA.P.ToString());
				ret += "Serial Number : " + this.SerialNumber.ToString() + "\n";
				ret += "Customer #    : " + this.CustomerNumber.ToString() + "\n";
				ret += "FPGA Version  : " + this.FPGAVersion.ToString("X6") + "\n";
				ret += "\n        Voltages\n";
				ret += "----------------------------\n";
				// Each reading is right-aligned in five characters with one decimal place.
				ret += string.Format("+12V Bus supply      {0, 5:F1}\n", hardware.ReadTestAD(0));
				ret += string.Format("-12V Bus supply      {0, 5:F1}\n", hardware.ReadTestAD(1));
				ret += string.Format("+5.0V Bus supply     {0, 5:F1}\n", hardware.ReadTestAD(2));
				ret += string.Format("+3.3V Bus supply     {0, 5:F1}\n", hardware.ReadTestAD(3));
				ret += string.Format("+3.3V analog supply  {0, 5:F1}\n", hardware.ReadTestAD(4));
				ret += string.Format("+1.8V FPGA supply    {0, 5:F1}\n", hardware.ReadTestAD(5));
				ret += string.Format("+5V analog supply    {0, 5:F1}\n", hardware.ReadTestAD(6));
				ret += string.Format("-5V analog supply    {0, 5:F1}\n", hardware.ReadTestAD(7));
				ret += string.Format("+2.5V DAC reference  {0, 5:F1}\n", hardware.ReadTestAD(8));
				ret += string.Format("+7.2V PLL supply     {0, 5:F1}\n", hardware.ReadTestAD(9));
				ret += string.Format("+3.3V PLL supply     {0, 5:F1}\n", hardware.ReadTestAD(10));
				ret += string.Format("PLL tune voltage     {0, 5:F1}\n", hardware.ReadTestAD(11));
				ret += string.Format("Trigger threshold    {0, 5:F1}\n", hardware.ReadTestAD(12));
				ret += string.Format("BNC trigger ref      {0, 5:F1}\n", hardware.ReadTestAD(13));
				ret += string.Format("Gain DAC output      {0, 5:F1}\n", hardware.ReadTestAD(14));
				hardware.ReadTestAD(15);
				ret += "-----------------------------------------\n";
				ret += this.DumpFPGARegs();
				return ret;
			}
		}

		/// <summary>
		/// Fixed at four, matching the four follower register sets programmed in
		/// ProgramProcessingSection and the four follower dwords parsed in ParseReturnData.
		/// </summary>
		public int NumFollowers
		{
			get
			{
				return 4;
			}
		}

		public int NumPeakDetectors
		{
			get
			{
				return hardware.FPGA.NGPR;
			}
		}

		public int NumSPPeakDetectors
		{
			get
			{
				return 0;
			}
		}

		public int NumGatesPerPeakDetector
		{
			get
			{
				return hardware.FPGA.PDGATENUM;
			}
		}

		/// <summary>
		/// Rounds Value up to the next multiple of Gran. RoundInt(101, 2) gives 102, and
		/// RoundInt(100, 2) gives 100. A negative Value has a remainder of zero or less and comes
		/// back unchanged, and a Gran of 0 throws DivideByZeroException.
		/// </summary>
		private int RoundInt(int Value, int Gran)
		{
			int rem = Value % Gran;
			if(rem > 0)
				return Value + Gran - rem;
			else
                return Value;
		}

		public int CalcThresholdTriggerRange(int Thres_mV, int inOffset_cnt, double inRange_mV)
		{
			// The offset DAC counts become millivolts at -0.43 mV per count.
			double offset_mV = inOffset_cnt * -0.43;
			// The formula turns the threshold into a DAC count that depends on the board revision,
			// and the int cast truncates. With 100 mV, zero offset and a 1000 mV range, Rev B
			// gives 110/1000*1925+2048 = 2259, and other boards give 0.1*819+2458 = 2539.
			if(hardware.IsRevB_Board)
				return (int)(((double)Thres_mV + 10 - offset_mV) / inRange_mV * 1925.0 + 2048.0);
			else
				return (int)(((double)Thres_mV - offset_mV) / inRange_mV * 819.0 + 2458.0);
		}

		public int CalcBNCTriggerRange(int mV)
		{
			// The division is in double. For example 490 mV gives 500+2048 = 2548.
			return (int)(mV/0.98 + 2048);
		}

		/// <summary>
		/// Maps a requested full-scale voltage to an input-range DAC value. It uses a table of 64
		/// nominal voltages and 64 calibrated DAC values read from the EEPROM.
		/// </summary>
		public short CalcInputRange(bool chan, short mV)
		{
			short[] actualVoltages = new short[] {50,54,58,62,
													  67,72,78,83,
													  90,97,104,112,
													  120,129,139,150,
													  161,173,186,201,
													  216,232,250,269,
													  289,311,334,360,
													  387,416,448,482,
													  519,558,600,646,
													  695,747,804,865,
													  931,1000,1080,1160,
													  1250,1340,1440,1550,
													  1670,1800,1930,2080,
													  2240,2410,2590,2790,
													  3000,3220,3470,3730,
													  4020,4320,4650,5000};
			short[] actualDACVals = new short[64];
			// Each entry is two little-endian bytes, so 64 entries fill 128 bytes. A chan of true
			// reads from address 280, and false reads the next block at 408.
			int eepromAddr = (chan == false) ? 280+128 : 280;
			for(int i=0;i<64;i++)
			{
				actualDACVals[i] = (short)((hardware.userEEPROM.Data[eepromAddr + i*2 + 1] << 8) + hardware.userEEPROM.Data[eepromAddr + i*2]);
			}
			// Requests outside 50 to 5000 mV throw, which keeps the search below inside the table.
			if(mV < actualVoltages[0] || mV > actualVoltages[63])
				throw new exHardware("Invalid InputRange");
			int index = 0;
			// Stops at the first table voltage that is not below mV.
			while(mV > actualVoltages[index])
			{
				index++;
				if(index >= 64)
					throw new exHardware("index reduced to below zero in CalcInputRange");
			}
			if(mV == actualVoltages[index])
				return actualDACVals[index];
			else
			{
				// Reached only when mV lies strictly between two entries, so index is at least 1.
				// The result interpolates linearly between those two entries. For 52 mV between 50
				// and 54, with DAC values 1000 and 1100, the result is 1050. The short cast
				// truncates.
				double mv_low = actualVoltages[index-1];
				double mv_hi = actualVoltages[index];
				double dacv_low = actualDACVals[index-1];
				double dacv_hi = actualDACVals[index];
				double m = (dacv_hi - dacv_low) / (mv_hi - mv_low);
				double b = dacv_low - mv_low * (dacv_hi - dacv_low) / (mv_hi - mv_low);
				short ret = (short)(m * mV + b);
				return ret;
			}
		}

		/// <summary>
		/// Returns the calibrated fast offset for a gain value from a 64-entry EEPROM table, with
		/// 256 gain counts per entry. A chan of true reads from address 24 and false from 152.
		/// ProgramTGC passes true for input channel A.
		/// </summary>
		protected short CalcFastOffset(bool chan, int gain)
		{
			short ret = 0;
			short[] gainVals = new short[64];
			int eepromAddr = (chan == true) ? 24 : 24+128;
			for(int i=0;i<64;i++)
			{
				gainVals[i] = (short)((hardware.userEEPROM.Data[eepromAddr + i*2 + 1] << 8) + hardware.userEEPROM.Data[eepromAddr + i*2]);
			}
			int GainRes = 256;
			// A gain of 16128 gives index 63, the last entry.
			int index = gain/GainRes;
			if(index * GainRes == gain)
			{
				ret = gainVals[index];
			}
			else
			{
				int v1 = gainVals[index];
				int v2;
				// At the last entry there is no next value, so both ends of the interpolation use
				// the same value.
				if(index +1 == 64)
					v2 = gainVals[index];
				else
					v2 = gainVals[index+1];
				// The two weights add up to 256, and *64/16384 is the same as dividing by 256, so
				// the result is a weighted average. For gain 300, with v1=1000 and v2=2000:
				// (1000*212 + 2000*44)*64/16384 = 1171. The largest product, about 32767*256*64,
				// still fits in an int.
				ret = (short)((v1 * (GainRes - gain % GainRes) + v2 * (gain % GainRes))*64/16384);
			}
			return ret;
		}

		/// <summary>
		/// The setter writes the FPGA trigger routing registers for each mode, and the getter does
		/// not read them back. A mode with no case, such as Advanced, leaves the registers as they
		/// were, and ProgramAcqParams programs Advanced on its own. Software and ManualSoftware
		/// write the same values and differ only in whether CollectFreeRunData issues the triggers.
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
						hardware.FPGA.TRIGSRC = 0;
						hardware.FPGA.BNCSRC = 7;
						hardware.FPGA.BNCOUTEN = 1;
						hardware.FPGA.BNCOUT = 3;
						hardware.FPGA.BNCPOL = 1;
						hardware.FPGA.SMCSRC = 7;
						hardware.FPGA.SMCOUT = 3;
						hardware.FPGA.SMCPOL = 1;
					break;
					case eTriggerMode.ManualSoftware:
						hardware.FPGA.TRIGSRC = 0;
						hardware.FPGA.BNCSRC = 7;
						hardware.FPGA.BNCOUTEN = 1;
						hardware.FPGA.BNCOUT = 3;
						hardware.FPGA.BNCPOL = 1;
						hardware.FPGA.SMCSRC = 7;
						hardware.FPGA.SMCOUT = 3;
						hardware.FPGA.SMCPOL = 1;
					break;
					case eTriggerMode.SoftwareSMCOutDisable:
						hardware.FPGA.TRIGSRC = 0;
						hardware.FPGA.BNCSRC = 7;
						hardware.FPGA.BNCOUTEN = 1;
						hardware.FPGA.BNCOUT = 3;
						hardware.FPGA.BNCPOL = 1;
						hardware.FPGA.SMCSRC = 7;
						hardware.FPGA.SMCOUT = 0;
						hardware.FPGA.SMCPOL = 1;
					break;
					case eTriggerMode.SMC:
						hardware.FPGA.TRIGSRC = 1;
						hardware.FPGA.BNCSRC = 1;
						hardware.FPGA.BNCOUTEN = 1;
						hardware.FPGA.BNCOUT = 3;
						hardware.FPGA.BNCPOL = 1;
						hardware.FPGA.SMCSRC = 0;
						hardware.FPGA.SMCOUT = 0;
						hardware.FPGA.SMCPOL = 1;
					break;
					case eTriggerMode.SMC_Sync:
						hardware.FPGA.TRIGSRC = 1;
						hardware.FPGA.BNCSRC = 7;
						hardware.FPGA.BNCOUTEN = 1;
						hardware.FPGA.BNCOUT = 3;
						hardware.FPGA.BNCPOL = 1;
						hardware.FPGA.SMCSRC = 7;
						hardware.FPGA.SMCOUT = 0;
						hardware.FPGA.SMCPOL = 1;
					break;
					case eTriggerMode.BNC:
						hardware.FPGA.TRIGSRC = 2;
						hardware.FPGA.BNCSRC = 0;
						hardware.FPGA.BNCOUTEN = 0;
						hardware.FPGA.BNCOUT = 0;
						hardware.FPGA.BNCPOL = 1;
						hardware.FPGA.SMCSRC = 2;
						hardware.FPGA.SMCOUT = 3;
						hardware.FPGA.SMCPOL = 1;
					break;
					case eTriggerMode.BNC_Sync:
						hardware.FPGA.TRIGSRC = 2;
						hardware.FPGA.BNCSRC = 0;
						hardware.FPGA.BNCOUTEN = 0;
						hardware.FPGA.BNCOUT = 0;
						hardware.FPGA.BNCPOL = 1;
						hardware.FPGA.SMCSRC = 7;
						hardware.FPGA.SMCOUT = 3;
						hardware.FPGA.SMCPOL = 1;
					break;
					case eTriggerMode.Encoder:
						hardware.FPGA.TRIGSRC = 3;
						hardware.FPGA.BNCSRC = 7;
						hardware.FPGA.BNCOUTEN = 1;
						hardware.FPGA.BNCOUT = 3;
						hardware.FPGA.BNCPOL = 1;
						hardware.FPGA.SMCSRC = 7;
						hardware.FPGA.SMCOUT = 3;
						hardware.FPGA.SMCPOL = 1;
					break;
					case eTriggerMode.Threshold:
						hardware.FPGA.TRIGSRC = 4;
						hardware.FPGA.BNCSRC = 4;
						hardware.FPGA.BNCOUTEN = 1;
						hardware.FPGA.BNCOUT = 1;
						hardware.FPGA.BNCPOL = 1;
						hardware.FPGA.SMCSRC = 4;
						hardware.FPGA.SMCOUT = 3;
						hardware.FPGA.SMCPOL = 1;
					break;
					case eTriggerMode.BNC_QTRIGtoSMC:
						hardware.FPGA.TRIGSRC = 2;
						hardware.FPGA.BNCSRC = 0;
						hardware.FPGA.BNCOUTEN = 0;
						hardware.FPGA.BNCOUT = 0;
						hardware.FPGA.BNCPOL = 1;
						hardware.FPGA.SMCSRC = 3;
						hardware.FPGA.SMCOUT = 3;
						hardware.FPGA.SMCPOL = 1;
					break;
					case eTriggerMode.BNC_wSMC_Enable:
						hardware.FPGA.TRIGSRC = 2;
						hardware.FPGA.BNCSRC = 0;
						hardware.FPGA.BNCOUTEN = 0;
						hardware.FPGA.BNCOUT = 0;
						hardware.FPGA.BNCTERM = 0;
						hardware.FPGA.SMCSRC = 5;
						hardware.FPGA.SMCOUT = 3;
						hardware.FPGA.SMCPOL = 1;
					break;
				}
			}
		}

		/// <summary>
		/// Computes the start, length and extra-sample values that the later programming and
		/// parsing steps read from ap. With the base constants any interpolation factor other than
		/// 1 throws here. For example, with AcqStart 100, Software mode, divisor 0 (x=1) and y=1,
		/// isOffset is 97. Then isAStart is 97, isIStart is 97, the extra samples are 0 and all
		/// three lengths equal AcqLength.
		/// </summary>
		protected virtual void CalculateISvars(AcqParams_AL212 ap)
		{
			int AcqStart = ap.AcqStart;
			int AcqLength = ap.AcqLength;
			int WFStart = ap.WaveformStart;
			int WFLength = ap.WaveformLength;
			eTriggerMode trigMode = ap.TriggerMode;
			int x = ap.SampleRateDivisor + 1;
			int y = ap.InterpolationFactor;

			// The correction is scaled by y/x with truncating integer division. For x=2 and y=1,
			// -3*1/2 gives -1, so an AcqStart of 100 gives an isOffset of 99 and an isAStart of
			// 198.
			int isOffset = AcqStart + Constants.AcqOffsetCorrection_AR(trigMode) * y / x;
			int isAStart;
			// Integer division truncates toward zero, so negative offsets subtract y-1 first to
			// round down. For isOffset -3 and y 2, (-3-1)/2 gives -2.
			if(isOffset >= 0)
				isAStart = (isOffset / y) * x;
			else
				isAStart = ((isOffset-y+1) / y) * x;
			isAStart -= Constants.IntOffset_AR(y);
			int isDStart = isAStart;
			int isIStart = ((isAStart + Constants.IntOffset_AR(y)) * y) / x;
			// The extra samples are the distance between the requested start and the reachable
			// start. They are added to the waveform and follower offsets and taken off the times
			// of flight when results are parsed.
			int isEXSamples = isOffset - isIStart;
			// Rounds the sample count up to a multiple of y and then scales it by x. For x=2 and
			// y=1 the A-length is 2*AcqLength and the D-length is AcqLength.
			int isALength = ((AcqLength + isEXSamples + Constants.ILengthCorrection_SR(y) + (y-1))/ y) * x;
			int isDLength = ((isALength - 1)/x)+1;
			int isILength = isDLength * y + Constants.ILengthCorrection2_SR(y);
			ap.isExtraStartSamples_SR = isEXSamples;
			ap.isAStart_AR = isAStart;
			ap.isDStart_DR = isDStart;
			ap.isIStart_SR = isIStart;
			ap.isALength = isALength;
			ap.isDLength = isDLength;
			ap.isILength = isILength;
		}

		/// <summary>
		/// Writes the acquisition registers from the is* values, so it must run after
		/// CalculateISvars. It also stores the DMA waveform sizes that CalcDMASize and
		/// ParseReturnData read.
		/// </summary>
		protected virtual void ProgramAcqSection(AcqParams_AL212 ap)
		{
			int AcqStart = ap.AcqStart;
			int AcqLength = ap.AcqLength;
			int WFStart = ap.WaveformStart;
			int WFLength = ap.WaveformLength;
			int FullWFDownload = ap.FullWaveFormDownloads;
			eTriggerMode trigMode = ap.TriggerMode;
			int x = ap.SampleRateDivisor + 1;
			int y = ap.InterpolationFactor;
			int mtcnt = ap.MultiTriggerCount;
			int mtholdoff = ap.MultiTriggerHoldoff;
			int azero = ap.isAStart_AR;
			int izero = ap.isIStart_SR;
			int alength = ap.isALength;
			int afulllength = ap.isILength;
			int exsamples = ap.isExtraStartSamples_SR;

			bool prebuffer;

			int pretrigger;
			byte postdelay;
			// A start at or after the 130-sample boundary becomes a post-trigger delay, and an
			// earlier start uses the pretrigger buffer. For azero=300 the pretrigger is 170, the
			// postdelay is 42 and the block delay is 1. For azero=0 the pretrigger is 129, the
			// postdelay is 126 and the block delay is 1.
			if(azero >= Constants.PrePostBoundary_AR)
			{
				prebuffer = false;
				pretrigger = azero - Constants.PrePostBoundary_AR;
				postdelay = (byte)(pretrigger % Constants.BlockSize);

			}
			else
			{
				prebuffer = true;
				pretrigger = Constants.PrePostBoundary_AR - 1 - azero;
				postdelay = (byte)(Constants.BlockSize - 1 - (pretrigger % Constants.BlockSize));
			}
			// The count of whole 128-sample blocks, which CPOSTDELAY receives in both modes.
			uint cpretrigger = (uint)(pretrigger / Constants.BlockSize);
			// The length in blocks, with two blocks of slack plus 16*x samples. With alength 1000,
			// postdelay 42 and x=1, (1000+42+255+16)/128 gives 10.
			uint cacqLength = (uint)((alength + postdelay + (Constants.BlockSize*2 - 1) + 16*x) / Constants.BlockSize);
			// In pretrigger mode the acquisition must reach at least two blocks past the
			// pretrigger blocks.
			if(prebuffer && (cacqLength <= (cpretrigger + 1)))
				cacqLength = cpretrigger + 2;

			hardware.FPGA.SAMPLERATE = (byte)(x-1);
			if(prebuffer)
				hardware.FPGA.PRETRIGGER = 1;
			else
				hardware.FPGA.PRETRIGGER = 0;
			hardware.FPGA.ACQLEN = (uint)(alength + Constants.ALengthCorrection_AR);
			hardware.FPGA.CACQLEN = cacqLength;
			hardware.FPGA.FPOSTDELAY = postdelay;
			hardware.FPGA.CPOSTDELAY = cpretrigger;
			// The number of waveforms the memory holds. With cacqLength 10, 524288/11 gives 47662.
			hardware.FPGA.NUMWF = (uint)Constants.AmountOfMemory / (cacqLength + 1);

			// Shifting by the extra samples makes the downloaded waveform begin at the requested
			// WaveformStart.
			hardware.FPGA.WDGOFF = (uint)(WFStart+exsamples);
			hardware.FPGA.WDGLEN = (uint)(WFLength + Constants.WFLengthCorrection_SR);
			hardware.FPGA.WDGNA = (uint)FullWFDownload;

			// A positive holdoff turns on multi-trigger mode, and a count of 0 then means 1. The
			// holdoff is raised to at least 32*(blocks+3)+10, so with 1 pretrigger block and 10
			// acquisition blocks the minimum is 458. With no holdoff the count is forced to 1.
			if(mtholdoff > 0)
			{
				if(mtcnt == 0)
					mtcnt = 1;
				if(mtholdoff < (32*(cpretrigger + cacqLength + 3) + 10))
					mtholdoff = 32*((int)cpretrigger+(int)cacqLength + 3) + 10;
			}
			else
			{
				mtcnt = 1;
			}
			// The register holds the count minus one.
			hardware.FPGA.MTCNT = (byte)(mtcnt - 1);
			hardware.FPGA.MTHOLDOFF = (uint)(mtholdoff-2);
			
			// Factors 1, 2, 4 and 8 map to modes 0 to 3, and any other factor throws.
			switch(ap.InterpolationFactor)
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

			// Byte counts for DMA: the sample count rounded up to whole dwords, times 2 bytes. A
			// WaveformLength of 101 gives 204 bytes.
			ap.isDMAWaveformLength = RoundInt(WFLength, Constants.SamplesPerDWord) * Constants.NumBytesPerSample;
			ap.isDMAFullWaveformLength = RoundInt(afulllength, Constants.SamplesPerDWord) * Constants.NumBytesPerSample;
		}

		/// <summary>
		/// Programs the followers and peak detectors while PDENABLE is 0. The WDG registers are
		/// saved at entry and written back at the end, so this step leaves the waveform download
		/// settings as ProgramAcqSection set them.
		/// </summary>
		protected virtual void ProgramProcessingSection(AcqParams_AL212 ap)
		{
			uint wdgOffset = hardware.FPGA.WDGOFF;
			uint wdgLen = hardware.FPGA.WDGLEN;
			uint wdgNext = hardware.FPGA.WDGNA;
			ProcessingSetup ps = ap.Processing;
			int isEXSamples = ap.isExtraStartSamples_SR;

			hardware.FPGA.PDENABLE = 0;

			hardware.FPGA.PDADDCLR = 1;

			hardware.FPGA.FOLNEGOFF = (ushort)ap.Processing.NegativeOffsetDelay;

			// Followers 1 and 3 are always shifted by the extra samples. Followers 2 and 4 are
			// shifted only when Reference is 1, and with Reference 0 ParseReturnData treats them
			// as relative to follower 1 or 3.
			hardware.FPGA.FOL1OFF = (uint)ps.Followers[0].Offset + (uint)isEXSamples;
			hardware.FPGA.FOL1LEN = (uint)ps.Followers[0].Length;
			hardware.FPGA.FOL1THRES = (ushort)ps.Followers[0].Threshold;
			hardware.FPGA.FOL1MODEA = (byte)(ps.Followers[0].AbsValue ? 1 : 0);
			hardware.FPGA.FOL1MODEPT = (byte)(ps.Followers[0].PosThresCross ? 1 : 0);

			hardware.FPGA.FOL2OFF = (uint)ps.Followers[1].Offset + (ps.Followers[1].Reference == 1 ? (uint)isEXSamples : 0);
			hardware.FPGA.FOL2LEN = (uint)ps.Followers[1].Length;
			hardware.FPGA.FOL2THRES = (ushort)ps.Followers[1].Threshold;
			hardware.FPGA.FOL2MODEA = (byte)(ps.Followers[1].AbsValue ? 1 : 0);
			hardware.FPGA.FOL2MODEPT = (byte)(ps.Followers[1].PosThresCross ? 1 : 0);
			hardware.FPGA.FOL2REF = ps.Followers[1].Reference;

			hardware.FPGA.FOL3OFF = (uint)ps.Followers[2].Offset + (uint)isEXSamples;
			hardware.FPGA.FOL3LEN = (uint)ps.Followers[2].Length;
			hardware.FPGA.FOL3THRES = (ushort)ps.Followers[2].Threshold;
			hardware.FPGA.FOL3MODEA = (byte)(ps.Followers[2].AbsValue ? 1 : 0);
			hardware.FPGA.FOL3MODEPT = (byte)(ps.Followers[2].PosThresCross ? 1 : 0);

			hardware.FPGA.FOL4OFF = (uint)ps.Followers[3].Offset + (ps.Followers[3].Reference == 1 ? (uint)isEXSamples : 0);
			hardware.FPGA.FOL4LEN = (uint)ps.Followers[3].Length;
			hardware.FPGA.FOL4THRES = (ushort)ps.Followers[3].Threshold;
			hardware.FPGA.FOL4MODEA = (byte)(ps.Followers[3].AbsValue ? 1 : 0);
			hardware.FPGA.FOL4MODEPT = (byte)(ps.Followers[3].PosThresCross ? 1 : 0);
			hardware.FPGA.FOL4REF = ps.Followers[3].Reference;

			// One source register per detector, for indices 0 to 7. Any further detectors get no
			// source register here.
			for(int i=0;i<ps.PeakDetectors.Length;i++)
			{
				switch(i)
				{
					case 0:
						hardware.FPGA.GPRS0 = (byte)ps.PeakDetectors[i].Reference;
					break;
					case 1:
						hardware.FPGA.GPRS1 = (byte)ps.PeakDetectors[i].Reference;
					break;
					case 2:
						hardware.FPGA.GPRS2 = (byte)ps.PeakDetectors[i].Reference;
					break;
					case 3:
						hardware.FPGA.GPRS3 = (byte)ps.PeakDetectors[i].Reference;
					break;
					case 4:
						hardware.FPGA.GPRS4 = (byte)ps.PeakDetectors[i].Reference;
					break;
					case 5:
						hardware.FPGA.GPRS5 = (byte)ps.PeakDetectors[i].Reference;
					break;
					case 6:
						hardware.FPGA.GPRS6 = (byte)ps.PeakDetectors[i].Reference;
					break;
					case 7:
						hardware.FPGA.GPRS7 = (byte)ps.PeakDetectors[i].Reference;
					break;
				}
			}

			// Gates pass through one shared set of registers and are committed by writing PDTRANS
			// with the detector index. The loop stops at the first null gate. Each detector then
			// gets a closing entry with offset 0 and the gate disabled. Only a detector's first
			// gate with a Neg reference is shifted by the extra samples.
			for(int i=0;i<ps.PeakDetectors.Length;i++)
			{
				for(int k=0;k<ps.PeakDetectors[i].Gates.Length;k++)
				{
					if(ps.PeakDetectors[i].Gates[k] == null)
						break;
					if(k == 0 && ps.PeakDetectors[i].Reference == eReference.Neg)
						hardware.FPGA.PDOFF = (uint)ps.PeakDetectors[i].Gates[k].Offset - 1 + (uint)isEXSamples;
					else
						hardware.FPGA.PDOFF = (uint)ps.PeakDetectors[i].Gates[k].Offset - 1;
					hardware.FPGA.PDGLEN = (uint)ps.PeakDetectors[i].Gates[k].Length;
					hardware.FPGA.PDTHRES = (ushort)ps.PeakDetectors[i].Gates[k].Threshold;
					hardware.FPGA.PDMODEABS = (byte)(ps.PeakDetectors[i].Gates[k].Absmode ? 1 : 0);
					hardware.FPGA.PDMODEEN = (byte)(ps.PeakDetectors[i].Gates[k].Enable ? 1 : 0);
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
			// The 20 bytes are the marker dword plus four follower dwords, and each gate adds five
			// dwords. With 2 gates the total is 60 bytes, matching what ParseReturnData consumes.
			ap.isDMAResultSize = 20 + ap.Processing.NumberOfTotalGates * 20;

			// The flag is written and then read back. If the register keeps it, each result
			// carries 12 more bytes: encoder value, high time and low time.
			hardware.FPGA.EXTFORMAT = 1;
			if(hardware.FPGA.EXTFORMAT == 1)
			{
				ap.isExtendedFormat = true;
				ap.isDMAResultSize += 12;
			}
			else
			{
				ap.isExtendedFormat = false;
			}
		}

		/// <summary>
		/// Only ChanParams[0] is used. An AC-coupled channel writes 0 to its coupling register. The
		/// DACs get the user offset plus EEPROM calibration words: A input offset at bytes 20-21, B
		/// at 22-23, and the A/D offset at 16-17 for channel A or 18-19 for B. Both input offset
		/// DACs receive the same user offset.
		/// </summary>
		protected virtual void ProgramChannelParams(AcqParams_AL212 ap)
		{
			ChanParams_AL212 cp = ap.ChanParams[0];

			if(cp.InputChannel == eInputChannel.A)
			{
				hardware.FPGA.CHANNELSEL = 0;
				if(cp.Term50Ohm)
					hardware.FPGA.A50TERM = 1;
				else
					hardware.FPGA.A50TERM = 0;

				if(cp.ACCoupled)
					hardware.FPGA.ADCCOUPLE = 0;
				else
					hardware.FPGA.ADCCOUPLE = 1;
			}
			else
			{
				hardware.FPGA.CHANNELSEL = 1;

				if(cp.Term50Ohm)
					hardware.FPGA.B50TERM = 1;
				else
					hardware.FPGA.B50TERM = 0;

				if(cp.ACCoupled)
					hardware.FPGA.BDCCOUPLE = 0;
				else
					hardware.FPGA.BDCCOUPLE = 1;
			}

			if(cp.VideoENA)
					hardware.FPGA.VIDEOENA = 1;
			else
					hardware.FPGA.VIDEOENA = 0;

			if(!hardware.IsRevB_Board)
			{
				// The ushort sum wraps modulo 65536.
				hardware.dacs["A_InputOffset"] = (ushort)(ap.ChanParams[0].InputOffset + (ushort)((hardware.userEEPROM.Data[21] << 8) + hardware.userEEPROM.Data[20]));
				hardware.dacs["B_InputOffset"] = (ushort)(ap.ChanParams[0].InputOffset + (ushort)((hardware.userEEPROM.Data[23] << 8) + hardware.userEEPROM.Data[22]));
				if(cp.InputChannel == eInputChannel.A)
				{
					hardware.dacs["ADOffset"] = (ushort)(ap.ChanParams[0].ADOffset + (ushort)((hardware.userEEPROM.Data[17] << 8) + hardware.userEEPROM.Data[16]));
				}
				else
				{
					hardware.dacs["ADOffset"] = (ushort)(ap.ChanParams[0].ADOffset + (ushort)((hardware.userEEPROM.Data[19] << 8) + hardware.userEEPROM.Data[18]));
				}
				hardware.dacs["ThresholdTrigRef"] = (ushort)ap.ChanParams[0].SignalThreshold;
				hardware.dacs["BNCTriggerRef"] = (ushort)ap.BNCThreshold;
				hardware.dacs["ADVernierGain"] = (ushort)(2048);	//No vernier on 12200
				hardware.dacs["VideoBalance"] = (ushort)2048;
				hardware.dacs["VideoBias"] = (ushort)2048;
			}
			else
			{
				hardware.dacs["ThresholdTrigRef"] = (ushort)ap.ChanParams[0].SignalThreshold;
				hardware.dacs["BNCTriggerRef"] = (ushort)ap.BNCThreshold;
				hardware.dacs["VideoBalance"] = (ushort)2048;
				hardware.dacs["VideoBias"] = (ushort)2048;
				// Rev B boards also clear MAXDirect and set the vernier DAC to 4095 instead of
				// 2048.
				hardware.FPGA.MAXDirect = 0;
				hardware.dacs["ADVernierGain"] = (ushort)4095;

				hardware.dacs["A_InputOffset"] = (ushort)(ap.ChanParams[0].InputOffset + (ushort)((hardware.userEEPROM.Data[21] << 8) + hardware.userEEPROM.Data[20]));
				hardware.dacs["B_InputOffset"] = (ushort)(ap.ChanParams[0].InputOffset + (ushort)((hardware.userEEPROM.Data[23] << 8) + hardware.userEEPROM.Data[22]));
				if(cp.InputChannel == eInputChannel.A)
				{
					hardware.dacs["ADOffset"] = (ushort)(ap.ChanParams[0].ADOffset + (ushort)((hardware.userEEPROM.Data[17] << 8) + hardware.userEEPROM.Data[16]));
				}
				else
				{
					hardware.dacs["ADOffset"] = (ushort)(ap.ChanParams[0].ADOffset + (ushort)((hardware.userEEPROM.Data[19] << 8) + hardware.userEEPROM.Data[18]));
				}
			}
		}

		protected virtual void ProgramThresholdParams(AcqParams_AL212 ap)
		{
		}

		/// <summary>
		/// CorrectedGains filters the gain profile only when ApplyFilter is set and the profile is
		/// not empty. Each gain is paired with its fast offset, and SetTGC also gets the offset for
		/// the input range itself. A channel A selection passes true to CalcFastOffset.
		/// </summary>
		protected virtual void ProgramTGC(AcqParams_AL212 ap)
		{
			bool chan = (ap.ChanParams[0].InputChannel == eInputChannel.A) ? true : false;
			bool hasProfile = ap.ChanParams[0].TGC.GainProfile.Length > 0;

			short[] gain = (ap.ChanParams[0].TGC.ApplyFilter && hasProfile != false) ? 
				hardware.CorrectedGains((short)ap.ChanParams[0].InputRange, ap.ChanParams[0].TGC.GainProfile) :
				ap.ChanParams[0].TGC.GainProfile;
			short[] gainOffset = new short[gain.Length];
			for(int i=0;i<gainOffset.Length;i++)
			{
				gainOffset[i] = CalcFastOffset(chan, gain[i]);
			}

			hardware.FPGA.SetTGC((short)ap.ChanParams[0].InputRange, gain, CalcFastOffset(chan, (short)ap.ChanParams[0].InputRange), gainOffset, ap.ChanParams[0].TGC.Mode, (ushort)ap.ChanParams[0].TGC.GateStart, (ushort)ap.ChanParams[0].TGC.Holdoff);
			hardware.FPGA.TGCDUALPROFILE = 0; // No dual profile gates on the 12200 or 20290 cards
			hardware.FPGA.TGCPROFILESELECT = 0; // chanA selects default gain profile
		}

		/// <summary>
		/// Encoder triggering is disabled while the registers change and is enabled again at the
		/// end. After that, the code either clears the counters or starts a scan line. Quadrature
		/// mode leaves ENCCWMODE unchanged.
		/// </summary>
		protected virtual void ProgramEncoderParams(AcqParams_AL212 ap)
		{
			hardware.FPGA.ENCTRIGEN = 0;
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
			if(ap.EncTrigger.UpdateDigitalIO)
			{
				hardware.FPGA.ENCLOWDIR = (byte)(ap.EncTrigger.DigitalIO_Dir0 ? 1 : 0);
				hardware.FPGA.ENCHIDIR = (byte)(ap.EncTrigger.DigitalIO_Dir1 ? 1 : 0);
				hardware.FPGA.ENCDATA = (ushort)ap.EncTrigger.DigitalIO;
			}
			if(ap.EncTrigger.EnableDualTrigger)
			{
				// Dual triggering forces ENCHIDIR to 1, even over the value that UpdateDigitalIO
				// just wrote.
				hardware.FPGA.ENCHIDIR = 1;
				hardware.FPGA.DUALTRIGGERENABLE = 1;
				hardware.FPGA.DUALTRIGGERDELAY1 = ap.EncTrigger.DualTriggerDelay1;
				hardware.FPGA.DUALTRIGGERDELAY2 = ap.EncTrigger.DualTriggerDelay2;
			}
			else
			{
				hardware.FPGA.DUALTRIGGERENABLE = 0;
			}

			hardware.FPGA.ENCTRIGEN = 1;
			if(ap.EncTrigger.ClearCounters)
			{
				hardware.FPGA.ENCCLRCNT = 1;
			}
			else
			{
				hardware.FPGA.ENCSLSTART = 1;
			}
		}

		/// <summary>
		/// CalculateISvars must come first. The processing step follows the acquisition step
		/// because it restores the WDG registers the acquisition step wrote. WaitForDACSettle runs
		/// last, after the DAC writes in ProgramChannelParams.
		/// </summary>
		protected virtual void ProgramAcqParams(AcqParams_AL212 ap)
		{
			CalculateISvars(ap);
			ProgramAcqSection(ap);
			ProgramProcessingSection(ap);
			ProgramChannelParams(ap);
			hardware.FPGA.TRIGPOL = ap.TriggerPol;
			TriggerSource = ap.TriggerMode;
			if(ap.TriggerMode == eTriggerMode.Threshold)
				ProgramThresholdParams(ap);
			if(ap.TriggerMode == eTriggerMode.Advanced)
			{
				// AdvancedTriggerValue packs bits 0-3 into ATC, bits 8-15 into the BNC bridge and
				// bits 16-21 into the SMC bridge. For 0x2A0305 these are 5, 0x03 and 0x2A.
				byte ATC = (byte)(ap.AdvancedTriggerValue & 0x0F);
				byte BNCBridge = (byte)((ap.AdvancedTriggerValue >> 8) & 0xFF);
				byte SMCBridge = (byte)((ap.AdvancedTriggerValue >> 16) & 0x3F);
				hardware.FPGA.ATC = ATC;
				hardware.FPGA.BNCCON = BNCBridge;
				hardware.FPGA.SMCCON = SMCBridge;
			}
			ProgramTGC(ap);
			ProgramEncoderParams(ap);

			hardware.WaitForDACSettle();
		}

		/// <summary>
		/// The clone takes the is* values and the trigger counting, so the caller's object is not
		/// changed. The base version does nothing beyond cloning.
		/// </summary>
		protected virtual AcqParams_AL212 validate(AcqParams_AL212 ap)
		{
			AcqParams_AL212 ValidAP = (AcqParams_AL212)ap.Clone();
			return ValidAP;
		}

		protected virtual void ParseWaveformData(byte[] data, int Offset, int Len, ResultBase r)
		{
			// Samples are little-endian 16-bit values. r.Waveform must be a short array of at
			// least Len samples.
			short[] wf = (short[])r.Waveform;
			for(int i=0;i<Len;i++)
			{
				wf[i] = (short)(
					(data[i*2+1+Offset] << 8) +
					data[i*2 + Offset]);
			}
		}

		protected virtual ResultBase BuildNewResult(AcqParams_AL212 ap, int WaveformLength, int NumGates)
		{
			return (ResultBase)(new Result16(ap, WaveformLength, this.NumFollowers, NumGates));
		}

		protected virtual ResultBase[] CreateResultArray(int numTriggers)
		{
			return new Result16[numTriggers];
		}

		/// <summary>
		/// Parses one trigger's record at Offset in this order: waveform, marker dword, optional 12
		/// extended bytes, four follower dwords, and five dwords per enabled gate. SizeOfResult
		/// returns the bytes used so that SplitData can step to the next record.
		/// </summary>
		protected virtual ResultBase ParseReturnData(byte[] data, int Offset, AcqParams_AL212 ap, out int SizeOfResult)
		{
			ResultBase r;

			int wavelength = 0;
			int dmawavelength = 0;
			int waveformoffset = 0;
			bool fullwaveform = false;
			int exsamples = ap.isExtraStartSamples_SR;

			// ProcessedTriggers is incremented by SplitData before this call. With
			// FullWaveFormDownloads 5, triggers 5, 10 and so on carry the full waveform, by the
			// same rule as CalcDMASize. A full waveform skips the extra samples at its start.
			if(ap.FullWaveFormDownloads > 0 && (ap.ProcessedTriggers % ap.FullWaveFormDownloads) == 0)
			{
				wavelength = ap.AcqLength;
				dmawavelength = ap.isDMAFullWaveformLength;
				waveformoffset = exsamples;
				fullwaveform = true;
			}
			else
			{
				wavelength = ap.WaveformLength;
				dmawavelength = ap.isDMAWaveformLength;
				fullwaveform = false;
			}

			// The marker dword comes right after the waveform bytes.
			int MarkerOffset = dmawavelength + Offset;
			int markerdword = 
				(int)data[MarkerOffset+3] << 24 | 
				(int)data[MarkerOffset+2] << 16 | 
				(int)data[MarkerOffset+1] << 8 | 
				(int)data[MarkerOffset];

			// Only bits 8 to 23 are checked. The other bytes may vary and are kept in Status.
			if((markerdword & 0x00ffff00) != 0x00441100)
			{
				string sError = markerdword.ToString("X8") + " <-> "
					+ data[MarkerOffset - 4].ToString("X2")
					+ data[MarkerOffset - 3].ToString("X2")
					+ data[MarkerOffset - 2].ToString("X2")
					+ data[MarkerOffset - 1].ToString("X2")
					+ " - "
					+ data[MarkerOffset + 4].ToString("X2")
					+ data[MarkerOffset + 5].ToString("X2")
					+ data[MarkerOffset + 6].ToString("X2")
					+ data[MarkerOffset + 7].ToString("X2");
				// Before throwing, the code logs the marker and the bytes around it, plus
				// registers and parameters at Error level. It also dumps data: the whole buffer at
				// Verbose, or only this record at Info.
				if(tsMainTrace.TraceError)
				{
					LogMessage(true, sError, "Invalid Marker DWord");
					LogMessage(true, "\n" + hardware.FPGA.DumpRegs(true), "Invalid Marker DWord");
					LogAcqParams(ap);
				}
				if(tsDataTrace.TraceVerbose)
				{
					LogMessage(true, Offset.ToString(), "Offset=");
					LogMessage(true, MarkerOffset.ToString(), "MDOffset=");
					LogDataBlock(data, 0, data.Length);
				}
				else if(tsDataTrace.TraceInfo)
				{
					LogMessage(true, Offset.ToString(), "Offset=");
					LogMessage(true, MarkerOffset.ToString(), "MDOffset=");
					LogDataBlock(data, Offset, MarkerOffset - Offset + 4);
				}
				throw new exInvalidMarkerDWord(sError);
			}
			else
			{
				r = BuildNewResult(ap, wavelength, ap.Processing.NumberOfGatesOnChannel(0));
				ParseWaveformData(data, Offset + waveformoffset, wavelength, r);
				r.FullWaveform = fullwaveform;
				r.Status = markerdword;
			}

			
			// Relative to Offset, this skips the waveform and the 4 marker bytes.
			int offset = dmawavelength + 4;
			if(ap.isExtendedFormat == true)
			{
				int EncValue = (data[offset+3 + Offset]<<24) + (data[offset+2 + Offset]<<16) + (data[offset+1 + Offset]<<8) + data[offset + Offset];
				offset += 4;
				int HighTime = (data[offset+3 + Offset]<<24) + (data[offset+2 + Offset]<<16) + (data[offset+1 + Offset]<<8) + data[offset + Offset];
				offset += 4;
				int LowTime = (data[offset+3 + Offset]<<24) + (data[offset+2 + Offset]<<16) + (data[offset+1 + Offset]<<8) + data[offset + Offset];
				offset += 4;
				r.EncoderValue = EncValue;
				r.HighTime = HighTime;
				r.LowTime = LowTime;
			}
			else
			{
				// int.MinValue marks the fields that the non-extended format does not carry.
				r.EncoderValue = int.MinValue;
				r.HighTime = int.MinValue;
				r.LowTime = int.MinValue;
			}
			r.Followers[0].SetData((uint)data[offset+3 + Offset]<<24 |
					(uint)data[offset+2 + Offset]<<16 |
					(uint)data[offset+1 + Offset]<<8 |
					(uint)data[offset + Offset]);
			r.Followers[1].SetData((uint)data[offset+7 + Offset]<<24 |
					(uint)data[offset+6 + Offset]<<16 |
					(uint)data[offset+5 + Offset]<<8 |
					(uint)data[offset+4 + Offset]);
			r.Followers[2].SetData((uint)data[offset+11 + Offset]<<24 |
					(uint)data[offset+10 + Offset]<<16 |
					(uint)data[offset+9 + Offset]<<8 |
					(uint)data[offset+8 + Offset]);
			r.Followers[3].SetData((uint)data[offset+15 + Offset]<<24 |
					(uint)data[offset+14 + Offset]<<16 |
					(uint)data[offset+13 + Offset]<<8 |
					(uint)data[offset+12 + Offset]);

			offset += 16;
			// Times of flight are moved back by the extra samples only when they are larger.
			// Smaller values stay as read.
			if(r.Followers[0].TOF > exsamples)
				r.Followers[0].TOF -= exsamples;
			if(r.Followers[1].TOF > exsamples)
				r.Followers[1].TOF -= exsamples;
			if(r.Followers[2].TOF > exsamples)
				r.Followers[2].TOF -= exsamples;
			if(r.Followers[3].TOF > exsamples)
				r.Followers[3].TOF -= exsamples;

			int rOffset = 0;
			uint[] gr;
			HWGateResult lgr;
			ProcessingSetup ps;
			gr = new uint[5];
			lgr = new HWGateResult();
			ps = ap.Processing;
			int lastStart;
			// Gates are read in detector order, NumberOfEnabledGates for each detector, filling
			// r.Gates one after another.
			for(int i=0; i<ps.PeakDetectors.Length;i++)
			{
				for(int k=0;k<ps.PeakDetectors[i].NumberOfEnabledGates;k++)
				{
					for(int j=0;j<5;j++)
					{
						gr[j] =
							(uint)data[offset+j*4+3 + Offset] << 24 |
							(uint)data[offset+j*4+2 + Offset] << 16 |
							(uint)data[offset+j*4+1 + Offset] << 8 |
							(uint)data[offset+j*4 + Offset];
					}
					HWGateResult hwgr = new HWGateResult(gr);
					hwgr.Enabled = true;
					hwgr.Name = ps.PeakDetectors[i].Gates[k].GateName;
					byte gateChan  = ps.PeakDetectors[i].Gates[k].Channel;
					lastStart = 0;
					// The first gate starts from its reference follower: the measured time of
					// flight if found, otherwise the configured offset. Followers 2 and 4 with
					// Reference 0 add their offset to follower 1 or 3. For example, follower 1 is
					// found at 400, follower 2 is not found with offset 50, the gate offset is 20
					// and the negative delay is 10, so Start is 460.
					if(k == 0)
					{
						switch(ps.PeakDetectors[i].Reference)
						{
							case eReference.FSF1:
								if(r.Followers[0].Found)
									lastStart = r.Followers[0].TOF;
								else
									lastStart = ps.Followers[0].Offset;
								break;
							case eReference.FSF2:
								if(r.Followers[1].Found)
									lastStart = r.Followers[1].TOF;
								else if(ps.Followers[1].Reference == 0)
								{
									if(r.Followers[0].Found)
										lastStart = r.Followers[0].TOF + ps.Followers[1].Offset;
									else
										lastStart = ps.Followers[0].Offset + ps.Followers[1].Offset;
								}
								else
									lastStart = ps.Followers[1].Offset;
								break;
							case eReference.FSF3:
								if(r.Followers[2].Found)
									lastStart = r.Followers[2].TOF;
								else
									lastStart = ps.Followers[2].Offset;
								break;
							case eReference.FSF4:
								if(r.Followers[3].Found)
									lastStart = r.Followers[3].TOF;
								else if(ps.Followers[3].Reference == 0)
								{
									if(r.Followers[2].Found)
										lastStart = r.Followers[2].TOF + ps.Followers[3].Offset;
									else
										lastStart = ps.Followers[2].Offset + ps.Followers[3].Offset;
								}
								else
									lastStart = ps.Followers[3].Offset;
								break;
							default:
								lastStart = 0;
					            break;
						}
						hwgr.Start = ps.PeakDetectors[i].Gates[k].Offset + lastStart - ps.NegativeOffsetDelay;
					}
					else
					{
						// Later gates chain from the end of the previous gate. After Start 460 and
						// Length 100, a gate offset of 5 gives Start 565.
						lastStart = lgr.Start + lgr.Length;
						hwgr.Start = ps.PeakDetectors[i].Gates[k].Offset + lastStart;
					}
					hwgr.Length = ps.PeakDetectors[i].Gates[k].Length;
					hwgr.Threshold = ps.PeakDetectors[i].Gates[k].Threshold;

					if(hwgr.TOFRE > exsamples)
						hwgr.TOFRE -= exsamples;
					if(hwgr.TOFFE > exsamples)
						hwgr.TOFFE -= exsamples;
					if(hwgr.TOFPP > exsamples)
						hwgr.TOFPP -= exsamples;
					if(hwgr.TOFNP > exsamples)
						hwgr.TOFNP -= exsamples;

					// r.Gates was sized from NumberOfGatesOnChannel(0) in BuildNewResult and must
					// hold every enabled gate.
					r.Gates[rOffset++] = hwgr;
					lgr = hwgr;
					offset += 20;
				}
			}
			// With no extended format, a 204-byte waveform and 2 gates, this is 204+4+16+40 = 264.
			// That equals isDMAWaveformLength plus isDMAResultSize.
			SizeOfResult = offset;
			return r;
		}

		public virtual AcqParams_AL212 StartCollection(AcqParams_AL212 ap)
		{
			LogMessage(tsMainTrace.TraceVerbose, "", "Start Collection");

			AcqParams_AL212 ValidAP = validate(ap);
			// Acquisition and generation are disabled first. The clear bits are pulsed 1 then 0,
			// and the overrun flags are written before the parameters are programmed.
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
			if(tsMainTrace.TraceVerbose)
				LogAcqParams(ValidAP);

			// The counters are zeroed after programming, so full-waveform counting starts over
			// with each collection.
			ValidAP.ProcessedTriggers = 0;
			hardware.FPGA.TRIGCNT = 0;
			hardware.FPGA.LED1 = 1;
			hardware.FPGA.GENABLE = 1;
			hardware.FPGA.AENABLE = 1;
			// TimeSpan(50) is 50 ticks of 100 ns.
			System.Threading.Thread.Sleep(new System.TimeSpan(50));
			// The caller must pass this copy to CollectFreeRunData, because only it holds the is*
			// values.
			return ValidAP;
		}

		/// <summary>
		/// Adds up the waveform and result bytes for each trigger, plus the extra bytes for each
		/// full-waveform trigger, counting from ProcessedTriggers+1. With ProcessedTriggers 3, N 5
		/// and 4 triggers, the counts run 4 to 7, so one trigger is full.
		/// </summary>
		protected virtual int CalcDMASize(AcqParams_AL212 ap, int numTriggers)
		{
			int normalTotal = ap.isDMAWaveformLength + ap.isDMAResultSize;
			int bufferTotal = normalTotal*numTriggers;
			if(ap.FullWaveFormDownloads > 0)
			{
				int fullCount = ap.ProcessedTriggers;
				int fullEnabled = 0;
				for(int i=0;i<numTriggers;i++)
				{
					fullCount++;
					if((fullCount % ap.FullWaveFormDownloads) == 0)
						fullEnabled++;
				}
				int difference = ap.isDMAFullWaveformLength - ap.isDMAWaveformLength;
				bufferTotal += fullEnabled * difference;
			}
			return bufferTotal;
		}

		protected virtual ResultBase[] SplitData(AcqParams_AL212 ap, int numTriggers, byte[] data)
		{
			int offset = 0;
			int sizeofresult = 0;
			ResultBase[] rArray = CreateResultArray(numTriggers);
			for(int i=0;i<numTriggers;i++)
			{
				// Incremented before parsing, so the first trigger of a run is number 1.
				ap.ProcessedTriggers++;
				rArray[i] = ParseReturnData(data, offset, ap, out sizeofresult);
				offset += sizeofresult;
			}
			return rArray;
		}

		public virtual ResultBase[] CollectFreeRunData(AcqParams_AL212 ValidAP, int numTriggers)
		{
			int trignum, onboard;
			if(tsMainTrace.TraceVerbose)
			{
				trignum = (int)hardware.FPGA.TRIGCNT;
				onboard = trignum - numProcessedTriggers;
				LogMessage(tsMainTrace.TraceVerbose, string.Format("numTriggers={0}", numTriggers), "Collect Free Run Data");
				LogMessage(true, string.Format("TrigCnt={0}, numProcessedTriggers={1}, OnBoard={2}", trignum, numProcessedTriggers, onboard), "Trigger Counts");
			}


			int fileSize = CalcDMASize(ValidAP, numTriggers);
			LogMessage(tsMainTrace.TraceVerbose, string.Format("SizeofDMA={0}", fileSize), "DMA Size");
			byte[] DMAData = new byte[fileSize];
			
			// With data tracing at Verbose, the 0xAD fill shows any bytes the DMA did not write.
			if(tsDataTrace.TraceVerbose)
			{
				for(int i=0;i<fileSize;i++)
				{
					DMAData[i] = 0xAD;
				}
			}
			if(tsMainTrace.TraceVerbose)
				LogMessage(true, "\n" + hardware.FPGA.DumpRegs(true), "Register Dump Before DMA");
			// Only these two modes are triggered from software. Other modes wait for external
			// triggers during the DMA.
			if(ValidAP.TriggerMode == eTriggerMode.Software ||
				ValidAP.TriggerMode == eTriggerMode.SoftwareSMCOutDisable)
			{
				hardware.FPGA.TIMER = 500000;
				if(hardware.FPGA.PRETRIGGER == 1)
				{
					// In pretrigger mode the loop polls until ACS reads 11, and throws if TIMER
					// drops below zero first.
					while(hardware.FPGA.ACS != 11)
					{
						if(hardware.FPGA.TIMER < 0)
						{
							throw new exHardware("Timeout Waiting for PreTrigger Fill");
						}
					}
				}
				LogMessage(tsMainTrace.TraceVerbose, "", "SoftwareTrigger");
				hardware.FPGA.SWTRIG = 1;
				// With no multi-trigger count, one trigger is issued for each requested waveform,
				// 1 ms apart, because TimeSpan(10000) is 10000 ticks.
				if(ValidAP.MultiTriggerCount == 0)
				{
					for(int i=0; i<numTriggers-1; i++)
					{
						System.Threading.Thread.Sleep(new System.TimeSpan(10000));
						hardware.FPGA.SWTRIG = 1;
					}
				}
			}
			// Any DMA failure is rethrown as exDMATimeout carrying a register dump.
			try
			{
				hardware.FPGA.DoDMATransfer(DMAData);
			}
			catch
			{
				if(tsMainTrace.TraceError)
					LogMessage(true, string.Format("\n{0}\n", hardware.FPGA.DumpRegs(true)), "DMA Timeout");
				if(tsDataTrace.TraceVerbose)
				{
					LogDataBlock(DMAData, 0, DMAData.Length);
				}
				throw new exDMATimeout("\n" + hardware.FPGA.DumpRegs(true));
			}
			if(tsMainTrace.TraceVerbose)
				LogMessage(true, "\n" + hardware.FPGA.DumpRegs(true), "Register Dump After DMA");
			if(tsDataTrace.TraceVerbose)
			{
				LogDataBlock(DMAData, 0, DMAData.Length);
			}
			return SplitData(ValidAP, numTriggers, DMAData);
		}

		public virtual void StopCollection()
		{
			LogMessage(tsMainTrace.TraceVerbose, "", "Stop Collection");
			hardware.FPGA.AENABLE = 0;
			hardware.FPGA.GENABLE = 0;
			hardware.FPGA.LED1 = 0;
		}

		/// <summary>
		/// LED0 is lit during the collection, and StopCollection runs on both the success and the
		/// exception path.
		/// </summary>
		public virtual ResultBase[] CollectData(AcqParams_AL212 ap, int numTriggers)
		{
			LogMessage(tsMainTrace.TraceVerbose, string.Format("NumTrigs={0}", numTriggers), "CollectData");
			ResultBase[] r = CreateResultArray(numTriggers);
			try
			{
				hardware.FPGA.LED0 = 1;
				AcqParams_AL212 ValidAP = this.StartCollection(ap);
				r = this.CollectFreeRunData(ValidAP, numTriggers);
				this.StopCollection();
				hardware.FPGA.LED0 = 0;
			}
			catch(System.Exception e)
			{
				this.StopCollection();
				throw e;
			}
			return r;
		}

		public virtual ResultBase CollectData(AcqParams_AL212 ap)
		{
			ResultBase[] results = CollectData(ap, 1);
			return results[0];
		}

		/// <summary>
		/// The buffer is Amount bytes long.
		/// </summary>
		public virtual byte[] CollectRawData(int Amount)
		{
			byte[] data = new byte[Amount];
			CollectRawData(data, data.Length);
			return data;
		}

		/// <summary>
		/// Transfers Amount bytes with no splitting or marker checks.
		/// </summary>
		public virtual void CollectRawData(byte[] data, int Amount)
		{
			try
			{
				hardware.FPGA.DoDMATransferWithSize(data, Amount);
			}
			catch
			{
				throw new exDMATimeout("\n" + hardware.FPGA.DumpRegs(true));
			}
		}

		public void EncTriggerScanLineStart()
		{
			LogMessage(tsMainTrace.TraceVerbose, "", "EncTriggerScanLineStart");
			hardware.FPGA.ENCSLSTART = 1;
		}

		public void IssueSoftwareTrigger()
		{
			LogMessage(tsMainTrace.TraceVerbose, "", "IssueSoftwareTrigger");
			hardware.FPGA.SWTRIG = 1;
		}

		public int EncCount
		{
			get
			{
				int r = (int)hardware.FPGA.ENCCP;
				LogMessage(tsMainTrace.TraceVerbose, string.Format("{0}", r), "Read EncCount");
				return r;
			}
		}

		public void ClearEncCount()
		{
			LogMessage(tsMainTrace.TraceVerbose, "", "ClearEncCount");
			hardware.FPGA.ENCCLRCNT = 1;
		}


		/// <summary>
		/// 212 class of constants
		/// </summary>
		public class Constants_AL212
		{
			/// <summary>
			/// The numerator for the waveform count written to NUMWF.
			/// </summary>
			virtual public int AmountOfMemory
			{
				get
				{
					return 524288;
				}
			}

			/// <summary>
			/// The start sample that divides pretrigger buffering from post-trigger delay in
			/// ProgramAcqSection.
			/// </summary>
			virtual public int PrePostBoundary_AR
			{
				get
				{
					return 130;
				}
			}

			/// <summary>
			/// Added to the acquisition length written to ACQLEN.
			/// </summary>
			virtual public int ALengthCorrection_AR
			{
				get
				{
					return -2;
				}
			}

			virtual public int WFLengthCorrection_SR
			{
				get
				{
					return 0;
				}
			}

			/// <summary>
			/// Used with SamplesPerDWord to round the DMA waveform sizes up.
			/// </summary>
			virtual public int NumBytesPerSample
			{
				get
				{
					return 2;
				}
			}

			virtual public int SamplesPerDWord
			{
				get
				{
					return 2;
				}
			}

			/// <summary>
			/// The block size used for the pretrigger, postdelay and acquisition block counts.
			/// </summary>
			virtual public int BlockSize
			{
				get
				{
					return 128;
				}
			}

			/// <summary>
			/// CalculateISvars adds this per-mode correction after scaling it by y/x. Any mode not
			/// listed, such as Undefined, throws.
			/// </summary>
			virtual public int AcqOffsetCorrection_AR(eTriggerMode mode)
			{
				switch(mode)
				{
					case eTriggerMode.Software:
						return -3;
					case eTriggerMode.ManualSoftware:
						return -3;
					case eTriggerMode.SoftwareSMCOutDisable:
						return -3;
					case eTriggerMode.SMC:
						return -17;
					case eTriggerMode.SMC_Sync:
						return -2;
					case eTriggerMode.BNC:
						return -23;
					case eTriggerMode.BNC_Sync:
						return -2;
					case eTriggerMode.Encoder:
						return 0;
					case eTriggerMode.Threshold:
						return -20;
					case eTriggerMode.BNC_QTRIGtoSMC:
						return -2;
					// The modes that ProgramAcqParams programs without a correction of their own
					// get none, as in the AL8XG and AL8xGT tables.
					case eTriggerMode.BNC_wSMC_Enable:
					case eTriggerMode.Advanced:
						return 0;
					default:
						throw new exHardware("<AcqOffsetCorrection> Invalid Trigger Mode");
				}
			}

			/// <summary>
			/// Only interpolation factor 1 is accepted here. Because CalculateISvars calls this
			/// first, other factors throw before ProgramAcqSection runs.
			/// </summary>
			virtual public int IntOffset_AR(int IntFactor)
			{
				switch(IntFactor)
				{
					case 1:
						return 0;
				}
				throw new exHardware("<IntOffset_AR> Invalid IntFactor");
			}

			virtual public int ILengthCorrection_SR(int IntFactor)
			{
				switch(IntFactor)
				{
					case 1:
						return 0;
				}
				throw new exHardware("<ILengthCorrection_SR> Invalid IntFactor");
			}

			virtual public int ILengthCorrection2_SR(int IntFactor)
			{
				switch(IntFactor)
				{
					case 1:
						return 0;
				}
				throw new exHardware("<ILengthCorrection2_SR> Invalid IntFactor");
			}
		}
	}
}
