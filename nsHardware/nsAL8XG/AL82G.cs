/*
 * Defines the AL82G and AL83G board classes and their single-channel interleaved variants. Each
 * board pairs a hardware object with a constants object that supplies fixed acquisition figures.
 * The CreateHardware and CreateConstants overrides set hardware and Constants. The constructor
 * bodies then write the FPGA interleave registers, so hardware must already be set when base(...)
 * returns. The _1C variants switch interleave on, run Calibrate, and take over channel
 * programming, fine delay, result building and waveform parsing for a single channel. In every
 * class, BaseRate equals the matching constants' SamplingRate.
 */
using System;
using System.Runtime.Remoting;
using System.Text;
namespace nsNorriRix.nsHardware.nsAL8XG
{
    //-------------------------------------------------------
	public class AL82G : AL8XG
    {
		/// <summary>
		/// Typed reference to the same object that CreateHardware stores in hardware, for members
		/// that only HW_82G has.
		/// </summary>
		public HW_82G AL82G_hardware;
		/// <summary>
		/// Board 0 and LoadRBF true are the defaults passed down the constructor chain.
		/// </summary>
		public AL82G() : this (0, true) {}
		public AL82G(long BoardNumber) : this (BoardNumber, true) {}
		public AL82G(long BoardNumber, bool LoadRBF) : base(BoardNumber, LoadRBF) 
		{ 
				//Set the Interleaving - not an Interleave Board
			hardware.FPGA.INTERLEAVEW = 0;
			hardware.FPGA.INTERLEAVER = 0;
			}

		/// <summary>
		/// Keeps AL82G_hardware and hardware pointing at one HW_82G instance; assigning only one of
		/// them would leave the two views on different objects.
		/// </summary>
		protected override void CreateHardware(long BoardNumber, bool LoadRBF)
		{
			AL82G_hardware = new HW_82G(BoardNumber, LoadRBF);
			hardware = AL82G_hardware;
			}

		protected override void CreateConstants(long MemoryAmount)
		{
			Constants = new Constants_AL8XG(MemoryAmount);
			}

		public override string BoardType 
		{
			get{return "AL82G";}
			}

		/// <summary>
		/// Matches Constants_AL8XG.SamplingRate of 1000; AL82G_1C raises both to 2000.
		/// </summary>
		public override int BaseRate
		{
			get
			{
				return 1000;
				}
			}
		}
    //-------------------------------------------------------
    public class Constants_AL8XG
    {
		private long _AmountOfMemory = 0;

		public Constants_AL8XG(long MemoryAmount)
		{
			_AmountOfMemory = MemoryAmount;
		}

		public virtual long AmountOfMemory
		{
			get 
			{
				return _AmountOfMemory;
			}
		}

		//-------------- Various Constants -----------------
		public virtual int NumChannels
		{
			// Two channels and two samples per 32-bit word here; the _1C constants override these
			// to 1 channel and 4 samples, with BlockSize 2048 and a doubled SamplingRate.
			get
			{
				return 2;
				}
			}
		//-------------- Acq Compensation for Data Sample Point -------------
		public virtual int PrePostBoundary_AR
		{
			get
			{
				return 0;
				}
		}
		public virtual int ALengthCorrection_AR
		{
			get
			{
				return 0;
				}
		}
		public virtual int WFLengthCorrection_SR
		{
			get
			{
				return 0; 
				}
		}
		//--------------- Signal Types ---------------------
		public virtual int NumBytesPerSample
		{
			get
			{
				return 1;
				}
			}
		//---------------- Interleaving -------------------
		public virtual int SamplesPerDWord
		{
			get
			{
				return 2;
				}
			}
		//---------------- FlowThru Data ------------------
		public virtual int BlockSize
		{
			get
			{
				return 1024;
				}
			}
		//---------------- Sampling Rate ------------------
		public virtual double SamplingRate
		{
			get
			{
				return 1000;
				}
			}
		/// <summary>
		/// Correction in points per trigger mode: the four software-style modes and Encoder give
		/// -56, SMC and SMC_Sync give -134, BNC and BNC_Sync give -128, and the three threshold
		/// modes give -110. Any other mode returns 0 rather than throwing, so a new eTriggerMode
		/// value gets no correction until a case is added here.
		/// </summary>
		public virtual int AcqOffsetCorrection_AR(eTriggerMode mode)
		{
			switch(mode)
			{
				case eTriggerMode.Software:
					return -56;	//AR point is 56 points FRONT of data
				case eTriggerMode.ManualSoftware:
					return -56;
				case eTriggerMode.SoftwareSMCOutDisable:
					return -56;
				case eTriggerMode.InternalRepRate:
					return -56; 
				case eTriggerMode.SMC:
					return -134;
				case eTriggerMode.SMC_Sync:
					return -134;
				case eTriggerMode.BNC:
					return -128;
				case eTriggerMode.BNC_Sync:
					return -128;
				case eTriggerMode.Encoder:
					return -56;	//AR point is 56 points FRONT of data
				case eTriggerMode.Threshold: 
					return -110;
				case eTriggerMode.A_Threshold:
					return -110;
				case eTriggerMode.B_Threshold:
					return -110;
				default:
					return 0;
				}
			}

