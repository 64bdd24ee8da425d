using nsNorriRix.nsHardware;

using nsNorriRix.nsHardware.nsAL1G;
using nsNorriRix.nsHardware.nsAL81G_RTG;
using nsNorriRix.nsHardware.SupportHW;

namespace nsNorriRix.nsAPI
{

	/// <summary>
	/// Summary description for AL81G.
	/// </summary>
	[System.Runtime.InteropServices.GuidAttribute("6AE328C0-7394-4164-8103-D4DFEB93F197")]
	[System.Runtime.InteropServices.ClassInterfaceAttribute(System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]
		public class AL81G_RTG_E : AL81G_RTG 
	{
		/// <summary>
		/// default constructor
		/// </summary>
		public AL81G_RTG_E() : this(0) {}
		/// <summary>
		/// Constructor with board argument
		/// </summary>
		/// <param name="boardnumber">physical hardware of the board you want to access</param>
		public AL81G_RTG_E(int boardnumber) : base(boardnumber) {}

		/// <summary>
		/// Builds board and AcqParams Objects
		/// </summary>
		/// <param name="boardnumber">Physical Hardware of the Ultrasonic Board</param>
		protected override void CreateObjects(int boardnumber)
		{
			// Uses the E board driver but keeps the AL81G_RTG parameter classes, so the gate
			// conversion inherited from AL81G_RTG applies unchanged. The driver must implement
			// IProcessingCaps for the cast on the next line.
			board = new nsHardware.nsAL81G_RTG.AL81G_RTG_E(boardnumber);
			m_APHW = new nsHardware.AcqParams_AL81G_RTG((IProcessingCaps)board);
			m_AP = new AcqParams_AL81G_RTG();
		}
	}
}
