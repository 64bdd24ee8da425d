using System;
using System.Threading;
using nsNorriRix.nsHardware.nsALNanoTrap;
using nsNorriRix.nsHardware;
using nsNorriRix.nsHardware.SupportHW;

namespace nsNorriRix
{
	namespace nsHardware
	{
		namespace nsALNanoTrap
		{
			public class ALNanoTrap : nsNorriRix.nsHardware.nsAL1G.AL1G
			{
				protected HW_NanoTrap NanoTrap_hardware;

				public ALNanoTrap(long BoardNumber) : this (BoardNumber, true) { }

				public ALNanoTrap(long BoardNumber, bool LoadRBF) : base(BoardNumber, LoadRBF) { }

				protected override void CreateHardware(long BoardNumber, bool LoadRBF)
				{
					NanoTrap_hardware = new HW_NanoTrap(BoardNumber, LoadRBF);
					hardware = NanoTrap_hardware;
				}

				#region Properties
				public override string BoardType
				{
					get{ return "ALNanoTrap";}
				}
				#endregion

				#region Programming
				protected override void ProgramChannelParams(AcqParams_AL1G ap)
				{	//Registers associated with setup between pulses
					base.ProgramChannelParams(ap);								
					long IL = ((AcqParams_ALNanoTrap)ap).IntervalLength;
					uint lIL = (uint)(IL & 0xFFFFFFFF);
					// The interval is split into a low 32-bit register and a high byte register,
					// so only 40 bits reach the hardware.
					byte hIL = (byte)(IL >> 32);
					NanoTrap_hardware.NanoTrap_FPGA.INTERVALLEN = lIL;
					NanoTrap_hardware.NanoTrap_FPGA.HIINTERVALLEN = hIL;

				}

				/// <summary>
				/// The trigger source and polarity are set before the channel parameters, and the
				/// DAC settle wait comes last so the outputs are stable before capture.
				/// </summary>
				protected override void ProgramAcqParams(AcqParams_AL1G ap)
				{
					TriggerSource = ap.TriggerMode;
					hardware.FPGA.TRIGPOL = ap.TriggerPol;
					ProgramChannelParams(ap);								
					hardware.WaitForDACSettle();
				}
				#endregion

				#region Data Acquisition
				protected override AcqParams_AL1G validate(AcqParams_AL1G ap)
				{
					AcqParams_ALNanoTrap api = (AcqParams_ALNanoTrap) base.validate(ap);
					if(api.IntervalLength < 128)
						throw new exInvalidAcqParam("Minimum IntervalLength is 128");
					return api;
				}

				protected override int CalcDMASize(AcqParams_AL1G ap, int numTriggers)
				{	// 16 returned bytes per trigger
					return 16*numTriggers;
				}

				/// <summary>
				/// Each trigger returns 16 bytes read as four little-endian 32-bit words, starting
				/// at Offset; Result_NanoTrap decodes the words.
				/// </summary>
				protected virtual Result_NanoTrap ParseReturnData(byte[] data, int Offset, AcqParams_ALNanoTrap ap, out int SizeOfResult)
				{	//Return Structure:
					//
					//  MaxA
					//  reserved
					//  reserved
					//  reserved
					//  32 bit TOFMaxA - Low
					//  reserved
					//  reserved
					//  MinA[0]
					//  32 bit TOFMinA - Low
					//  reserved
					//  reserved
					//  + 24 bits of TOFMinA
					//  24 bits of TOFMaxA

					uint[] i = new uint[4];
					for (int j = 0; j < 4; j++)
						i[j] = (((uint)data[j * 4 + 3 + Offset]) << 24) + (((uint)data[j * 4 + 2 + Offset]) << 16) + (((uint)data[j * 4 + 1 + Offset]) << 8) + (uint)data[j * 4 + Offset];
					Result_NanoTrap r = new Result_NanoTrap(i);	
					SizeOfResult = 16;
					return r;

				}

				/// <summary>
				/// ProcessedTriggers on ap grows by one per parsed trigger, so reusing the same ap
				/// keeps counting up.
				/// </summary>
				protected virtual Result_NanoTrap[] SplitData(AcqParams_ALNanoTrap ap, int numTriggers, byte[] data)
				{
					//This routine will take the returned byte array and split it into each trigger and call the ParseReturnData to process
					int Offset = 0;
					int sizeOfResult;
					Result_NanoTrap[] resultArray = new Result_NanoTrap[numTriggers];
					for (int i=0; i<numTriggers; i++)
					{	//We got through and parse out each result and divides them into the correct 
						// places in each result with Gate results and Time info
						ap.ProcessedTriggers++;
						resultArray[i] = ParseReturnData(data, Offset, ap, out sizeOfResult);
						Offset += sizeOfResult;
					}
					return resultArray;

				}

				public AcqParams_ALNanoTrap StartCollection(AcqParams_ALNanoTrap ap)
				{
					return (AcqParams_ALNanoTrap)base.StartCollection(ap);
				}

				public virtual Result_NanoTrap[] CollectFreeRunData(AcqParams_ALNanoTrap ValidAP, int numTriggers)
				{	//CollectFreeRunData all acquire all the data and returns the data to the caller. 
					int returnSize = CalcDMASize(ValidAP, numTriggers);
					byte[] returnData = new byte[returnSize];

					// The first software trigger starts the acquisition; each later one follows
					// after a 1 ms pause (10000 ticks of 100 ns).
					if(ValidAP.TriggerMode == eTriggerMode.Software)
					{
						hardware.FPGA.SWTRIG = 1;	// generate one Software trigger to start the data acquisition
						for(int i=0; i<numTriggers-1; i++){
							Thread.Sleep(new TimeSpan(10000));	// wait 1 ms
							hardware.FPGA.SWTRIG = 1;
						}
					}
					// Waits for the whole run before reading back. For example, 128 clocks × 16 ns
					// × 10 triggers = 20480 ns, and dividing by 100 turns ns into 100 ns ticks.
					long sleeptime = ValidAP.IntervalLength * 16 * numTriggers; //  16 ns per clock cycle to wait in ns
					Thread.Sleep(new System.TimeSpan(sleeptime/100));	
					
					try
					{
						// A failed transfer is reported as a DMA timeout that carries a dump of
						// the FPGA registers.
						hardware.FPGA.DoDMATransfer(returnData);
					}
					catch
					{
						throw new exDMATimeout("\n" + hardware.FPGA.DumpRegs(true));
					}

					return SplitData(ValidAP, numTriggers, returnData);
				}

				/// <summary>
				/// StopCollection runs on success and on failure. Rethrowing with throw e resets
				/// the stack trace to this method.
				/// </summary>
				public virtual Result_NanoTrap[] CollectData(AcqParams_ALNanoTrap ap, int numTriggers)
				{
					try
					{
						AcqParams_ALNanoTrap ValidAP = StartCollection(ap);
						Result_NanoTrap[] retVal = CollectFreeRunData(ValidAP, numTriggers);
						StopCollection();
						return retVal;
					}
					catch(Exception e)
					{
						StopCollection();
						throw e;
					}
				}

				public virtual Result_NanoTrap CollectData(AcqParams_ALNanoTrap ap)
				{	//This routines acquires a single trigger, and returns the resulting structures
					return CollectData(ap, 1)[0];
				}
				#endregion
			}
		}
	}
}
