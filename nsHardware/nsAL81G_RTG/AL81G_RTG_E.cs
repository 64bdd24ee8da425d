/*
 * Installs the E hardware for the AL81G_RTG board and stores it in the RTG and base hardware
 * fields, so the inherited programming and parsing run against the E FPGA.
 */
using System;
using m=System.Math;
using nsNorriRix.nsHardware.SupportHW;
using nsNorriRix.nsHardware.nsAL1G;


namespace nsNorriRix.nsHardware.nsAL81G_RTG
{
    public class AL81G_RTG_E : AL81G_RTG
    {

        public HW_81G_RTG_E AL81G_RTG_E_hardware;

        public AL81G_RTG_E(long BoardNumber)
            : this(BoardNumber, true)
        {

        }

        public AL81G_RTG_E(long BoardNumber, bool LoadRBF)
            : base(BoardNumber, LoadRBF)
        {

        }
       protected override void CreateHardware(long BoardNumber, bool LoadRBF)
        {
            AL81G_RTG_E_hardware = new HW_81G_RTG_E(BoardNumber, LoadRBF);
            AL81G_RTG_hardware = AL81G_RTG_E_hardware;
            hardware = AL81G_RTG_E_hardware;
        }

    }
}
