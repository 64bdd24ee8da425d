/*
 * Keeps three writable Windows performance counters, FPS, TriggerMode and DMATimeOut, in the
 * "ALNET_Scope" category, and exposes each as a long property over its RawValue. The constructor
 * registers the category, then opens the three counters. The finalizer closes them and deletes the
 * category.
 */
namespace nsNorriRix.nsAPI
{
	/// <summary>
	/// Summary description for APIPerfCounter.
	/// </summary>
	public class APIPerfCounter
	{
		#region Member Variables

		/// <summary>
		/// Each backing counter can be null when the finalizer runs on an object whose constructor
		/// threw before assigning it, so every use checks for null.
		/// </summary>
		private System.Diagnostics.PerformanceCounter _trigCounter;
		#endregion 
		/// <summary>
		/// Performance counter for Trigger mode. 
		/// READ ONLY by application!
		/// </summary>
		public long trigCounter
		{
			get
			{
				// With no counter this reads 0 and ignores writes, in all three properties alike.
				if ( _trigCounter!= null) return (_trigCounter.RawValue);
				return ( 0 );
			}
			set
			{
				if ( _trigCounter != null) _trigCounter.RawValue = value;
			}
		}

		#region private member variables
		private System.Diagnostics.PerformanceCounter _dmaCounter;
		private System.Diagnostics.PerformanceCounter _fpsCounter;
		#endregion private member variables
		/// <summary>
		/// 
		/// READ ONLY!
		/// </summary>
		public long dmaCounter
		{
			get
			{
				if ( _dmaCounter!= null) return (_dmaCounter.RawValue);
				return ( 0 );
			}
			set
			{
				if ( _dmaCounter != null) _dmaCounter.RawValue = value;
			}
		}

		/// <summary>
		/// READ ONLY!
		/// </summary>
		public long fpsCounter
		{
			get
			{
				if ( _fpsCounter != null ) return ( _fpsCounter.RawValue );
				return ( 0 );
			}

			set
			{
				if ( _fpsCounter != null ) _fpsCounter.RawValue = value;
			}
		}

		/// <summary>
		/// Secondary constructor wthout access control
		/// </summary>
		public APIPerfCounter( )
		{
			// set up a category to hold our data
			System.Diagnostics.CounterCreationDataCollection perfData = new System.Diagnostics.CounterCreationDataCollection();
			System.Diagnostics.CounterCreationData FPSData = new System.Diagnostics.CounterCreationData();
			System.Diagnostics.CounterCreationData tmodeData = new System.Diagnostics.CounterCreationData();
			System.Diagnostics.CounterCreationData dTimeData = new System.Diagnostics.CounterCreationData();
			// set up category description
			FPSData.CounterName = "FPS";
			FPSData.CounterHelp = "Scope Frames per Second";
			FPSData.CounterType = System.Diagnostics.PerformanceCounterType.NumberOfItems32;
			perfData.Add(FPSData);
			tmodeData.CounterName = "TriggerMode";
			tmodeData.CounterHelp = "Trigger Mode";
			tmodeData.CounterType = System.Diagnostics.PerformanceCounterType.NumberOfItems32;
			perfData.Add(tmodeData);
			dTimeData.CounterName = "DMATimeOut";
			// The "mod 10" lives only in the help text; the dmaCounter setter stores whatever
			// value it is given.
			dTimeData.CounterHelp = "Number of DMA Timeouts mod 10";
			dTimeData.CounterType = System.Diagnostics.PerformanceCounterType.NumberOfItems32;
			perfData.Add(dTimeData);
			// create category
			try
			{
				// Create throws if the category is already registered, for example by an earlier
				// instance; the empty catch lets the finally block open the counters that already
				// exist.
				System.Diagnostics.PerformanceCounterCategory.Create("ALNET_Scope", 
					"Waveform Capture Counters", perfData);
			}
			catch
			{}
			finally
			{
				// The finally block runs whether or not Create succeeded; passing false opens the
				// counter for writing, and a missing category makes this throw out of the
				// constructor.
				this._fpsCounter = new System.Diagnostics.PerformanceCounter("ALNET_Scope", "FPS", false);
				this._fpsCounter.ReadOnly = false;
				this._trigCounter = new System.Diagnostics.PerformanceCounter("ALNET_Scope", "TriggerMode", false);
				this._trigCounter.ReadOnly = false;
				this._dmaCounter = new System.Diagnostics.PerformanceCounter("ALNET_Scope", "DMATimeOut", false);
				this._dmaCounter.ReadOnly = false;
			}
		}

		/// <summary>
		/// Destructor
		/// </summary>
		~APIPerfCounter( )
		{
			try
			{
				if ( _fpsCounter != null )_fpsCounter.Close();
				if ( _dmaCounter != null ) this._dmaCounter.Close();
				if ( _trigCounter != null ) this._trigCounter.Close();
				// Deleting the category removes all three counters from the machine, not only this
				// object's handles; any failure here is swallowed.
				System.Diagnostics.PerformanceCounterCategory.Delete("ALNET_Scope");
			}
			catch
			{}
		}
	}
}
