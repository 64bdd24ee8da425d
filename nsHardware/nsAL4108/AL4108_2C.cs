/*
 * Sets up an AL4108 board in a two-channel mode and splits its interleaved byte stream into two
 * waveforms. The constructor sets ADIMODE to 1 and loads four clock-skew DACs from 16-bit
 * calibration words in user EEPROM. ProgramChannelParams writes each channel's offsets, balance,
 * threshold, coupling and range. It then picks range-specific gain and offset calibration words
 * from EEPROM, with channel 1 feeding the A and C DACs and channel 2 feeding B and D.
 * ParseWaveformData turns alternating bytes into two signed 8-bit channels.
 */
using System;

namespace nsNorriRix.nsHardware.nsAL4108 {
    public class AL4108_2C : AL4108 {
        public AL4108_2C(long BoardNumber) : this(BoardNumber, true) {
        }
        public AL4108_2C(long BoardNumber, bool LoadRBF) : base(BoardNumber, LoadRBF) {
            LogMessage(tsMainTrace.TraceVerbose, string.Format("Board {0}", BoardNumber), "Creating 4108_2C");
            this.hardware.FPGA.ADIMODE = 1;
            // Each skew word is two EEPROM bytes with the high byte at the odd address, so 0x08 at
            // 305 and 0x00 at 304 give 0x0800. A word of 0xffff counts as uncalibrated, and then A
            // defaults to 0x800 while B, C and D default to 0.
            UInt16 FrontPanelClockSkewCorrection = (UInt16)(hardware.userEEPROM.Data[305] << 8 | hardware.userEEPROM.Data[304]);
            if (FrontPanelClockSkewCorrection != 0xffff) hardware.dacs["A_ClockSkew"] = FrontPanelClockSkewCorrection;
            else hardware.dacs["A_ClockSkew"] = 0x800;
            FrontPanelClockSkewCorrection = (UInt16)(hardware.userEEPROM.Data[323] << 8 | hardware.userEEPROM.Data[322]);
            if (FrontPanelClockSkewCorrection != 0xffff) hardware.dacs["B_ClockSkew"] = FrontPanelClockSkewCorrection;
            else hardware.dacs["B_ClockSkew"] = 0x000;
            FrontPanelClockSkewCorrection = (UInt16)(hardware.userEEPROM.Data[341] << 8 | hardware.userEEPROM.Data[340]);
            if (FrontPanelClockSkewCorrection != 0xffff) hardware.dacs["C_ClockSkew"] = FrontPanelClockSkewCorrection;
            else hardware.dacs["C_ClockSkew"] = 0x000;
            FrontPanelClockSkewCorrection = (UInt16)(hardware.userEEPROM.Data[359] << 8 | hardware.userEEPROM.Data[358]);
            if (FrontPanelClockSkewCorrection != 0xffff) hardware.dacs["D_ClockSkew"] = FrontPanelClockSkewCorrection;
            else hardware.dacs["D_ClockSkew"] = 0x000;
        }
        ~AL4108_2C() {
            LogMessage(tsMainTrace.TraceVerbose, "Destructor AL4108_2C", "Destroying 4108_2C");
        }

        #region subclass abstract member properties
        public override string BoardType {
            get { return "AL4108_2C"; }
        }
        #endregion

