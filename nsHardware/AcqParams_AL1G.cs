using System;

using nsNorriRix.nsHardware.SupportHW;

namespace nsNorriRix.nsHardware
{
	/// <summary>
	/// Summary description for AcqParams.
	/// </summary>
	public class AcqParams_AL1G : AcqParams
	{
		#region "Class Constants"
		private const int cAL1G_NumberChannels = 1;
		#endregion

		#region	"User Protocol Settings"
		public	eInputRange_AL1G	InputRange;							//	Range used in A2D converter
		public	int					ADOffset;							//  System's	DAC	setting	for	fine	offset
		public	int					SignalThreshold;					//	threshold for	determining	if	signal	is	present
		#endregion

		// Constructors
		public AcqParams_AL1G()
		{
			// Parameterless construction always throws. Use the overload that takes processing
			// capabilities.
			throw new System.Exception("Invalid Constructor Call for AcqParams_AL1G");
		}

		public AcqParams_AL1G(IProcessingCaps pc):base(cAL1G_NumberChannels)
		{
			SampleRateDivisor	= 0;			//	1.0G Hz
			TriggerMode			= eTriggerMode.Software;
			TriggerPol			= 1;
			AcqStart			= 0;
			AcqLength			= 4;
			WaveformStart		= 0;
			WaveformLength		= 4;
			BNCThreshold		= 2048;
			SignalThreshold		= 2048;
			ADOffset			= 0;
			_EncTrigger			= new EncTrigger();
			InputRange			= eInputRange_AL1G.IR_1000;

			// create a processing setup
			Processing			= new ProcessingSetup(pc.NumFollowers, pc.NumPeakDetectors, pc.NumGatesPerPeakDetector);
		}

		// copy constructor
		public AcqParams_AL1G(AcqParams_AL1G ap):base((AcqParams)ap)
		{
			// Only these three fields are copied here. The rest are copied by the base copy
			// constructor.
			InputRange		= ap.InputRange;
			SignalThreshold	= ap.SignalThreshold;
			ADOffset		= ap.ADOffset;
		}

		// Methods
		public virtual	object	Clone()			{return	new	AcqParams_AL1G(this);}
	}
}
