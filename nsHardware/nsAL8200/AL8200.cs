using System;
using nsNorriRix.nsHardware.SupportHW;
using nsNorriRix.nsHardware.nsAL212;

namespace nsNorriRix.nsHardware.nsAL8200 {
	/// <summary>Class 1.0.2855.17135
	/// 
	/// Summary of AL8200:
	/// 1G sample-per-second board with 2 channels.
	/// Connects to the PCI bus in a PC
	/// Contains a 16Mbyte memory buffer
	/// 
	/// <para>
	/// This is a General class to support the 8200 type boards:
	/// AL8200
	/// AL82004
	/// AL12200
	/// AL122004
	/// Each has different constants so we use subclasses to dynamically load the right one
	/// Since AL12200s cannot be physically distinguished from AL8200s, the user of these board
	/// classes must know which type he expects and make sure proper action is taken.
	/// The Attenuator available is different for AL8200 and AL12200 boards
	/// </para>
	/// Example:
	/// Data Rate = 1Gsamples/second = 1 waveform point every 10nanoseconds
	/// Resolution = 8 bits (1 Trace = 1Mbyte, 8 traces = 8Mbytes total)
	/// 
	/// <para>
	/// The memory buffer is set up as 1Mbyte sections, divided among Channels and GatesPerTrigger
	/// 
	/// Example A: 8200b has 16Mbytes with 8bit resolution. If 2 channels and 2 gates per trigger are used,
	/// 			the memory will hold 4 triggers at 512Kbytes (=128K samples) per trigger.
	/// 			The first 1M bytes is CH1, Gate1, CH1,Gate2
	/// 			The second 1M bytes is CH2, Gate1, CH2,Gate2
	/// 
	/// Example B: 8200b has 16Mbytes with 8bit resolution. If 2 channels and no gates are used,
	/// 			the memory will hold 8 triggers at 1M bytes (<=every 10ns) per trigger
	/// 		    In this mode you can choose to turn CH1 Follower (assuming a peak detector)
	///             on and CH2 Follower off (or vice versa). This means trace 1 is to the amp data
	///             as busy trace 2 is to time
	///             
	/// </para>
	/// <para>
	/// A new version of class ResultBase could have been created, but not warranted since each Result class would need to have 2
	/// versions; one for 8200 and one for 12200. This class can handle it by calculating a waveformscalefactor to use when accessing
	/// the waveform data. 
	/// </para>
	/// </summary>
	public class AL8200 : nsNorriRix.nsHardware.nsAL212.AL212 {
		#region --- Construction
		/// <summary>
		/// Constructor.  Allocate Peak detector arrays.  Requires an AcqParams structure
		/// </summary>
		/// <param name="BoardNumber">0...</param>
		public AL8200(long BoardNumber) : this(BoardNumber, true) {}

		/// <summary>
		/// Constructor.  Allocate Peak detector arrays.  Requires an AcqParams structure.
		/// specifies whether to load RBF file or not.
		/// </summary>
		/// <param name="BoardNumber">0...</param>
		/// <param name="LoadRBF">true to program the Xilinx FPGA - false otherwise</param>
		public AL8200(long BoardNumber, bool LoadRBF) : base(BoardNumber, LoadRBF) {}
		#endregion

		#region --- Public Data
		/// <summary>
		/// Typed view of the same object stored in the base "hardware" field, so 8200-only
		/// registers can be reached without casting.
		/// </summary>
		public HW_8200 AL8200_hardware;
		#endregion

		#region --- Creation
		/// <summary>create the hardware, referenced in multiple places</summary>
		protected override void CreateHardware(long BoardNumber, bool LoadRBF) {
			// Logging comes first, so a failure in the HW_8200 constructor below still leaves a
			// trace naming the board.
			LogMessage(tsMainTrace.TraceInfo, $"Board {BoardNumber}", "Creating 8200");
			this.DisplayLogLevels();
			// Building HW_8200 creates its FPGA_8200 through the CreateFPGA override, so
			// AL8200_FPGA is set once this returns.
			AL8200_hardware = new HW_8200(BoardNumber, LoadRBF);
			hardware = AL8200_hardware;			// also set hardware reference in base
		}

