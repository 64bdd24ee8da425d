/*
 * Builds and drives the AL1G board hardware. HW_1G creates its FPGA through the virtual
 * CreateFPGA, reads the user EEPROM through that FPGA, and takes the feature map and PCB revision
 * from the EEPROM data. It then checks the customer number and sets up three DACs on FPGA
 * registers. Subclasses swap in other FPGAs by overriding CreateFPGA, as HW_1G_D does with
 * FPGA_1G_D, whose registers and bitstream names differ. The test A/D is read by writing a channel
 * command, polling a status register and scaling the raw count.
 */
using System;
using m = System.Math;
using nsNorriRix.nsHardware.SupportHW;

namespace nsNorriRix.nsHardware.nsAL1G
{
    public class FPGA_1G_D : FPGA_1G
    {
        /// <summary>
        /// Defaults LoadRBF to true, whereas HW_1G(long) defaults it to false.
        /// </summary>
        public FPGA_1G_D(long BoardNumber)
            : this(BoardNumber, true)
        {

        }
        public FPGA_1G_D(long BoardNumber, bool LoadRBF)
            : base(BoardNumber, LoadRBF)
        {

        }
        /// <summary>
        /// Runs the base setup first and then replaces the PDOFF and PDGLEN registers with long
        /// registers at P offsets 4 and 8; run in the other order, the base would overwrite them.
        /// </summary>
        protected override void SetupRegisters()
        {
            base.SetupRegisters();
            _PDOFF = new TRegLong(P, 4);
            _PDGLEN = new TRegLong(P, 8);
        }

        /// <summary>
        /// Device IDs 4264 and 4184 select one configuration tag and one bitstream resource; any
        /// other ID selects the other.
        /// </summary>
        protected override String ConfigTagName(ushort DeviceID)
        {
            if (DeviceID == 4264 || DeviceID == 4184)
                return "AL1G_d_RBFFileName";
            else
                return "AL1G4_d_RBFFileName";
        }
        protected override String RBFResourceName(ushort DeviceID)
        {
            if (DeviceID == 4264 || DeviceID == 4184)
                return "nsNorriRix.nsHardware.RBF_Files.al81g_d_0_5_a.rbf";
            else
                return "nsNorriRix.nsHardware.RBF_Files.al81g_d_400_0_5_a.rbf";
        }
    }
    public class HW_1G
    {

        #region Device Members
        public EEPROM_93CS56 userEEPROM;
        public DACS_1G dacs;
        public FPGA_1G FPGA;
        public ALFeatureMap featureMap;
        #endregion

