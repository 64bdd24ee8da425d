using System;
using nsNorriRix.nsHardware.SupportHW;

namespace nsNorriRix.nsHardware {
	/// <summary>
	/// Used to store channel parameters for the 8xg boards (8200, and 12200)
	/// These parameters are stored as a group for each channel.
	/// The entire group is included as an element of the ChannelParam array in the AcqParams_AL8XG class.
	/// </summary>
	[Serializable]
	public class ChanParams_AL8XG : ChanParams {
		public ChanParams_AL8XG() {
		}
		/// <summary>
		/// Copy constructor used by Clone; per-channel copies start here.
		/// </summary>
		public ChanParams_AL8XG(ChanParams_AL8XG c) : base(c) {
		}
		public virtual object Clone() {
			return new ChanParams_AL8XG(this);
		}
	}	// end class

	/// <summary>
	/// Added 
	///    TriggerMode
	///    TriggerPol
	///    </br>
	/// Other Used member of AcqParams are
	///    ChanParams
	///    SampleRateDivisor
	///    AcqStart
	///    AcqLength
	///    WaveformStart
	///    WaveformLength
	///    PostTrigDelay
	///    </br>
	/// Unused members of AcqParams
	///    NumTriggers
	///    TriggerDelay
	///    VelocityInvalid
	///    WheelDiameter
	///    AllowSelfCalAcq
	///    TGCEnabled
	/// </summary>
	[Serializable]
	public class AcqParams_AL8XG : AcqParams {
		/// <summary>
		/// construct a valid 8XG AcqParams. ChannelParams is filled with child objects
		/// Defaults:
		/// </summary>
		private const int cAL8XG_NumberChannels	= 2;			// 8xg always has 2 channels
		/// <summary>Used for the channel-specific stuff</summary>
		public ChanParams_AL8XG [] ChanParams;

		/// <summary>a default constructor that shouldn't work - for English purposes only</summary>
		public AcqParams_AL8XG() {
			// Always throws; instances must be built with a processing-caps object.
			throw new System.Exception("Invalid Constructor Call for AcqParams_AL8XG");
		}
		/// <summary>
		/// a typical constructor for a 2xg board
		/// </summary>
		public AcqParams_AL8XG(nsNorriRix.nsHardware.SupportHW.IProcessingCaps pc) : this(pc, cAL8XG_NumberChannels) {}
		/// <summary>
		/// The general constructor for the AL8XG params
		/// </summary>
		/// <param name="pc"></param>
		/// <param name="NumChan"></param>
		internal AcqParams_AL8XG(nsNorriRix.nsHardware.SupportHW.IProcessingCaps pc, int NumChan) : base(NumChan) {
			// Fill in some defaults
			this.SampleRateDivisor		= 0;
			// Defaults: software trigger, polarity 1, and one delay block of 4 samples for both
			// acquisition and waveform.
			this.TriggerMode			= eTriggerMode.Software;
			this.TriggerPol				= 1;
			this.AcqStart				= 0;
			this.AcqLength				= 4;				// 1 delayblock.  in general this is num Gates * SamplesPerDWord
			this.WaveformStart			= 0;
			this.WaveformLength			= 4;				// in general this is numgates * SamplesPerGate
			this.BNCThreshold			= 2048;
			_EncTrigger					= new EncTrigger();
			// Sized from NumberChannels as set by base(NumChan), which is 2 through the public
			// constructor.
			this.ChanParams				= new ChanParams_AL8XG [NumberChannels];
			for(int i=0; i<NumberChannels; i++) {
				this.ChanParams[i]		= new ChanParams_AL8XG();
			}
			// do the only initializations left, and that is to set up an object to mimic the processing being done on the hardware,
			// this object will hold peak detector buffers
			this.Processing				= new ProcessingSetup(pc.NumFollowers, pc.NumPeakDetectors, pc.NumGatesPerPeakDetector);
		}

		/// <summary>
		/// perform a deep copy from the source to this instance
		/// </summary>
		public AcqParams_AL8XG(AcqParams_AL8XG ap) : base(ap) {
			// Fill in channelparams
			this.ChanParams				= new ChanParams_AL8XG [NumberChannels];
			// Each channel is copied by its own constructor, so the new array shares no
			// ChanParams_AL8XG objects with the source.
			for(int i=0; i<NumberChannels; i++) {
				this.ChanParams[i]		= new ChanParams_AL8XG(ap.ChanParams[i]);
			}
		}
		/// <summary>
		/// Returns a copy built by the copy constructor above.
		/// </summary>
		public virtual object Clone() {
			return new AcqParams_AL8XG(this);
		}
	}	// end class
}