		/// <summary>create the Constants for the specific hardware</summary>
		protected override void CreateConstants() {
			// The typed field and the base Constants field must point at one instance, or base and
			// subclass code would read different per-model values.
			Constants_8200 = new Constants_AL8200();
			// because we use the base class' Constants variable often there, we want to set it here to the proper one
			this.Constants = Constants_8200;		// also set hardware reference in base
		}
		#endregion

		#region --- Configuration
		/// <summary>
		/// A fixed name: 12200 boards cannot be told apart from 8200 boards by hardware, so they
		/// also report "AL8200".
		/// </summary>
		public override string BoardType {
			get {
				return "AL8200";
			}
		}
		/// <summary>
		/// Programs the hardware control registers</br>
		/// SMCTRIGGERSKIP, INTERNALTRIGGERDELAY, WFDGFSF</br>
		/// </summary>
		protected override void ProgramAcqParams(AcqParams_AL212 ap) {
			// First let base do its thing, then we are free to update or add things
			base.ProgramAcqParams(ap);
			// The cast throws InvalidCastException unless the caller built AcqParams_AL8200, so
			// this board needs that subclass.
			AcqParams_AL8200 ap8200 = (AcqParams_AL8200) ap;
			AL8200_hardware.AL8200_FPGA.INTERNALTRIGGERDELAY = ap8200.InternalTriggerDelay;
			// The skip count is cleared to zero before the real value is written; with this write
			// left out, no data is acquired.
			AL8200_hardware.AL8200_FPGA.SMCTRIGGERSKIP = 0;				// otherwise no data is acquired
			AL8200_hardware.AL8200_FPGA.SMCTRIGGERSKIP = ap8200.SMCTriggerSkip;
			// The flag maps true to 1 (start at TriggerStart + SampleDelay) and false to 0 (use
			// the WaveformStart base).
			AL8200_hardware.AL8200_FPGA.WFDGFSF = (byte) ((ap8200.WaveformRelFSF)?1:0);						// new with 998
		}
		
		/// <summary>
		/// program the TGC values onto the board</br>
		/// </summary>
		protected override void ProgramTGC(AcqParams_AL212 ap) {
			// do the normal programming
			base.ProgramTGC(ap);
			// Only channel 0's TGC setting is used, and it drives the single board-wide sync bit
			// for both channels.
			AL8200_hardware.AL8200_FPGA.TGCRELSYNC = (byte)((ap.ChanParams[0].TGC.TGCRelUnsynchronized) ? 1:0);		// new < default = unsync'ed
		}
		
		/// <summary>
		/// Order matters: ENCTRIGEN is cleared, the pin swap and enable-on-zero bits are written,
		/// and only then is ENCTRIGEN set to 1 as the last step.
		/// </summary>
		protected override void ProgramEncoderParams(AcqParams_AL212 ap) {
			base.ProgramEncoderParams(ap);
			// The setting of the encoder enable should be done after the other params have been set
			hardware.FPGA.ENCTRIGEN = 0;
			// Make first channel show up as CHannel 2. 
			// This is a special case for the user-customized buildxilinx
			AL8200_hardware.AL8200_FPGA.ENCSWAPPINS = 1;
			// ENCSWAPPINS is always set to 1 here, so channel one always appears as channel 2
			// whatever the parameters say.
			AcqParams_AL8200 ap8200 = (AcqParams_AL8200) ap;
			// Same cast rule as in ProgramAcqParams: parameters must be AcqParams_AL8200.
			AL8200_hardware.AL8200_FPGA.ENCENONZERO = (byte)((ap8200.EncEnOnZero)? 1:0);
			// Set enable has to be last
			hardware.FPGA.ENCTRIGEN = 1;
		}

