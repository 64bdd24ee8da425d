/*
 * Holds a gain profile and its timing settings, and Clone returns a deep copy.
 */
using System;

namespace nsNorriRix.nsHardware
{
	
	
	/// <summary>
	/// Summary description for TGC.
	/// </summary>
	[Serializable]
	public class TGC: System.ICloneable
	{
		public Int16[] GainProfile;
		public eTGCMode Mode;
		public int GateStart;
		public int Holdoff;
		public bool  ApplyFilter;
		public bool  TGCRelUnsynchronized;		

		public TGC()
		{
			// Uses an empty array rather than null, so the copy constructor can read its Length.
			GainProfile = new short[0];
			Mode = eTGCMode.Absolute;
			GateStart = 0;
			Holdoff = 0;
			ApplyFilter = false;
			TGCRelUnsynchronized = false;
		}
		public TGC(TGC t)
		{
			// Allocates a new array and copies it element by element, so edits to the clone's
			// profile leave the source unchanged.
			GainProfile = new Int16[t.GainProfile.Length];
			for(int i = 0; i < t.GainProfile.Length; i++)
			{
				GainProfile[i]  = t.GainProfile[i];
			}
			
			Mode   			  = t.Mode;
			GateStart 		  = t.GateStart;
			Holdoff 		  = t.Holdoff;
			ApplyFilter 	  = t.ApplyFilter; 	
			TGCRelUnsynchronized = t.TGCRelUnsynchronized;			
		} 
		public object Clone()
		{
			return new TGC(this);
		}
	}	
}
