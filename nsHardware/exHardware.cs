/*
 * Defines a base hardware exception and subclasses for specific failures, each with a default
 * message and a constructor that takes custom text. Catching exHardware also catches every
 * subclass.
 */
using System;

namespace nsNorriRix.nsHardware
{
    [Serializable]
	public class exHardware : System.ApplicationException
	{
		/// <summary>
		/// The parameterless form supplies a generic message. Derived classes pass their own text
		/// up through the string constructor.
		/// </summary>
		public exHardware() : base("General Hardware Exception"){}
        public exHardware(string s) : base(s) { }
	}

	[Serializable]
	public class exDMATimeout : exHardware
	{
		public exDMATimeout() : base("DMA Timeout"){}
		public exDMATimeout(string s) : base(s){}
	}

	[Serializable]
    public class exInvalidMarkerDWord : exHardware
	{
		public exInvalidMarkerDWord() : base("Invalid Marker DWord during data transfer from FPGA"){}
		public exInvalidMarkerDWord(string s) : base(s){}
	}

	[Serializable]
    public class exInvalidAcqParam : exHardware
	{
		public exInvalidAcqParam() : base("Invalid AcqParam member that could not be automaticly fixed."){}
		public exInvalidAcqParam(string s) : base(s){}
	}

	[Serializable]
    public class exPLLLock : exHardware
	{
		/// <summary>
		/// HW_8xGT.ProgrammPLLLoop throws this when PLLSTATUS never reports lock, even after the
		/// retry.
		/// </summary>
		public exPLLLock() : base("PLL Failed to Lock after Programming"){}
		public exPLLLock(string s) : base(s){}
	}

	[Serializable]
    public class exFPGARegister : exHardware
	{
		public exFPGARegister() : base("Bad FPGA Register Access"){}
		public exFPGARegister(string s) : base(s){}
	}

	[Serializable]
    public class exFPGALoadFailed : exHardware
	{
		public exFPGALoadFailed() : base("FPGA Load Failed"){}
		public exFPGALoadFailed(string s) : base(s){}
	}

	[Serializable]
    public class exRBFFile : exHardware
	{
		public exRBFFile() : base("FPGA RBF File Exception"){}
		public exRBFFile(string s) : base(s) {}
	}
}
