/*
 * Serializable exception that only passes its message on to exHardware.
 */
using System;

namespace nsNorriRix
{
	namespace nsHardware
	{

		[Serializable()]
			public class exMemorySPD: exHardware
		{
			public exMemorySPD(string s) : base(s) {}
		}
	}
}
