using System;

namespace nsNorriRix.nsHardware
{
	#region Board interfaces
	/// <summary>
	/// What every board class offers through ALBoard: identity, the values kept on the board,
	/// and the register dumps.
	/// </summary>
	public interface IALBoard
	{
		int SerialNumber { get; }
		string BoardType { get; }
		int FPGAVersion { get; }
		int OEMNumber { get; set; }
		int subSystemID { get; set; }
		int subVendorID { get; set; }
		int CustomerNumber { get; set; }
		string DumpFPGARegs();
		string DumpPLXRegs();
	}

	/// <summary>
	/// Channel parameters that carry a time-varying gain.
	/// </summary>
	public interface ITGC
	{
		TGC TGC { get; set; }
	}

	/// <summary>
	/// Acquisition parameters that carry the encoder trigger settings.
	/// </summary>
	public interface IEncTrigger
	{
		EncTrigger EncTrigger { get; set; }
	}
	#endregion

	#region Enums
	/// <summary>
	/// Trigger sources. The numbers are those of nsAPI.AcqParams.eTriggerMode, which the API
	/// assigns to this type by a cast; NoTrigger is known only to the hardware layer.
	/// </summary>
	public enum eTriggerMode
	{
		Software = 0,
		SMC = 1,
		SMC_Sync = 2,
		BNC = 3,
		BNC_Sync = 4,
		Encoder = 5,
		Threshold = 6,
		StaticHigh = 7,
		Synchronous = 8,
		StaticLow = 9,
		Undefined = 10,
		BNC_QTRIGtoSMC = 11,
		BNC_wSMC_Enable = 12,
		Advanced = 13,
		InternalRepRate = 14,
		A_Threshold = 15,
		B_Threshold = 16,
		ManualSoftware = 17,
		SoftwareSMCOutDisable = 18,
		NoTrigger = 19
	}

	/// <summary>
	/// TGC modes, numbered as nsAPI.TGC.eTGCMode. Continuous and tgcFollow256 are the absolute
	/// (not gate-following) mode, the one that clears the TGCFOLLOW bit.
	/// </summary>
	public enum eTGCMode
	{
		Absolute = 0,
		Continuous = 0,
		tgcFollow256 = 0,
		Gated = 1,
		Gated_Rising = 2,
		Gated_Falling = 3
	}

	public enum eEncoderMode { Quadrature = 0, StepDirection = 1, CWCCW = 2 }

	/// <summary>
	/// What a peak detector's gates are timed from. The value goes into the 3-bit GPRS field:
	/// 0 is the trigger (absolute time), 1 to 4 select the time of flight of follower slot 0 to
	/// 3 (FSF1 to FSF4). The other names are the API classes' spellings of the same values.
	/// </summary>
	public enum eReference
	{
		Absolute = 0,
		ABS = 0,
		ABSData = 0,
		Start = 0,
		START = 0,
		Trigger = 0,
		Neg = 0,
		FSF1 = 1,
		FSF2 = 2,
		FSF3 = 3,
		FSF4 = 4,
		FOLLOWER1 = 1,
		FOLLOWER2 = 2,
		FOLLOWER3 = 3,
		FOLLOWER4 = 4,
		Follower_1 = 1,
		Follower_2 = 2,
		Rising_Edge = 3,
		Falling_Edge = 4,
		Follower0 = 1,
		Follower1 = 1,
		Follower3 = 2,
		Follower2 = 3,
		Follower4 = 4,
		Follower5 = 4,
		RTG = 5
	}

	public enum eInputRange_AL1G { range_1000mV = 0, IR_1000 = 0, range_500mV = 1, range_250mV = 2, range_125mV = 3 }

	/// <summary>
	/// Written into the 2-bit DATAFMT field, so every value is 0 to 3.
	/// </summary>
	public enum eDataFormat_ALSASA { Fmt_8Bit = 0 }

	public enum eClockSource_AL4108 { Internal_OutputOff = 0, Internal_OutputOn = 1, ExternalClock = 2, ExternalReference = 3 }

	public enum eThresholdTriggerSource_AL4108 { ChanA = 0, ChanB = 1, ChanC = 2, ChanD = 3, LogicExp1 = 4, LogicExp2 = 5 }

	/// <summary>
	/// AL8xGT board styles, from bits 13:12 of the subsystem ID. D1500 (also called Calvaza and
	/// GT) is the 1.0/1.5 GHz style and has the value 0.
	/// </summary>
	public enum eBoardStyle { D1500 = 0, Calvaza = 0, GT = 0, D500 = 1, D1000 = 2 }

	/// <summary>
	/// Colours of the two-colour LEDs, written into 2-bit fields; yellow lights both.
	/// </summary>
	public enum LedColors { Black = 0, Red = 1, Green = 2, Yellow = 3 }
	#endregion
}

namespace nsNorriRix.nsHardware.nsAL212
{
	/// <summary>
	/// PCI device IDs that FPGA_8200 accepts. The _4BIT IDs are the 0x10xx (PCI) boards, which
	/// load the images without the "400" in their name, as 0x102C does in FPGA_212.
	/// </summary>
	public enum eAL212_Devices
	{
		kDevID_8200_4BIT = 0x1028,
		kDevID_8200 = 0x9028,
		kDevID_12200_4BIT = 0x102C,
		kDevID_12200 = 0x902C
	}
}

namespace nsNorriRix.nsHardware.nsAL8xGT
{
	/// <summary>
	/// Markers written to the PROFILE register to follow an acquisition on a logic analyser.
	/// </summary>
	public enum eProfileRegister
	{
		Idle = 0,
		Arm = 1,
		DMAInProgress = 2,
		DMATimeout = 3,
		DMADoneALNProcessing = 4,
		ALNDone = 5,
		OverRuns = 6
	}

	/// <summary>
	/// Subsystem IDs of the AL8xGT models; the S models add 0x100.
	/// </summary>
	public enum eBoardSubSystemID
	{
		AL81GT = 0x1,
		AL82GT = 0x2,
		AL83GT = 0x3,
		AL815GT = 0x4,
		AL805GT = 0x5,
		AL81GTS = 0x101,
		AL82GTS = 0x102,
		AL83GTS = 0x103,
		AL815GTS = 0x104,
		AL805GTS = 0x105
	}
}

namespace nsNorriRix.nsDebug
{
	/// <summary>
	/// PCB revisions that change the board's wiring. A board with no revision programmed is
	/// taken as revision 1, the first.
	/// </summary>
	public enum eBOARD_REVISION { AL4108_RevA = 1 }
}
