/*
 * Drives one board through FPGA register properties. The constructor opens the FPGA, wraps its I2C
 * bus with a user EEPROM, runs a customer-number check, powers the DAC and sets its settle times,
 * records the PCB revision, programs the PLL, and sets revision-dependent gain and trigger flags.
 * The order matters: the EEPROM and the DACs take resources from the FPGA object, so CreateFPGA
 * must run first. ProgramPLL reads BoardRevision to choose between two serial PLL protocols. The
 * other members poll FPGA status registers, read the test A/D, convert gain tables, and address
 * the eight DAC channels by number or by name.
 */
using System;
using System.Threading;
using System.Runtime.Serialization.Formatters.Soap;
using nsNorriRix.nsHardware.SupportHW;

namespace nsNorriRix.nsHardware.nsAL212  {
	public class HW_212
	{
        public EEPROM_24xx64 userEEPROM;
        public DACS_212 dacs;

        public FPGA_212 FPGA;

        public HW_212( long BoardNumber ) : this( BoardNumber, false ) { }

		public HW_212(long BoardNumber, bool LoadRBF) {
			try {
				CreateFPGA( BoardNumber, LoadRBF );
                userEEPROM = new EEPROM_24xx64(FPGA.i2c);

                // A false result stops construction with exHardware before any DAC or PLL register
                // is written; the base check always passes.
                if( !CheckCustomerNumber() ) {
                    throw new exHardware("The Customer Number is invalid for this Board.");
                }

                dacs = new DACS_212(FPGA.RegDac1);
                //Slow down the setting of the DAC speed 
                dacs.SetSettleTime(0,600000);
                dacs.SetSettleTime(1,600000);

                // A revision above 250 is stored as 0 in PCBREV. Later checks (ProgramPLL,
                // IsRevB_Board) read FPGA.BoardRevision again rather than this clamped value.
                int revision = FPGA.BoardRevision;
                if(revision > 250)
                    revision = 0;
                FPGA.PCBREV= (byte) revision;

                ProgramPLL();

                // Only revision 1 clears TGC6dBGAIN; every other value, including a clamped 0,
                // sets it to 1.
                if (revision == 1) {
                    FPGA.TGC6dBGAIN = 0;
                } else {
                    FPGA.TGC6dBGAIN = 1;
                }

                FPGA.ENCPOWER = 1;

                if (IsRevB_Board) {
                    FPGA.MAXEN_Trigout = 1;
                    FPGA.DISGLITCH = 1;  //Turn off glitch gate
                }
                
			} catch(Exception e) {
				throw e;
			}

		}

        /// <summary>
        /// Runs from the base constructor, so an override executes before the derived class's
        /// constructor body and its field initialisation for that body.
        /// </summary>
        protected virtual void CreateFPGA( long BoardNumber, bool LoadRBF ) {
            FPGA = new FPGA_212(BoardNumber,LoadRBF);
        }

        protected virtual bool CheckCustomerNumber() {
            return true;
        }

/// <summary>
/// Reads one of the onboard analog to digital converters.
/// </summary>
/// <param name="channel">
/// 0: AGND
/// 1: BGND
/// 2: 1V650 bias
/// 3: Ch A In
/// 4: Ch B In
/// 5: Ch A Out
/// 6: Ch B Out
/// 7: D1 15.0V
/// 8: D2 1V165
/// 9: D3 Ch A ATCref
/// 10: D4 ChB ATCref
/// 11: D5 Ch A SIGDtcref
/// 12: D6 Ch B SIGDtcref
/// 13: D7 Ch RCVpfbias
/// 14: D8 Target Indpt =3.8V
/// 15: D9 Target Water =2.75V
/// </param>
/// <returns>Actual voltage in volts</returns>

		public double ReadTestAD(int channel) {
            // Per-channel scale factors used in the voltage conversion below, indexed by channel.
            double[] v = new double[] {  11.2, 11.2, 1.665, 1.0, 1.0, 1.0,  1.665, 4.65, 1.665, 
                                         3.0, 1.665, 2.0, 1.665, 1.665, 1.1, 1.665  };

            if (channel > 15)
                throw new exHardware("Invalid Test A/D Channel Number");

            FPGA.ADCSEL = (byte) channel;
            double d;
            int j = 0;

            // Busy-waits on ADCBUSY. The limit is 1,000,000 polls rather than a time, so the real
            // timeout depends on register access speed.
            while (FPGA.ADCBUSY == 1) {
                j++;
                if (j > 1000000)
                    throw new exHardware("Timeout Waiting for Test A/D");
            }

			// Do it a second time so we don't return old data
			FPGA.ADCSEL = (byte) channel;
            j = 0;

			while (FPGA.ADCBUSY == 1) {
                j++;
                if (j > 1000000)
                    throw new exHardware("Timeout Waiting for Test A/D");
            }

            // Scales the raw reading and adds 2.048. For example, channel 2 with ADCDATA 100 gives
            // 100 × 0.001665 + 2.048 = 2.2145 V.
            d = FPGA.ADCDATA*(v[channel]/1000.0) + 2.048;
			return d;
		}

