/*
 * Exposes the registers of a digitizer FPGA board as typed properties. At construction it verifies
 * the board's device ID, builds the register map and optionally loads the FPGA configuration
 * bitstream. Each property reads or writes through a TRegister object that SetupRegisters binds to
 * an offset on the board accessor P. Many of these are bit fields that share a byte with their
 * neighbours, so a write to one field can change what a whole-byte property on the same address
 * reads. The FOL and FOLNEGOFF properties share one address window and first write a bank number
 * into RSSEL, so that select-then-access order must be kept. Loading runs ProgramFPGA up to five
 * times, polling the FCC status bits while streaming bytes, and the three DAC wrappers are built
 * last from registers that SetupRegisters created.
 */
using System;
using nsNorriRix.nsHardware.SupportHW;
using System.Threading;
using System.Diagnostics;

namespace nsNorriRix.nsHardware.nsAL1G
{
	/// <summary>
	/// FPGA Box for AL1G Digitizer
	/// </summary>
	public class FPGA_1G : nsNorriRix.nsHardware.SupportHW.Base_FPGA, nsNorriRix.nsHardware.SupportHW.ISerialEEProm
	{
		#region 1G Registers		
		/// <summary>
		/// MCR is the whole byte at offset 0, and INTPMODE (bits 6-7), FIFOCLR (bit 4), GENABLE
		/// (bit 2), PDENABLE (bit 1) and PDADDCLR (bit 0) are fields inside that same byte, so
		/// writing MCR sets all of them at once; bits 5 and 3 have no property.
		/// </summary>
		protected TRegister _MCR;
		public byte MCR
		{
			get{ return (byte)_MCR.Get(); }
			set{ _MCR.Set(value);}
		}

		/// <summary>
		/// Two-bit field (mask 0xC0, position 6), so only values 0 to 3 fit in it.
		/// </summary>
		protected TRegister _INTPMODE;
		public byte INTPMODE
		{
			get{ return (byte)_INTPMODE.Get(); }
			set{ _INTPMODE.Set(value);}
		}

		protected TRegister _FIFOCLR;
		public byte FIFOCLR
		{
			get{ return (byte)_FIFOCLR.Get(); }
			set{ _FIFOCLR.Set(value); }
		}

		protected TRegister _GENABLE;
		public byte GENABLE
		{
			get{ return (byte)_GENABLE.Get(); }
			set{ _GENABLE.Set(value);}
		}

		protected TRegister _PDENABLE;
		public byte PDENABLE
		{
			get{ return (byte)_PDENABLE.Get(); }
			set{ _PDENABLE.Set(value);}
		}
		
		protected TRegister _PDADDCLR;
		public byte PDADDCLR
		{
			get{ return (byte)_PDADDCLR.Get();}
			set{_PDADDCLR.Set(value);}
		}

		/// <summary>
		/// FEMPTY, FAEMPTY, OFEMPTY and OFFULL are read-only flags in the byte at offset 1, while
		/// FOVERRUN in the same byte can also be written.
		/// </summary>
		protected TRegister _FEMPTY;
		public byte FEMPTY
		{ get{ return (byte)_FEMPTY.Get(); } }

		protected TRegister _FAEMPTY;
		public byte FAEMPTY
		{ get{ return (byte)_FAEMPTY.Get(); } }

		protected TRegister _FOVERRUN;
		public byte FOVERRUN
		{
			get{ return (byte)_FOVERRUN.Get(); }
			set{ _FOVERRUN.Set(value);}
		}

		protected TRegister _OFEMPTY;
		public byte OFEMPTY
		{ get{ return (byte)_OFEMPTY.Get();} }

		protected TRegister _OFFULL;
		public byte OFFULL
		{ get{ return (byte)_OFFULL.Get(); } }

		/// <summary>
		/// Read-only whole byte at offset 3.
		/// </summary>
		protected TRegister _NGPR;
		public byte NGPR
		{ get{ return (byte) _NGPR.Get(); } }

		/// <summary>
		/// WDGOFF, WDGLEN and WDGNA use the same offsets (4, 8 and 12) as PDOFF, PDGLEN and
		/// PDTHRES, so the two sets are two views of one register block, and a write through one
		/// view is what the other reads.
		/// </summary>
		protected TRegister _WDGOFF;
		public uint WDGOFF
		{ 
			get{return _WDGOFF.Get();} 
			set{_WDGOFF.Set(value);}
		}

		protected TRegister _WDGLEN;
		public uint WDGLEN
		{ 
			get{return _WDGLEN.Get();} 
			set{_WDGLEN.Set(value);}
		}

		/// <summary>
		/// Built as a 16-bit register at 0x0C but exposed as uint.
		/// </summary>
		protected TRegister _WDGNA;
		public uint WDGNA
		{ 
			get{return _WDGNA.Get();} 
			set{_WDGNA.Set(value);}
		}

		/// <summary>
		/// Pulse-window view of offsets 4 to 14; PDMODEEN and PDMODEABS are bits 1 and 0 of offset
		/// 14.
		/// </summary>
		protected TRegister _PDOFF;		
		public uint PDOFF
		{
			get{return _PDOFF.Get();} 
			set{_PDOFF.Set(value);}
		}

		protected TRegister _PDGLEN;
		public uint PDGLEN
		{ 
			get{return _PDGLEN.Get();} 
			set{_PDGLEN.Set(value);}
		}

		protected TRegister _PDTHRES;
		public ushort PDTHRES
		{ 
			get{return (ushort)_PDTHRES.Get();} 
			set{_PDTHRES.Set(value);}
		}

		protected TRegister _PDMODEEN;
		public byte PDMODEEN
		{
			get{ return (byte)_PDMODEEN.Get();}
			set{ _PDMODEEN.Set(value);}
		}

		protected TRegister _PDMODEABS;
		public byte PDMODEABS
		{
			get{ return (byte)_PDMODEABS.Get();}
			set{ _PDMODEABS.Set(value);}
		}

		/// <summary>
		/// PDTRANS and PDGATENUM are both the whole byte at offset 15, so they read and write the
		/// same value.
		/// </summary>
		protected TRegister _PDTRANS;
		public byte PDTRANS
		{
			get{ return (byte)_PDTRANS.Get();}
			set{ _PDTRANS.Set(value);}
		}

		protected TRegister _PDGATENUM;
		public byte PDGATENUM
		{ 
			get{ return (byte)_PDGATENUM.Get();}
			set{ _PDGATENUM.Set(value);}
		}

		/// <summary>
		/// RSSEL holds the low three bits of offset 0x10 and selects which bank the shared FOL
		/// registers at 0x14 to 0x1E address; it has no public property, and only the accessors
		/// below set it, with 0 to 3 for FOL1 to FOL4 and 6 for FOLNEGOFF.
		/// </summary>
		protected TRegister _RSSEL;

		/// <summary>
		/// The GPRS fields come in pairs per byte at 0x11 to 0x14: the odd-numbered one holds bits
		/// 4 to 6 (mask 0x70) and the even one bits 0 to 2, so each takes values 0 to 7.
		/// </summary>
		protected TRegister _GPRS1;
		protected TRegister _GPRS0;
		public byte GPRS0
		{ 
			get{ return (byte)_GPRS0.Get();}
			set{ _GPRS0.Set(value);}
		}

