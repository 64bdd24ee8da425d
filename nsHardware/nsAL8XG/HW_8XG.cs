/*
 * Brings up an AL8xG board through a fixed sequence driven by the HW_8XG constructor. A subclass
 * first supplies the FPGA object and the PLL words. The constructor then writes default register
 * values, builds the EEPROM and calibration objects, programs the PLL and polls for lock, and sets
 * the twelve DAC channels through DACS_8XG. Next it creates the test A/D converters, aligns the
 * demux, and finally validates and enables memory from the modules' SPD EEPROMs. I2C_8XG and
 * I2C_Memory are two II2C implementations: one works through an FPGA command register, the other
 * toggles the bus lines itself. AcqParams_AL8xGT and ChanParams_AL8xGT hold acquisition defaults
 * and copy constructors.
 */
using System;
using nsNorriRix.nsHardware.SupportHW;
using eInputChannel = nsNorriRix.nsAPI.eInputChannel;

namespace nsNorriRix.nsHardware.nsAL8XG
{
	#region HW Classes
	#region FPGA Classes
	#region Class FPGA_82G
	/// <summary>
	/// summary
	/// </summary>
	[Serializable]
	public class FPGA_82G : FPGA_8XG
	{
		/// <summary>
		/// FPGA_82G FPGA Constructor.  
		/// No driver is passed to the FPGA_8XG Constructor.
		/// </summary>
		/// <param name="BoardNumber">Internal
		/// Identify which AL8xGT board to reference from those
		/// previously found during detection. </param>
		public FPGA_82G(long BoardNumber) : this(BoardNumber, true)
		{
		}

		/// <summary>
		/// Passes LoadRBF straight to FPGA_8XG; the one-argument constructor above calls this one
		/// with true.
		/// </summary>
		public FPGA_82G(long BoardNumber, bool LoadRBF):
            base(BoardNumber, LoadRBF)
		{
		}
		/// <summary>
		/// Adds nothing to the base register setup and only forwards to FPGA_8XG.
		/// </summary>
		protected override void SetupRegisters()
		{
			base.SetupRegisters();
		}

		/// <summary>
		/// DeviceID is ignored, so every device reported for this board maps to the same
		/// configuration tag.
		/// </summary>
		protected override string ConfigTagName(ushort DeviceID)
		{
			return "AL82G_RBFFileName";
		}
		/// <summary>
		/// DeviceID is ignored here as well; the 82G and 83G classes differ only in this name and
		/// the tag above.
		/// </summary>
		protected override string RBFResourceName(ushort DeviceID)
		{
			return "nsNorriRix.nsHardware.RBF_Files.AL82G_a_0_0_3a.rbf";
		}
	}
	#endregion // Class FPGA_82G


	#region Class FPGA_83G
	/// <summary>
	/// summary
	/// </summary>
	[Serializable]
	public class FPGA_83G : FPGA_8XG
	{
		/// <summary>
		/// FPGA_83G FPGA Constructor.  
		/// No driver is passed to the FPGA_8XG Constructor.
		/// </summary>
		/// <param name="BoardNumber">Internal
		/// Identify which AL8xGT board to reference from those
		/// previously found during detection. </param>
		public FPGA_83G(long BoardNumber) : this(BoardNumber, true)
		{
		}

		/// <summary>
		/// Same as the 82G class: LoadRBF goes unchanged to FPGA_8XG.
		/// </summary>
		public FPGA_83G(long BoardNumber, bool LoadRBF):
            base(BoardNumber, LoadRBF)
		{
		}
		protected override void SetupRegisters()
		{
			base.SetupRegisters();
		}	



		/// <summary>
		/// Returns one tag for every DeviceID.
		/// </summary>
		protected override string ConfigTagName(ushort DeviceID)
		{
			return "AL83G_RBFFileName";
		}
		/// <summary>
		/// Unlike the 82G name, this file name is lowercase, so it must be matched as written.
		/// </summary>
		protected override string RBFResourceName(ushort DeviceID)
		{
			return "nsNorriRix.nsHardware.RBF_Files.al83g_a_0_0_3a.rbf";
		}
	

	}
	#endregion // Class FPGA_83G
	#endregion // FPGA Classes

	#region Class I2C_8XG
	/// <summary>
	/// Runs I2C transfers through an FPGA command register. Value 16 in that register flags a
	/// transfer in progress, and value 32 is read back as the result. Bytes move through a separate
	/// data register.
	/// </summary>
	[Serializable]
	internal class I2C_8XG : II2C
	{	
		private IRegister DataReg;
		private IRegister CmdReg;
		/// <summary>
		/// Optional; when null, WaitForInterface returns at once.
		/// </summary>
		private IRegister InterfaceBusy;

		public I2C_8XG(IRegister CmdReg, IRegister DataReg, IRegister Busy)
		{
			this.CmdReg = CmdReg;
			this.DataReg = DataReg;
			this.InterfaceBusy = Busy;
		}

		/// <summary>
		/// Busy-waits until the register reads zero. Neither this loop nor those in send_cmd has a
		/// time or count limit.
		/// </summary>
		private void WaitForInterface()
		{
			if(InterfaceBusy != null )
			{
				while(InterfaceBusy.Get() !=0)
				{
				}
			}
		}
		public byte Data 
		{
			get 
			{
				// Only the low 8 bits of the register are returned.
				return (byte) DataReg.Get();
			}
			set 
			{
				DataReg.Set(value);
			}
		}

