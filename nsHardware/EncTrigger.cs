/*
 * Holds one encoder trigger configuration as public fields with defaults, and Clone makes an
 * independent copy through the copy constructor.
 */
using System;

namespace nsNorriRix.nsHardware
{
	
	/// <summary>
	/// Summary description for EncodeTrigger.
	/// </summary>
	[Serializable]
	public class EncTrigger : System.ICloneable
	{
		public bool ClearCounters = false;
		public short Increment = 0;
		public int LowerLimitPosition = 0;
		public int UpperLimitPosition = 0;
		public eEncoderMode Mode = eEncoderMode.Quadrature;
		public byte Select = 0;
		public bool DigitalIO_Dir0 = false;
		public bool DigitalIO_Dir1 = false;
		public short DigitalIO = 0;
		/// <summary>
		/// Defaults to true, unlike the other flags, which start false.
		/// </summary>
		public bool UpdateDigitalIO = true;
		public byte DirectionMode = 0;
		public byte DirectionPol = 0;

		///<summary>
		/// 210-1G Specific Features
		///</summary>
		public bool EnableDualTrigger = false;
		public ushort DualTriggerDelay1 = 0;
		public ushort DualTriggerDelay2 = 0;

		#region Helper Constructors

		public EncTrigger()
		{
		}

		/// <summary>
		/// Copies each field one by one. All of them are value types, so the new object shares
		/// nothing with e, and a null e throws NullReferenceException. A field added to the class
		/// must also be copied here, or clones will carry its default.
		/// </summary>
		public EncTrigger(EncTrigger e)
		{
			this.ClearCounters = e.ClearCounters;
			this.Increment = e.Increment;
			this.LowerLimitPosition = e.LowerLimitPosition;
			this.UpperLimitPosition = e.UpperLimitPosition;
			this.Mode = e.Mode;
			this.Select = e.Select;
			this.DigitalIO_Dir0 = e.DigitalIO_Dir0;
			this.DigitalIO_Dir1 = e.DigitalIO_Dir1;
			this.DigitalIO = e.DigitalIO;
			this.UpdateDigitalIO = e.UpdateDigitalIO;
			this.DirectionMode = e.DirectionMode;
			this.DirectionPol = e.DirectionPol;
			this.EnableDualTrigger = e.EnableDualTrigger;
			this.DualTriggerDelay1 = e.DualTriggerDelay1;
			this.DualTriggerDelay2 = e.DualTriggerDelay2;
		}

		/// <summary>
		/// Returns object as ICloneable requires, so callers cast the result back to EncTrigger.
		/// </summary>
		public object Clone()
		{
			return new EncTrigger(this);
		}

		#endregion
	}
}