        #region Protected Abstract Methods
        protected override void ProgramChannelParams(AcqParams_AL4108 ap) {
            //
            //	IMPORTANT CHANGE: settin the input offset also affects the video balance.  So it is important
            //	to set the input offset prior to the video balance.  This will also change the appearance of 
            //	the channel in the GUI.
            //
            // first program the hardware with the parameters that must be set independently of range
            ChanParams_AL4108 cp = ap.ChanParams[0];
            // The requested offset is added to the calibration word at EEPROM 16–17, and the cast
            // keeps only the low 16 bits of the sum.
            hardware.dacs["A_InputOffset"] = (UInt16)(cp.InputOffset + hardware.userEEPROM.Data[16 + 1] * 256 + hardware.userEEPROM.Data[16]);
            hardware.dacs["A_VideoBalance"] = (UInt16)(cp.VideoBalance);
            hardware.dacs["A_ADOffset"] = (UInt16)(cp.ADOffset + hardware.userEEPROM.Data[16 + 3] * 256 + hardware.userEEPROM.Data[16 + 2]);
            hardware.dacs["A_ThresholdTrigRef"] = (UInt16)(cp.SignalThreshold);

            hardware.FPGA.ADCCOUPLE = (byte)(cp.ACCoupled ? 0 : 1);
            hardware.FPGA.A50TERM = (byte)1;
            hardware.FPGA.AINRANGE = (byte)cp.InputRangeDirect;

            // rcidx picks a two-byte calibration slot by range: 250mV→0, 500mV→2, 1V→4, 2.5V→6.
            // Any other range value uses the 250mV slot.
            int rcidx = 0;
            switch (cp.InputRangeDirect) {
                case 0:	// 250mV
                    rcidx = 0x0;
                    break;
                case 1:	// 500mV
                    rcidx = 0x2;
                    break;
                case 2:	// 1V
                    rcidx = 0x4;
                    break;
                case 3:	// 2.5V
                    rcidx = 0x6;
                    break;
                default:
                    rcidx = 0x0;
                    break;
            }
            // A's fine-gain table starts at 288 and its AD-offset table 8 bytes later, and C's
            // tables sit 36 bytes further on. With range 1V, rcidx is 4, so A_FineGain reads bytes
            // 293:292 and C_FineGain reads 329:328.
            hardware.dacs["A_FineGain"] = (UInt16)((hardware.userEEPROM.Data[289 + rcidx] << 8) + hardware.userEEPROM.Data[288 + rcidx]);
            hardware.dacs["A_ADOffset"] = (UInt16)(cp.ADOffset + hardware.userEEPROM.Data[289 + 8 + rcidx] * 256 + hardware.userEEPROM.Data[288 + 8 + rcidx]);
            hardware.dacs["C_FineGain"] = (UInt16)((hardware.userEEPROM.Data[289 + 36 + rcidx] << 8) + hardware.userEEPROM.Data[288 + 36 + rcidx]);
            hardware.dacs["C_ADOffset"] = (UInt16)(cp.ADOffset + hardware.userEEPROM.Data[289 + 8 + 36 + rcidx] * 256 + hardware.userEEPROM.Data[288 + 8 + 36 + rcidx]);

            // NOW DO CHAN 2
            cp = ap.ChanParams[1];

            // Channel 2's input-offset and AD-offset calibration words sit 68 bytes after channel
            // 1's, at EEPROM 84–85 and 86–87.
            hardware.dacs["B_InputOffset"] = (UInt16)(cp.InputOffset + hardware.userEEPROM.Data[16 + 1 + 68] * 256 + hardware.userEEPROM.Data[16 + 68]);
            hardware.dacs["B_VideoBalance"] = (UInt16)(cp.VideoBalance);
            hardware.dacs["B_ADOffset"] = (UInt16)(cp.ADOffset + hardware.userEEPROM.Data[16 + 3 + 68] * 256 + hardware.userEEPROM.Data[16 + 2 + 68]);
            hardware.dacs["B_ThresholdTrigRef"] = (UInt16)(cp.SignalThreshold);

            hardware.FPGA.BDCCOUPLE = (byte)(cp.ACCoupled ? 0 : 1);
            hardware.FPGA.B50TERM = (byte)1;
            hardware.FPGA.BINRANGE = (byte)cp.InputRangeDirect;

            // rcidx is recomputed from channel 2's own range, so the B and D calibration matches
            // that channel even when it differs from channel 1.
            switch (cp.InputRangeDirect) {
                case 0:	// 250mV
                    rcidx = 0x0;
                    break;
                case 1:	// 500mV
                    rcidx = 0x2;
                    break;
                case 2:	// 1V
                    rcidx = 0x4;
                    break;
                case 3:	// 2.5V
                    rcidx = 0x6;
                    break;
                default:
                    rcidx = 0x0;
                    break;
            }
            // B's gain and offset tables start at 306 and 314, and D's at 342 and 350. All four
            // are indexed by channel 2's rcidx.
            hardware.dacs["B_FineGain"] = (UInt16)((hardware.userEEPROM.Data[307 + rcidx] << 8) + hardware.userEEPROM.Data[306 + rcidx]);
            hardware.dacs["B_ADOffset"] = (UInt16)(cp.ADOffset + (hardware.userEEPROM.Data[315 + rcidx] << 8) + hardware.userEEPROM.Data[314 + rcidx]);
            hardware.dacs["D_FineGain"] = (UInt16)((hardware.userEEPROM.Data[343 + rcidx] << 8) + hardware.userEEPROM.Data[342 + rcidx]);
            hardware.dacs["D_ADOffset"] = (UInt16)(cp.ADOffset + (hardware.userEEPROM.Data[351 + rcidx] << 8) + hardware.userEEPROM.Data[350 + rcidx]);


            // common for all modes
            hardware.FPGA.AADSRC = 2;
            hardware.FPGA.CADSRC = 2;
            hardware.FPGA.BADSRC = 2;
            hardware.FPGA.DADSRC = 2;
            // The BNC trigger reference is written only in BNC trigger mode; in any other mode
            // that DAC keeps its last value.
            if (ap.TriggerMode == eTriggerMode.BNC) hardware.dacs["BNCTriggerRef"] = (UInt16)(ap.BNCThreshold);
        }
        protected override int Granularity {
            get { return 2; }
        }
        protected override int StartDivideFactor {
            get { return 2; }
        }
        /// <summary>
        /// Samples arrive interleaved as a channel 1 byte then a channel 2 byte, so index ii spans
        /// two bytes and GranOff is doubled for the same reason. With Offset 0 and GranOff 1, ii =
        /// 0 copies data[2] to chan0 and data[3] to chan1. Both waveform arrays must hold at least
        /// Len entries.
        /// </summary>
        protected override void ParseWaveformData(Byte[] data, int Offset, int Len, int GranOff, Result8MultiChannel r, AcqParams_AL4108 ap) {
            sbyte[] chan0 = (sbyte[])r.Channel[0].Waveform;
            sbyte[] chan1 = (sbyte[])r.Channel[1].Waveform;

            for (int ii = 0; ii < Len; ii++) {
                chan0[ii] = (sbyte)data[ii * 2 + Offset + GranOff * 2];
                chan1[ii] = (sbyte)data[ii * 2 + 1 + Offset + GranOff * 2];
            }
        }
        protected override Result8MultiChannel BuildNewResult(AcqParams_AL4108 ap, int WaveformLength, int[] NumGates) {
            // The first argument gives the result two channels, matching the two waveforms that
            // ParseWaveformData fills.
            return new Result8MultiChannel(2, ap, WaveformLength, 4, NumGates);
        }
        #endregion

        #region public properties
        /// <summary>
        /// Each sample time takes two bytes, one per channel, which matches the stride used in
        /// ParseWaveformData.
        /// </summary>
        public override int NumBytesPerSample {
            get { return 2; }
        }
        #endregion
    }
}