		public byte GPRS1
		{ 
			get{ return (byte)_GPRS1.Get();}
			set{ _GPRS1.Set(value);}
		}

		protected TRegister _GPRS3;
		protected TRegister _GPRS2;
		public byte GPRS2
		{ 
			get{ return (byte)_GPRS2.Get(); }
			set{ _GPRS2.Set(value);}
		}

		public byte GPRS3
		{ 
			get{ return (byte)_GPRS3.Get(); }
			set{ _GPRS3.Set(value);}
		}

		protected TRegister _GPRS5;
		protected TRegister _GPRS4;
		public byte GPRS4
		{ 
			get{ return (byte)_GPRS4.Get(); }
			set{ _GPRS4.Set(value);}
		}
		public byte GPRS5
		{ 
			get{ return (byte)_GPRS5.Get(); }
			set{ _GPRS5.Set(value);}
		}

		protected TRegister _GPRS7;
		protected TRegister _GPRS6;
		public byte GPRS6
		{ 
			get{ return (byte)_GPRS6.Get();}
			set{ _GPRS6.Set(value);}
		}
		public byte GPRS7
		{ 
			get{ return (byte)_GPRS7.Get();}
			set{ _GPRS7.Set(value);}
		}

		/// <summary>
		/// Each FOLn accessor writes n-1 into RSSEL before touching the shared register, in the
		/// getter and the setter alike; the select must come first because the same offset serves
		/// every bank, and the bank stays selected after the call returns. For example, FOL3LEN
		/// writes 2 to RSSEL and then reads or writes the long at 0x18.
		/// </summary>
		protected TRegister _FOLOFF;
		public uint FOL1OFF
		{ 
			get{_RSSEL.Set(0); return _FOLOFF.Get();} 
			set{_RSSEL.Set(0); _FOLOFF.Set(value);}
		}

		protected TRegister _FOLLEN;
		public uint FOL1LEN
		{ 
			get{_RSSEL.Set(0); return _FOLLEN.Get();} 
			set{_RSSEL.Set(0); _FOLLEN.Set(value);}
		}

		protected TRegister _FOLTHRES;
		public ushort FOL1THRES
		{ 
			get{_RSSEL.Set(0); return (ushort)_FOLTHRES.Get();} 
			set{_RSSEL.Set(0); _FOLTHRES.Set(value);}
		}

		protected TRegister _FOLMODEA;
		public byte FOL1MODEA
		{
			get{_RSSEL.Set(0); return (byte)_FOLMODEA.Get();} 
			set{_RSSEL.Set(0); _FOLMODEA.Set(value);}
		}

		protected TRegister _FOLMODEPT;
		public byte FOL1MODEPT
		{
			get{_RSSEL.Set(0); return (byte)_FOLMODEPT.Get();} 
			set{_RSSEL.Set(0); _FOLMODEPT.Set(value);}
		}

		/// <summary>
		/// Bank 1 versions of the same five registers; only the RSSEL value differs from FOL1.
		/// </summary>
		public uint FOL2OFF
		{ 
			get{_RSSEL.Set(1); return _FOLOFF.Get();} 
			set{_RSSEL.Set(1); _FOLOFF.Set(value);}
		}
		public uint FOL2LEN
		{ 
			get{_RSSEL.Set(1); return _FOLLEN.Get();} 
			set{_RSSEL.Set(1); _FOLLEN.Set(value);}
		}
		public ushort FOL2THRES
		{ 
			get{_RSSEL.Set(1); return (ushort)_FOLTHRES.Get();} 
			set{_RSSEL.Set(1); _FOLTHRES.Set(value);}
		}
		public byte FOL2MODEA
		{
			get{_RSSEL.Set(1); return (byte)_FOLMODEA.Get();} 
			set{_RSSEL.Set(1); _FOLMODEA.Set(value);}
		}
		public byte FOL2MODEPT
		{
			get{_RSSEL.Set(1); return (byte)_FOLMODEPT.Get();} 
			set{_RSSEL.Set(1); _FOLMODEPT.Set(value);}
		}

		/// <summary>
		/// Bank 2 versions; RSSEL is written with 2 before each access.
		/// </summary>
		public uint FOL3OFF
		{ 
			get{_RSSEL.Set(2); return _FOLOFF.Get();} 
			set{_RSSEL.Set(2); _FOLOFF.Set(value);}
		}
		public uint FOL3LEN
		{ 
			get{_RSSEL.Set(2); return _FOLLEN.Get();} 
			set{_RSSEL.Set(2); _FOLLEN.Set(value);}
		}
		public ushort FOL3THRES
		{ 
			get{_RSSEL.Set(2); return (ushort)_FOLTHRES.Get();} 
			set{_RSSEL.Set(2); _FOLTHRES.Set(value);}
		}
		public byte FOL3MODEA
		{
			get{_RSSEL.Set(2); return (byte)_FOLMODEA.Get();} 
			set{_RSSEL.Set(2); _FOLMODEA.Set(value);}
		}
		public byte FOL3MODEPT
		{
			get{_RSSEL.Set(2); return (byte)_FOLMODEPT.Get();} 
			set{_RSSEL.Set(2); _FOLMODEPT.Set(value);}
		}

		/// <summary>
		/// Bank 3 versions; RSSEL is written with 3 before each access.
		/// </summary>
		public uint FOL4OFF
		{ 
			get{_RSSEL.Set(3); return _FOLOFF.Get();} 
			set{_RSSEL.Set(3); _FOLOFF.Set(value);}
		}
		public uint FOL4LEN
		{ 
			get{_RSSEL.Set(3); return _FOLLEN.Get();} 
			set{_RSSEL.Set(3); _FOLLEN.Set(value);}
		}
		public ushort FOL4THRES
		{ 
			get{_RSSEL.Set(3); return (ushort)_FOLTHRES.Get();} 
			set{_RSSEL.Set(3); _FOLTHRES.Set(value);}
		}
		public byte FOL4MODEA
		{
			get{_RSSEL.Set(3); return (byte)_FOLMODEA.Get();} 
			set{_RSSEL.Set(3); _FOLMODEA.Set(value);}
		}
		public byte FOL4MODEPT
		{
			get{_RSSEL.Set(3); return (byte)_FOLMODEPT.Get();} 
			set{_RSSEL.Set(3); _FOLMODEPT.Set(value);}
		}
		
		/// <summary>
		/// FOLREF is bit 0 of offset 0x1E, beside FOLMODEA (bit 7) and FOLMODEPT (bit 6); only
		/// banks 1 and 3 expose it, through FOL2REF and FOL4REF.
		/// </summary>
		protected TRegister _FOLREF;
		/// <summary>
		/// Reference internal(0) or -5V external(1)
		/// </summary>
		public byte FOL2REF
		{
			get{ _RSSEL.Set(1); return (byte)_FOLREF.Get(); }
			set{ _RSSEL.Set(1); _FOLREF.Set(value); }
		}
		/// <summary>
		/// Reference internal(0) or -5V external(1)
		/// </summary>
		public byte FOL4REF
		{
			get{ _RSSEL.Set(3); return (byte)_FOLREF.Get();}
			set{ _RSSEL.Set(3); _FOLREF.Set(value);}
		}