		/// <summary>
		/// The order is: wait for the shared interface, wait for bit 16 to clear, write the command
		/// with bit 16 set, wait for bit 16 to clear again, then test bit 32. For example, command
		/// 0x09 is written as 0x19.
		/// </summary>
		public bool send_cmd(byte command) 
		{
			byte status=0;
			WaitForInterface(); // Wait for Interface to be idle
			// Seeding status with 16 forces at least one register read before the loop can end.
			status = 16;
			while((status & 16) == 16)
				status = (byte) CmdReg.Get(); // wait till I2C busy is clear
			CmdReg.Set((ushort)(command | 16));// start cmd
			status = 16;
			while((status & 16) == 16)
				status = (byte) CmdReg.Get(); // wait till I2C busy is clear
			// Returns true only when bit value 32 is set in the last status read.
			return (status & 32) == 32;
		}
	}
	#endregion // Class I2C_8XG

	#region Class I2C_Memory
	/// <summary>
	/// Toggles the bus lines in software through three one-bit registers: Data_R is read, while
	/// Clk_W and Drive_W are written. Command bits: 8 makes a start first; 1 samples eight bits
	/// from Data_R into PhantomData, otherwise PhantomData is shifted out; 2 sets Drive_W to 1 on
	/// the ninth clock; 4 makes a stop afterwards.
	/// </summary>
	internal class I2C_Memory : II2C
	{	
		private IRegister Data_R;
		private IRegister Clk_W;
		private IRegister Drive_W;
		/// <summary>
		/// Byte buffer that Data reads and writes directly; send_cmd either fills it from the bus
		/// or shifts it out.
		/// </summary>
		private byte PhantomData;
		/// <summary>
		/// True after construction and after MakeStop, false after MakeStart; send_cmd uses it to
		/// reject commands that cannot begin a transfer.
		/// </summary>
		private bool busIDLE;

		public I2C_Memory(IRegister Data_R, IRegister Clk_W, IRegister Drive_W)
		{
			this.Data_R  = Data_R;
			this.Clk_W   = Clk_W;
			this.Drive_W = Drive_W;
			busIDLE      = true;
			// Both lines are set to 0 at construction, so the first command starts from a known
			// state.
			Clk_W.Set(0);	//make sure the clock is stopped.
			delay();
			Drive_W.Set(0); //Give the bus up.
		}

		public byte Data 
		{
			get 
			{
				return PhantomData;
			}
			set 
			{
				PhantomData = value;
			}
		}

		private void delay()
		{
			// 20 ticks is 2 microseconds. Thread.Sleep works in whole milliseconds, so this sleeps
			// for zero time and only yields the thread.
			TimeSpan appDelay = new TimeSpan(20);
			System.Threading.Thread.Sleep(appDelay);
		}
		
	
		/// <summary>
		/// Raises Drive_W while the clock is low and then raises the clock, leaving the clock high
		/// for the first data bit. The bus is marked busy.
		/// </summary>
		private void MakeStart()
		{
			Drive_W.Set(0);		// Make sure the line is low
			delay();
			Clk_W.Set(0);		// make sure the clock is low
			delay();
			Drive_W.Set(1);		// Drive data high
			busIDLE = false;
			delay();
			Clk_W.Set(1);		// Drive the clock high
			delay();
		}

		/// <summary>
		/// Raises the clock, then Drive_W, then lowers both, and marks the bus idle so the next
		/// command must include a start.
		/// </summary>
		private void MakeStop()
		{
			Clk_W.Set(1);		// make sure the clock is high
			delay();
			Drive_W.Set(1);		// Drive the data line high
			delay();
			Clk_W.Set(0);		// Drive the clock low
			delay();
			Drive_W.Set(0);		// Drive the data line low
			delay();
			busIDLE=true;
		}

		public bool send_cmd(byte command) 
		{
			bool ret = false;
			// On an idle bus, only a command with bit 8 set and bit 1 clear is accepted. For
			// example, 0x08 passes, while 0x09 and 0x00 throw exI2C.
			if(busIDLE)
			{
				if(( ( command & 1 ) != 0 ) || 
					(command & 8 ) == 0)
					throw new exI2C("Command without START or READ_CMD on IDLE bus.");
			}
			if( (command & 1) != 0 )	// handle a write
			{
				if( (command & 8) != 0 )
				{
					MakeStart();
				}
				// Cleared so that the bits sampled below can be ORed in.
				PhantomData = 0;
				Drive_W.Set(0);	// Make sure the line is low
				delay();
				// Most significant bit first: i runs from 7 to 0, and each bit is sampled while
				// the clock is low.
				for( int i = 7; i >= 0; i--)
				{
					Clk_W.Set(0);	//Drive the bit
					delay();
					if(Data_R.Get()!=0)
						PhantomData |= (byte) ( 1 << i );
					Clk_W.Set(1);	//Latch data
					delay();
				}
			}
			else						// Handle a read
			{
				if( (command & 8) != 0 )
				{
					MakeStart();
				}
				for( int i = 7; i >= 0; i--)
				{
					// Drive_W is the inverse of the data bit. With PhantomData 0xA0, bit 7 (1)
					// writes 0 and bit 6 (0) writes 1.
					Drive_W.Set( (((PhantomData & ( 1 << i)) != 0) ? 0u : 1u ) );
					delay();
					Clk_W.Set(0);	//Drive the bit
					delay();
					Clk_W.Set(1);	//Latch data
					delay();
				}
			}

			// The ninth clock: Drive_W follows command bit 2 for this clock only.
			if( (command & 2) != 0 )
			{
				Drive_W.Set(1);
			}
			else
 			{
				Drive_W.Set(0); 
			}
			delay();
			Clk_W.Set(0);
			delay();
			// Returns true when Data_R reads 0 during the ninth clock, in both the read and the
			// write branch.
			ret = (Data_R.Get() == 0);
			Clk_W.Set(1);
			delay();
			// Without bit 4 the bus stays busy, so a following command may omit the start bit.
			if( (command & 4) != 0 )
				MakeStop();
			return ret;
		}
	}
	#endregion // Class I2C_Memory