        public HW_1G(long BoardNumber) : this(BoardNumber,false)
        {
        }
        /// <summary>
        /// The order is fixed. The EEPROM is read through FPGA, so CreateFPGA must run first, and
        /// the DACs are built from FPGA's DAC registers last.
        /// </summary>
        public HW_1G(long BoardNumber, bool LoadRBF)
        {
            try
            {
                // This virtual call runs an override before the derived constructor's body, so the
                // override must not depend on state that body sets.
                CreateFPGA(BoardNumber, LoadRBF);
                userEEPROM = new EEPROM_93CS56(FPGA);
                featureMap = new ALFeatureMap(userEEPROM.Data);

                // Byte 9 of the EEPROM data becomes the FPGA's PCB revision.
                FPGA.PCBREV = userEEPROM.Data[9];

                // The base check always passes; a subclass returning false aborts construction
                // with exHardware before any DAC is created.
                if (CheckCustomerNumber() == false)
                {
                    throw new exHardware("The Customer Number is invalid for this Board.");
                }
                dacs = new DACS_1G(FPGA.RegDac1, FPGA.RegDac2, FPGA.RegDac3);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        protected virtual void CreateFPGA(long BoardNumber, bool LoadRBF)
        {
            FPGA = new FPGA_1G(BoardNumber, LoadRBF);
        }

        #region Test AD Members


        // Read the test A/D
        public double ReadTestAD(int channel)
        {
            //initialize test A/D multipliers
            double[] testADMultipliers = new double[]{ 10.0, 4.21, 3.21, 2.0, 1.0, 1.0, 3.21, 1.0,
                                                       2.0, 3.21, 3.21, 10.0, 1.1, 2.0, 4.21 };

            // Channels 0..14 use the multiplier table and channel 15 uses its own formula; any
            // channel above 15 is rejected before the command is written.
            if (channel > 15)
                //invalid test A/D channel
                throw new exHardware("Invalid Test A/D Channel Number");

            //command conversation on specific test A/D channel
            FPGA.ADCMD = (byte)channel;
            double tmpconvert;
            int Counter = 0;

            //wait until conversion is complete
            while (FPGA.ADS == 1)
            {
                Counter++;
                if (Counter > 1000000)           // time out after 1000000 polls
                    throw new exHardware("Timeout Waiting for Test A/D");
            }

            //get data from test A/D and convert it to a voltage
            if (channel != 15)
            {
                // Raw count over 2048, times 2.5, times the channel's multiplier: a reading of
                // 1024 on channel 0 gives 0.5 * 2.5 * 10.0 = 12.5.
                tmpconvert = ((double)FPGA.ADRD / 2048.0) * 2.5 * testADMultipliers[channel];
            }
            else
            {
                // A reading of 1024 here gives 0.5 * 2.5 * 135.75 + 27 = 196.6875.
                tmpconvert = ((double)FPGA.ADRD / 2048.0) * 2.5 * 135.75 + 27.0;
            }
            return tmpconvert;
        }
        #endregion

        #region DAC Control
        /// <summary>
        /// Three Max504 DACs at indexes 0..2, each bound to one FPGA DAC register and powered up on
        /// construction.
        /// </summary>
        public class DACS_1G
        {
            #region Members
            IDAC[] adacs;
            #endregion

            #region Constructors
            public DACS_1G(IRegDAC RegDac1, IRegDAC RegDac2, IRegDAC RegDac3)
            {
                adacs = new IDAC[3];
                adacs[0] = new Max504(ref RegDac1);
                adacs[1] = new Max504(ref RegDac2);
                adacs[2] = new Max504(ref RegDac3);
                foreach (IDAC dac in adacs)
                    dac.PowerUp();
            }
            #endregion

            #region DAC Methods and Properties
            /// <summary>
            /// Takes the largest pending SettleTime, zeroes each DAC's value so a second call
            /// without new writes does not wait again, then sleeps for that time.
            /// </summary>
            public void WaitForDACSettle()
            {
                int maxtime = 0;
                foreach (IDAC dac in adacs)
                {
                    if (dac.SettleTime > maxtime) maxtime = dac.SettleTime;
                    dac.SettleTime = 0;
                }
                if (maxtime > 0)
                {
                    // A TimeSpan tick is 100 ns, so 10 ticks per unit makes maxtime microseconds:
                    // 50 gives 500 ticks, that is 50 µs.
                    TimeSpan DelayT = new TimeSpan(10 * maxtime);    // 10 times microsecond.
                    System.Threading.Thread.Sleep(DelayT);
                }
            }
            public int MaxValue(byte chan)
            {
                if (chan > 2) throw new exInvalidChannel(chan);
                return adacs[chan].MaxValue;
            }
            public int MinValue(byte chan)
            {
                if (chan > 2) throw new exInvalidChannel(chan);
                return adacs[chan].MinValue;
            }
            /// <summary>
            /// Writes through element 0 of the chosen DAC; a channel above 2 throws
            /// exInvalidChannel before any write.
            /// </summary>
            public void SetDAC(byte chan, UInt16 value)
            {
                if (chan > 2) throw new exInvalidChannel(chan);
                adacs[chan][0] = value;
            }
            public ushort ReadDAC(byte chan)
            {
                if (chan > 2) throw new exInvalidChannel(chan);
                return adacs[chan][0];
            }
            #endregion
            #region Indexers
            public ushort this[byte index]
            {
                get
                {
                    return ReadDAC(index);
                }
                set
                {
                    SetDAC(index, value);
                }
            }
            /// <summary>
            /// Maps Offset, Gain and ThresholdTrigRef to DACs 0, 1 and 2; any other name reads as
            /// 0, and writes to it are dropped.
            /// </summary>
            public ushort this[string sindex]   //  Needed for old XML deserialization
            {
                get
                {
                    ushort vvalue = 0;
                    switch (sindex)
                    {
                        case ("Offset"):
                            vvalue = ReadDAC(0);
                            break;
                        case ("Gain"):
                            vvalue = ReadDAC(1);
                            break;
                        case ("ThresholdTrigRef"):
                            vvalue = ReadDAC(2);
                            break;
                    }                    
                    return vvalue;
                }
                set
                {
                    
                    switch (sindex)
                    {
                        case ("Offset"):
                            SetDAC(0, value);
                            break;
                        case ("Gain"):
                            SetDAC(1, value);
                            break;
                        case ("ThresholdTrigRef"):
                            SetDAC(2, value);
                            break;
                    }
                }
            }
            #endregion
        }
        #endregion
        #region Misc Stuff
        /// <summary>
        /// A hook for subclasses; the base accepts every board.
        /// </summary>
        protected virtual bool CheckCustomerNumber()
        {
            return true;
        }
        public void WaitForDACSettle()
        {
            dacs.WaitForDACSettle();
        }

        #endregion

    }
    public class HW_1G_D : HW_1G
    {
        public FPGA_1G_D AL1G_FPGA_D;

        public HW_1G_D(long BoardNumber)
            : this(BoardNumber, false) 
        {

        }
        public HW_1G_D(long BoardNumber, bool LoadRBF)
            : base(BoardNumber, LoadRBF)
        {
        }
        /// <summary>
        /// Keeps the D FPGA in both fields, so its own registers stay reachable while base code
        /// works through FPGA.
        /// </summary>
        protected override void CreateFPGA(long BoardNumber, bool LoadRBF)
        {
            AL1G_FPGA_D = new FPGA_1G_D(BoardNumber, LoadRBF);
            FPGA = AL1G_FPGA_D;
        }
    }
}
