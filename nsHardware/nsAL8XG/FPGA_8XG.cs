/*
 * Maps the board's FPGA register space, reached through the base class's P object, onto typed
 * properties, and loads the FPGA's configuration bitstream while the object is built.
 * SetupRegisters creates one register object per field. Each is bound to a byte offset and, for
 * fields smaller than a byte, a mask and shift, so several properties often share one byte. Most
 * properties are thin Get/Set wrappers that cast between the register's uint and byte, ushort or
 * int. A few add behaviour: FOL accessors write a bank number to RSSEL first, gain and PLL setters
 * spin on busy bits, and the serial-IO setters for offsets 215 to 222 end by pulsing IOUPDATE. The
 * constructor fixes the call order: DMA descriptor, register creation, optional FPGA programming
 * through the FCC registers, then the three I2C helpers that borrow register objects.
 */
using System;
using System.Text;
using System.Runtime.Serialization.Formatters.Soap;
using System.Threading;
using nsNorriRix.nsHardware.SupportHW;


namespace nsNorriRix.nsHardware.nsAL8XG
{
    /// <summary>
    /// The class is abstract: the bitstream comes from GetRBFArray and the access object P from
    /// Base_FPGA, neither of which is defined here. The register fields are protected, so a
    /// subclass that overrides SetupRegisters can bind any name to another offset, and the
    /// properties below follow because they only go through these fields.
    /// </summary>
    [Serializable()]
    public abstract class FPGA_8XG : Base_FPGA
    {
        /// <summary>
        /// The MCR object covers the whole byte at offset 0, and the five fields after it are
        /// sub-fields of that byte, with masks 0x0C0, 0x010, 0x004, 0x002 and 0x001 in
        /// SetupRegisters.
        /// </summary>
        protected TRegister _MCR;
        protected TRegister _INTPMODE;
        protected TRegister _FIFOCLR;
        protected TRegister _GENABLE;
        protected TRegister _PDENABLE;
        protected TRegister _PDADDCLR;

        /// <summary>
        /// Status bits of byte 1, with masks 0x080 down to 0x008. FEMPTY, FAEMPTY, OFEMPTY and
        /// OFFULL get read-only properties, while FOVERRUN can also be written.
        /// </summary>
        protected TRegister _FEMPTY;
        protected TRegister _FAEMPTY;
        protected TRegister _FOVERRUN;
        protected TRegister _OFEMPTY;
        protected TRegister _OFFULL;

        /// <summary>
        /// Offsets 3 to 15 hold NGPR and then the WDG and PD registers. The PD offset and
        /// gate-length registers are built on offsets 4 and 8, the same offsets as WDGOFF and
        /// WDGLEN, so a write through either name reaches the same location.
        /// </summary>
        protected TRegister _NGPR;
        protected TRegister _WDGOFF;
        protected TRegister _WDGLEN;
        protected TRegister _WDGNA;
        protected TRegister _PDOFF;
        protected TRegister _PDGLEN;
        protected TRegister _PDTHRES;
        protected TRegister _PDCHAN;
        protected TRegister _PDMODEEN;
        protected TRegister _PDMODEABS;
        protected TRegister _PDTRANS;
        protected TRegister _PDGATENUM;

        /// <summary>
        /// RSSEL is the 3-bit bank selector at offset 16 that the FOL accessors write. The GPRS
        /// pairs pack two 3-bit values into each of bytes 17 to 19: the odd index uses mask 0x070
        /// and the even index uses mask 0x007.
        /// </summary>
        protected TRegister _RSSEL;
        protected TRegister _GPRS1;
        protected TRegister _GPRS0;
        protected TRegister _GPRS3;
        protected TRegister _GPRS2;
        protected TRegister _GPRS5;
        protected TRegister _GPRS4;

        /// <summary>
        /// One set of follower registers at offsets 20 to 30 is shared by every bank, so what they
        /// reach depends on the value last written to RSSEL. FOLNEGOFF also sits at offset 20.
        /// </summary>
        protected TRegister _FOLOFF;
        protected TRegister _FOLLEN;
        protected TRegister _FOLTHRES;
        protected TRegister _FOLMODEA;
        protected TRegister _FOLMODEPT;
        protected TRegister _FOLCHAN;
        protected TRegister _FOLREF;
        protected TRegister _FOLNEGOFF;

        /// <summary>
        /// Encoder block at offsets 32 to 53. It has control bits in byte 32 (ENCMODE is the whole
        /// byte), configuration bits in byte 33, 32-bit limits and position at 36, 40 and 44, and
        /// two direction bits in byte 50.
        /// </summary>
        protected TRegister _ENCMODE;
        protected TRegister _ENCSLSTART;
        protected TRegister _ENCCLRCNT;
        protected TRegister _ENCREAD;
        protected TRegister _ENCDIR;
        protected TRegister _ENCDIRPOL;
        protected TRegister _ENCTRIGEN;
        protected TRegister _ENCZEROEDGE;
        protected TRegister _ENCZEROCE;
        protected TRegister _ENCICR;
        protected TRegister _ENCCWMODE;
        protected TRegister _ENCSELECT;
        protected TRegister _ENCSDMODE;
        protected TRegister _ENCINC;
        protected TRegister _ENCLLP;
        protected TRegister _ENCULP;
        protected TRegister _ENCCP;
        protected TRegister _ENCTRIGCOUNT;
        protected TRegister _ENCHIDIR;
        protected TRegister _ENCLOWDIR;
        protected TRegister _ENCDATA;

        /// <summary>
        /// Data, counters and version, each a 32-bit register between offsets 64 and 127.
        /// </summary>
        protected TRegister _DATA;
        protected TRegister _TRIGCNT;
        protected TRegister _TIMER;
        protected TRegister _MAXDMATFERCNT;
        protected TRegister _TRANSFERCNT;
        protected TRegister _FPGAVERSION;

        /// <summary>
        /// ACR is the whole byte at offset 128 and the six fields after it are its bits.
        /// PCIBUSSPEED is exposed read-only.
        /// </summary>
        protected TRegister _ACR;
        protected TRegister _WDEC;
        protected TRegister _PPPRE;
        protected TRegister _GENCLR;
        protected TRegister _DMAABORT;
        protected TRegister _AENABLE;
        protected TRegister _PCIBUSSPEED;

        /// <summary>
        /// Acquisition setup from offset 129 to 151. AMR, ATC, BNCCON and SMCCON are whole bytes,
        /// each followed by the bit fields of that byte; the delays and lengths are 16- or 32-bit
        /// registers.
        /// </summary>
        protected TRegister _AMR;
        protected TRegister _AOFOVERFLOW;
        protected TRegister _AOFEMPTY;
        protected TRegister _ACS;
        protected TRegister _PRETRIGGER;
        protected TRegister _FPOSTDELAY;
        protected TRegister _CPOSTDELAY;
        protected TRegister _CACQLEN;
        protected TRegister _ACQLEN;
        protected TRegister _NUMWF;
        protected TRegister _ATC;
        protected TRegister _SWTRIG;
        protected TRegister _ACQMODE;
        protected TRegister _TRIGPOL;
        protected TRegister _TRIGSRC;
        protected TRegister _BNCCON;
        protected TRegister _SYNCTRIG;
        protected TRegister _BNCOUT;
        protected TRegister _BNCPOL;
        protected TRegister _BNCSRC;
        protected TRegister _SMCCON;
        protected TRegister _SMCOUT;
        protected TRegister _SMCPOL;
        protected TRegister _SMCSRC;
        protected TRegister _SAMPLERATE;

        /// <summary>
        /// The memory control byte at 152 and its fields, plus two 6-bit offsets (mask 0x03F) at
        /// 153 and 154.
        /// </summary>
        protected TRegister _MEMORY;
        protected TRegister _MEMORYEN;
        protected TRegister _MEMORYREADY;
        protected TRegister _MEMORYHIGH;
        protected TRegister _MEMORYSIZE;
        protected TRegister _A_OFFSET;
        protected TRegister _B_OFFSET;

        /// <summary>
        /// Holdoff, counters and the interrupt byte at 160 to 170. Then come the byte-wide
        /// command/data ports at 172/173 and 188/189 and a board revision byte at 191.
        /// </summary>
        protected TRegister _MTHOLDOFF;
        protected TRegister _MTCNT;
        protected TRegister _INTCNT;
        protected TRegister _INTFLAG;
        protected TRegister _INTPENDING;
        protected TRegister _INTENABLE;
        protected TRegister _I2CCMD;
        protected TRegister _I2CDATA;
        protected TRegister _TDCDATA;
        protected TRegister _TDCCMD;
        protected TRegister _PCBREV;

