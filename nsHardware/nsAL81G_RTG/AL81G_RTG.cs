/*
 * AL81G_RTG adds a relative threshold gate to the AL1G board, and CreateHardware installs RTG
 * hardware so the FPGA's threshold registers are reachable. ProgramProcessingSection lets the base
 * program followers and generic gates, then programs the relative threshold gate into the peak
 * detector slot after the regular ones. ParseReturnData lets the base parse its results, then
 * reads the gate's 20-byte record that follows and puts it in the last gate slot. Both methods
 * cast the parameters to AcqParams_AL81G_RTG and test the same Enable flag, so programming and
 * parsing agree on whether the record exists.
 */
using System;
using m=System.Math;
using nsNorriRix.nsHardware.SupportHW;
using nsNorriRix.nsHardware.nsAL1G;

namespace nsNorriRix.nsHardware.nsAL81G_RTG
{
    public class AL81G_RTG : AL1G
    {

        public HW_81G_RTG AL81G_RTG_hardware;

        public AL81G_RTG(long BoardNumber)
            : this(BoardNumber, true)
        {

        }

        public AL81G_RTG(long BoardNumber, bool LoadRBF)
            : base(BoardNumber, LoadRBF)
        {
        }
        protected override void CreateHardware(long BoardNumber, bool LoadRBF)
        {
            AL81G_RTG_hardware = new HW_81G_RTG(BoardNumber, LoadRBF);
            hardware = AL81G_RTG_hardware;
        }
        public override String BoardType
        {
            get { return "AL81G_RTG"; }
        }
        protected override void ProgramProcessingSection(AcqParams_AL1G ap)
        {
           //first call the AL1G version for followers and generic gates
            base.ProgramProcessingSection(ap);
            // Saved before the RTG programming and written back at the end, so the writes below
            // leave these three registers as the base set them.
            UInt32 WDGOFF = hardware.FPGA.WDGOFF;
            UInt32 WDGLEN = hardware.FPGA.WDGLEN;
            UInt32 WDGNA = hardware.FPGA.WDGNA;
            AcqParams_AL81G_RTG alap = (AcqParams_AL81G_RTG)ap;
            // The RTG detector takes the slot just past the regular peak detectors: with 4 regular
            // detectors it is slot 4.
            int RTG_Slot = alap.RTG_Processing.PeakDetectors.Length;
            if (alap.RTG_Processing.RTG_PeakDetector.RelThresholdGate.Enable)
            {
                // Fills 128 rise and fall threshold entries, each scaled by n and by 256;
                // Rise_Threshold 0.5 at n = 2 gives 256. Fall uses -n, so a negative
                // Fall_Threshold gives positive values. PDTRANS is written after each pair.
                for (UInt16 n = 0; n < 128; n++)
                {
                    AL81G_RTG_hardware.AL81G_RTG_FPGA.RISETHRES = (UInt16)(alap.RTG_Processing.RTG_PeakDetector.RelThresholdGate.Rise_Threshold * n * 256);
                    AL81G_RTG_hardware.AL81G_RTG_FPGA.FALLTHRES = (UInt16)(alap.RTG_Processing.RTG_PeakDetector.RelThresholdGate.Fall_Threshold * -n * 256);
                    hardware.FPGA.PDTRANS = 143;
                }
                // Only slots 0..7 have a reference register, so for any other slot index no
                // reference is written.
                switch (RTG_Slot)
                {
                    case 0:
                        hardware.FPGA.GPRS0 = (byte)alap.RTG_Processing.RTG_PeakDetector.Reference;
                        break;
                    case 1:
                        hardware.FPGA.GPRS1 = (byte)alap.RTG_Processing.RTG_PeakDetector.Reference;
                        break;
                    case 2:
                        hardware.FPGA.GPRS2 = (byte)alap.RTG_Processing.RTG_PeakDetector.Reference;
                        break;
                    case 3:
                        hardware.FPGA.GPRS3 = (byte)alap.RTG_Processing.RTG_PeakDetector.Reference;
                        break;
                    case 4:
                        hardware.FPGA.GPRS4 = (byte)alap.RTG_Processing.RTG_PeakDetector.Reference;
                        break;
                    case 5:
                        hardware.FPGA.GPRS5 = (byte)alap.RTG_Processing.RTG_PeakDetector.Reference;
                        break;
                    case 6:
                        hardware.FPGA.GPRS6 = (byte)alap.RTG_Processing.RTG_PeakDetector.Reference;
                        break;
                    case 7:
                        hardware.FPGA.GPRS7 = (byte)alap.RTG_Processing.RTG_PeakDetector.Reference;
                        break;
                }
                // The hardware offset is written as one less than the setup Offset.
                hardware.FPGA.PDOFF = (UInt32)(alap.RTG_Processing.RTG_PeakDetector.RelThresholdGate.Offset - 1);
                hardware.FPGA.PDGLEN = (UInt32)alap.RTG_Processing.RTG_PeakDetector.RelThresholdGate.Length;
                hardware.FPGA.PDTHRES = (UInt16)alap.RTG_Processing.RTG_PeakDetector.RelThresholdGate.Threshold;
                hardware.FPGA.PDMODEABS = (byte)(alap.RTG_Processing.RTG_PeakDetector.RelThresholdGate.Absmode ? 1 : 0);
                hardware.FPGA.PDMODEEN =(byte)( alap.RTG_Processing.RTG_PeakDetector.RelThresholdGate.Enable ? 1 : 0);
                // Written last, after all the gate registers for this slot have been set.
                hardware.FPGA.PDTRANS = (byte)RTG_Slot;
            }
            else
            {
                // if it's not enabled then define the TRANS, and disable
                hardware.FPGA.PDMODEEN = 0;
                hardware.FPGA.PDTRANS = (byte)RTG_Slot;
            }
            hardware.FPGA.WDGOFF = WDGOFF;
            hardware.FPGA.WDGLEN = WDGLEN;
            hardware.FPGA.WDGNA = WDGNA;
        }