	#region Class HW_8XG
	/// <summary>
	/// Base for the 82G and 83G boards. Subclasses provide only CreateFPGA, ProgramPLL and
	/// SetupMemory; the constructor fixes the order in which they are called.
	/// </summary>
	[Serializable]
	public abstract class HW_8XG
	{
		public EEPROM_24xx64 userEEPROM;
		public FPGA_8XG FPGA;
		public DACS_8XG dacs;
		public TestADConverters testads;
		/// <summary>
		/// Set only by Normal8xGMemorySetup, from SPD byte 254 of memory module 0.
		/// </summary>
		public long AmountOfMemory;
		public Calibration_Data cal;
		/// <summary>
		/// All three hooks are called from the base constructor, before any derived constructor
		/// body runs. CreateFPGA must assign FPGA, because every later step uses it.
		/// </summary>
		protected abstract void CreateFPGA(long BoardNumber, bool LoadRBF);
		protected abstract void SetupMemory();
		protected abstract void ProgramPLL();

		public HW_8XG(long BoardNumber) : this(BoardNumber, true)
		{
		}
		/// <summary>
		/// Written by AlignDeMuxLoop. A failed alignment does not throw, so callers must check this
		/// flag.
		/// </summary>
		public bool DemuxAlignedOK = false;

		public HW_8XG(long BoardNumber, bool LoadRBF)
		{
			try 
			{
				// Runs before the derived constructor body, so overrides can rely only on their
				// arguments and on field initializers.
				CreateFPGA(BoardNumber, LoadRBF);  // This will return the correct FPGA class.

				//
				// Initialize the FPGA to known Values.
				//

				FPGA.ENCHIDIR = 0;
				// These defaults are written before anything else touches the board. PCR_OVERTEMP
				// and the writes after it fall under the inner handler, which marks failure on
				// LED1.
				FPGA.ENCLOWDIR = 0;
				FPGA.TESTPOWER = 0;
				FPGA.FANPOWER = 1;
				FPGA.ENCPOWER = 0;
				FPGA.INTERLEAVEW = 0;
				FPGA.CALIBRATE = 0;
				FPGA.INTERLEAVER = 0;
				FPGA.AMPDISABLE = 0;
				FPGA.LED1 = LedColors.Yellow;
				FPGA.LED2 = LedColors.Black;
				FPGA.LED3 = LedColors.Black;
				FPGA.LED4 = LedColors.Black;
				FPGA.BNC50OHMS = 0;
				FPGA.BNCOUTPUT = 0;
				FPGA.USER_WP = 1;
				FPGA.EEPRE = 0;
				FPGA.CLOCK50OHMS = 0;
				FPGA.CLOCKMODE = 0;
				FPGA.ADCLOCKEN = 1;
				FPGA.DIVSEL = 0;
				FPGA.PLLCHIPENABLE = 1; //PLLCHIPENABLE needs to be on so can read the EEPROM
				FPGA.IODELAYA = 0;
				FPGA.IODELAYB = 0;
				FPGA.IOENABLE = 1;

				try 
				{
					FPGA.REFENABLE = 1;
					FPGA.PCR_OVERTEMP = 1;
					FPGA.SYNCTRIG = 0;  // Here to try and avoid Trigger on digitzer 
						// initializzation problem.

					userEEPROM = new EEPROM_24xx64(FPGA.i2c_1);

					// Setup the FPGA with the correct PCB Revision Number
					cal = new Calibration_Data(userEEPROM);
					// PCB Assy does not seem to reflect exactly the same as PCB Rev.
					int tempPCBRev = FPGA.BoardRevision;
					// BoardRevision values 251–255 become 0, so 255 is written as 0 while 250
					// stays 250.
					if(tempPCBRev >250)  //If greater than 250 LowerByte(signed) = negitive value, 
						tempPCBRev = 0; //Need to set for 0
					FPGA.PCBREV =(byte) tempPCBRev;

					// More init.

					ProgrammPLLLoop(); // Lazy Man's  way of doing it. :-)

					// Channels 0–11 are each set to 2048, then one wait covers the longest settle
					// time among the three devices.
					dacs = new DACS_8XG(FPGA.i2c_1, FPGA.i2c_2);
					for(byte i = 0; i < 12; i++) 
					{
						dacs.SetDAC(i, (ushort)(2048));
					}
					dacs.WaitForDACSettle();

					// Must follow the DAC setup, because the constructor already reads each
					// converter once.
					testads = new TestADConverters(FPGA.i2c_1);

					// Both offsets are zeroed before the demux is aligned, while AMPDISABLE is
					// still 0.
					FPGA.A_OFFSET = 0;
					FPGA.B_OFFSET = 0;
					AlignDeMuxLoop();

				
					// Set to 1 only after alignment, whether or not alignment succeeded.
					FPGA.AMPDISABLE = 1;

					// Memory setup is last, so a failed SPD check still leaves the PLL, DACs and
					// demux configured.
					SetupMemory();
				}

				catch(System.Exception e) 
				{
					// Only failures after the default register writes turn LED1 red; errors in
					// CreateFPGA or in those writes leave it yellow.
					FPGA.LED1 = LedColors.Red;
					throw e;
				}

			}
			catch (System.Exception e)
			{
				throw e;
			}
		}

		/// <summary>
		/// Programs the PLL, then polls PLLSTATUS until it reads 1, TIMER reaches -1, or 50000
		/// polls have run. ProgramPLL is then called again even after a lock, and that second call
		/// is not polled. If the first poll failed, a third call and a second identical poll
		/// follow; exPLLLock is thrown only when both polls fail.
		/// </summary>
		protected virtual void ProgrammPLLLoop() // Lazy Man's  way of doing it. :-)
	
