/*
 * Brings up one 4108 board and provides helpers for its test A/D, PLL, timer waits, gain
 * correction and DACs. The constructor runs a fixed sequence: the virtual CreateFPGA builds the
 * FPGA object, whose I2C bus feeds the EEPROM and feature map, then the customer check,
 * board-revision fixup, DAC creation, PLL programming and encoder power-on. The nested DACS_4108
 * maps 25 global DAC channels onto five devices, and both of its indexers route through SetDAC and
 * ReadDAC. Waits on the FPGA are busy polls of its registers, while DAC settling uses
 * Thread.Sleep.
 */
using System;
using System.Threading;
using nsNorriRix.nsDebug;

using nsNorriRix.nsHardware.SupportHW;

namespace nsNorriRix.nsHardware.nsAL4108
{
	/// <summary>
	/// Summary description for HW_4108.
	/// </summary>
	[Serializable] 
	public class HW_4108
	{
		#region "Public Class Variables"
		public EEPROM_24xx64	userEEPROM;
		public DACS_4108		dacs;
		public FPGA_4108		FPGA;
		public ALFeatureMap		featureMap;
		#endregion

		public HW_4108(long BoardNumber):this(BoardNumber,true)
		{
		}

		/// <summary>
		/// Each step depends on the one before it: the EEPROM needs FPGA.i2c, the feature map reads
		/// the EEPROM data, and the DACs need the FPGA's I2C bus and DAC registers, so CreateFPGA
		/// must run first. Any failure throws out of the constructor.
		/// </summary>
		public HW_4108(long BoardNumber,bool LoadRBF)
		{
			try
			{
				// create the FPGA class	
				CreateFPGA(BoardNumber,LoadRBF);

				// create the EEPROM class
				userEEPROM	= new EEPROM_24xx64(FPGA.i2c);

				// create the feature map class
				featureMap	= new ALFeatureMap(userEEPROM.Data);

				// test customer number
				if(!CheckCustomerNumber())
				{
					throw new exHardware("The Customer Number is invalid for this Board.");//NON-NLS
				}

				// create the DAC
				int BoardRevision = FPGA.BoardRevision;
				// A revision above 250 is treated as unprogrammed; for example, a raw 255 becomes
				// 1, and that corrected value is written back to PCBREV and passed to the DACs.
				if(BoardRevision > 250)	// if we have no PCB revision
				{
					BoardRevision = 1;	// assume rev 1
				}
				FPGA.PCBREV = (byte)BoardRevision;
				// Building DACS_4108 also powers up all five DAC devices.
				dacs = new DACS_4108(FPGA.i2c,FPGA.RegDac1,FPGA.RegDac2,FPGA.RegDac3,BoardRevision);
			
				// Program the PLL
				ProgramPLL();

				// enable the encoder power
				FPGA.ENCPOWER = 1;
			}
			catch(Exception e)
			{
				throw e;
			}
		}

		/// <summary>
		/// Called from the base constructor before any derived constructor body runs; an override
		/// must set FPGA, since every later step reads it.
		/// </summary>
		protected virtual void CreateFPGA(long BoardNumber,bool LoadRBF)
		{
			FPGA = new FPGA_4108(BoardNumber,LoadRBF);
		}

		/// <summary>
		/// The base accepts every board; a false return makes the constructor throw exHardware.
		/// </summary>
		protected virtual bool CheckCustomerNumber()
		{
			return true;
		}

