using System;
using System.Runtime.InteropServices;


namespace nsNorriRix.nsRALBETRA 
{
	///<summary>
	///Class for the AL-500 board.
	///Note the model number (500) is because Visual Basic will not permit a class name that starts with a number.
	///</summary>
	[GuidAttribute("35363BFC-81A0-1002-B446-C74C03CF03D2")]
	[ClassInterfaceAttribute(ClassInterfaceType.AutoDual)]
	public class AL500  : AL1G
	{
		public AL500()
		{
		}             

        #region Initialize
        ///<summary>
        ///Initializes the AL-500 board at board index 0, if only one AL-500 is installed.
        ///Return value indicates success or failure.
        ///</summary>
        public override short Initialize()
        {
            // Success is always reported as 1; failures never return a value but surface as
            // exceptions, so callers must handle a COM error rather than test for another return
            // code.
            try
            {
                board = new nsNorriRix.nsAPI.AL500();
                ap = new nsNorriRix.nsAPI.AcqParams_AL1G();
                ap1 = new nsNorriRix.nsAPI.AcqParams_AL1G();
                return 1;
            }
            catch (Exception e)
            {
                // Only the message is kept: the original exception type, stack trace and inner
                // exception are dropped when rethrown as SystemException.
                throw new System.SystemException(e.Message);
            }
        }
        ///<summary>
        ///Initializes the AL-500 board with board number boardnumber. 
        ///Boards are numbered in the order that they are installed in the PC.
        ///Return value indicates success or failure.
        ///</summary>
        public override short InitializewBrdNum(int boardnumber)
        {
            try
            {
                board = new nsNorriRix.nsAPI.AL500(boardnumber);
                // Both parameter sets are replaced on every call, so reinitializing discards any
                // settings made earlier.
                ap = new nsNorriRix.nsAPI.AcqParams_AL1G();
                ap1 = new nsNorriRix.nsAPI.AcqParams_AL1G();
                return 1;
            }
            catch (Exception e)
            {
                throw new System.SystemException(e.Message);
            }
        }
        #endregion               
    }
}