		{
			int i = 0, max_tries = 50000;
			ProgramPLL();
			// TIMER is treated as a countdown that reads -1 once it expires, as HWWait also
			// assumes.
			FPGA.TIMER = 500000;
			bool PLLLatched = false;
			while(!PLLLatched)
			{
				if( (FPGA.TIMER<=-1)
					||(max_tries<=i))  
					break;
				PLLLatched = (FPGA.PLLSTATUS == 1); 
				i++; 
			}
			ProgramPLL();
			if( !PLLLatched)
			{
				ProgramPLL();
				i=0; max_tries=50000; FPGA.TIMER = 500000; PLLLatched = false;
				while(!PLLLatched)
				{
					if( (FPGA.TIMER<=-1)  ||(max_tries<=i)) 
						break;
					PLLLatched = (FPGA.PLLSTATUS == 1); i++; 
				}
			}
			if( !PLLLatched)
			{
				throw new exPLLLock();
			}

		}

		/// <summary>
		/// The base version accepts every board; subclasses may override it.
		/// </summary>
		protected virtual bool CheckCustomerNumber()
		{
			return true; // Always Good to go.
		}
		public void WaitForDACSettle()
		{
			dacs.WaitForDACSettle();
		}

		/// <summary>
		/// Busy-waits until TIMER expires, with no count limit, unlike the PLL and memory polls.
		/// </summary>
		public void HWWait(int delay)
		{
			FPGA.TIMER = delay;
			do
			{} while(FPGA.TIMER > -1);
		}

		/// <summary>
		/// Compares the same SPD byte on both modules with one expected value. Module 0 is checked
		/// first, so the message names the first module that fails.
		/// </summary>
		private void CheckSPDByte(EEPROM_24xx02 mem0, EEPROM_24xx02 mem1, byte addr, byte val, string str)
		{
			if(mem0.Data[addr] != val)
				throw new exMemorySPD("<HW_82G> Incompatible " + str + " for Module 0");
			if(mem1.Data[addr] != val)
				throw new exMemorySPD("<HW_82G> Incompatible " + str + " for Module 1");
		}

		/// <summary>
		/// Reads the SPD EEPROMs at I2C addresses 0xA0 and 0xA2 on i2c_3. Any exception while
		/// building one becomes an exHardware naming that module. It checks fixed bytes, requires
		/// byte 254 to match on both modules, resets and enables memory, then sets AmountOfMemory.
		/// </summary>
		protected virtual void Normal8xGMemorySetup()
		{
			int max_count;
			int mem_count;
            EEPROM_24xx02 mem0;
			try
			{
				mem0 = new EEPROM_24xx02(FPGA.i2c_3, 0xA0);
			} catch(System.Exception e)
			{
				throw new exHardware("<HW_8XG> Could not find Memory Module Number 0");
			}
            EEPROM_24xx02 mem1;
			try
			{
				mem1 = new EEPROM_24xx02(FPGA.i2c_3, 0xA2);
			} catch(System.Exception e)
			{
				throw new exHardware("<HW_8XG> Could not find Memory Module Number 1");
			}

			CheckSPDByte(mem0, mem1,2,8, "Fundamental Memory Type");
			CheckSPDByte(mem0, mem1,6,64, "Module Data Width");
			CheckSPDByte(mem0, mem1,7,0, "Module Data Width");
			CheckSPDByte(mem0, mem1,8,5, "Voltage Interface Levels");
			CheckSPDByte(mem0, mem1,11,0, "Configuration Type");
			CheckSPDByte(mem0, mem1,255,1, "Memory Type");
		
			// A device width value of 4 is rejected for either module; other values pass.
			if(mem0.Data[13] == 4)
				throw new exMemorySPD("<HW_8XG> Invalid SDRAM Device Width for Module 0");
			if(mem1.Data[13] == 4)
				throw new exMemorySPD("<HW_8XG> Invalid SDRAM Device Width for Module 1");
			if((mem0.Data[16] & 0x8 ) == 0)  // Bit 3 == 1 then burst length = 8 supported.
				throw new exMemorySPD("<HW_8XG> Invalid Burst Lengths Supported for Module 0");
			if((mem1.Data[16] & 0x8 ) == 0)  // Bit 3 == 1 then burst length = 8 supported.
				throw new exMemorySPD("<HW_8XG> Invalid Burst Lengths Supported for Module 1");
			CheckSPDByte(mem0, mem1, 20, 2, "DDR2 DIMM Type");
		
			// Memory looks good to me, Now Setup the AL8xG

			byte MemorySize0;
			byte MemorySize1;
			MemorySize0 =mem0.Data[254];  // Device attributes general
			MemorySize1 =mem1.Data[254];
			// Byte 254 drives the FPGA MEMORY setting and the size below, so both modules must
			// agree on it.
			if( MemorySize0 != MemorySize1)
				throw new exMemorySPD("<HW_8XG> Memory Modules Must be the Same Type");

			FPGA.MEMORYEN = 0;
			FPGA.MEMORY = MemorySize0;
			max_count = 50000; 
			mem_count = 0;
			// Reset is held for about 50000 timer counts, or 50000 loop passes if the timer is
			// slower.
			FPGA.PCR_MRESET = 0;
			mem_count = 0;
			FPGA.TIMER = 50000;
			while(FPGA.TIMER > -1 && (mem_count < max_count))
			{
				mem_count++;
			}
			FPGA.MEMORYEN =1;
			mem_count = 0;
			// The wait for MEMORYREADY ends silently after 50000 polls; no error is raised if it
			// never sets.
			while(FPGA.MEMORYREADY == 0 && (mem_count < max_count))
			{
				mem_count++;
			}
			// All eight results of & 7 have a case. For example, 0x0A & 7 = 2 gives 1024 × 1048576
			// = 1073741824 bytes. The L suffix matters because 4096 × 1048576 overflows int.
			switch(MemorySize0 & 7) // "& 7" just masks off the SPD "512Mb, 1Gb, or 2Gb" flag
			{
				case 0: AmountOfMemory = 256 * 1048576L;
					break;
				case 1: AmountOfMemory = 512 * 1048576L;
					break;
				case 2: AmountOfMemory = 1024 * 1048576L;
					break;
				case 3: AmountOfMemory = 2048 * 1048576L;
					break;
				case 4: AmountOfMemory = 1024 * 1048576L;
					break;
				case 5: AmountOfMemory = 2048 * 1048576L;
					break;
				case 6: AmountOfMemory = 4096 * 1048576L;
					break;
				case 7: AmountOfMemory = 0 * 1048576L;
					break;
				default: 
					throw new exMemorySPD("Invalid Amount of Memory Detected");
			}			
		}