		/// <summary>
		/// Selects a test A/D channel (0 to 15), waits out any conversion in progress, writes the
		/// channel again to start a new conversion, waits again, then converts the raw count with a
		/// per-channel mV/bit factor plus a 2.048 offset.
		/// </summary>
		public double ReadTestAD(int channel)
		{
			// Channels 14 and 15 have factor 0, so they always return 2.048.
			double[] ADResFactor	= { 11.2, 11.2, 1.665, 1, 1, 1, 1.665, 4.65, 1, 1.665, 1.665, 2.458, 1.35, 1.665, 0, 0 }; // factor is mV/bit
			double result;
			
			// GetHashCode on an enum yields its underlying value, so this compares the raw
			// revision number; the table is rebuilt on each call, so the Rev A override never
			// carries over.
			if(FPGA.BoardRevision == eBOARD_REVISION.AL4108_RevA.GetHashCode())
			{
				ADResFactor[13]	= 1.142;	// set scale for Rev A
			}

			if(channel > 15)
			{
				throw new exHardware("Invalid Test A/D Channel Number");//NON-NLS
			}
			FPGA.ADCSEL = (byte)channel;
			int intCounts = 0;
			// wait for conversion complete
			while(FPGA.ADCBUSY == 1)
			{
				intCounts++;
				// Each wait gives up with exHardware after more than 1,000,000 polls, which is a
				// count rather than a fixed time.
				if(intCounts > 1000000)
				{
				    throw new exHardware("Timeout Waiting for Test A/D");//NON-NLS
				}
			}
			// trigger conversion by writing channel a second time
			FPGA.ADCSEL = (byte)channel;
			// wait for new A/D reading
			intCounts = 0;
			while(FPGA.ADCBUSY == 1)
			{
				intCounts++;
				if(intCounts > 1000000)
				{
					throw new exHardware("Timeout Waiting for Test A/D");//NON-NLS
				}
			}

			// Example: channel 2 with ADCDATA 100 gives 100 * 1.665 / 1000 + 2.048 = 2.2145.
			result = FPGA.ADCDATA*(ADResFactor[channel]/1000)+2.048;

			return result;
		}

		/// <summary>
		/// Shifts the low 24 bits of data out most significant bit first on PLLSD, clocking each
		/// bit with PLLSC high then low, then pulses PLLCILE to latch the word; higher bits are
		/// ignored.
		/// </summary>
		protected void pll_set(long data)
		{
			FPGA.PLLCILE = 0; // T1
			FPGA.PLLSC   = 0; // T2
			for (int bit = 23; bit >= 0; bit--) 
			{
				FPGA.PLLSD = (byte)((data >> bit) & 0x01); // T3
				FPGA.PLLSC = 1;                            // T4
				FPGA.PLLSC = 0;                            // T5..T7
			}
			FPGA.PLLCILE = 1; // T8
			FPGA.PLLCILE = 0; // T9
		}

		/// <summary>
		/// Order matters: the first two writes are each followed by a PLLSTATUS check that confirms
		/// the PLL responds, and lock is polled only after all configuration words, including the
		/// revision-dependent R counter word, are sent.
		/// </summary>
		protected void ProgramPLL()
		{
			// load A counter and prescaler
			pll_set(50L);		   
   
			// read back A counter to check if PLL can be addressed
			if (FPGA.PLLSTATUS!=1)
			{
				throw new exHardware("Communications with the PLL could not be established");//NON-NLS
			}

			// load N counter
			pll_set(114L);
   
			// read back N counter (ILOAD=1)
			if (FPGA.PLLSTATUS!=0)
			{
				throw new exHardware("Communications with the PLL could not be established");//NON-NLS
			}
   
			// configure lock detect and power down
			pll_set(26L);
			pll_set(147L);
			pll_set(1048616L);

			// set R counter
			if(FPGA.AssemblyRevision == 9 || FPGA.AssemblyRevision == 10) // normal R counter load for variable samplerate PLL
			{
				pll_set(6401L); //normal R counter load
			}
			else // boost the PLL reference clock (YC3)
			{
				pll_set(25601L); //boost PLL reference clock by 4x (40MHz)
			}
			//wait for PLL to lock
			int count=0;
			int maxcount=50000;
			FPGA.TIMER = 500000; // set a large timeout period
			bool lockstatus = false;
			// The loop ends on lock, on the FPGA timer going negative, or after 50,000 polls,
			// whichever comes first; only a missing lock throws exPLLLock.
			while(lockstatus==false && (FPGA.TIMER > -1) && (count < maxcount))
			{
				lockstatus = (FPGA.PLLSTATUS==1);
				count++;
			}

			if (lockstatus==false)
			{
				throw new exPLLLock();
			}

		}

