/*
 * Specializes the 1G hardware board for NanoTrap by overriding CreateFPGA to build an
 * FPGA_NanoTrap for the given board number.
 */
using nsNorriRix.nsHardware.nsAL1G;

namespace nsNorriRix.nsHardware.nsALNanoTrap
{
    public class HW_NanoTrap : HW_1G
    {
        public FPGA_NanoTrap NanoTrap_FPGA;

        public HW_NanoTrap(long BoardNumber)
            : this(BoardNumber, false)
        { }

        public HW_NanoTrap(long BoardNumber, bool LoadRBF)
            : base(BoardNumber, LoadRBF)
        {

        }

        protected override void CreateFPGA(long BoardNumber, bool LoadRBF)
        {
            NanoTrap_FPGA = new FPGA_NanoTrap(BoardNumber, LoadRBF);
            // Both fields hold the same object, so code using the inherited FPGA member and
            // callers of NanoTrap_FPGA share one instance.
            FPGA = NanoTrap_FPGA;
        }
    }
}
