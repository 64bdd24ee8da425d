/*
 * Holds the settings for one acquisition on a single-channel digitizer and copies them field by
 * field. AcqParams_AL212 passes its channel count to the AcqParams base, which fixes
 * NumberChannels before the subclass sizes its ChanParams array from it. The parameterless
 * constructors throw, so instances come only from the capability-based constructor or a copy
 * constructor. Clone always goes through the copy constructors, which rebuild the TGC,
 * ProcessingSetup and channel objects rather than reusing the source's.
 */
using System;
using nsNorriRix.nsHardware.SupportHW;//ITGC
using eInputChannel = nsNorriRix.nsAPI.eInputChannel;
using eClockSource_AL212 = nsNorriRix.nsAPI.eClockSource_AL212;
namespace nsNorriRix.nsHardware
{
	#region ChanParams_Al212
	/// <summary>
	/// Channel Parameters for Ch1 ChannelA and ChannelB respectively
	/// Is Part of AcqParams_AL212
	/// </summary>
	[Serializable]
	public class ChanParams_AL212:ITGC,ICloneable
	{
		/// <summary>
		/// Set by the default constructor and rebuilt from the source in the copy constructor; the
		/// TGC property setter stores the given reference as is.
		/// </summary>
		public TGC _tgc;
		public int InputRange=0;
		public int InputOffset=0;
		public int ADOffset=0;
		public eInputChannel InputChannel=eInputChannel.A;
		public bool Term50Ohm=false;
		public bool ACCoupled=false;
		public bool VideoENA=false;
		public int SignalThreshold=2048;
		public ChanParams_AL212()
		{
			_tgc=new TGC();
		}
		/// <summary>
		/// Copies every field of c, so c must be non-null with a non-null _tgc.
		/// </summary>
		public ChanParams_AL212(ChanParams_AL212 c)
		{
			this.InputRange=c.InputRange;
			this.InputOffset=c.InputOffset;
			this.ADOffset=c.ADOffset;
			this.InputChannel=c.InputChannel;
			this.Term50Ohm=c.Term50Ohm;
			this.ACCoupled=c.ACCoupled;
			this.VideoENA=c.VideoENA;
			this.SignalThreshold=c.SignalThreshold;
			// Built with new TGC from the source's object rather than assigned, unlike every other
			// field here.
			this._tgc=new TGC(c._tgc);	
		}
		/// <summary>
		/// Delegates to the copy constructor; virtual so a subclass can return its own type.
		/// </summary>
		public virtual object Clone()
		{
			
			ChanParams_AL212 c=new ChanParams_AL212(this);
			return c;
		}

        public TGC TGC
        {
            get { return _tgc; }
            set { _tgc = value; }
        }
    }
	#endregion
	#region AcqParams Abstract Class
	/// <summary>
	/// Basis for an Acquisitionparameter Requst
	/// </summary>
	[Serializable]
	public abstract class AcqParams:IEncTrigger
	{
		public int SampleRateDivisor;
		public int InterpolationFactor=1;			//Interpolation Factor between Acquired Samples									
		public bool SetAllAcqParameters=true;		//Should Parameters be send to HW no matter what State HW is?
		public readonly int NumberChannels=1;		//no of Chans to be acquired e.g. Al212 Dual -> 2														
		public eTriggerMode TriggerMode;			//Trigger mode 
		public int MultiTriggerCount=0;
		public int MultiTriggerHoldoff=0;			//In Multitrigger mode-->TriggerHoldoff								
		public int AdvancedTriggerValue;			//value to be stored into the advanced Trigger												
		public byte TriggerPol;						//Trigger Polarity  Rising or Falling						 	
		public int BNCThreshold;					//Trigger Level if applicable
		public int AcqStart;						//Acquisition Start								
		public int AcqLength;	
		public int WaveformStart;					
		public int WaveformLength;	
		public int FullWaveFormDownloads;
		public EncTrigger _EncTrigger;
		public ProcessingSetup Processing;

		/// <summary>
		/// The Corrected, Granularity, PreTrigger, Normal/Full and Transfered fields and
		/// isExtraStartSamples_SR are not copied by the copy constructor, so a copy starts with
		/// their defaults.
		/// </summary>
		internal int CorrectedAcqLength=0;
		internal int CorrectedStart=0;
		internal int CorrectedWaveformLength=0;	
		internal int isAStart_AR;
		internal int isDStart_DR;
		internal int isIStart_SR;
		internal int isALength;
		internal int isDLength;
		internal int isILength;
		internal int isDMAWaveformLength;
		internal int isDMAFullWaveformLength;
		internal bool PreTrigger=false;
		internal int ProcessedTriggers=0;
		internal int GranularityOffset=0;
		internal int NormalWaveformLength=0;
		internal int FullWaveformLength=0;
		internal int TransferedNormalWaveformLength=0;
		internal int TransferedFullWaveformLength=0;
		public int isDMAResultSize;
		public int isExtraStartSamples_SR;
		public bool isExtendedFormat;

		//Constructors
		public AcqParams()
		{
			// Any subclass must chain to a constructor that takes an argument, because an implicit
			// base() call lands here and throws.
			throw new Exception("Invalid Constructor Call for AcqParams");
		}

		public AcqParams(int NumberChannels)
		{
			// NumberChannels is readonly, so it can be set only here or in the copy constructor.
			this.NumberChannels=NumberChannels;
		}


