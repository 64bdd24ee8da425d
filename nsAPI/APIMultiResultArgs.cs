/*
 * Event arguments that carry a Result8MultiChannel in a public field, null until assigned.
 */
using System;

namespace nsNorriRix.nsAPI
{
	#region APIMultiResultArgs

	public class APIMultiResultArgs : System.EventArgs
	{
		public Result8MultiChannel results = null;

		public APIMultiResultArgs()
		{}
	}
	#endregion APIMultiResultArgs
}
