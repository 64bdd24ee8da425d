namespace nsNorriRix.nsAPI
{
	/// <summary>
	/// Summary description for GateCapabilities.
	/// </summary>
	public struct GateCapabilities
	{
		public string Name;
		public int Count;
		public string[] CanFollow;

		/// <summary>
		/// The canfollow array is stored by reference, not copied, so later changes to it show
		/// through.
		/// </summary>
		public GateCapabilities( string name, int count, string[] canfollow )
		{
			Name = name;
			Count = count;
			CanFollow = canfollow;
		}
	}

	/// <summary>
	/// The arrays start null and must be assigned before use.
	/// </summary>
	public class Capabilities
	{
		//===============================================
		// Members
		//===============================================

		// Available Sample Rates
		public Frequency[] SampleRates;

		// Available Channel Specific Caps
		public ChanCaps[] Channels;

		public Capabilities()
		{
		}
	}

}