		#region Normal AlignDeMux
		/// <summary>
		/// Pulses SYNCAD while SYNCDEMUX is low, then raises SYNCDEMUX and polls DEMUXSTATUS until
		/// it is nonzero or the 60000 timer expires. It returns the raw status read after the loop,
		/// so a timeout returns 0. The caller counts only 1 as success.
		/// </summary>
		protected int AlignDeMux()
		{
			int ret;
			FPGA.SYNCDEMUX = 0;
			FPGA.SYNCAD = 0;
			FPGA.SYNCAD = 1;
			FPGA.SYNCAD = 0;
			FPGA.SYNCDEMUX = 1;
			FPGA.TIMER = 60000;
			do
			{
			} while(FPGA.TIMER > -1 && (FPGA.DEMUXSTATUS == 0));
					
			ret = FPGA.DEMUXSTATUS;
			FPGA.SYNCDEMUX = 0;

			return ret;
		}

		/// <summary>
		/// Makes up to five attempts and pulses BUMP 0-1-0 after each failure, including the last.
		/// LED2 is red during the attempts, then green on success or yellow on failure; this method
		/// never throws.
		/// </summary>
		public void AlignDeMuxLoop()
		{
			FPGA.LED2 = LedColors.Red;
			bool DemuxReached = false;
			for(int j = 0; (!DemuxReached) && (j < 5); j++)
			{
				if(AlignDeMux() == 1)
				{
					DemuxReached = true;
					break;
				}
				FPGA.BUMP = 0;
				FPGA.BUMP = 1;
				FPGA.BUMP = 0;
			}
			if(DemuxReached)
			{
				FPGA.LED2 = LedColors.Green;
				DemuxAlignedOK = true;
			}
			else
			{
				FPGA.LED2 = LedColors.Yellow;
				DemuxAlignedOK = false;
			}
		}
		#endregion // Normal AlignDeMux 

	}
	#endregion // Class HW_8XG

	#region Class HW_82G
	/// <summary>
	/// CreateFPGA keeps a typed FPGA_82G reference and also stores the same object in the base FPGA
	/// field.
	/// </summary>
	public class HW_82G : HW_8XG
	{
		// Data Members
		public FPGA_82G AL82G_FPGA;
		public HW_82G(long BoardNumber) : this(BoardNumber, true)
		{
		}

		public HW_82G(long BoardNumber, bool LoadRBF) : 
            base(BoardNumber, LoadRBF)
		{
		}

		protected override void CreateFPGA(long BoardNumber, bool LoadRBF)
		{
			AL82G_FPGA = new FPGA_82G(BoardNumber, LoadRBF);
			FPGA = AL82G_FPGA;
		}


		/// <summary>
		/// Writes three words to PLLD with a 5 ms pause before the last one. Only that last word
		/// differs from the 83G.
		/// </summary>
		protected override void ProgramPLL()
		{	
			FPGA.PLLD = 0x40029;
			FPGA.PLLD = 0x3128;		// Primay RCounter = 40
			System.Threading.Thread.Sleep(5); // Need to Give the PLL a break!
			FPGA.PLLD = 0xC0FA02;		// set external N and M Counters.
		}

		protected override void SetupMemory()
		{
			Normal8xGMemorySetup();
		}

	}
	#endregion // Class HW_82G

	#region Class HW_83G
	/// <summary>
	/// Same as HW_82G except for the FPGA class and the last PLL word.
	/// </summary>
	public class HW_83G : HW_8XG
	{
		// Data Members
		public FPGA_83G AL83G_FPGA;
		public HW_83G(long BoardNumber) : this(BoardNumber, true)
		{
		}

		public HW_83G(long BoardNumber, bool LoadRBF) :
            base(BoardNumber, LoadRBF)
		{
		}

		protected override void CreateFPGA(long BoardNumber, bool LoadRBF)
		{
			AL83G_FPGA = new FPGA_83G(BoardNumber, LoadRBF);
			FPGA = AL83G_FPGA;
		}


		protected override void ProgramPLL()
		{
			FPGA.PLLD = 0x40029;
			FPGA.PLLD = 0x3128;		//set primary R counter = 40
			System.Threading.Thread.Sleep(5); // Need to Give the PLL a break!
			FPGA.PLLD = 0x17702;		//set external N and M counters.
		}

		protected override void SetupMemory()
		{
			Normal8xGMemorySetup();
		}

	}
	#endregion // Class HW_83G
	#endregion // HW Classes

	#region Class DACS_8XG
	/// <summary>
	/// Spreads twelve DAC channels over three four-channel AD5315 devices. Address 0x18 is used on
	/// both buses, which is why the third device is reached through si2c.
	/// </summary>
	[Serializable]
	public class DACS_8XG
	{
		IDAC[] adacs = new IDAC[3];
		public DACS_8XG(II2C pi2c, II2C si2c)
		{
			adacs[0] = new AD5315(ref pi2c, 0x18);
			adacs[1] = new AD5315(ref pi2c, 0x1A);   // channels 5-8
			adacs[2] = new AD5315(ref si2c, 0x18);   // channels 9-12
			foreach(IDAC dac in adacs)
			{
				dac.PowerUp();
			}

		}