		public void WaitForDACSettle()
		{
			dacs.WaitForDACSettle();
		}

		/// <summary>
		/// Spins on the calling thread until the FPGA timer loaded with delay drops below zero,
		/// with no poll limit.
		/// </summary>
		public void HWWait(int delay)
		{
			// FPGA has 1uS ticks we need this time in units of 10uS or 10000 nSec
			FPGA.TIMER = delay;
			do
			{}
			while(FPGA.TIMER>-1);
		}

		/// <summary>
		/// Treats the VGA chain as a lag whose level S_prev moves 1/GainFactor of the way toward
		/// each written value, and overdrives each step so that level lands on the requested gain.
		/// Results are clamped to 0 to 255; the extra last slot repeats the final requested gain
		/// uncorrected, and empty Gains yields a single 0.
		/// </summary>
		public short[] CorrectedGains(short InitialGain,short[] Gains)
		{
			// this function takes the gains dictated in the protocol along with the initial coarse gain and
			// corrects them for the non-linearities of the VGA chain

			double GainFactor = 10.5;

			short maxGainVal = 255;
			short minGainVal = 0;

			double S_prev;
			short[] Corrected = new short[Gains.Length+1];

			S_prev = (double)InitialGain;
			for(int i=0;i<Gains.Length;i++)
			{
				// Example: InitialGain 100 and Gains[0] 110 give 10 * 10.5 + 100 + 0.5 = 205.5,
				// truncated to 205; S_prev then becomes 100 + 105 / 10.5 = 110.
				Corrected[i] = (short)(((double)Gains[i]-S_prev)*GainFactor+S_prev+0.5);
				if(Corrected[i] > maxGainVal)
				{
					// When clamped, the level falls short: Gains[0] 200 from 100 computes 1150,
					// clamps to 255, and S_prev only reaches about 114.76, so the next step starts
					// from there.
					Corrected[i] = maxGainVal;
				}
				if(Corrected[i] < minGainVal)
				{
					Corrected[i] = minGainVal;
				}
				
				S_prev += (Corrected[i]-S_prev)/GainFactor;
			}
			// write dac value for last sample point again
			if(Gains.Length > 0)
			{
				Corrected[Gains.Length] = Gains[Gains.Length-1];
			}
			return Corrected;
		}

		/// <summary>
		/// Owns five DAC devices and maps global channels 0 to 24 onto them: 0 to 7 and 8 to 15 go
		/// to the first two (eight each), 16 to 19 and 20 to 23 go to the next two (four each), and
		/// 24 goes to the last one alone.
		/// </summary>
		[Serializable] 
		public class DACS_4108
		{
			private IDAC[]	adacs;
			private int		BoardRevision;

			public DACS_4108(II2C i2c,IRegDAC RegDac1,IRegDAC RegDac2,IRegDAC RegDac3,int board_rev)
			{
				// This array order defines the channel mapping used by MaxValue, MinValue, SetDAC
				// and ReadDAC, so it cannot change without changing them.
				adacs = new IDAC[5];
				adacs[0] = new Max5306(ref RegDac1);
				adacs[1] = new Max5306(ref RegDac2);
				adacs[2] = new Max5841(ref i2c,0xB8);
				adacs[3] = new Max5841(ref i2c,0xBA);
				adacs[4] = new Max504(ref RegDac3);
				BoardRevision = board_rev;

				foreach(IDAC dac in adacs){dac.PowerUp();}
			}

			/// <summary>
			/// Waits once for the longest pending settle time among all DACs and zeroes each one,
			/// so a second call with no new writes returns without sleeping. TimeSpan ticks are 100
			/// ns, so 10 * SettleTime ticks is SettleTime microseconds; for example, 50 gives 500
			/// ticks, or 50 µs.
			/// </summary>
			public void WaitForDACSettle()
			{
				int SettleTime = 0;

				foreach(IDAC dac in adacs)
				{
					if(dac.SettleTime > SettleTime)
					{
						SettleTime = dac.SettleTime;
					}
					dac.SettleTime = 0;
				}

				if(SettleTime > 0) // don't bother if we don't have to wait
				{
					// need to wait 10* SettleTime
					TimeSpan ts = new TimeSpan(10*SettleTime);
					Thread.Sleep(ts);
				}
			}