		/// <summary>
		/// Bank 6 reuses offset 0x14 as a 16-bit register, so FOLNEGOFF and the FOLnOFF longs start
		/// at the same address and differ only by the RSSEL value written first.
		/// </summary>
		protected TRegister _FOLNEGOFF;
		public ushort FOLNEGOFF
		{
			get{ _RSSEL.Set(6); return (ushort)_FOLNEGOFF.Get();}
			set{ _RSSEL.Set(6); _FOLNEGOFF.Set(value);}
		}

		/// <summary>
		/// ENCMODE is the whole byte at 0x20, and the eight encoder control bits that follow are
		/// fields inside it, so writing ENCMODE sets all eight together.
		/// </summary>
		protected TRegister _ENCMODE;
		public byte ENCMODE
		{
			get{ return (byte)_ENCMODE.Get();}
			set{ _ENCMODE.Set(value);}
		}

		/// <summary>
		/// ENCSLSTART and ENCCLRCNT have no getter, so their state cannot be read through this
		/// class.
		/// </summary>
		protected TRegister _ENCSLSTART;
		public byte ENCSLSTART
		{ 
			set{ _ENCSLSTART.Set(value);}
		}
		protected TRegister _ENCCLRCNT;
		public byte ENCCLRCNT
		{ 
			set{ _ENCCLRCNT.Set(value);}
		}
		/// <summary>
		/// ENCREAD is also set to 1 by the ENCCP getter before each position read.
		/// </summary>
		protected TRegister _ENCREAD;
		public byte ENCREAD
		{
			get{ return (byte)_ENCREAD.Get();}
			set{ _ENCREAD.Set(value);}
		}
		protected TRegister _ENCDIR;
		public byte ENCDIR
		{
			get{ return (byte)_ENCDIR.Get();}
			set{ _ENCDIR.Set(value);}
		}
		protected TRegister _ENCDIRPOL;
		public byte ENCDIRPOL
		{
			get{ return (byte)_ENCDIRPOL.Get();}
			set{ _ENCDIRPOL.Set(value);}
		}
		protected TRegister _ENCTRIGEN;
		public byte ENCTRIGEN
		{
			get{ return (byte)_ENCTRIGEN.Get();}
			set{ _ENCTRIGEN.Set(value);}
		}
		protected TRegister _ENCZEROEDGE;
		public byte ENCZEROEDGE
		{
			get{ return (byte)_ENCZEROEDGE.Get();}
			set{ _ENCZEROEDGE.Set(value);}
		}
		protected TRegister _ENCZEROCE;
		public byte ENCZEROCE
		{
			get{ return (byte)_ENCZEROCE.Get();}
			set{ _ENCZEROCE.Set(value);}
		}

		/// <summary>
		/// ENCICR is the whole byte at 0x21. ENCPOWEROK (bit 7, read-only) and the six control bits
		/// listed after it are fields inside it, and bit 6 has no property.
		/// </summary>
		protected TRegister _ENCICR;
		public byte ENCICR
		{
			get{ return (byte)_ENCICR.Get();}
			set{ _ENCICR.Set(value);}
		}
		protected TRegister _ENCPOWEROK;
		public byte ENCPOWEROK
		{ get{ return (byte)_ENCPOWEROK.Get();} }
		protected TRegister _ENCCWMODE;
		public byte ENCCWMODE
		{ 
			get{ return (byte)_ENCCWMODE.Get();}
			set{ _ENCCWMODE.Set(value);}
		}
		protected TRegister _ENCREFSF;
		public byte ENCREFSF
		{ 
			get{ return (byte)_ENCREFSF.Get();}
			set{ _ENCREFSF.Set(value);}
		}
		protected TRegister _ENCSPDIGOUT;
		public byte ENCSPDIGOUT
		{ 
			get{ return (byte)_ENCSPDIGOUT.Get();}
			set{ _ENCSPDIGOUT.Set(value);}
		}
		protected TRegister _ENCSDOSTATE;
		public byte ENCSDOSTATE
		{
			get{ return (byte)_ENCSDOSTATE.Get();}
			set{ _ENCSDOSTATE.Set(value);}
		}
		protected TRegister _ENCSDMODE;
		public byte ENCSDMODE
		{
			get{ return (byte)_ENCSDMODE.Get();}
			set{ _ENCSDMODE.Set(value);}
		}
		protected TRegister _ENCPOWER;
		public byte ENCPOWER
		{
			get{ return (byte)_ENCPOWER.Get();}
			set{ _ENCPOWER.Set(value);}
		}
		/// <summary>
		/// ENCINC is the word at 0x22, and ENCLLP and ENCULP are the longs at 0x24 and 0x28.
		/// </summary>
		protected TRegister _ENCINC;
		public ushort ENCINC
		{
			get{ return (ushort)_ENCINC.Get();}
			set{ _ENCINC.Set(value);}
		}
		protected TRegister _ENCLLP;
		public uint ENCLLP
		{
			get{ return _ENCLLP.Get();}
			set{ _ENCLLP.Set(value);}
		}
		protected TRegister _ENCULP;
		public uint ENCULP
		{
			get{ return _ENCULP.Get();}
			set{ _ENCULP.Set(value);}
		}

		/// <summary>
		/// Reading the position first writes 1 to ENCREAD and then reads the long at 0x2C, so every
		/// get also performs a register write. Writing accepts only zero, and does so by setting
		/// ENCCLRCNT rather than writing 0x2C; any other value throws exFPGARegister before any
		/// register is written.
		/// </summary>
		protected TRegister _ENCCP;
		public uint ENCCP
		{
			get{ _ENCREAD.Set(1);return _ENCCP.Get();}
			set{ if(0 == value){_ENCCLRCNT.Set(1);}else{ throw new exFPGARegister("Encoder Current Position Register can only be set to zero"); }}
		}

		/// <summary>
		/// Read-only word at 0x30.
		/// </summary>
		protected TRegister _ENCTRIGCOUNT;
		public ushort ENCTRIGCOUNT
		{
			get{ return (ushort)_ENCTRIGCOUNT.Get();}
		}
		/// <summary>
		/// Bits 2 and 0 of offset 0x32.
		/// </summary>
		protected TRegister _ENCHIDIR;
		public byte ENCHIDIR
		{
			get{ return (byte)_ENCHIDIR.Get();}
			set{ _ENCHIDIR.Set(value);}
		}
		protected TRegister _ENCLOWDIR;
		public byte ENCLOWDIR
		{
			get{ return (byte)_ENCLOWDIR.Get();}
			set{ _ENCLOWDIR.Set(value);}
		}
		/// <summary>
		/// ENCDATA is the word at 0x34 and ENCTRIGINTERFACE the low three bits of a byte at that
		/// same offset, so a write to either can change what the other reads.
		/// </summary>
		protected TRegister _ENCDATA;
		public ushort ENCDATA
		{
			get{ return (ushort)_ENCDATA.Get();}
			set{ _ENCDATA.Set(value);}
		}
		protected TRegister _ENCTRIGINTERFACE;
		public byte ENCTRIGINTERFACE
		{ 
			get{ return (byte)_ENCTRIGINTERFACE.Get();} 
			set{ _ENCTRIGINTERFACE.Set(value);} 
		}