        /// <summary>
        /// Offsets 192 to 223: gain fields with busy bits at 192 and 193, the IOCR byte at 208
        /// whose busy and update bits drive UpdateSerialIO, the demux byte at 209, the second I2C
        /// port at 210/211, a 24-bit PLL value at 212, and the serial-IO bytes 215 to 222.
        /// </summary>
        protected TRegister _AGAIN_BUSY;
        protected TRegister _AGAIN;
        protected TRegister _BGAIN_BUSY;
        protected TRegister _BGAIN;
        protected TRegister _IOCR;
        protected TRegister _IOBUSY;
        protected TRegister _SI2CBUSY;
        protected TRegister _PLLUPDATE;
        protected TRegister _IOUPDATE;
        protected TRegister _IOENABLE;
        protected TRegister _PLLSTATUS;
        protected TRegister _REFENABLE;
        protected TRegister _DEMUX;
        protected TRegister _MEMORYLOCK;
        protected TRegister _DEMUXSTATUS;
        protected TRegister _BTRIGLOCK;
        protected TRegister _BDATALOCK;
        protected TRegister _ATRIGLOCK;
        protected TRegister _ADATALOCK;
        protected TRegister _SYNCAD;
        protected TRegister _SYNCDEMUX;
        protected TRegister _SI2CCMD;
        protected TRegister _SI2CDATA;
        protected TRegister _PLLD;
        protected TRegister _IOPOWER;
        protected TRegister _TESTPWRFAULT;
        protected TRegister _FANPWRFAULT;
        protected TRegister _ENCPWRFAULT;
        protected TRegister _ENCHIDIR2;
        protected TRegister _ENCLOWDIR2;
        protected TRegister _TESTPOWER;
        protected TRegister _FANPOWER;
        protected TRegister _ENCPOWER;
        protected TRegister _IOANALOG;
        protected TRegister _BUMP;
        protected TRegister _INTERLEAVEW;
        protected TRegister _CALIBRATE;
        protected TRegister _INTERLEAVER;
        protected TRegister _AMPDISABLE;
        protected TRegister _LED1;
        protected TRegister _LED2;
        protected TRegister _LED3;
        protected TRegister _LED4;
        protected TRegister _IOBNC_EEPROM;
        protected TRegister _BNC50OHMS;
        protected TRegister _BNCOUTPUT;
        protected TRegister _USER_WP;
        protected TRegister _EEPRE;
        protected TRegister _IOCLOCK;
        protected TRegister _CLOCK50OHMS;
        protected TRegister _CLOCKMODE;
        protected TRegister _ADCLOCKEN;
        protected TRegister _DIVSEL;
        protected TRegister _PLLCHIPENABLE;
        protected TRegister _IODELAYA;
        protected TRegister _IODELAYB;
        /// <summary>
        /// Single-bit lines at offset 244, handed to I2C_Memory in the constructor. MI2C_DATA and
        /// MI2C_CLOCK have read-only properties, while the two _DR bits can also be written.
        /// </summary>
        protected TRegister _MI2C;
        protected TRegister _MI2C_DATA;
        protected TRegister _MI2C_CLOCK;
        protected TRegister _MI2C_DATA_DR;
        protected TRegister _MI2C_CLOCK_DR;
        /// <summary>
        /// Power control byte at 248 and its four low bits.
        /// </summary>
        protected TRegister _PCR;
        protected TRegister _PCR_MRESET;
        protected TRegister _PCR_INTEN;
        protected TRegister _PCR_OVERTEMP;
        protected TRegister _PCR_POWERON;
        /// <summary>
        /// Configuration controller byte at 252, used by ProgramFPGA. FCC reads the whole byte;
        /// DONE is bit 3, STATUS bit 2, READY bit 1 and CONF bit 0. FCCDATA is the port that takes
        /// each bitstream byte.
        /// </summary>
        protected TRegister _FCC;
        protected TRegister _FCCDONE;
        protected TRegister _FCCSTATUS;
        protected TRegister _FCCREADY;
        protected TRegister _FCCCONF;
        protected TRegister _FCCDATA;


		/// <summary>
		/// Public fields set only at the end of the constructor, after SetupRegisters has created
		/// the registers they wrap. Each helper gets its own registers, so the three do not share a
		/// port.
		/// </summary>
		public II2C i2c_1;			// AL8XG
		public II2C i2c_2;			// Si53111
		public II2C i2c_3;			// ISSI IS24C04 EEPROM

		#region fpga registers


        /// <summary>
        /// Every property reads or writes the hardware through its register object on each access;
        /// nothing is cached. Getters narrow the uint from Get with an unchecked cast, which drops
        /// any higher bits.
        /// </summary>
        public byte MCR
        {
            get { return (byte)_MCR.Get(); }
            set { _MCR.Set(value); }
        }
        public byte INTPMODE
        {
            get { return (byte)_INTPMODE.Get(); }
            set { _INTPMODE.Set(value); }
        }
        public byte FIFOCLR
        {
            get { return (byte)_FIFOCLR.Get(); }
            set { _FIFOCLR.Set(value); }
        }
        public byte GENABLE
        {
            get { return (byte)_GENABLE.Get(); }
            set { _GENABLE.Set(value); }
        }
        public byte PDENABLE
        {
            get { return (byte)_PDENABLE.Get(); }
            set { _PDENABLE.Set(value); }
        }
        public byte PDADDCLR
        {
            get { return (byte)_PDADDCLR.Get(); }
            set { _PDADDCLR.Set(value); }
        }
        /// <summary>
        /// Read-only: no setter is offered for the status bits of byte 1 except FOVERRUN.
        /// </summary>
        public byte FEMPTY
        {
            get { return (byte)_FEMPTY.Get(); }
        }
        public byte FAEMPTY
        {
            get { return (byte)_FAEMPTY.Get(); }
        }
        public byte FOVERRUN
        {
            get { return (byte)_FOVERRUN.Get(); }
            set { _FOVERRUN.Set(value); }
        }
        public byte OFEMPTY
        {
            get { return (byte)_OFEMPTY.Get(); }
        }
        public byte OFFULL
        {
            get { return (byte)_OFFULL.Get(); }
        }
        /// <summary>
        /// Read-only whole byte at offset 3.
        /// </summary>
        public byte NGPR
        {
            get { return (byte)_NGPR.Get(); }
        }
        /// <summary>
        /// 32-bit register at offset 4, the same offset PDOFF uses.
        /// </summary>
        public uint WDGOFF
        {
            get { return _WDGOFF.Get(); }
            set { _WDGOFF.Set(value); }
        }
        public uint WDGLEN
        {
            get { return _WDGLEN.Get(); }
            set { _WDGLEN.Set(value); }
        }
        /// <summary>
        /// Declared uint but bound to a single byte at offset 12, which is also the first byte of
        /// the 16-bit PDTHRES.
        /// </summary>
        public uint WDGNA
        {
            get { return _WDGNA.Get(); }
            set { _WDGNA.Set(value); }
        }
        /// <summary>
        /// Same offset 4 as WDGOFF, so writing PDOFF changes what WDGOFF returns and the reverse;
        /// PDGLEN pairs with WDGLEN at offset 8 the same way.
        /// </summary>
        public uint PDOFF
        {
            get { return _PDOFF.Get(); }
            set { _PDOFF.Set(value); }
        }
        public uint PDGLEN
        {
            get { return _PDGLEN.Get(); }
            set { _PDGLEN.Set(value); }
        }
        /// <summary>
        /// 16-bit register at offset 12. The setter widens the ushort to uint, so values 0 to 65535
        /// go through unchanged.
        /// </summary>
        public ushort PDTHRES
        {
            get { return (ushort)_PDTHRES.Get(); }
            set { _PDTHRES.Set((uint)value); }
        }
        /// <summary>
        /// PDMODEEN, PDMODEABS and PDCHAN are bits 1, 0 and 4 of byte 14.
        /// </summary>
        public byte PDMODEEN
        {
            get { return (byte)_PDMODEEN.Get(); }
            set { _PDMODEEN.Set((uint)value); }
        }
        public byte PDMODEABS
        {
            get { return (byte)_PDMODEABS.Get(); }
            set { _PDMODEABS.Set((uint)value); }
        }
        public byte PDCHAN
        {
            get { return (byte)_PDCHAN.Get(); }
            set { _PDCHAN.Set((uint)value); }
        }
        public byte PDTRANS
        {
            get { return (byte)_PDTRANS.Get(); }
            set { _PDTRANS.Set((uint)value); }
        }
        /// <summary>
        /// Bound to the whole byte at offset 15, built the same way as PDTRANS, so both properties
        /// read and write that one byte.
        /// </summary>
        public byte PDGATENUM
        {
            get { return (byte)_PDGATENUM.Get(); }
            set { _PDGATENUM.Set((uint)value); }
        }
        /// <summary>
        /// Each GPRS field is 3 bits wide, so only 0 to 7 fit.
        /// </summary>
        public byte GPRS0
        {
            get { return (byte)_GPRS0.Get(); }
            set { _GPRS0.Set((uint)value); }
        }
        public byte GPRS1
        {
            get { return (byte)_GPRS1.Get(); }
            set { _GPRS1.Set((uint)value); }
        }
        public byte GPRS2
        {
            get { return (byte)_GPRS2.Get(); }
            set { _GPRS2.Set((uint)value); }
        }
        public byte GPRS3
        {
            get { return (byte)_GPRS3.Get(); }
            set { _GPRS3.Set((uint)value); }
        }
        public byte GPRS4
        {
            get { return (byte)_GPRS4.Get(); }
            set { _GPRS4.Set((uint)value); }
        }
        public byte GPRS5
        {
            get { return (byte)_GPRS5.Get(); }
            set { _GPRS5.Set((uint)value); }
        }
        /// <summary>
        /// Every FOL1 accessor first writes 0 to RSSEL and then touches the shared register, so the
        /// bank switch and the access are two separate hardware operations. Calls for different
        /// banks must not interleave between them, or the access lands in whichever bank was
        /// selected last.
        /// </summary>
        public uint FOL1OFF
        {
            get { _RSSEL.Set(0); return _FOLOFF.Get(); }
            set { _RSSEL.Set(0); _FOLOFF.Set(value); }
        }
        public uint FOL1LEN
        {
            get { _RSSEL.Set(0); return _FOLLEN.Get(); }
            set { _RSSEL.Set(0); _FOLLEN.Set(value); }
        }
        /// <summary>
        /// 16-bit threshold at offset 28, reached in bank 0.
        /// </summary>
        public ushort FOL1THRES
        {
            get { _RSSEL.Set(0); return (ushort)_FOLTHRES.Get(); }
            set { _RSSEL.Set(0); _FOLTHRES.Set((uint)value); }
        }
        /// <summary>
        /// MODEA, MODEPT and CHAN are bits 7, 6 and 4 of byte 30 in the selected bank.
        /// </summary>
        public byte FOL1MODEA
        {
            get { _RSSEL.Set(0); return (byte)_FOLMODEA.Get(); }
            set { _RSSEL.Set(0); _FOLMODEA.Set((uint)value); }
        }
        public byte FOL1MODEPT
        {
            get { _RSSEL.Set(0); return (byte)_FOLMODEPT.Get(); }
            set { _RSSEL.Set(0); _FOLMODEPT.Set((uint)value); }
        }
        public byte FOL1CHAN
        {
            get { _RSSEL.Set(0); return (byte)_FOLCHAN.Get(); }
            set { _RSSEL.Set(0); _FOLCHAN.Set((uint)value); }
        }

