using nsNorriRix.nsHardware.SupportHW;

namespace nsNorriRix.nsHardware.nsAL8200 {
	/// <summary> Class 1.0.2855.17135
	/// This class manages most of the calls between DAT_AL8200.cs and the hardware.
	/// Instead of creating an(AL212_Hardware base class) and instances for each board in the 
	/// same family, it is assumed that only 8200s will be in the AL8200 family (= AL212).
	/// Then once one knows the device Id (8200, or 12200 with either 4 bit data or 12 bit data),
	/// he can use subclasses to determine the values of constants for it.
	/// </summary>
	public class HW_8200 : nsNorriRix.nsHardware.nsAL212.HW_212 {
		#region --- Construction
		/// <summary>
		/// Loads the FPGA firmware by default.
		/// </summary>
		public HW_8200(long BoardNumber) : this(BoardNumber, true) {}
		public HW_8200(long BoardNumber, bool LoadRBF) : base(BoardNumber, LoadRBF) {}
		/// <summary>create an AL8200 class FPGA and set its reference in our base class (HW_212)</summary>
		protected override void CreateFPGA(long BoardNumber, bool LoadRBF) {
			// Called from the base constructor, so AL8200_FPGA is not yet set while that
			// constructor runs up to this point.
			AL8200_FPGA = new FPGA_8200(BoardNumber, LoadRBF);
			// Both references must name the same FPGA_8200 instance.
			FPGA = AL8200_FPGA;		// also set data in the base class
		}
		#endregion
		#region --- Public Data
		/// <summary>
		/// Typed alias of the base FPGA field, giving access to 8200-specific registers.
		/// </summary>
		public FPGA_8200 AL8200_FPGA;
		#endregion
	}
}