		/// <summary>
		/// The setter ignores its value and writes zero, so assigning any number clears the count.
		/// </summary>
		protected TRegister _TRIGCNT;
		public uint TRIGCNT
		{ 
			get{ return _TRIGCNT.Get();}
			set{ _TRIGCNT.Set(0);}
		}

		/// <summary>
		/// Read-only long at 0x7C.
		/// </summary>
		protected TRegister _FPGAVERSION;
		public uint FPGAVERSION
		{ 
			get{ return _FPGAVERSION.Get();}
		}

		/// <summary>
		/// ACR is the whole byte at 0x80. IVR (bits 6-7), PPPRE, GENCLR, DMAABORT, AENABLE and the
		/// two PLL lock flags (bits 1 and 0, read-only here) are fields inside it.
		/// </summary>
		protected TRegister _ACR;
		public byte ACR
		{ 
			get{ return (byte)_ACR.Get();}
			set{ _ACR.Set(value);}
		}

		protected TRegister _IVR;
		public byte IVR
		{ 
			get{ return (byte)_IVR.Get();}
			set{ _IVR.Set(value);}
		}

		protected TRegister _PPPRE;
		public byte PPPRE
		{ 
			get{ return (byte)_PPPRE.Get();}
			set{ _PPPRE.Set(value);}
		}

		protected TRegister _GENCLR;
		public byte GENCLR
		{ 
			get{ return (byte)_GENCLR.Get();}
			set{ _GENCLR.Set(value);}
		}

		protected TRegister _DMAABORT;
		public byte DMAABORT
		{
			get{ return (byte)_DMAABORT.Get();}
			set{ _DMAABORT.Set(value);}
		}
		protected TRegister _AENABLE;
		public byte AENABLE
		{ 
			get{ return (byte)_AENABLE.Get();}
			set{ _AENABLE.Set(value);}
		}
		protected TRegister _PLLSECLOCK;
		public byte PLLSECLOCK
		{ 
			get{ return (byte)_PLLSECLOCK.Get();}
		}
		protected TRegister _PLLPRILOCK;
		public byte PLLPRILOCK
		{ 
			get{ return (byte)_PLLPRILOCK.Get();}
		}
		/// <summary>
		/// AMR is the whole byte at 0x81. It holds AOFOVERFLOW (bit 7), AOFEMPTY (bit 6,
		/// read-only), ACS (bits 2-5, values 0 to 15, read-only) and PRETRIGGER (bit 0).
		/// </summary>
		protected TRegister _AMR;
		public byte AMR
		{ 
			get{ return (byte)_AMR.Get();}
			set{ _AMR.Set(value);}
		}
		protected TRegister _AOFOVERFLOW;
		public byte AOFOVERFLOW
		{ 
			get{ return (byte)_AOFOVERFLOW.Get();}
			set{_AOFOVERFLOW.Set(value);}
		}
		protected TRegister _AOFEMPTY;
		public byte AOFEMPTY
		{ 
			get{ return (byte)_AOFEMPTY.Get();}
		}
		protected TRegister _ACS;
		public byte ACS
		{ 
			get{ return (byte)_ACS.Get();}
		}
		protected TRegister _PRETRIGGER;
		public byte PRETRIGGER
		{ 
			get{ return (byte)_PRETRIGGER.Get();}
			set{ _PRETRIGGER.Set(value);}
		}
		/// <summary>
		/// FPOSTDELAY is the word at 0x82, and CPOSTDELAY, CACQLEN, ACQLEN and NUMWF are
		/// consecutive longs at 0x84, 0x88, 0x8C and 0x90.
		/// </summary>
		protected TRegister _FPOSTDELAY;
		public ushort FPOSTDELAY
		{ 
			get{ return (ushort)_FPOSTDELAY.Get();}
			set{ _FPOSTDELAY.Set(value);}
		}
		protected TRegister _CPOSTDELAY;
		public uint CPOSTDELAY
		{ 
			get{ return _CPOSTDELAY.Get();}
			set{ _CPOSTDELAY.Set(value);}
		}
		protected TRegister _CACQLEN;
		public uint CACQLEN
		{ 
			get{ return _CACQLEN.Get();}
			set{ _CACQLEN.Set(value);}
		}
		protected TRegister _ACQLEN;
		public uint ACQLEN
		{ 
			get{ return _ACQLEN.Get();}
			set{ _ACQLEN.Set(value);}
		}
		protected TRegister _NUMWF;
		public uint NUMWF
		{ 
			get{ return _NUMWF.Get();}
			set{ _NUMWF.Set(value);}
		}
		/// <summary>
		/// ATC is the byte at 0x94. SWTRIG is bit 7, TRIGPOL bit 3 and TRIGSRC bits 0-2 (values 0
		/// to 7).
		/// </summary>
		protected TRegister _ATC;
		public byte ATC
		{ 
			get{ return (byte)_ATC.Get();}
			set{ _ATC.Set(value);}
		}
		protected TRegister _SWTRIG;
		public byte SWTRIG
		{ 
			get{ return (byte)_SWTRIG.Get();}
			set{ _SWTRIG.Set(value);}
		}
		protected TRegister _TRIGPOL;
		public byte TRIGPOL
		{ 
			get{ return (byte)_TRIGPOL.Get();}
			set{ _TRIGPOL.Set(value);}
		}
		protected TRegister _TRIGSRC;
		public byte TRIGSRC
		{ 
			get{ return (byte)_TRIGSRC.Get();}
			set{ _TRIGSRC.Set(value);}
		}

		#region Digital MT
		/// <summary>
		/// MTHOLDOFF is a three-byte register at 0xA4 to 0xA6, and MTCNT is the next byte at 0xA7.
		/// </summary>
		protected TRegister _MTHOLDOFF;
		public uint MTHOLDOFF
		{ 
			get{ return _MTHOLDOFF.Get();}
			set{ _MTHOLDOFF.Set(value);}
		}
		protected TRegister _MTCNT;
		public byte MTCNT
		{
			get{ return (byte)_MTCNT.Get();}
			set{ _MTCNT.Set(value);}
		}			
		#endregion

