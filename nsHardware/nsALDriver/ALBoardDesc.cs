using eBoardType = nsNorriRix.nsAPI.eBoardType;

namespace nsNorriRix.nsHardware.nsALDriver
{
	/// <summary>
	/// Summary description for ALBoardDesc.
	/// </summary>
	public class ALBoardDesc
	{
		/// <summary>
		/// Filled by ALDriver from the PCI device and subsystem IDs.
		/// </summary>
		public eBoardType BoardType;
		public int        SerialNumber;
		public ALBoardDesc()
		{
		}

	}
}