			/// <summary>
			/// Channels above 24 throw exInvalidChannel; the limit comes from the whole device, so
			/// all channels on one device share it.
			/// </summary>
			public int MaxValue(byte chan)
			{
				if(chan > 24)
				{
					throw new exInvalidChannel(chan);
				}
				byte indx = 0;
				if(chan < 8)
				{
					indx = 0;
				}
				else if(chan < 16)
				{
					indx = 1;
				}
				else if(chan < 20)
				{
					indx = 2;
				}
				else if(chan < 24)
				{
					indx = 3;
				}
				else
				{
					indx = 4;
				}
				return adacs[indx].MaxValue;
			}

			public int MinValue(byte chan)
			{
				if(chan > 24)
				{
					throw new exInvalidChannel(chan);
				}
				byte indx = 0;
				if(chan < 8)
				{
					indx = 0;
				}
				else if(chan < 16)
				{
					indx = 1;
				}
				else if(chan < 20)
				{
					indx = 2;
				}
				else if(chan < 24)
				{
					indx = 3;
				}
				else
				{
					indx = 4;
				}
				return adacs[indx].MinValue;
			}

			public void SetDAC(byte chan, ushort value)
			{
				if(chan > 24)
				{
					throw new exInvalidChannel(chan);
				}
				// Example: chan 18 goes to the third device (index 2) as local channel 18 % 4 = 2,
				// and chan 24 goes to the last device as channel 0.
				byte indx = 0;
				byte ch = 0;
				if(chan < 8)
				{
					indx = 0;
					ch = (byte)(chan % 8);
				}
				else if(chan < 16)
				{
					indx = 1;
					ch = (byte)(chan % 8);
				}
				else if(chan < 20)
				{
					indx = 2;
					ch = (byte)(chan % 4);
				}
				else if(chan < 24)
				{
					indx = 3;
					ch = (byte)(chan % 4);
				}
				else
				{
					indx = 4;
					ch = 0;
				}
				adacs[indx][ch] = value;
			}

