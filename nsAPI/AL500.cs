using nsNorriRix.nsHardware;
using nsNorriRix.nsHardware.nsAL1G;
using nsNorriRix.nsHardware.nsAL500;
using nsNorriRix.nsHardware.SupportHW;

namespace nsNorriRix.nsAPI
{
	/// <summary>
	/// Summary description for AL500.
	/// </summary>
	[System.Runtime.InteropServices.GuidAttribute("6AE328C0-7394-4164-0500-D4DFEB93F197")]
	[System.Runtime.InteropServices.ClassInterfaceAttribute(System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]
		public class AL500 : AL1G 
	{
		/// <summary>
		/// default constructor
		/// </summary>
		public AL500() : this(0) {}

		/// <summary>
		/// Constructor with board argument
		/// </summary>
		/// <param name="boardnumber">physical hardware of the board you want to access</param>
		public AL500(int boardnumber) : base(boardnumber) {}

		/// <summary>
		/// Builds board and AcqParams Objects
		/// </summary>
		/// <param name="boardnumber">Physical Hardware of the Ultrasonic Board</param>
		protected override void CreateObjects(int boardnumber)
		{
			// Reuses the AL1G hardware parameter class, so AL500 has no model-specific settings of
			// its own; the parameter set is built from the board's processing capabilities, so the
			// board must be created first.
			board = new nsHardware.nsAL500.AL500(boardnumber);
			// The cast requires the driver to implement IProcessingCaps; otherwise construction
			// throws InvalidCastException.
			m_APHW = new nsHardware.AcqParams_AL1G((IProcessingCaps)board);
			m_AP = new AcqParams_AL1G();
		}
	}
	
}
