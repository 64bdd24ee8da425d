using nsNorriRix.nsHardware.SupportHW;

namespace nsNorriRix.nsHardware
{
	/// <summary>
	/// Summary description for AcqParams.
	/// </summary>
	public class AcqParams_AL500 : AcqParams_AL1G
	{
		// Constructors
		public AcqParams_AL500(IProcessingCaps pc):base(pc)
		{
		}
	
		// copy constructor
		public AcqParams_AL500(AcqParams_AL500 ap):base((AcqParams_AL1G)ap)
		{
		}
		
		// Methods
		public override	object	Clone()			{return	new AcqParams_AL500(this);}
	}
}
