using System.Runtime.InteropServices;


namespace nsNorriRix.nsRALBETRA
{
	/// <summary>
	/// Time representation enumeration
	/// </summary>
	[GuidAttribute("35363BFC-0000-0001-B446-C74C03CF03D1")]
	public enum eTimeUnits
	{
		/// <summary>
		/// Implicit values ns = 0 through sec = 3; reordering changes what COM callers receive.
		/// </summary>
		ns,
		us,
		ms,
		sec
	}

	/// <summary>
	/// Voltage representation enumeration
	/// </summary>
	[GuidAttribute("35363BFC-0000-0001-B446-C74C03CF03D2")]
	public enum eVoltageUnits
	{
		uV,
		mV,
		V
	}

	/// <summary>
	/// System time enumeration for system time setting/getting
	/// </summary>
	[GuidAttribute("35363BFC-0000-0001-B446-C74C03CF03D6")]
	public enum eTimeReference
	{
		Absolute,
		FromWFStart,
		FromGateReference,
		FromGateStart
	}

	/// <summary>
	/// Triggering source enumeration for setting and getting acquisition trigger
	/// </summary>
	[GuidAttribute("35363BFC-0000-0001-B446-C74C03CF03D4")]
	public enum eTriggerSource
	{
		/// <summary>
		/// Values follow declaration order from 0 (Software = 0, ManualSoftware = 15) and reach COM
		/// clients as numbers, so add new sources only at the end.
		/// </summary>
		Software,
		SMC,
		SMC_Sync,
		BNC,
		BNC_Sync,
		Encoder,
		Threshold,
		StaticHigh,
		Synchronous,
		StaticLow,
		Undefined,
		BNC_QTRIGtoSMC,
		BNC_wSMC_Enable,
		Advanced,
		InternalRepRate,
		ManualSoftware
	}
}