        //-------------------------------------------------------------
        public uint FOL2OFF
        {
            // Bank 1: the same shared offsets as the FOL1 accessors, reached by writing 1 to RSSEL
            // before each access.
            get { _RSSEL.Set(1); return _FOLOFF.Get(); }
            set { _RSSEL.Set(1); _FOLOFF.Set(value); }
        }
        public uint FOL2LEN
        {
            get { _RSSEL.Set(1); return _FOLLEN.Get(); }
            set { _RSSEL.Set(1); _FOLLEN.Set(value); }
        }
        public ushort FOL2THRES
        {
            get { _RSSEL.Set(1); return (ushort)_FOLTHRES.Get(); }
            set { _RSSEL.Set(1); _FOLTHRES.Set((uint)value); }
        }
        public byte FOL2MODEA
        {
            get { _RSSEL.Set(1); return (byte)_FOLMODEA.Get(); }
            set { _RSSEL.Set(1); _FOLMODEA.Set((uint)value); }
        }
        public byte FOL2MODEPT
        {
            get { _RSSEL.Set(1); return (byte)_FOLMODEPT.Get(); }
            set { _RSSEL.Set(1); _FOLMODEPT.Set((uint)value); }
        }
        public byte FOL2CHAN
        {
            get { _RSSEL.Set(1); return (byte)_FOLCHAN.Get(); }
            set { _RSSEL.Set(1); _FOLCHAN.Set((uint)value); }
        }
        /// <summary>
        /// REF is bit 0 of byte 30. Only banks 1 and 3 expose it, through FOL2REF and FOL4REF.
        /// </summary>
        public byte FOL2REF
        {
            get { _RSSEL.Set(1); return (byte)_FOLREF.Get(); }
            set { _RSSEL.Set(1); _FOLREF.Set((uint)value); }
        }

        //-------------------------------------------------------------
        public uint FOL3OFF
        {
            // Bank 2: RSSEL is written with 2 before each access; this bank has no REF accessor.
            get { _RSSEL.Set(2); return _FOLOFF.Get(); }
            set { _RSSEL.Set(2); _FOLOFF.Set(value); }
        }
        public uint FOL3LEN
        {
            get { _RSSEL.Set(2); return _FOLLEN.Get(); }
            set { _RSSEL.Set(2); _FOLLEN.Set(value); }
        }
        public ushort FOL3THRES
        {
            get { _RSSEL.Set(2); return (ushort)_FOLTHRES.Get(); }
            set { _RSSEL.Set(2); _FOLTHRES.Set((uint)value); }
        }
        public byte FOL3MODEA
        {
            get { _RSSEL.Set(2); return (byte)_FOLMODEA.Get(); }
            set { _RSSEL.Set(2); _FOLMODEA.Set((uint)value); }
        }
        public byte FOL3MODEPT
        {
            get { _RSSEL.Set(2); return (byte)_FOLMODEPT.Get(); }
            set { _RSSEL.Set(2); _FOLMODEPT.Set((uint)value); }
        }
        public byte FOL3CHAN
        {
            get { _RSSEL.Set(2); return (byte)_FOLCHAN.Get(); }
            set { _RSSEL.Set(2); _FOLCHAN.Set((uint)value); }
        }

        //-------------------------------------------------------------
        public uint FOL4OFF
        {
            // Bank 3: RSSEL is written with 3 before each access.
            get { _RSSEL.Set(3); return _FOLOFF.Get(); }
            set { _RSSEL.Set(3); _FOLOFF.Set(value); }
        }
        public uint FOL4LEN
        {
            get { _RSSEL.Set(3); return _FOLLEN.Get(); }
            set { _RSSEL.Set(3); _FOLLEN.Set(value); }
        }
        public ushort FOL4THRES
        {
            get { _RSSEL.Set(3); return (ushort)_FOLTHRES.Get(); }
            set { _RSSEL.Set(3); _FOLTHRES.Set((uint)value); }
        }
        public byte FOL4MODEA
        {
            get { _RSSEL.Set(3); return (byte)_FOLMODEA.Get(); }
            set { _RSSEL.Set(3); _FOLMODEA.Set((uint)value); }
        }
        public byte FOL4MODEPT
        {
            get { _RSSEL.Set(3); return (byte)_FOLMODEPT.Get(); }
            set { _RSSEL.Set(3); _FOLMODEPT.Set((uint)value); }
        }
        public byte FOL4CHAN
        {
            get { _RSSEL.Set(3); return (byte)_FOLCHAN.Get(); }
            set { _RSSEL.Set(3); _FOLCHAN.Set((uint)value); }
        }
        public byte FOL4REF
        {
            get { _RSSEL.Set(3); return (byte)_FOLREF.Get(); }
            set { _RSSEL.Set(3); _FOLREF.Set((uint)value); }
        }

        //-------------------------------------------------------------
        public ushort FOLNEGOFF
        {
            // Bank 6 gives a 16-bit view of offset 20, where banks 0 to 3 show the 32-bit FOLOFF.
            // No accessor here selects banks 4, 5 or 7.
            get { _RSSEL.Set(6); return (ushort)_FOLNEGOFF.Get(); }
            set { _RSSEL.Set(6); _FOLNEGOFF.Set((uint)value); }
        }
        /// <summary>
        /// Reads and writes all of byte 32 at once, including the ENCSLSTART, ENCCLRCNT and ENCREAD
        /// bits, so writing ENCMODE also writes those bits.
        /// </summary>
        public byte ENCMODE
        {
            get { return (byte)_ENCMODE.Get(); }
            set { _ENCMODE.Set(value); }
        }
        /// <summary>
        /// Write-only, like ENCCLRCNT after it: no getter is offered for these bits of byte 32.
        /// </summary>
        public byte ENCSLSTART
        {
            set { _ENCSLSTART.Set(value); }
        }
        public byte ENCCLRCNT
        {
            set { _ENCCLRCNT.Set(value); }
        }
        public byte ENCDIR
        {
            get { return (byte)_ENCDIR.Get(); }
            set { _ENCDIR.Set(value); }
        }
        public byte ENCDIRPOL
        {
            get { return (byte)_ENCDIRPOL.Get(); }
            set { _ENCDIRPOL.Set(value); }
        }
        public byte ENCTRIGEN
        {
            get { return (byte)_ENCTRIGEN.Get(); }
            set { _ENCTRIGEN.Set(value); }
        }
        public byte ENCZEROEDGE
        {
            get { return (byte)_ENCZEROEDGE.Get(); }
            set { _ENCZEROEDGE.Set(value); }
        }
        public byte ENCZEROCE
        {
            get { return (byte)_ENCZEROCE.Get(); }
            set { _ENCZEROCE.Set(value); }
        }
        /// <summary>
        /// ENCICR is the whole byte 33. Its fields are ENCCWMODE (bit 5), ENCSELECT (bits 3 and 4,
        /// values 0 to 3) and ENCSDMODE (bit 2).
        /// </summary>
        public byte ENCICR
        {
            get { return (byte)_ENCICR.Get(); }
            set { _ENCICR.Set(value); }
        }
        public byte ENCCWMODE
        {
            get { return (byte)_ENCCWMODE.Get(); }
            set { _ENCCWMODE.Set(value); }
        }
        public byte ENCSELECT
        {
            get { return (byte)_ENCSELECT.Get(); }
            set { _ENCSELECT.Set(value); }
        }
        public byte ENCSDMODE
        {
            get { return (byte)_ENCSDMODE.Get(); }
            set { _ENCSDMODE.Set(value); }
        }
        /// <summary>
        /// 16-bit register at offset 34.
        /// </summary>
        public ushort ENCINC
        {
            get { return (ushort)_ENCINC.Get(); }
            set { _ENCINC.Set((uint)value); }
        }
        /// <summary>
        /// ENCLLP and ENCULP are 32-bit registers at offsets 36 and 40.
        /// </summary>
        public uint ENCLLP
        {
            get { return _ENCLLP.Get(); }
            set { _ENCLLP.Set(value); }
        }
        public uint ENCULP
        {
            get { return _ENCULP.Get(); }
            set { _ENCULP.Set(value); }
        }
        /// <summary>
        /// Reading writes 1 to the ENCREAD bit of byte 32 and then reads the 32-bit position at 44.
        /// Writing accepts only 0, which becomes a write of 1 to ENCCLRCNT rather than a write to
        /// offset 44. Any other value throws exFPGARegister before any register is touched.
        /// </summary>
        public uint ENCCP
        {
            get { _ENCREAD.Set(1); return _ENCCP.Get(); }
            set { if(value == 0) { _ENCCLRCNT.Set(1); } else { throw new exFPGARegister("Encoder Current Position Register can only be set to zero"); } }
        }
        /// <summary>
        /// Read-only; it does the same ENCREAD write as ENCCP before reading the 16-bit count at
        /// offset 48.
        /// </summary>
        public ushort ENCTRIGCOUNT
        {
            get { _ENCREAD.Set(1); return (ushort)_ENCTRIGCOUNT.Get(); }
        }
        /// <summary>
        /// The setter writes two places: bit 2 of offset 50, and ENCHIDIR2 in serial-IO byte 215,
        /// whose setter runs a full UpdateSerialIO. Any nonzero value is stored as 1. Clearing
        /// changes offset 50 first and the serial copy second; setting does the reverse. The getter
        /// reads only offset 50.
        /// </summary>
        public byte ENCHIDIR
        {
            get { return (byte)_ENCHIDIR.Get(); }
            set { if(value == 0) { _ENCHIDIR.Set(0); ENCHIDIR2 = 0; } else { ENCHIDIR2 = 1; _ENCHIDIR.Set(1); } }
        }
        /// <summary>
        /// Same two-step scheme as ENCHIDIR, using bit 0 of offset 50 and ENCLOWDIR2 in byte 215,
        /// with the same order for clearing and setting.
        /// </summary>
        public byte ENCLOWDIR
        {
            get { return (byte)_ENCLOWDIR.Get(); }
            set { if(value == 0) { _ENCLOWDIR.Set(0); ENCLOWDIR2 = 0; } else { ENCLOWDIR2 = 1; _ENCLOWDIR.Set(1); } }
        }
        /// <summary>
        /// 16-bit register at offset 52.
        /// </summary>
        public ushort ENCDATA
        {
            get { return (ushort)_ENCDATA.Get(); }
            set { _ENCDATA.Set((uint)value); }
        }
        /// <summary>
        /// Read-only 32-bit register at offset 64.
        /// </summary>
        public uint DATA
        {
            get { return _DATA.Get(); }
        }
        /// <summary>
        /// 32-bit counter at offset 104; the setter ignores its value, so TRIGCNT = 7 also writes
        /// 0.
        /// </summary>
        public uint TRIGCNT
        {
            get { return _TRIGCNT.Get(); }
            set { _TRIGCNT.Set(0); }// writing any value resets the counter
        }
        /// <summary>
        /// Exposed as int through unchecked casts: a reading of 0x80000000 or more comes back
        /// negative, and a written -1 is stored as 0xFFFFFFFF.
        /// </summary>
        public int TIMER
        {
            get { return (int)_TIMER.Get(); }
            set { _TIMER.Set((uint)value); }
        }
        /// <summary>
        /// Same int-to-uint conversion as TIMER, for the register at offset 112.
        /// </summary>
        public int MAXDMATFERCNT
        {
            get { return (int)_MAXDMATFERCNT.Get(); }
            set { _MAXDMATFERCNT.Set((uint)value); }
        }
        /// <summary>
        /// Only zero may be written. Any other value throws exFPGARegister and leaves the counter
        /// at offset 120 untouched.
        /// </summary>
        public uint TRANSFERCNT
        {
            get { return _TRANSFERCNT.Get(); }
            set { if(value == 0) { _TRANSFERCNT.Set(value); } else { throw new exFPGARegister("Transfer Count Register can only be set to zero"); } }
        }
        /// <summary>
        /// Read-only 32-bit value at offset 124.
        /// </summary>
        public uint FPGAVERSION
        {
            get { return _FPGAVERSION.Get(); }
        }
        /// <summary>
        /// Whole byte at 128, so a write also sets WDEC, PPPRE, GENCLR, DMAABORT, AENABLE and the
        /// PCIBUSSPEED bit at once.
        /// </summary>
        public byte ACR
        {
            get { return (byte)_ACR.Get(); }
            set { _ACR.Set(value); }
        }
        /// <summary>
        /// 2-bit field (mask 0x0C0), values 0 to 3.
        /// </summary>
        public byte WDEC
        {
            get { return (byte)_WDEC.Get(); }
            set { _WDEC.Set(value); }
        }
        public byte PPPRE
        {
            get { return (byte)_PPPRE.Get(); }
            set { _PPPRE.Set(value); }
        }
        public byte GENCLR
        {
            get { return (byte)_GENCLR.Get(); }
            set { _GENCLR.Set(value); }
        }
        public byte DMAABORT
        {
            get { return (byte)_DMAABORT.Get(); }
            set { _DMAABORT.Set(value); }
        }
        public byte AENABLE
        {
            get { return (byte)_AENABLE.Get(); }
            set { _AENABLE.Set(value); }
        }
        /// <summary>
        /// Read-only bit 0 of byte 128.
        /// </summary>
        public byte PCIBUSSPEED
        {
            get { return (byte)_PCIBUSSPEED.Get(); }
        }

