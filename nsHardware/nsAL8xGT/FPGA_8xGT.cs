/*
 * Wraps the register map of an AL8xGT board's FPGA as typed properties, and loads the FPGA
 * configuration image at construction. The constructor checks the device ID and builds the
 * register handles in SetupRegisters. It then picks a board style from the subsystem ID and
 * streams the matching RBF image through ProgramFPGA, which gets the bytes from GetRBFArray. Each
 * property forwards to a TRegister handle that names a byte offset and, for bit fields, a mask and
 * shift. Many handles share one byte, and the FOL properties write a bank number into RSSEL before
 * the shared access. Fields on the serial I/O bytes push each write out with an IOUPDATE pulse.
 */
namespace nsNorriRix.nsHardware.nsAL8xGT
{
    using nsNorriRix.nsHardware.SupportHW;
    using nsNorriRix.nsHardware.nsAL8XG;
    using System;
    using System.IO;
    using System.Reflection;
    using System.Threading;

    #region FPGA Class Implementation

    /// <summary>
    /// FPGA wrapper for the AL8xGT. Construction throws unless DeviceID is 0x20F7, and it also
    /// throws for the D1000 board style. Otherwise it programs the FPGA for the D500 style, or for
    /// the zero-valued style when LoadRBF is true.
    /// </summary>
    [Serializable()]
    public class FPGA_8xGT : Base_FPGA
    {
        #region Enumeration Definitions
        /// <summary>
        /// This enumeration identifies which FPGA load should 
        /// be performed.
        /// </summary>
        public enum eFPGAOptions : int
        {
            /// <summary>
            /// All 8GT boards can be Base1_0Gig boards. This host 
            /// RBF file sets the board to it's default mode.
            /// </summary>
            Base1_0Gig = 0,
            /// <summary>
            /// This host RBF file is loaded on 8G boards that have
            /// an extended rate board installed. It will sets the 
            /// board for a 1.5GHz sample clock, if programed to do
            /// so.
            /// </summary>
            Base1_5Gig,
            /// <summary>
            /// This is valid only for dual channel boards. It
            /// identifies that the host sample rate is 500MHz.
            /// </summary>
            Base0_5Gig
        }
        #endregion

        #region Protected Property Variables
        /// <summary>
        /// Register handles. Every property dereferences one of these, so nothing works until
        /// SetupRegisters has run from the constructor. Many of them point at the same byte offset
        /// with different masks.
        /// </summary>
        protected TRegister _MCR;
        protected TRegister _INTPMODE;
        protected TRegister _FIFOCLR;
        protected TRegister _GENABLE;
        protected TRegister _PDENABLE;
        protected TRegister _PDADDCLR;
        protected TRegister _FEMPTY;
        protected TRegister _FAEMPTY;
        protected TRegister _FOVERRUN;
        protected TRegister _OFEMPTY;
        protected TRegister _OFFULL;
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
        /// Bank select for the FOL registers at offsets 20 to 30. The FOLn properties write 0 to 3
        /// here and FOLNEGOFF writes 6, each right before touching the shared offsets.
        /// </summary>
        protected TRegister _RSSEL;
        protected TRegister _GPRS1;
        protected TRegister _GPRS0;
        protected TRegister _GPRS3;
        protected TRegister _GPRS2;
        protected TRegister _GPRS5;
        protected TRegister _GPRS4;
        protected TRegister _FOLOFF;
        protected TRegister _FOLLEN;
        protected TRegister _FOLTHRES;
        protected TRegister _FOLMODEA;
        protected TRegister _FOLMODEPT;
        protected TRegister _FOLCHAN;
        protected TRegister _FOLREF;
        protected TRegister _FOLNEGOFF;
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
        protected TRegister _DATA;
        protected TRegister _OVERRUNCNT;
        protected TRegister _TRIGCNT;
        protected TRegister _TIMER;
        protected TRegister _MAXDMATFERCNT;
        protected TRegister _TRANSFERCNT;
        protected TRegister _FPGAVERSION;
        protected TRegister _ACR;
        protected TRegister _PPPRE;
        protected TRegister _GENCLR;
        protected TRegister _DMAABORT;
        protected TRegister _AENABLE;
        protected TRegister _PCIBUSSPEED;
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
        protected TRegister _NOGRAY;
        protected TRegister _NOTRIGPOS;
        protected TRegister _BNCOUT;
        protected TRegister _BNCPOL;
        protected TRegister _BNCSRC;
        protected TRegister _SMCCON;
        protected TRegister _NOFINETRIGPOS;
        protected TRegister _SMCOUT;
        protected TRegister _SMCPOL;
        protected TRegister _SMCSRC;
        protected TRegister _SAMPLERATE;
        protected TRegister _MEMORY;
        protected TRegister _MEMORYEN;
        protected TRegister _MEMORYREADY;
        protected TRegister _MEMORYHIGH;
        protected TRegister _MEMORYSIZE;
        protected TRegister _A_OFFSET;
        protected TRegister _B_OFFSET;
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
        protected TRegister _AGAIN_BUSY;
        protected TRegister _AGAIN;
        protected TRegister _BGAIN_BUSY;
        protected TRegister _BGAIN;
        protected TRegister _IOCR;
        protected TRegister _IOBUSY;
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
        protected TRegister _SYNCDEMUX;
        /// <summary>
        /// Three-byte register written only through the PLLD property, which waits on IOBUSY first
        /// and raises PLLUPDATE afterwards.
        /// </summary>
        protected TRegister _PLLD;
        protected TRegister _IOPOWER;
        protected TRegister _TESTPWRFAULT;
        protected TRegister _FANPWRFAULT;
        protected TRegister _ENCPWRFAULT;
        protected TRegister _ENCHIDIR2;
        protected TRegister _ENCLOWDIR2;
        protected TRegister _TESTPOWER;
        protected TRegister _ENCPOWER;
        protected TRegister _IOANALOG;
        protected TRegister _INTERLEAVEW;
        protected TRegister _CALIBRATE;
        protected TRegister _AMPDISABLE;
        protected TRegister _LED1;
        protected TRegister _LED2;
        protected TRegister _LED3;
        protected TRegister _LED4;
        protected TRegister _BNC50OHMS;
        protected TRegister _BNCOUTPUT;
        protected TRegister _USER_WP;
        protected TRegister _EEPRE;
        protected TRegister _IOCLOCK;
        protected TRegister _CLOCK50OHMS;
        protected TRegister _CLOCKMODE;
        protected TRegister _ADCLOCKEN;
        protected TRegister _PLLCHIPENABLE;
        protected TRegister _IODELAYA;
        protected TRegister _IODELAYB;
        protected TRegister _MI2C;
        protected TRegister _MI2C_DATA;
        protected TRegister _MI2C_CLOCK;
        protected TRegister _MI2C_DATA_DR;
        protected TRegister _MI2C_CLOCK_DR;
        protected TRegister _PCR;
        protected TRegister _PCR_MRESET;
        protected TRegister _PCR_INTEN;
        protected TRegister _PCR_OVERTEMP;
        protected TRegister _PCR_POWERON;
        protected TRegister _FCC;
        protected TRegister _FCCDONE;
        protected TRegister _FCCSTATUS;
        protected TRegister _FCCREADY;
        protected TRegister _FCCCONF;
        protected TRegister _FCCDATA;
        protected TRegister _WFULL;
        protected TRegister _RFULL;
        protected TRegister _TRIGGER_D0;
        protected TRegister _FREEZE;
        protected TRegister _RS;
        protected TRegister _ADPOWER;
        protected TRegister _CHANNEL_B;
        protected TRegister _SINGLE_CHAN;
        protected TRegister _WDEC;
        protected TRegister _SELECT_3G;
        protected TRegister _LOCK_1_5;
        protected TRegister _LOCK_1_0;
        protected TRegister _CALRUN;
        /// <summary>
        /// Unlike the other handles, _ADBUSY and _ADSERIAL are internal, so other types in the
        /// assembly can reach these two registers without going through the ADBUSY and ADSERIAL
        /// properties.
        /// </summary>
        internal TRegister _ADBUSY;
        protected TRegister _CALCOMMAND;
        protected TRegister _ADSYNC;
        internal TRegister _ADSERIAL;
        protected TRegister _PLLFLIP;
        protected TRegister _MEMPLLRST;
        protected TRegister _RXPLLRST;
        protected TRegister _PROFILE;
        protected TRegister _THRESHOLD;
        protected TRegister _TRIGWIDTH;
        protected TRegister _ARMCNT;
        #endregion

        #region Public Property Functions