		/// <summary>
		/// Takes the largest SettleTime among the devices, resets each one to 0, then sleeps 10 ×
		/// that value in 100 ns ticks. For example, 4500 gives 45000 ticks = 4.5 ms; below 1 ms the
		/// sleep is zero-length, because Thread.Sleep works in whole milliseconds.
		/// </summary>
		public void WaitForDACSettle()
		{
			int max_settle = 0;
			foreach(IDAC dac in adacs)
			{
				if(dac.SettleTime > max_settle)
					max_settle = dac.SettleTime;
				dac.SettleTime = 0;
			}
			if(max_settle > 0)
			{
				System.TimeSpan appDelay = new TimeSpan(10 * max_settle);
				System.Threading.Thread.Sleep(appDelay);
			}
		}

		/// <summary>
		/// Channels 0–3 map to device 0, 4–7 to device 1 and 8–11 to device 2; anything above 11
		/// throws exInvalidChannel. For example, chan 9 → device 2, channel 9 % 4 = 1.
		/// </summary>
		private int GetDacNumber(byte chan)
		{
			if(chan > 11)
				throw new exInvalidChannel(chan);
			byte ret=0;
			if( chan < 4)
				ret = 0;
			else if( chan < 8)
				ret = 1;
			else
				ret = 2;
			return ret;
		}
		private byte GetDacChannelNumber(byte chan)
		{
			return (byte)(chan % 4);
		}

		/// <summary>
		/// Limits are per device, so channels on the same AD5315 share them.
		/// </summary>
		public int MaxValue(byte chan)
		{
			return adacs[GetDacNumber(chan)].MaxValue;
		}

		public int MinValue(byte chan)
		{
			return adacs[GetDacNumber(chan)].MinValue;
		}
        public void SetDAC(byte chan, ushort value)
		{
			adacs[GetDacNumber(chan)][GetDacChannelNumber(chan)] = value;
		}
        public ushort ReadDAC(byte chan)
		{
			return adacs[GetDacNumber(chan)][GetDacChannelNumber(chan)];
		}
        /// <summary>
        /// Reads and writes go through ReadDAC and SetDAC, with the same range check.
        /// </summary>
        public ushort this[byte index]  // Indexer declaration
		{
			get
			{
				return ReadDAC(index);
			}
			set
			{
				SetDAC(index, value);
			}
		}
		/// <summary>
		/// Names are matched exactly and are case-sensitive, spelling included. For example,
		/// "A_FINEGAIN" → 4 → device 1, channel 0. Any other name throws exHardware.
		/// </summary>
		private byte StringNameToInt(string s)
		{
			switch(s)
			{
				default:
					throw new exHardware("<AL8XG> invalid DAC Name");
				case  "B_FINEGAIN": 
					return 0x0;
				case  "B_TRIGGERTHESHOLD": 
			    	return 0x1;
				case  "B_INPUTOFFSET": 
					return 0x2;
				case  "B_FINEOFFSET": 
					return 0x3;
				case  "A_FINEGAIN": 
					return 0x4;
				case  "A_TRIGGERTHESHOLD": 
					return 0x5;
				case  "A_INPUTOFFSET": 
					return 0x6;
				case  "A_FINEOFFSET": 
					return 0x7;
				case  "A_FINEDELAY": 
					return 0x08;
				case  "B_FINEDELAY": 
					return 0x9;
				case  "BNCTHRESHOLD": 
					return 0xa;
				case  "UNUSED":
					return 0xb;
			}
		}

		/// <summary>
		/// Translates the name first, so an unknown name throws before the DAC is reached.
		/// </summary>
		public ushort this[string sindex]  // Indexer declaration
		{
			get
			{
				return ReadDAC(StringNameToInt(sindex));
			}
			set
			{
				SetDAC(StringNameToInt(sindex), value);
			}
		}

	}
	#endregion // Class DACS_8XG

	#region Class TestADConverters
	/// <summary>
	/// Reads 24 monitor channels from three eight-channel ADS7830 converters at 0x90, 0x92 and 0x94
	/// on one bus. Readings are scaled by factors and offsets and checked against upper and lower
	/// limits.
	/// </summary>
	[Serializable]
	public class TestADConverters
	{
		private const int NUM_CHANNELS = 24;
		ADS7830[] ads = new ADS7830[3];

		public TestADConverters(II2C i2c)
		{
			ads[0] = new ADS7830(ref i2c, 0x90);  // channels 0-7
			ads[1] = new ADS7830(ref i2c, 0x92);   // channels 8-15
			ads[2] = new ADS7830(ref i2c, 0x94);   // channels 16-23
			byte junk = ads[0].ReadADC(0);   // our first ADC read is always bad
			junk = ads[1].ReadADC(0);
			junk = ads[2].ReadADC(0);
		}
		/// <summary>
		/// Channels below 8 use converter 0, below 16 converter 1, and the rest converter 2; 24 or
		/// more throws exInvalidChannel.
		/// </summary>
		private int GetADCNumber(byte chan)
		{
			if(chan >= NUM_CHANNELS)
				throw new exInvalidChannel(chan);
			byte ret = 0;
			if( chan < 8)
				ret = 0;
			else if( chan < 16)
				ret = 1;
			else
				ret = 2;
			return ret;

		}

		private byte GetADCChannelNumber(byte chan)
		{
			return (byte)(chan % 8);
		}

