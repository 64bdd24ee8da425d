/*
 * Reports the assembly that contains this code, not the calling application, and that assembly's
 * full name string.
 */
using System;
using System.Reflection;

namespace nsNorriRix
{
	namespace nsHardware
	{

		public class Version
		{

			public Version()
			{
			}

			public Assembly GetAssembly()
			{
				return Assembly.GetExecutingAssembly();
			}

			public string FullName()
			{
				Assembly a = Assembly.GetExecutingAssembly();
				return a.FullName;
			}		

		}

	}
}
