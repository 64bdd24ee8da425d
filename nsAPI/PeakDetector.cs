namespace nsNorriRix.nsAPI
{
	#region PeakDetector 8
	/// <summary>
	/// PeakDetector Class
	/// </summary>
	public partial class PeakDetector8 : PeakDetectorBase
	{
		/// <summary>
		/// blank Construcotr
		/// </summary>
		public PeakDetector8()
		{
			maxValue = 128;
		}
		/// <summary>
		/// Set GateTree Construcotr
		/// </summary>
		/// <param name="gtree"></param>
		public PeakDetector8 ( GateNode gtree )
		{
			// 128 is the full scale for signed 8-bit samples.
			maxValue = 128;
			gateTree = gtree;
		}

		/// <summary>
		/// Constructor sets wave form and gate tree pair
		/// </summary>
		/// <param name="wvfrm"></param>
		/// <param name="gtree"></param>
		public PeakDetector8 ( PDWaveForm wvfrm, GateNode gtree )
		{
			maxValue = 128;
			gateTree = gtree;
			wf = wvfrm;
			// Processing runs inside the constructor, so Results is ready on return.
			this.ProcessGates ( gateTree );
		}

		/// <summary>
		/// Measures one gate on the signed 8-bit samples (see PeakDetectorBase.MeasureGate).
		/// </summary>
		protected override void ProcessWF ( GateNode gn, double refTime, bool valid )
		{
			MeasureGate ( gn, refTime, valid );
		}
	}
	#endregion PeakDetector 8

	#region PeakDetector16
	public partial class PeakDetector16 : PeakDetectorBase
	{
		/// <summary>
		/// Constructor sets wave form and gate tree pair
		/// </summary>
		/// <param name="wvfrm"></param>
		/// <param name="gtree"></param>
		public PeakDetector16 ( PDWaveForm wvfrm, GateNode gtree )
		{
			// 32768 is the full scale for signed 16-bit samples.
			maxValue = 32768;
			gateTree = gtree;
			wf = wvfrm;
			this.ProcessGates ( gateTree );
		}

		/// <summary>
		/// Measures one gate on the signed 16-bit samples (see PeakDetectorBase.MeasureGate).
		/// </summary>
		protected override void ProcessWF ( GateNode gn, double refTime, bool valid )
		{
			MeasureGate ( gn, refTime, valid );
		}
	}
	#endregion PeakDetector16

}
