using nsNorriRix.nsHardware;
using nsNorriRix.nsHardware.nsAL8200;
using nsNorriRix.nsHardware.nsAL212;
using nsNorriRix.nsHardware.SupportHW;

namespace nsNorriRix.nsAPI
{
	/// <summary>
	/// Summary description for AL8200.
	/// </summary>
	[System.Runtime.InteropServices.GuidAttribute("6AE328C0-7394-4164-8200-D4DFEB93F197")]
	[System.Runtime.InteropServices.ClassInterfaceAttribute(System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]
		public class AL8200 : AL212 
	{
		/// <summary>
		/// default constructor
		/// </summary>
		public AL8200() : this(0) {}


		/// <summary>
		/// Constructor with board argument
		/// </summary>
		/// <param name="boardnumber">physical hardware of the board you want to access</param>
		public AL8200(int boardnumber) : base(boardnumber) {}

		/// <summary>
		/// Builds board and AcqParams Objects
		/// </summary>
		/// <param name="boardnumber">Physical Hardware of the Ultrasonic Board</param>
		protected override void CreateObjects(int boardnumber)
		{
			board = new nsHardware.nsAL8200.AL8200(boardnumber);
			m_APHW = new nsHardware.AcqParams_AL8200((IProcessingCaps)board);
			m_AP = new AcqParams_AL8200();
		}

		/// <summary>
		/// Results for this model use Result8; the other result settings come from the shared AL212
		/// path.
		/// </summary>
		protected override ResultBase BuildNewResult(AcqParams ap, int Length)
		{
			return new Result8(ap, Length);
		}

		protected override nsHardware.AcqParams_AL212 BuildapHW(nsHardware.nsAL212.AL212 board)
		{
			return new nsHardware.AcqParams_AL8200((IProcessingCaps)board);
		}

		/// <summary>
		/// The cast requires ap to be an AcqParams_AL8200, as created in CreateObjects; the cast of
		/// the base result depends on BuildapHW returning AcqParams_AL8200.
		/// </summary>
		protected override nsHardware.AcqParams_AL212 AP_To_HW(AcqParams_AL212 ap)
		{
			AcqParams_AL8200 ap8 = (AcqParams_AL8200)ap;

			nsHardware.AcqParams_AL8200 aphw = (nsHardware.AcqParams_AL8200)base.AP_To_HW(ap);

			// These model-specific fields are copied after the base conversion, so they are
			// applied last and are not altered by it.
			aphw.InternalTriggerDelay = ap8.InternalTriggerDelay;
			aphw.SMCTriggerSkip = ap8.SMCTriggerSkip;
			aphw.WaveformRelFSF = ap8.WaveformRelFSF1;
			aphw.EncEnOnZero = ap8.EncEnOnZero;

			return aphw;
		}

	}
}
