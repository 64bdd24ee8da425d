using System;
using System.Runtime.InteropServices;
using nsNorriRix.nsAPI;

namespace nsNorriRix.nsRALBETRA
{
	[GuidAttribute("35363BFC-81A0-0002-B446-C24C53CE03D1")]
	[ClassInterface(ClassInterfaceType.AutoDual)]
	public class AL1G_D : nsRALBETRA.AL1G
	{
		public AL1G_D(): base(){}

		/// <summary>
		/// Called once to obtain handle to device driver.
		/// </summary>
		/// <returns>1 on success, negative on error.</returns>
		public override short Initialize()
		{
			try
			{
				// Same setup as the base class, but with the AL1G_D driver object; every inherited
				// member then works through that device.
				board = new nsAPI.AL1G_D();
				ap = new AcqParams_AL1G();
				ap1 = new AcqParams_AL1G();
				return 1;
			}
			catch (Exception e)
			{
				throw new SystemException(e.Message);
			}
		}
		
		/// <summary>
		/// Called once to obtain handle to device driver.
		/// </summary>
		/// <param name="boardnumber">0-3.</param>
		/// <returns>1 on success, negative on error.</returns>
		public override short InitializewBrdNum(int boardnumber)
		{			
			try
			{
				// Board number 0-3 goes straight to the AL1G_D driver; any driver failure is
				// rethrown as SystemException with its message.
				board = new nsAPI.AL1G_D(boardnumber);
				ap = new AcqParams_AL1G();
				ap1 = new AcqParams_AL1G();
				return 1;
			}
			catch (Exception e)
			{
				throw new SystemException(e.Message);
			}
		}
	} // class AL1G_D
}//namespace