		/// <summary>
		/// Takes an int, so negative or too-large values reach the final else and throw exHardware.
		/// </summary>
		public string ChanNumToString(int chan)
		{
			int i = chan;

			if(i ==0)			// Channel 0
				return "+5 Volts bus Supply";
			else if(i ==1)		// Channel 1
				return "Temperature analog secion";
			else if(i ==2)		// Channel 2
				return "Temperature A/D A";
			else if(i ==3)		// Channel 3
				return "3.3 Volt ref supply";
			else if(i ==4)		// Channel 4
				return "3.3 Volt bus supply";
			else if(i ==5)		// Channel 5
				return "3.3 Volt A/D supply";
			else if(i ==6)		// Channel 6
				return "5 Volt A/D supply";
			else if(i ==7)		// Channel 7
				return "2.5V DAC reference";
			else if(i ==8)		// Channel 8
				return "-12 Volt bus supply";
			else if(i ==9)		// Channel 9
				return "3.3 Volt osc supply";
			else if(i ==10)		// Channel 10
				return "1.5 Volt FPGA supply";
			else if(i ==11)		// Channel 11
				return "1.8 Volt memory supply";
			else if(i ==12)		// Channel 12
				return "2.5 Volt PCI chip supply";
			else if(i ==13)		// Channel 13
				return "HSTL-18 reference";
			else if(i ==14)		// Channel 14
				return "HSTL-18 termination";
			else if(i ==15)		// Channel 15
				return "12 Volt bus supply";
			else if(i ==16)		// Channel 16
				return "-5.2 Volt analog A/D";
			else if(i ==17)		// Channel 17
				return "4.5 Volt analog supply";
			else if(i ==18)		// Channel 18
				return "Over Temperature threshold";
			else if(i ==19)		// Channel 19
				return "Temperature A/D B";
			else if(i ==20)		// Channel 20
				return "PLL reference";
			else if(i ==21)		// Channel 21
				return "3.3 Volt PLL supply";
			else if(i ==22)		// Channel 22
				return "PLL tune voltage";
			else if(i ==23)		// Channel 23
				return "clock discriminator";
			
			else
				throw new exHardware(
					"<HW_8XG> invalid Test A/D ChanNum");//This should never hit assert becasue invalid ChannelNumbers trounce out earlier.
		}

		/// <summary>
		/// Only channels 1, 2, 18 and 19 report deg C; all the others report Volts.
		/// </summary>
		public string ChanUnitsToString(int chan)
		{
			int i = chan;

			if(i ==0)			// Channel 0
				return "Volts";
			else if(i ==1)		// Channel 1
				return "deg C";
			else if(i ==2)		// Channel 2
				return "deg C";
			else if(i ==3)		// Channel 3
				return "Volts";
			else if(i ==4)		// Channel 4
				return "Volts";
			else if(i ==5)		// Channel 5
				return "Volts";
			else if(i ==6)		// Channel 6
				return "Volts";
			else if(i ==7)		// Channel 7
				return "Volts";
			else if(i ==8)		// Channel 8
				return "Volts";
			else if(i ==9)		// Channel 9
				return "Volts";
			else if(i ==10)		// Channel 10
				return "Volts";
			else if(i ==11)		// Channel 11
				return "Volts";
			else if(i ==12)		// Channel 12
				return "Volts";
			else if(i ==13)		// Channel 13
				return "Volts";
			else if(i ==14)		// Channel 14
				return "Volts";
			else if(i ==15)		// Channel 15
				return "Volts";
			else if(i ==16)		// Channel 16
				return "Volts";
			else if(i ==17)		// Channel 17
				return "Volts";
			else if(i ==18)		// Channel 18
				return "deg C";
			else if(i ==19)		// Channel 19
				return "deg C";
			else if(i ==20)		// Channel 20
				return "Volts";
			else if(i ==21)		// Channel 21
				return "Volts";
			else if(i ==22)		// Channel 22
				return "Volts";
			else if(i ==23)		// Channel 23
				return "Volts";
			else
				throw new exHardware(
					"<HW_8XG> invalid Test A/D ChanNum");//This should never hit assert becasue invalid ChannelNumbers trounce out earlier.
		}

		/// <summary>
		/// value = raw × factor − offset. For example, channel 0 with raw 213 gives 213 × 0.02344 =
		/// 4.99 V, and channel 1 with raw 70 gives 70 × 0.97656 − 50 = 18.36 deg C.
		/// </summary>
		readonly double[] factors = new double[NUM_CHANNELS] 
			{0.02344, 0.97656, 1.0049, 0.01626, 0.01626, 0.01626,
				0.02344, 0.01626, 0.05395, 0.01626, 0.00977, 0.00977,
				0.01626, 0.00977, 0.00977, 0.0585, 0.02934, 0.02344,
				1.0049, 1.0049, 0.00996, 0.01626, 0.01626, 0.01626};

		readonly double[] offsets = new double[NUM_CHANNELS] 
			{0,  50,  18.25,  0,0,0,0,0,  14.9337,0,
				0,0,0,0,0,0,  9.01772,0,  18.25,18.25,0,0,0,0 };

		/// <summary>
		/// For negative supplies, upper holds the less negative bound; channel 8, for example,
		/// passes between −13.2 and −10.8.
		/// </summary>
		readonly double[] upper = new double[NUM_CHANNELS]
			{5.5,  50,  105, 3.43,3.43,3.43,5.5,2.55, -10.8,3.43,
				1.65,1.98, 2.55, 0.99, 0.99, 13.2, -4.8, 4.75,
				142, 105,   1.34,3.43,3,3};

		readonly double[] lower = new double[NUM_CHANNELS] 
			{4.5,  10,  10,  3.17,3.17,3.17,4.5,2.45, -13.2,3.17,
				1.35,1.62,2.45,0.81,0.81, 10.8,	-5.5,4.25,
				122,    10,   1.14,3.17,1,1};