        /// <summary> FPGA Master Control Register (MCR) </summary>
        public byte MCR
        {
            // Whole byte at offset 0. INTPMODE, FIFOCLR, GENABLE, PDENABLE and PDADDCLR are bit
            // fields of this same byte, so a write here replaces all of them at once. FCCDATA also
            // uses offset 0.
            get { return (byte)_MCR.Get(); }
            set { _MCR.Set(value); }
        }
        /// <summary> FPGA Interrupt Mode </summary>
        public byte INTPMODE
        {
            // Two-bit field in bits 6 and 7 of offset 0 (mask 0xC0), so values 0 to 3 fit.
            get { return (byte)_INTPMODE.Get(); }
            set { _INTPMODE.Set(value); }
        }
        /// <summary> FPGA FIFO Clear </summary>
        public byte FIFOCLR
        {
            get { return (byte)_FIFOCLR.Get(); }
            set { _FIFOCLR.Set(value); }
        }
        /// <summary> FPGA Generate Clear </summary>
        public byte GENABLE
        {
            get { return (byte)_GENABLE.Get(); }
            set { _GENABLE.Set(value); }
        }
        /// <summary> FPGA Auto Calculate PD </summary>
        public byte PDENABLE
        {
            get { return (byte)_PDENABLE.Get(); }
            set { _PDENABLE.Set(value); }
        }
        /// <summary> FPGA Auto Reset Address Counter </summary>
        public byte PDADDCLR
        {
            get { return (byte)_PDADDCLR.Get(); }
            set { _PDADDCLR.Set(value); }
        }
        /// <summary> FIFO Empty (read) </summary>
        public byte FEMPTY { get { return (byte)_FEMPTY.Get(); } }
        /// <summary> FIFO Almost Empty (read) </summary>
        public byte FAEMPTY { get { return (byte)_FAEMPTY.Get(); } }
        /// <summary> FIFO Overrun (read) </summary>
        public byte FOVERRUN
        {
            // Unlike the other status bits of offset 1, this one also has a setter, writing bit 5
            // of the same byte.
            get { return (byte)_FOVERRUN.Get(); }
            set { _FOVERRUN.Set(value); }
        }
        /// <summary> FIFO Empty (read) </summary>
        public byte OFEMPTY { get { return (byte)_OFEMPTY.Get(); } }
        /// <summary> FIFO Full (read) </summary>
        public byte OFFULL { get { return (byte)_OFFULL.Get(); } }
        /// <summary> Next General Processor Read </summary>
        public byte NGPR { get { return (byte)_NGPR.Get(); } }
        /// <summary> Computer Window Off Start Position </summary>
        public uint WDGOFF { get { return _WDGOFF.Get(); } set { _WDGOFF.Set(value); } }
        /// <summary> Computer Window Off Measurement Length </summary>
        public uint WDGLEN { get { return _WDGLEN.Get(); } set { _WDGLEN.Set(value); } }
        /// <summary> Computer Window Off Nth Average </summary>
        public uint WDGNA { get { return _WDGNA.Get(); } set { _WDGNA.Set(value); } }
        /// <summary> Processor Decomutator Offset. This register log2 of the size of the 
        /// FIFO buffer to offset each stage.  </summary>
        public uint PDOFF { get { return _PDOFF.Get(); } set { _PDOFF.Set(value); } }
        /// <summary> Processor Decomutator Group Length. This register holds the number of channels in new data format. </summary>
        public uint PDGLEN { get { return _PDGLEN.Get(); } set { _PDGLEN.Set(value); } }
        /// <summary> Processor Decommutation Threshold. The count of times a measurement rises above 
        /// or, as set by PDMODEABS falls below the threshold before the trigger is asserted. </summary>
        public ushort PDTHRES { get { return (ushort)_PDTHRES.Get(); } set { _PDTHRES.Set(value); } }
        /// <summary>
        /// Bit 1 of offset 14, the byte that also holds PDCHAN in bit 4 and PDMODEABS in bit 0.
        /// </summary>
        public byte PDMODEEN { get { return (byte)_PDMODEEN.Get(); } set { _PDMODEEN.Set(value); } }
        /// <summary>
        /// Bit 0 of offset 14. This is the PDMODEABS bit that the PDTHRES summary refers to when
        /// choosing between counting rises and counting falls.
        /// </summary>
        public byte PDMODEABS { get { return (byte)_PDMODEABS.Get(); } set { _PDMODEABS.Set(value); } }
        /// <summary> Processor Decommutation Channel. This registe selects which group to use 
        /// for measurement. </summary>
        public byte PDCHAN { get { return (byte)_PDCHAN.Get(); } set { _PDCHAN.Set(value); } }
        /// <summary> Processor Decommutation Transfer. This register selects
        /// to transfer the group that was measured only or every group. </summary>
        public byte PDTRANS { get { return (byte)_PDTRANS.Get(); } set { _PDTRANS.Set(value); } }
        /// <summary> Processor Decommutation Gate. This register sects the 
        /// trigger gating method. </summary>
        public byte PDGATENUM { get { return (byte)_PDGATENUM.Get(); } set { _PDGATENUM.Set(value); } }
        /// <summary> Not Used </summary>
        public byte GPRS0 { get { return (byte)_GPRS0.Get(); } set { _GPRS0.Set(value); } }
        /// <summary> Not Used </summary>
        public byte GPRS1 { get { return (byte)_GPRS1.Get(); } set { _GPRS1.Set(value); } }
        /// <summary> Not Used </summary>
        public byte GPRS2 { get { return (byte)_GPRS2.Get(); } set { _GPRS2.Set(value); } }
        /// <summary> Not Used </summary>
        public byte GPRS3 { get { return (byte)_GPRS3.Get(); } set { _GPRS3.Set(value); } }
        /// <summary> Not Used </summary>
        public byte GPRS4 { get { return (byte)_GPRS4.Get(); } set { _GPRS4.Set(value); } }
        /// <summary> Not Used </summary>
        public byte GPRS5 { get { return (byte)_GPRS5.Get(); } set { _GPRS5.Set(value); } }
        /// <summary> FOL #1 Starting Offset. </summary>
        public uint FOL1OFF
        {
            // Bank 0 is selected before every read or write because FOLOFF at offset 20 serves all
            // banks. Without the select, the access would reach whichever bank was selected last.
            get { _RSSEL.Set(0); return _FOLOFF.Get(); }
            set { _RSSEL.Set(0); _FOLOFF.Set(value); }
        }
        /// <summary> FOL #1 Measurement Length </summary>
        public uint FOL1LEN
        {
            get { _RSSEL.Set(0); return _FOLLEN.Get(); }
            set { _RSSEL.Set(0); _FOLLEN.Set(value); }
        }
        /// <summary> FOL #1 Threshold. Levels are about 0.35 meters per count </summary>
        public ushort FOL1THRES
        {
            get { _RSSEL.Set(0); return (ushort)_FOLTHRES.Get(); }
            set { _RSSEL.Set(0); _FOLTHRES.Set(value); }
        }
        /// <summary> FOL #1 Auto Reference </summary>
        public byte FOL1MODEA
        {
            get { _RSSEL.Set(0); return (byte)_FOLMODEA.Get(); }
            set { _RSSEL.Set(0); _FOLMODEA.Set(value); }
        }
        /// <summary> FOL #1 Mode Peak or Trough </summary>
        public byte FOL1MODEPT
        {
            get { _RSSEL.Set(0); return (byte)_FOLMODEPT.Get(); }
            set { _RSSEL.Set(0); _FOLMODEPT.Set(value); }
        }
        /// <summary> FOL #1 Channel A or B </summary>
        public byte FOL1CHAN
        {
            get { _RSSEL.Set(0); return (byte)_FOLCHAN.Get(); }
            set { _RSSEL.Set(0); _FOLCHAN.Set(value); }
        }
        /// <summary>
        /// The FOL #2 accessors mirror FOL #1 but select bank 1. FOL2 and FOL4 also expose FOLREF
        /// (bit 0 of offset 30), which the FOL1 and FOL3 sets do not.
        /// </summary>
        public uint FOL2OFF
        {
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
            set { _RSSEL.Set(1); _FOLTHRES.Set(value); }
        }
        public byte FOL2MODEA
        {
            get { _RSSEL.Set(1); return (byte)_FOLMODEA.Get(); }
            set { _RSSEL.Set(1); _FOLMODEA.Set(value); }
        }
        public byte FOL2MODEPT
        {
            get { _RSSEL.Set(1); return (byte)_FOLMODEPT.Get(); }
            set { _RSSEL.Set(1); _FOLMODEPT.Set(value); }
        }
        public byte FOL2CHAN
        {
            get { _RSSEL.Set(1); return (byte)_FOLCHAN.Get(); }
            set { _RSSEL.Set(1); _FOLCHAN.Set(value); }
        }
        /// <summary>
        /// FOLREF is bit 0 of the mode byte at offset 30, read and written with bank 1 selected.
        /// </summary>
        public byte FOL2REF
        {
            get { _RSSEL.Set(1); return (byte)_FOLREF.Get(); }
            set { _RSSEL.Set(1); _FOLREF.Set(value); }
        }
        /// <summary>
        /// The FOL #3 accessors select bank 2 before each access to the shared offsets 20 to 30.
        /// </summary>
        public uint FOL3OFF
        {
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
            set { _RSSEL.Set(2); _FOLTHRES.Set(value); }
        }
        public byte FOL3MODEA
        {
            get { _RSSEL.Set(2); return (byte)_FOLMODEA.Get(); }
            set { _RSSEL.Set(2); _FOLMODEA.Set(value); }
        }
        public byte FOL3MODEPT
        {
            get { _RSSEL.Set(2); return (byte)_FOLMODEPT.Get(); }
            set { _RSSEL.Set(2); _FOLMODEPT.Set(value); }
        }
        public byte FOL3CHAN
        {
            get { _RSSEL.Set(2); return (byte)_FOLCHAN.Get(); }
            set { _RSSEL.Set(2); _FOLCHAN.Set(value); }
        }
        /// <summary>
        /// The FOL #4 accessors select bank 3. Their getters leave RSSEL at 3 afterwards, like
        /// every FOL accessor leaves its own bank selected.
        /// </summary>
        public uint FOL4OFF
        {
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
            set { _RSSEL.Set(3); _FOLTHRES.Set(value); }
        }
        public byte FOL4MODEA
        {
            get { _RSSEL.Set(3); return (byte)_FOLMODEA.Get(); }
            set { _RSSEL.Set(3); _FOLMODEA.Set(value); }
        }
        public byte FOL4MODEPT
        {
            get { _RSSEL.Set(3); return (byte)_FOLMODEPT.Get(); }
            set { _RSSEL.Set(3); _FOLMODEPT.Set(value); }
        }
        public byte FOL4CHAN
        {
            get { _RSSEL.Set(3); return (byte)_FOLCHAN.Get(); }
            set { _RSSEL.Set(3); _FOLCHAN.Set(value); }
        }
        public byte FOL4REF
        {
            get { _RSSEL.Set(3); return (byte)_FOLREF.Get(); }
            set { _RSSEL.Set(3); _FOLREF.Set(value); }
        }
        /// <summary>
        /// Bank 6 maps a 16-bit register onto offset 20, the same offset FOLOFF uses in banks 0 to
        /// 3, so the bank select decides which of the two is reached.
        /// </summary>
        public ushort FOLNEGOFF
        {
            get { _RSSEL.Set(6); return (ushort)_FOLNEGOFF.Get(); }
            set
            {
                // Values 0 and 1 are rejected before the bank select is written, so a refused
                // write leaves RSSEL as it was. A value of 2 or more selects bank 6 and is stored.
                if (value < 2) throw new exHardware("Negitive Delay Must at least 2");
                _RSSEL.Set(6); _FOLNEGOFF.Set(value);
            }
        }
        /// <summary> This method sets the GPRS registers as referenc numbers. </summary>
        /// <param name="num">Reference number range from 0 to 5.</param>
        /// <param name="val">7 bit value</param>
        public void SetReference(int num, byte val)
        {
            // Maps num 0 to 5 onto the matching GPRS property. Any other num, such as 6 or -1,
            // falls through the switch and writes nothing. The fields are defined with the masks
            // 0x07 and 0x70, two per byte at offsets 17 to 19.
            switch (num)
            {
                case 0: GPRS0 = val; break;
                case 1: GPRS1 = val; break;
                case 2: GPRS2 = val; break;
                case 3: GPRS3 = val; break;
                case 4: GPRS4 = val; break;
                case 5: GPRS5 = val; break;
            }
        }
        /// <summary>
        /// Whole byte at offset 32. It also holds the eight single-bit encoder fields ENCSLSTART
        /// through ENCZEROCE, so a write here sets all of them together.
        /// </summary>
        public byte ENCMODE
        {
            get { return (byte)_ENCMODE.Get(); }
            set { _ENCMODE.Set(value); }
        }
        /// <summary>
        /// Write-only bit 7 of offset 32. There is no getter for it.
        /// </summary>
        public byte ENCSLSTART { set { _ENCSLSTART.Set(value); } }
        /// <summary>
        /// Write-only bit 6 of offset 32. The ENCCP setter writes 1 here to clear the position
        /// count.
        /// </summary>
        public byte ENCCLRCNT { set { _ENCCLRCNT.Set(value); } }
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
        /// Whole byte at offset 33, holding ENCCWMODE (bit 5), the two-bit ENCSELECT (mask 0x18,
        /// bits 3 and 4) and ENCSDMODE (bit 2).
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
        /// 16-bit value at offset 34. ENCLLP and ENCULP below are the 32-bit values at 36 and 40.
        /// </summary>
        public ushort ENCINC
        {
            get { return (ushort)_ENCINC.Get(); }
            set { _ENCINC.Set(value); }
        }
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
        public uint ENCCP
        {
            // Writes 1 to ENCREAD (bit 5 of offset 32) before reading the 32-bit position at
            // offset 44. ENCTRIGCOUNT follows the same order.
            get { _ENCREAD.Set(1); return _ENCCP.Get(); }
            set
            {
                // Zero is applied by setting ENCCLRCNT, not by writing offset 44. Any nonzero
                // value raises exFPGARegister and writes no register.
                if (value == 0) _ENCCLRCNT.Set(1);
                else throw new exFPGARegister("Encoder Current Position Register" +
                    " can only be set to zero");
            }
        }
        public ushort ENCTRIGCOUNT
        {
            // Same read order as ENCCP: ENCREAD is written first, then the 16-bit count at offset
            // 48 is read.
            get { _ENCREAD.Set(1); return (ushort)_ENCTRIGCOUNT.Get(); }
            // no set
        }
        public byte ENCHIDIR
        {
            // The getter reads only the primary bit 2 of offset 50, not the serial-I/O copy
            // ENCHIDIR2 at offset 215.
            get { return (byte)_ENCHIDIR.Get(); }
            set
            {
                // The two direction bits are written in the opposite order for clear and for set.
                // To clear, the primary bit goes first; to set, the serial-I/O copy goes first.
                // The serial-I/O copy is written through its property, which triggers an IOUPDATE.
                if (value == 0)
                {
                    _ENCHIDIR.Set(0);
                    ENCHIDIR2 = 0;
                }
                else
                {
                    // Any nonzero value, for example 5, is stored as 1 in both bits.
                    ENCHIDIR2 = 1;
                    _ENCHIDIR.Set(1);
                }
            }
        }
        /// <summary>
        /// Same two-bit protocol and ordering as ENCHIDIR, using bit 0 of offset 50 and its copy
        /// ENCLOWDIR2 in bit 3 of offset 215.
        /// </summary>
        public byte ENCLOWDIR
        {
            get { return (byte)_ENCLOWDIR.Get(); }
            set
            {
                if (value == 0)
                {
                    _ENCLOWDIR.Set(0);
                    ENCLOWDIR2 = 0;
                }
                else
                {
                    ENCLOWDIR2 = 1;
                    _ENCLOWDIR.Set(1);
                }
            }
        }
        /// <summary>
        /// 16-bit value at offset 52, just after the direction byte at 50.
        /// </summary>
        public ushort ENCDATA
        {
            get { return (ushort)_ENCDATA.Get(); }
            set { _ENCDATA.Set(value); }
        }
        /// <summary>
        /// Read-only 32-bit register at offset 64.
        /// </summary>
        public uint DATA { get { return _DATA.Get(); } }
        /// <summary> The number of overrun waveforms. </summary>
        public uint OVERRUNCNT { get { return _OVERRUNCNT.Get(); } }
        /// <summary>
        /// The setter ignores the assigned value and writes 0, so TRIGCNT = 42 clears the count
        /// just as TRIGCNT = 0 does.
        /// </summary>
        public uint TRIGCNT { get { return _TRIGCNT.Get(); } set { _TRIGCNT.Set(0); } }
        /// <summary> The FPGA timer. This increments at 40 MHz. </summary>
        public int TIMER { get { return (int)_TIMER.Get(); } set { _TIMER.Set((uint)value); } }
        /// <summary> This register sets a maximum waiting time iun the fifo controller.
        /// If the value is exceeded the fifo flushed the waveform. </summary>
        public int MAXDMATFERCNT { get { return (int)_MAXDMATFERCNT.Get(); } set { _MAXDMATFERCNT.Set((uint)value); } }
        /// <summary>
        /// Writable only to clear: zero is written through, and any other value throws
        /// exFPGARegister before any register access.
        /// </summary>
        public uint TRANSFERCNT
        {
            get { return _TRANSFERCNT.Get(); }
            set
            {
                 if (value == 0) _TRANSFERCNT.Set(0);
                else throw new exFPGARegister("Transfer Count Register" +
                    " can only be set to zero");
            }
        }
        /// <summary>
        /// Read-only 32-bit value at offset 124, the last of the counter block starting at 100.
        /// </summary>
        public uint FPGAVERSION { get { return _FPGAVERSION.Get(); } }
        /// <summary>
        /// Whole byte at offset 128. PPPRE, GENCLR, DMAABORT, AENABLE and PCIBUSSPEED are bit
        /// fields of it, so writing ACR overwrites those together.
        /// </summary>
        public byte ACR
        {
            get { return (byte)_ACR.Get(); }
            set { _ACR.Set(value); }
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
        /// Read-only view of bit 0 of offset 128.
        /// </summary>
        public byte PCIBUSSPEED { get { return (byte)_PCIBUSSPEED.Get(); } }
        /// <summary>
        /// Whole byte at 129. It also holds AOFOVERFLOW (bit 7), AOFEMPTY (bit 6), the four-bit ACS
        /// (mask 0x3C, bits 2 to 5) and PRETRIGGER (bit 0).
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
        public byte AOFEMPTY { get { return (byte)_AOFEMPTY.Get(); } }
        /// <summary>
        /// Four-bit field, so it reads 0 to 15. It has no setter.
        /// </summary>
        public byte ACS { get { return (byte)_ACS.Get(); } }
        /// <summary> This register sets the the number of sample taken before the 
        /// trigger point on the DDR buffer. </summary>
        public byte PRETRIGGER
        {
            // The handle behind this property is bit 0 of offset 129 (mask 0x01).
            get { return (byte)_PRETRIGGER.Get(); }
            set { _PRETRIGGER.Set(value); }
        }
        /// <summary>
        /// 16-bit register at 130, placed just before the 32-bit CPOSTDELAY at 132.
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
        /// <summary>
        /// CACQLEN, ACQLEN and NUMWF are consecutive 32-bit registers at 136, 140 and 144.
        /// </summary>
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
        /// Whole byte at 148, which also carries SWTRIG, ACQMODE, TRIGWIDTH, TRIGPOL and TRIGSRC.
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
        /// Whole byte at offset 149, holding NOGRAY, NOTRIGPOS, the two-bit BNCOUT, BNCPOL and the
        /// three-bit BNCSRC.
        /// </summary>
        public byte BNCCON
        {
            get { return (byte)_BNCCON.Get(); }
            set { _BNCCON.Set(value); }
        }
        public byte NOGRAY
        {
            get { return (byte)_NOGRAY.Get(); }
            set { _NOGRAY.Set(value); }
        }
        public byte NOTRIGPOS
        {
            get { return (byte)_NOTRIGPOS.Get(); }
            set { _NOTRIGPOS.Set(value); }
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
        /// Whole byte at offset 150, laid out like BNCCON except that bit 7 is not defined and bit
        /// 6 is NOFINETRIGPOS.
        /// </summary>
        public byte SMCCON
        {
            get { return (byte)_SMCCON.Get(); }
            set { _SMCCON.Set(value); }
        }
        public byte NOFINETRIGPOS
        {
            get { return (byte)_NOFINETRIGPOS.Get(); }
            set { _NOFINETRIGPOS.Set(value); }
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
        public byte SAMPLERATE
        {
            get { return (byte)_SAMPLERATE.Get(); }
            set { _SAMPLERATE.Set(value); }
        }
        /// <summary>
        /// Whole byte at offset 152 holding MEMORYEN, MEMORYREADY, MEMORYHIGH and MEMORYSIZE.
        /// </summary>
        public byte MEMORY
        {
            get { return (byte)_MEMORY.Get(); }
            set { _MEMORY.Set(value); }
        }
        /// <summary> 1 = enabled, 0 = not used </summary>
        public byte MEMORYEN
        {
            get { return (byte)_MEMORYEN.Get(); }
            set { _MEMORYEN.Set(value); }
        }
        /// <summary> 1= Yes, 0 = Error. If you set the MEMORYEN you should
        /// wait for this bit and if it gets set (1) the you should 
        /// proceed. </summary>
        public byte MEMORYREADY
        {
            get { return (byte)_MEMORYREADY.Get(); }
            set { _MEMORYREADY.Set(value); }
        }
        /// <summary>
        /// Two-bit field, mask 0x30 of offset 152.
        /// </summary>
        public byte MEMORYHIGH
        {
            get { return (byte)_MEMORYHIGH.Get(); }
            set { _MEMORYHIGH.Set(value); }
        }
        /// <summary>
        /// Three-bit field, mask 0x07 of offset 152, so 0 to 7.
        /// </summary>
        public byte MEMORYSIZE
        {
            get { return (byte)_MEMORYSIZE.Get(); }
            set { _MEMORYSIZE.Set(value); }
        }
        /// <summary>
        /// A_OFFSET and B_OFFSET are three-bit fields in the low bits of offsets 153 and 154.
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
        /// Exposed as ushort but backed by the byte handle at offset 170, which also holds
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
        /// I2CCMD and I2CDATA are the bytes at 172 and 173 that the constructor hands to I2C_8XG
        /// for i2c_1.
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
        public byte AGAIN_BUSY
        {
            get { return (byte)_AGAIN_BUSY.Get(); }
            set { _AGAIN_BUSY.Set(value); }
        }
        /// <summary>
        /// Gain is a five-bit field (mask 0x1F) sharing offset 192 with the busy flag in bit 7.
        /// </summary>
        public byte AGAIN
        {
            get { return (byte)_AGAIN.Get(); }
            // Spins until AGAIN_BUSY clears, writes, then spins again, so the setter returns only
            // after the busy flag drops. Both loops have no timeout or sleep.
            set { do { } while (AGAIN_BUSY == 1); _AGAIN.Set(value); do { } while (AGAIN_BUSY == 1); }
        }
        public byte BGAIN_BUSY
        {
            get { return (byte)_BGAIN_BUSY.Get(); }
            set { _BGAIN_BUSY.Set(value); }
        }
        /// <summary>
        /// Same busy-wait pattern as AGAIN, on offset 193.
        /// </summary>
        public byte BGAIN
        {
            get { return (byte)_BGAIN.Get(); }
            set { do { } while (BGAIN_BUSY == 1); _BGAIN.Set(value); do { } while (BGAIN_BUSY == 1); }
        }
        /// <summary>
        /// Whole byte at 208 containing IOBUSY, PLLUPDATE, IOUPDATE, IOENABLE, PLLSTATUS and
        /// REFENABLE.
        /// </summary>
        public byte IOCR
        {
            get { return (byte)_IOCR.Get(); }
            set { _IOCR.Set(value); }
        }
        /// <summary>
        /// Read-only bit 7 of 208. PLLD and both UpdateSerialIO helpers poll it.
        /// </summary>
        public byte IOBUSY 
        {
            get { return (byte)_IOBUSY.Get(); }
        }
        public byte PLLUPDATE
        {
            get { return (byte)_PLLUPDATE.Get(); }
            set { _PLLUPDATE.Set(value); }
        }
        /// <summary>
        /// Write-only. The UpdateSerialIO helpers write 1 here once IOBUSY has cleared.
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
        /// Read-only bit 1 of offset 208.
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
        /// Read-only status bits of offset 209. DEMUXSTATUS is two bits wide (mask 0x60), and the
        /// other lock flags are single bits.
        /// </summary>
        public byte MEMORYLOCK { get { return (byte)_MEMORYLOCK.Get(); } }
        public byte DEMUXSTATUS { get { return (byte)_DEMUXSTATUS.Get(); } }
        public byte BTRIGLOCK { get { return (byte)_BTRIGLOCK.Get(); } }
        public byte BDATALOCK { get { return (byte)_BDATALOCK.Get(); } }
        public byte ATRIGLOCK { get { return (byte)_ATRIGLOCK.Get(); } }
        public byte ADATALOCK { get { return (byte)_ADATALOCK.Get(); } }
        public uint PLLD
        {
            // Waits for IOBUSY to clear, writes the three-byte value at 212, then sets PLLUPDATE.
            // It does not wait afterwards, but a later serial-I/O write waits on IOBUSY before its
            // own pulse.
            set { do { } while (IOBUSY == 1); _PLLD.Set(value); PLLUPDATE = 1; }
        }
        /// <summary>
        /// Read-only fault bits 7, 6 and 5 of the power byte at 215.
        /// </summary>
        public byte TESTPWRFAULT { get { return (byte)_TESTPWRFAULT.Get(); } }
        public byte FANPWRFAULT { get { return (byte)_FANPWRFAULT.Get(); } }
        public byte ENCPWRFAULT { get { return (byte)_ENCPWRFAULT.Get(); } }
        /// <summary>
        /// Writing this copy of the high-direction bit runs the full UpdateSerialIO, waiting on
        /// IOBUSY both before and after the update pulse. ENCHIDIR relies on that when it orders
        /// its two writes.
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
        /// Uses UpdateSerialIO_NoWait, so the setter returns once the update pulse is written.
        /// ENCPOWER, ADPOWER, LED1 to LED4, CLOCK50OHMS, CLOCKMODE, ADCLOCKEN and SELECT_3G do the
        /// same.
        /// </summary>
        public byte TESTPOWER
        {
            get { return (byte)_TESTPOWER.Get(); }
            set { _TESTPOWER.Set(value); UpdateSerialIO_NoWait(); }
        }
        public byte ENCPOWER
        {
            get { return (byte)_ENCPOWER.Get(); }
            set { _ENCPOWER.Set(value); UpdateSerialIO_NoWait(); }
        }
        /// <summary>
        /// INTERLEAVEW, CALIBRATE and AMPDISABLE share offset 216 with ADPOWER, but these three
        /// wait for the serial update to finish.
        /// </summary>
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
        public byte ADPOWER
        {
            get { return (byte)_ADPOWER.Get(); }
            set { _ADPOWER.Set(value); UpdateSerialIO_NoWait(); }
        }
        public byte AMPDISABLE
        {
            get { return (byte)_AMPDISABLE.Get(); }
            set { _AMPDISABLE.Set(value); UpdateSerialIO(); }
        }
        /// <summary>
        /// Two-bit field (mask 0xC0) at offset 217. The LedColors value is cast to byte on write
        /// and back on read, and LED2 to LED4 use the lower pairs 0x30, 0x0C and 0x03.
        /// </summary>
        public LedColors LED1
        {
            get { return (LedColors)(_LED1.Get()); }
            set { _LED1.Set((byte)value); UpdateSerialIO_NoWait(); }
        }
        public LedColors LED2
        {
            get { return (LedColors)(_LED2.Get()); }
            set { _LED2.Set((byte)value); UpdateSerialIO_NoWait(); }
        }
        public LedColors LED3
        {
            get { return (LedColors)(_LED3.Get()); }
            set { _LED3.Set((byte)value); UpdateSerialIO_NoWait(); }
        }
        public LedColors LED4
        {
            get { return (LedColors)(_LED4.Get()); }
            set { _LED4.Set((byte)value); UpdateSerialIO_NoWait(); }
        }
        /// <summary>
        /// BNC50OHMS, BNCOUTPUT, USER_WP and EEPRE are bits of offset 218, and each setter waits
        /// for the serial update to complete.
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
        public byte CLOCK50OHMS
        {
            get { return (byte)_CLOCK50OHMS.Get(); }
            set { _CLOCK50OHMS.Set(value); UpdateSerialIO_NoWait(); }
        }
        /// <summary>
        /// Two-bit field (mask 0x18) at offset 219, pushed out without waiting for IOBUSY
        /// afterwards.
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
        public byte SELECT_3G
        {
            get { return (byte)_SELECT_3G.Get(); }
            set { _SELECT_3G.Set(value); UpdateSerialIO_NoWait(); }
        }
        /// <summary>
        /// Bit 0 of offset 219. Unlike the other clock-byte fields, its setter waits for the update
        /// to finish.
        /// </summary>
        public byte PLLCHIPENABLE
        {
            get { return (byte)_PLLCHIPENABLE.Get(); }
            set { _PLLCHIPENABLE.Set(value); UpdateSerialIO();  } 

        }
        /// <summary>
        /// 16-bit value at 220 (IODELAYB is at 222). Each write is followed by the waiting
        /// UpdateSerialIO.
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
        /// MI2C_DATA and MI2C_CLOCK read bits 3 and 2 of offset 244. The _DR setters below write
        /// bits 1 and 0 of the same byte, and the constructor hands these handles to I2C_Memory.
        /// </summary>
        public byte MI2C_DATA { get { return (byte)_MI2C_DATA.Get(); } }
        public byte MI2C_CLOCK { get { return (byte)_MI2C_CLOCK.Get(); } }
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
        /// PCR_MRESET, PCR_INTEN, PCR_OVERTEMP and PCR_POWERON are bits 3 to 0 of offset 248.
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
        /// Whole status byte at 252. ProgramFPGA reads it and masks it with 0x0D to test FCCCONF,
        /// FCCSTATUS and FCCDONE in one comparison.
        /// </summary>
        public byte FCC
        {
            get { return (byte)_FCC.Get(); }
            set { _FCC.Set(value); }
        }
        /// <summary>
        /// FCCDONE, FCCSTATUS and FCCREADY are read-only bits 3, 2 and 1 of offset 252.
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
        public byte FCCCONF
        {
            // Both accessors call Thread.Sleep with a TimeSpan of 500 ticks, which is 50
            // microseconds at 100 ns per tick. The getter sleeps before reading, and the setter
            // sleeps after writing.
            get { Thread.Sleep(new TimeSpan(500L)); return (byte)_FCCCONF.Get(); }
            set { _FCCCONF.Set(value); Thread.Sleep(new TimeSpan(500L)); }
        }
        /// <summary>
        /// Byte handle at offset 0, the same offset as MCR. ProgramFPGA writes the image through it
        /// one byte at a time.
        /// </summary>
        public byte FCCDATA
        {
            get { return (byte)_FCCDATA.Get(); }
            set { _FCCDATA.Set(value); }
        }
        /// <summary>
        /// WFULL, RFULL, TRIGGER_D0, FREEZE and the two-bit RS share offset 155.
        /// </summary>
        public byte WFULL
        {
            get { return (byte)_WFULL.Get(); }
            set { _WFULL.Set(value); }
        }
        public byte RFULL
        {
            get { return (byte)_RFULL.Get(); }
            set { _RFULL.Set(value); }
        }
        public byte TRIGGER_D0
        {
            get { return (byte)_TRIGGER_D0.Get(); }
            set { _TRIGGER_D0.Set(value); }
        }
        public byte FREEZE
        {
            get { return (byte)_FREEZE.Get(); }
            set { _FREEZE.Set(value); }
        }
        public byte RS
        {
            get { return (byte)_RS.Get(); }
            set { _RS.Set(value); }
        }
        /// <summary>
        /// CHANNEL_B, SINGLE_CHAN and the three-bit WDEC share offset 157.
        /// </summary>
        public byte CHANNEL_B
        {
            get { return (byte)_CHANNEL_B.Get(); }
            set { _CHANNEL_B.Set(value); }
        }
        public byte SINGLE_CHAN
        {
            get { return (byte)_SINGLE_CHAN.Get(); }
            set { _SINGLE_CHAN.Set(value); }
        }
        public byte WDEC
        {
            get { return (byte)_WDEC.Get(); }
            set { _WDEC.Set(value); }
        }
        /// <summary>
        /// LOCK_1_5 and LOCK_1_0 are bits 6 and 7 of offset 224, the byte that also holds CALRUN,
        /// ADBUSY, CALCOMMAND and ADSYNC.
        /// </summary>
        public byte LOCK_1_5
        {
            get { return (byte)_LOCK_1_5.Get(); }
            set { _LOCK_1_5.Set(value); }
        }
        public byte LOCK_1_0
        {
            get { return (byte)_LOCK_1_0.Get(); }
            set { _LOCK_1_0.Set(value); }
        }
        public byte CALRUN
        {
            get { return (byte)_CALRUN.Get(); }
            set { _CALRUN.Set(value); }
        }
        public byte ADBUSY
        {
            get { return (byte)_ADBUSY.Get(); }
            set { _ADBUSY.Set(value); }
        }
        public byte CALCOMMAND
        {
            get { return (byte)_CALCOMMAND.Get(); }
            set { _CALCOMMAND.Set(value); }
        }
        public byte ADSYNC
        {
            get { return (byte)_ADSYNC.Get(); }
            set { _ADSYNC.Set(value); }
        }
        /// <summary>
        /// 32-bit register at offset 228, backed by the internal _ADSERIAL handle.
        /// </summary>
        public uint ADSERIAL
        {
            get { return _ADSERIAL.Get(); }
            set { _ADSERIAL.Set(value); }
        }
        /// <summary>
        /// Exposed as uint but defined as bit 7 of offset 219, the byte holding CLOCK50OHMS and the
        /// other clock fields. Unlike those, writing it sends no IOUPDATE.
        /// </summary>
        public uint PLLFLIP
        {
            get { return _PLLFLIP.Get(); }
            set { _PLLFLIP.Set(value); }
        }
        /// <summary>
        /// MEMPLLRST and RXPLLRST are bits 0 and 1 of offset 225.
        /// </summary>
        public uint MEMPLLRST
        {
            get { return _MEMPLLRST.Get(); }
            set { _MEMPLLRST.Set(value); }
        }
        public uint RXPLLRST
        {
            get { return _RXPLLRST.Get(); }
            set { _RXPLLRST.Set(value); }
        }
        /// <summary>
        /// Whole-byte registers: PROFILE at 158, THRESHOLD at 176 and ARMCNT at 166.
        /// </summary>
        public byte PROFILE
        {
            get { return (byte)_PROFILE.Get(); }
            set { _PROFILE.Set(value); }
        }
        public byte THRESHOLD
        {
            get { return (byte)_THRESHOLD.Get(); }
            set { _THRESHOLD.Set(value); }
        }
        /// <summary>
        /// Defined on offset 148 with mask 0x30, bits 4 and 5 of the ATC byte.
        /// </summary>
        public byte TRIGWIDTH
        {
            get { return (byte)_TRIGWIDTH.Get(); }
            set { _TRIGWIDTH.Set(value); }
        }
        public byte ARMCNT
        {
            get { return (byte)_ARMCNT.Get(); }
            set { _ARMCNT.Set(value); }
        }
        #endregion

        #region Public Property Variables Passed Up
        /// <summary>
        /// Created at the end of the constructor. i2c_1 wraps the command and data bytes at 172 and
        /// 173, and i2c_3 wraps the single-bit lines at offset 244.
        /// </summary>
        public II2C i2c_1, i2c_3;
        /// <summary>
        /// Set from bits 12 and 13 of subSystemID in the constructor. When those bits are 0x3000,
        /// no branch matches and the field keeps its default value.
        /// </summary>
        public eBoardStyle boardStyle;
        #endregion


        /// <summary>
        /// Waits for IOBUSY to clear, then sets IOUPDATE and returns without waiting for the update
        /// to finish. The spin has no timeout.
        /// </summary>
        private void UpdateSerialIO_NoWait()
        {
            do { } while (IOBUSY == 1);
            IOUPDATE = 1;
        }
        /// <summary>
        /// Like UpdateSerialIO_NoWait but also spins after the pulse until IOBUSY clears again, so
        /// the caller continues only once the serial I/O update has completed.
        /// </summary>
        private void UpdateSerialIO()
        {
            do { } while (IOBUSY == 1);
            IOUPDATE = 1;
            do { } while (IOBUSY == 1);
        }
 
        /// <summary>
        /// This constructor sets up the AL8xGT based FPGA.
        /// </summary>
        /// <param name="BoardNumber">The DAQ board id</param>
        public FPGA_8xGT(long BoardNumber)
            : this(BoardNumber, true, false)
        {}
        /// <summary>
        /// LoadRBF is also passed to the base constructor. Here it and HighSpeed only affect the
        /// zero-valued board style; the D500 style is programmed regardless of LoadRBF.
        /// </summary>
        public FPGA_8xGT(long BoardNumber, bool LoadRBF, bool HighSpeed)
            : base(BoardNumber, LoadRBF)
        {
            // The device ID must match before any register handle is built, so a wrong board fails
            // before SetupRegisters or any programming.
            CheckDeviceID();
            // Sets the DMA descriptor on the base class's P object before the register handles are
            // created on it.
            P.SetDMADesc(0x60257);
            // The handles must exist before ProgramFPGA, which works through the FCC, FCCCONF and
            // FCCDATA properties.
            SetupRegisters();
            // Default program FPGA unless inconsistent
            if ((subSystemID & 0x3000) == 0x0000)
                boardStyle = eBoardStyle.D1500;
            else if ((subSystemID & 0x3000) == 0x1000)
                boardStyle = eBoardStyle.D500;
            else if ((subSystemID & 0x3000) == 0x2000)
                boardStyle = eBoardStyle.D1000;

            // Example: a subSystemID of 0x1234 masks to 0x1000, giving D500, which loads the 0.5
            // GHz image. A value of 0x2000 gives D1000 and throws before the I2C objects exist.
            // The zero style loads the 1.5 GHz image when LoadRBF and HighSpeed are both true, the
            // 1.0 GHz image when only LoadRBF is true, and nothing when LoadRBF is false.
            if (boardStyle == 0)
            {
                if (LoadRBF)
                    if (HighSpeed)
                        ProgramFPGA(eFPGAOptions.Base1_5Gig);
                    else
                        ProgramFPGA(eFPGAOptions.Base1_0Gig);
            }
            else if (boardStyle == eBoardStyle.D500)
                ProgramFPGA(eFPGAOptions.Base0_5Gig);
            else if (boardStyle == eBoardStyle.D1000)
                throw new ApplicationException("Unsupported Board Type");
            // I2C_8XG receives the command and data byte handles and a null third argument.
            i2c_1 = new I2C_8XG(_I2CCMD,_I2CDATA, null);
            i2c_3 = new I2C_Memory(_MI2C_DATA, _MI2C_CLOCK_DR, _MI2C_DATA_DR);
        }

        #region Private Functions
        /// <summary>
        /// Delays by reading FCCCONF x times, discarding each value. Every read goes through that
        /// getter's 500-tick sleep and one register access. Zero or negative x returns at once.
        /// </summary>
        private void IODelay(int x)
        {
            for (int i = 0; i < x; i++)
            {
                byte conf = FCCCONF;
            }
        }
        #endregion
        #region Virtual Functions to Overload for Non-SubClassed DeviceID

        /// <summary>
        /// Virtual so a subclass for another device can replace the check. The constructor calls
        /// it, so an override runs before the subclass's own constructor body.
        /// </summary>
        protected virtual void CheckDeviceID()
        {
            if (DeviceID != 0x20F7) // AL8xGT
                throw new exHardware("DeviceID does not match an AL8xGT.");
        }
        /// <summary>
        /// The ushort-keyed overrides from Base_FPGA throw in this class. Images are looked up by
        /// eFPGAOptions through the overloads below instead.
        /// </summary>
        protected override string ConfigTagName(ushort DeviceID)
        {
            throw new exHardware("Can't use this Function for AL8xGT.");
        }
        protected override string RBFResourceName(ushort DeviceID)
        {
            throw new exHardware("Can't use this Function for AL8xGT.");
        }

        /// <summary>
        /// Maps each option to its config key. A cast value outside the three members, such as
        /// (eFPGAOptions)7, reaches the throw.
        /// </summary>
        protected virtual string ConfigTagName(eFPGAOptions Option)
        {
            switch (Option)
            {
                case eFPGAOptions.Base0_5Gig: return "AL8xGT_05_RBFFileName";
                case eFPGAOptions.Base1_0Gig: return "AL8xGT_10_RBFFileName";
                case eFPGAOptions.Base1_5Gig: return "AL8xGT_15_RBFFileName";
            }
            throw new exHardware("Invalid FPGA Option");
        }
        /// <summary>
        /// Reads the image named by the option's config key as a file under RBFPath, or from the
        /// embedded resource when that key's value is empty. Any exception inside is caught and
        /// rethrown as a new exRBFFile whose message carries the original exception text. This
        /// includes the exRBFFile raised for a missing file.
        /// </summary>
        protected virtual byte[] GetRBFArray(eFPGAOptions Option)
        {
            byte[] RBFArray;
            try
            {
                ReadConfig configFile = new ReadConfig();
                string rbfFile = configFile[ConfigTagName(Option)];
                if (rbfFile == "")
                {
                    // GetManifestResourceStream returns null for an unknown resource name. The
                    // Length access that follows then throws, and the catch below wraps that
                    // exception.
                    Assembly hwSource = GetRBFAssembly;
                    Stream Rstr = hwSource.GetManifestResourceStream(
                            RBFResourceName(Option));
                    // The buffer is sized to the full stream length and filled by a single Read
                    // call.
                    RBFArray = new byte[Rstr.Length];
                    Rstr.Read(RBFArray, 0, (int)Rstr.Length);
                    Rstr.Close();
                }
                else
                {
                    // When RBFPath is unset, the path starts at the current directory. A backslash
                    // and the file name are then appended.
                    string rbfPath = configFile["RBFPath"];
                    if (rbfPath == "")
                        rbfPath = ".\\";
                    FileInfo rbfinfo = new FileInfo(rbfPath + "\\" + rbfFile);
                    // A missing file raises exRBFFile with its full path, which the catch below
                    // wraps into a second exRBFFile.
                    if (!rbfinfo.Exists)
                        throw new exRBFFile(rbfinfo.FullName);
                    FileStream rbfs = new FileStream(rbfinfo.FullName, 
                        FileMode.Open, FileAccess.Read);
                    RBFArray = new byte[rbfinfo.Length];
                    rbfs.Read(RBFArray, 0, (int)rbfinfo.Length);
                    rbfs.Close();
                }
            }
            catch (Exception e)
            {
                throw new exRBFFile("Error Trying to Read RBF file. " +
                    e.ToString());
            }
            return RBFArray;
        }

        protected void ProgramFPGA(eFPGAOptions Option)
        {
            // The mask 0x0D covers FCCCONF (bit 0), FCCSTATUS (bit 2) and FCCDONE (bit 3). Before
            // loading, the masked status must equal notDone (0x00). While loading it must equal
            // Error (0x05: CONF and STATUS set, DONE clear). After the last byte it must equal
            // Valid (0x0D: all three set).
            byte notValid = 0x0D;
            byte notDone = 0x00;
            byte Error = 0x05;
            byte Valid = 0x0D;
            // The image is read in full before any register is touched, so a read failure throws
            // with the FPGA configuration bits untouched.
            byte[] RBFArray = GetRBFArray(Option);
            // Clearing the config bit comes first. The check that follows then needs all three
            // masked bits clear, or the load stops with "Failed to Start".
            FCCCONF = 0;
            Thread.Sleep(new TimeSpan(100L));
            if ((FCC & notValid) != notDone)
                throw new exFPGALoadFailed("FPGA Load Failed to Start.");
            // Raising FCCCONF begins the load. An 80000-tick TimeSpan (8 ms) pause comes before
            // the first status check in the loop.
            FCCCONF = 1;
            Thread.Sleep(new TimeSpan(80000L));
            // The loop writes every byte of the image. The
            // status is checked before each write, so one bad status stops the load with no
            // further data sent.
            for (int i = 0; i < RBFArray.Length; i++)
            {
                if ((FCC & notValid) != Error)
                    throw new exFPGALoadFailed("FPGA Load Failed during Loading.");
                FCCDATA = RBFArray[i];
            }
            // With an empty image the loop never runs, and control arrives here straight after the
            // 8 ms pause.
            Thread.Sleep(1);
            // The finish check expects all three masked bits set. For example, a status of 0x05
            // here means DONE never rose, and the load throws "Failed to Finish".
            if ((FCC & notValid) != Valid)
                throw new exFPGALoadFailed("FPGA Load Failed to Finish.");
            // A further 8000-tick (0.8 ms) pause after a successful finish check, before the
            // constructor goes on to create the I2C objects.
            Thread.Sleep(new TimeSpan(8000L));
        }       

        /// <summary>
        /// Builds each handle from P and a byte offset. Bit fields add a size, a mask and a shift
        /// equal to the position of the mask's lowest bit, such as 0xC0 with 6 or 0x3C with 2. The
        /// method is virtual and runs from the constructor before programming, so an override must
        /// create every handle the properties and ProgramFPGA dereference.
        /// </summary>
        protected virtual void SetupRegisters()
        {
            _MCR = new TRegByte(P, 0);
            _INTPMODE = new TRegister(P, 0, eREG_SIZE.RBW_BYTE, 0xC0, 6);
            _FIFOCLR = new TRegister(P, 0, eREG_SIZE.RBW_BYTE, 0x10, 4);
            _GENABLE = new TRegister(P, 0, eREG_SIZE.RBW_BYTE, 0x04, 2);
            _PDENABLE = new TRegister(P, 0, eREG_SIZE.RBW_BYTE, 0x02, 1);
            _PDADDCLR = new TRegister(P, 0, eREG_SIZE.RBW_BYTE, 0x01, 0);

            // Offset 1 holds status bits 3 to 7 only. No whole-byte handle is defined for it.
            _FEMPTY = new TRegister(P, 1, eREG_SIZE.RBW_BYTE, 0x80, 7);
            _FAEMPTY = new TRegister(P, 1, eREG_SIZE.RBW_BYTE, 0x40, 6);
            _FOVERRUN = new TRegister(P, 1, eREG_SIZE.RBW_BYTE, 0x20, 5);
            _OFEMPTY = new TRegister(P, 1, eREG_SIZE.RBW_BYTE, 0x10, 4);
            _OFFULL = new TRegister(P, 1, eREG_SIZE.RBW_BYTE, 0x08, 3);

            // Whole byte at offset 3, read-only through NGPR.
            _NGPR = new TRegByte(P, 3);
            _WDGOFF = new TRegLong(P, 4);
            _WDGLEN = new TRegLong(P, 8);
            _WDGNA = new TRegByte(P, 12);

            // The PD registers reuse offsets 4, 8 and 12 of the WDG registers. PDTHRES takes a
            // 16-bit word at 12 where WDGNA reads a byte, so the two sets are alternate views of
            // the same locations.
            _PDOFF = new TRegLong(P, 4);
            _PDGLEN = new TRegLong(P, 8);
            _PDTHRES = new TRegWord(P, 12);
            _PDCHAN = new TRegister(P, 14, eREG_SIZE.RBW_BYTE, 0x10, 4);
            _PDMODEEN = new TRegister(P, 14, eREG_SIZE.RBW_BYTE, 0x02, 1);
            _PDMODEABS = new TRegister(P, 14, eREG_SIZE.RBW_BYTE, 0x01, 0); 

            // PDTRANS and PDGATENUM are both whole-byte handles on offset 15, so they read and
            // write the same byte.
            _PDTRANS = new TRegByte(P, 15);
            _PDGATENUM = new TRegByte(P, 15);

            // Three-bit bank select, values 0 to 7. The FOL properties use 0 to 3 and FOLNEGOFF
            // uses 6.
            _RSSEL = new TRegister(P, 16, eREG_SIZE.RBW_BYTE, 0x07, 0);

            _GPRS1 = new TRegister(P, 17, eREG_SIZE.RBW_BYTE, 0x70, 4);
            _GPRS0 = new TRegister(P, 17, eREG_SIZE.RBW_BYTE, 0x07, 0);
            _GPRS3 = new TRegister(P, 18, eREG_SIZE.RBW_BYTE, 0x70, 4);
            _GPRS2 = new TRegister(P, 18, eREG_SIZE.RBW_BYTE, 0x07, 0);
            _GPRS5 = new TRegister(P, 19, eREG_SIZE.RBW_BYTE, 0x70, 4);
            _GPRS4 = new TRegister(P, 19, eREG_SIZE.RBW_BYTE, 0x07, 0);

            // FOL bank registers: a 32-bit offset at 20, a 32-bit length at 24, a 16-bit threshold
            // at 28 and the mode bits in the byte at 30. The bank selected by RSSEL decides which
            // copy they reach.
            _FOLOFF = new TRegLong(P, 20);
            _FOLLEN = new TRegLong(P, 24);
            _FOLTHRES = new TRegWord(P, 28);
            _FOLMODEA = new TRegister(P, 30, eREG_SIZE.RBW_BYTE, 0x80, 7);
            _FOLMODEPT = new TRegister(P, 30, eREG_SIZE.RBW_BYTE, 0x40, 6);
            _FOLCHAN = new TRegister(P, 30, eREG_SIZE.RBW_BYTE, 0x10, 4);
            _FOLREF = new TRegister(P, 30, eREG_SIZE.RBW_BYTE, 0x01, 0);

            // Same offset 20 as FOLOFF. The FOLNEGOFF property selects bank 6 before using it.
            _FOLNEGOFF = new TRegWord(P, 20);

            _ENCMODE = new TRegByte(P, 32);
            // Eight single-bit fields fill offset 32 from bit 7 down to bit 0, under the
            // whole-byte ENCMODE handle.
            _ENCSLSTART = new TRegister(P, 32, eREG_SIZE.RBW_BYTE, 0x80, 7);
            _ENCCLRCNT = new TRegister(P, 32, eREG_SIZE.RBW_BYTE, 0x40, 6);
            _ENCREAD = new TRegister(P, 32, eREG_SIZE.RBW_BYTE, 0x20, 5);
            _ENCDIR = new TRegister(P, 32, eREG_SIZE.RBW_BYTE, 0x10, 4);
            _ENCDIRPOL = new TRegister(P, 32, eREG_SIZE.RBW_BYTE, 0x08, 3);
            _ENCTRIGEN = new TRegister(P, 32, eREG_SIZE.RBW_BYTE, 0x04, 2);
            _ENCZEROEDGE = new TRegister(P, 32, eREG_SIZE.RBW_BYTE, 0x02, 1);
            _ENCZEROCE = new TRegister(P, 32, eREG_SIZE.RBW_BYTE, 0x01, 0);

            _ENCICR = new TRegByte(P, 33);
            _ENCCWMODE = new TRegister(P, 33, eREG_SIZE.RBW_BYTE, 0x20, 5);
            _ENCSELECT = new TRegister(P, 33, eREG_SIZE.RBW_BYTE, 0x18, 3);
            _ENCSDMODE = new TRegister(P, 33, eREG_SIZE.RBW_BYTE, 0x04, 2);
            _ENCINC = new TRegWord(P, 34);
            _ENCLLP = new TRegLong(P, 36);
            _ENCULP = new TRegLong(P, 40);
            _ENCCP = new TRegLong(P, 44);
            _ENCTRIGCOUNT = new TRegWord(P, 48);
            // ENCHIDIR and ENCLOWDIR are bits 2 and 0 of offset 50. Their serial-I/O copies are
            // bits 4 and 3 of offset 215.
            _ENCHIDIR = new TRegister(P, 50, eREG_SIZE.RBW_BYTE, 0x04, 2);
            _ENCLOWDIR = new TRegister(P, 50, eREG_SIZE.RBW_BYTE, 0x01, 0);
            _ENCDATA = new TRegWord(P, 52);

            _DATA = new TRegLong(P, 64);

            // Counter and status block of 32-bit registers at 4-byte steps from 100 to 124.
            _OVERRUNCNT = new TRegLong(P, 100);
            _TRIGCNT = new TRegLong(P, 104);
            _TIMER = new TRegLong(P, 108);
            _MAXDMATFERCNT = new TRegLong(P, 112);
            _TRANSFERCNT = new TRegLong(P, 120);
            _FPGAVERSION = new TRegLong(P, 124);

            _ACR = new TRegByte(P, 128);
            _PPPRE = new TRegister(P, 128, eREG_SIZE.RBW_BYTE, 0x20, 5);
            _GENCLR = new TRegister(P, 128, eREG_SIZE.RBW_BYTE, 0x10, 4);
            _DMAABORT = new TRegister(P, 128, eREG_SIZE.RBW_BYTE, 0x08, 3);
            _AENABLE = new TRegister(P, 128, eREG_SIZE.RBW_BYTE, 0x04, 2);
            _PCIBUSSPEED = new TRegister(P, 128, eREG_SIZE.RBW_BYTE, 0x01, 0);
            _AMR = new TRegByte(P, 129);
            _AOFOVERFLOW = new TRegister(P, 129, eREG_SIZE.RBW_BYTE, 0x80, 7);
            _AOFEMPTY = new TRegister(P, 129, eREG_SIZE.RBW_BYTE, 0x40, 6);
            _ACS = new TRegister(P, 129, eREG_SIZE.RBW_BYTE, 0x3C, 2);
            _PRETRIGGER = new TRegister(P, 129, eREG_SIZE.RBW_BYTE, 0x01, 0);
            _FPOSTDELAY = new TRegWord(P, 130);
            _CPOSTDELAY = new TRegLong(P, 132);
            _CACQLEN = new TRegLong(P, 136);
            _ACQLEN = new TRegLong(P, 140);
            _NUMWF = new TRegLong(P, 144);

            _ATC = new TRegByte(P, 148);
            _SWTRIG = new TRegister(P, 148, eREG_SIZE.RBW_BYTE, 0x80, 7);
            _ACQMODE = new TRegister(P, 148, eREG_SIZE.RBW_BYTE, 0x70, 4);
            // Two-bit field, bits 4 and 5 of the trigger control byte at 148.
            _TRIGWIDTH = new TRegister(P, 148, eREG_SIZE.RBW_BYTE, 0x30, 4);
            _TRIGPOL = new TRegister(P, 148, eREG_SIZE.RBW_BYTE, 0x08, 3);
            _TRIGSRC = new TRegister(P, 148, eREG_SIZE.RBW_BYTE, 0x07, 0);

            _BNCCON = new TRegByte(P, 149);
            _NOGRAY = new TRegister(P, 149, eREG_SIZE.RBW_BYTE, 0x80, 7);
            _NOTRIGPOS = new TRegister(P, 149, eREG_SIZE.RBW_BYTE, 0x40, 6);
            _BNCOUT = new TRegister(P, 149, eREG_SIZE.RBW_BYTE, 0x30, 4);
            _BNCPOL = new TRegister(P, 149, eREG_SIZE.RBW_BYTE, 0x08, 3);
            _BNCSRC = new TRegister(P, 149, eREG_SIZE.RBW_BYTE, 0x07, 0);

            _SMCCON = new TRegByte(P, 150);
            _NOFINETRIGPOS = new TRegister(P, 150, eREG_SIZE.RBW_BYTE, 0x40, 6);
            _SMCOUT = new TRegister(P, 150, eREG_SIZE.RBW_BYTE, 0x30, 4);
            _SMCPOL = new TRegister(P, 150, eREG_SIZE.RBW_BYTE, 0x08, 3);
            _SMCSRC = new TRegister(P, 150, eREG_SIZE.RBW_BYTE, 0x07, 0);

            _SAMPLERATE = new TRegByte(P, 151);

            _MEMORY = new TRegByte(P, 152);
            _MEMORYEN = new TRegister(P, 152, eREG_SIZE.RBW_BYTE, 0x80, 7);
            _MEMORYREADY = new TRegister(P, 152, eREG_SIZE.RBW_BYTE, 0x40, 6);
            _MEMORYHIGH = new TRegister(P, 152, eREG_SIZE.RBW_BYTE, 0x30, 4);
            _MEMORYSIZE = new TRegister(P, 152, eREG_SIZE.RBW_BYTE, 0x07, 0);
            _A_OFFSET = new TRegister(P, 153, eREG_SIZE.RBW_BYTE, 0x07, 0);
            _B_OFFSET = new TRegister(P, 154, eREG_SIZE.RBW_BYTE, 0x07, 0);

            _WFULL = new TRegister(P, 155, eREG_SIZE.RBW_BYTE, 0x80, 7);
            _RFULL = new TRegister(P, 155, eREG_SIZE.RBW_BYTE, 0x40, 6);
            _TRIGGER_D0 = new TRegister(P, 155, eREG_SIZE.RBW_BYTE, 0x08, 3);
            _FREEZE = new TRegister(P, 155, eREG_SIZE.RBW_BYTE, 0x04, 2);
            _RS = new TRegister(P, 155, eREG_SIZE.RBW_BYTE, 0x03, 0);

            _CHANNEL_B = new TRegister(P, 157, eREG_SIZE.RBW_BYTE, 0x10, 4);
            _SINGLE_CHAN = new TRegister(P, 157, eREG_SIZE.RBW_BYTE, 0x08, 3);
            _WDEC = new TRegister(P, 157, eREG_SIZE.RBW_BYTE, 0x07, 0);

            _PROFILE = new TRegByte(P, 158);
            _MTHOLDOFF = new TRegLong(P, 160);
            _MTCNT = new TRegByte(P, 164);
            _INTCNT = new TRegWord(P, 168);
            _INTFLAG = new TRegByte(P, 170);
            _INTPENDING = new TRegister(P, 170, eREG_SIZE.RBW_BYTE, 0x80, 7);
            _INTENABLE = new TRegister(P, 170, eREG_SIZE.RBW_BYTE, 0x01, 0);

			_I2CCMD = new TRegByte(P, 172);
            _I2CDATA = new TRegByte(P, 173);

            _THRESHOLD = new TRegByte(P, 176);
            _TDCDATA = new TRegByte(P, 188);
            _TDCCMD = new TRegByte(P, 189);
            _PCBREV = new TRegByte(P, 191);
            // The gain fields are five bits (mask 0x1F) with a busy flag in bit 7 of the same
            // byte, which the AGAIN and BGAIN setters poll.
            _AGAIN_BUSY = new TRegister(P, 192, eREG_SIZE.RBW_BYTE, 0x80, 7);
            _AGAIN = new TRegister(P, 192, eREG_SIZE.RBW_BYTE, 0x1f, 0);
            _BGAIN_BUSY = new TRegister(P, 193, eREG_SIZE.RBW_BYTE, 0x80, 7);
            _BGAIN = new TRegister(P, 193, eREG_SIZE.RBW_BYTE, 0x1f, 0);

            _IOCR = new TRegByte(P, 208);
            // IOBUSY is bit 7 of 208. The update pulses PLLUPDATE and IOUPDATE are bits 5 and 4 of
            // the same byte.
            _IOBUSY = new TRegister(P, 208, eREG_SIZE.RBW_BYTE, 0x80, 7);
            _PLLUPDATE = new TRegister(P, 208, eREG_SIZE.RBW_BYTE, 0x20, 5);
            _IOUPDATE = new TRegister(P, 208, eREG_SIZE.RBW_BYTE, 0x10, 4);
            _IOENABLE = new TRegister(P, 208, eREG_SIZE.RBW_BYTE, 0x04, 2);
            _PLLSTATUS = new TRegister(P, 208, eREG_SIZE.RBW_BYTE, 0x02, 1);
            _REFENABLE = new TRegister(P, 208, eREG_SIZE.RBW_BYTE, 0x01, 0);

            _DEMUX = new TRegByte(P, 209);
            _MEMORYLOCK = new TRegister(P, 209, eREG_SIZE.RBW_BYTE, 0x80, 7);
            _DEMUXSTATUS = new TRegister(P, 209, eREG_SIZE.RBW_BYTE, 0x60, 5);
            _BTRIGLOCK = new TRegister(P, 209, eREG_SIZE.RBW_BYTE, 0x10, 4);
            _BDATALOCK = new TRegister(P, 209, eREG_SIZE.RBW_BYTE, 0x08, 3);
            _ATRIGLOCK = new TRegister(P, 209, eREG_SIZE.RBW_BYTE, 0x04, 2);
            _ADATALOCK = new TRegister(P, 209, eREG_SIZE.RBW_BYTE, 0x02, 1);

            // Three-byte register covering 212 to 214, directly before the power byte at 215.
            _PLLD = new TReg3Byte(P, 212);

            // The power byte at 215 holds three read-only fault bits and four writable bits.
            _IOPOWER = new TRegByte(P, 215);
            _TESTPWRFAULT = new TRegister(P, 215, eREG_SIZE.RBW_BYTE, 0x80, 7);
            _FANPWRFAULT = new TRegister(P, 215, eREG_SIZE.RBW_BYTE, 0x40, 6);
            _ENCPWRFAULT = new TRegister(P, 215, eREG_SIZE.RBW_BYTE, 0x20, 5);
            _ENCHIDIR2 = new TRegister(P, 215, eREG_SIZE.RBW_BYTE, 0x10, 4);
            _ENCLOWDIR2 = new TRegister(P, 215, eREG_SIZE.RBW_BYTE, 0x08, 3);
            _TESTPOWER = new TRegister(P, 215, eREG_SIZE.RBW_BYTE, 0x04, 2);
            _ENCPOWER = new TRegister(P, 215, eREG_SIZE.RBW_BYTE, 0x01, 0);

            _IOANALOG = new TRegByte(P, 216);
            _INTERLEAVEW = new TRegister(P, 216, eREG_SIZE.RBW_BYTE, 0x08, 3);
            _CALIBRATE = new TRegister(P, 216, eREG_SIZE.RBW_BYTE, 0x04, 2);
            _ADPOWER = new TRegister(P, 216, eREG_SIZE.RBW_BYTE, 0x02, 1);
            _AMPDISABLE = new TRegister(P, 216, eREG_SIZE.RBW_BYTE, 0x01, 0);

            // Four two-bit LED fields cover the whole byte at 217, from bits 7–6 down to bits 1–0.
            _LED1 = new TRegister(P, 217, eREG_SIZE.RBW_BYTE, 0xC0, 6);
            _LED2 = new TRegister(P, 217, eREG_SIZE.RBW_BYTE, 0x30, 4);
            _LED3 = new TRegister(P, 217, eREG_SIZE.RBW_BYTE, 0x0C, 2);
            _LED4 = new TRegister(P, 217, eREG_SIZE.RBW_BYTE, 0x03, 0);

            _BNC50OHMS = new TRegister(P, 218, eREG_SIZE.RBW_BYTE, 0x20, 5);
            _BNCOUTPUT = new TRegister(P, 218, eREG_SIZE.RBW_BYTE, 0x10, 4);
            _USER_WP = new TRegister(P, 218, eREG_SIZE.RBW_BYTE, 0x02, 1);
            _EEPRE = new TRegister(P, 218, eREG_SIZE.RBW_BYTE, 0x01, 0);

            _IOCLOCK = new TRegByte(P, 219);
            _CLOCK50OHMS = new TRegister(P, 219, eREG_SIZE.RBW_BYTE, 0x20, 5);
            // Two-bit clock mode (mask 0x18) between the single-bit fields at 219.
            _CLOCKMODE = new TRegister(P, 219, eREG_SIZE.RBW_BYTE, 0x18, 3);
            _ADCLOCKEN = new TRegister(P, 219, eREG_SIZE.RBW_BYTE, 0x04, 2);
            _SELECT_3G = new TRegister(P, 219, eREG_SIZE.RBW_BYTE, 0x02, 1);
            _PLLCHIPENABLE = new TRegister(P, 219, eREG_SIZE.RBW_BYTE, 0x01, 0);

            _IODELAYA = new TRegWord(P, 220);
            _IODELAYB = new TRegWord(P, 222);
                        
            // Offset 224 combines lock flags in bits 7 and 6 with calibration and converter
            // control in the lower bits.
            _LOCK_1_0 = new TRegister(P, 224, eREG_SIZE.RBW_BYTE, 0x80, 7);
            _LOCK_1_5 = new TRegister(P, 224, eREG_SIZE.RBW_BYTE, 0x40, 6);
            _CALRUN = new TRegister(P, 224, eREG_SIZE.RBW_BYTE, 0x20, 5);
            _ADBUSY = new TRegister(P, 224, eREG_SIZE.RBW_BYTE, 0x10, 4);
            _CALCOMMAND = new TRegister(P, 224, eREG_SIZE.RBW_BYTE, 0x02, 1);
            _ADSYNC = new TRegister(P, 224, eREG_SIZE.RBW_BYTE, 0x01, 0);
            _ADSERIAL = new TRegLong(P, 228);

            _MI2C = new TRegByte(P, 244);
            // The four single-bit lines of offset 244 that i2c_3 is built on.
            _MI2C_DATA = new TRegister(P, 244, eREG_SIZE.RBW_BYTE, 0x08, 3);
            _MI2C_CLOCK = new TRegister(P, 244, eREG_SIZE.RBW_BYTE, 0x04, 2);
            _MI2C_DATA_DR = new TRegister(P, 244, eREG_SIZE.RBW_BYTE, 0x02, 1);
            _MI2C_CLOCK_DR = new TRegister(P, 244, eREG_SIZE.RBW_BYTE, 0x01, 0);

            _PCR = new TRegByte(P, 248);
            _PCR_MRESET = new TRegister(P, 248, eREG_SIZE.RBW_BYTE, 0x08, 3);
            _PCR_INTEN = new TRegister(P, 248, eREG_SIZE.RBW_BYTE, 0x04, 2);
            _PCR_OVERTEMP = new TRegister(P, 248, eREG_SIZE.RBW_BYTE, 0x02, 1);
            _PCR_POWERON = new TRegister(P, 248, eREG_SIZE.RBW_BYTE, 0x01, 0);

            // Configuration control byte at 252. ProgramFPGA relies on its bits 0, 2 and 3.
            _FCC = new TRegByte(P, 252);
            _FCCDONE = new TRegister(P, 252, eREG_SIZE.RBW_BYTE, 0x08, 3);
            _FCCSTATUS = new TRegister(P, 252, eREG_SIZE.RBW_BYTE, 0x04, 2);
            _FCCREADY = new TRegister(P, 252, eREG_SIZE.RBW_BYTE, 0x02, 1);
            _FCCCONF = new TRegister(P, 252, eREG_SIZE.RBW_BYTE, 0x01, 0);

            // The image data port shares offset 0 with MCR and its bit fields.
            _FCCDATA = new TRegByte(P, 0);
            // PLLFLIP is bit 7 of offset 219, the byte whose lower bits are the clock fields
            // above. MEMPLLRST and RXPLLRST are bits 0 and 1 of offset 225.
            _PLLFLIP = new TRegister(P, 219, eREG_SIZE.RBW_BYTE, 0x80, 7);
            _RXPLLRST = new TRegister(P, 225, eREG_SIZE.RBW_BYTE, 0x02, 1);
            _MEMPLLRST = new TRegister(P, 225, eREG_SIZE.RBW_BYTE, 0x01, 0);
            // Whole byte at offset 166, between MTCNT at 164 and INTCNT at 168.
            _ARMCNT = new TRegByte(P,166);
        }

        /// <summary>
        /// Returns the manifest resource name used when the option's config key is empty. Values
        /// outside the three members throw, as in ConfigTagName.
        /// </summary>
        protected virtual string RBFResourceName(eFPGAOptions Option)
        {
            switch (Option)
            {
                case eFPGAOptions.Base0_5Gig: return "nsNorriRix.nsHardware.RBF_Files.AL81GT_c_0_2_1B.rbf";
                case eFPGAOptions.Base1_0Gig: return "nsNorriRix.nsHardware.RBF_Files.AL82GT_c_0_2_1B.rbf";
                case eFPGAOptions.Base1_5Gig: return "nsNorriRix.nsHardware.RBF_Files.AL83GT_c_0_2_1B.rbf";
            }
            throw new exHardware("Invalid FPGA Option");
        }

        #endregion

    }

    #endregion
}
