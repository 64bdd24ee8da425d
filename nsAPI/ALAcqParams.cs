/*
 * Holds acquisition settings for several digitizer board families as public fields. AcqParams
 * carries the settings every board shares, and each board subclass fixes its channel count and
 * fills ChanParams with its own channel type. Each channel owns a gate tree and a TGC gain
 * profile. Copy constructors chain to the base, which copies the shared fields, and the subclass
 * then rebuilds ChanParams from the source's channels, so the copy gets its own channel objects,
 * cloned gate trees and TGCs. AddGate builds a channel's gate tree, and SetWaveformFromGateTree
 * turns channel 0's root gate into sample counts on a hardware parameter object.
 */
using System;
using System.Runtime.InteropServices;
namespace nsNorriRix.nsAPI
{
	/// <summary>
	/// Per-channel settings. The default constructor gives each channel an empty GateNode root, so
	/// AddGate on a fresh channel adds beneath that root unless the gate ID is "ABS".
	/// </summary>
	[ClassInterface(ClassInterfaceType.AutoDispatch)]
	public class ChanParams : ICloneable
	{
		public Voltage InputRange;
		public Voltage SignalThreshold;
		public GateNode GateTree;
		public int ADOffset = 0;
		/// <summary>
		/// Public, and also reached through the TGC property; both read and write the same
		/// reference. It starts as a TGC with an empty gain profile, which is TGC off.
		/// </summary>
		public TGC _tgc = new TGC();

		public ChanParams()
		{
			GateTree = new GateNode();
		}
		/// <summary>
		/// InputRange, SignalThreshold and ADOffset are assigned, while the gate tree and TGC are
		/// cloned, so replacing gates or TGC settings on the copy doesn't reach the source. The
		/// source's GateTree must be non-null, or the Clone call throws NullReferenceException.
		/// </summary>
		public ChanParams(ChanParams c)
		{
			InputRange = c.InputRange;
			SignalThreshold = c.SignalThreshold;
			ADOffset = c.ADOffset;
			GateTree = (GateNode) c.GateTree.Clone();
			// Reads the TGC property, which returns the same object as the source's _tgc field.
			_tgc = (TGC) c.TGC.Clone();
		}
		/// <summary>
		/// Virtual so each subclass returns its own type. The board copy constructors call it
		/// through a ChanParams reference and cast the result back to their channel type.
		/// </summary>
		public virtual object Clone()
		{
			return new ChanParams(this);
		}
		public TGC TGC
		{
			get
			{
				return _tgc;
			}
			set
			{
				_tgc = value;
			}
		}

	}
	[ClassInterface(ClassInterfaceType.AutoDispatch)]
	public class ChanParams_AL1G : ChanParams
	{
		public ChanParams_AL1G() : base()
		{
		}
		public ChanParams_AL1G(ChanParams_AL1G c) : base(c)
		{
		}
		/// <summary>
		/// The override keeps the runtime type when the channel is cloned through a ChanParams
		/// reference.
		/// </summary>
		public override object Clone()
		{
			return new ChanParams_AL1G(this);
		}

	}
	/// <summary>
	/// Neither constructor creates ChanParams, so each subclass must fill it. AddGate and
	/// SetWaveformFromGateTree index into it and throw if it is missing or the channel is out of
	/// range.
	/// </summary>
	[ClassInterface(ClassInterfaceType.AutoDispatch)]
	public abstract class AcqParams
	{
		public Frequency SampleRate;
		public eTriggerMode TriggerMode;
		public int AdvancedTriggerValue;

