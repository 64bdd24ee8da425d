using System;
namespace nsNorriRix
{
	namespace nsHardware
	{
		//Result Classes....

		#region HWGateResult
		public class HWGateResult
		{	
			public int Start;
			public int Length;				// start and length of the gate
			public int Threshold;
			public string Name;
			public string ParentName;
			public bool Enabled;

			public short PPA;				// positive peak amplitude     		
			public short NPA;				// negative peak amplitude
			
		
			public bool PPF;				// true if peak was found for this gate
			public int TOFPP;				// time of filght to positive peak

			public bool NPF;				// true if peak was found for this gate
			public int TOFNP;				// time of filght to negative peak

			public bool REF;				// true if positive edge was found for this gate
			public int TOFRE;				// time of filght to positive leading edge

			public bool FEF;				// true if negative edge was found for this gate
			public int TOFFE;				// time of filght to negative trailing edge
												

			public HWGateResult()
			{
				Start = 0;					// Start and Length not part of hardware return
				Length = 0;					// or calculated result, but rather
				Threshold = 0;
				PPA = 0;						// sets the defaults....
				NPA = 0;
				PPF = false;
				TOFPP = 0;
				NPF = false;
				TOFNP = 0;
				REF = false;				
				TOFRE = 0;
				FEF = false;
				TOFFE = 0;										
				Name = "NUL";
				ParentName = "NUL";
				Enabled = false;
			}

			/// <summary>
			/// Unpacks five hardware words. Word 0 holds the positive peak in its high 16 bits and
			/// the negative peak in its low 16 bits. Words 1 to 4 each carry a found flag in bit 31
			/// and a time of flight in bits 30:0.
			/// </summary>
			public void SetData(uint[] Data)
			{
				// Casting to short keeps the sign. For example, 0xFFFF0000 gives PPA = -1.
				PPA = (short)((Data[0] & 0xFFFF0000) >> 16);	//supply the correct value
				NPA = (short)(Data[0] & 0x0000FFFF);
				
				PPF = ((Data[1] & 0x80000000) == 0x80000000);	//is the bit 31 value
				TOFPP = (int)(Data[1] & 0x7fffffff);		//strip off the top bit to base it
				
				NPF = ((Data[2] & 0x80000000) == 0x80000000);	//is the bit 31 value
				TOFNP = (int)(Data[2] & 0x7fffffff);		//strip off the top bit to base it
				
				REF = ((Data[3] & 0x80000000) == 0x80000000);	//is the bit 31 value
				TOFRE = (int)(Data[3] & 0x7fffffff);		//strip off the top bit to base it
				
				FEF = ((Data[4] & 0x80000000) == 0x80000000);	//is the bit 31 value
				TOFFE = (int)(Data[4] & 0x7fffffff);		//strip off the top bit to base it
				
			}

			public HWGateResult(uint[] Data)
			{
				SetData(Data);
			}

			/// <summary>
			/// Same layout as SetData, read from Data[Index] to Data[Index+4]. The caller must
			/// leave at least 5 words from Index. Start, Length, Name and the other non-hardware
			/// fields are left at type defaults rather than the values set by the default
			/// constructor.
			/// </summary>
			public HWGateResult(uint[] Data, int Index) //Data is a long stream of data. Index indicate where to start.
			{
				PPA = (short)((Data[Index] & 0xFFFF0000) >> 16);	//supply the correct value
				NPA = (short)(Data[Index] & 0x0000FFFF);
				
				PPF = ((Data[Index+1] & 0x80000000) == 0x80000000);	//is the bit 31 value
				TOFPP = (int)(Data[Index+1] & 0x7fffffff);		//strip off the top bit to base it
				
				NPF = ((Data[Index+2] & 0x80000000) == 0x80000000);	//is the bit 31 value
				TOFNP = (int)(Data[Index+2] & 0x7fffffff);		//strip off the top bit to base it
				
				REF = ((Data[Index+3] & 0x80000000) == 0x80000000);	//is the bit 31 value
				TOFRE = (int)(Data[Index+3] & 0x7fffffff);		//strip off the top bit to base it
				
				FEF = ((Data[Index+4] & 0x80000000) == 0x80000000);	//is the bit 31 value
				TOFFE = (int)(Data[Index+4] & 0x7fffffff);		//strip off the top bit to base it
				
			}

			/// <summary>
			/// Copy constructor; the strings are shared references, which is harmless because
			/// strings are immutable.
			/// </summary>
			public HWGateResult(HWGateResult r)
			{
				Start = r.Start;
				Length = r.Length;
				Threshold = r.Threshold;
				PPA = r.PPA;
				NPA = r.NPA;
				PPF = r.PPF;
				TOFPP = r.TOFPP;
				NPF = r.NPF;
				TOFNP = r.TOFNP;
				REF = r.REF;
				TOFRE = r.TOFRE;
				FEF = r.FEF;
				TOFFE = r.TOFFE;
				Name = r.Name;
				ParentName = r.ParentName;
				Enabled = r.Enabled;
			}

			/// <summary>
			/// Makes the four times of flight count from the requested start rather than from the
			/// hardware's own start, exsamples samples earlier. A time not past exsamples is left
			/// as it is.
			/// </summary>
			public void FromAcqStart(int exsamples)
			{
				if (TOFRE > exsamples) TOFRE -= exsamples;
				if (TOFFE > exsamples) TOFFE -= exsamples;
				if (TOFPP > exsamples) TOFPP -= exsamples;
				if (TOFNP > exsamples) TOFNP -= exsamples;
			}

