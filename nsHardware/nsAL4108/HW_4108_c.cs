/*
 * Swaps in the FPGA_4108_C variant through the CreateFPGA hook and keeps a typed reference to it,
 * so its AMODE register stays reachable while the base class uses the same object as FPGA.
 */
using nsNorriRix.nsDebug;

using nsNorriRix.nsHardware.SupportHW;

namespace nsNorriRix.nsHardware.nsAL4108
{
	/// <summary>
	/// Summary description for HW_4108_c.
	/// </summary>
	public class HW_4108_C : HW_4108
	{
		#region "Public Class Variables"
		public FPGA_4108_C		AL4108_FPGA_C;
		#endregion

		public HW_4108_C(long BoardNumber):this(BoardNumber,true)
		{

		}
		public HW_4108_C(long BoardNumber,bool LoadRBF):base(BoardNumber,LoadRBF)
		{
			
		}
		
		protected override void CreateFPGA(long BoardNumber,bool LoadRBF)
		{
			AL4108_FPGA_C = new FPGA_4108_C(BoardNumber,LoadRBF);
			FPGA = AL4108_FPGA_C;
		}
	}
}