		/// <summary>
		/// UPPRE to UPDRIVE are bits 5 down to 0 of offset 0x95; UPDATA (bit 1) is read-only and
		/// the others can be written.
		/// </summary>
		protected TRegister _UPPRE;
		public byte UPPRE
		{ 
			get{ return (byte)_UPPRE.Get();}
			set{ _UPPRE.Set(value);}
		}
		protected TRegister _UPEN;
		public byte UPEN
		{ 
			get{ return (byte)_UPEN.Get();}
			set{ _UPEN.Set(value);}
		}
		protected TRegister _UPCS;
		public byte UPCS
		{ 
			get{ return (byte)_UPCS.Get();}
			set{ _UPCS.Set(value);}
		}
		protected TRegister _UPCLK;
		public byte UPCLK
		{ 
			get{ return (byte)_UPCLK.Get();}
			set{ _UPCLK.Set(value);}
		}
		protected TRegister _UPDATA;
		public byte UPDATA
		{ 
			get{ return (byte)_UPDATA.Get();}
		}
		protected TRegister _UPDRIVE;
		public byte UPDRIVE
		{ 
			get{ return (byte)_UPDRIVE.Get();}
			set{ _UPDRIVE.Set(value);}
		}
		/// <summary>
		/// Each DAC pairs a 12-bit data word (mask 0xFFF) with a flag at bit 7 of the following
		/// byte: ODD/ODW at 0x96/0x97, GDD/GDW at 0x98/0x99 and TDD/TDW at 0x9A/0x9B. They have no
		/// properties and are reached through RegDac1 to RegDac3.
		/// </summary>
		protected TRegister _ODW;
		protected TRegister _ODD;
		protected TRegister _GDW;
		protected TRegister _GDD;
		protected TRegister _TDW;
		protected TRegister _TDD;
		/// <summary>
		/// ADS is bit 15 and ADRD the low 12 bits of the same word at 0x9C.
		/// </summary>
		protected TRegister _ADS;
		protected TRegister _ADRD;
		public byte ADS
		{ 
			get{ return (byte)_ADS.Get();}
			set{ _ADS.Set(value);}
		}
		/// <summary>
		/// Converts the 12-bit raw reading to a signed value by two's complement. Raw values 0 to
		/// 2047 are returned unchanged, and larger ones have 4096 subtracted, so 4095 becomes -1
		/// and 2048 becomes -2048.
		/// </summary>
		public int ADRD
		{
			get{ int v = (int)_ADRD.Get(); if(v > 2047){ v = -1*(4096-v); } return v; }
		}
		protected TRegister _ADCMD;
		public byte ADCMD
		{ 
			get{ return (byte)_ADCMD.Get();}
			set{ _ADCMD.Set(value);}
		}
		
		/// <summary>
		/// BNCCON is the whole byte at 0x9F, with BNCTERM (bit 7), BNCOUTEN (bit 6), BNCOUT (bits
		/// 4-5), BNCPOL (bit 3) and BNCSRC (bits 0-2) as fields inside it.
		/// </summary>
		protected TRegister _BNCCON;
		public byte BNCCON
		{ 
			get{ return (byte)_BNCCON.Get(); }
			set{ _BNCCON.Set(value);}
		}
		protected TRegister _BNCTERM;
		public byte BNCTERM
		{ 
			get{ return (byte)_BNCTERM.Get();}
			set{ _BNCTERM.Set(value);}
		}
		protected TRegister _BNCOUTEN;
		public byte BNCOUTEN
		{ 
			get{ return (byte)_BNCOUTEN.Get();}
			set{ _BNCOUTEN.Set(value);}
		}
		protected TRegister _BNCOUT;
		public byte BNCOUT
		{ 
			get{ return (byte)_BNCOUT.Get();}
			set{ _BNCOUT.Set(value);}
		}
		protected TRegister _BNCPOL;
		public byte BNCPOL
		{ 
			get{ return (byte)_BNCPOL.Get();}
			set{ _BNCPOL.Set(value);}
		}
		protected TRegister _BNCSRC;
		public byte BNCSRC
		{ 
			get{ return (byte)_BNCSRC.Get();}
			set{ _BNCSRC.Set(value);}
		}
		/// <summary>
		/// Setting DACBUSY to 1 has the same register effect as the second step of RegDac1's Data
		/// setter.
		/// </summary>
		protected TRegister _DACBUSY;
		public byte DACBUSY
		{ 
			get{ return (byte)_DACBUSY.Get();}
			set{ _DACBUSY.Set(value);}
		}

		/// <summary>
		/// SMCCON is the byte at 0xA0, with SMCOUT (bits 4-5), SMCPOL (bit 3) and SMCSRC (bits
		/// 0-2); bits 6-7 have no property.
		/// </summary>
		protected TRegister _SMCCON;
		public byte SMCCON
		{ 
			get{ return (byte)_SMCCON.Get();}
			set{ _SMCCON.Set(value);}
		}
		protected TRegister _SMCOUT;
		public byte SMCOUT
		{ 
			get{ return (byte)_SMCOUT.Get();}
			set{ _SMCOUT.Set(value);}
		}
		protected TRegister _SMCPOL;
		public byte SMCPOL
		{ 
			get{ return (byte)_SMCPOL.Get();}
			set{ _SMCPOL.Set(value);}
		}
		protected TRegister _SMCSRC;
		public byte SMCSRC
		{ 
			get{ return (byte)_SMCSRC.Get();}
			set{ _SMCSRC.Set(value);}
		}
		
		/// <summary>
		/// Whole bytes at 0xA1 and, for PCBREV, 0xBF.
		/// </summary>
		protected TRegister _SAMPLERATE;
		public byte SAMPLERATE
		{ 
			get{ return (byte)_SAMPLERATE.Get();}
			set{ _SAMPLERATE.Set(value);}
		}
		
		protected TRegister _PCBREV;
		public byte PCBREV
		{ 
			get{ return (byte)_PCBREV.Get();}
			set{ _PCBREV.Set(value);}
		}

		/// <summary>
		/// Assigned only at the end of the constructor, after SetupRegisters and any RBF loading
		/// have completed; each wraps one data/flag register pair.
		/// </summary>
		public IRegDAC RegDac1;
		public IRegDAC RegDac2;
		public IRegDAC RegDac3;

		/// <summary>
		/// Read-only long at 0x40.
		/// </summary>
		protected TRegister _DATA;
		public uint DATA
		{ get{ return _DATA.Get();} }

		//FCC Registers
		protected TRegister _FCC;
		/// <summary>
		/// FCC is the whole status byte at 0xFC, holding FCCDONE (bit 3), FCCSTATUS (bit 2),
		/// FCCREADY (bit 1) and FCCCONF (bit 0). ProgramFPGA tests bits 3, 2 and 0 together through
		/// FCC.
		/// </summary>
		public byte FCC
		{ get{ return (byte)_FCC.Get();} set{ _FCC.Set(value);}  }
		protected TRegister _FCCDONE;
		public byte FCCDONE
		{ get{ return (byte)_FCCDONE.Get();} }
		protected TRegister _FCCSTATUS;
		public byte FCCSTATUS
		{ get{ return (byte)_FCCSTATUS.Get();} }
		protected TRegister _FCCREADY;
		public byte FCCREADY
		{ get{ return (byte)_FCCREADY.Get();} }
		/// <summary>
		/// The getter pauses 50 ms before reading and the setter pauses 50 ms after writing, so
		/// each access costs at least that long, including the two writes in ProgramFPGA.
		/// </summary>
		protected TRegister _FCCCONF;
		public byte FCCCONF
		{ get{ Thread.Sleep(50); return (byte)_FCCCONF.Get();} set{ _FCCCONF.Set(value); Thread.Sleep(50);} }
		/// <summary>
		/// FCCDATA is created as the byte at offset 0, the same address as MCR, and ProgramFPGA
		/// writes each bitstream byte through it.
		/// </summary>
		protected TRegister _FCCDATA;
		public byte FCCDATA
		{ get{ return (byte)_FCCDATA.Get();} set{ _FCCDATA.Set(value);} }
		#endregion