		//------------------------------------------//
		//	New Acq Compensation for Data Sample Pt //
		//------------------------------------------//

		public virtual int IntOffset_AR(int IntFactor)
		{
			// Only factors 1, 2 and 4 are accepted, and 2 and 4 share offset 4; any other factor,
			// including 0 or 3, throws exHardware.
			switch(IntFactor)
			{
				case 1:
					return 0;
				case 2:
					return 4;
				case 4:		// for internal interleaving factor 4
					return 4;
				default:
					throw new exHardware("<IntOffset_AR> Invalid IntFactor");
				}
			}

		public virtual int ILengthCorrection_SR(int IntFactor)
		{
			// The correction grows with the factor: 1 gives 0, 2 gives 27 and 4 gives 63. Other
			// factors throw exHardware, so callers must check the factor first or handle the
			// exception.
			switch(IntFactor)
			{
				case 1:
					return 0;
				case 2:
					return 27;
				case 4:
					return 63;
				default:
					throw new exHardware("<ILengthCorrection_SR> Invalid IntFactor");
				}
			}
		}
    //-------------------------------------------------------
	public class Constants_AL82G_1C : Constants_AL8XG
	{
		/// <summary>
		/// Keeps AmountOfMemory and the trigger and interleave corrections from the base, changing
		/// only the per-channel figures below.
		/// </summary>
		public Constants_AL82G_1C(long MemoryAmount) : base(MemoryAmount) {}
		public override int NumChannels
		{
			get
			{
				return 1;
				}
			}
		public override int SamplesPerDWord
		{
			get
			{
				return 4;
				}
			}
		public override int BlockSize
		{
			get
			{
				return 2048;
				}
			}
		public override double SamplingRate
		{
			get
			{
				return 2000;
				}
			}
		}
	/// <summary>
	/// AL82G with interleave switched on; it keeps the HW_82G created by AL82G.CreateHardware and
	/// swaps in only Constants_AL82G_1C.
	/// </summary>
	public class AL82G_1C : AL82G
	{
		public AL82G_1C() : this(0, true) {}
		public AL82G_1C(long BoardNumber) : this(BoardNumber, true) {}
		public AL82G_1C(long BoardNumber, bool LoadRBF) : base(BoardNumber, LoadRBF) 
		{ 
				//Set the Interleaving - U48 is populated
			hardware.FPGA.INTERLEAVEW = 1;
			// AL82G's constructor body has already written 0 to both interleave registers, so
			// these writes must come after it, and Calibrate runs only once interleave is on.
			hardware.FPGA.INTERLEAVER = 1;
			Calibrate();
		}

		protected override void CreateConstants(long MemoryAmount)
		{
			Constants = new Constants_AL82G_1C(MemoryAmount);
		}

		public override string BoardType 
		{
			get{return "AL82G_1C";}
		}

		public override int BaseRate
		{
			get
			{
				return 2000;
			}
		}

