/*
 * Exception types for the API: exAPI derives from ApplicationException with a default message, and
 * exDMATimeout and exInvalidAcqParam derive from it with default messages of their own.
 */
using System;

namespace nsNorriRix.nsAPI
{
	using System;

	// Insert exception classes into library
	public class exAPI : System.ApplicationException
	{
		public exAPI() : 
			base("General API Exception")
		{}

		public exAPI(string s)
			: base (s)
		{}
	}
	public class exDMATimeout : exAPI
	{
		public exDMATimeout() : 
			base("DMA Timeout")
		{}
		public exDMATimeout(string s)
			: base (s)
		{}
	}
	public class exInvalidAcqParam : exAPI
	{
		public exInvalidAcqParam() :
			base( "Invalid AcqParam member that could not be automatically fixed.")
		{}
	}

}