		/// <summary>
		/// Returns true when the value is out of range; both bounds are inclusive. On channel 0,
		/// 5.5 passes and 5.6 fails. chan must be below 24 or the array access throws.
		/// </summary>
		public bool Limit(byte chan, double val)
		{
			if(val > upper[chan] || val < lower[chan])
				return true;
			return false;
		}
		
		private string LimitToString(byte chan, double val)
		{
			if(Limit(chan, val))
				return "*";
			return "";
		}

		public int GetADRaw(byte chan)
		{
			int retval = ads[GetADCNumber(chan)].ReadADC(GetADCChannelNumber(chan));

			return retval;
		}

		/// <summary>
		/// GetADCNumber checks chan before factors and offsets are indexed, so a bad channel raises
		/// exInvalidChannel.
		/// </summary>
		public double GetADValue(byte chan)
		{
			int Raw = ads[GetADCNumber(chan)].ReadADC(GetADCChannelNumber(chan));
			double returnval = (Raw * factors[chan]) - offsets[chan];

			return returnval;
		}

		public string GetADString(byte chan)
		{
			string returnString;
			double tempV = GetADValue(chan);
			// Formats the name right-aligned in 28 characters, the value fixed-point in 6, the
			// units left-aligned in 5, then "*" when Limit reports out of range.
			returnString = string.Format("{0,28} {1,6:f} {2,-5} {3,1}",ChanNumToString(chan), tempV, 
				ChanUnitsToString(chan),LimitToString(chan, tempV));
			return returnString;
		}
	}
	#endregion // Class TestADConverters
}

namespace nsNorriRix.nsHardware
{
	#region class ChanParams_AL8xGT
	/// <summary>
	/// Adds no fields of its own; Clone returns a new object built by the copy constructor.
	/// </summary>
	[Serializable]
	public class ChanParams_AL8xGT : ChanParams 
	{
		public ChanParams_AL8xGT() : base()
		{
		}
		public ChanParams_AL8xGT(ChanParams_AL8xGT c):
            base(c)
		{}
        /// <summary>
        /// Declared virtual here rather than override, so it starts a new Clone slot.
        /// </summary>
        public virtual object Clone()
		{
			return new ChanParams_AL8xGT(this);
		}
	}
	#endregion // class ChanParams_AL8xGT

	#region class AcqParams_AL8xGT

	[Serializable]
	public class AcqParams_AL8xGT : AcqParams 
	{
		/// <summary>
		/// Used both as the default channel count and as the value of numChannels.
		/// </summary>
		private const int cAL8xGT_NumberChannels = 2;
		public ChanParams_AL8xGT[] ChanParams;
		public int numChannels;
		public bool Interleave;
		public eInputChannel InputChannel;
		public int isSRD;

		public enum eTriggerWidth
		{
			Normal		= 0,
			Medium		= 1,
			Long		= 2,
			EntireAcq	= 3
		}

		public eTriggerWidth triggerWidth;
		public bool UseArmTrigger;
		public int isPriDeci = 0; // 0 == No for isPriDeci  ; 1 == Yes for isPriDeci
		/// <summary>
		/// Always throws, so every instance must be built with an IProcessingCaps.
		/// </summary>
		public AcqParams_AL8xGT()
		{
			throw new Exception("Invalid Constructor Call for AcqParams_AL8xGT");
		}

		public AcqParams_AL8xGT (IProcessingCaps pc) : 
			this(pc, cAL8xGT_NumberChannels)
		{
		}

		/// <summary>
		/// ChanParams is sized by the base's NumberChannels, while numChannels is always set to 2
		/// whatever NumChan is. Each entry gets a fresh ChanParams_AL8xGT.
		/// </summary>
		internal AcqParams_AL8xGT (IProcessingCaps pc, int NumChan) : 
			base(NumChan)
		{
			SampleRateDivisor = 0;
			TriggerMode = eTriggerMode.Software;       
			TriggerPol = 1;                            
			AcqStart = 0;
			AcqLength = 4;
			WaveformStart = 0;
			WaveformLength = 4;
            BNCThreshold = 2048;                     
			numChannels = cAL8xGT_NumberChannels;
			Interleave = false;
			InputChannel = eInputChannel.A;
			_EncTrigger = new EncTrigger();
			isPriDeci = 0;
			isSRD = 0;
			triggerWidth = eTriggerWidth.Normal;
			UseArmTrigger = false;
			ChanParams = new ChanParams_AL8xGT[NumberChannels];
			for( int i = 0; i < NumberChannels; i++ )
			{
				ChanParams[i] = new ChanParams_AL8xGT();                
			}
			// Processing sizes come from pc, so pc must not be null.
			Processing = new ProcessingSetup(
				pc.NumFollowers, 
				pc.NumPeakDetectors, pc.NumGatesPerPeakDetector);
		
		}

		/// <summary>
		/// Each ChanParams entry is rebuilt through its copy constructor, so the copy shares no
		/// ChanParams_AL8xGT objects with ap. The fields below are copied one by one.
		/// </summary>
		public AcqParams_AL8xGT(AcqParams_AL8xGT ap) :
            base(ap)
		{
			ChanParams = new ChanParams_AL8xGT[NumberChannels];
			for( int i = 0; i < NumberChannels; i++ )
			{
				ChanParams[i] = new ChanParams_AL8xGT(ap.ChanParams[i]);
			}
			numChannels		= ap.numChannels;
			Interleave	    = ap.Interleave;
			InputChannel    = ap.InputChannel;
			isPriDeci		= ap.isPriDeci; 
			isSRD		    = ap.isSRD;
			triggerWidth    = ap.triggerWidth;
			UseArmTrigger   = ap.UseArmTrigger;
		}

        public virtual object Clone()
		{
			return new AcqParams_AL8xGT(this);
		}
	}	
	#endregion // class AcqParams_AL8xGT
}