        /// <summary>
        /// Whole byte at 129, covering AOFOVERFLOW, AOFEMPTY, ACS and PRETRIGGER.
        /// </summary>
        public byte AMR
        {
            get { return (byte)_AMR.Get(); }
            set { _AMR.Set(value); }
        }
        public byte AOFOVERFLOW
        {
            get { return (byte)_AOFOVERFLOW.Get(); }
            set { _AOFOVERFLOW.Set(value); }
        }
        public byte AOFEMPTY
        {
            get { return (byte)_AOFEMPTY.Get(); }
        }
        /// <summary>
        /// Read-only 4-bit field (mask 0x03C, bits 2 to 5), so it returns 0 to 15.
        /// </summary>
        public byte ACS
        {
            get { return (byte)_ACS.Get(); }
        }
        public byte PRETRIGGER
        {
            get { return (byte)_PRETRIGGER.Get(); }
            set { _PRETRIGGER.Set(value); }
        }
        /// <summary>
        /// 16-bit register at 130; CPOSTDELAY, CACQLEN, ACQLEN and NUMWF that follow are 32-bit at
        /// 132 to 144.
        /// </summary>
        public ushort FPOSTDELAY
        {
            get { return (ushort)_FPOSTDELAY.Get(); }
            set { _FPOSTDELAY.Set(value); }
        }
        public uint CPOSTDELAY
        {
            get { return _CPOSTDELAY.Get(); }
            set { _CPOSTDELAY.Set(value); }
        }
        public uint CACQLEN
        {
            get { return _CACQLEN.Get(); }
            set { _CACQLEN.Set(value); }
        }
        public uint ACQLEN
        {
            get { return _ACQLEN.Get(); }
            set { _ACQLEN.Set(value); }
        }
        public uint NUMWF
        {
            get { return _NUMWF.Get(); }
            set { _NUMWF.Set(value); }
        }
        /// <summary>
        /// Whole byte at 148, covering SWTRIG (bit 7), ACQMODE (bits 4 to 6), TRIGPOL (bit 3) and
        /// TRIGSRC (bits 0 to 2).
        /// </summary>
        public byte ATC
        {
            get { return (byte)_ATC.Get(); }
            set { _ATC.Set(value); }
        }
        public byte SWTRIG
        {
            get { return (byte)_SWTRIG.Get(); }
            set { _SWTRIG.Set(value); }
        }
        /// <summary>
        /// 3-bit field (mask 0x070), values 0 to 7; TRIGSRC below is also 3 bits.
        /// </summary>
        public byte ACQMODE
        {
            get { return (byte)_ACQMODE.Get(); }
            set { _ACQMODE.Set(value); }
        }
        public byte TRIGPOL
        {
            get { return (byte)_TRIGPOL.Get(); }
            set { _TRIGPOL.Set(value); }
        }
        public byte TRIGSRC
        {
            get { return (byte)_TRIGSRC.Get(); }
            set { _TRIGSRC.Set(value); }
        }
        /// <summary>
        /// Whole byte at 149. SYNCTRIG and BNCOUT are 2-bit fields, BNCPOL is one bit, and BNCSRC
        /// is 3 bits.
        /// </summary>
        public byte BNCCON
        {
            get { return (byte)_BNCCON.Get(); }
            set { _BNCCON.Set(value); }
        }
        public byte SYNCTRIG
        {
            get { return (byte)_SYNCTRIG.Get(); }
            set { _SYNCTRIG.Set(value); }
        }
        public byte BNCOUT
        {
            get { return (byte)_BNCOUT.Get(); }
            set { _BNCOUT.Set(value); }
        }
        public byte BNCPOL
        {
            get { return (byte)_BNCPOL.Get(); }
            set { _BNCPOL.Set(value); }
        }
        public byte BNCSRC
        {
            get { return (byte)_BNCSRC.Get(); }
            set { _BNCSRC.Set(value); }
        }
        /// <summary>
        /// Whole byte at 150. It has the same layout as BNCCON except that bits 6 and 7 have no
        /// field here.
        /// </summary>
        public byte SMCCON
        {
            get { return (byte)_SMCCON.Get(); }
            set { _SMCCON.Set(value); }
        }
        public byte SMCOUT
        {
            get { return (byte)_SMCOUT.Get(); }
            set { _SMCOUT.Set(value); }
        }
        public byte SMCPOL
        {
            get { return (byte)_SMCPOL.Get(); }
            set { _SMCPOL.Set(value); }
        }
        public byte SMCSRC
        {
            get { return (byte)_SMCSRC.Get(); }
            set { _SMCSRC.Set(value); }
        }
        /// <summary>
        /// Whole byte at 151.
        /// </summary>
        public byte SAMPLERATE
        {
            get { return (byte)_SAMPLERATE.Get(); }
            set { _SAMPLERATE.Set(value); }
        }
        /// <summary>
        /// Whole byte at 152, holding MEMORYEN (bit 7), MEMORYREADY (bit 6), MEMORYHIGH (bits 4 and
        /// 5) and MEMORYSIZE (bits 0 to 2).
        /// </summary>
        public byte MEMORY
        {
            get { return (byte)_MEMORY.Get(); }
            set { _MEMORY.Set(value); }
        }
        public byte MEMORYEN
        {
            get { return (byte)_MEMORYEN.Get(); }
            set { _MEMORYEN.Set(value); }
        }
        public byte MEMORYREADY
        {
            get { return (byte)_MEMORYREADY.Get(); }
            set { _MEMORYREADY.Set(value); }
        }
        public byte MEMORYHIGH
        {
            get { return (byte)_MEMORYHIGH.Get(); }
            set { _MEMORYHIGH.Set(value); }
        }
        public byte MEMORYSIZE
        {
            get { return (byte)_MEMORYSIZE.Get(); }
            set { _MEMORYSIZE.Set(value); }
        }
        /// <summary>
        /// 6-bit field (mask 0x03F), so values 0 to 63 fit; B_OFFSET is the same at offset 154.
        /// </summary>
        public byte A_OFFSET
        {
            get { return (byte)_A_OFFSET.Get(); }
            set { _A_OFFSET.Set(value); }
        }
        public byte B_OFFSET
        {
            get { return (byte)_B_OFFSET.Get(); }
            set { _B_OFFSET.Set(value); }
        }
        /// <summary>
        /// 32-bit register at offset 160.
        /// </summary>
        public uint MTHOLDOFF
        {
            get { return _MTHOLDOFF.Get(); }
            set { _MTHOLDOFF.Set(value); }
        }
        public byte MTCNT
        {
            get { return (byte)_MTCNT.Get(); }
            set { _MTCNT.Set(value); }
        }
        /// <summary>
        /// 16-bit register at offset 168.
        /// </summary>
        public ushort INTCNT
        {
            get { return (ushort)_INTCNT.Get(); }
            set { _INTCNT.Set(value); }
        }
        /// <summary>
        /// Declared ushort but built on the single byte at offset 170, the byte that also holds
        /// INTPENDING (bit 7) and INTENABLE (bit 0).
        /// </summary>
        public ushort INTFLAG
        {
            get { return (ushort)_INTFLAG.Get(); }
            set { _INTFLAG.Set(value); }
        }
        public byte INTPENDING
        {
            get { return (byte)_INTPENDING.Get(); }
            set { _INTPENDING.Set(value); }
        }
        public byte INTENABLE
        {
            get { return (byte)_INTENABLE.Get(); }
            set { _INTENABLE.Set(value); }
        }
        /// <summary>
        /// The same register objects are handed to i2c_1, so direct writes here and that helper's
        /// traffic go through one port.
        /// </summary>
        public byte I2CCMD
        {
            get { return (byte)_I2CCMD.Get(); }
            set { _I2CCMD.Set(value); }
        }
        public byte I2CDATA
        {
            get { return (byte)_I2CDATA.Get(); }
            set { _I2CDATA.Set(value); }
        }
        /// <summary>
        /// Byte ports at offsets 188 (data) and 189 (command).
        /// </summary>
        public byte TDCDATA
        {
            get { return (byte)_TDCDATA.Get(); }
            set { _TDCDATA.Set(value); }
        }
        public byte TDCCMD
        {
            get { return (byte)_TDCCMD.Get(); }
            set { _TDCCMD.Set(value); }
        }
        public byte PCBREV
        {
            get { return (byte)_PCBREV.Get(); }
            set { _PCBREV.Set(value); }
        }
        /// <summary>
        /// Bit 7 of offset 192, polled by the AGAIN setter.
        /// </summary>
        public byte AGAIN_BUSY
        {
            get { return (byte)_AGAIN_BUSY.Get(); }
            set { _AGAIN_BUSY.Set(value); }
        }
        /// <summary>
        /// Waits for bit 7 of 192 to read 0, writes the 5-bit gain (mask 0x01F, values 0 to 31),
        /// then waits for the busy bit to clear again before returning. The loops have no delay or
        /// timeout, so a busy bit that never clears blocks the caller.
        /// </summary>
        public byte AGAIN
        {
            get { return (byte)_AGAIN.Get(); }
            set { do { } while(AGAIN_BUSY == 1); _AGAIN.Set(value); do { } while(AGAIN_BUSY == 1); }
        }
        public byte BGAIN_BUSY
        {
            get { return (byte)_BGAIN_BUSY.Get(); }
            set { _BGAIN_BUSY.Set(value); }
        }
        /// <summary>
        /// Same wait, write, wait sequence as AGAIN, using offset 193 and BGAIN_BUSY.
        /// </summary>
        public byte BGAIN
        {
            get { return (byte)_BGAIN.Get(); }
            set { do { } while(BGAIN_BUSY == 1); _BGAIN.Set(value); do { } while(BGAIN_BUSY == 1); }
        }
        /// <summary>
        /// Whole byte at 208, covering the busy, update, enable and status bits below.
        /// </summary>
        public byte IOCR
        {
            get { return (byte)_IOCR.Get(); }
            set { _IOCR.Set(value); }
        }
        /// <summary>
        /// Read-only bit 7 of 208. PLLD and both UpdateSerialIO helpers poll it, and the same
        /// object is handed to i2c_2.
        /// </summary>
        public byte IOBUSY
        {
            get { return (byte)_IOBUSY.Get(); }
        }
        /// <summary>
        /// Read-only bit 6 of 208.
        /// </summary>
        public byte SI2CBUSY
        {
            get { return (byte)_SI2CBUSY.Get(); }
        }
        /// <summary>
        /// Bit 5 of 208, written by the PLLD setter once the new value is in place.
        /// </summary>
        public byte PLLUPDATE
        {
            get { return (byte)_PLLUPDATE.Get(); }
            set { _PLLUPDATE.Set(value); }
        }
        /// <summary>
        /// Write-only bit 4 of 208, written by the UpdateSerialIO helpers after IOBUSY reads 0.
        /// </summary>
        public byte IOUPDATE
        {
            set { _IOUPDATE.Set(value); }
        }
        public byte IOENABLE
        {
            set { _IOENABLE.Set(value); }
        }
        /// <summary>
        /// Read-only bit 1 of 208.
        /// </summary>
        public byte PLLSTATUS
        {
            get { return (byte)_PLLSTATUS.Get(); }
        }
        public byte REFENABLE
        {
            get { return (byte)_REFENABLE.Get(); }
            set { _REFENABLE.Set(value); }
        }
        /// <summary>
        /// MEMORYLOCK, DEMUXSTATUS (2 bits) and the lock bits that follow are all read-only fields
        /// of byte 209.
        /// </summary>
        public byte MEMORYLOCK
        {
            get { return (byte)_MEMORYLOCK.Get(); }
        }
        public byte DEMUXSTATUS
        {
            get { return (byte)_DEMUXSTATUS.Get(); }
        }
        public byte BTRIGLOCK
        {
            get { return (byte)_BTRIGLOCK.Get(); }
        }
        public byte BDATALOCK
        {
            get { return (byte)_BDATALOCK.Get(); }
        }
        public byte ATRIGLOCK
        {
            get { return (byte)_ATRIGLOCK.Get(); }
        }
        public byte ADATALOCK
        {
            get { return (byte)_ADATALOCK.Get(); }
        }
        /// <summary>
        /// Write-only; its mask 0x002 is the same bit of byte 209 that ADATALOCK reads.
        /// </summary>
        public byte SYNCAD
        {
            set { _SYNCAD.Set(value); }
        }
        public byte SYNCDEMUX
        {
            get { return (byte)_SYNCDEMUX.Get(); }
            set { _SYNCDEMUX.Set(value); }
        }
        /// <summary>
        /// These command and data registers at 210 and 211 are also handed to i2c_2.
        /// </summary>
        public byte SI2CCMD
        {
            get { return (byte)_SI2CCMD.Get(); }
            set { _SI2CCMD.Set(value); }
        }
        public byte SI2CDATA
        {
            get { return (byte)_SI2CDATA.Get(); }
            set { _SI2CDATA.Set(value); }
        }
        /// <summary>
        /// Write-only 24-bit value at offset 212. It waits for IOBUSY to read 0, writes the value,
        /// then sets PLLUPDATE. It returns right after that write and does not wait for busy again,
        /// unlike UpdateSerialIO.
        /// </summary>
        public uint PLLD
        {
            set { do { } while(IOBUSY == 1); _PLLD.Set(value); PLLUPDATE = 0x1; }
        }