		/// <summary>
		/// Clone constructor for Base Class
		/// </summary>
		/// <param name="ap"></param>
		public AcqParams(AcqParams ap)
		{
			this.NumberChannels=ap.NumberChannels;
			this.SampleRateDivisor=ap.SampleRateDivisor;
			this.InterpolationFactor=ap.InterpolationFactor;
			this.SetAllAcqParameters=ap.SetAllAcqParameters;
			this.TriggerMode=ap.TriggerMode;
			this.TriggerPol=ap.TriggerPol;
			this.AcqStart=ap.AcqStart;
			this.AcqLength=ap.AcqLength;
			this.WaveformStart=ap.WaveformStart;
			this.WaveformLength=ap.WaveformLength;
			this.FullWaveFormDownloads=ap.FullWaveFormDownloads;
			this.MultiTriggerCount=ap.MultiTriggerCount;
			this.MultiTriggerHoldoff=ap.MultiTriggerHoldoff;
			this.ProcessedTriggers=ap.ProcessedTriggers;
			this.BNCThreshold=ap.BNCThreshold;
			// Assigned as is, whereas Processing on the next line is rebuilt through new
			// ProcessingSetup.
			this._EncTrigger=ap._EncTrigger;
			this.AdvancedTriggerValue=ap.AdvancedTriggerValue;
			this.Processing=new ProcessingSetup(ap.Processing);
			this.isAStart_AR=ap.isAStart_AR;
			this.isDStart_DR=ap.isDStart_DR;
			this.isIStart_SR=ap.isIStart_SR;
			this.isALength=ap.isALength;
			this.isDLength=ap.isDLength;
			this.isILength=ap.isILength;
			this.isDMAWaveformLength=ap.isDMAWaveformLength;
			this.isDMAFullWaveformLength=ap.isDMAFullWaveformLength;
			this.isDMAResultSize=ap.isDMAResultSize;
			this.isExtendedFormat=ap.isExtendedFormat;
		}

		//Published Properties
		public EncTrigger EncTrigger
		{
			get{return _EncTrigger;}
			set
			{
				_EncTrigger = value;
			} 
		}

		/// <summary>
		/// Gives five lines, each ending in "\n"; for a fresh AcqParams_AL212 they read "SRD= 0",
		/// "AcqStart= 0", "AcqLen= 4", "WFStart= 0", "WFLength= 4".
		/// </summary>
		public override string ToString()
		{
			string re="";
			re+="SRD= "+SampleRateDivisor.ToString()+"\n";
			re+="AcqStart= "+AcqStart.ToString()+"\n";
			re+="AcqLen= "+AcqLength.ToString()+"\n";
			re+="WFStart= "+WaveformStart.ToString()+"\n";
			re+="WFLength= "+WaveformLength.ToString()+"\n";
			return re;
		}

	}
	#endregion
	#region AcqParams_Al212
	[Serializable]
	public class AcqParams_AL212:AcqParams
	{
		//Constants
		const int cAL212_NumberChannels=1;
		//Published Variables
		public eClockSource_AL212 ClockSource;
		/// <summary>
		/// Holds one entry per acquired channel, with a length equal to NumberChannels, which is 1
		/// for this class.
		/// </summary>
		public ChanParams_AL212[] ChanParams;
		public AcqParams_AL212()
		{
			throw new Exception("Invalid Constructor Call for AcqParams_AL212");	
		}
		/// <summary>
		/// The base call runs first and sets NumberChannels to the constant 1, which the array
		/// sizing and loop below rely on.
		/// </summary>
		public AcqParams_AL212(SupportHW.IProcessingCaps pc):base(cAL212_NumberChannels)
		{
			this.SampleRateDivisor=0;
			this.TriggerMode=eTriggerMode.Software;
			this.TriggerPol=1;
			this.AcqStart=0;
			this.AcqLength=4;
			this.WaveformStart=0;
			this.WaveformLength=4;
			this.BNCThreshold=2048;
			this.ClockSource=eClockSource_AL212.Internal_OutputOff;
			this._EncTrigger=new EncTrigger();

			// Each slot gets its own ChanParams_AL212, so the channels share no TGC.
			ChanParams=new ChanParams_AL212[NumberChannels];//numberofChans in Base
			for(int i=0;i<NumberChannels;i++)
			{
				ChanParams[i]=new ChanParams_AL212();
			}

			// Sizes the processing setup from the follower, peak detector and gate counts that pc
			// reports, so pc must be non-null.
			Processing=new ProcessingSetup(pc.NumFollowers,
				pc.NumPeakDetectors,
				pc.NumGatesPerPeakDetector);

		}
		public AcqParams_AL212(AcqParams_AL212 ap):base(ap)
		{
			
			// ap.ChanParams must hold at least NumberChannels non-null entries, because each one
			// is cloned.
			ChanParams=new ChanParams_AL212[NumberChannels];//numberofChans in Base
			for(int i=0;i<NumberChannels;i++)
			{
				ChanParams[i]=(ChanParams_AL212)ap.ChanParams[i].Clone();
			}
			this.ClockSource=ap.ClockSource;
		}

		/// <summary>
		/// Declared virtual rather than override, because the AcqParams base declares no Clone.
		/// </summary>
		public virtual object Clone()
		{
			AcqParams_AL212 ap=new AcqParams_AL212(this);
			return ap;
		}




	}
	#endregion

}
