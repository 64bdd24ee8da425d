/*
 * Reports assembly identity via reflection. GetAssembly and FullName refer to the assembly holding
 * this class, while AppName returns the code base location of the process's entry assembly.
 */
using System;

using System.Reflection;

namespace nsNorriRix
{
    namespace nsAPI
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
                Assembly test = Assembly.GetExecutingAssembly();
                return test.FullName;
            }
            public string AppName()
            {
                Assembly test = Assembly.GetEntryAssembly();
                return test.CodeBase;
            }
        }
    }//nsAPI
}//nsNorriRix
