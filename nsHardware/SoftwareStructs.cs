/*
 * Holds the settings objects for a four-channel acquisition setup: per-channel analog parameters,
 * threshold-trigger logic expressions, and the acquisition parameter set that owns them. Each
 * class copies itself through a copy constructor. That constructor builds new nested objects (TGC,
 * logic expressions, channel array) instead of sharing the source's references, and each Clone
 * method simply calls it. AcqParams_AL4108 must be built from an IProcessingCaps, which sizes its
 * processing setup.
 */
using System;
using nsNorriRix.nsHardware.SupportHW;

namespace nsNorriRix.nsHardware {
	/// <summary>
    /// channel parameters for the AL4108 (and AL212) acquisition system.
	/// </summary>
	[Serializable]
	public abstract class ChanParams : nsNorriRix.nsHardware.ITGC {
		public int InputRange;
		public int ADOffset;
		public bool Term50Ohm;
		public bool ACCoupled;
		public int Source;
		public int InputRangeDirect;
		public short InputOffset;
		public short VideoBalance;
		public int SignalThreshold;
		public TGC _tgc;

		public ChanParams() {
			InputRange = 0; 
			ADOffset = 0;
			Term50Ohm = false;
			ACCoupled = false;
			Source = 0;
			InputRangeDirect = 0;           
			// These three start at 0x800 (2048), while the other numeric fields start at zero and
			// the flags start false.
			InputOffset = 0x800;
			VideoBalance = 0x800;
			SignalThreshold =0x800;
			_tgc = new TGC();
		}

		/// <summary>
		/// Builds a fresh TGC from the source's, so the copy and the source hold separate TGC
		/// instances.
		/// </summary>
		public ChanParams(ChanParams c) {
			InputRange = c.InputRange; 
			ADOffset = c.ADOffset;
			Term50Ohm = c.Term50Ohm;
			ACCoupled = c.ACCoupled;
			Source = c.Source;
			InputRangeDirect = c.InputRangeDirect;           
			InputOffset = c.InputOffset;
			VideoBalance = c.VideoBalance;
			SignalThreshold =c.SignalThreshold;
			_tgc = new TGC(c._tgc);
		}

		//ITGC
		public TGC TGC {
			get {
				return _tgc;
			}
			// Stores the given reference directly, so the caller and this object share that TGC
			// instance.
			set {
				_tgc = value;
			}
		}
	}

	[Serializable]
	public class ChanParams_AL4108 : ChanParams {
		public bool VideoRec;
			
		public ChanParams_AL4108() {
		}
		public ChanParams_AL4108(ChanParams_AL4108 c):base(c) {
			VideoRec = c.VideoRec;
		}
		/// <summary>
		/// Returns a copy made by the copy constructor, which carries VideoRec along with the base
		/// fields.
		/// </summary>
		public virtual object Clone() {
			return new ChanParams_AL4108(this);
		}
	}


	[Serializable]
    public class ThresholdTriggerLogicExp_AL4108 : ICloneable
    {
        /// <summary>
        /// Each input A–D has a Mask/Pol pair; defaults leave every mask false and every polarity
        /// true.
        /// </summary>
        public bool Mask_A;
        public bool Pol_A;
        public bool Mask_B;
        public bool Pol_B;
        public bool Mask_C;
        public bool Pol_C;
        public bool Mask_D;
        public bool Pol_D;


        public ThresholdTriggerLogicExp_AL4108()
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

