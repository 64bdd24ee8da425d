using System.Runtime.InteropServices;

namespace nsNorriRix.nsAPI
{
	/// <summary>
	/// Summary description for QueryPerfCounter.
	/// </summary>
	public class QueryPerfCounter
	{
		private long start;
		private long stop;
		private long frequency;
		private decimal multiplier;

		#region API_DECLARATIONS
		[DllImport("KERNEL32")]
		private static extern bool QueryPerformanceCounter(out long lpPerformanceCount);
		[DllImport("Kernel32.dll")]
		private static extern bool QueryPerformanceFrequency(out long lpFrequency);
		#endregion

		public QueryPerfCounter()
		{
			multiplier = 1;
			QueryPerformanceFrequency( out frequency );
		}

		public void Start()
		{
			QueryPerformanceCounter( out start );
		}
		public void Stop()
		{
			QueryPerformanceCounter( out stop );
		}

		/// <summary>
		/// Seconds between Start and Stop, scaled by multiplier (1, so the result is in seconds).
		/// </summary>
		public double Duration
		{
			get
			{
				return( ((stop - start) * (double)multiplier) / frequency );
			}
		}


	}
}
