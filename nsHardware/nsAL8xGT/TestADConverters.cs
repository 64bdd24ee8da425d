using System;
using nsNorriRix.nsHardware.SupportHW;

namespace nsNorriRix.nsHardware.nsAL8xGT
{
	/// <summary>
	/// Summary description for TestADConverters.
	/// </summary>
	[Serializable] 
	public class TestADConverters
	{
		/// <summary>
		/// Three ADS7830 parts with eight inputs each give the 24 monitor channels; factors,
		/// offsets, upper and lower are all indexed by the same channel number and must keep 24
		/// entries in this order.
		/// </summary>
		private ADS7830[] ads;
		private const int NUM_CHANNELS = 24;

		/// <summary>
		/// Scale from raw count to physical units, used as raw * factor - offset.
		/// </summary>
		private readonly double[] factors = new double[] {		
			0.02344,	//+5 Volts bus Supply 15k at Comparator
			0.97656,	//Temperature analog secion 
			0.01626,	//+2.5 Volts analog supply
			0.01626,	//3.3 Volt ref supply 
			0.01626,	//3.3 Volt bus supply
			0.01626,	//1.9 Volt A/D supply 
			0.0,
			0.01626,	//2.5V DAC reference
			0.05395,	//-12 Volts bus supply
			0.01626,	//3.3 Volt osc supply
			0.00977,	//1.5 Volt FPGA supply
			0.00977,	//1.8 Volt memory supply 
			0.01626,	//2.5 Volt PCI chip supply
			0.00977,	//HSTL-18 reference
			0.00977,	//HSTL-18 termination 
			0.0585,	//12 Volt bus supply
			0.02934,	//-5.2 Volt analog A/D
			0.02344,	//4.5 Volt analog supply 
			0.01956,	//-2.5 Volt Analog supply
			0.01956,	//-1.5 Volt Analog supply 
			0.01626,	//+3.5 Volt Analog supply
			0.01626,	//3.3 Volt PLL supply 
			0.01626,	//PLL low tune voltage
   			0.01626		//PLL high tune voltage
			};

		/// <summary>
		/// Subtracted after scaling; e.g. channel 8 with raw 200 gives 200 * 0.05395 - 14.9337 =
		/// -4.1437.
		/// </summary>
		private readonly double[] offsets = new double[] {        
			0, //+5 Volts bus Supply 15k at Comparator
			50, //Temperature analog secion 
			0, //+2.5 Volts analog supply
			0, //3.3 Volt ref supply 
			0, //3.3 Volt bus supply
			0, //1.9 Volt A/D supply 
			0,
			0, //2.5V DAC reference
			14.9337, //-12 Volts bus supply
			0, //3.3 Volt osc supply
			0, //1.5 Volt FPGA supply
			0, //1.8 Volt memory supply 
			0, //2.5 Volt PCI chip supply
			0, //HSTL-18 reference
			0, //HSTL-18 termination 
			0, //12 Volt bus supply
			9.01772, //-5.2 Volt analog A/D
			0, //4.5 Volt analog supply 
			4.5, //-2.5 Volt Analog supply
			4.5, //-1.5 Volt Analog supply 
			0, //+3.5 Volt Analog supply
			0, //3.3 Volt PLL supply 
			0, //PLL low tune voltage
			0 //PLL high tune voltage
			};
         
		/// <summary>
		/// Upper bound of the acceptable range for each channel; Limit flags a value above it.
		/// </summary>
		private readonly double[] upper = new double[] {
			5.5, //+5 Volts bus Supply 15k at Comparator
			50, //Temperature analog secion            
			2.75, //+2.5 Volts analog supply            
			3.43, //3.3 Volt ref supply                 
			3.43, //3.3 Volt bus supply                 
			1.97, //1.9 Volt A/D supply                 
			0.1, //Ground Ref                          
			2.55, //2.5V DAC reference                  
			-10.2,  //-12 Volt bus supply                  
			3.43, //3.3 Volt osc supply                 
			1.65, //1.5 Volt FPGA supply                
			1.98, //1.8 Volt memory supply              
			2.55, //2.5 Volt PCI chip supply            
			0.99, //HSTL-18 reference                   
			0.99, //HSTL-18 termination                 
			13.8, //12 Volt bus supply                  
			-4.8, //-5.2 Volt analog A/D                
			4.75, //4.5 Volt analog supply              
			-2.35,  //-2.5 Volt Analog supply             
			-1.35,  //-1.5 Volt Analog supply             
			3.70, //+3.5 Volt Analog supply             
			3.43, //3.3 Volt PLL supply                 
			3.25, //PLL low tune voltage                
			3.25  //PLL high tune voltage               
				};                       
  
		/// <summary>
		/// Lower bound of the acceptable range for each channel; Limit flags a value below it.
		/// </summary>
		private readonly double[]lower = new double[] {
			4.5, //+5 Volts bus Supply 15k at Comparator
			10, //Temperature analog secion            
			2.2, //+2.5 Volts analog supply            
			3.17, //3.3 Volt ref supply                 
			3.17, //3.3 Volt bus supply                 
			1.83, //1.9 Volt A/D supply                 
			-0.1, //Ground Ref                          
			2.45, //2.5V DAC reference                  
			-13.8,  //-12 Volt bus supply                  
			3.17, //3.3 Volt osc supply                 
			1.35, //1.5 Volt FPGA supply                
			1.62, //1.8 Volt memory supply              
			2.45, //2.5 Volt PCI chip supply            
			0.81, //HSTL-18 reference                   
			0.81, //HSTL-18 termination                 
			10.2, //12 Volt bus supply                  
			-5.5, //-5.2 Volt analog A/D                
			4.25, //4.5 Volt analog supply              
			-2.65,  //-2.5 Volt Analog supply             
			-1.65,  //-1.5 Volt Analog supply             
			3.30, //+3.5 Volt Analog supply             
			3.17, //3.3 Volt PLL supply                 
			0, //PLL low tune voltage                
			0, //PLL high tune voltage               
					};

              