		/// <summary>
		/// Only ChanParams[0] is read, and its InputRange selects the interleave calibration pair.
		/// GetInterleaveChanA and GetInterleaveChanB throw ApplicationException when the range is
		/// not in the table, which is always the case when the EEPROM table was defaulted to no
		/// ranges.
		/// </summary>
		protected override void ProgramChannelParams(AcqParams_AL8XG ap)
		{
			//Get the Calibration for the 0 Range
			int Range = ap.ChanParams[0].InputRange;

			Calibration ChanA = hardware.cal.GetInterleaveChanA(Range);
			Calibration ChanB = hardware.cal.GetInterleaveChanB(Range);

		    // Set Channel A Analoq Front End
			hardware.FPGA.AGAIN = (byte)ChanA.StepGain;
			hardware.dacs["A_FINEGAIN"] = ChanA.Gain;
			// The sums are cast to ushort, so they wrap modulo 65536: In_Offset 2040 plus
			// InputOffset -50 gives 1990, but a sum of -10 becomes 65526.
			hardware.dacs["A_INPUTOFFSET"] = (ushort)(ap.ChanParams[0].InputOffset + ChanA.In_Offset);
			hardware.dacs["A_FINEOFFSET"] = (ushort)(ChanA.AD_Offset + ap.ChanParams[0].ADOffset);

			// Set Channel B Analog Front End
			hardware.FPGA.BGAIN = (byte)ChanB.StepGain;
			hardware.dacs["B_FINEGAIN"] = ChanB.Gain;
			// Side B gets the same user ADOffset as side A, added to its own AD_Offset
			// calibration.
			hardware.dacs["B_FINEOFFSET"] = (ushort)(ChanB.AD_Offset + ap.ChanParams[0].ADOffset);
				// Set the Thresholds
			hardware.dacs["A_TRIGGERTHESHOLD"] = (ushort)ap.ChanParams[0].SignalThreshold;
			hardware.dacs["BNCTHRESHOLD"] = (ushort)ap.BNCThreshold;
			}

		protected override void ProgramFineDelay(ushort delay)
		{
			hardware.FPGA.FPOSTDELAY = delay;
			}

		protected override void ParseWaveformData(byte[] data, int Offset, int Len, int GranOff, Result8MultiChannel r, AcqParams_AL8XG ap)
		{
			// Copies Len bytes starting at Offset+GranOff into channel 0 as signed samples, so
			// byte 0xFF becomes -1 and 0x80 becomes -128. The data array must hold
			// Offset+GranOff+Len bytes and the waveform at least Len, or IndexOutOfRangeException
			// is thrown. The cast requires the result's Waveform to be an sbyte array.
			sbyte[] wf = (sbyte[])r.Channel[0].Waveform;
			for (int i = 0; i < Len; i++)
			{
				wf[i] = (sbyte)data[i + Offset + GranOff];
				}
			}
		protected override Result8MultiChannel BuildNewResult(AcqParams_AL8XG ap, int WaveformLength,
			int[] NumGates)
		{
			// One channel, in line with NumChannels of 1 in the _1C constants.
			return new Result8MultiChannel(1, ap, WaveformLength, 4, NumGates);
			}
		}

	/// <summary>
	/// Keeps the two-channel AL8XG figures and only raises SamplingRate to 1500.
	/// </summary>
	public class Constants_AL83G : Constants_AL8XG
	{
		public Constants_AL83G(long MemoryAmount) : base(MemoryAmount) {}
		public override double SamplingRate
		{
			get
			{
				return 1500;
				}
			}
		}

	/// <summary>
	/// Same construction pattern as AL82G, but with HW_83G hardware and Constants_AL83G.
	/// </summary>
	public class AL83G : AL8XG
	{
		public HW_83G AL83G_hardware;
		public AL83G() : this(0, true) {}
		public AL83G(long BoardNumber) : this(BoardNumber, true) {}
		public AL83G(long BoardNumber, bool LoadRBF) : base(BoardNumber, LoadRBF) 
		{ 
			//Set the Interleaving - not an Interleave Board
		hardware.FPGA.INTERLEAVEW = 0;
		hardware.FPGA.INTERLEAVER = 0;
		}

		protected override void CreateHardware(long BoardNumber, bool LoadRBF)
		{
			AL83G_hardware = new HW_83G(BoardNumber, LoadRBF);
			hardware = AL83G_hardware;
		}