		/// <summary>
		/// The getter returns the enum name, not the short code the setter takes. A round trip
		/// keeps the mode only where the two agree: "BNC" survives, but a ManualSoftware mode reads
		/// back as "ManualSoftware", which the setter doesn't list, so it becomes Software.
		/// </summary>
		public string TrigMode
		{
			get
			{
				return TriggerMode.ToString();
			}
			set
			{
				switch (value)
				{
					case "SW":
						TriggerMode = eTriggerMode.Software;
						break;
					case "SWnoSMC":
						TriggerMode = eTriggerMode.SoftwareSMCOutDisable;
						break;
					case "Manual":
						TriggerMode = eTriggerMode.ManualSoftware;
						break;
					case "BNC":
						TriggerMode = eTriggerMode.BNC;
						break;
					case "BNC_Sync":
						TriggerMode = eTriggerMode.BNC_Sync;
						break;
					case "SMC":	
						TriggerMode = eTriggerMode.SMC;
						break;
					case "SMC_Sync":
						TriggerMode = eTriggerMode.SMC_Sync;
						break;
					case "Threshold":
						TriggerMode = eTriggerMode.Threshold;
						break;
					case "Encoder":
						TriggerMode = eTriggerMode.Encoder;
						break;
					case "Advanced":
						TriggerMode = eTriggerMode.Advanced;
						break;
					// Any unlisted string, and null, which a C# string switch also sends to
					// default, falls back to Software. Modes such as StaticHigh or InternalRepRate
					// can't be set through this property.
					default:
						TriggerMode = eTriggerMode.Software;
						break;
				}
			}
		}
		public byte TriggerPol;
		public Voltage BNCThreshold;
		public EncTrigger EncTrigger;
		public Time AcqStart;
		public Time WaveformStart;
		public int MultiTriggerCount;
		public Time MultiTriggerHoldoff;
		public ChanParams[] ChanParams;
		public double[] WaveFormFIRFilter;
		public bool ApplyWaveFormFIRFilter;
		public bool DisableAveraging;
		public int AcqStart_Samples;
		public int WaveformStart_Samples;
		public bool AlignedAveraging;

		/// <summary>
		/// Every parameter set holds its own encoder and digital I/O settings.
		/// </summary>
		protected AcqParams()
		{
			EncTrigger = new EncTrigger();
		}
		/// <summary>
		/// Copies the settings shared by every board. The encoder settings and the FIR filter are
		/// copied, not shared; each subclass copies its own ChanParams.
		/// </summary>
		protected AcqParams(AcqParams ap)
		{
			SampleRate = ap.SampleRate;
			TriggerMode = ap.TriggerMode;
			AdvancedTriggerValue = ap.AdvancedTriggerValue;
			TriggerPol = ap.TriggerPol;
			BNCThreshold = ap.BNCThreshold;
			// A source with no encoder settings gives the copy fresh defaults instead of null, so
			// the copy always has an EncTrigger.
			EncTrigger = (ap.EncTrigger == null) ? new EncTrigger() : (EncTrigger)ap.EncTrigger.Clone();
			AcqStart = ap.AcqStart;
			WaveformStart = ap.WaveformStart;
			MultiTriggerCount = ap.MultiTriggerCount;
			MultiTriggerHoldoff = ap.MultiTriggerHoldoff;
			// A double array clone copies every value, so filter edits on the copy leave the
			// source unchanged. A null filter stays null.
			WaveFormFIRFilter = (ap.WaveFormFIRFilter == null) ? null : (double[])ap.WaveFormFIRFilter.Clone();
			ApplyWaveFormFIRFilter = ap.ApplyWaveFormFIRFilter;
			DisableAveraging = ap.DisableAveraging;
			AcqStart_Samples = ap.AcqStart_Samples;
			WaveformStart_Samples = ap.WaveformStart_Samples;
			AlignedAveraging = ap.AlignedAveraging;
		}

