/*
 * Specializes the 1G hardware board for SASA; its CreateFPGA override builds one FPGA_SASA and
 * publishes it through the inherited FPGA member.
 */
using nsNorriRix.nsHardware.nsAL1G;

namespace nsNorriRix.nsHardware.nsALSASA
{
    public class HW_SASA : HW_1G
    {
        public FPGA_SASA sasa_FPGA;

        /// <summary>
        /// Defaults LoadRBF to false.
        /// </summary>
        public HW_SASA(long BoardNumber)
            : this(BoardNumber, false)
        { }

        public HW_SASA(long BoardNumber, bool LoadRBF)
            : base(BoardNumber, LoadRBF)
        {

        }

        protected override void CreateFPGA(long BoardNumber, bool LoadRBF)
        {
            sasa_FPGA = new FPGA_SASA(BoardNumber, LoadRBF);
            FPGA = sasa_FPGA;
        }
    }
}
