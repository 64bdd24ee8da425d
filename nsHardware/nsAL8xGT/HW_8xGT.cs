using System;
using System.Threading;

using nsNorriRix.nsHardware.SupportHW;
using nsNorriRix.nsHardware.nsAL8XG;

namespace nsNorriRix.nsHardware.nsAL8xGT
{
	/// <summary>
	/// Summary description for HW_8xGT.
	/// </summary>

 	[Serializable]
	public class HW_8xGT
	{
		public EEPROM_24xx64 userEEPROM;
		public FPGA_8xGT     FPGA;
		public DACS_8xGT     dacs;
		public TestADConverters testads;     

		public long     AmountOfMemory;
		public ADC08D1500   ADChip;
		public Calibration_Data cal;
		public ADM1032 TempMonitorFPGA; 
		public ADM1032 TempMonitorADC;
		public ALFeatureMap Features;
		public eBoardStyle boardStyle;
		         
		public HW_8xGT(long BoardNumber): this(BoardNumber, true, false)
		{
		}

		public bool DemuxAlignedOK =false;
		/// <summary>
		/// Bring-up order matters: control bits, EEPROM and features, PLL speed select, PLL
		/// programming, DACs at mid-scale and settled, memory with amplifiers disabled, then
		/// converter calibration.
		/// </summary>
		public HW_8xGT(long BoardNumber, bool LoadRBF, bool HighSpeed) 
		{
			
			try
			{
				CreateFPGA(BoardNumber, LoadRBF, HighSpeed);

				boardStyle = FPGA.boardStyle;

				FPGA.PLLFLIP      = (uint) 1 ;
				FPGA.ENCHIDIR     =0;
				FPGA.ENCLOWDIR    =0;
				FPGA.TESTPOWER    =0;
				FPGA.ENCPOWER     =0;
				FPGA.INTERLEAVEW  =0;
				FPGA.CALIBRATE    =0;
				FPGA.ADPOWER      =0;
				FPGA.AMPDISABLE   =0;
				FPGA.LED1         =LedColors.Black;
				FPGA.LED2         =LedColors.Black;
				FPGA.LED3         =LedColors.Black;
				FPGA.LED4         =LedColors.Black;
				FPGA.BNC50OHMS    =0;
				FPGA.BNCOUTPUT    =0;
				FPGA.USER_WP      =1;
				FPGA.EEPRE        =0;
				FPGA.CLOCK50OHMS  =0;
				FPGA.CLOCKMODE    =0;
				FPGA.ADCLOCKEN    =1;
				FPGA.PLLCHIPENABLE =0;
				FPGA.IOENABLE      =1;
				FPGA.SELECT_3G    =1;
				// The enable line is driven low earlier in this block and brought high again here,
				// after SELECT_3G is set.
				FPGA.PLLCHIPENABLE =1;

				try
				{
					FPGA.REFENABLE = 1;
					FPGA.PCR_OVERTEMP  = 1;
					userEEPROM = new EEPROM_24xx64(FPGA.i2c_1);
					cal = new Calibration_Data(userEEPROM);
					Features = new ALFeatureMap(userEEPROM.Data);
					//Get PCI Bus Revision & Compensate for an error in the EPROMing Process.
					int BusRev = FPGA.BoardRevision;
					// Revisions above 250 are stored as 0 so the byte written to PCBREV stays
					// meaningful.
					if(BusRev > 250)
						BusRev = 0;
					//Store the PCB revision into the FPGA.
					FPGA.PCBREV = (byte)BusRev;
					TempMonitorFPGA = new ADM1032(FPGA.i2c_3,152);
					TempMonitorADC = new ADM1032(FPGA.i2c_1,152);
					if(boardStyle == eBoardStyle.Calvaza)
					{
						if(Features.ValidFearuteMap)
						{
							if(HighSpeed)
							{
								if(Features.PLL15 == false)
								{
									throw new exHardware("This board does not support a 1.5 GHz PLL");
								}
							}
							else
							{
								// If board is not a high speed board
								if(Features.PLL10 == false)
								{
									throw new exHardware("This board does not support a 1.0 GHz PLL");
								}
							}
							// The chip is disabled around the SELECT_3G change and re-enabled
							// afterwards; every branch keeps this order.
							FPGA.PLLCHIPENABLE = 0;// Turn Chip Off.
							FPGA.SELECT_3G = HighSpeed?(byte)1:(byte)0;// Select Speed.
							FPGA.PLLCHIPENABLE = 1; // Turn Chip Back On
						}
						else // For Old Boards with no valid feature maps.
						{
							FPGA.PLLCHIPENABLE = 0;// Turn Chip Off.
							FPGA.SELECT_3G = HighSpeed?(byte)1:(byte)0;// Select Speed.
							FPGA.PLLCHIPENABLE = 1; // Turn Chip Back On
						}
					}
					else // Digitizer 500 speed.
					{
						FPGA.PLLCHIPENABLE = 0;// Turn Chip Off.
						FPGA.SELECT_3G =(byte) 0;// Select Speed.
						FPGA.PLLCHIPENABLE = 1; // Turn Chip Back On
					}
	  
					// SW_HW_ProgramPLLLoop
					// Programm PLL and Loop while verifing PLL lock.
					ProgrammPLLLoop(boardStyle);

					// Create Adconverter Object.
					ADChip = new ADC08D1500(FPGA._ADSERIAL, FPGA._ADBUSY);

					// Create DACs
					dacs = new DACS_8xGT(FPGA.i2c_1, ADChip);

					// Store default value for All dacs.
					for(byte DACChan = (byte)0; DACChan < (byte)8; DACChan++)
					{
						// A channel whose DAC throws is skipped so the rest still get their
						// mid-scale value.
						try 
						{
							int MidScale =( dacs.MaxValue(DACChan) + dacs.MinValue(DACChan))/2;
							dacs.SetDAC(DACChan,(ushort)MidScale);
						}
						catch
						{

						}
					}

					dacs.WaitForDACSettle();

					// Create Test A/Ds
					testads = new TestADConverters(FPGA.i2c_1);

					FPGA.A_OFFSET = 4;  // 0.5 Volt offset.
					FPGA.B_OFFSET = 0;

					// This is to make sure Board is protected during memory setup.
					FPGA.AMPDISABLE = 1; 
					SetupMemory();

					ADChip.DCS = 1;
					ADChip.DCP = 0;
					ADChip.nDE = 1;
					ADChip.OV  = 1;
					ADChip.OE  = 1;
					ADChip.DES = 0;

					CalibrateAD();
					FPGA.ENCPOWER = 1;
				}
				catch(System.Exception e)
				{
					FPGA.LED1 = LedColors.Red;
					// Marks the failure on LED1 before passing the exception up.
					throw e;
				}
			}
			catch(System.Exception e)
			{
				throw e;
			}
		}

