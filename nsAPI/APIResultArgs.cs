/*
 * Event arguments that carry one ResultBase in a public field, null until assigned.
 */
using System;

namespace nsNorriRix.nsAPI
{
	#region APIResultArgs
	public class APIResultArgs : System.EventArgs
	{
		public ResultBase results = null;
		public APIResultArgs()
		{}
	}
	#endregion APIResultArgs
}