		/// <summary>
		/// Creates new FPGA Box. Does include loading RBF file.
		/// </summary>
		/// <param name="BoardNumber">Board to open</param>
		public FPGA_1G(long BoardNumber):this(BoardNumber,true)	{	}
		/// <summary>
		/// The order matters. The device ID is checked before anything else touches the board,
		/// registers are built before ProgramFPGA because it uses FCC, FCCCONF and FCCDATA, and the
		/// DAC wrappers come last because they take register objects from SetupRegisters. Loading
		/// is tried up to five times, and each failure is traced with its message.
		/// </summary>
		public FPGA_1G(long BoardNumber, bool LoadRBF): base(BoardNumber, LoadRBF)
		{
			CheckDeviceID();
			P.SetDMADesc(393809);
			SetupRegisters();

			if(LoadRBF)
			{
				for(int attempt=0;attempt<5;attempt++)
				{
					try { ProgramFPGA(); break; }
					catch(Exception e)
					{ 
						Trace.WriteLine(string.Format("Failed to Load RBF. {0}",e.Message),"ProgramFPGA");
						// On attempts 0 to 3 the exception is swallowed and the loop retries; only
						// attempt 4 lets it propagate, so a board that fails all five times makes
						// construction throw.
						if(attempt == 4) throw e;
					}
				}
			}
			RegDac1 = new RegDac_1G(_ODD,_ODW);
			RegDac2 = new RegDac_1G(_GDD,_GDW);
			RegDac3 = new RegDac_1G(_TDD,_TDW);
		}

