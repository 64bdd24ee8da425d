/*
 * Models a bit field inside a hardware register reached through an ISizedRegister. TRegister reads
 * a byte, word or long at its address and masks and shifts out the field. Writes either store the
 * value whole or, for the RBW sizes, read the register, replace only the masked bits and write it
 * back. The subclasses fix size and mask for common widths.
 */
using System;

namespace nsNorriRix
{
	namespace nsHardware
	{
		namespace SupportHW
		{
			#region Exceptions
			public class exRegister: exHardware
			{ 
				public exRegister() :base("General Register Exception"){}
				public exRegister(string s) : base(s){}
			}
			#endregion


			#region Class Registers

			[Serializable()]
			public class TRegister: IRegister
			{
				private int Address;
				private ISizedRegister	SR;
				private eREG_SIZE Size;
				private uint Value;
				private uint Mask;
				private int Shift;

				public TRegister(ISizedRegister sr, int a, eREG_SIZE s, uint M, int S)
				{
					SR = sr;
					Address = a;
					Size = s;
					Mask = M;
					Shift = S;
					Value = 0;
				}


				#region ILogRegister Members

				/// <summary>
				/// Unknown sizes read as 0, and the result is also cached in Value. With mask 0xC0
				/// and shift 6, a byte of 0xBF gives 0x80 &gt;&gt; 6 = 2.
				/// </summary>
				public uint Get()
				{	// Masks and shifts the value in the bloody register
					uint temp;
					switch (Size)
					{
						case eREG_SIZE.RBW_BYTE: 
						case eREG_SIZE.BYTE:	temp = SR.Get_byte(Address);
							break;
						case eREG_SIZE.RBW_WORD: 
						case eREG_SIZE.WORD:	temp = SR.Get_ushort(Address);
							break;
						case eREG_SIZE.RBW_LONG: 
						case eREG_SIZE.LONG:	temp = SR.Get_uint(Address);
							break;
						default: temp = 0;
							break;
					}
					temp &= Mask; 
					Value = temp >> Shift;
					return Value;
				}

				public void Set(uint V)
				{	//Shifts a mask and ors it into the bloody register
					Value = V;
					// The range test compares against the unshifted field width, so with mask 0xC0
					// and shift 6 only 0..3 pass. With a full 32-bit mask every value passes.
					if ((V & ~(Mask>>Shift)) != 0)
						throw new exRegister("Attempt to set a TRegister to a value outside it's size range.");
					switch (Size)
					{
						// Plain sizes write V as it is, without shifting or keeping other bits, so
						// they suit registers whose field is the whole register.
						case eREG_SIZE.WORD: 
							SR.Set_ushort(Address, (ushort)(V & 0xffff)); break;
						case eREG_SIZE.BYTE:
							SR.Set_byte(Address, (byte)(V & 0xff)); break;
						case eREG_SIZE.LONG: 
							SR.Set_uint(Address, V & 0xffffffff); break;

						case eREG_SIZE.RBW_BYTE:
							uint temp = SR.Get_byte(Address);
							temp &= ~Mask;
							// Setting 2 with mask 0xC0 and shift 6 clears bits 7:6 and ORs in
							// 0x80, leaving the other six bits as read.
							temp |= ((V << Shift) & Mask);
							SR.Set_byte(Address, (byte)temp);
							break;

						case eREG_SIZE.RBW_WORD:
							temp = SR.Get_ushort(Address);
							temp &= ~Mask;
							temp |= ((V << Shift) & Mask);
							SR.Set_ushort(Address, (ushort)temp);
							break;
							
						case eREG_SIZE.RBW_LONG:
							temp = SR.Get_uint(Address);
							temp &= ~Mask;
							temp |= ((V << Shift) & Mask);
							SR.Set_uint(Address, temp);
							break;

						default:
							break;
					}
				}
				#endregion
			}

			[Serializable()]
			public class TRegByte: TRegister
			{ 
				public TRegByte(ISizedRegister sr, int a) :base(sr, a, eREG_SIZE.BYTE, 0xff, 0){}
			}

			[Serializable()]
			public class TRegWord: TRegister
			{ 
				public TRegWord(ISizedRegister sr, int a) :base(sr, a, eREG_SIZE.WORD, 0xffff, 0){}
			}

			[Serializable()]
			public class TRegLong: TRegister
			{ 
				public TRegLong(ISizedRegister sr, int a) :base(sr, a, eREG_SIZE.LONG, 0xffffffff, 0){}
			}

			[Serializable()]
			public class TReg3Byte: TRegister
			{
				/// <summary>
				/// A 24-bit field written by read-modify-write of a 32-bit location, so the top
				/// byte is kept and values above 0xFFFFFF throw.
				/// </summary>
				public TReg3Byte(ISizedRegister sr, int a) : base(sr, a, eREG_SIZE.RBW_LONG, 0xffffff, 0){}
			}

			#endregion
		}
	}
}
