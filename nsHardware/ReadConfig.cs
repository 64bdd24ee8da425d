/*
 * Loads key/value settings from AL.NET.config in the current directory and serves them by key,
 * returning an empty string when the file, element or key is absent.
 */
using System;
using System.Xml;
using System.IO;
using System.Configuration;
namespace nsNorriRix
{
	namespace nsHardware
	{

		public class ReadConfig
		{
			private System.Collections.IDictionary settings;
			public ReadConfig()
			{
				settings = null;
				// Any load or parse error is swallowed, leaving settings null so every lookup
				// yields an empty string. With several ALN_Hardware elements the last one wins.
				try{
					string s = "AL.NET.config";
					if(File.Exists(s))
					{
						System.Xml.XmlDocument d = new XmlDocument();
						d.Load(new XmlTextReader(s));
						
						XmlNodeList nodes = d.GetElementsByTagName("ALN_Hardware");
						foreach(XmlNode n in nodes)
						{
							if(n.LocalName == "ALN_Hardware")
							{
								DictionarySectionHandler handler = new DictionarySectionHandler();
								settings = ((System.Collections.IDictionary)(handler.Create(null,null,n)));
							}
						}
					}}catch{}

			}
			public String this[string key]
			{
				get
				{
					string s = null;
					if(settings != null)
						s = settings[key] as string;
					if(s != null)
						return s;
					else
						return "";
				}
			}

		}
	}
}