		/// <summary>
		/// Shifts the low 24 bits of data out MSB first: PLLSD carries each bit and PLLSC is pulsed
		/// high then low. A final PLLCILE pulse then latches the word. For 0x32, eighteen zero bits
		/// go out before 110010.
		/// </summary>
		protected void pll_set(long data) {
			FPGA.PLLCILE = 0;                      
			FPGA.PLLSC = 0;
     		
			for(int i=23; i>=0; i--) {
                FPGA.PLLSD = (byte) ((data>>i) & 0x01L);
   		                                  
                FPGA.PLLSC = 1;
                FPGA.PLLSC = 0;
            }
			
			FPGA.PLLCILE = 1;                                         
			FPGA.PLLCILE = 0;                  
		}   
     
        /// <summary>
        /// Revisions 0 and 1 use pll_set and check PLLSTATUS after the first two words (expecting
        /// 1, then 0). Revision 2 uses pll_set_max and sets MAXMode to 0 partway through. Any other
        /// revision writes nothing to the PLL.
        /// </summary>
        protected void ProgramPLL() {
            if ((FPGA.BoardRevision==0) || (FPGA.BoardRevision==1)) {
                pll_set(0x32L);
                if ( FPGA.PLLSTATUS != 1 )
                    throw new exHardware("Communications with the PLL could not be established");


                pll_set(0x72L);
                if ( FPGA.PLLSTATUS != 0 )
                    throw new exHardware("Communications with the PLL could not be established");


                pll_set(0x1AL); 
                // The fourth word differs by revision: 0x93 for revision 1, 0x13 for revision 0.
                if (FPGA.BoardRevision==1)
                    pll_set(0x93L); 
                else
                    pll_set(0x13L);

				pll_set(0x100028L);
                pll_set(0x03201L);

				// The lock wait stops on lock, when the timer runs out, or after 500000 polls. If
				// lock never comes, exPLLLock is thrown.
				int c = 0;
				const int delay = 500000;
				FPGA.TIMER = 7500000;
				bool b = false;
				while( (!b) && (FPGA.TIMER > -1) && (c < delay) ) {
					b = (FPGA.PLLSTATUS == 1);
					c++;
				}
				if (!b)
					throw new exPLLLock();
            } 
            else if ( FPGA.BoardRevision==2) {
                
                pll_set_max(0x32L);
                pll_set_max(0x72L);
                pll_set_max(0x1AL); 
                FPGA.MAXMode=0;

                pll_set_max(0x93L); 

				pll_set_max(0x1000C8L);
				pll_set_max(0x1901L);


				int c=0;
				// Sampling the status once before the loop lets an already locked PLL skip polling
				// entirely.
				bool b = (FPGA.PLLSTATUS == 1);
				const int delay = 500000;
				FPGA.TIMER = 7500000;
				while( (!b) && (FPGA.TIMER > -1) && (c < delay) ) {
					b = (FPGA.PLLSTATUS == 1);
					c++;
				}
				if (!b)
					throw new exPLLLock();
           }						   

		}   

        /// <summary>
        /// Uses the same 24-bit MSB-first framing as pll_set, but on the MAX pins. MAXPLLCE is set
        /// to 1 at the start and left as is, and MAXPLLLE is pulsed after the last bit.
        /// </summary>
        protected void pll_set_max(long data) {
            FPGA.MAXPLLCE=1;
            FPGA.MAXPLLLE=0;
            FPGA.MAXPLLCLK=0;
     		
            for(int i=23; i>=0; i--) {
                FPGA.MAXPLLDAT= (byte) ((data>>i) & 0x01L);
   		
                FPGA.MAXPLLCLK=1;
                FPGA.MAXPLLCLK=0;
            }
            FPGA.MAXPLLLE=1; //LE = 1
            FPGA.MAXPLLLE=0;//LE = 0
        }   

    
		public void WaitForDACSettle() {
			dacs.WaitForDACSettle();
		}

		/// <summary>
		/// Delay in 100us increments
		/// </summary>
		/// <param name="delay"></param>
		public void HWWait(int delay) {
			// Loads the countdown register and spins until it reads below zero. There is no poll
			// limit, so this returns only when the timer runs down.
			FPGA.TIMER = delay;
			do
			{
			} while (FPGA.TIMER > -1);
		}