		/// <summary>
		/// Sets up register information for FPGA based on its type number.
		/// </summary>
		virtual protected void SetupRegisters()
		{
			// This virtual method is called from the FPGA_1G constructor body, so an override in a
			// derived class runs before that class's own constructor body and cannot rely on
			// fields it sets. Several objects point at the same offset with different masks. The
			// last two arguments are a bit mask and the position of its lowest bit (0xC0 with 6,
			// 0x10 with 4). Whole-byte, word, three-byte and long registers use TRegByte,
			// TRegWord, TReg3Byte and TRegLong.
			_MCR = new TRegByte(P,0x0000);
			_INTPMODE = new TRegister(P, 0x0000, eREG_SIZE.RBW_BYTE, 0x0000C0, 6); //MCR[1]
			_FIFOCLR  = new TRegister(P, 0x0000, eREG_SIZE.RBW_BYTE, 0x000010, 4); //MCR[2]
			_GENABLE  = new TRegister(P, 0x0000, eREG_SIZE.RBW_BYTE, 0x000004, 2); //MCR[3]
			_PDENABLE = new TRegister(P,0x0000,eREG_SIZE.RBW_BYTE, 0x000002, 1); //MCR[4]
			_PDADDCLR = new TRegister(P,0x0000,eREG_SIZE.RBW_BYTE, 0x000001, 0); //MCR[5]

			//IR-0
			_FEMPTY     = new TRegister(P, 0x0001, eREG_SIZE.RBW_BYTE, 0x0080, 7); //IR[0]
			_FAEMPTY    = new TRegister(P, 0x0001, eREG_SIZE.RBW_BYTE, 0x0040, 6); //IR[1]
			_FOVERRUN   = new TRegister(P, 0x0001, eREG_SIZE.RBW_BYTE, 0x0020, 5); //IR[2]
			_OFEMPTY    = new TRegister(P, 0x0001, eREG_SIZE.RBW_BYTE, 0x0010, 4); //IR[3]
			_OFFULL     = new TRegister(P, 0x0001, eREG_SIZE.RBW_BYTE, 0x0008, 3); //IR[4]


			_NGPR       = new TRegByte(P, 0x0003);

			//Fixed Window Trigger
			_WDGOFF     = new TRegLong(P,0x0004);
			_WDGLEN     = new TRegLong(P,0x0008);
			_WDGNA      = new TRegWord(P,0x000C);

			//Pulse Window trigger
			_PDOFF      = new TRegLong(P,0x0004);
			_PDGLEN     = new TRegLong(P,0x0008);
			_PDTHRES    = new TRegWord(P,0x000C);
			_PDMODEEN	= new TRegister(P,0x000E, eREG_SIZE.RBW_BYTE, 0x000002, 1);
			_PDMODEABS   = new TRegister(P,0x000E, eREG_SIZE.RBW_BYTE, 0x000001, 0);
			_PDTRANS = new TRegByte(P, 0x000F);
			_PDGATENUM = new TRegByte(P,0x000F);

			//FOL 1-4 Registers
			_RSSEL	  = new TRegister(P, 0x0010, eREG_SIZE.RBW_BYTE, 0x000007, 0);
			//FOL 1-2 GPRS 0-1
			_GPRS1	  = new TRegister(P, 0x0011, eREG_SIZE.RBW_BYTE, 0x000070, 4);
			_GPRS0    = new TRegister(P, 0x0011, eREG_SIZE.RBW_BYTE, 0x000007, 0);
			//FOL 3-4 GPRS 2-3
			_GPRS3	  = new TRegister(P, 0x0012, eREG_SIZE.RBW_BYTE, 0x000070, 4);
			_GPRS2    = new TRegister(P, 0x0012, eREG_SIZE.RBW_BYTE, 0x000007, 0);
			//FOL 1-2 GPRS 4-5
			_GPRS5	  = new TRegister(P, 0x0013, eREG_SIZE.RBW_BYTE, 0x000070, 4);
			_GPRS4    = new TRegister(P, 0x0013, eREG_SIZE.RBW_BYTE, 0x000007, 0);
			//FOL 3-4 GPRS 6-7
			_GPRS7	  = new TRegister(P, 0x0014, eREG_SIZE.RBW_BYTE, 0x000070, 4);
			// GPRS6 and GPRS7 are at 0x14, and FOLOFF below also starts at 0x14, so
			// these overlap in address.
			_GPRS6    = new TRegister(P, 0x0014, eREG_SIZE.RBW_BYTE, 0x000007, 0);
			//FOL Generic Registers
			_FOLOFF   = new TRegLong(P, 0x0014);
			_FOLLEN   = new TRegLong(P, 0x0018);
			_FOLTHRES = new TRegWord(P, 0x001C);
			_FOLMODEA = new TRegister(P, 0x001E, eREG_SIZE.RBW_BYTE, 0x000080, 7);
			_FOLMODEPT= new TRegister(P, 0x001E, eREG_SIZE.RBW_BYTE, 0x000040, 6);
			_FOLREF   = new TRegister(P,0x001E,eREG_SIZE.RBW_BYTE, 0x000001, 0);
			_FOLNEGOFF = new TRegWord(P,0x0014);

			//Encoder Registers
			_ENCMODE       = new TRegByte(P, 0x0020);
			_ENCSLSTART	   = new TRegister(P, 0x0020,eREG_SIZE.RBW_BYTE, 0x000080,7);
			_ENCCLRCNT     = new TRegister(P, 0x0020,eREG_SIZE.RBW_BYTE, 0x000040,6);
			_ENCREAD       = new TRegister(P, 0x0020,eREG_SIZE.RBW_BYTE, 0x000020,5);
			_ENCDIR        = new TRegister(P, 0x0020,eREG_SIZE.RBW_BYTE, 0x000010,4);
			_ENCDIRPOL     = new TRegister(P, 0x0020,eREG_SIZE.RBW_BYTE, 0x000008,3);
			_ENCTRIGEN     = new TRegister(P, 0x0020,eREG_SIZE.RBW_BYTE, 0x000004,2);
			_ENCZEROEDGE   = new TRegister(P, 0x0020,eREG_SIZE.RBW_BYTE, 0x000002,1);
			_ENCZEROCE     = new TRegister(P, 0x0020,eREG_SIZE.RBW_BYTE, 0x000001,0);
			
			_ENCICR        = new TRegByte(P, 0x0021);
			_ENCPOWEROK    = new TRegister(P, 0x0021,eREG_SIZE.RBW_BYTE, 0x000080,7);
			_ENCCWMODE     = new TRegister(P, 0x0021,eREG_SIZE.RBW_BYTE, 0x000020,5);
			_ENCREFSF      = new TRegister(P, 0x0021,eREG_SIZE.RBW_BYTE, 0x000010,4);
			_ENCSPDIGOUT   = new TRegister(P, 0x0021,eREG_SIZE.RBW_BYTE, 0x000008,3);
			 			
			_ENCSDMODE     = new TRegister(P, 0x0021,eREG_SIZE.RBW_BYTE, 0x000004,2);
			_ENCSDOSTATE   = new TRegister(P, 0x0021,eREG_SIZE.RBW_BYTE, 0x000002,1);
			_ENCPOWER      = new TRegister(P, 0x0021,eREG_SIZE.RBW_BYTE, 0x000001,0);

			_ENCINC        = new TRegWord(P, 0x0022);
			_ENCLLP        = new TRegLong(P, 0x0024);
			_ENCULP        = new TRegLong(P, 0x0028);
			_ENCCP         = new TRegLong(P, 0x002C);
			_ENCTRIGCOUNT  = new TRegWord(P, 0x0030);

			_ENCHIDIR         = new TRegister(P, 0x0032,eREG_SIZE.RBW_BYTE, 0x000004,2);
			_ENCLOWDIR        = new TRegister(P, 0x0032,eREG_SIZE.RBW_BYTE, 0x000001,0);
			_ENCDATA         = new TRegWord(P, 0x0034);
			_ENCTRIGINTERFACE = new TRegister(P, 0x0034, eREG_SIZE.RBW_BYTE, 0x0007, 0);

			//Trigger Registers
			_DATA		   = new TRegLong(P, 0x40);
			_TRIGCNT	   = new TRegLong(P, 0x068);
			_FPGAVERSION   = new TRegLong(P, 0x07C);


			_ACR = new TRegByte(P, 0x0080);			
			//ACR Register

				//ACR[0] 
				_IVR = new TRegister(P, 0x0080,eREG_SIZE.RBW_BYTE, 0x0000C0, 6);
				_PPPRE = new TRegister(P, 0x0080,eREG_SIZE.RBW_BYTE, 0x000020, 5);
				_GENCLR = new TRegister(P, 0x0080,eREG_SIZE.RBW_BYTE, 0x000010, 4);
				_DMAABORT = new TRegister(P, 0x0080,eREG_SIZE.RBW_BYTE, 0x000008, 3);
				_AENABLE = new TRegister(P, 0x0080,eREG_SIZE.RBW_BYTE, 0x000004, 2);
				_PLLSECLOCK = new TRegister(P, 0x0080,eREG_SIZE.RBW_BYTE,0x000002, 1);
				
				_PLLPRILOCK = new TRegister(P, 0x0080,eREG_SIZE.RBW_BYTE, 0x0000001, 0);
			//ACR[1]
			_AMR = new TRegByte(P, 0x0081);

				_AOFOVERFLOW = new TRegister(P, 0x0081,eREG_SIZE.RBW_BYTE, 0x000080, 7);
				_AOFEMPTY = new TRegister(P, 0x0081,eREG_SIZE.RBW_BYTE, 0x00040, 6);
				_ACS = new TRegister(P, 0x0081,eREG_SIZE.RBW_BYTE, 0x00003C, 2);
				_PRETRIGGER = new TRegister(P, 0x0081,eREG_SIZE.RBW_BYTE, 0x00001, 0);
			//ACR[2-3]
			_FPOSTDELAY = new TRegWord(P, 0x82);
			//ACR[4-7]
			_CPOSTDELAY = new TRegLong(P, 0x84);
			//ACR[8-11]
			_CACQLEN = new TRegLong(P, 0x0088);
			//ACR[12]-15]
			_ACQLEN = new TRegLong(P, 0x008C);
			//ACR[16]-ACR[19]
			_NUMWF = new TRegLong(P, 0x0090);
			//ACR[20]
			_ATC = new TRegByte(P, 0x0094);
				_SWTRIG = new TRegister(P, 0x0094, eREG_SIZE.RBW_BYTE, 0x000080, 7);
				_TRIGPOL = new TRegister(P, 0x0094, eREG_SIZE.RBW_BYTE, 0x000008, 3);
				_TRIGSRC = new TRegister(P, 0x0094, eREG_SIZE.RBW_BYTE, 0x000007, 0);
			
			_MTHOLDOFF = new TReg3Byte(P, 0x00A4);
			_MTCNT = new TRegByte(P,0x00A7);
			//ACR[21]
			_UPPRE = new TRegister(P, 0x0095, eREG_SIZE.RBW_BYTE, 0x000020, 5);
			_UPEN = new TRegister(P, 0x0095, eREG_SIZE.RBW_BYTE, 0x000010, 4);
			_UPCS = new TRegister(P, 0x0095, eREG_SIZE.RBW_BYTE, 0x000008, 3);
			_UPCLK = new TRegister(P, 0x0095, eREG_SIZE.RBW_BYTE, 0x000004, 2);
			_UPDATA = new TRegister(P, 0x0095, eREG_SIZE.RBW_BYTE, 0x000002, 1);
			_UPDRIVE = new TRegister(P, 0x0095, eREG_SIZE.RBW_BYTE, 0x000001, 0);

			_ODW = new TRegister(P, 0x0097, eREG_SIZE.RBW_BYTE, 0x000080, 7);
			_ODD = new TRegister(P, 0x0096, eREG_SIZE.RBW_WORD, 0x000FFF, 0);
			_GDW = new TRegister(P, 0x0099, eREG_SIZE.RBW_BYTE, 0x000080, 7);
			_GDD = new TRegister(P, 0x0098, eREG_SIZE.RBW_WORD, 0x000FFF, 0);
			_TDW = new TRegister(P, 0x009B, eREG_SIZE.RBW_BYTE, 0x000080, 7);
			_TDD = new TRegister(P, 0x009A, eREG_SIZE.RBW_WORD, 0x000FFF, 0);

			_ADS = new TRegister(P, 0x009C, eREG_SIZE.RBW_WORD, 0x008000, 15);
			_ADRD = new TRegister(P, 0x009C, eREG_SIZE.RBW_WORD, 0x000FFF, 0);
			_ADCMD = new TRegByte(P, 0x009E);

			_BNCCON = new TRegByte(P, 0x009F);
				_BNCTERM = new TRegister(P, 0x009F,eREG_SIZE.RBW_BYTE, 0x000080, 7);
				_BNCOUTEN = new TRegister(P, 0x009F,eREG_SIZE.RBW_BYTE, 0x000040, 6);
				_BNCOUT = new TRegister(P, 0x009F,eREG_SIZE.RBW_BYTE, 0x000030, 4);
				_BNCPOL = new TRegister(P, 0x009F,eREG_SIZE.RBW_BYTE, 0x000008, 3);
				_BNCSRC = new TRegister(P, 0x009F,eREG_SIZE.RBW_BYTE, 0x000007, 0);
			// DACBUSY is the first DAC's busy flag, the bit that RegDac1 polls as ODW.
			_DACBUSY = new TRegister(P, 0x0097, eREG_SIZE.RBW_BYTE, 0x000080, 7);
			
			_SMCCON = new TRegByte(P, 0x00A0);
				_SMCOUT = new TRegister(P, 0x00A0, eREG_SIZE.RBW_BYTE, 0x000030, 4);
				_SMCPOL = new TRegister(P, 0x00A0, eREG_SIZE.RBW_BYTE, 0x000008, 3);
				_SMCSRC = new TRegister(P, 0x00A0, eREG_SIZE.RBW_BYTE, 0x000007, 0);

			_SAMPLERATE = new TRegByte(P, 0x00A1);
			_PCBREV = new TRegByte(P, 0x00BF);
		
			_FCC = new TRegByte(P, 0x00FC);
				_FCCDONE = new TRegister(P, 0x00FC, eREG_SIZE.RBW_BYTE, 0x000008, 3);
				_FCCSTATUS = new TRegister(P, 0x00FC, eREG_SIZE.RBW_BYTE, 0x0000004, 2);
				_FCCREADY = new TRegister(P, 0x00FC, eREG_SIZE.RBW_BYTE, 0x0000002, 1);
				_FCCCONF = new TRegister(P, 0x00FC, eREG_SIZE.RBW_BYTE, 0x000001, 0);

			_FCCDATA = new TRegByte(P, 0);
		}

