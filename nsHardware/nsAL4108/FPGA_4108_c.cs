/*
 * Extends the 4108 FPGA wrapper with one extra byte-wide register, AMODE at address 0x81, and
 * supplies its own configuration tag and embedded RBF resource name.
 */
using System;
using nsNorriRix.nsDebug;

using nsNorriRix.nsHardware.SupportHW;

//
// 4108_c FPGA class
//
namespace nsNorriRix.nsHardware.nsAL4108
{
	/// <summary>
	/// Summary description for FPGA_4108.
	/// </summary>
	[Serializable] 
	public class FPGA_4108_C : FPGA_4108 
	{
		#region "Registers for FPGA_4108_C"
		protected TRegister _AMODE;
		#endregion

		#region "Register Properties for FPGA_4108"
		public byte AMODE{set{_AMODE.Set(value);} get{return (byte)_AMODE.Get();}}
		#endregion

		#region Constructor
		public FPGA_4108_C(long BoardNumber):this(BoardNumber,true)
		{
		}

		public FPGA_4108_C(long BoardNumber,bool LoadRBF):base(BoardNumber,LoadRBF)
		{	
		}

		/// <summary>
		/// Base registers are set up first, then AMODE is created next to them.
		/// </summary>
		protected override void SetupRegisters()
		{
			// Setup base class registers
			base.SetupRegisters();

			_AMODE		= new TRegister(P,0x81,eREG_SIZE.RBW_BYTE,0x3F,0);
		}

		/// <summary>
		/// DeviceID is ignored here and in RBFResourceName, so every device of this class gets the
		/// same tag and resource.
		/// </summary>
		protected override string ConfigTagName(ushort DeviceID)
		{
			return "AL4108_C_RBFFileName";
		}
		
		protected override string RBFResourceName(ushort DeviceID)
		{
			return "nsNorriRix.nsHardware.RBF_Files.al4108_c_0_2_f.rbf";
		}
		#endregion

	}
}