			public override string ToString()
			{
				string s = "";

				s += "Gate Name          = " + Name + "\n";
				s += "Parent Gate Name   = " + ParentName + "\n";
				s += "Pos Peak Amp       = " + PPA.ToString() + "\n";
				s += "Neg Peak Amp       = " + NPA.ToString() + "\n";
				s += "Pos Peak Found     = " + PPF.ToString() + "\n";
				s += "TOF Pos Peak       = " + TOFPP.ToString() + "\n";
				s += "Neg Peak Found     = " + NPF.ToString() + "\n";
				s += "TOF Neg Peak       = " + TOFNP.ToString() + "\n";
				s += "Rising Edge Found  = " + REF.ToString() + "\n";
				s += "TOF Rising Edge    = " + TOFRE.ToString() + "\n";
				s += "Falling Edge Found = " + FEF.ToString() + "\n";
				s += "TOF Falling Edge   = " + TOFFE.ToString() + "\n";
		
				return s;
			}

		}
		#endregion

		#region HWFollowerResult
		/// <summary>
		/// A single-word crossing result with bit 31 as the found flag and bits 30:0 as the time of
		/// flight.
		/// </summary>
		public class HWFollowerResult : System.ICloneable 
		{
			public bool		Found;	
			public int		TOF;
			public string   Name;
			public string   ParentName;

			public HWFollowerResult()
			{
				Found = false;
				TOF = 0;
			}

			public HWFollowerResult(uint Data)
			{
				SetData(Data);
			}

			/// <summary>
			/// Name and ParentName are not copied, so Clone returns a result without them.
			/// </summary>
			public HWFollowerResult(HWFollowerResult r)
			{
				Found = r.Found;
				TOF = r.TOF;
			}

			public void SetData(uint Data)
			{
				Found = ((Data & 0x80000000) == 0x80000000);	//is the bit 31 value
				TOF = (int)(Data & 0x7fffffff);		//strip off the top bit to base it
			}

			public override string ToString()
			{
				string s = "";

				s += "Gate Name          = " + Name + "\n";
				s += "Parent Gate Name   = " + ParentName + "\n";
				s += "Crossing Found = " + Found.ToString() + "\n";
				s += "TOF Crossing   = " + TOF.ToString() + "\n";
		
				return s;
			}

			#region ICloneable Members

			public virtual object Clone()
			{
				return new HWFollowerResult(this);
			}

			#endregion
		}
		#endregion

		#region ResultBase
		/// <summary>
		/// Common result shape. The indexer exposes samples as 16-bit values whatever the stored
		/// width, and Waveform aliases the typed array.
		/// </summary>
		public abstract class ResultBase
		{
			public System.Array Waveform;
			public bool			FullWaveform = false;
			public object		ap;
			public int			Status;
			public decimal		SampleRate;
			public HWFollowerResult[] Followers;
			public HWGateResult[] Gates;
			public int			EncoderValue = 0;
			public int			HighTime = 0;
			public int			LowTime = 0;
			public abstract short this[int index]
			{
				get;
				set;
			}

			public ResultBase(object ap, int NumFollowers, int NumGates)
			{
				this.ap = ap;
				Followers = new HWFollowerResult[NumFollowers];
				for(int i=0; i<NumFollowers; i++)
					Followers[i] = new HWFollowerResult();

				Gates = new HWGateResult[NumGates];
				for(int i=0; i<NumGates; i++)
					Gates[i] = new HWGateResult();
			}
		}

		public class Result8 : ResultBase
		{
			public sbyte[] Waveform8;

			public Result8(object ap, int Length, int NumFollowers, int NumGates)
				: base(ap, NumFollowers, NumGates)
			{
				Waveform8 = new sbyte[Length];
				Waveform = Waveform8;
			}

			/// <summary>
			/// 8-bit samples are scaled to the 16-bit range: -1 reads as -256. Setting keeps only
			/// the high byte, so the low 8 bits are lost.
			/// </summary>
			public override short this[int index]
			{
				get
				{
					return (short)(Waveform8[index]<<8);
				}
				set
				{
					Waveform8[index] = (sbyte)(value >> 8);
				}
			}
		}

		public class Result16 : ResultBase
		{
			public short[] Waveform16;

			public Result16(object ap, int Length, int NumFollowers, int NumGates)
				: base(ap, NumFollowers, NumGates)
			{
				Waveform16 = new short[Length];
				Waveform = Waveform16;
			}
			
			public override short this[int index]
			{
				get
				{
					return Waveform16[index];
				}
				set
				{
					Waveform16[index] = value;
				}
			}
		}

		public class Result8MultiChannel 
		{
			public Result8[] Channel;

			/// <summary>
			/// NumGates holds one count per channel and must have at least NumberChannels entries.
			/// </summary>
			public Result8MultiChannel(int NumberChannels, object ap, int Length, int NumFollowers, int[] NumGates)
			{
				Channel = new Result8[NumberChannels];
				for (int i = 0; i < NumberChannels; i++)
					Channel[i] = new Result8(ap, Length, NumFollowers, NumGates[i]);
			}
		}

		public class Result16MultiChannel 
		{
			public Result16[] Channel;

			public Result16MultiChannel(int NumberChannels, object ap, int Length, int NumFollowers, int[] NumGates)
			{
				Channel = new Result16[NumberChannels];
				for (int i = 0; i < NumberChannels; i++)
					Channel[i] = new Result16(ap, Length, NumFollowers, NumGates[i]);
			}
		}

		#endregion
	}


}