		public TestADConverters(II2C i2c)
		{
			// The three parts sit at I2C addresses 144, 146 and 148 on the same bus.
			ads = new ADS7830[3];
			ads[0] = new ADS7830(ref i2c,144);
			ads[1] = new ADS7830(ref i2c,146);
			ads[2] = new ADS7830(ref i2c,148);
			// Get rid of the possible first mess read.
			ads[0].ReadADC(0);
			// The result of this first read is discarded.
			ads[1].ReadADC(0);
			ads[2].ReadADC(0);

		}

		/// <summary>
		/// Channels 0-7 go to converter 0, 8-15 to 1, 16-23 to 2.
		/// </summary>
		private int GetADCNumber(byte chan)
		{
			if(chan >= NUM_CHANNELS) 
				throw new exInvalidChannel(chan);

			byte Address = 0;
			if(chan < 8)
			{
			  Address = 0;
			}
			else if(chan < 16)
			{
			  Address = 1;
			}
			else
			{
			  Address = 2;
			}
			return Address;
		}

		private byte GetADCChannelNumber(byte chan)
		{
			return ((byte)(chan % 8));
		}
		
		public string ChanNumToString(int chan)
		{
			switch(chan)
			{
				case 0:
					return "+5 Volts bus Supply"; 
				case 1:
					return "Temperature analog secion";
				case 2:
					return "+2.5 Volts analog supply";
				case 3:
					return "3.3 Volt ref supply";
				case 4:
					return "3.3 Volt bus supply";
				case 5:
					return "1.9 Volt A/D supply";
				case 6:
					return "Ground Ref";
				case 7:
					return "2.5V DAC reference";
				case 8:
					return "-12 Volt bus supply";
				case 9:
					return "3.3 Volt osc supply";
				case 10:
					return "1.5 Volt FPGA supply";
				case 11:
					return "1.8 Volt memory supply";
				case 12:
					return "2.5 Volt PCI chip supply";
				case 13:
					return "HSTL-18 reference";
				case 14:
					return "HSTL-18 termination";
				case 15:
					return "12 Volt bus supply";
				case 16:
					return "-5.2 Volt analog A/D";
				case 17:
					return "4.5 Volt analog supply";
				case 18:
					return "-2.5 Volts analog supply";
				case 19:
					return "-1.5 Volts analog supply";
				case 20:
					return "+3.5 Volts analog supply";
				case 21:
					return "3.3 Volt PLL supply";
				case 22:
					return "PLL low tune voltage"  ;
				case 23:
					return "PLL high tune voltage";
				default:
					throw new exHardware("<HW_8xGT> invalid Test A/D ChanNum");
			}
		}

		public string ChanUnitsToString(int chan)
		{
			switch(chan)
			{
				case 0:
					return "Volts"; 
				case 1:
					return "deg C";
				case 2:
					return "Volts";
				case 3:
					return "Volts";
				case 4:
					return "Volts";
				case 5:
					return "Volts";
				case 6:
					return "Volts";
				case 7:
					return "Volts";
				case 8:
					return "Volts";
				case 9:
					return "Volts";
				case 10:
					return "Volts";
				case 11:
					return "Volts";
				case 12:
					return "Volts";
				case 13:
					return "Volts";
				case 14:
					return "Volts";
				case 15:
					return "Volts";
				case 16:
					return "Volts";
				case 17:
					return "Volts";
				case 18:
					return "Volts";
				case 19:
					return "Volts";
				case 20:
					return "Volts";
				case 21:
					return "Volts";
				case 22:
					return "Volts";
				case 23:
					return "Volts";
				default:
					throw new exHardware("<HW_8xGT> invalid Test A/D ChanNum");
			}
		}

		/// <summary>
		/// True means out of range; chan indexes the bound arrays directly, so it must be 0-23.
		/// </summary>
		public bool Limit(byte chan, double val)
		{
			if((val > upper[chan]) || (val < lower[chan]))
				return true;
			
			return false;
		}

		private string LimitToString(byte chan, double val)
		{
			if(Limit(chan,val))
				return "*";
			else
				return "";
		}

		public int GetADRaw(byte chan)
		{
			int raw = ads[GetADCNumber(chan)].ReadADC(GetADCChannelNumber(chan));
			return raw;
		}

		public double GetADValue(byte chan)
		{
			// Returns the Voltage Value of the ADC in its Physical Units
			int raw = ads[GetADCNumber(chan)].ReadADC(GetADCChannelNumber(chan));
			double adcval = raw * factors[chan] - offsets[chan];
			return adcval;
		}

		public string GetADString(byte chan)
		{
			double adcval = GetADValue(chan);
			// Fixed-width line: name, value, units and a "*" when Limit reports the value out of
			// range.
			return string.Format("{0,28} {1,6:f} {2,-5} {3,1}",ChanNumToString(chan),adcval,ChanUnitsToString(chan),LimitToString(chan,adcval));
		}
	}
}