		/// <summary>
		/// The four AddGate overloads share one rule and differ only in whether an edge mode and a
		/// Rectify flag are passed on to GateNode.
		/// </summary>
		public void AddGate(string ID, Time Start, Time Length, double Threshold, string Follows, int Channel)
		{
			// A missing tree, or the ID "ABS", makes this gate the new root and drops any gates
			// already on the channel. Any other ID goes to the existing tree's Add together with
			// Follows.
			if (ChanParams[Channel].GateTree == null | ID == "ABS")
			{
				ChanParams[Channel].GateTree = new GateNode(ID, ID, Start, Length, Threshold, Channel);
			}
			else
			{
				ChanParams[Channel].GateTree.Add(ID, ID, Start, Length, Threshold, Follows, Channel);
			}
		}
		/// <summary>
		/// Same rule as the first overload, with an edge mode passed to the node.
		/// </summary>
		public void AddGate(string ID, Time Start, Time Length, double Threshold, string Follows, eEdgeMode mode, int Channel)
		{
			if (ChanParams[Channel].GateTree == null | ID == "ABS")
			{
				ChanParams[Channel].GateTree = new GateNode(ID, ID, Start, Length, Threshold, mode, Channel);
			}
			else
			{
				ChanParams[Channel].GateTree.Add(ID, ID, Start, Length, Threshold, mode, Follows, Channel);
			}
		}
		/// <summary>
		/// Same rule, with the Rectify flag passed to the node.
		/// </summary>
		public void AddGate(string ID, Time Start, Time Length, double Threshold, string Follows, int Channel, bool Rectify)
		{
			if (ChanParams[Channel].GateTree == null | ID == "ABS")
			{
				ChanParams[Channel].GateTree = new GateNode(ID, ID, Start, Length, Threshold, Channel, Rectify);
			}
			else
			{
				ChanParams[Channel].GateTree.Add(ID, ID, Start, Length, Threshold, Follows, Channel, Rectify);
			}
		}
		/// <summary>
		/// Same rule, passing both the edge mode and Rectify.
		/// </summary>
		public void AddGate(string ID, Time Start, Time Length, double Threshold, string Follows, eEdgeMode mode, int Channel, bool Rectify)
		{
			if (ChanParams[Channel].GateTree == null | ID == "ABS")
			{
				ChanParams[Channel].GateTree = new GateNode(ID, ID, Start, Length, Threshold, mode, Channel, Rectify);
			}
			else
			{
				ChanParams[Channel].GateTree.Add(ID, ID, Start, Length, Threshold, mode, Follows, Channel, Rectify);
			}
		}
		/// <summary>
		/// Sets hw's windows in samples from the root gate of channel 0's tree, whose start becomes
		/// WaveformStart (the time software peak detection and FromWFStart times count from): the
		/// acquisition starts AcqStart after the trigger, and the waveform is the root gate, counted
		/// from AcqStart. The acquisition length is left to the caller.
		/// </summary>
		internal void SetWaveformFromGateTree(nsHardware.AcqParams hw)
		{
			// Channel 0's tree must have a root, or root.Start throws. Each conversion multiplies
			// microseconds by MHz and truncates toward zero through the int cast.
			double mhz = SampleRate.MHz;
			GateNode root = ChanParams[0].GateTree;
			// Side effect: this object's WaveformStart is overwritten with the root gate's start.
			WaveformStart = root.Start;
			hw.AcqStart = (int)(AcqStart.us * mhz);
			// The hardware waveform start counts from the acquisition start, not from the trigger.
			// At 100 MHz, with AcqStart 10 us and a root starting at 12 us and 5 us long,
			// hw.AcqStart = 1000, hw.WaveformStart = 1200 - 1000 = 200 and hw.WaveformLength =
			// 500.
			hw.WaveformStart = (int)(root.Start.us * mhz) - hw.AcqStart;
			hw.WaveformLength = (int)(root.Length.us * mhz);
		}
		/// <summary>
		/// Values are fixed explicitly. Of these, only the ten listed in the TrigMode setter can be
		/// set by string.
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
			Advanced =  13,
			InternalRepRate = 14,
			A_Threshold = 15,
			B_Threshold = 16,
			ManualSoftware = 17,
			SoftwareSMCOutDisable = 18
		}
	}
	[ClassInterface(ClassInterfaceType.AutoDispatch)]
	public class AcqParams_AL1G : AcqParams
	{
		public const int NumberChannels = 1;

		public AcqParams_AL1G() 
		{
			// One ChanParams_AL1G per channel, created here so the base-class array is never null
			// for this board.
			ChanParams = new ChanParams_AL1G[NumberChannels];
			for (int c = 0; c < NumberChannels; c++)
			{
				ChanParams[c] = new ChanParams_AL1G();
			}
		}
		/// <summary>
		/// Each source channel is cast to ChanParams_AL1G, so a channel of an unrelated type throws
		/// InvalidCastException. The copies are built as ChanParams_AL1G even when the source holds
		/// a derived channel type; AcqParams_AL81G_RTG replaces them afterwards.
		/// </summary>
		public AcqParams_AL1G(AcqParams_AL1G ap) : base(ap)
		{
			ChanParams = new ChanParams_AL1G[NumberChannels];
			for (int c = 0; c <NumberChannels; c++)
			{
				ChanParams[c] = new ChanParams_AL1G((ChanParams_AL1G) ap.ChanParams[c]);
			}
		}
		/// <summary>
		/// Declared virtual, not override, because AcqParams declares no Clone. AcqParams_AL500 and
		/// AcqParams_AL81G_RTG override it to return their own types.
		/// </summary>
		public virtual object Clone()
		{
			return new AcqParams_AL1G(this);
		}

	}

	[ClassInterface(ClassInterfaceType.AutoDispatch)]
	public class ChanParams_AL212 : ChanParams
	{
		public bool Term50Ohm = false;
		public bool ACCoupled = false;
		public int Source = 0;
		public int InputRangeDirect = 0;
		public short InputOffset = 0;
		public short VideoBalance = 0;
		/// <summary>
		/// On this board the input channel is a per-channel setting and defaults to A.
		/// </summary>
		public eInputChannel InputChannel = eInputChannel.A;

		public ChanParams_AL212() : base()
		{
		}
		public ChanParams_AL212(ChanParams_AL212 c) : base(c)
		{
			Term50Ohm = c.Term50Ohm;
			ACCoupled = c.ACCoupled;
			Source = c.Source;
			InputRangeDirect = c.InputRangeDirect;
			InputOffset = c.InputOffset;
			VideoBalance = c.VideoBalance;
			InputChannel = c.InputChannel;
		}
	
		public override object Clone()
		{
			return new ChanParams_AL212(this);
		}

	}
	[ClassInterface(ClassInterfaceType.AutoDispatch)]
	public class AcqParams_AL212 : AcqParams 
	{
		public const int NumberChannels = 1;
		public eClockSource_AL212 ClockSource;

		public AcqParams_AL212() : base()
		{
			ChanParams = new ChanParams_AL212[NumberChannels];
			for (int c = 0; c < NumberChannels; c++)
			{
				ChanParams[c] = new ChanParams_AL212();
			}
		}
		public AcqParams_AL212(AcqParams_AL212 ap) : base(ap)
		{
			// Holds ap's monitor while ClockSource and the channels are copied. The shared fields
			// were already copied by base(ap) before the lock is taken.
			lock (ap)
			{
				ClockSource = ap.ClockSource;
				ChanParams = new ChanParams_AL212[NumberChannels];
				for (int c = 0; c < NumberChannels; c++)
				{
					// Clone keeps the source channel's runtime type; the cast requires it to be
					// ChanParams_AL212 or derived from it.
					ChanParams[c] = (ChanParams_AL212) ap.ChanParams[c].Clone();
				}
			}
		}
		public virtual object Clone()
		{
			return new AcqParams_AL212(this);
		}

	}
	[ClassInterface(ClassInterfaceType.AutoDispatch)]
	public class ChanParams_AL4108 : ChanParams
	{
		public bool Term50Ohm = false;
		public bool ACCoupled = false;
		public int Source = 0;
		public int InputRangeDirect = 0;
		public short InputOffset = 0;
		public short VideoBalance = 0;


		public ChanParams_AL4108() : base()
		{
		}
		public ChanParams_AL4108(ChanParams_AL4108 c) : base(c)
		{
			Term50Ohm = c.Term50Ohm;
			ACCoupled = c.ACCoupled;
			Source = c.Source;
			InputRangeDirect = c.InputRangeDirect;
			InputOffset = c.InputOffset;
			VideoBalance = c.VideoBalance;
		}
	
		public override object Clone()
		{
			return new ChanParams_AL4108(this);
		}

	}

	[ClassInterface(ClassInterfaceType.AutoDispatch)]
	public class AcqParams_AL4108 : AcqParams
	{
		public const int NumberChannels = 4;
		public enum eClockSource
		{
			Internal_OutputOff = 0,
			Internal_OutputOn = 1,
			ExternalClock = 2,
			ExternalReference = 3,
		}
		public enum eThresholdTriggerSource
		{
			ChanA = 0,
			ChanB = 1,
			ChanC = 2,
			ChanD = 3,
			LogicExp1 = 4,
			LogicExp2 = 5,
		}
		/// <summary>
		/// One logic expression as a Mask and a Pol flag for each of the four channels. By default
		/// every mask is false and every polarity is true.
		/// </summary>
		public class ThresholdTriggerLogicExp : ICloneable
		{
			public bool Mask_A;
			public bool Pol_A;
			public bool Mask_B;
			public bool Pol_B;
			public bool Mask_C;
			public bool Pol_C;
			public bool Mask_D;
			public bool Pol_D;

			public ThresholdTriggerLogicExp()
			{
				Mask_A = false;
				Pol_A = true;
				Mask_B = false;
				Pol_B = true;
				Mask_C = false;
				Pol_C = true;
				Mask_D = false;
				Pol_D = true;
			}

			public ThresholdTriggerLogicExp(ThresholdTriggerLogicExp le)
			{
				Mask_A = le.Mask_A;
				Pol_A = le.Pol_A;
				Mask_B = le.Mask_B;
				Pol_B = le.Pol_B;
				Mask_C = le.Mask_C;
				Pol_C = le.Pol_C;
				Mask_D = le.Mask_D;
				Pol_D = le.Pol_D;
			}
			public object Clone()
			{
				return new ThresholdTriggerLogicExp(this);
			}

		}
		/// <summary>
		/// The threshold trigger source and edge polarity, plus two logic expressions that can each
		/// be enabled.
		/// </summary>
		public class ThresholdTriggerSettings : ICloneable
		{
			public eThresholdTriggerSource Source;
			public bool EdgePol;
			public bool LogicExp1Enable;
			public bool LogicExp2Enable;
			public ThresholdTriggerLogicExp LogicExp1;
			public ThresholdTriggerLogicExp LogicExp2;

			public ThresholdTriggerSettings()
			{
				Source = eThresholdTriggerSource.ChanA;
				EdgePol = true;
				LogicExp1Enable = false;
				LogicExp2Enable = false;
				LogicExp1 = new ThresholdTriggerLogicExp();
				LogicExp2 = new ThresholdTriggerLogicExp();
			}

			public ThresholdTriggerSettings(ThresholdTriggerSettings s)
			{
				Source = s.Source;
				EdgePol = s.EdgePol;
				LogicExp1Enable = s.LogicExp1Enable;
				LogicExp2Enable = s.LogicExp2Enable;
				// Both logic expressions are rebuilt rather than shared, so the source's LogicExp1
				// and LogicExp2 must be non-null.
				LogicExp1 = new ThresholdTriggerLogicExp(s.LogicExp1);
				LogicExp2 = new ThresholdTriggerLogicExp(s.LogicExp2);
			}
			public object Clone()
			{
				return new ThresholdTriggerSettings(this);
			}


		}
		public ThresholdTriggerSettings ThresholdTrigger;
		public eClockSource ClockSource;
		public AcqParams_AL4108() : base()
		{
			ChanParams = new ChanParams_AL4108[NumberChannels];
			for (int c = 0; c < NumberChannels; c++)
			{
				ChanParams[c] = new ChanParams_AL4108();
			}
			// Created here so a default AL4108 parameter set always has threshold trigger settings
			// to clone.
			ThresholdTrigger = new ThresholdTriggerSettings();
		}
		public AcqParams_AL4108(AcqParams_AL4108 ap) : base(ap)
		{
			ChanParams = new ChanParams_AL4108[NumberChannels];
			for (int c = 0; c < NumberChannels; c++)
			{
				ChanParams[c] = (ChanParams_AL4108) ap.ChanParams[c].Clone();
			}
			// Cloned, so the copy's logic expressions are separate objects from the source's.
			ThresholdTrigger = (ThresholdTriggerSettings) ap.ThresholdTrigger.Clone();
			ClockSource = ap.ClockSource;
		}
		public virtual object Clone()
		{
			return new AcqParams_AL4108(this);
		}

	}

	/// <summary>
	/// Adds no settings. It reuses the AL1G layout of one ChanParams_AL1G channel and overrides
	/// Clone to keep its own type.
	/// </summary>
	public class AcqParams_AL500 : AcqParams_AL1G
	{
		public AcqParams_AL500() : base()
		{
		}
		public AcqParams_AL500(AcqParams_AL500 ap) : base(ap)
		{
		}
		public override object Clone()
		{
			return new AcqParams_AL500(this);
		}
	}

	/// <summary>
	/// Default constructor swaps the plain GateNode root made by the base for a GateNode_RTG root.
	/// </summary>
	[ClassInterface(ClassInterfaceType.AutoDispatch)]
	public class ChanParams_RTG : ChanParams_AL1G
	{
		public ChanParams_RTG() : base()
		{
			GateTree = new GateNode_RTG();
		}
		public ChanParams_RTG(ChanParams_RTG c) : base(c)
		{
			// Replaces the tree clone made by ChanParams(c) with another clone of the source tree.
			GateTree = (GateNode) c.GateTree.Clone();
		}

		public override object Clone()
		{
			return new ChanParams_RTG(this);
		}
	}

	public class AcqParams_AL81G_RTG : AcqParams_AL1G
	{
		public AcqParams_AL81G_RTG() : base()
		{
			// Replaces the ChanParams_AL1G array built by the AL1G constructor, so channels hold
			// ChanParams_RTG.
			ChanParams = new ChanParams_RTG[NumberChannels];
			for (int c = 0; c < NumberChannels; c++)
			{
				ChanParams[c] = new ChanParams_RTG();
			}
		}
		public AcqParams_AL81G_RTG(AcqParams_AL81G_RTG ap) : base(ap)
		{
			// The AL1G copy constructor first built ChanParams_AL1G copies; they are discarded
			// here for ChanParams_RTG copies.
			ChanParams = new ChanParams_RTG[NumberChannels];
			for (int c = 0; c < NumberChannels; c++)
			{
				ChanParams[c] = new ChanParams_RTG((ChanParams_RTG) ap.ChanParams[c]);
			}
		}

		/// <summary>
		/// A relative threshold gate can never be the root. A missing tree, or the ID "ABS", throws
		/// exAPI instead of starting a tree. Otherwise the gate is built with its rise and fall
		/// thresholds and added beneath the gate named by Follows.
		/// </summary>
		public void AddGate(string ID, Time Start, Time Length, double Threshold, string Follows, int Channel, double RiseThres, double FallThres)
		{
			if (ChanParams[Channel].GateTree == null | ID == "ABS")
			{
				throw new exAPI("Can't have the Relative Threshold Gate at the Head of the GateTree.");
			}
			else
			{
				GateNode_RTG rtg = new GateNode_RTG(ID, ID, Start, Length, Threshold, Channel, RiseThres, FallThres);
				ChanParams[Channel].GateTree.Add(Follows, rtg);
			}
		}
		public override object Clone()
		{
			return new AcqParams_AL81G_RTG(this);
		}

	}

	[ClassInterface(ClassInterfaceType.AutoDispatch)]
	public class AcqParams_AL8200 : AcqParams_AL212
	{
		public ushort InternalTriggerDelay;
		public byte SMCTriggerSkip;
		public bool EncEnOnZero;
		public bool WaveformRelFSF1;

		public AcqParams_AL8200() : base()
		{
		}
		/// <summary>
		/// Holds ap's monitor only while the four AL8200 fields are copied. AcqParams_AL212's
		/// constructor has already copied the rest.
		/// </summary>
		public AcqParams_AL8200(AcqParams_AL8200 ap) : base(ap)
		{
			lock (ap)
			{
				InternalTriggerDelay = ap.InternalTriggerDelay;
				SMCTriggerSkip = ap.SMCTriggerSkip;
				WaveformRelFSF1 = ap.WaveformRelFSF1;
				EncEnOnZero = ap.EncEnOnZero;
			}
		}
		public override object Clone()
		{
			return new AcqParams_AL8200(this);
		}

	}


	/// <summary>
	/// Channel settings with only an input offset beyond the shared ones.
	/// </summary>
	[ClassInterface(ClassInterfaceType.AutoDispatch)]
	public class ChanParams_AL8XG : ChanParams
	{
		public short InputOffset = 0;
		public ChanParams_AL8XG() : base()
		{
		}
		public ChanParams_AL8XG(ChanParams_AL8XG c) : base(c)
		{
			InputOffset = c.InputOffset;
		}
	
		public override object Clone()
		{
			return new ChanParams_AL8XG(this);
		}

	}

	[ClassInterface(ClassInterfaceType.AutoDispatch)]
	public class AcqParams_AL8XG : AcqParams
	{
		/// <summary>
		/// Two channels, each a ChanParams_AL8XG.
		/// </summary>
		public const int NumberChannels = 2;
		public enum eClockSource
		{
			Internal_OutputOff = 0,
			Internal_OutputOn = 1,
			ExternalClock = 2,
			ExternalReference = 3,
		}
		public eClockSource ClockSource;
		public AcqParams_AL8XG() : base()
		{
			ChanParams = new ChanParams_AL8XG[NumberChannels];
			for (int c = 0; c < NumberChannels; c++)
			{
				ChanParams[c] = new ChanParams_AL8XG();
			}
		}
		public AcqParams_AL8XG(AcqParams_AL8XG ap) : base(ap)
		{
			ClockSource = ap.ClockSource;
			ChanParams = new ChanParams_AL8XG[NumberChannels];
			for (int c = 0; c < NumberChannels; c++)
			{
				ChanParams[c] = (ChanParams_AL8XG) ap.ChanParams[c].Clone();
			}
		}
		public virtual object Clone()
		{
			return new AcqParams_AL8XG(this);
		}

	}

	[ClassInterface(ClassInterfaceType.AutoDispatch)]
	public class ChanParams_AL8xGT : ChanParams
	{
		public short InputOffset = 0;
		public ChanParams_AL8xGT() : base()
		{
		}
		public ChanParams_AL8xGT(ChanParams_AL8xGT c) : base(c)
		{
			InputOffset = c.InputOffset;
		}
	
		public override object Clone()
		{
			return new ChanParams_AL8xGT(this);
		}

	}

	[ClassInterface(ClassInterfaceType.AutoDispatch)]
	public class AcqParams_AL8xGT : AcqParams
	{
		public const int NumberChannels = 2;
		public enum eClockSource
		{
			Internal_OutputOff = 0,
			Internal_OutputOn = 1,
			ExternalClock = 2,
			ExternalReference = 3,
		}
		public enum eTriggerWidth
		{
			Normal = 0,
			Medium = 1,
			Long = 2,
			EntireAcq = 3,
		}
		public eClockSource ClockSource;
		public eTriggerWidth triggerWidth;
		public bool UseArmTrigger;
		/// <summary>
		/// Unlike AL212, where it is a per-channel field, the input channel here belongs to the
		/// whole parameter set.
		/// </summary>
		public eInputChannel InputChannel = eInputChannel.A;

		public AcqParams_AL8xGT() : base()
		{
			ChanParams = new ChanParams_AL8xGT[NumberChannels];
			for (int c = 0; c < NumberChannels; c++)
			{
				ChanParams[c] = new ChanParams_AL8xGT();
			}
		}
		public AcqParams_AL8xGT(AcqParams_AL8xGT ap) : base(ap)
		{
			// ClockSource, InputChannel, triggerWidth and UseArmTrigger are copied here.
			ClockSource = ap.ClockSource;
			InputChannel = ap.InputChannel;
			ChanParams = new ChanParams_AL8xGT[NumberChannels];
			for (int c = 0; c < NumberChannels; c++)
			{
				ChanParams[c] = (ChanParams_AL8xGT) ap.ChanParams[c].Clone();
			}
			triggerWidth = ap.triggerWidth;
			UseArmTrigger = ap.UseArmTrigger;
		}
		public virtual object Clone()
		{
			return new AcqParams_AL8xGT(this);
		}

	}

	/// <summary>
	/// Gain profile settings for one channel.
	/// </summary>
	[ClassInterface(ClassInterfaceType.AutoDispatch)]
	public class TGC : ICloneable
	{
		public enum eTGCMode
		{
			Absolute = 0,
			Gated = 1,
			Gated_Rising = 2,
			Gated_Falling = 3,
		}
		/// <summary>
		/// TGC off: an empty gain profile in Absolute mode.
		/// </summary>
		public TGC()
		{
			GainProfile = new Voltage[0];
			Mode = eTGCMode.Absolute;
		}
		public TGC(TGC t)
		{
			// A new array of the same length gets each element, so resizing or replacing entries
			// on the copy doesn't touch the source. The source's GainProfile must be non-null.
			GainProfile = new Voltage[t.GainProfile.Length];
			for (int a = 0; a < t.GainProfile.Length; a ++)
			{
				GainProfile[a] = t.GainProfile[a];
			}
			Mode = t.Mode;
			GateStart = t.GateStart;
			Holdoff = t.Holdoff;
			ApplyFilter = t.ApplyFilter;
		}

		public Voltage[] GainProfile;
		public eTGCMode Mode;
		public Time GateStart;
		public Time Holdoff;
		public bool ApplyFilter = false;

		public Object Clone()
		{
			return new TGC(this);
		}

	}

	/// <summary>
	/// Encoder trigger and digital I/O settings. Every field has an initializer, so the empty
	/// constructor leaves all of them at those defaults.
	/// </summary>
	[ClassInterface(ClassInterfaceType.AutoDispatch)]
	public class EncTrigger : ICloneable
	{
		public EncTrigger()
		{}
		/// <summary>
		/// Field-by-field copy of every setting.
		/// </summary>
		public EncTrigger(EncTrigger e)
		{
			Increment = e.Increment;
			LowerLimitPosition = e.LowerLimitPosition;
			UpperLimitPosition = e.UpperLimitPosition;
			DirectionControl = e.DirectionControl;
			DirectionPol = e.DirectionPol;
			Mode = e.Mode;
			Select = e.Select;
			DigitalIO_Dir0 = e.DigitalIO_Dir0;
			DigitalIO_Dir1 = e.DigitalIO_Dir1;
			DigitalIO = e.DigitalIO;
			EnableDualTrigger = e.EnableDualTrigger;
			DualTriggerDelay1 = e.DualTriggerDelay1;
			DualTriggerDelay2 = e.DualTriggerDelay2;
			ClearCounters = e.ClearCounters;
		}

		public bool ClearCounters = false;
		public Int16 Increment = 0;
		public enum eEncoderMode 
		{
			Quadrature = 0,
			StepDirection = 1,
			CWCCW = 2,
		}
		public int LowerLimitPosition = 0;
		public int UpperLimitPosition = 0;
		public byte DirectionControl = 0;
		public byte DirectionPol = 0;
		public eEncoderMode Mode = eEncoderMode.Quadrature;
		public byte Select = 0;

		public bool DigitalIO_Dir0 = false;
		public bool DigitalIO_Dir1 = false;

		public Int16 DigitalIO = 0;

		public bool EnableDualTrigger = false;
		public int DualTriggerDelay1 = 0;
		public int DualTriggerDelay2 = 0;


		public object Clone()
		{
			return new EncTrigger(this);
		}
	}
	


}