		/// <summary>
		/// move the waveform values from the data array to the Result's GateTable and peakdetector outputs as requested</br>
		/// This is slightly harder than with an AL12XG since we must fill the Waveform array (not a GateTable) AND we must
		/// fill one or 2 GateTables, since for an 8200, the 2 could be either 1 trace data + 1 trace time, or 2 traces of data.
		/// </para></br>
		/// </summary>
		/// <param name="data">one 1M byte buffer from the memory</param>
		/// <param name="Offset">determined by the caller</param>
		/// <param name="Len">WaveformLength</param>
		/// <param name="r"></param>
		protected override void ParseWaveformData(byte[] data, int Offset, int Len, ResultBase r) {
			// This cast needs r.Waveform to be an sbyte array, which BuildNewResult provides
			// through Result8.
			sbyte [] TempWaveform = (sbyte []) r.Waveform;
			// we can calculate a Waveformscalefactor, but it will always be 0 for the AL8200
			for (int i = 0; i < Len; i++) {
				// Each raw byte is reinterpreted as signed, so 0x80 becomes -128 and 0x7F stays
				// 127. Offset + Len must not exceed data.Length, or this throws
				// IndexOutOfRangeException.
				TempWaveform[i] = (sbyte) data[i+Offset];
			}
		}
		protected override nsNorriRix.nsHardware.ResultBase BuildNewResult(AcqParams_AL212 ap, int WaveformLength, int NumGates) {
			// 4 samples per DWord matches Constants_AL8200.SamplesPerDWord; both values must
			// change together.
			return new Result8(ap, WaveformLength, 4 /*SamplesPerDWord*/, NumGates);
		}
		protected override nsNorriRix.nsHardware.ResultBase[] CreateResultArray(int numTriggers) {
			// The array element type must match what BuildNewResult returns, or storing a result
			// fails with ArrayTypeMismatchException.
			return new Result8[numTriggers];
		}
		#endregion
		#region --- Constants
		internal Constants_AL8200	Constants_8200;
		internal class Constants_AL8200 : Constants_AL212 {
			public override int NumBytesPerSample {
				// 8-bit samples: one byte each, so one 32-bit DWord holds 4 samples.
				get {return 1;}
			}
			public override int SamplesPerDWord {
				get {return 4;}
			}
			/// <summary>
			/// AllowedRanges</br>
			/// The Adc Range (AR) field varies with the IntFactor (or interpolation factor) used.</br>
			/// The AR field in the sample registers must be set to 3, except when IntFactor=1,
			/// in which case it must be set to 0. </br>
			/// (100MHz, 500MHz, 1GHz) = default
			/// (50,250,500) = divide 2
			/// (33,166,333) = divide 3
			/// (25,125,250) = divide 4
			/// (20,100,200) = divide 5
			/// </summary>
			public override int IntOffset_AR(int IntFactor) {
				// Only interpolation factors 1, 2, 4 and 8 are accepted; any other value throws
				// exHardware.
				switch(IntFactor) {
					case 1:
						return 0;
					case 2:
						return 3;
					case 4:
						return 3;
					case 8:
						return 3;
					default:
						throw new exHardware("<IntOffset_AR> Invalid IntFactor");
				}
			}
			/// <summary>
			/// when the Memory controller state machine starts up it must start at an address 
			/// that is a multiple of 32 minus 1.  Zero is not a multiple so use -1.</br>
			/// Zero is never a multiple of 32 so we have to start at -1 (so the state machine wraps around to 32-1)</br>
			/// </summary>
			public override int ILengthCorrection_SR(int IntFactor) {
				// These values pair with ILengthCorrection2_SR. For each factor, the two values
				// sum to +1: 27-26, 61-60 and 123-122. Factor 1 is the exception, where both are
				// 0.
				switch(IntFactor) {
					case 1:
						return 0;
					case 2:
						return 27;
					case 4:
						return 61;
					case 8:
						return 123;
					default:
						throw new exHardware("<ILengthCorrection_SR> Invalid IntFactor");
				}
			}
			/// <summary>
			/// Negative counterpart of ILengthCorrection_SR, accepting the same set of factors.
			/// </summary>
			public override int ILengthCorrection2_SR(int IntFactor) {
				switch(IntFactor) {
					case 1:
						return 0;
					case 2:
						return -26; 	// -26
					case 4:
						return -60; 	// -60
					case 8:
						return -122; 	// -122
					default:
						throw new exHardware("<ILengthCorrection2_SR> Invalid IntFactor");
				}
			}
		}	// end AL8200 constants
		#endregion
	}	// end class AL8200
}