		/// <summary>
		/// Builds overdriven gain steps. Each requested step is scaled by 5.51 away from the level
		/// reached so far, and that level is then advanced by the clamped value's effect. For
		/// example, InitialGain 0 and Gains {100} give 551 (from 551.5, truncated), the level
		/// becomes 551/5.51 = 100, and the result is {551, 100}.
		/// </summary>
		public short[] CorrectedGains(short InitialGain,short []Gains) {
			const double dbPerStep = 5.51;
            const short cmaxgain = 16383;
            const short cmingain = 0;

			double prevgain;

			// The extra slot holds the final requested gain. For an empty Gains it stays 0, giving
			// a one-element array.
			short[] cg = new short[Gains.Length+1];

			prevgain = InitialGain;

			for (int i=0;i<Gains.Length;i++) {
				double g = (Gains[i] - prevgain) * dbPerStep + prevgain + 0.5;
				// Clamping to 0–16383 happens before the cast, so the short conversion cannot
				// overflow. prevgain then follows the clamped value, not the requested one.
				if (g > cmaxgain) g = cmaxgain;
				if (g < cmingain) g = cmingain;
				cg[i] = (short) g;

				prevgain = prevgain + (cg[i]-prevgain)/dbPerStep;
			}	

            if (Gains.Length>0)
				cg[Gains.Length] = Gains[Gains.Length-1];

			return cg;
		}

		public bool IsRevB_Board{
			get{
				return (FPGA.BoardRevision == 2);
			}
		}

        /// <summary>
        /// Presents one Max5306 as eight numbered channels. whichdac is always 0, and chan % 8
        /// equals chan once the range check has passed.
        /// </summary>
        public class DACS_212 {
         
            private IDAC[] adacs;

            public DACS_212(IRegDAC RegDac1) {
                adacs = new IDAC[1];
			    adacs[0] = new Max5306(ref RegDac1);

                foreach(IDAC d in adacs)
                    d.PowerUp();
		    }

            public void SetSettleTime(byte chan, int value) {
                adacs[0].SetSettleTime(chan,value);
            }

            /// <summary>
            /// Takes the largest pending SettleTime and zeroes every DAC's value, so a second call
            /// returns at once. It then sleeps 10 × that value in 100 ns ticks; 600000 gives
            /// 6,000,000 ticks, or 0.6 s.
            /// </summary>
            public void WaitForDACSettle() {
                int maxsettletime=0;

        	    foreach(IDAC d in adacs) {
                    if (d.SettleTime > maxsettletime)
                        maxsettletime = d.SettleTime;
                    d.SettleTime = 0;
                }

                // Wait until all of the DACs have settled down
			    if (maxsettletime > 0) // however, if all changes are immediated then don't pause
					Thread.Sleep(new TimeSpan(10*maxsettletime));
            }

            /// <summary>
            /// The channel is only range-checked; every valid channel reports the same DAC's limit,
            /// and the same holds for MinValue.
            /// </summary>
            public int MaxValue(byte chan) {
                if (chan > 7)
                    throw new exInvalidChannel(chan);

                return adacs[0].MaxValue;
            }

            public int MinValue(byte chan) {
                if (chan > 7)
                    throw new exInvalidChannel(chan);

                return adacs[0].MinValue;
            }

            public void SetDAC(byte chan,ushort value) {
                if (chan > 7)
                    throw new exInvalidChannel(chan);

                byte whichdac = 0;
                byte chanondac = (byte) (chan%8);

                adacs[whichdac][chanondac] = value;
            }

            public ushort ReadDAC(byte chan) {
                if (chan > 7)
                    throw new exInvalidChannel(chan);

                byte whichdac = 0;
                byte chanondac = (byte) (chan%8);

                return adacs[whichdac][chanondac];
            }

            public ushort this[byte index] {
                get {
                    return ReadDAC(index);
                }
                set {
                    SetDAC(index,value);
                }
            }

            /// <summary>
            /// Maps channel names to DAC channels 0–7. An unrecognised name reads as 0, and writes
            /// to it are ignored without an error.
            /// </summary>
            public ushort this[string sindex] {
                get {
                    ushort v=0;
                    switch (sindex) {
                        case "A_InputOffset":
                            v = ReadDAC(0);
                            break;
                        case "B_InputOffset":
                            v = ReadDAC(1);
                            break;
                        case "VideoBalance":
                            v = ReadDAC(2);
                            break;
                        case "ADOffset":
                            v = ReadDAC(3);
                            break;
                        case "ThresholdTrigRef":
                            v = ReadDAC(4);
                            break;
                        case "BNCTriggerRef":
                            v = ReadDAC(5);
                            break;
                        case "ADVernierGain":
                            v = ReadDAC(6);
                            break;
                        case "VideoBias":
                            v = ReadDAC(7);
                            break;
                    }
                    return v;
                }
                set {
                    switch (sindex) {
                        case "A_InputOffset":
                            SetDAC(0,value);
                            break;
                        case "B_InputOffset":
                            SetDAC(1,value);
                            break;
                        case "VideoBalance":
                            SetDAC(2,value);
                            break;
                        case "ADOffset":
                            SetDAC(3,value);
                            break;
                        case "ThresholdTrigRef":
                            SetDAC(4,value);
                            break;
                        case "BNCTriggerRef":
                            SetDAC(5,value);
                            break;
                        case "ADVernierGain":
                            SetDAC(6,value);
                            break;
                        case "VideoBias":
                            SetDAC(7,value);
                            break;
                    }
                }
            }
        }
	}
}