        public ThresholdTriggerLogicExp_AL4108(ThresholdTriggerLogicExp_AL4108 le)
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
            return new ThresholdTriggerLogicExp_AL4108(this);
        }
    }

    [Serializable]
    //Threshold Triggering Settings
    public class ThresholdTriggerSettings_AL4108 : ICloneable
    {
        public eThresholdTriggerSource_AL4108 Source;
        public bool EdgePol; //True : Rising, False: Falling
        public bool LogicExp1Enable;
        public bool LogicExp2Enable;
        public ThresholdTriggerLogicExp_AL4108 LogicExp1;
        public ThresholdTriggerLogicExp_AL4108 LogicExp2;

        public ThresholdTriggerSettings_AL4108()
        {
            Source = eThresholdTriggerSource_AL4108.ChanA;
            EdgePol = true; //Rising Edge
            LogicExp1Enable = false;
            LogicExp2Enable = false;
            LogicExp1 = new ThresholdTriggerLogicExp_AL4108();
            LogicExp2 = new ThresholdTriggerLogicExp_AL4108();
        }

		/// <summary>
		/// Dereferences both source expressions, so a source with a null LogicExp1 or LogicExp2
		/// throws NullReferenceException here.
		/// </summary>
		public ThresholdTriggerSettings_AL4108(ThresholdTriggerSettings_AL4108 s)  {
			Source = s.Source;
			EdgePol = s.EdgePol;
			LogicExp1Enable = s.LogicExp1Enable;
			LogicExp2Enable = s.LogicExp2Enable;
			LogicExp1 = new ThresholdTriggerLogicExp_AL4108(s.LogicExp1);
			LogicExp2 = new ThresholdTriggerLogicExp_AL4108(s.LogicExp2);
			
		}

		public object Clone() {
			return new ThresholdTriggerSettings_AL4108(this);
		}
    }

	[Serializable]
	public class AcqParams_AL4108:AcqParams {
        private const int cAL4108_NumberChannels = 4;

		public ThresholdTriggerSettings_AL4108 ThresholdTriggerSettings;
        public eClockSource_AL4108 ClockSource;

        public ChanParams_AL4108[] ChanParams;
		public AcqParams_AL4108() {
			// Always throws, so instances come only from the IProcessingCaps or copy constructors.
			throw new Exception ("Invalid Constructor Call for AcqParams_AL4108");
		}

		public AcqParams_AL4108(IProcessingCaps pc):this(pc,cAL4108_NumberChannels) {
		}

		/// <summary>
		/// Internal overload that accepts any channel count; the ChanParams array below is sized by
		/// the base class's NumberChannels.
		/// </summary>
		internal AcqParams_AL4108(IProcessingCaps pc,int NumChan):base(NumChan) {
			SampleRateDivisor = 0;
			TriggerMode = eTriggerMode.Software;
			TriggerPol = 1;
			AcqStart = 0;
			// Acquisition and waveform windows both start at offset 0 with length 4.
			AcqLength = 4;
			WaveformStart = 0;
			WaveformLength = 4;
			BNCThreshold = 0x800;
            ClockSource = eClockSource_AL4108.Internal_OutputOff;
            _EncTrigger = new EncTrigger();

            ChanParams = new ChanParams_AL4108[NumberChannels];
            for (int i = 0; i < NumberChannels; i++) {
                ChanParams[i] = new ChanParams_AL4108();
            }			

			// Reads pc directly, so a null pc throws NullReferenceException; the processing setup
			// is sized from its follower, peak-detector and gate counts.
			Processing = new ProcessingSetup(pc.NumFollowers, pc.NumPeakDetectors, pc.NumGatesPerPeakDetector);
			ThresholdTriggerSettings = new ThresholdTriggerSettings_AL4108();
		}

		/// <summary>
		/// The loop indexes ap.ChanParams by this object's NumberChannels, so the source array
		/// needs at least that many entries or IndexOutOfRangeException is thrown.
		/// </summary>
		public AcqParams_AL4108(AcqParams_AL4108 ap):base(ap) {

            ChanParams = new ChanParams_AL4108[NumberChannels];
            for (int i = 0; i < NumberChannels; i++) {
                ChanParams[i] = new ChanParams_AL4108(ap.ChanParams[i]);
            }			

			ThresholdTriggerSettings = new ThresholdTriggerSettings_AL4108(ap.ThresholdTriggerSettings);
            ClockSource = ap.ClockSource;
		}

		public virtual object Clone() {
			return new AcqParams_AL4108(this);
		}
	}
	
}
