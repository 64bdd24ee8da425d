/*
 * Presents three DAC devices as one numbered channel set that can also be addressed by name. Each
 * channel maps to a device and a sub-channel, reads and writes go through that device's indexer,
 * and WaitForDACSettle sleeps for the longest pending settle time.
 */
using System;
using System.Threading;

using nsNorriRix.nsHardware.SupportHW;

namespace nsNorriRix.nsHardware.nsAL8xGT
{
	/// <summary>
	/// Summary description for DACS_8xGT.
	/// </summary>
	[Serializable]
	public class DACS_8xGT
	{
		/// <summary>
		/// The order matters, because GetDacNumber returns an index into this array: entry 0 is the
		/// I2C DAC at address 26, and entries 1 and 2 are the two ADC08D1500 wrappers.
		/// </summary>
		private IDAC[] adacs;

		public DACS_8xGT(II2C pi2c, ADC08D1500 Chip)
		{
			adacs = new IDAC[3];
			adacs[0] = new AD5315(ref pi2c, 26);
			adacs[1] = new ADC08D1500_OFFSET(Chip);
			adacs[2] = new ADC08D1500_FSVA(Chip);
			foreach(IDAC ipdac in adacs) 
			{
				ipdac.PowerUp();
			}
		}

		public void WaitForDACSettle()
		{
			// Takes the largest SettleTime and zeroes each one, so a later call with no new writes
			// returns at once. TimeSpan ticks are 100 ns, so a Max of 500 gives 5000 ticks, which
			// is 0.5 ms.
			int Max = 0;
			foreach(IDAC ipdac in adacs)
			{
				if( ipdac.SettleTime > Max)
					Max = ipdac.SettleTime;

				ipdac.SettleTime = 0;
			}
			if(Max > 0)
			{
				TimeSpan ts = new TimeSpan(10 * Max);
				Thread.Sleep(ts);
			}
		}

		private int GetDacNumber(byte chan)
		{
			// Channels 0-3 go to device 0, 4-5 to device 1, and 6 and up to device 2. Values over
			// 8 throw exInvalidChannel.
			if ((chan > 8)) 
			{
				throw new exInvalidChannel(chan);
			}
			byte Address = 0;
			if ((chan < 4))
			{
				Address = 0;
			}
			else
			{
				if ((chan < 6))
				{
					Address = 1;
				}
				else
				{
					Address = 2;
				}
			}
			return Address;
		}

		private byte GetDacChannelNumber(byte chan)
		{
			// Device 0 has four sub-channels and the others have two, so channel 5 gives device 1,
			// sub-channel 1.
			if(GetDacNumber(chan) == 0)
				return (byte)(chan % 4);
			else
				return (byte)(chan % 2);
		}
		
		public int MaxValue(byte chan)
		{
			return adacs[GetDacNumber(chan)].MaxValue;
		}

		public int MaxValue(string sindex)
		{
			return adacs[GetDacNumber(StringNameToInt(sindex))].MaxValue;
		}

		public int MinValue(byte chan)
		{
			return adacs[GetDacNumber(chan)].MinValue;
		}

		public int MinValue(string sindex)
		{
			return adacs[GetDacNumber(StringNameToInt(sindex))].MinValue;
		}

		public int Resolution(byte chan)
		{
			return adacs[GetDacNumber(chan)].Resolution;
		}

		public int Resolution(string sindex)
		{
			return adacs[GetDacNumber(StringNameToInt(sindex))].Resolution;
		}

		public void SetDAC(byte chan, ushort value)
		{
			adacs[GetDacNumber(chan)][ GetDacChannelNumber(chan) ] = value;
		}

		public ushort ReadDAC(byte chan)
		{
			return adacs[GetDacNumber(chan)][ GetDacChannelNumber(chan) ];
		}

		public ushort this[byte index]
		{
			get{ return ReadDAC(index);}
			set{ SetDAC(index,value);}
		}

		
		private byte StringNameToInt(string s)
		{
			// Names map to logical channels; for example, A_FINEGAIN gives 6, which is device 2,
			// sub-channel 0. Unknown names throw exHardware.
			switch(s)
			{
				case "A_INPUTOFFSET":
					return 0;
				case "B_INPUTOFFSET":
					return 1;
				case "UNUSED_1":
					return 2;
				case "BNCTHRESHOLD":
					return 3;
				case "A_FINEOFFSET":
					return 4;
				case "B_FINEOFFSET":
					return 5;
				case "A_FINEGAIN":
					return 6;
				case "B_FINEGAIN":
					return 7;
				default:
					throw new exHardware("<AL8xGT> invalid DAC Name");
			}
		}

		public ushort this[string sindex]
		{
			get{ return ReadDAC(StringNameToInt(sindex)); }
			set{ SetDAC(StringNameToInt(sindex),value);}
		}




	}
}