		protected virtual void CreateFPGA(long BoardNumber, bool LoadRBF, bool HighSpeed)
		{
			FPGA = new FPGA_8xGT(BoardNumber, LoadRBF, HighSpeed);
		}

		/// <summary>
		/// The first two words go out before the 5 ms pause; the final word depends on board style
		/// and, for Calvaza, on SELECT_3G, so SELECT_3G must be set before this runs.
		/// </summary>
		protected void ProgramPLL(eBoardStyle BoardStyle)
		{
			// Now Set PLL And other Clocks
			FPGA.PLLD = 0x040029;
			FPGA.PLLD = 0x003128;
			Thread.Sleep(5);

			if(BoardStyle == eBoardStyle.Calvaza)
			{
				if(FPGA.SELECT_3G == 0) //1.0Gsaps
				{
					FPGA.PLLD = 0xC0FA02;
				}
				else // 1.5Gsaps
				{
					FPGA.PLLD = 0x017702;
				}
			}
			else if(BoardStyle == eBoardStyle.D500)
			{
				FPGA.PLLD = 0xC07D02;
			}
		}

		public void SetupMemory()
		{
			// Only one Type of Memory Setup.
			Normal8xGMemorySetup();
		}
		
		/// <summary>
		/// Programs, polls PLLSTATUS until lock, the timer expiring or 50000 reads, and programs
		/// again; if no lock was seen, it programs and polls once more. If that still gives no
		/// lock, it throws exPLLLock.
		/// </summary>
		protected virtual void ProgrammPLLLoop(eBoardStyle BoardStyle)
		{
			ProgramPLL(BoardStyle);
			
			// Read PP To clear out any errors.
			int cnt = 0;
			int MaxLoops = 50000;
			FPGA.TIMER = 500000;//Check PLL Lock after 500 ms.
			bool PLLLocked = false;
			for(;(PLLLocked == false )&& (FPGA.TIMER >  -1 )&& cnt < MaxLoops  ;cnt++)
			{
				PLLLocked = (FPGA.PLLSTATUS == (byte)1);
			}

			ProgramPLL(BoardStyle);
			// THe doc says to check for lock after Phase staement.
			if(PLLLocked == false) 
			{
				ProgramPLL(BoardStyle);

				// Add CHeck for PLL Lock and retry.
				cnt = 0;
				MaxLoops = 50000;
				FPGA.TIMER = 500000;//Check PLL Lock after 500 ms.
				PLLLocked = false;
				for(;(PLLLocked == false )&& (FPGA.TIMER >  -1 )&& cnt < MaxLoops  ;cnt++)
				{
					PLLLocked = (FPGA.PLLSTATUS == (byte)1);
				}
				if(PLLLocked == false)
				{
					throw new exPLLLock();

				}
			}
		}

