using System;
using nsNorriRix.nsHardware;
using nsNorriRix.nsHardware.SupportHW;
using nsNorriRix.nsHardware.nsAL212;

namespace nsNorriRix.nsHardware.nsAL8200 {
	/// <summary>Class 1.0.2855.17135
	/// This class holds the low level methods and private data for an 8200 board.
	/// Specific registers for an 8200 are done here.
	/// Most of the routines use the base class for the bulk of the work.
	/// </summary>
	/// <history>
	/// 	9/01,	Version 9.0.0	Significant differences from AL122XG board
	/// 	- Only use upper 8 bits of data bus, since data is 8bits wide (not 12 or 16)
	/// 	- uses different rbf files that do not have the selfcal functionality
	/// </history>
	public class FPGA_8200 : nsNorriRix.nsHardware.nsAL212.FPGA_212 {
		#region --- Construction, Destruction
		public FPGA_8200(long BoardNumber) : this(BoardNumber, true) {}
		public FPGA_8200(long BoardNumber, bool LoadRBF) : base(BoardNumber, LoadRBF) {}
		#endregion
		#region --- Public Data
		/// <summary>Gets/Sets number of usec after trigger that the acquisition begins.
		///	Attempts to set Registers with values less than zero (hardware minimum of 0)
		///	generate a ParameterValueOutOfRangeException</summary>
		public ushort INTERNALTRIGGERDELAY {
			// The register is word-sized, so the delay is limited to 0 to 65535.
			get { return (ushort) _INTERNALTRIGGERDELAY.Get();}
			set { _INTERNALTRIGGERDELAY.Set(value);}
		}
		/// <summary>Gets/Sets number of triggers to allow to occur before the first acquisition begins.
		///	Attempts to set Registers with values less than zero (hardware minimum of 0)
		///	generate a ParameterValueOutOfRangeException</summary>
		public byte SMCTRIGGERSKIP {
			// The register is byte-sized, so the skip count is limited to 0 to 255.
			get { return (byte) _SMCTRIGGERSKIP.Get();}
			set { _SMCTRIGGERSKIP.Set(value);}
		}
		// used by a customer-supplied board config - useful generally
		public byte ENCENONZERO {
			// Bit 6 (mask 0x40) of register 33; shares that byte with ENCSWAPPINS.
			get { return (byte) _ENCENONZERO.Get();}
			set { _ENCENONZERO.Set(value);}
		}
		// used by a customer-supplied board config
		public byte ENCSWAPPINS {
			// Bit 1 (mask 0x02) of register 33.
			get { return (byte) _ENCSWAPPINS.Get();}
			set { _ENCSWAPPINS.Set(value);}
		}
		// 0 means use WaveformStart base
		// 1 means use start at TriggerStart + SampleDelay
		public byte WFDGFSF {
			// Bit 5 (mask 0x20) of register 0.
			get { return (byte) _WFDGFSF.Get();}
			set { _WFDGFSF.Set(value);}
		}
		// 0 means the TGC block will increment once per trigger, even if it isn't
		//   pulsed (say for 2 channel w/ 1 gate).  For 2 channel, 1 gate please use
		//   this setting.
		// 1 means read, it always increments once per real trigger
		//   This better matches the 12xg model, with the 1trigger-per-channel style.
		// TGCRELSYNC used to be 0, now it is 1.  Used during SetupClock() function
		public byte TGCRELSYNC {
			// Bit 5 (mask 0x20) of register 208.
			get { return (byte) _TGCRELSYNC.Get();}
			set { _TGCRELSYNC.Set(value);}
		}
		#endregion
		#region --- Internal Data
		protected TRegister _INTERNALTRIGGERDELAY;
		protected TRegister _SMCTRIGGERSKIP;
		//Encoder registers
		protected TRegister _ENCENONZERO;
		protected TRegister _ENCSWAPPINS;
		protected TRegister _WFDGFSF;
		protected TRegister _TGCRELSYNC;
		#endregion
		#region --- Initialization
		protected override void SetupRegisters() {
			// The base registers are created first; these board-specific ones are added on top of
			// them.
			base.SetupRegisters();

			// A word register at offset 172 holds the trigger delay; a byte register at offset 175
			// holds the trigger skip.
			_INTERNALTRIGGERDELAY	= new TRegWord	(P, 172);
			_SMCTRIGGERSKIP			= new TRegByte	(P, 175);
			// used by a customer-supplied board config - useful generally
			_ENCENONZERO			= new TRegister	(P, 33, eREG_SIZE.RBW_BYTE, 0x40, 6);
			// used by a customer-supplied board config
			_ENCSWAPPINS			= new TRegister	(P, 33, eREG_SIZE.RBW_BYTE, 0x02, 1);
			// 0 means use WaveformStart base
			// 1 means use start at TriggerStart + SampleDelay
			_WFDGFSF				= new TRegister	(P, 0, eREG_SIZE.RBW_BYTE, 0x20, 5);
			// 0 means the TGC block will increment once per trigger, even if it isn't
			//   pulsed (say for 2 channel w/ 1 gate).  For 2 channel, 1 gate please use
			//   this setting.
			// 1 means read, it always increments once per real trigger
			//   This better matches the 12xg model, with the 1trigger-per-channel style.
			// TGCRELSYNC used to be 0, now it is 1.  Used during SetupClock() function
			_TGCRELSYNC				= new TRegister	(P, 208, eREG_SIZE.RBW_BYTE, 0x20, 5);

		}
		/// <summary>
		/// Accepts the 8-bit and 4-bit IDs of both the 8200 and the 12200, because the two boards
		/// share this FPGA class.
		/// </summary>
		protected override void CheckDeviceID() {
			if (DeviceID != (ushort) eAL212_Devices.kDevID_8200 && DeviceID != (ushort) eAL212_Devices.kDevID_8200_4BIT && DeviceID != (ushort) eAL212_Devices.kDevID_12200 && DeviceID != (ushort) eAL212_Devices.kDevID_12200_4BIT)
				throw new exHardware("DeviceID does not match an AL8200, AL82004, AL12200, or AL122004");
		}
		protected override string ConfigTagName(ushort DeviceID) {
			// The config key chosen here and the resource picked in RBFResourceName depend on the
			// same 4-bit ID test.
			if (DeviceID == (ushort)eAL212_Devices.kDevID_8200_4BIT || DeviceID == (ushort)eAL212_Devices.kDevID_12200_4BIT)
				return "AL8200_RBFFileName";
			else
				return "AL82004_RBFFileName";
		}
		protected override string RBFResourceName(ushort DeviceID) {
			// The firmware image is embedded as a resource, chosen by whether the ID is a 4-bit
			// variant.
			if (DeviceID == (ushort)eAL212_Devices.kDevID_8200_4BIT || DeviceID == (ushort) eAL212_Devices.kDevID_12200_4BIT)
				return "nsNorriRix.nsHardware.RBF_Files.al8200_b_0_1_2a.rbf";
			else
				return "nsNorriRix.nsHardware.RBF_Files.al8200_b_400_0_1_2B.rbf";
		}

		#endregion
	}	// end Class FPGA_8200
}