			public ushort ReadDAC(byte chan)
			{
				if(chan > 24)
				{
					throw new exInvalidChannel(chan);
				}
				byte indx = 0;
				byte ch = 0;
				if(chan < 8)
				{
					indx = 0;
					ch = (byte)(chan % 8);
				}
				else if(chan < 16)
				{
					indx = 1;
					ch = (byte)(chan % 8);
				}
				else if(chan < 20)
				{
					indx = 2;
					ch = (byte)(chan % 4);
				}
				else if(chan < 24)
				{
					indx = 3;
					ch = (byte)(chan % 4);
				}
				else
				{
					indx = 4;
					ch = 0;
				}
				return adacs[indx][ch];
			}

			
			/// <summary>
			/// this is to retrieve DAC values for A,B,C,D
			/// </summary>
            public ushort this[string sindex]
            {
                // Unknown names read as 0xFFFF, and writes to them are ignored without error.
                get
                {
                    ushort ReturnValue;

                    switch(sindex)
                    {
                        case "A_InputOffset":	ReturnValue = ReadDAC(0); break;
                        case "A_VideoBalance":	ReturnValue = ReadDAC(1); break;
                        case "A_ADOffset":		ReturnValue = ReadDAC(2); break;
                        case "A_ThresholdTrigRef":ReturnValue = ReadDAC(3); break;
                        case "B_InputOffset":	ReturnValue = ReadDAC(4); break;
                        case "B_VideoBalance":	ReturnValue = ReadDAC(5); break;
                        case "B_ADOffset":		ReturnValue = ReadDAC(6); break;
                        case "B_ThresholdTrigRef":ReturnValue = ReadDAC(7); break;
                        case "C_InputOffset":	ReturnValue = ReadDAC(8); break;
                        case "C_VideoBalance":	ReturnValue = ReadDAC(9); break;
                        case "C_ADOffset":		ReturnValue = ReadDAC(10); break;
                        case "C_ThresholdTrigRef":ReturnValue = ReadDAC(11); break;
                        case "D_InputOffset":	ReturnValue = ReadDAC(12); break;
                        case "D_VideoBalance":	ReturnValue = ReadDAC(13); break;
                        case "D_ADOffset":		ReturnValue = ReadDAC(14); break;
                        case "D_ThresholdTrigRef":ReturnValue = ReadDAC(15); break;
                        // On Rev A boards BNCTriggerRef shares channel 15 with D_ThresholdTrigRef,
                        // so writing one changes the other; later revisions use channel 24.
                        case "BNCTriggerRef":	if(BoardRevision == eBOARD_REVISION.AL4108_RevA.GetHashCode())
												{
													ReturnValue = ReadDAC(15);
												}
												else
												{
													ReturnValue = ReadDAC(24);
												}
												break;
                        // ClockSkew channels run in reverse, D at 16 through A at 19, unlike the
                        // FineGain block, which runs A at 20 through D at 23.
                        case "D_ClockSkew":		ReturnValue = ReadDAC(16); break;
                        case "C_ClockSkew":		ReturnValue = ReadDAC(17); break;
                        case "B_ClockSkew":		ReturnValue = ReadDAC(18); break;
                        case "A_ClockSkew":		ReturnValue = ReadDAC(19); break;
                        case "A_FineGain":		ReturnValue = ReadDAC(20); break;
                        case "B_FineGain":		ReturnValue = ReadDAC(21); break;
                        case "C_FineGain":		ReturnValue = ReadDAC(22); break;
                        case "D_FineGain":		ReturnValue = ReadDAC(23); break;
                        default:		    ReturnValue = 0xFFFF; break;
                    }
                    return ReturnValue;
                }
                set
                {
                    switch (sindex)
                    {
                        case "A_InputOffset":	SetDAC(0, value); break;
                        case "A_VideoBalance":	SetDAC(1, value); break;
                        case "A_ADOffset":		SetDAC(2, value); break;
                        case "A_ThresholdTrigRef":SetDAC(3, value); break;
                        case "B_InputOffset":	SetDAC(4, value); break;
                        case "B_VideoBalance":	SetDAC(5, value); break;
                        case "B_ADOffset":		SetDAC(6, value); break;
                        case "B_ThresholdTrigRef":SetDAC(7, value); break;
                        case "C_InputOffset":	SetDAC(8, value); break;
                        case "C_VideoBalance":	SetDAC(9, value); break;
                        case "C_ADOffset":		SetDAC(10, value); break;
                        case "C_ThresholdTrigRef":SetDAC(11, value); break;
                        case "D_InputOffset":	SetDAC(12, value); break;
                        case "D_VideoBalance":	SetDAC(13, value); break;
                        case "D_ADOffset":		SetDAC(14, value); break;
                        case "D_ThresholdTrigRef":SetDAC(15, value); break;
                        case "BNCTriggerRef":	if(BoardRevision == eBOARD_REVISION.AL4108_RevA.GetHashCode())
												{
													SetDAC(15, value);
												}
												else
												{
													SetDAC(24, value);
												}
												break;
                        case "D_ClockSkew":		SetDAC(16, value); break;
                        case "C_ClockSkew":		SetDAC(17, value); break;
                        case "B_ClockSkew":		SetDAC(18, value); break;
                        case "A_ClockSkew":		SetDAC(19, value); break;
                        case "A_FineGain":		SetDAC(20, value); break;
                        case "B_FineGain":		SetDAC(21, value); break;
                        case "C_FineGain":		SetDAC(22, value); break;
                        case "D_FineGain":		SetDAC(23, value); break;
                        default:		    break;
                    }
                }
			}

			
			/// <summary>
			/// this is to retrieve DAC values for array index
			/// </summary>
			public ushort this[byte index]
			{
				// Goes through the same channel checks as SetDAC and ReadDAC, so indexes above 24
				// throw.
				get{return ReadDAC(index);}
				set{SetDAC(index, value);}	
			}
		}
	}
}