		protected virtual bool CheckCustomerNumber()
		{
			return true;
		}

		public void WaitForDACSettle()
		{
			dacs.WaitForDACSettle();
		}

		/// <summary>
		/// Busy-waits until the FPGA timer drops below zero; there is no loop cap, so it relies on
		/// the timer running.
		/// </summary>
		public void HWWait(int delay)
		{
			FPGA.TIMER = delay;
			do
			{
			}
			while(FPGA.TIMER > -1);
		}

		protected virtual void Normal8xGMemorySetup()
		{
			// Program RAM NOW That we have waited for he DAC properly.

			// Create the Two SPD Prom Classes
			EEPROM_24xx02 SPD0;// This is the prom on chanel 0.
			EEPROM_24xx02 SPD1;// This is the prom on chanel 1.

			try 
			{
				SPD0 = new EEPROM_24xx02(FPGA.i2c_3, 160);
			}
			catch
			{
				throw new exHardware("<HW_8xGT> Could not find Memory Module Number 0");
			}

			try 
			{
				SPD1 = new EEPROM_24xx02(FPGA.i2c_3, 162);
			}
			catch
			{
				throw new exHardware("<HW_8xGT> Could not find Memory Module Number 1");
			}

			// Verify That the Module is programmed if not report problem.
			if(SPD0.Data[255] == 0xFF)
			{
				throw new exHardware("<HW_8xGT> Invalid Memory Module 0.");
			}

			if(SPD0.Data[255] > 2)
			{
				throw new exHardware("<HW_8xGT> Memory Module 0 requires an updated software driver version.\n Version Type is " + SPD0.Data[255]);
			}

			// Verify That the Module is programmed if not report problem.
			if(SPD1.Data[255] == 0xFF) 
			{
				throw new exHardware("<HW_8xGT> Invalid Memory Module 1.");
			}

			if(SPD1.Data[255] > 2)
			{
				throw new exHardware("<HW_8xGT> Memory Module 1 requires an updated software driver version.\n Version Type is " + SPD1.Data[255]);
			}


			// Direct memory access for position 254  
			byte MemoryType = SPD0.Data[254];  // both shoud be the same!!!
			byte Memory1Type = SPD1.Data[254]; // both shoud be the same!!!
			// Both modules must report the same type byte, since the FPGA is given one memory
			// type.
			if(MemoryType != Memory1Type) 
			{
				throw new exMemorySPD("<HW_8xGT> Memory Modules Must be the Same Type.");
			}
			FPGA.MEMORYEN = 0;
			FPGA.MEMORY = MemoryType;
			int cnt = 0;
			int MaxLoops = 50000;
			FPGA.PCR_MRESET = 0;   // If there was a memory here reset it!!!
			cnt = 0;
			// The delay loop ends on the timer or after MaxLoops reads, whichever comes first.
			FPGA.TIMER = MaxLoops; // Wait for 10 ms Minimum for VCC to Stabilize.
			for(;FPGA.TIMER > -1 && cnt < MaxLoops ;cnt ++);
			FPGA.MEMORYEN = 1;
			cnt = 0;
			// Waits for MEMORYREADY up to MaxLoops reads; if it never goes high, setup carries on.
			for(;(FPGA.MEMORYREADY == 0 )&& (cnt < MaxLoops);cnt++);

				long sizeBits;

				// SPD byte 31 selects bits per chip; any other value throws exMemorySPD.
				switch(SPD0.Data[31])
				{
					case (byte)1:
						sizeBits = 1073741824L; // How many bits are in chip!!!
						break;
					case (byte)2:
						sizeBits = 2147483648L; // How many bits are in chip!!!
						break;
					case (byte)4:
						sizeBits = 16777216L; // How many bits are in chip!!!
						break;
					case (byte)8:
						sizeBits = 33554432L; // How many bits are in chip!!!
						break;
					case (byte)16:
						sizeBits = 67108864L; // How many bits are in chip!!!
						break;
					case (byte)32:
						sizeBits = 134217728L; // How many bits are in chip!!!
						break;
					case (byte)64:
						sizeBits = 268435456L; // How many bits are in chip!!!
						break;
					case (byte)128:
						sizeBits = 536870912L; // How many bits are in chip!!!
						break;
					default:
						throw new exMemorySPD("<HW_8xGT> Invalid Module Size Detected");
				}

				// Is Dual Bank


				if((SPD0.Data[5] & 0x01) == 0x01)
				{
					sizeBits *= 2L;
				}

				// Doubled for the two modules; e.g. byte 31 = 64 with bit 0 of byte 5 set gives
				// 268435456 * 2 * 2 = 1073741824.
				AmountOfMemory = sizeBits * 2L;
		}