        /// <summary>
        /// Byte 215 holds read-only fault bits in bits 7 to 5; TESTPWRFAULT, FANPWRFAULT and
        /// ENCPWRFAULT have getters only.
        /// </summary>
        public byte TESTPWRFAULT
        {
            get { return (byte)_TESTPWRFAULT.Get(); }
        }
        public byte FANPWRFAULT
        {
            get { return (byte)_FANPWRFAULT.Get(); }
        }
        public byte ENCPWRFAULT
        {
            get { return (byte)_ENCPWRFAULT.Get(); }
        }
        /// <summary>
        /// Bit 4 of byte 215. The setter ends with the waiting UpdateSerialIO, which the ENCHIDIR
        /// setter relies on when it writes this property.
        /// </summary>
        public byte ENCHIDIR2
        {
            get { return (byte)_ENCHIDIR2.Get(); }
            set { _ENCHIDIR2.Set(value); UpdateSerialIO(); }
        }
        public byte ENCLOWDIR2
        {
            get { return (byte)_ENCLOWDIR2.Get(); }
            set { _ENCLOWDIR2.Set(value); UpdateSerialIO(); }
        }
        /// <summary>
        /// The power, LED and clock setters use UpdateSerialIO_NoWait and return as soon as
        /// IOUPDATE is written. The other setters in this group wait for the update to finish. A
        /// caller that needs a NoWait change in effect has to wait for IOBUSY itself.
        /// </summary>
        public byte TESTPOWER
        {
            get { return (byte)_TESTPOWER.Get(); }
            set { _TESTPOWER.Set(value); UpdateSerialIO_NoWait(); }
        }
        public byte FANPOWER
        {
            get { return (byte)_FANPOWER.Get(); }
            set { _FANPOWER.Set(value); UpdateSerialIO_NoWait(); }
        }
        public byte ENCPOWER
        {
            get { return (byte)_ENCPOWER.Get(); }
            set { _ENCPOWER.Set(value); UpdateSerialIO_NoWait(); }
        }
        /// <summary>
        /// BUMP, INTERLEAVEW, CALIBRATE, INTERLEAVER and AMPDISABLE are bits 7, 3, 2, 1 and 0 of
        /// byte 216. Each setter runs the full UpdateSerialIO.
        /// </summary>
        public byte BUMP
        {
            get { return (byte)_BUMP.Get(); }
            set { _BUMP.Set(value); UpdateSerialIO(); }
        }
        public byte INTERLEAVEW
        {
            get { return (byte)_INTERLEAVEW.Get(); }
            set { _INTERLEAVEW.Set(value); UpdateSerialIO(); }
        }
        public byte CALIBRATE
        {
            get { return (byte)_CALIBRATE.Get(); }
            set { _CALIBRATE.Set(value); UpdateSerialIO(); }
        }
        public byte INTERLEAVER
        {
            get { return (byte)_INTERLEAVER.Get(); }
            set { _INTERLEAVER.Set(value); UpdateSerialIO(); }
        }
        public byte AMPDISABLE
        {
            get { return (byte)_AMPDISABLE.Get(); }
            set { _AMPDISABLE.Set(value); UpdateSerialIO(); }
        }
        /// <summary>
        /// Each LED is a 2-bit field of byte 217 (LED1 in bits 6 and 7, down to LED4 in bits 0 and
        /// 1), so only enum values 0 to 3 fit. The getter casts the field back to LedColors.
        /// </summary>
        public LedColors LED1
        {
            get { return (LedColors)(byte)_LED1.Get(); }
            set { _LED1.Set((byte)value); UpdateSerialIO_NoWait(); }
        }
        public LedColors LED2
        {
            get { return (LedColors)(byte)_LED2.Get(); }
            set { _LED2.Set((byte)value); UpdateSerialIO_NoWait(); }
        }
        public LedColors LED3
        {
            get { return (LedColors)(byte)_LED3.Get(); }
            set { _LED3.Set((byte)value); UpdateSerialIO_NoWait(); }
        }
        public LedColors LED4
        {
            get { return (LedColors)(byte)_LED4.Get(); }
            set { _LED4.Set((byte)value); UpdateSerialIO_NoWait(); }
        }
        /// <summary>
        /// BNC50OHMS and BNCOUTPUT are bits 5 and 4 of byte 218, and USER_WP and EEPRE are bits 1
        /// and 0 of the same byte. All four wait for the update.
        /// </summary>
        public byte BNC50OHMS
        {
            get { return (byte)_BNC50OHMS.Get(); }
            set { _BNC50OHMS.Set(value); UpdateSerialIO(); }
        }
        public byte BNCOUTPUT
        {
            get { return (byte)_BNCOUTPUT.Get(); }
            set { _BNCOUTPUT.Set(value); UpdateSerialIO(); }
        }
        public byte USER_WP
        {
            get { return (byte)_USER_WP.Get(); }
            set { _USER_WP.Set(value); UpdateSerialIO(); }
        }
        public byte EEPRE
        {
            get { return (byte)_EEPRE.Get(); }
            set { _EEPRE.Set(value); UpdateSerialIO(); }
        }
        /// <summary>
        /// Bits of byte 219. CLOCK50OHMS, CLOCKMODE, ADCLOCKEN and DIVSEL use the non-waiting
        /// update, while PLLCHIPENABLE waits.
        /// </summary>
        public byte CLOCK50OHMS
        {
            get { return (byte)_CLOCK50OHMS.Get(); }
            set { _CLOCK50OHMS.Set(value); UpdateSerialIO_NoWait(); }
        }
        /// <summary>
        /// 2-bit field (mask 0x018), values 0 to 3.
        /// </summary>
        public byte CLOCKMODE
        {
            get { return (byte)_CLOCKMODE.Get(); }
            set { _CLOCKMODE.Set(value); UpdateSerialIO_NoWait(); }
        }
        public byte ADCLOCKEN
        {
            get { return (byte)_ADCLOCKEN.Get(); }
            set { _ADCLOCKEN.Set(value); UpdateSerialIO_NoWait(); }
        }
        public byte DIVSEL
        {
            get { return (byte)_DIVSEL.Get(); }
            set { _DIVSEL.Set(value); UpdateSerialIO_NoWait(); }
        }
        public byte PLLCHIPENABLE
        {
            get { return (byte)_PLLCHIPENABLE.Get(); }
            set { _PLLCHIPENABLE.Set(value); UpdateSerialIO(); }
        }
        /// <summary>
        /// 16-bit delays at 220 (A) and 222 (B); each write triggers a full waiting update.
        /// </summary>
        public ushort IODELAYA
        {
            get { return (ushort)_IODELAYA.Get(); }
            set { _IODELAYA.Set(value); UpdateSerialIO(); }
        }
        public ushort IODELAYB
        {
            get { return (ushort)_IODELAYB.Get(); }
            set { _IODELAYB.Set(value); UpdateSerialIO(); }
        }
        /// <summary>
        /// MI2C_DATA and MI2C_CLOCK are read-only bits 3 and 2 of offset 244; the direction bits
        /// below them can be written.
        /// </summary>
        public byte MI2C_DATA
        {
            get { return (byte)_MI2C_DATA.Get(); }
        }
        public byte MI2C_CLOCK
        {
            get { return (byte)_MI2C_CLOCK.Get(); }
        }
        public byte MI2C_DATA_DR
        {
            get { return (byte)_MI2C_DATA_DR.Get(); }
            set { _MI2C_DATA_DR.Set(value); }
        }
        public byte MI2C_CLOCK_DR
        {
            get { return (byte)_MI2C_CLOCK_DR.Get(); }
            set { _MI2C_CLOCK_DR.Set(value); }
        }
        /// <summary>
        /// Bits 3 to 0 of the power control byte at 248, each readable and writable on its own.
        /// </summary>
        public byte PCR_MRESET
        {
            get { return (byte)_PCR_MRESET.Get(); }
            set { _PCR_MRESET.Set(value); }
        }
        public byte PCR_INTEN
        {
            get { return (byte)_PCR_INTEN.Get(); }
            set { _PCR_INTEN.Set(value); }
        }
        public byte PCR_OVERTEMP
        {
            get { return (byte)_PCR_OVERTEMP.Get(); }
            set { _PCR_OVERTEMP.Set(value); }
        }
        public byte PCR_POWERON
        {
            get { return (byte)_PCR_POWERON.Get(); }
            set { _PCR_POWERON.Set(value); }
        }
        /// <summary>
        /// Whole byte at 252. ProgramFPGA reads it and compares bits 3, 2 and 0 against the
        /// expected states.
        /// </summary>
        public byte FCC
        {
            get { return (byte)_FCC.Get(); }
            set { _FCC.Set(value); }
        }
        /// <summary>
        /// FCCDONE, FCCSTATUS and FCCREADY are read-only.
        /// </summary>
        public byte FCCDONE
        {
            get { return (byte)_FCCDONE.Get(); }
        }
        public byte FCCSTATUS
        {
            get { return (byte)_FCCSTATUS.Get(); }
        }
        public byte FCCREADY
        {
            get { return (byte)_FCCREADY.Get(); }
        }
        /// <summary>
        /// Both accessors pause with a TimeSpan of 500 ticks, or 50 microseconds. Thread.Sleep
        /// converts a TimeSpan to whole milliseconds by truncation, so this is Sleep(0), which
        /// gives up the rest of the time slice. The getter pauses before reading and the setter
        /// after writing.
        /// </summary>
        public byte FCCCONF
        {
            get { System.TimeSpan ts = new System.TimeSpan(500); Thread.Sleep(ts); return (byte)_FCCCONF.Get(); }
            set { _FCCCONF.Set(value); System.TimeSpan ts = new System.TimeSpan(500); Thread.Sleep(ts); }
        }
        /// <summary>
        /// Byte port written once per bitstream byte by ProgramFPGA.
        /// </summary>
        public byte FCCDATA
        {
            get { return (byte)_FCCDATA.Get(); }
            set { _FCCDATA.Set(value); }
        }
		#endregion


