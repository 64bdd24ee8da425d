/*
 * ALBoard raises this when the driver's first board has an unsupported type.
 */
using System;

namespace nsNorriRix.nsHardware
{
	public class exALBoard : System.ApplicationException
	{
		public exALBoard() : base("Unknown ALBoard Exception.")
		{}
		public exALBoard(string s) : base(s)
		{}
	}
}
