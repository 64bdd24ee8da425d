/*
 * Defines the exception types for DAC and I2C faults and the I2C command and status bit constants.
 * Each DAC exception derives from exDACException, so callers can catch them together.
 */
using System;
using nsNorriRix.nsHardware.SupportHW;

namespace nsNorriRix
{
	namespace nsHardware
	{
		namespace SupportHW
		{
			public class exDACException : ApplicationException
			{	
				public exDACException() : base("Unknown DAC Exception"){}
				public exDACException(string s) : base(s){}
			}

			public class exInvalidChannel : exDACException
			{
				public exInvalidChannel(byte c) : base("Invalid DAC Channel Number " + c) {}
			}

			public class exDACPoweredDown : exDACException
			{
				public exDACPoweredDown() : base("Attempt to Access Powered Down DAC") {}
			}

			public class exDACUninitlized : exDACException
			{
				public exDACUninitlized() : base("Read Attempt from Uninitlized DAC") {}
			}

			public class exI2C : ApplicationException
			{	public exI2C() : base("General I2C Exception"){}
				public exI2C(string s) : base(s){}
			}

			/// <summary>
			/// The values are single bits for OR-ing. WRITE is zero, so a write is a command
			/// without the READ bit, and BUSY and EXECUTE share bit 0x10.
			/// </summary>
			public class I2C_CMD
				{
					public const byte WAS_ACK = 0x20;
					public const byte BUSY = 0x10;
					public const byte EXECUTE = 0x10;
					public const byte START = 0x08;
					public const byte STOP = 0x04;
					public const byte SEND_ACK = 0x02;
					public const byte READ = 0x01;
					public const byte WRITE = 0x00;
				}
		}
	}
}