        /// <summary>
        /// Spins on IOBUSY (bit 7 of 208) until it reads 0, then writes 1 to IOUPDATE (bit 4 of the
        /// same byte). It returns without waiting for the update to complete. The loop polls
        /// through the property with no delay or timeout.
        /// </summary>
        private void UpdateSerialIO_NoWait()
        {
            do { } while(IOBUSY == 1);//wait until it's not busy
            IOUPDATE = 0x1;
        }
        /// <summary>
        /// Same as UpdateSerialIO_NoWait, plus a second poll of IOBUSY after the update bit is
        /// written. It returns only once busy reads 0 again.
        /// </summary>
        private void UpdateSerialIO()
        {
            do { } while(IOBUSY == 1);//wait until it's not busy
            IOUPDATE = 0x1;
            do { } while(IOBUSY == 1);//wait until update is finished
        }
        /// <summary>
        /// Loads the bitstream by default; the two-argument overload with LoadRBF false skips
        /// ProgramFPGA.
        /// </summary>
        public FPGA_8XG(long BoardNumber) : this(BoardNumber, true) { }

        /// <summary>
        /// The order is fixed. P must exist before SetDMADesc and before the registers are built on
        /// it. SetupRegisters must run before ProgramFPGA, which reads the FCC registers, and
        /// before the I2C helpers, which receive register objects and would otherwise get null
        /// fields.
        /// </summary>
        public FPGA_8XG(long BoardNumber, bool LoadRBF) : base(BoardNumber, LoadRBF)
        {
            // P comes from the base constructor, which runs before this body. The descriptor value
            // is passed to it as is.
            P.SetDMADesc(393815);
            // A virtual call from the constructor: a subclass override runs before that subclass's
            // own constructor body. It can rely only on field initializers and the base
            // constructors.
            SetupRegisters();
            // A failed load throws exFPGALoadFailed out of the constructor, so no instance is
            // returned and the I2C helpers are never created.
            if(LoadRBF)
                ProgramFPGA();
            // i2c_1 gets null where i2c_2 gets the IOBUSY register; i2c_3 gets the single-bit
            // lines at offset 244 instead of a command/data pair.
            i2c_1 = new I2C_8XG(_I2CCMD, _I2CDATA, null);
            i2c_2 = new I2C_8XG(_SI2CCMD, _SI2CDATA, _IOBUSY);
            i2c_3 = new I2C_Memory(_MI2C_DATA, _MI2C_CLOCK_DR, _MI2C_DATA_DR);
        }

        /// <summary>
        /// Delays by reading FCCCONF x times; each read carries that getter's pause. When x is 0 or
        /// negative, the loop body never runs and the method returns at once.
        /// </summary>
        private void IODelay(int x)
        {
            for (int i = 0; i < x; i++)
            {
                byte conf = this.FCCCONF;
            }
        }

        /// <summary>
        /// Loads the bitstream from GetRBFArray through the FCC registers. It clears CONF and
        /// checks the idle state, sets CONF and waits, writes the array byte by byte with a state
        /// check before each byte, and finally checks the done state. Any unexpected state throws
        /// exFPGALoadFailed at that point, with no retry.
        /// </summary>
        protected void ProgramFPGA()
        {
            // Only bits 3, 2 and 0 of FCC are compared (DONE, STATUS and CONF in SetupRegisters),
            // so READY in bit 1 is ignored. The expected values are 0x00 before loading, 0x05
            // while loading (STATUS and CONF set, DONE clear) and 0x0D once done.
            byte mask_bits = 0x0d;
            byte done_bits = 0x00;
            byte ready_bits = (0x01 << 2) | (0x01 << 0);
            byte done_ready_bits = (0x01 << 3) | (0x01 << 2) | (0x01 << 0);
            // The array is fetched before any register access, so a failure inside GetRBFArray
            // happens before CONF is touched.
            byte[] tempRBF = GetRBFArray();
            // 100 ticks is 10 microseconds, which Thread.Sleep truncates to 0 milliseconds.
            TimeSpan duration = new TimeSpan(100);
            // This goes through the FCCCONF setter, which adds its own short pause after the
            // write.
            FCCCONF = 0x00;
            Thread.Sleep(duration);
            // Example: a reading of 0x02 (READY only) masks to 0x00 and passes, while 0x01 masks
            // to 0x01 and throws.
            if((FCC & mask_bits) != done_bits)
                throw new exFPGALoadFailed("FPGA Load Failed to Start.");
            // Setting CONF is what the loading checks below expect to see as bit 0 of FCC.
            FCCCONF = 0x01;
            // 80000 ticks is 8 milliseconds, the longest pause in this method, taken before the
            // first byte is written.
            TimeSpan time = new TimeSpan(80000);
            Thread.Sleep(time);
            // The loop writes every byte of the array returned by GetRBFArray. With an empty array
            // the loop does not run and only the final state check decides success.
            for (int i = 0; i < tempRBF.Length; i++)
            {
                // Checked before every byte, including the first. Example: 0x07 masks to 0x05 and
                // passes, while 0x04 masks to 0x04 and throws.
                if((FCC & mask_bits) != ready_bits)
                    throw new exFPGALoadFailed("FPGA Load Failed during Loading.");
                FCCDATA = tempRBF[i];
            }
            // Gives about a millisecond after the last byte before DONE is checked.
            Thread.Sleep(1);
            // All three compared bits must now be set: 0x0F masks to 0x0D and passes, while 0x05
            // throws.
            if((FCC & mask_bits) != done_ready_bits)
                throw new exFPGALoadFailed("FPGA Load Failed to Finish.");
            // 8000 ticks is 0.8 milliseconds, truncated by Thread.Sleep to 0.
            Thread.Sleep(new TimeSpan(8000));
        }