		protected override void CreateConstants(long MemoryAmount)
		{
			Constants = new Constants_AL83G(MemoryAmount);
		}

		public override string BoardType 
		{
			get{return "AL83G";}
		}

		public override int BaseRate
		{
			get
			{
				return 1500;
			}
		}
	}
	/// <summary>
	/// Same overrides as Constants_AL82G_1C, with the AL83G rate doubled from 1500 to 3000.
	/// </summary>
	public class Constants_AL83G_1C : Constants_AL83G
	{
		public Constants_AL83G_1C(long MemoryAmount) : base(MemoryAmount) {}
		public override int NumChannels
		{
			get
			{
				return 1;
				}
			}
		public override int SamplesPerDWord
		{
			get
			{
				return 4;
				}
			}
		public override int BlockSize
		{
			get
			{
				return 2048;
				}
			}
		public override double SamplingRate
		{
			get
			{
				return 3000;
				}
			}
		}

	/// <summary>
	/// Interleaved AL83G; its constructor, channel programming and parsing are line-for-line the
	/// same as AL82G_1C, so edits to one belong in both.
	/// </summary>
	public class AL83G_1C : AL83G
	{
		public AL83G_1C() : this(0, true) {}
		public AL83G_1C(long BoardNumber) : this(BoardNumber, true) {}
		public AL83G_1C(long BoardNumber, bool LoadRBF) : base(BoardNumber, LoadRBF) 
		{ 
				//Set the Interleaving - U48 is populated
			hardware.FPGA.INTERLEAVEW = 1;
			hardware.FPGA.INTERLEAVER = 1;
			Calibrate();
		}

		protected override void CreateConstants(long MemoryAmount)
		{
			Constants = new Constants_AL83G_1C(MemoryAmount);
		}

		public override string BoardType 
		{
			get{return "AL83G_1C";}
		}

		public override int BaseRate
		{
			get
			{
				return 3000;
			}
		}

		protected override void ProgramChannelParams(AcqParams_AL8XG ap)
		{
			//Get the Calibration for the 0 Range
			int Range = ap.ChanParams[0].InputRange;

			Calibration ChanA = hardware.cal.GetInterleaveChanA(Range);
			Calibration ChanB = hardware.cal.GetInterleaveChanB(Range);

			// Set Channel A Analoq Front End
			hardware.FPGA.AGAIN = (byte)ChanA.StepGain;
			hardware.dacs["A_FINEGAIN"] = ChanA.Gain;
			hardware.dacs["A_INPUTOFFSET"] = (ushort)(ap.ChanParams[0].InputOffset + ChanA.In_Offset);
			hardware.dacs["A_FINEOFFSET"] = (ushort)(ChanA.AD_Offset + ap.ChanParams[0].ADOffset);

			// Set Channel B Analog Front End
			hardware.FPGA.BGAIN = (byte)ChanB.StepGain;
			hardware.dacs["B_FINEGAIN"] = ChanB.Gain;
			hardware.dacs["B_FINEOFFSET"] = (ushort)(ChanB.AD_Offset + ap.ChanParams[0].ADOffset);
			// Set the Thresholds
			hardware.dacs["A_TRIGGERTHESHOLD"] = (ushort)ap.ChanParams[0].SignalThreshold;
			hardware.dacs["BNCTHRESHOLD"] = (ushort)ap.BNCThreshold;
		}

		protected override void ProgramFineDelay(ushort delay)
		{
			hardware.FPGA.FPOSTDELAY = delay;
		}

		protected override void ParseWaveformData(byte[] data, int Offset, int Len, int GranOff, Result8MultiChannel r, AcqParams_AL8XG ap)
		{
			sbyte[] wf = (sbyte[])r.Channel[0].Waveform;
			for (int i = 0; i < Len; i++)
			{
				wf[i] = (sbyte)data[i + Offset + GranOff];
			}
		}
		protected override Result8MultiChannel BuildNewResult(AcqParams_AL8XG ap, int WaveformLength,
			int[] NumGates)
		{
			return new Result8MultiChannel(1, ap, WaveformLength, 4, NumGates);
		}
	}
}