		/// <summary>
		/// Checks if board pointed to is a 1G card
		/// </summary>
		virtual protected void CheckDeviceID()
		{
			// Accepts exactly four IDs: 0x90A8, 0x10A8, 0x9058 and 0x1058. Any other ID throws
			// exHardware, which stops construction before registers are built or the RBF is
			// loaded.
			if(this.DeviceID != 0x90A8 && this.DeviceID != 0x10A8 && this.DeviceID != 0x9058 && this.DeviceID != 0x1058)
			{
				throw new exHardware("DeviceID does not match an AL1G, AL1G4, AL500, or AL5004");
			}
		}
		/// <summary>
		/// Programs the FPGA in the digitizer
		/// </summary>
		protected void ProgramFPGA()
		{
			// 0x0D serves both as the mask of bits 3, 2 and 0 (FCCDONE, FCCSTATUS, FCCCONF) and as
			// the expected finished value; bit 1 (FCCREADY) is never tested. Before loading the
			// masked status must be 0, during loading 0x05, and after it 0x0D. For example, an FCC
			// of 0x07 masks to 0x05 and passes the per-byte check, while 0x0F masks to 0x0D and
			// passes only the final one.
			byte ready = 0x0D; //(1101)
			byte notReady = 0x00; //(0000)
			byte loading = 0x05; //(0101)
			byte done = 0x0D; //(1101)

			byte[] RBFArray = GetRBFArray();

			// Clearing FCCCONF and then requiring all three tested bits to be clear checks that a
			// fresh configuration cycle is starting; any leftover status fails here with the start
			// message.
			FCCCONF = 0;
			if((FCC & ready) != notReady)
				throw new exFPGALoadFailed("FPGA Load Failed to Start.");

			//Enable FPGA file sending
			FCCCONF = 1;

			//Send the RBF file to the digitizer.
			for(int i=0; i<RBFArray.Length; i++)
			{
				// The status is rechecked before every byte, so the loop stops at the first byte
				// where the device is not in the loading state and reports that index. An empty
				// array skips the loop and goes straight to the final check.
				if((FCC & ready) != loading)
					throw new exFPGALoadFailed("FPGA Load Failed during Loading at " + i);
				//note that due to the FCC register it isn't possible to read the data back,
				//so the validity of the word written is not checked.
				FCCDATA = RBFArray[i];
			}

			//Make sure the programming has stopped.
			System.Threading.Thread.Sleep(100);
			// After the 100 ms pause the done bit must be set along with the other two. Otherwise
			// the load counts as failed, and the constructor's retry loop runs ProgramFPGA again
			// from the start.
			if((FCC & ready) != done)
				throw new exFPGALoadFailed("FPGA Load Failed to Finish.");
		}
		
		/// <summary>
		/// Waits for the specified number of reg calls.
		/// The FPGA is slower than the PC.
		/// Therefore, back to back reg calls are sometimes needed
		/// </summary>
		/// <param name="calls"></param>
		public void FPGADelay(int calls)
		{
			// Each count is one byte read from offset 0, whose result is discarded; zero or a
			// negative count performs no reads.
			for(int i=0; i<calls; i++)
				this.ReadByte(0);
		}
		
		override protected string ConfigTagName(ushort DeviceID)
		{
			// Device IDs 0x10A8 and 0x1058 map to the AL1G tag. Every other ID, including the
			// accepted 0x90A8 and 0x9058, maps to the AL1G4 tag.
			if(DeviceID == 0x10A8 || DeviceID == 0x1058)
				return "AL1G_RBFFileName";
			else
				return "AL1G4_RBFFileName";
		}
		/// <summary>
		/// Gets the resource name for the RBF file to force it to be embedded in the DLL.
		/// </summary>
		/// <param name="DeviceID">Device ID</param>
		/// <returns>Name of embedded resource RBF</returns>
		override protected string RBFResourceName(ushort DeviceID)
		{
			// Uses the same split as ConfigTagName: 0x10A8 and 0x1058 select the first embedded
			// file and every other ID the second, so the two methods must stay in step when IDs
			// change.
			if(DeviceID == 0x10A8 || DeviceID == 0x1058)
				return "nsNorriRix.nsHardware.RBF_Files.al81g_b_0_3_b.rbf";
			else
				return "nsNorriRix.nsHardware.RBF_Files.al81g_b_400_0_3_b.rbf";
		}

		/// <summary>
		/// Adapts a 12-bit data register and its flag bit to IRegDAC; the constructor stores both
		/// references without checking them.
		/// </summary>
		protected class RegDac_1G: IRegDAC
		{
			private IRegister DataReg;
			private IRegister BusyReg;

			public RegDac_1G(IRegister Data, IRegister Busy)
			{
				DataReg = Data;
				BusyReg = Busy;
			}
			
			public ushort Data
			{
				// Writes the value first and then sets the flag to 1, so the data is in place
				// before the flag is raised. There is no getter, so a written value cannot be read
				// back through this wrapper.
				set{ DataReg.Set(value); BusyReg.Set(1); }
			}
			public bool Busy
			{
				// Returns true only when the bit reads exactly 1; setting true writes 1 and
				// setting false writes 0.
				get{ return BusyReg.Get() == 1; }
				set{ BusyReg.Set((uint)(value?1:0)); }
			}
		}

	}
}