        #region support code
        /// <summary>
        /// Creates every register object on P. The whole-register classes take only an offset;
        /// TRegister takes an offset, a size, a mask and a shift. Each shift here equals the lowest
        /// set bit of its mask, for example 0x0C0 with 6 and 0x018 with 3. An override must create
        /// every field that a property or the constructor uses, including the FCC, I2C and MI2C
        /// objects.
        /// </summary>
        protected virtual void SetupRegisters()
        {
            _MCR = new TRegByte(P, 0);
            _INTPMODE = new TRegister(P, 0, eREG_SIZE.RBW_BYTE, 0x0C0, 6);
            _FIFOCLR = new TRegister(P, 0, eREG_SIZE.RBW_BYTE, 0x010, 4);
            _GENABLE = new TRegister(P, 0, eREG_SIZE.RBW_BYTE, 0x004, 2);
            _PDENABLE = new TRegister(P, 0, eREG_SIZE.RBW_BYTE, 0x002, 1);
            _PDADDCLR = new TRegister(P, 0, eREG_SIZE.RBW_BYTE, 0x001, 0);

            _FEMPTY = new TRegister(P, 1, eREG_SIZE.RBW_BYTE, 0x080, 7);
            _FAEMPTY = new TRegister(P, 1, eREG_SIZE.RBW_BYTE, 0x040, 6);
            _FOVERRUN = new TRegister(P, 1, eREG_SIZE.RBW_BYTE, 0x020, 5);
            _OFEMPTY = new TRegister(P, 1, eREG_SIZE.RBW_BYTE, 0x010, 4);
            _OFFULL = new TRegister(P, 1, eREG_SIZE.RBW_BYTE, 0x008, 3);

            // The WDG and PD registers below are built on the same offsets 4, 8 and 12.
            _NGPR = new TRegByte(P, 3);
            _WDGOFF = new TRegLong(P, 4);
            _WDGLEN = new TRegLong(P, 8);
            _WDGNA = new TRegByte(P, 12);
            _PDOFF = new TRegLong(P, 4);
            _PDGLEN = new TRegLong(P, 8);
            _PDTHRES = new TRegWord(P, 12);
            _PDCHAN = new TRegister(P, 14, eREG_SIZE.RBW_BYTE, 0x010, 4);
            _PDMODEEN = new TRegister(P, 14, eREG_SIZE.RBW_BYTE, 0x002, 1);
            _PDMODEABS = new TRegister(P, 14, eREG_SIZE.RBW_BYTE, 0x001, 0);
            _PDTRANS = new TRegByte(P, 15);
            _PDGATENUM = new TRegByte(P, 15);

            // Mask 0x07 makes RSSEL 3 bits wide, so banks 0 to 7 can be selected; the accessors
            // use 0 to 3 and 6.
            _RSSEL = new TRegister(P, 16, eREG_SIZE.RBW_BYTE, 0x07, 0);
            _GPRS1 = new TRegister(P, 17, eREG_SIZE.RBW_BYTE, 0x070, 4);
            _GPRS0 = new TRegister(P, 17, eREG_SIZE.RBW_BYTE, 0x007, 0);
            _GPRS3 = new TRegister(P, 18, eREG_SIZE.RBW_BYTE, 0x070, 4);
            _GPRS2 = new TRegister(P, 18, eREG_SIZE.RBW_BYTE, 0x007, 0);
            _GPRS5 = new TRegister(P, 19, eREG_SIZE.RBW_BYTE, 0x070, 4);
            _GPRS4 = new TRegister(P, 19, eREG_SIZE.RBW_BYTE, 0x007, 0);

            // Follower registers shared by all banks; the bank comes from RSSEL.
            _FOLOFF = new TRegLong(P, 20);
            _FOLLEN = new TRegLong(P, 24);
            _FOLTHRES = new TRegWord(P, 28);
            _FOLMODEA = new TRegister(P, 30, eREG_SIZE.RBW_BYTE, 0x080, 7);
            _FOLMODEPT = new TRegister(P, 30, eREG_SIZE.RBW_BYTE, 0x040, 6);
            _FOLCHAN = new TRegister(P, 30, eREG_SIZE.RBW_BYTE, 0x010, 4);
            _FOLREF = new TRegister(P, 30, eREG_SIZE.RBW_BYTE, 0x001, 0);
            // Offset 20 again, as a 16-bit view for bank 6.
            _FOLNEGOFF = new TRegWord(P, 20);

            _ENCMODE = new TRegByte(P, 32);
            // ENCSLSTART, ENCCLRCNT and ENCREAD are bits 7, 6 and 5 of byte 32, which ENCMODE also
            // covers in full.
            _ENCSLSTART = new TRegister(P, 32, eREG_SIZE.RBW_BYTE, 0x080, 7);
            _ENCCLRCNT = new TRegister(P, 32, eREG_SIZE.RBW_BYTE, 0x040, 6);
            _ENCREAD = new TRegister(P, 32, eREG_SIZE.RBW_BYTE, 0x020, 5);
            _ENCDIR = new TRegister(P, 32, eREG_SIZE.RBW_BYTE, 0x010, 4);
            _ENCDIRPOL = new TRegister(P, 32, eREG_SIZE.RBW_BYTE, 0x008, 3);
            _ENCTRIGEN = new TRegister(P, 32, eREG_SIZE.RBW_BYTE, 0x004, 2);
            _ENCZEROEDGE = new TRegister(P, 32, eREG_SIZE.RBW_BYTE, 0x002, 1);
            _ENCZEROCE = new TRegister(P, 32, eREG_SIZE.RBW_BYTE, 0x001, 0);
            _ENCICR = new TRegByte(P, 33);
            _ENCCWMODE = new TRegister(P, 33, eREG_SIZE.RBW_BYTE, 0x020, 5);
            // Mask 0x018 with shift 3 makes ENCSELECT 2 bits wide.
            _ENCSELECT = new TRegister(P, 33, eREG_SIZE.RBW_BYTE, 0x018, 3);
            _ENCSDMODE = new TRegister(P, 33, eREG_SIZE.RBW_BYTE, 0x004, 2);
            _ENCINC = new TRegWord(P, 34);
            _ENCLLP = new TRegLong(P, 36);
            _ENCULP = new TRegLong(P, 40);
            _ENCCP = new TRegLong(P, 44);
            _ENCTRIGCOUNT = new TRegWord(P, 48);
            // ENCHIDIR and ENCLOWDIR are bits 2 and 0 of byte 50; their serial-IO copies are in
            // byte 215.
            _ENCHIDIR = new TRegister(P, 50, eREG_SIZE.RBW_BYTE, 0x004, 2);
            _ENCLOWDIR = new TRegister(P, 50, eREG_SIZE.RBW_BYTE, 0x001, 0);
            _ENCDATA = new TRegWord(P, 52);

            _DATA = new TRegLong(P, 64);
            _TRIGCNT = new TRegLong(P, 104);
            _TIMER = new TRegLong(P, 108);
            _MAXDMATFERCNT = new TRegLong(P, 112);
            _TRANSFERCNT = new TRegLong(P, 120);
            _FPGAVERSION = new TRegLong(P, 124);

            _ACR = new TRegByte(P, 128);
            _WDEC = new TRegister(P, 128, eREG_SIZE.RBW_BYTE, 0x0C0, 6);
            _PPPRE = new TRegister(P, 128, eREG_SIZE.RBW_BYTE, 0x020, 5);
            _GENCLR = new TRegister(P, 128, eREG_SIZE.RBW_BYTE, 0x010, 4);
            _DMAABORT = new TRegister(P, 128, eREG_SIZE.RBW_BYTE, 0x008, 3);
            _AENABLE = new TRegister(P, 128, eREG_SIZE.RBW_BYTE, 0x004, 2);
            _PCIBUSSPEED = new TRegister(P, 128, eREG_SIZE.RBW_BYTE, 0x001, 0);

            _AMR = new TRegByte(P, 129);
            _AOFOVERFLOW = new TRegister(P, 129, eREG_SIZE.RBW_BYTE, 0x080, 7);
            _AOFEMPTY = new TRegister(P, 129, eREG_SIZE.RBW_BYTE, 0x040, 6);
            // Mask 0x03C with shift 2 makes ACS 4 bits wide.
            _ACS = new TRegister(P, 129, eREG_SIZE.RBW_BYTE, 0x03C, 2);
            _PRETRIGGER = new TRegister(P, 129, eREG_SIZE.RBW_BYTE, 0x001, 0);
            _FPOSTDELAY = new TRegWord(P, 130);
            _CPOSTDELAY = new TRegLong(P, 132);
            _CACQLEN = new TRegLong(P, 136);
            _ACQLEN = new TRegLong(P, 140);
            _NUMWF = new TRegLong(P, 144);
            _ATC = new TRegByte(P, 148);
            _SWTRIG = new TRegister(P, 148, eREG_SIZE.RBW_BYTE, 0x080, 7);
            _ACQMODE = new TRegister(P, 148, eREG_SIZE.RBW_BYTE, 0x070, 4);
            _TRIGPOL = new TRegister(P, 148, eREG_SIZE.RBW_BYTE, 0x008, 3);
            _TRIGSRC = new TRegister(P, 148, eREG_SIZE.RBW_BYTE, 0x007, 0);
            _BNCCON = new TRegByte(P, 149);
            _SYNCTRIG = new TRegister(P, 149, eREG_SIZE.RBW_BYTE, 0x0C0, 6);
            _BNCOUT = new TRegister(P, 149, eREG_SIZE.RBW_BYTE, 0x030, 4);
            _BNCPOL = new TRegister(P, 149, eREG_SIZE.RBW_BYTE, 0x008, 3);
            _BNCSRC = new TRegister(P, 149, eREG_SIZE.RBW_BYTE, 0x007, 0);
            _SMCCON = new TRegByte(P, 150);
            _SMCOUT = new TRegister(P, 150, eREG_SIZE.RBW_BYTE, 0x030, 4);
            _SMCPOL = new TRegister(P, 150, eREG_SIZE.RBW_BYTE, 0x008, 3);
            _SMCSRC = new TRegister(P, 150, eREG_SIZE.RBW_BYTE, 0x007, 0);
            _SAMPLERATE = new TRegByte(P, 151);

            _MEMORY = new TRegByte(P, 152);
            _MEMORYEN = new TRegister(P, 152, eREG_SIZE.RBW_BYTE, 0x080, 7);
            _MEMORYREADY = new TRegister(P, 152, eREG_SIZE.RBW_BYTE, 0x040, 6);
            _MEMORYHIGH = new TRegister(P, 152, eREG_SIZE.RBW_BYTE, 0x030, 4);
            _MEMORYSIZE = new TRegister(P, 152, eREG_SIZE.RBW_BYTE, 0x007, 0);
            _A_OFFSET = new TRegister(P, 153, eREG_SIZE.RBW_BYTE, 0x03F, 0);
            _B_OFFSET = new TRegister(P, 154, eREG_SIZE.RBW_BYTE, 0x03F, 0);

            _MTHOLDOFF = new TRegLong(P, 160);
            _MTCNT = new TRegByte(P, 164);
            _INTCNT = new TRegWord(P, 168);
            _INTFLAG = new TRegByte(P, 170);
            _INTPENDING = new TRegister(P, 170, eREG_SIZE.RBW_BYTE, 0x080, 7);
            _INTENABLE = new TRegister(P, 170, eREG_SIZE.RBW_BYTE, 0x001, 0);

            _I2CCMD = new TRegByte(P, 172);
            _I2CDATA = new TRegByte(P, 173);
            _TDCDATA = new TRegByte(P, 188);
            _TDCCMD = new TRegByte(P, 189);
            _PCBREV = new TRegByte(P, 191);

            // Each gain byte holds a busy flag in bit 7 and a 5-bit gain in bits 0 to 4.
            _AGAIN_BUSY = new TRegister(P, 192, eREG_SIZE.RBW_BYTE, 0x080, 7);
            _AGAIN = new TRegister(P, 192, eREG_SIZE.RBW_BYTE, 0x01F, 0);
            _BGAIN_BUSY = new TRegister(P, 193, eREG_SIZE.RBW_BYTE, 0x080, 7);
            _BGAIN = new TRegister(P, 193, eREG_SIZE.RBW_BYTE, 0x01F, 0);
            _IOCR = new TRegByte(P, 208);
            _IOBUSY = new TRegister(P, 208, eREG_SIZE.RBW_BYTE, 0x080, 7);
            _SI2CBUSY = new TRegister(P, 208, eREG_SIZE.RBW_BYTE, 0x040, 6);
            _PLLUPDATE = new TRegister(P, 208, eREG_SIZE.RBW_BYTE, 0x020, 5);
            _IOUPDATE = new TRegister(P, 208, eREG_SIZE.RBW_BYTE, 0x010, 4);
            _IOENABLE = new TRegister(P, 208, eREG_SIZE.RBW_BYTE, 0x004, 2);
            _PLLSTATUS = new TRegister(P, 208, eREG_SIZE.RBW_BYTE, 0x002, 1);
            _REFENABLE = new TRegister(P, 208, eREG_SIZE.RBW_BYTE, 0x001, 0);
            _DEMUX = new TRegByte(P, 209);
            _MEMORYLOCK = new TRegister(P, 209, eREG_SIZE.RBW_BYTE, 0x080, 7);
            _DEMUXSTATUS = new TRegister(P, 209, eREG_SIZE.RBW_BYTE, 0x060, 5);
            _BTRIGLOCK = new TRegister(P, 209, eREG_SIZE.RBW_BYTE, 0x010, 4);
            _BDATALOCK = new TRegister(P, 209, eREG_SIZE.RBW_BYTE, 0x008, 3);
            _ATRIGLOCK = new TRegister(P, 209, eREG_SIZE.RBW_BYTE, 0x004, 2);
            _ADATALOCK = new TRegister(P, 209, eREG_SIZE.RBW_BYTE, 0x002, 1);
            _SYNCAD = new TRegister(P, 209, eREG_SIZE.RBW_BYTE, 0x002, 1);
            _SYNCDEMUX = new TRegister(P, 209, eREG_SIZE.RBW_BYTE, 0x001, 0);
            _SI2CCMD = new TRegByte(P, 210);
            _SI2CDATA = new TRegByte(P, 211);
            // 3-byte register covering offsets 212 to 214; the serial-IO bytes start right after
            // it at 215.
            _PLLD = new TReg3Byte(P, 212);

            // SERIAL IO
            _IOPOWER = new TRegByte(P, 215);
            // Byte 215 holds fault inputs in bits 7 to 5 and writable control bits in bits 4 to 0.
            _TESTPWRFAULT = new TRegister(P, 215, eREG_SIZE.RBW_BYTE, 0x080, 7);
            _FANPWRFAULT = new TRegister(P, 215, eREG_SIZE.RBW_BYTE, 0x040, 6);
            _ENCPWRFAULT = new TRegister(P, 215, eREG_SIZE.RBW_BYTE, 0x020, 5);
            _ENCHIDIR2 = new TRegister(P, 215, eREG_SIZE.RBW_BYTE, 0x010, 4);
            _ENCLOWDIR2 = new TRegister(P, 215, eREG_SIZE.RBW_BYTE, 0x008, 3);
            _TESTPOWER = new TRegister(P, 215, eREG_SIZE.RBW_BYTE, 0x004, 2);
            _FANPOWER = new TRegister(P, 215, eREG_SIZE.RBW_BYTE, 0x002, 1);
            _ENCPOWER = new TRegister(P, 215, eREG_SIZE.RBW_BYTE, 0x001, 0);
            _IOANALOG = new TRegByte(P, 216);
            _BUMP = new TRegister(P, 216, eREG_SIZE.RBW_BYTE, 0x080, 7);
            _INTERLEAVEW = new TRegister(P, 216, eREG_SIZE.RBW_BYTE, 0x008, 3);
            _CALIBRATE = new TRegister(P, 216, eREG_SIZE.RBW_BYTE, 0x004, 2);
            _INTERLEAVER = new TRegister(P, 216, eREG_SIZE.RBW_BYTE, 0x002, 1);
            _AMPDISABLE = new TRegister(P, 216, eREG_SIZE.RBW_BYTE, 0x001, 0);
            // Four 2-bit LED fields fill byte 217 with no bits left over.
            _LED1 = new TRegister(P, 217, eREG_SIZE.RBW_BYTE, 0x0C0, 6);
            _LED2 = new TRegister(P, 217, eREG_SIZE.RBW_BYTE, 0x030, 4);
            _LED3 = new TRegister(P, 217, eREG_SIZE.RBW_BYTE, 0x00C, 2);
            _LED4 = new TRegister(P, 217, eREG_SIZE.RBW_BYTE, 0x003, 0);
            _IOBNC_EEPROM = new TRegByte(P, 218);
            _BNC50OHMS = new TRegister(P, 218, eREG_SIZE.RBW_BYTE, 0x020, 5);
            _BNCOUTPUT = new TRegister(P, 218, eREG_SIZE.RBW_BYTE, 0x010, 4);
            _USER_WP = new TRegister(P, 218, eREG_SIZE.RBW_BYTE, 0x002, 1);
            _EEPRE = new TRegister(P, 218, eREG_SIZE.RBW_BYTE, 0x001, 0);
            _IOCLOCK = new TRegByte(P, 219);
            _CLOCK50OHMS = new TRegister(P, 219, eREG_SIZE.RBW_BYTE, 0x020, 5);
            _CLOCKMODE = new TRegister(P, 219, eREG_SIZE.RBW_BYTE, 0x018, 3);
            _ADCLOCKEN = new TRegister(P, 219, eREG_SIZE.RBW_BYTE, 0x004, 2);
            _DIVSEL = new TRegister(P, 219, eREG_SIZE.RBW_BYTE, 0x002, 1);
            _PLLCHIPENABLE = new TRegister(P, 219, eREG_SIZE.RBW_BYTE, 0x001, 0);
            // Two 16-bit registers at 220 and 222, the last of the serial-IO range.
            _IODELAYA = new TRegWord(P, 220);
            _IODELAYB = new TRegWord(P, 222);

            // Memory I2C
            _MI2C = new TRegByte(P, 244);
            // The four low bits of offset 244 used by i2c_3.
            _MI2C_DATA = new TRegister(P, 244, eREG_SIZE.RBW_BYTE, 0x008, 3);
            _MI2C_CLOCK = new TRegister(P, 244, eREG_SIZE.RBW_BYTE, 0x004, 2);
            _MI2C_DATA_DR = new TRegister(P, 244, eREG_SIZE.RBW_BYTE, 0x002, 1);
            _MI2C_CLOCK_DR = new TRegister(P, 244, eREG_SIZE.RBW_BYTE, 0x001, 0);

            // Power Control Register
            _PCR = new TRegByte(P, 248);
            _PCR_MRESET = new TRegister(P, 248, eREG_SIZE.RBW_BYTE, 0x008, 3);
            _PCR_INTEN = new TRegister(P, 248, eREG_SIZE.RBW_BYTE, 0x004, 2);
            _PCR_OVERTEMP = new TRegister(P, 248, eREG_SIZE.RBW_BYTE, 0x002, 1);
            _PCR_POWERON = new TRegister(P, 248, eREG_SIZE.RBW_BYTE, 0x001, 0);

            // FCC is the whole byte at 252, with its four low bits as separate fields.
            _FCC = new TRegByte(P, 252);
            _FCCDONE = new TRegister(P, 252, eREG_SIZE.RBW_BYTE, 0x008, 3);
            _FCCSTATUS = new TRegister(P, 252, eREG_SIZE.RBW_BYTE, 0x004, 2);
            _FCCREADY = new TRegister(P, 252, eREG_SIZE.RBW_BYTE, 0x002, 1);
            _FCCCONF = new TRegister(P, 252, eREG_SIZE.RBW_BYTE, 0x001, 0);
            _FCCDATA = new TRegByte(P, 0);
        }
        #endregion
    }
}
