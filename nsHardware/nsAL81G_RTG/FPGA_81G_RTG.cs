/*
 * Defines the RTG FPGA, which adds rise and fall threshold word registers to the AL1G FPGA, and
 * its E variant, which changes only the configuration tag and bitstream names. HW_81G_RTG and
 * HW_81G_RTG_E override CreateFPGA to build these FPGAs, storing each in its typed field as well
 * as in FPGA.
 */
using System;
using m=System.Math;
using nsNorriRix.nsHardware.SupportHW;
namespace nsNorriRix.nsHardware.nsAL81G_RTG
{
    public class FPGA_81G_RTG : nsAL1G.FPGA_1G 
    {
        #region Support Types

        protected TRegister _RISETHRES;
        protected TRegister _FALLTHRES;

        public UInt16 RISETHRES
        {
            get { return (UInt16)_RISETHRES.Get(); }
            set { _RISETHRES.Set(value); }
        }
        public UInt16 FALLTHRES
        {
            get { return (UInt16)_FALLTHRES.Get(); }
            set { _FALLTHRES.Set(value); }
        }
        #endregion

        #region Constructor

        public FPGA_81G_RTG(long BoardNumber) : this(BoardNumber, true)
        {

        }
        public FPGA_81G_RTG(long BoardNumber, bool LoadRBF) : base(BoardNumber,LoadRBF)
        {
        }

        /// <summary>
        /// Creates the threshold registers after the base ones: rise at P offset 8 and fall at P
        /// offset 4, read back through UInt16 properties.
        /// </summary>
        protected override void SetupRegisters()
        {
            base.SetupRegisters();
            _RISETHRES = new TRegWord (P, 8);
            _FALLTHRES = new TRegWord (P, 4);
        }
        /// <summary>
        /// Device IDs 4264 and 4184 pick one tag and bitstream and any other ID picks the other;
        /// the E class overrides both with its own names.
        /// </summary>
        protected override String ConfigTagName(UInt16 DeviceID)
        {
            if (DeviceID == 4264 || DeviceID == 4184)
                return "AL1G_RTG_RBFFileName";
            else
                return "AL1G4_RTG_RBFFileName";
        }
        protected override String RBFResourceName(UInt16 DeviceID)
        {
            if (DeviceID == 4264 || DeviceID == 4184)
                return "nsNorriRix.nsHardware.RBF_Files.al81g_c_0_4_8.rbf";
            else
                return "nsNorriRix.nsHardware.RBF_Files.al81g_c_400_0_4_8.rbf";
        }

        #endregion
    }
    public class FPGA_81G_RTG_E : FPGA_81G_RTG
    {

        #region Constructor

        public FPGA_81G_RTG_E(long BoardNumber)
            : this(BoardNumber, true)
        {

        }
        public FPGA_81G_RTG_E(long BoardNumber, bool LoadRBF)
            : base(BoardNumber,LoadRBF)
        {
        }
        protected override String ConfigTagName(UInt16 DeviceID)
        {
            if (DeviceID == 4264 || DeviceID == 4184)
                return "AL81G_RTG_E_RBFFileName";
            else
                return "AL81G4_RTG_E_RBFFileName";
        }
        protected override String RBFResourceName(UInt16 DeviceID)
        {
            if (DeviceID == 4264 || DeviceID == 4184)
                return "nsNorriRix.nsHardware.RBF_Files.al81g_e_0_6_2.rbf";
            else
                return "nsNorriRix.nsHardware.RBF_Files.al81g_e_400_0_6_2.rbf";
        }
        #endregion

    }

    public class HW_81G_RTG : nsAL1G.HW_1G
    {
        public FPGA_81G_RTG AL81G_RTG_FPGA;

        /// <summary>
        /// Defaults LoadRBF to true, unlike HW_1G(long).
        /// </summary>
        public HW_81G_RTG(long BoardNumber) : this(BoardNumber, true)
        {
        }
        public HW_81G_RTG(long BoardNumber, bool LoadRBF) : base(BoardNumber, LoadRBF)
        {
        }

        protected override void CreateFPGA(long BoardNumber, bool LoadRBF)
        {
            AL81G_RTG_FPGA = new FPGA_81G_RTG(BoardNumber, LoadRBF);
            FPGA = AL81G_RTG_FPGA;
        }
   }

    /// <summary>
    /// The hardware of the AL81G_RTG_E: builds the E variant of the RTG FPGA, kept in all three
    /// FPGA fields.
    /// </summary>
    public class HW_81G_RTG_E : HW_81G_RTG
    {
        public FPGA_81G_RTG_E AL81G_RTG_E_FPGA;

        /// <summary>
        /// There is no single-argument constructor, so callers must pass LoadRBF.
        /// </summary>
        public HW_81G_RTG_E(long BoardNumber, bool LoadRBF) : base(BoardNumber, LoadRBF)
        {
        }

        protected override void CreateFPGA(long BoardNumber, bool LoadRBF)
        {
            AL81G_RTG_E_FPGA = new FPGA_81G_RTG_E(BoardNumber, LoadRBF);
            AL81G_RTG_FPGA = AL81G_RTG_E_FPGA;
            FPGA = AL81G_RTG_E_FPGA;
        }
    }
}
