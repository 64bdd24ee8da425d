using System;

namespace nsNorriRix.nsHardware.nsAL4108 {
	/// <summary>
	/// Single-channel variant: every sample byte belongs to channel 0, and all four converters are
	/// routed to the inputs in the ProgramChannelParams override.
	/// </summary>
	public class AL4108_1C : AL4108 {
		public AL4108_1C(long BoardNumber) : this(BoardNumber, true) {
		}
		public AL4108_1C(long BoardNumber, bool LoadRBF)
			: base(BoardNumber, LoadRBF) {
			LogMessage(tsMainTrace.TraceVerbose, string.Format("Board {0}", BoardNumber), "Creating 4108_1C");
			this.hardware.FPGA.ADIMODE = 3;
			// Skew words are little-endian pairs in the user EEPROM (high byte at the odd
			// address). A value of 0xffff is treated as unprogrammed, so a default is written
			// instead. Example: Data[377]=0x08, Data[376]=0x10 gives 0x0810.
			UInt16 FrontPanelClockSkewCorrection = (UInt16)(hardware.userEEPROM.Data[377] << 8 | hardware.userEEPROM.Data[376]);
			// Only converter A falls back to 0x800; B, C and D fall back to 0x000.
			if (FrontPanelClockSkewCorrection != 0xffff) hardware.dacs["A_ClockSkew"] = FrontPanelClockSkewCorrection;
			else hardware.dacs["A_ClockSkew"] = 0x800;
			FrontPanelClockSkewCorrection = (UInt16)(hardware.userEEPROM.Data[395] << 8 | hardware.userEEPROM.Data[394]);
			if (FrontPanelClockSkewCorrection != 0xffff) hardware.dacs["B_ClockSkew"] = FrontPanelClockSkewCorrection;
			else hardware.dacs["B_ClockSkew"] = 0x000;	// B and D default to 0.
			FrontPanelClockSkewCorrection = (UInt16)(hardware.userEEPROM.Data[413] << 8 | hardware.userEEPROM.Data[412]);
			if (FrontPanelClockSkewCorrection != 0xffff) hardware.dacs["C_ClockSkew"] = FrontPanelClockSkewCorrection;
			else hardware.dacs["C_ClockSkew"] = 0x000;
			FrontPanelClockSkewCorrection = (UInt16)(hardware.userEEPROM.Data[431] << 8 | hardware.userEEPROM.Data[430]);
			if (FrontPanelClockSkewCorrection != 0xffff) hardware.dacs["D_ClockSkew"] = FrontPanelClockSkewCorrection;
			else hardware.dacs["D_ClockSkew"] = 0x000;	// B and D default to 0.
        }
		~AL4108_1C() {
			LogMessage(tsMainTrace.TraceVerbose, "Destructor AL4108_1C", "Destroying 4108_1C");
		}

		#region subclass abstract member properties
		public override string BoardType {
			get { return "AL4108_1C"; }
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
			// The calibration word from EEPROM bytes 16/17 is added to the requested offset, and
			// the cast to UInt16 wraps any sum outside 0..65535 instead of failing.
			hardware.dacs["A_InputOffset"] = (UInt16)(cp.InputOffset + hardware.userEEPROM.Data[16 + 1] * 256 + hardware.userEEPROM.Data[16]);
			// Input offset is written before video balance, because the input offset setting also
			// changes the video balance.
			hardware.dacs["A_VideoBalance"] = (UInt16)(cp.VideoBalance);
			hardware.dacs["A_ThresholdTrigRef"] = (UInt16)(cp.SignalThreshold);

			hardware.FPGA.ADCCOUPLE = (byte)(cp.ACCoupled ? 0 : 1);
			hardware.FPGA.A50TERM = (byte)1;
			hardware.FPGA.AINRANGE = (byte)cp.InputRangeDirect;

			int rcidx = 0;
			// rcidx steps by 2 because each range has its own two-byte calibration word. A range
			// outside 0..3 uses the 250mV words.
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
			// Per-converter calibration blocks start 18 bytes apart (360, 378, 396, 414). Fine
			// gain words come first in each block, and AD offset words follow 8 bytes later.
			hardware.dacs["A_FineGain"] = (UInt16)((hardware.userEEPROM.Data[361 + rcidx] << 8) + hardware.userEEPROM.Data[360 + rcidx]);
			hardware.dacs["B_FineGain"] = (UInt16)((hardware.userEEPROM.Data[379 + rcidx] << 8) + hardware.userEEPROM.Data[378 + rcidx]);
			hardware.dacs["C_FineGain"] = (UInt16)((hardware.userEEPROM.Data[397 + rcidx] << 8) + hardware.userEEPROM.Data[396 + rcidx]);
			hardware.dacs["D_FineGain"] = (UInt16)((hardware.userEEPROM.Data[415 + rcidx] << 8) + hardware.userEEPROM.Data[414 + rcidx]);
			// Each converter's AD offset takes the ADOffset of its own ChanParams entry, so
			// ChanParams must hold at least four entries.
			hardware.dacs["A_ADOffset"] = (UInt16)(cp.ADOffset + (hardware.userEEPROM.Data[369 + rcidx] << 8) + hardware.userEEPROM.Data[368 + rcidx]);
			// do the next one for completeness, but I don't think we need it since a chan 1 AC should
			// already set all the ad offsets
			cp = ap.ChanParams[1];
			hardware.dacs["B_ADOffset"] = (UInt16)(cp.ADOffset + (hardware.userEEPROM.Data[387 + rcidx] << 8) + hardware.userEEPROM.Data[386 + rcidx]);
			cp = ap.ChanParams[2];
			hardware.dacs["C_ADOffset"] = (UInt16)(cp.ADOffset + (hardware.userEEPROM.Data[405 + rcidx] << 8) + hardware.userEEPROM.Data[404 + rcidx]);
			cp = ap.ChanParams[3];
			hardware.dacs["D_ADOffset"] = (UInt16)(cp.ADOffset + (hardware.userEEPROM.Data[423 + rcidx] << 8) + hardware.userEEPROM.Data[422 + rcidx]);

			// common for all modes
			hardware.FPGA.AADSRC = 2;	// chan 1
			hardware.FPGA.BADSRC = 3;	// chan 3
			hardware.FPGA.CADSRC = 2;	// chan 1
			hardware.FPGA.DADSRC = 3;	// chan 3

			if (ap.TriggerMode == eTriggerMode.BNC) hardware.dacs["BNCTriggerRef"] = (UInt16)(ap.BNCThreshold);
		}
		protected override int Granularity {
			get { return 4; }
		}
		protected override int StartDivideFactor {
			get { return 4; }
		}
		/// <summary>
		/// GranOff is counted in samples, and one sample is one byte here, so it is added unscaled.
		/// </summary>
		protected override void ParseWaveformData(Byte[] data, int Offset, int Len, int GranOff, Result8MultiChannel r, AcqParams_AL4108 ap) {
			sbyte[] chan0 = (sbyte[])r.Channel[0].Waveform;

			for (int ii = 0; ii < Len; ii++) {
				chan0[ii] = (sbyte)data[ii + Offset + GranOff];
			}
		}
		protected override Result8MultiChannel BuildNewResult(AcqParams_AL4108 ap, int WaveformLength, int[] NumGates) {
			// Only one channel result is built, while the fourth argument stays 4 as in the
			// two-channel variant.
			return new Result8MultiChannel(1, ap, WaveformLength, 4, NumGates);
		}
		#endregion

		#region public properties
		public override int NumBytesPerSample {
			get { return 1; }
		}
		#endregion
	}
}