        protected override ResultBase ParseReturnData(byte[] data, int Offset, AcqParams_AL1G ap, out int SizeOfResult)
        {
           //Normal generic gates & followers
            int genericsize;
            // genericsize counts the bytes the base used from Offset, and the RTG record starts
            // right after them.
            ResultBase r = base.ParseReturnData(data, Offset, ap, out genericsize);
            int end = genericsize;
            AcqParams_AL81G_RTG alap = (AcqParams_AL81G_RTG)ap;
            if (alap.RTG_Processing.RTG_PeakDetector.RelThresholdGate.Enable)
            {
                // Relative threshold gate
                UInt32[] HWGate = new UInt32[5];
                // Builds five little-endian 32-bit words, so the bytes 01 02 03 04 make
                // 0x04030201.
                for (int w = 0; w < 5;w++)
                {
                   HWGate[w] = ((UInt32)data[end + w * 4 + 3 + Offset] << 24) + ((UInt32)data[end + w * 4 + 2 + Offset] << 16) + ((UInt32)data[end + w * 4 + 1 + Offset] << 8) + data[end + w * 4 + Offset];
                }
                HWGateResult RTG_Result = new HWGateResult(HWGate);
                RTG_Result.Enabled = true;
                RTG_GateSetup RThreshGate = alap.RTG_Processing.RTG_PeakDetector.RelThresholdGate;

                ProcessingSetup PS = alap.Processing;

                RTG_Result.Name = RThreshGate.GateName;
                // get a followers TOF
                int TOF = 0;

                // Finds the reference time the way FollowerStart does: a found follower's TOF, or
                // else its Offset, with the preceding follower's start added for FSF2 and FSF4
                // under Reference 0. Any other reference uses 0.
                switch (alap.RTG_Processing.RTG_PeakDetector.Reference)
                {
                    case eReference.FSF1:
                        if (r.Followers[0].Found)
                        {
                            TOF = r.Followers[0].TOF;
                        }
                        else
                        {
                            TOF = PS.Followers[0].Offset;
                        }
                        break;
                    case eReference.FSF2:
                        if (r.Followers[1].Found)
                        {
                            TOF = r.Followers[1].TOF;
                        }
                        else if (PS.Followers[1].Reference == 0)
                        {
                            if (r.Followers[0].Found)
                            {
                                TOF = r.Followers[0].TOF + PS.Followers[1].Offset;
                            }
                            else
                            {
                                TOF = PS.Followers[0].Offset + PS.Followers[1].Offset;
                            }
                        }
                        else
                        {
                            TOF = PS.Followers[1].Offset;
                        }
                        break;
                    case eReference.FSF3:
                        if (r.Followers[2].Found)
                        {
                            TOF = r.Followers[2].TOF;
                        }
                        else
                        {
                            TOF = PS.Followers[2].Offset;
                        }
                        break;
                    case eReference.FSF4:
                        if (r.Followers[3].Found)
                        {
                            TOF = r.Followers[3].TOF;
                        }
                        else if (PS.Followers[3].Reference == 0)
                        {
                            if (r.Followers[2].Found)
                            {
                                TOF = r.Followers[2].TOF + PS.Followers[3].Offset;
                            }
                            else
                            {
                                TOF = PS.Followers[2].Offset + PS.Followers[3].Offset;
                            }
                        }
                        else
                        {
                            TOF = PS.Followers[3].Offset;
                        }
                        break;
                    default:
                        TOF = 0;
                        break;
                }

                // Offset 100, TOF 400 and NegativeOffsetDelay 20 give a start of 480.
                RTG_Result.Start = RThreshGate.Offset + TOF - PS.NegativeOffsetDelay;
                RTG_Result.Length = RThreshGate.Length;
                RTG_Result.Threshold = RThreshGate.Threshold;
                // Edge times above zero are reduced by the gate length plus 5; zero or negative
                // values stay as they are.
                if (RTG_Result.TOFRE > 0) RTG_Result.TOFRE -= RThreshGate.Length + 5;
                if (RTG_Result.TOFFE > 0) RTG_Result.TOFFE -= RThreshGate.Length + 5;
                // Overwrites the last entry, so r.Gates must already hold a slot for this gate.
                r.Gates[r.Gates.Length - 1] = RTG_Result;
                // Adds the 20 bytes of the five words, so SizeOfResult covers the record; with the
                // gate disabled it equals the base size.
                end += 20;
            }
            SizeOfResult = end;
            return r;
        }
    }
}
