/*
 * Holds one follower gate setting. The parameterless constructor fills in defaults, and Clone
 * copies through the copy constructor.
 */
using System;

namespace nsNorriRix.nsHardware
{
	
	/// <summary>
	/// Summary description for FollowerSetup.
	/// </summary>
	[Serializable]
	public class FollowerSetup: ICloneable
	{
		public int		Offset;
		public int		Length;
		public short	Threshold;
		public bool		AbsValue;
		public bool		PosThresCross;
		public byte		Channel;
		public byte		Reference;
		public bool		Enable;
		public string	GateName;
		public string   ParentName;
		
		/// <summary>
		/// Defaults are length 4, positive threshold crossing, reference 1 and disabled, with both
		/// names set to the text NUL rather than null.
		/// </summary>
		public FollowerSetup()
		{
			Offset = 0;
			Length = 4;
			Threshold = 0;
			AbsValue = false;
			PosThresCross = true;
			Channel=0;
			Reference=1;
			Enable=false;
			GateName="NUL";
			ParentName = "NUL";
		}

		// Copy Constructor
		public FollowerSetup(FollowerSetup f)
		{
			Offset			= f.Offset;   
			Length			= f.Length;	
			Threshold		= f.Threshold;
			AbsValue		= f.AbsValue;
			PosThresCross	= f.PosThresCross;
			Channel			= f.Channel;
			Reference		= f.Reference;
			Enable			= f.Enable;
			// Strings are immutable, so sharing the references still gives an independent copy.
			GateName		= f.GateName;
			ParentName		= f.ParentName;
		}

		#region ICloneable Members

		public object Clone()
		{
			return new FollowerSetup(this);
		}

		#endregion
	}	
}
