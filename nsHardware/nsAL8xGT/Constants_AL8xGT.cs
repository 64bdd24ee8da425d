namespace nsNorriRix.nsHardware.nsAL8xGT
{
	/// <summary>
	/// This class serves as a central repository for constants used in this Norririx'ing system. Constants should not be put into the Hardware
	/// classes or Norririx or in the device driver.
	/// </summary>
	public class Constants_AL8xGT
	{
		/// <summary>
		/// Construct a new constants class. All constants should be placed within this class (and not the parent class).
		/// </summary>
		public Constants_AL8xGT(long MemoryAmount){
			// The memory size is the only value passed in at construction; every other constant is
			// fixed in code and can differ only by overriding it in a subclass.
			_AmountOfMemory=MemoryAmount;

		}


		#region A-scan constants

		/// <summary>
		/// Determines amount of total memory available to the program. (The total amount that any one run will ever have.)
		/// </summary>
		long _AmountOfMemory=0;

		/// <summary>
		/// Note that the "realtime" memory = (AmountOfMemory) - (AND memory). 
		/// </summary>
		public virtual long AmountOfMemory {get{return _AmountOfMemory;}}


		/// <summary>
		/// We assume the card is only dealing with a single channel. If you
		/// acquire two channels and don't disable this constant, we will probably
		/// get bad data.
		/// 
		/// In the future, you may wish to decide how many data samples will
		/// get acquired for that particular channel. If so, remove this and
		/// rewrite the relevent WF_SR.
		/// 
		/// Can be 0-3
		/// </summary>
		public virtual int NumChannels{get{return 1;}}


		/// <summary>
		/// This is a constant used in the "Core_AL8xGT.cs" file to determine STARTACQ.
		/// 
		/// PrePostBoundary is some constant that is used for determining 
		/// the STARTACQ and ALENGTH registers. Needs to account for
		/// intmultiplyer.
		/// Use positive values for Threshhold_Single, negative for Threshold_Double:
		/// need to be AN EVEN NUMBER
		/// </summary>
		public virtual int PrePostBoundary_AR{	get {return 0;} }
																													
		/// <summary>
		/// This is a constant used for the ALENGTH register. It's size is in Melbourne clockcycles,
		/// and use positive values for Threshhold_Single, negative for Threshold_Double.
		/// NOTE!!! This number HAS to be an EVEN NUMBER
		/// </summary>
		public virtual int ALengthCorrection_AR{get { return 0;}}

		/// <summary>
		/// This is a constant used in the "Core_AL8xGT.cs" file to determine 
		/// the WFLENGTH register. Needs to account for intmultiplyer,
		/// and be divisible by 16.
		/// Use positive values for Threshhold_Single, negative for Threshold_Double:
		/// NOTE!!! It does need to be an EVEN number. Also at least 64 less than 4*AcqLength
		/// </summary>
		public virtual int WFLengthCorrection_SR{get {return 0;}}


		/// <summary>
		/// Determines the number of bytes per sample. AL8xGTs use one byte per sample.
		/// </summary>
		public virtual int NumBytesPerSample{ get{return 1;}}

	

		/// <summary>
		/// Size of a block in memory. I think AL8xGTs have 1024bytes per block.
		/// </summary>
		public virtual int BlockSize{ get{return 1024;}}


		#endregion
	
		#region Ending constants


		/// <summary>
		/// Determines the amount of time it will take to take one data point. This constant is not defined by
		/// the hardware cards.
		/// </summary>
		public virtual double SamplingRate{get{return 1000.0; }}

		#endregion
																												


		#region Offsets and corresponding Require methods
		




		/// <summary>
		/// Offset corrections for a given trigger mode (used at AR Registers).
		///  We would probably get this from a Preliminary acquire.
		/// If you change any other constants, recalculate this.
		/// </summary>
		public virtual int AcqOffsetCorrection_AR_10(eTriggerMode mode, int numChan)
		{
			// AL810 constants:
			// based on two single-chanell cards: (5) and (1), with a 2-channel card's ISR = (2)
			// 
			// Note that the relative sizes are ISR(5) < 2 <= ISR(1)
			if (numChan==2)	
			{
				// Trigger modes that share a source return the same value, so Software,
				// ManualSoftware, SoftwareSMCOutDisable and InternalRepRate must all be changed
				// together, as must SMC with SMC_Sync, BNC with BNC_Sync, and the three threshold
				// modes.
				switch (mode)
				{
					case eTriggerMode.NoTrigger:
						return 0;
						break;
					case eTriggerMode.Software:
						return 1;
						break;
					case eTriggerMode.ManualSoftware:
						return 1;
						break;
					case eTriggerMode.SoftwareSMCOutDisable:
						return 1;
						break;
					case eTriggerMode.InternalRepRate:
						return 1;
						break;
					case eTriggerMode.SMC:
						return -31;
						break;
					case eTriggerMode.SMC_Sync:
						return -31;
						break;
					case eTriggerMode.BNC:
						return -22;
						break;
					case eTriggerMode.BNC_Sync:
						return -22;
						break;
					// Encoder returns -2 for every channel count in both the AL810 and AL815
					// tables, so it does not depend on the channel setting.
					case eTriggerMode.Encoder:
						return -2;
						break;
					case eTriggerMode.Threshold:
						return -38;
						break;
					case eTriggerMode.A_Threshold:
						return -38;
						break;
					case eTriggerMode.B_Threshold:
						return -38;
						break;
					default:
						// Any trigger mode not listed above falls back to a correction of zero
						// instead of throwing an error.
						return 0;
						break;
				}
			}
			// In this table the single-channel value for each mode is exactly 6 lower than the
			// two-channel value, for example Software 1 becomes -5 and SMC -31 becomes -37, except
			// NoTrigger and Encoder, which stay the same.
			if (numChan==1)
			{
				switch (mode)
				{
					case eTriggerMode.NoTrigger:
						return 0;
						break;
					case eTriggerMode.Software:
						return -5;
						break;
					case eTriggerMode.ManualSoftware:
						return -5;
						break;
					case eTriggerMode.SoftwareSMCOutDisable:
						return -5;
						break;
					case eTriggerMode.InternalRepRate:
						return -5;
						break;
					case eTriggerMode.SMC:
						return -37;
						break;
					case eTriggerMode.SMC_Sync:
						return -37;
						break;
					case eTriggerMode.BNC:
						return -28;
						break;
					case eTriggerMode.BNC_Sync:
						return -28;
						break;
					case eTriggerMode.Encoder:
						return -2;
						break;
					case eTriggerMode.Threshold:
						return -44;
						break;
					case eTriggerMode.A_Threshold:
						return -44;
						break;
					case eTriggerMode.B_Threshold:
						return -44;
						break;
					default:
						return 0;
						break;
				}
			}
			// The zero-channel values are roughly double the two-channel values, for example SMC
			// -31 becomes -60 and Threshold -38 becomes -76.
			if (numChan==0)
			{
				switch (mode)
				{
					case eTriggerMode.NoTrigger:
						return 0;
						break;
					case eTriggerMode.Software:
						return 2;
						break;
					case eTriggerMode.ManualSoftware:
						return 2;
						break;
					case eTriggerMode.SoftwareSMCOutDisable:
						return 2;
						break;
					case eTriggerMode.InternalRepRate:
						return 2;
						break;
					case eTriggerMode.SMC:
						return -60;
						break;
					case eTriggerMode.SMC_Sync:
						return -60;
						break;
					case eTriggerMode.BNC:
						return -43;
						break;
					case eTriggerMode.BNC_Sync:
						return -43;
						break;
					case eTriggerMode.Encoder:
						return -2;
						break;
					case eTriggerMode.Threshold:
						return -76;
						break;
					case eTriggerMode.A_Threshold:
						return -76;
						break;
					case eTriggerMode.B_Threshold:
						return -76;
						break;
					default:
						return 0;
						break;
				}
			}		


			// This is reached only when numChan is outside 0, 1 and 2, and it returns no
			// correction instead of throwing an error.
			return 0;

		}

		public virtual int AcqOffsetCorrection_AR_15(eTriggerMode mode, int numChan)
		{

		// AL815 constants:
		// based on two single-chanell cards: (5) and (1), with a 2-channel card's ISR = (2)
		// 
		// Note that the relative sizes are ISR(2) < ISR(5) < ISR(1)
			if (numChan==2)	
			{
				switch (mode)
				{
					case eTriggerMode.NoTrigger:
						return 0;
						break;
					case eTriggerMode.Software:
						return 3;
						break;
					case eTriggerMode.ManualSoftware:
						return 3;
						break;
					case eTriggerMode.SoftwareSMCOutDisable:
						return 3;
						break;
					case eTriggerMode.InternalRepRate:
						return 3;
						break;
					case eTriggerMode.SMC:
						return -39;
						break;
					case eTriggerMode.SMC_Sync:
						return -39;
						break;
					case eTriggerMode.BNC:
						return -30;
						break;
					case eTriggerMode.BNC_Sync:
						return -30;
						break;
					case eTriggerMode.Encoder:
						return -2;
						break;
					// In the AL815 table the threshold values, -38, -44 and -76, are the same as
					// in the AL810 table; only the software, SMC and BNC values differ.
					case eTriggerMode.Threshold:
						return -38;
						break;
					case eTriggerMode.A_Threshold:
						return -38;
						break;
					case eTriggerMode.B_Threshold:
						return -38;
						break;
					default:
						return 0;
					break;
				}
			}
			// In this table the single-channel value is 6 lower than the two-channel value for
			// each timed mode, for example SMC -39 becomes -45, the same gap as in the AL810
			// table.
			if (numChan==1)
			{
				switch (mode)
				{
					case eTriggerMode.NoTrigger:
						return 0;
						break;
					case eTriggerMode.Software:
						return -3;
						break;
					case eTriggerMode.ManualSoftware:
						return -3;
						break;
					case eTriggerMode.SoftwareSMCOutDisable:
						return -3;
						break;
					case eTriggerMode.InternalRepRate:
						return -3;
						break;
					case eTriggerMode.SMC:
						return -45;
						break;
					case eTriggerMode.SMC_Sync:
						return -45;
						break;
					case eTriggerMode.BNC:
						return -36;
						break;
					case eTriggerMode.BNC_Sync:
						return -36;
						break;
					case eTriggerMode.Encoder:
						return -2;
						break;
					case eTriggerMode.Threshold:
						return -44;
						break;
					case eTriggerMode.A_Threshold:
						return -44;
						break;
					case eTriggerMode.B_Threshold:
						return -44;
						break;
					default:
						return 0;
						break;
				}
			}
			if (numChan==0)
			{
				switch (mode)
				{
					case eTriggerMode.NoTrigger:
						return 0;
						break;
					case eTriggerMode.Software:
						return 8;
						break;
					case eTriggerMode.ManualSoftware:
						return 8;
						break;
					case eTriggerMode.SoftwareSMCOutDisable:
						return 8;
						break;
					case eTriggerMode.InternalRepRate:
						return 8;
						break;
					case eTriggerMode.SMC:
						return -77;
						break;
					case eTriggerMode.SMC_Sync:
						return -77;
						break;
					case eTriggerMode.BNC:
						return -59;
						break;
					case eTriggerMode.BNC_Sync:
						return -59;
						break;
					case eTriggerMode.Encoder:
						return -2;
						break;
					case eTriggerMode.Threshold:
						return -76;
						break;
					case eTriggerMode.A_Threshold:
						return -76;
						break;
					case eTriggerMode.B_Threshold:
						return -76;
						break;
					default:
						return 0;
						break;
				}
			}

			// This is reached only when numChan is outside 0, 1 and 2, and it returns zero just as
			// the AL810 table does.
			return 0;
		
		
		}


		/// <summary>
		/// This relies on the 10/15 method based on the HighSpeed value.
		/// </summary>
		public virtual int AcqOffsetCorrection_AR(eTriggerMode mode, int numChan, bool HighSpeed)
		{
			// A true HighSpeed selects the AL815 table and false selects the AL810 table; the two
			// tables differ in every timed trigger mode except Encoder.
			if (HighSpeed==true)
				return AcqOffsetCorrection_AR_15(mode, numChan);
			else
				return AcqOffsetCorrection_AR_10(mode, numChan);

		}






		/// <summary>
		/// Determine the decimation correction for a given decimation factor.
		/// If the amount of decimation changes as you change to and from high-speed mode,
		/// you may need to correct the PD correction using HighSpeed.
		/// </summary>
		public virtual int PrimaryDecimationCorrection_AR(int PrimaryDecimation)
		{

			// The correction becomes more negative as the decimation factor rises, reaching -900
			// at factor 4; factors above 4 and negative factors fall through to the default of
			// zero.
			switch(PrimaryDecimation)
			{
				case 0:
					return 0;
					break;
				case 1:
					return -60;
					break;
				case 2:
					return -178;
					break;
				case 3:
					return -412;
					break;
				case 4:
					return -900;
					break;
				default:
					return 0;
					break;
			}
		}



		/// <summary>
		/// Offset used at the IR register.
		/// </summary>
		public virtual int IntOffset_AR(int IntFactor)
		{

			// This seems to be consistent over all combinations of methods and such combinations
			// seem to follow a pattern with high speed and such giving an offset.
			switch(IntFactor)
			{
				case 1:
					return 0;
					break;
				case 2:
					// Factors 2 and 4 share the same offset of 4, so the offset does not scale
					// with the interleave factor.
					return 4;
					break;
				case 4:
				return 4;
					break;
				default:
					// Only interleave factors 1, 2 and 4 are supported; any other value throws
					// rather than silently applying a zero offset, so callers must validate
					// IntFactor before calling.
					throw new exHardware("<IntOffset_AR> Invalid IntFactor");
					break;
			}
		}



		/// <summary>
		/// Intrapulse length correction used at the SR registers.
		/// </summary>
		public virtual int ILengthCorrection_SR(int IntFactor)
		{
			//  Number of Interpulses     
			// 1 ==> 0.0218
			// 2 ==> 0.0279
			// 4 ==> 0.0349

			// This seems to be consistent over all combinations of methods and such combinations
			// seem to follow a pattern with high speed and such ADDING.
			switch(IntFactor)
			{
				// The correction grows with the interleave factor, from 0 at factor 1 to 27 at
				// factor 2 and 63 at factor 4, matching the rising times listed above.
				case 1:
					return 0;
					break;
				case 2:
					return 27;
					break;
				case 4:
					return 63;
					break;
				default:
					// Unsupported interleave factors throw here just as in IntOffset_AR, so both
					// methods accept exactly the same set of values: 1, 2 and 4.
					throw new exHardware("<ILengthCorrection_SR> Invalid IntFactor");
					break;
			}
		}

		#endregion




	}

}