		/// <summary>
		/// Temporarily clears DES, centres the fine offset and gain DACs, runs the converter
		/// calibration with memory disabled, then resets the receive and memory PLLs before turning
		/// memory back on and restoring DES.
		/// </summary>
		public void CalibrateAD()
		{

			byte OldDES = (byte)ADChip.DES;
			ADChip.DES = 0;
			// Initialize Offsets to mid-range of values.
			int rangeOffset = dacs.MaxValue("A_FINEOFFSET") - dacs.MinValue("A_FINEOFFSET");
			int rangeGain = dacs.MaxValue("A_FINEGAIN") - dacs.MinValue("A_FINEGAIN");

			dacs["A_FINEOFFSET"] = (ushort)(rangeOffset/2);
			dacs["B_FINEOFFSET"] = (ushort)(rangeOffset/2);
			dacs["B_FINEGAIN"]   = (ushort)(rangeGain/2);
			dacs["A_FINEGAIN"]   = (ushort)(rangeGain/2);

			FPGA.MEMORYEN = 0;
			FPGA.CALCOMMAND = 1;	// Start Cal Process
			FPGA.TIMER = 50000;	// about 50 ms.
			for(int cnt = 0;(FPGA.TIMER > -1) && (cnt < 100000) && (FPGA.CALCOMMAND == 1);cnt++);
			// Throws if CALCOMMAND has not cleared once the timer or the 100000-read cap runs out.
			if(FPGA.CALCOMMAND == 1)
			{
				throw new exHardware("<CalibrateAD>ADC08D1500 did not Return from Calibration before Timeout");
			}
			FPGA.RXPLLRST  = 1; // Toggle Rx RST PLL because it can fail
			FPGA.RXPLLRST  = 0;
			FPGA.MEMPLLRST = 1;
			FPGA.MEMPLLRST = 0;
			FPGA.MEMORYEN = 1; // Enable Memory Controller
			ADChip.DES = OldDES;
		}

	}

}
