namespace nsNorriRix.nsHardware.nsAL1G
{
	/// <summary>
	/// AL1G_D class represents the interface to a AL1G board with a Davicom chip
	/// </summary>
	public class AL1G_D : AL1G
	{
        public HW_1G_D AL1G_D_hardware;
		public AL1G_D(long BoardNumber) : this (BoardNumber, true)
		{
		}
		
		public AL1G_D(long BoardNumber, bool LoadRBF) : base(BoardNumber, LoadRBF)
		{
		}

		protected override void CreateHardware(long BoardNumber, bool LoadRBF)
		{
            // The typed field and the base field hold the same object, so HW_1G_D members stay
            // reachable without a cast.
            AL1G_D_hardware = new HW_1G_D(BoardNumber, LoadRBF);
            hardware = AL1G_D_hardware;
		}
	}
}
