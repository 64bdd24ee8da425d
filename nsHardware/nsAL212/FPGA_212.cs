/*
 * Drives the board's FPGA through register handles: each protected TRegister field maps a whole
 * byte, word or long, or a masked bit field, at an offset, and the public properties read and
 * write them with narrowing casts. The constructor checks the device ID, builds every handle in
 * SetupRegisters, optionally streams the configuration bitstream through the FCC registers in
 * ProgramFPGA, then wraps the serial-bus bits in the I2C_212 bit-bang driver and the DAC word and
 * busy bit in RegDac_212. Several handles share one offset, so a whole-byte property and the
 * bit-field properties at that offset refer to the same hardware byte. The FOLn properties share
 * one register set, selected by writing RSSEL before each access. SetTGC loads a gain/offset table
 * through the TGC AP registers, and FPGADelay pauses by issuing dummy reads.
 */
#region Using directives

using System;
using System.Text;
using System.Threading;
using nsNorriRix.nsHardware.SupportHW;

#endregion

namespace nsNorriRix.nsHardware.nsAL212
{
    /// <summary>
    /// Every protected TRegister field below is only declared here; SetupRegisters assigns them
    /// all, so any property used before it runs dereferences null. Accessors cast the register's
    /// uint to the property's width, which keeps only the low bits on read.
    /// </summary>
    public class FPGA_212 : Base_FPGA
    {
        #region Register Definitions

        /// <summary>
        /// Handles for the byte at offset 0x00: _MCR covers the whole byte, and the next six cover
        /// bits 6-7, 4, 3, 2, 1 and 0 of that same byte.
        /// </summary>
        protected TRegister _MCR;
        protected TRegister _INTPMODE;
        protected TRegister _FIFOCLR;
        protected TRegister _EXTFORMAT;
        protected TRegister _GENABLE;
        protected TRegister _PDENABLE;
        protected TRegister _PDADDCLR;

        /// <summary>
        /// Status bits 7 down to 3 of byte 0x01, plus _NGPR, the whole byte at 0x03.
        /// </summary>
        protected TRegister _FEMPTY;
        protected TRegister _FAEMPTY;
        protected TRegister _FOVERRUN;
        protected TRegister _OFEMPTY;
        protected TRegister _OFFULL;
        protected TRegister _NGPR;

        /// <summary>
        /// The three WDG longs sit at 0x04, 0x08 and 0x0C, the same offsets as _PDOFF, _PDGLEN and
        /// the _PDTHRES word, so the two groups are two views of the same hardware locations.
        /// </summary>
        protected TRegister _WDGOFF;
        protected TRegister _WDGLEN;
        protected TRegister _WDGNA;

        /// <summary>
        /// _PDMODEEN and _PDMODEABS are bits 1 and 0 of byte 0x0E; _PDTRANS and _PDGATENUM both map
        /// the whole byte at 0x0F.
        /// </summary>
        protected TRegister _PDOFF;
        protected TRegister _PDGLEN;
        protected TRegister _PDTHRES;
        protected TRegister _PDMODEEN;
        protected TRegister _PDMODEABS;
        protected TRegister _PDTRANS;
        protected TRegister _PDGATENUM;

        /// <summary>
        /// Three-bit selector in the low bits of 0x10. The FOL1 to FOL4 properties write 0 to 3
        /// into it, and FOLNEGOFF writes 6, before they touch the shared _FOL handles.
        /// </summary>
        protected TRegister _RSSEL;
        /// <summary>
        /// Eight three-bit fields packed two per byte from 0x11 to 0x14: odd numbers in bits 4 to
        /// 6, even numbers in bits 0 to 2.
        /// </summary>
        protected TRegister _GPRS1;
        protected TRegister _GPRS0;
        protected TRegister _GPRS3;
        protected TRegister _GPRS2;
        protected TRegister _GPRS5;
        protected TRegister _GPRS4;
        protected TRegister _GPRS7;
        protected TRegister _GPRS6;
        /// <summary>
        /// _FOLOFF, _FOLLEN, _FOLTHRES and the mode bits at 0x1E form one window whose meaning
        /// depends on the bank last written to _RSSEL. _FOLOFF and _FOLNEGOFF both start at 0x14,
        /// the same byte that holds _GPRS6 and _GPRS7.
        /// </summary>
        protected TRegister _FOLOFF;
        protected TRegister _FOLLEN;
        protected TRegister _FOLTHRES;
        protected TRegister _FOLMODEA;
        protected TRegister _FOLMODEPT;
        protected TRegister _FOLREF;
        protected TRegister _FOLNEGOFF;
        /// <summary>
        /// Encoder byte 0x20: _ENCMODE is the whole byte, and the next eight handles are its bits 7
        /// down to 0, one bit each.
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
        /// <summary>
        /// Byte 0x21: _ENCICR is the whole byte, _ENCSELECT is the two-bit field in bits 3 and 4,
        /// and the others are single bits.
        /// </summary>
        protected TRegister _ENCICR;
        protected TRegister _ENCPOWEROK;
        protected TRegister _ENCCWMODE;
        protected TRegister _ENCSELECT;
        protected TRegister _ENCSDMODE;
        protected TRegister _ENCPOWER;
        /// <summary>
        /// Consecutive longs at 0x24, 0x28 and 0x2C. The ENCCP getter reads _ENCCP only after it
        /// sets _ENCREAD.
        /// </summary>
        protected TRegister _ENCINC;
        protected TRegister _ENCLLP;
        protected TRegister _ENCULP;
        protected TRegister _ENCCP;
        protected TRegister _ENCTRIGCOUNT;
        /// <summary>
        /// _DUALTRIGGERENABLE, _ENCHIDIR and _ENCLOWDIR are bits 7, 2 and 0 of byte 0x32; the two
        /// delay words sit at 0x3C and 0x3E.
        /// </summary>
        protected TRegister _DUALTRIGGERENABLE;
        protected TRegister _ENCHIDIR;
        protected TRegister _ENCLOWDIR;
        protected TRegister _ENCDATA;
        protected TRegister _DUALTRIGGERDELAY1;
        protected TRegister _DUALTRIGGERDELAY2;



        /// <summary>
        /// Long at 0x40, exposed read-only through DATA.
        /// </summary>
        protected TRegister _DATA;

        /// <summary>
        /// Longs at 0x68, 0x6C, 0x78 and 0x7C.
        /// </summary>
        protected TRegister _TRIGCNT;
        protected TRegister _TIMER;
        protected TRegister _TRANSFERCNT;
        protected TRegister _FPGAVERSION;

        /// <summary>
        /// Config byte 0x80: _ACR is the whole byte, and the others are its bits 7 down to 0. The
        /// two PLL lock bits are exposed only for reading.
        /// </summary>
        protected TRegister _ACR;
        protected TRegister _LED1;
        protected TRegister _LED0;
        protected TRegister _PPPRE;
        protected TRegister _GENCLR;
        protected TRegister _DMAABORT;
        protected TRegister _AENABLE;
        protected TRegister _PLLSECLOCK;
        protected TRegister _PLLPRILOCK;
        
        /// <summary>
        /// Byte 0x81: _ACS is the four-bit field in bits 2 to 5, and the rest are single bits.
        /// </summary>
        protected TRegister _AMR;
        protected TRegister _AOFOVERFLOW;
        protected TRegister _AOFEMPTY;
        protected TRegister _ACS;
        protected TRegister _ADDIRECT;
        protected TRegister _PRETRIGGER;

        /// <summary>
        /// _FPOSTDELAY is mapped as a byte at 0x82, and the four longs run from 0x84 to 0x90.
        /// </summary>
        protected TRegister _FPOSTDELAY;
        protected TRegister _CPOSTDELAY;
        protected TRegister _CACQLEN;
        protected TRegister _ACQLEN;
        protected TRegister _NUMWF;

        /// <summary>
        /// Trigger byte 0x94: _SWTRIG is bit 7, _TRIGPOL bit 3, and _TRIGSRC the three bits 0 to 2.
        /// </summary>
        protected TRegister _ATC;
        protected TRegister _SWTRIG;
        protected TRegister _TRIGPOL;
        protected TRegister _TRIGSRC;

        /// <summary>
        /// BNC byte 0x95: _BNCOUT is the two bits 4 and 5, _BNCSRC bits 0 to 2, and the rest are
        /// single bits.
        /// </summary>
        protected TRegister _BNCCON;
        protected TRegister _BNCTERM;
        protected TRegister _BNCOUTEN;
        protected TRegister _BNCOUT;
        protected TRegister _BNCPOL;
        protected TRegister _BNCSRC;

        /// <summary>
        /// Bit 7 of byte 0x96, the same byte _SMCCON maps whole; RegDac_212 reads it as its busy
        /// flag.
        /// </summary>
        protected TRegister _DACBUSY;

        protected TRegister _SMCCON;
        protected TRegister _SMCOUT;
        protected TRegister _SMCPOL;
        protected TRegister _SMCSRC;

        /// <summary>
        /// _ADCBUSY, _ADCREADY and _ADCDATA are bits 15, 12 and 0 to 11 of the one word at 0x9C.
        /// </summary>
        protected TRegister _SAMPLERATE;
        protected TRegister _DACDATA;
        protected TRegister _ADCBUSY;
        protected TRegister _ADCREADY;
        protected TRegister _ADCDATA;
        protected TRegister _ADCSEL;

        /// <summary>
        /// Five single bits of byte 0x9F that I2C_212 toggles to run its bus: _UPDATAR and _UPCLKR
        /// are read back, _UPDATAW and _UPCLKW are driven, and _UPWP is bit 4.
        /// </summary>
        protected TRegister _UPWP;
        protected TRegister _UPDATAR;
        protected TRegister _UPCLKR;
        protected TRegister _UPDATAW;
        protected TRegister _UPCLKW;

        /// <summary>
        /// _INTPENDING and _INTENABLE are bits 7 and 0 of the byte _INTFLAG maps whole at 0xAA.
        /// </summary>
        protected TRegister _MTHOLDOFF;
        protected TRegister _MTCNT;
        protected TRegister _INTCNT;
        protected TRegister _INTFLAG;
        protected TRegister _INTPENDING;
        protected TRegister _INTENABLE;
        protected TRegister _DISGLITCH;

        /// <summary>
        /// Fields of byte 0xB0: bits 5, 4 and 3, and a three-bit source field in bits 0 to 2.
        /// </summary>
        protected TRegister _TCRLE1E;
        protected TRegister _TCRLE2E;
        protected TRegister _TCRPOL;
        protected TRegister _TCRSRC;

        /// <summary>
        /// Whole bytes at 0xBC, 0xBD and 0xBE; _PCBREV at 0xBF is read by SetTGC to pick the gain
        /// encoding.
        /// </summary>
        protected TRegister _ETSRATE;
        protected TRegister _ETSINC;
        protected TRegister _ETSDELAY;

        protected TRegister _PCBREV;
        /// <summary>
        /// Bits 4 down to 0 of 0xC0; _VIDEOENA and _VIDEOSEL are bit 3 and bits 0 to 2 of 0xC1.
        /// </summary>
        protected TRegister _CHANNELSEL;
        protected TRegister _ADCCOUPLE;
        protected TRegister _A50TERM;
        protected TRegister _BDCCOUPLE;
        protected TRegister _B50TERM;
        protected TRegister _VIDEOENA;
        protected TRegister _VIDEOSEL;

        /// <summary>
        /// Byte 0xC4: _CCR is the whole byte, _CMS is the two bits 0 and 1, and the rest are single
        /// bits 7 to 4.
        /// </summary>
        protected TRegister _CCR;
        protected TRegister _PLLSTATUS;
        protected TRegister _PLLCILE;
        protected TRegister _PLLSD;
        protected TRegister _PLLSC;
        protected TRegister _CMS;

        /// <summary>
        /// Bit fields of 0xD0, plus the AP word and three longs from 0xD2 to 0xDC, all written by
        /// SetTGC.
        /// </summary>
        protected TRegister _TGCGAIN;
        protected TRegister _TGCRESET;
        protected TRegister _TGCENABLE;
        protected TRegister _TGCFOLLOW;
        protected TRegister _TGCTHRES;
        protected TRegister _TGCAPH;
        protected TRegister _TGCAPTW;
        protected TRegister _TGCAPADDR;
        protected TRegister _TGCAPVALUE;
        protected TRegister _TGCPROFILESELECT;
        protected TRegister _TGCDUALPROFILE;


        /// <summary>
        /// FCC status and control bits at 0xFC, used while loading the bitstream. _FCCDATA is the
        /// whole byte at 0x00, the same offset as _MCR.
        /// </summary>
        protected TRegister _FCC;
        protected TRegister _FCCDONE;
        protected TRegister _FCCSTATUS;
        protected TRegister _FCCREADY;
        protected TRegister _FCCCONF;
        protected TRegister _FCCDATA;

        /// <summary>
        /// Bits 2 to 0 of 0xF0, bits 3 to 0 of 0xF4, and the low nibble of 0xF8.
        /// </summary>
        protected TRegister _MAXDirectAtt;
        protected TRegister _MAXDirect;
        protected TRegister _MAXEN_Trigout;
        protected TRegister _MAXPLLCE;
        protected TRegister _MAXPLLLE;
        protected TRegister _MAXPLLDAT;
        protected TRegister _MAXPLLCLK;
        protected TRegister _MAXMode;

        /// <summary>
        /// Created by the constructor after the register handles exist; both stay null if
        /// construction throws before that point.
        /// </summary>
        public II2C i2c;
        public IRegDAC RegDac1;

        /// <summary>
        /// Bit 2 of byte 0xF0; MAXDirect and MAXEN_Trigout below are bits 1 and 0 of the same byte.
        /// </summary>
        public byte MAXDirectAtt
        {
            get { return (byte)_MAXDirectAtt.Get(); }
            set { _MAXDirectAtt.Set(value); }
        }

        public byte MAXDirect
        {
            get { return (byte)_MAXDirect.Get(); }
            set { _MAXDirect.Set(value); }
        }

        public byte MAXEN_Trigout
        {
            get { return (byte)_MAXEN_Trigout.Get(); }
            set { _MAXEN_Trigout.Set(value); }
        }

        /// <summary>
        /// The four PLL properties are bits 3 down to 0 of byte 0xF4.
        /// </summary>
        public byte MAXPLLCE
        {
            get { return (byte)_MAXPLLCE.Get(); }
            set { _MAXPLLCE.Set(value); }
        }

        public byte MAXPLLLE
        {
            get { return (byte)_MAXPLLLE.Get(); }
            set { _MAXPLLLE.Set(value); }
        }

        public byte MAXPLLDAT
        {
            get { return (byte)_MAXPLLDAT.Get(); }
            set { _MAXPLLDAT.Set(value); }
        }

        public byte MAXPLLCLK
        {
            get { return (byte)_MAXPLLCLK.Get(); }
            set { _MAXPLLCLK.Set(value); }
        }

        /// <summary>
        /// Four-bit field in the low nibble of 0xF8, so values 0 to 15 fit.
        /// </summary>
        public byte MAXMode
        {
            get { return (byte)_MAXMode.Get(); }
            set { _MAXMode.Set(value); }
        }

        #endregion Register Definitions
        #region public accessor properties

        /// <summary>
        /// MCR reads and writes the whole byte 0x00; the six properties after it address fields of
        /// that same byte.
        /// </summary>
        public byte MCR { get { return (byte)_MCR.Get(); } set { _MCR.Set(value); } }
        public byte INTPMODE { get { return (byte)_INTPMODE.Get(); } set { _INTPMODE.Set(value); } }
        public byte FIFOCLR { get { return (byte)_FIFOCLR.Get(); } set { _FIFOCLR.Set(value); } }
        public byte GENABLE { get { return (byte)_GENABLE.Get(); } set { _GENABLE.Set(value); } }
        public byte PDENABLE { get { return (byte)_PDENABLE.Get(); } set { _PDENABLE.Set(value); } }
        public byte PDADDCLR { get { return (byte)_PDADDCLR.Get(); } set { _PDADDCLR.Set(value); } }
        public byte EXTFORMAT { get { return (byte)_EXTFORMAT.Get(); } set { _EXTFORMAT.Set(value); } }

        /// <summary>
        /// Read-only status bits, except FOVERRUN, which also accepts a write.
        /// </summary>
        public byte FEMPTY { get { return (byte)_FEMPTY.Get(); } }
        public byte FAEMPTY { get { return (byte)_FAEMPTY.Get(); } }
        public byte FOVERRUN { get { return (byte)_FOVERRUN.Get(); } set { _FOVERRUN.Set(value); } }
        public byte OFEMPTY { get { return (byte)_OFEMPTY.Get(); } }
        public byte OFFULL { get { return (byte)_OFFULL.Get(); } }
        public byte NGPR { get { return (byte)_NGPR.Get(); } }

        /// <summary>
        /// The WDG and PD properties go to the same three offsets, so setting WDGOFF also changes
        /// what PDOFF reads.
        /// </summary>
        public uint WDGOFF { get { return _WDGOFF.Get(); } set { _WDGOFF.Set(value); } }
        public uint WDGLEN { get { return _WDGLEN.Get(); } set { _WDGLEN.Set(value); } }
        public uint WDGNA { get { return _WDGNA.Get(); } set { _WDGNA.Set(value); } }

        /// <summary>
        /// PDTRANS and PDGATENUM map the same whole byte at 0x0F, so each reads back what the other
        /// wrote.
        /// </summary>
        public uint PDOFF { get { return _PDOFF.Get(); } set { _PDOFF.Set(value); } }
        public uint PDGLEN { get { return _PDGLEN.Get(); } set { _PDGLEN.Set(value); } }
        public ushort PDTHRES { get { return (ushort)_PDTHRES.Get(); } set { _PDTHRES.Set(value); } }
        public byte PDMODEEN { get { return (byte)_PDMODEEN.Get(); } set { _PDMODEEN.Set(value); } }
        public byte PDMODEABS { get { return (byte)_PDMODEABS.Get(); } set { _PDMODEABS.Set(value); } }
        public byte PDTRANS { get { return (byte)_PDTRANS.Get(); } set { _PDTRANS.Set(value); } }
        public byte PDGATENUM { get { return (byte)_PDGATENUM.Get(); } set { _PDGATENUM.Set(value); } }
        /// <summary>
        /// Each GPRS field is three bits wide (mask 0x07 or 0x70), so only 0 to 7 fit.
        /// </summary>
        public byte GPRS0 { get { return (byte)_GPRS0.Get(); } set { _GPRS0.Set(value); } }
        public byte GPRS1 { get { return (byte)_GPRS1.Get(); } set { _GPRS1.Set(value); } }
        public byte GPRS2 { get { return (byte)_GPRS2.Get(); } set { _GPRS2.Set(value); } }
        public byte GPRS3 { get { return (byte)_GPRS3.Get(); } set { _GPRS3.Set(value); } }
        public byte GPRS4 { get { return (byte)_GPRS4.Get(); } set { _GPRS4.Set(value); } }
        public byte GPRS5 { get { return (byte)_GPRS5.Get(); } set { _GPRS5.Set(value); } }
        public byte GPRS6 { get { return (byte)_GPRS6.Get(); } set { _GPRS6.Set(value); } }
        public byte GPRS7 { get { return (byte)_GPRS7.Get(); } set { _GPRS7.Set(value); } }
        /// <summary>
        /// Each FOLn property is two register operations: write n-1 into RSSEL, then access the
        /// shared FOL handle. For example, reading FOL2LEN writes 1 to RSSEL and then reads the
        /// long at 0x18. RSSEL stays at that bank afterwards, so a later direct use of the shared
        /// handles sees whichever bank was selected last.
        /// </summary>
        public uint FOL1OFF { get { _RSSEL.Set(0); return _FOLOFF.Get(); } set { _RSSEL.Set(0); _FOLOFF.Set(value); } }
        public uint FOL1LEN { get { _RSSEL.Set(0); return _FOLLEN.Get(); } set { _RSSEL.Set(0); _FOLLEN.Set(value); } }
        public ushort FOL1THRES { get { _RSSEL.Set(0); return (ushort)_FOLTHRES.Get(); } set { _RSSEL.Set(0); _FOLTHRES.Set(value); } }
        public byte FOL1MODEA { get { _RSSEL.Set(0); return (byte)_FOLMODEA.Get(); } set { _RSSEL.Set(0); _FOLMODEA.Set(value); } }
        public byte FOL1MODEPT { get { _RSSEL.Set(0); return (byte)_FOLMODEPT.Get(); } set { _RSSEL.Set(0); _FOLMODEPT.Set(value); } }
        public uint FOL2OFF { get { _RSSEL.Set(1); return _FOLOFF.Get(); } set { _RSSEL.Set(1); _FOLOFF.Set(value); } }
        public uint FOL2LEN { get { _RSSEL.Set(1); return _FOLLEN.Get(); } set { _RSSEL.Set(1); _FOLLEN.Set(value); } }
        public ushort FOL2THRES { get { _RSSEL.Set(1); return (ushort)_FOLTHRES.Get(); } set { _RSSEL.Set(1); _FOLTHRES.Set(value); } }
        public byte FOL2MODEA { get { _RSSEL.Set(1); return (byte)_FOLMODEA.Get(); } set { _RSSEL.Set(1); _FOLMODEA.Set(value); } }
        public byte FOL2MODEPT { get { _RSSEL.Set(1); return (byte)_FOLMODEPT.Get(); } set { _RSSEL.Set(1); _FOLMODEPT.Set(value); } }
        /// <summary>
        /// Only banks 2 and 4 expose the REF bit, bit 0 of 0x1E.
        /// </summary>
        public byte FOL2REF { get { _RSSEL.Set(1); return (byte)_FOLREF.Get(); } set { _RSSEL.Set(1); _FOLREF.Set(value); } }
        public uint FOL3OFF { get { _RSSEL.Set(2); return _FOLOFF.Get(); } set { _RSSEL.Set(2); _FOLOFF.Set(value); } }
        public uint FOL3LEN { get { _RSSEL.Set(2); return _FOLLEN.Get(); } set { _RSSEL.Set(2); _FOLLEN.Set(value); } }
        public ushort FOL3THRES { get { _RSSEL.Set(2); return (ushort)_FOLTHRES.Get(); } set { _RSSEL.Set(2); _FOLTHRES.Set(value); } }
        public byte FOL3MODEA { get { _RSSEL.Set(2); return (byte)_FOLMODEA.Get(); } set { _RSSEL.Set(2); _FOLMODEA.Set(value); } }
        public byte FOL3MODEPT { get { _RSSEL.Set(2); return (byte)_FOLMODEPT.Get(); } set { _RSSEL.Set(2); _FOLMODEPT.Set(value); } }
        public uint FOL4OFF { get { _RSSEL.Set(3); return _FOLOFF.Get(); } set { _RSSEL.Set(3); _FOLOFF.Set(value); } }
        public uint FOL4LEN { get { _RSSEL.Set(3); return _FOLLEN.Get(); } set { _RSSEL.Set(3); _FOLLEN.Set(value); } }
        public ushort FOL4THRES { get { _RSSEL.Set(3); return (ushort)_FOLTHRES.Get(); } set { _RSSEL.Set(3); _FOLTHRES.Set(value); } }
        public byte FOL4MODEA { get { _RSSEL.Set(3); return (byte)_FOLMODEA.Get(); } set { _RSSEL.Set(3); _FOLMODEA.Set(value); } }
        public byte FOL4MODEPT { get { _RSSEL.Set(3); return (byte)_FOLMODEPT.Get(); } set { _RSSEL.Set(3); _FOLMODEPT.Set(value); } }
        public byte FOL4REF { get { _RSSEL.Set(3); return (byte)_FOLREF.Get(); } set { _RSSEL.Set(3); _FOLREF.Set(value); } }
        /// <summary>
        /// Bank 6 is used only here. FOLNEGOFF is a word at 0x14, where FOLOFF also starts.
        /// </summary>
        public ushort FOLNEGOFF { get { _RSSEL.Set(6); return (ushort)_FOLNEGOFF.Get(); } set { _RSSEL.Set(6); _FOLNEGOFF.Set(value); } }

        /// <summary>
        /// ENCMODE is the whole byte 0x20; ENCSLSTART through ENCZEROCE are its bits 7 down to 0.
        /// </summary>
        public byte ENCMODE { get { return (byte)_ENCMODE.Get(); } set { _ENCMODE.Set(value); } }
        /// <summary>
        /// ENCSLSTART and ENCCLRCNT have no getter, so they can only be written.
        /// </summary>
        public byte ENCSLSTART { set { _ENCSLSTART.Set(value); } }
        public byte ENCCLRCNT { set { _ENCCLRCNT.Set(value); } }
        public byte ENCREAD { get { return (byte)_ENCREAD.Get(); } set { _ENCREAD.Set(value); } }
        public byte ENCDIR { get { return (byte)_ENCDIR.Get(); } set { _ENCDIR.Set(value); } }
        public byte ENCDIRPOL { get { return (byte)_ENCDIRPOL.Get(); } set { _ENCDIRPOL.Set(value); } }
        public byte ENCTRIGEN { get { return (byte)_ENCTRIGEN.Get(); } set { _ENCTRIGEN.Set(value); } }
        public byte ENCZEROEDGE { get { return (byte)_ENCZEROEDGE.Get(); } set { _ENCZEROEDGE.Set(value); } }
        public byte ENCZEROCE { get { return (byte)_ENCZEROCE.Get(); } set { _ENCZEROCE.Set(value); } }
        /// <summary>
        /// ENCICR is the whole byte 0x21 holding the next five fields; ENCPOWEROK in bit 7 is
        /// read-only.
        /// </summary>
        public byte ENCICR { get { return (byte)_ENCICR.Get(); } set { _ENCICR.Set(value); } }

        public byte ENCPOWEROK { get { return (byte)_ENCPOWEROK.Get(); } }
        public byte ENCCWMODE { get { return (byte)_ENCCWMODE.Get(); } set { _ENCCWMODE.Set(value); } }
        /// <summary>
        /// Two-bit field in bits 3 and 4, so values 0 to 3 fit.
        /// </summary>
        public byte ENCSELECT { get { return (byte)_ENCSELECT.Get(); } set { _ENCSELECT.Set(value); } }
        public byte ENCSDMODE { get { return (byte)_ENCSDMODE.Get(); } set { _ENCSDMODE.Set(value); } }
        public byte ENCPOWER { get { return (byte)_ENCPOWER.Get(); } set { _ENCPOWER.Set(value); } }
        public ushort ENCINC { get { return (ushort)_ENCINC.Get(); } set { _ENCINC.Set(value); } }

        public uint ENCLLP { get { return _ENCLLP.Get(); } set { _ENCLLP.Set(value); } }
        public uint ENCULP { get { return _ENCULP.Get(); } set { _ENCULP.Set(value); } }
        /// <summary>
        /// Reading first sets the ENCREAD bit and then reads the long at 0x2C. Writing accepts only
        /// zero, which sets ENCCLRCNT instead of writing the position register. Any other value
        /// throws exFPGARegister without touching the hardware.
        /// </summary>
        public uint ENCCP
        {
            get { _ENCREAD.Set(1); return _ENCCP.Get(); }
            set
            {
                if (value == 0) _ENCCLRCNT.Set(1);
                else throw new exFPGARegister("Encoder Current Position Register can only be set to zero");
            }}
        /// <summary>
        /// Read-only word at 0x30.
        /// </summary>
        public ushort ENCTRIGCOUNT { get { return (ushort)_ENCTRIGCOUNT.Get(); } }

        public byte DUALTRIGGERENABLE { get { return (byte)_DUALTRIGGERENABLE.Get(); } set { _DUALTRIGGERENABLE.Set(value); } }
        public byte ENCHIDIR { get { return (byte)_ENCHIDIR.Get(); } set { _ENCHIDIR.Set(value); } }
        public byte ENCLOWDIR { get { return (byte)_ENCLOWDIR.Get(); } set { _ENCLOWDIR.Set(value); } }
        public ushort ENCDATA { get { return (ushort)_ENCDATA.Get(); } set { _ENCDATA.Set(value); } }

        public ushort DUALTRIGGERDELAY1 { get { return (ushort)_DUALTRIGGERDELAY1.Get(); } set { _DUALTRIGGERDELAY1.Set(value); } }
        public ushort DUALTRIGGERDELAY2 { get { return (ushort)_DUALTRIGGERDELAY2.Get(); } set { _DUALTRIGGERDELAY2.Set(value); } }

        /// <summary>
        /// Read-only long at 0x40.
        /// </summary>
        public uint DATA { get { return _DATA.Get(); } }
        /// <summary>
        /// Writing zero stores 0 into the long at 0x78. Any other value throws exFPGARegister and
        /// leaves the register unchanged.
        /// </summary>
        public uint TRANSFERCNT
        {
            set { if (value == 0) _TRANSFERCNT.Set(0); else throw new exFPGARegister("Transfer Count Register can only be set to zero"); }
            get { return _TRANSFERCNT.Get(); } }

        /// <summary>
        /// The raw uint is cast to int, so with default unchecked arithmetic, counts of 0x80000000
        /// and above read back negative.
        /// </summary>
        public int TIMER { get { return (int)_TIMER.Get(); } set { _TIMER.Set((uint)value); } }
        public uint FPGAVERSION { get { return _FPGAVERSION.Get(); } }


        /// <summary>
        /// The setter ignores its value and always writes 0, so TRIGCNT = 5 clears the count just
        /// as TRIGCNT = 0 does.
        /// </summary>
        public uint TRIGCNT { get { return _TRIGCNT.Get(); } set { _TRIGCNT.Set(0); } }

        /// <summary>
        /// ACR is the whole byte 0x80 holding LED1 through PLLPRILOCK in bits 7 down to 0.
        /// </summary>
        public byte ACR { get { return (byte)_ACR.Get(); } set { _ACR.Set(value); } }
        public byte LED1 { get { return (byte)_LED1.Get(); } set { _LED1.Set(value); } }
        public byte LED0 { get { return (byte)_LED0.Get(); } set { _LED0.Set(value); } }
        public byte PPPRE { get { return (byte)_PPPRE.Get(); } set { _PPPRE.Set(value); } }
        public byte GENCLR { get { return (byte)_GENCLR.Get(); } set { _GENCLR.Set(value); } }
        public byte DMAABORT { get { return (byte)_DMAABORT.Get(); } set { _DMAABORT.Set(value); } }
        public byte AENABLE { get { return (byte)_AENABLE.Get(); } set { _AENABLE.Set(value); } }
        /// <summary>
        /// The PLL lock bits have no setter.
        /// </summary>
        public byte PLLSECLOCK { get { return (byte)_PLLSECLOCK.Get(); } }
        public byte PLLPRILOCK { get { return (byte)_PLLPRILOCK.Get(); } }

        /// <summary>
        /// AMR is the whole byte 0x81. ACS is a read-only four-bit field giving 0 to 15.
        /// </summary>
        public byte AMR { get { return (byte)_AMR.Get(); } set { _AMR.Set(value); } }
        public byte AOFOVERFLOW { get { return (byte)_AOFOVERFLOW.Get(); } set { _AOFOVERFLOW.Set(value); } }
        public byte AOFEMPTY { get { return (byte)_AOFEMPTY.Get(); } }
        public byte ACS { get { return (byte)_ACS.Get(); } }
        public byte ADDIRECT { get { return (byte)_ADDIRECT.Get(); } set { _ADDIRECT.Set(value); } }
        public byte PRETRIGGER { get { return (byte)_PRETRIGGER.Get(); } set { _PRETRIGGER.Set(value); } }



        public ushort FPOSTDELAY { get { return (ushort)_FPOSTDELAY.Get(); } set { _FPOSTDELAY.Set(value); } }
        public uint CPOSTDELAY { get { return _CPOSTDELAY.Get(); } set { _CPOSTDELAY.Set(value); } }
        public uint CACQLEN { get { return _CACQLEN.Get(); } set { _CACQLEN.Set(value); } }
        public uint ACQLEN { get { return _ACQLEN.Get(); } set { _ACQLEN.Set(value); } }
        public uint NUMWF { get { return _NUMWF.Get(); } set { _NUMWF.Set(value); } }

        /// <summary>
        /// ATC is the whole byte 0x94. TRIGSRC is three bits, so 0 to 7 fit.
        /// </summary>
        public byte ATC { get { return (byte)_ATC.Get(); } set { _ATC.Set(value); } }
        public byte SWTRIG { get { return (byte)_SWTRIG.Get(); } set { _SWTRIG.Set(value); } }
        public byte TRIGPOL { get { return (byte)_TRIGPOL.Get(); } set { _TRIGPOL.Set(value); } }
        public byte TRIGSRC { get { return (byte)_TRIGSRC.Get(); } set { _TRIGSRC.Set(value); } }

        /// <summary>
        /// BNCCON is the whole byte 0x95. BNCOUT is two bits (0 to 3), and BNCSRC is three bits (0
        /// to 7).
        /// </summary>
        public byte BNCCON { get { return (byte)_BNCCON.Get(); } set { _BNCCON.Set(value); } }
        public byte BNCTERM { get { return (byte)_BNCTERM.Get(); } set { _BNCTERM.Set(value); } }
        public byte BNCOUTEN { get { return (byte)_BNCOUTEN.Get(); } set { _BNCOUTEN.Set(value); } }
        public byte BNCOUT { get { return (byte)_BNCOUT.Get(); } set { _BNCOUT.Set(value); } }
        public byte BNCPOL { get { return (byte)_BNCPOL.Get(); } set { _BNCPOL.Set(value); } }
        public byte BNCSRC { get { return (byte)_BNCSRC.Get(); } set { _BNCSRC.Set(value); } }

        /// <summary>
        /// DACBUSY shares byte 0x96 with the SMC fields, so SMCCON reads it as bit 7.
        /// </summary>
        public byte DACBUSY { get { return (byte)_DACBUSY.Get(); } set { _DACBUSY.Set(value); } }

        public byte SMCCON { get { return (byte)_SMCCON.Get(); } set { _SMCCON.Set(value); } }
        public byte SMCOUT { get { return (byte)_SMCOUT.Get(); } set { _SMCOUT.Set(value); } }
        public byte SMCPOL { get { return (byte)_SMCPOL.Get(); } set { _SMCPOL.Set(value); } }
        public byte SMCSRC { get { return (byte)_SMCSRC.Get(); } set { _SMCSRC.Set(value); } }

        /// <summary>
        /// SAMPLERATE is the whole byte at 0x97; DACDATA is the word at 0x98 that RegDac_212 also
        /// writes.
        /// </summary>
        public byte SAMPLERATE { get { return (byte)_SAMPLERATE.Get(); } set { _SAMPLERATE.Set(value); } }
        public ushort DACDATA { get { return (ushort)_DACDATA.Get(); } set { _DACDATA.Set(value); } }
        /// <summary>
        /// ADCBUSY, ADCREADY and ADCDATA each read the word at 0x9C separately, so a status bit and
        /// the data come from different reads.
        /// </summary>
        public byte ADCBUSY { get { return (byte)_ADCBUSY.Get(); } }
        public byte ADCREADY { get { return (byte)_ADCREADY.Get(); } }
        /// <summary>
        /// Turns the 12-bit raw field into 2048 minus the raw value: raw 0 gives 2048, raw 2048
        /// gives 0, and raw 4095 gives -2047. The result therefore runs from -2047 to 2048, with
        /// larger raw codes giving smaller results.
        /// </summary>
        public int ADCDATA { get { int x = (int)_ADCDATA.Get(); return (-1 * (x - 2048)); } }
        public byte ADCSEL { get { return (byte)_ADCSEL.Get(); } set { _ADCSEL.Set(value); } }

        /// <summary>
        /// These are the same bits I2C_212 drives, so setting them here changes the lines it is
        /// using.
        /// </summary>
        public byte UPWP { get { return (byte)_UPWP.Get(); } set { _UPWP.Set(value); } }
        public byte UPDATAR { get { return (byte)_UPDATAR.Get(); } }
        public byte UPCLKR { get { return (byte)_UPCLKR.Get(); } }
        /// <summary>
        /// UPDATAW and UPCLKW have no getter; their state is seen only through UPDATAR and UPCLKR.
        /// </summary>
        public byte UPDATAW { set { _UPDATAW.Set(value); } }
        public byte UPCLKW { set { _UPCLKW.Set(value); } }


        /// <summary>
        /// MTHOLDOFF is the long at 0xA0, MTCNT the byte at 0xA4, and INTCNT the word at 0xA8.
        /// </summary>
        public uint MTHOLDOFF { get { return _MTHOLDOFF.Get(); } set { _MTHOLDOFF.Set(value); } }
        public byte MTCNT { get { return (byte)_MTCNT.Get(); } set { _MTCNT.Set(value); } }
        public ushort INTCNT { get { return (ushort)_INTCNT.Get(); } set { _INTCNT.Set(value); } }
        /// <summary>
        /// INTFLAG is the whole byte 0xAA, holding INTPENDING in bit 7 and INTENABLE in bit 0.
        /// </summary>
        public byte INTFLAG { get { return (byte)_INTFLAG.Get(); } set { _INTFLAG.Set(value); } }
        public byte INTPENDING { get { return (byte)_INTPENDING.Get(); } set { _INTPENDING.Set(value); } }
        public byte INTENABLE { get { return (byte)_INTENABLE.Get(); } set { _INTENABLE.Set(value); } }
        public byte DISGLITCH { get { return (byte)_DISGLITCH.Get(); } set { _DISGLITCH.Set(value); } }

        /// <summary>
        /// Fields of byte 0xB0; TCRSRC is three bits wide, so 0 to 7 fit.
        /// </summary>
        public byte TCRLE1E { get { return (byte)_TCRLE1E.Get(); } set { _TCRLE1E.Set(value); } }
        public byte TCRLE2E { get { return (byte)_TCRLE2E.Get(); } set { _TCRLE2E.Set(value); } }
        public byte TCRPOL { get { return (byte)_TCRPOL.Get(); } set { _TCRPOL.Set(value); } }
        public byte TCRSRC { get { return (byte)_TCRSRC.Get(); } set { _TCRSRC.Set(value); } }

        /// <summary>
        /// Separate whole bytes at 0xBC to 0xBF. PCBREV decides in SetTGC whether gains are stored
        /// inverted.
        /// </summary>
        public byte ETSRATE { get { return (byte)_ETSRATE.Get(); } set { _ETSRATE.Set(value); } }
        public byte ETSINC { get { return (byte)_ETSINC.Get(); } set { _ETSINC.Set(value); } }
        public byte ETSDELAY { get { return (byte)_ETSDELAY.Get(); } set { _ETSDELAY.Set(value); } }
        public byte PCBREV { get { return (byte)_PCBREV.Get(); } set { _PCBREV.Set(value); } }

        /// <summary>
        /// Bits 4 down to 0 of byte 0xC0; the constructor clears bits 0 to 3.
        /// </summary>
        public byte CHANNELSEL { get { return (byte)_CHANNELSEL.Get(); } set { _CHANNELSEL.Set(value); } }
        public byte ADCCOUPLE { get { return (byte)_ADCCOUPLE.Get(); } set { _ADCCOUPLE.Set(value); } }
        public byte A50TERM { get { return (byte)_A50TERM.Get(); } set { _A50TERM.Set(value); } }
        public byte BDCCOUPLE { get { return (byte)_BDCCOUPLE.Get(); } set { _BDCCOUPLE.Set(value); } }
        public byte B50TERM { get { return (byte)_B50TERM.Get(); } set { _B50TERM.Set(value); } }
        public byte VIDEOENA { get { return (byte)_VIDEOENA.Get(); } set { _VIDEOENA.Set(value); } }
        public byte VIDEOSEL { get { return (byte)_VIDEOSEL.Get(); } set { _VIDEOSEL.Set(value); } }

        /// <summary>
        /// CCR is the whole byte 0xC4. PLLSTATUS in bit 7 is read-only, and CMS is the two low
        /// bits.
        /// </summary>
        public byte CCR { get { return (byte)_CCR.Get(); } set { _CCR.Set(value); } }
        public byte PLLSTATUS { get { return (byte)_PLLSTATUS.Get(); } }
        public byte PLLCILE { get { return (byte)_PLLCILE.Get(); } set { _PLLCILE.Set(value); } }
        public byte PLLSD { get { return (byte)_PLLSD.Get(); } set { _PLLSD.Set(value); } }
        public byte PLLSC { get { return (byte)_PLLSC.Get(); } set { _PLLSC.Set(value); } }
        public byte CMS { get { return (byte)_CMS.Get(); } set { _CMS.Set(value); } }

        /// <summary>
        /// TGC6dBGAIN is backed by _TGCGAIN, bit 4 of 0xD0; SetTGC sets it from BoardRevision.
        /// </summary>
        public byte TGC6dBGAIN { get { return (byte)_TGCGAIN.Get(); } set { _TGCGAIN.Set(value); } }
        public byte TGCRESET { get { return (byte)_TGCRESET.Get(); } set { _TGCRESET.Set(value); } }
        public byte TGCENABLE { get { return (byte)_TGCENABLE.Get(); } set { _TGCENABLE.Set(value); } }
        public byte TGCFOLLOW { get { return (byte)_TGCFOLLOW.Get(); } set { _TGCFOLLOW.Set(value); } }
        public byte TGCTHRES { get { return (byte)_TGCTHRES.Get(); } set { _TGCTHRES.Set(value); } }
        /// <summary>
        /// TGCAPH and TGCAPTW hold the holdoff and gate start that SetTGC writes before the table.
        /// </summary>
        public ushort TGCAPH { get { return (ushort)_TGCAPH.Get(); } set { _TGCAPH.Set(value); } }
        public uint TGCAPTW { get { return _TGCAPTW.Get(); } set { _TGCAPTW.Set(value); } }
        /// <summary>
        /// TGCAPADDR is mapped as a long at 0xD8, but the property is ushort, so reads keep only
        /// the low 16 bits.
        /// </summary>
        public ushort TGCAPADDR { get { return (ushort)_TGCAPADDR.Get(); } set { _TGCAPADDR.Set(value); } }
        public uint TGCAPVALUE { get { return _TGCAPVALUE.Get(); } set { _TGCAPVALUE.Set(value); } }
        public byte TGCPROFILESELECT { get { return (byte)_TGCPROFILESELECT.Get(); } set { _TGCPROFILESELECT.Set(value); } }
        public byte TGCDUALPROFILE { get { return (byte)_TGCDUALPROFILE.Get(); } set { _TGCDUALPROFILE.Set(value); } }

        /// <summary>
        /// FCC is the whole byte 0xFC, holding DONE, STATUS, READY and CONF in bits 3 down to 0.
        /// ProgramFPGA compares the masked byte against expected states.
        /// </summary>
        public byte FCC { get { return (byte)_FCC.Get(); } set { _FCC.Set(value); } }
        public byte FCCDONE { get { return (byte)_FCCDONE.Get(); } }
        public byte FCCSTATUS { get { return (byte)_FCCSTATUS.Get(); } }
        public byte FCCREADY { get { return (byte)_FCCREADY.Get(); } }
        /// <summary>
        /// Sleeps 50 ms before each read and after each write, so every FCCCONF access costs at
        /// least that long.
        /// </summary>
        public byte FCCCONF { get { System.Threading.Thread.Sleep(50); return (byte)_FCCCONF.Get(); } set { _FCCCONF.Set(value); System.Threading.Thread.Sleep(50);; } }
        /// <summary>
        /// FCCDATA reads and writes the byte at offset 0x00, the same offset MCR uses.
        /// </summary>
        public byte FCCDATA { get { return (byte)_FCCDATA.Get(); } set { _FCCDATA.Set(value); } }
        #endregion public accessor properties
        #region Constructor
        /// <summary>
        /// The single-argument form always loads the bitstream.
        /// </summary>
        public FPGA_212(long BoardNumber)
            : this(BoardNumber, true)
        {
        }
        /// <summary>
        /// The order is fixed: base constructor, device-ID check, register creation, optional
        /// programming, then the helpers and default settings. SetupRegisters and CheckDeviceID are
        /// virtual, so an override runs from here before any derived constructor body.
        /// </summary>
        public FPGA_212(long BoardNumber, bool LoadRBF)
            : base(BoardNumber, LoadRBF)
        {
            // Throws exHardware for any ID other than 0x902C or 0x102C, before any register handle
            // is created.
            CheckDeviceID();

            // Runs before the register handles exist and does not use them.
            P.SetDMADesc(393809);

            //
            // Must be set first so TRegister's set implicit hwmaps
            //
            SetupRegisters();

            // ProgramFPGA needs the FCC handles that SetupRegisters has just created; with LoadRBF
            // false, no bitstream is sent.
            if (LoadRBF)
                ProgramFPGA();

            // The helpers receive the register handles themselves, so they act on the same
            // hardware bits as this class's properties.
            i2c = new FPGA_212.I2C_212(_UPDATAR, _UPCLKW, _UPDATAW, _UPWP);
            RegDac1 = new FPGA_212.RegDac_212(_DACDATA, _DACBUSY);
            // Clears bits 0 to 3 of 0xC0; CHANNELSEL in bit 4 is not written here.
            A50TERM = 0x0;
            B50TERM = 0x0;
            ADCCOUPLE = 0x0;
            BDCCOUPLE = 0x0;

            // Writes 1 then 0 to bit 3 of 0xD0, a single pulse that leaves TGCRESET at 0.
            TGCRESET = 0x1;
            TGCRESET = 0x0;

        }
        //
        // This defines the register layout of the FPGA as seen by 
        // register.
        //
        #endregion Constructor
        #region SetupRegisters
        /***************************************************************************
         * SetupRegisters                                                          *
         * ==============                                                          *
         *                                                                         *
         * Create the array of registers.                                          *
         * Links windows software wrapper to the namespace of the define registers *
         ***************************************************************************/
        protected virtual void SetupRegisters()
        {
            // TRegByte, TRegWord and TRegLong map a whole byte, word or long at the given offset.
            // The general TRegister form takes an access size, a mask and the index of the mask's
            // lowest bit; for example, 0x0C0 with 6 is the two-bit field in bits 6 and 7.
            _MCR = new TRegByte(P, 0x00);
            _INTPMODE = new TRegister(P, 0x00, eREG_SIZE.RBW_BYTE, 0x0C0, 6);
            _FIFOCLR = new TRegister(P, 0x00, eREG_SIZE.RBW_BYTE, 0x010, 4);
            _EXTFORMAT = new TRegister(P, 0x00, eREG_SIZE.RBW_BYTE, 0x008, 3);
            _GENABLE = new TRegister(P, 0x00, eREG_SIZE.RBW_BYTE, 0x004, 2);
            _PDENABLE = new TRegister(P, 0x00, eREG_SIZE.RBW_BYTE, 0x002, 1);
            _PDADDCLR = new TRegister(P, 0x00, eREG_SIZE.RBW_BYTE, 0x001, 0);

            // Bits 7 to 3 of 0x01; bits 0 to 2 and byte 0x02 have no handle.
            _FEMPTY = new TRegister(P, 0x01, eREG_SIZE.RBW_BYTE, 0x080, 7);
            _FAEMPTY = new TRegister(P, 0x01, eREG_SIZE.RBW_BYTE, 0x040, 6);
            _FOVERRUN = new TRegister(P, 0x01, eREG_SIZE.RBW_BYTE, 0x020, 5);
            _OFEMPTY = new TRegister(P, 0x01, eREG_SIZE.RBW_BYTE, 0x010, 4);
            _OFFULL = new TRegister(P, 0x01, eREG_SIZE.RBW_BYTE, 0x008, 3);
            // Whole byte at 0x03.
            _NGPR = new TRegByte(P, 0x03);

            /**************************
             * WD Wait                *
             **************************/
            _WDGOFF = new TRegLong(P, 0x04);
            // Same offsets as _PDOFF, _PDGLEN and _PDTHRES below, so the WDG and PD handles alias
            // each other.
            _WDGLEN = new TRegLong(P, 0x08);
            _WDGNA = new TRegLong(P,  0x0c);

             /**************************
             * Pulse Detect           *
             **************************/
            _PDOFF = new TRegLong(P, 0x04);
            // _PDTHRES is a word at 0x0C, the low part of the location _WDGNA maps as a long.
            _PDGLEN = new TRegLong(P, 0x08);
            _PDTHRES = new TRegWord(P, 0x0c);
            _PDMODEEN = new TRegister(P, 0x0e, eREG_SIZE.RBW_BYTE, 0x002, 1);
            _PDMODEABS = new TRegister(P, 0x0e, eREG_SIZE.RBW_BYTE, 0x001, 0);
            _PDTRANS = new TRegByte(P, 0x0f);
            // Both _PDTRANS and _PDGATENUM are the whole byte at 0x0F.
            _PDGATENUM = new TRegByte(P, 0x0f);

            /**************************
             * Fast Threshold         *
             **************************/
            _RSSEL = new TRegister(P, 0x10, eREG_SIZE.RBW_BYTE, 0x007, 0);
            // Byte 0x14 carries _GPRS7 and _GPRS6 here and is also the first byte of _FOLOFF and
            // _FOLNEGOFF below.
            _GPRS1 = new TRegister(P, 0x11, eREG_SIZE.RBW_BYTE, 0x070, 4);
            _GPRS0 = new TRegister(P, 0x11, eREG_SIZE.RBW_BYTE, 0x007, 0);
            _GPRS3 = new TRegister(P, 0x12, eREG_SIZE.RBW_BYTE, 0x070, 4);
            _GPRS2 = new TRegister(P, 0x12, eREG_SIZE.RBW_BYTE, 0x007, 0);
            _GPRS5 = new TRegister(P, 0x13, eREG_SIZE.RBW_BYTE, 0x070, 4);
            _GPRS4 = new TRegister(P, 0x13, eREG_SIZE.RBW_BYTE, 0x007, 0);
            _GPRS7 = new TRegister(P, 0x14, eREG_SIZE.RBW_BYTE, 0x070, 4);
            _GPRS6 = new TRegister(P, 0x14, eREG_SIZE.RBW_BYTE, 0x007, 0);
            // The FOL handles are reused for every bank; only the value in _RSSEL tells them
            // apart.
            _FOLOFF = new TRegLong(P, 0x14);
            _FOLLEN = new TRegLong(P, 0x18);
            _FOLTHRES = new TRegWord(P, 0x1c);
            _FOLMODEA = new TRegister(P, 0x1e, eREG_SIZE.RBW_BYTE, 0x080, 7);
            _FOLMODEPT = new TRegister(P, 0x1e, eREG_SIZE.RBW_BYTE, 0x040, 6);
            _FOLREF = new TRegister(P, 0x1e, eREG_SIZE.RBW_BYTE, 0x001, 0);
            // A word at the same offset as _FOLOFF, reached with _RSSEL set to 6.
            _FOLNEGOFF = new TRegWord(P, 0x14);

            /**************************
             * Setup Block            *
             **************************/
            _ENCMODE = new TRegByte(P, 0x20);
            // Bits 7 down to 0 of 0x20, one handle per bit.
            _ENCSLSTART = new TRegister(P, 0x20, eREG_SIZE.RBW_BYTE, 0x080, 7);
            _ENCCLRCNT = new TRegister(P, 0x20, eREG_SIZE.RBW_BYTE, 0x040, 6);
            _ENCREAD = new TRegister(P, 0x20, eREG_SIZE.RBW_BYTE, 0x020, 5);
            _ENCDIR = new TRegister(P, 0x20, eREG_SIZE.RBW_BYTE, 0x010, 4);
            _ENCDIRPOL = new TRegister(P, 0x20, eREG_SIZE.RBW_BYTE, 0x008, 3);
            _ENCTRIGEN = new TRegister(P, 0x20, eREG_SIZE.RBW_BYTE, 0x004, 2);
            _ENCZEROEDGE = new TRegister(P, 0x20, eREG_SIZE.RBW_BYTE, 0x002, 1);
            _ENCZEROCE = new TRegister(P, 0x20, eREG_SIZE.RBW_BYTE, 0x001, 0);

            // _ENCICR maps the whole byte 0x21 that the next five bit fields live in.
            _ENCICR = new TRegByte(P, 0x21);
            _ENCPOWEROK = new TRegister(P, 0x21, eREG_SIZE.RBW_BYTE, 0x080, 7);
            _ENCCWMODE = new TRegister(P, 0x21, eREG_SIZE.RBW_BYTE, 0x020, 5);
            // Mask 0x18 with index 3 is a two-bit field, values 0 to 3.
            _ENCSELECT = new TRegister(P, 0x21, eREG_SIZE.RBW_BYTE, 0x018, 3);
            _ENCSDMODE = new TRegister(P, 0x21, eREG_SIZE.RBW_BYTE, 0x004, 2);
            _ENCPOWER = new TRegister(P, 0x21, eREG_SIZE.RBW_BYTE, 0x001, 0);

            // Encoder word and longs run from 0x22 to 0x2C, followed by the trigger-count word at
            // 0x30.
            _ENCINC = new TRegWord(P, 0x22);
            _ENCLLP = new TRegLong(P, 0x24);
            _ENCULP = new TRegLong(P, 0x28);
            _ENCCP = new TRegLong(P, 0x2c);
            _ENCTRIGCOUNT = new TRegWord(P, 0x30);
            // Bits 7, 2 and 0 of byte 0x32; the word at 0x34 follows.
            _DUALTRIGGERENABLE = new TRegister(P, 0x32, eREG_SIZE.RBW_BYTE, 0x080, 7);
            _ENCHIDIR = new TRegister(P, 0x32, eREG_SIZE.RBW_BYTE, 0x004, 2);
            _ENCLOWDIR = new TRegister(P, 0x32, eREG_SIZE.RBW_BYTE, 0x001, 0);
            _ENCDATA = new TRegWord(P, 0x34);
            // Two words at 0x3C and 0x3E.
            _DUALTRIGGERDELAY1 = new TRegWord(P, 0x3c);
            _DUALTRIGGERDELAY2 = new TRegWord(P, 0x3e);

            /**************************
             * Data Access            *
             **************************/
            _DATA = new TRegLong(P, 0x40);
            // Counters at 0x68 and 0x6C, transfer count at 0x78 and version at 0x7C.
            _TRIGCNT = new TRegLong(P, 0x68);
            _TIMER = new TRegLong(P, 0x6c);
            _TRANSFERCNT = new TRegLong(P, 0x78);
            _FPGAVERSION = new TRegLong(P, 0x7c);

            /**************************
             * Config Block           *
             **************************/
            _ACR = new TRegByte(P, 0x80);
            // Bits 7 down to 0 of 0x80, one handle per bit.
            _LED1 = new TRegister(P, 0x80, eREG_SIZE.RBW_BYTE, 0x80, 7);
            _LED0 = new TRegister(P, 0x80, eREG_SIZE.RBW_BYTE, 0x40, 6);
            _PPPRE = new TRegister(P, 0x80, eREG_SIZE.RBW_BYTE, 0x20, 5);
            _GENCLR = new TRegister(P, 0x80, eREG_SIZE.RBW_BYTE, 0x10, 4);
            _DMAABORT = new TRegister(P, 0x80, eREG_SIZE.RBW_BYTE, 0x08, 3);
            _AENABLE = new TRegister(P, 0x80, eREG_SIZE.RBW_BYTE, 0x04, 2);
            _PLLSECLOCK = new TRegister(P, 0x80, eREG_SIZE.RBW_BYTE, 0x2, 1);
            _PLLPRILOCK = new TRegister(P, 0x80, eREG_SIZE.RBW_BYTE, 0x1, 0);

            _AMR = new TRegByte(P, 0x81);
            _AOFOVERFLOW = new TRegister(P, 0x81, eREG_SIZE.RBW_BYTE, 0x80, 7);
            _AOFEMPTY = new TRegister(P, 0x81, eREG_SIZE.RBW_BYTE, 0x40, 6);
            // Mask 0x3C with index 2 is a four-bit field, values 0 to 15.
            _ACS = new TRegister(P, 0x81, eREG_SIZE.RBW_BYTE, 0x3C, 2);
            _ADDIRECT = new TRegister(P, 0x81, eREG_SIZE.RBW_BYTE, 0x2, 1);
            _PRETRIGGER = new TRegister(P, 0x81, eREG_SIZE.RBW_BYTE, 0x1, 0);

            // _FPOSTDELAY is a single byte at 0x82; the longs start at 0x84.
            _FPOSTDELAY = new TRegByte(P, 0x82);
            _CPOSTDELAY = new TRegLong(P, 0x84);
            _CACQLEN = new TRegLong(P, 0x88);
            _ACQLEN = new TRegLong(P, 0x8c);
            _NUMWF = new TRegLong(P, 0x90);

            _ATC = new TRegByte(P, 0x94);
            _SWTRIG = new TRegister(P, 0x94, eREG_SIZE.RBW_BYTE, 0x80, 7);
            _TRIGPOL = new TRegister(P, 0x94, eREG_SIZE.RBW_BYTE, 0x08, 3);
            _TRIGSRC = new TRegister(P, 0x94, eREG_SIZE.RBW_BYTE, 0x07, 0);

            _BNCCON = new TRegByte(P, 0x95);
            _BNCTERM = new TRegister(P, 0x95, eREG_SIZE.RBW_BYTE, 0x80, 7);
            _BNCOUTEN = new TRegister(P, 0x95, eREG_SIZE.RBW_BYTE, 0x40, 6);
            _BNCOUT = new TRegister(P, 0x95, eREG_SIZE.RBW_BYTE, 0x30, 4);
            _BNCPOL = new TRegister(P, 0x95, eREG_SIZE.RBW_BYTE, 0x08, 3);
            _BNCSRC = new TRegister(P, 0x95, eREG_SIZE.RBW_BYTE, 0x07, 0);

            _SMCCON = new TRegByte(P, 0x96);
            // The DAC busy flag is bit 7 of the SMC byte 0x96, next to the SMC fields in bits 0 to
            // 5.
            _DACBUSY = new TRegister(P, 0x96, eREG_SIZE.RBW_BYTE, 0x80, 7);
            _SMCOUT = new TRegister(P, 0x96, eREG_SIZE.RBW_BYTE, 0x30, 4);
            _SMCPOL = new TRegister(P, 0x96, eREG_SIZE.RBW_BYTE, 0x08, 3);
            _SMCSRC = new TRegister(P, 0x96, eREG_SIZE.RBW_BYTE, 0x07, 0);

            _SAMPLERATE = new TRegByte(P, 0x97);
            _DACDATA = new TRegWord(P, 0x98);
            // Word access to 0x9C: bit 15, bit 12, and the 12-bit field 0x0FFF that ADCDATA
            // rescales.
            _ADCBUSY = new TRegister(P, 0x9c, eREG_SIZE.RBW_WORD, 0x8000, 15);
            _ADCREADY = new TRegister(P, 0x9c, eREG_SIZE.RBW_WORD, 0x1000, 12);
            _ADCDATA = new TRegister(P, 0x9c, eREG_SIZE.RBW_WORD, 0x0FFF, 0);
            // Low nibble of 0x9E, so 0 to 15 fit.
            _ADCSEL = new TRegister(P, 0x9e, eREG_SIZE.RBW_BYTE, 0x0F, 0);

            // Bits 4 to 0 of 0x9F, handed to I2C_212 by the constructor.
            _UPWP = new TRegister(P, 0x9f, eREG_SIZE.RBW_BYTE, 0x10, 4);
            _UPDATAR = new TRegister(P, 0x9f, eREG_SIZE.RBW_BYTE, 0x08, 3);
            _UPCLKR = new TRegister(P, 0x9f, eREG_SIZE.RBW_BYTE, 0x04, 2);
            _UPDATAW = new TRegister(P, 0x9f, eREG_SIZE.RBW_BYTE, 0x02, 1);
            _UPCLKW = new TRegister(P, 0x9f, eREG_SIZE.RBW_BYTE, 0x01, 0);

            _MTHOLDOFF = new TRegLong(P, 0xa0);
            _MTCNT = new TRegByte(P, 0xa4);
            _INTCNT = new TRegWord(P, 0xa8);
            _INTFLAG = new TRegByte(P, 0xaa);
            // Bits 7 and 0 of the byte _INTFLAG maps whole.
            _INTPENDING = new TRegister(P, 0xaa, eREG_SIZE.RBW_BYTE, 0x80, 7);
            _INTENABLE = new TRegister(P, 0xaa, eREG_SIZE.RBW_BYTE, 0x01, 0);
            _DISGLITCH = new TRegister(P, 0xab, eREG_SIZE.RBW_BYTE, 0x01, 0);

            // Byte 0xB0: bits 5, 4 and 3, and a three-bit field in bits 0 to 2.
            _TCRLE1E = new TRegister(P, 0xb0, eREG_SIZE.RBW_BYTE, 0x20, 5);
            _TCRLE2E = new TRegister(P, 0xb0, eREG_SIZE.RBW_BYTE, 0x10, 4);
            _TCRPOL = new TRegister(P, 0xb0, eREG_SIZE.RBW_BYTE, 0x08, 3);
            _TCRSRC = new TRegister(P, 0xb0, eREG_SIZE.RBW_BYTE, 0x07, 0);

            _ETSRATE = new TRegByte(P, 0xbc);
            _ETSINC = new TRegByte(P, 0xbd);
            _ETSDELAY = new TRegByte(P, 0xbe);
            _PCBREV = new TRegByte(P, 0xbf);

            // Bits 4 down to 0 of 0xC0.
            _CHANNELSEL = new TRegister(P, 0xC0, eREG_SIZE.RBW_BYTE, 0x10, 4);
            _ADCCOUPLE = new TRegister(P, 0xC0, eREG_SIZE.RBW_BYTE, 0x8, 3);
            _A50TERM = new TRegister(P, 0xC0, eREG_SIZE.RBW_BYTE, 0x4, 2);
            _BDCCOUPLE = new TRegister(P, 0xC0, eREG_SIZE.RBW_BYTE, 0x2, 1);
            _B50TERM = new TRegister(P, 0xC0, eREG_SIZE.RBW_BYTE, 0x1, 0);

            _VIDEOENA = new TRegister(P, 0xC1, eREG_SIZE.RBW_BYTE, 0x8, 3);
            _VIDEOSEL = new TRegister(P, 0xC1, eREG_SIZE.RBW_BYTE, 0x07, 0);

            _CCR = new TRegByte(P, 0xC4);
            _PLLSTATUS = new TRegister(P, 0xC4, eREG_SIZE.RBW_BYTE, 0x80, 7);
            _PLLCILE = new TRegister(P, 0xC4, eREG_SIZE.RBW_BYTE, 0x40, 6);
            _PLLSD   = new TRegister(P, 0xC4, eREG_SIZE.RBW_BYTE, 0x20, 5);
            _PLLSC   = new TRegister(P, 0xC4, eREG_SIZE.RBW_BYTE, 0x10, 4);
            // Mask 0x03 is a two-bit field, values 0 to 3.
            _CMS = new TRegister(P, 0xC4, eREG_SIZE.RBW_BYTE, 0x03, 0);

            // Bits 7, 6, 4, 3, 2, 1 and 0 of 0xD0; bit 5 has no handle.
            _TGCPROFILESELECT = new TRegister(P, 0xD0, eREG_SIZE.RBW_BYTE, 0x80, 7);
            _TGCDUALPROFILE = new TRegister(P, 0xD0, eREG_SIZE.RBW_BYTE, 0x40, 6);
            _TGCGAIN = new TRegister(P, 0xD0, eREG_SIZE.RBW_BYTE, 0x10, 4);
            _TGCRESET = new TRegister(P, 0xD0, eREG_SIZE.RBW_BYTE, 0x08, 3);
            _TGCENABLE = new TRegister(P, 0xD0, eREG_SIZE.RBW_BYTE, 0x04, 2);
            _TGCFOLLOW = new TRegister(P, 0xD0, eREG_SIZE.RBW_BYTE, 0x02, 1);
            _TGCTHRES = new TRegister(P, 0xD0, eREG_SIZE.RBW_BYTE, 0x01, 0);

            // The AP word at 0xD2 and longs at 0xD4, 0xD8 and 0xDC that SetTGC writes.
            _TGCAPH = new TRegWord(P, 0xD2);
            _TGCAPTW = new TRegLong(P, 0xD4);
            _TGCAPADDR = new TRegLong(P, 0xD8);
            _TGCAPVALUE = new TRegLong(P, 0xDC);

            // Byte 0xFC: the whole byte for status comparisons, plus bits 3 to 0.
            _FCC = new TRegByte(P, 0xfc);
            _FCCDONE = new TRegister(P, 0xfc, eREG_SIZE.RBW_BYTE, 0x08, 3);
            _FCCSTATUS = new TRegister(P, 0xfc, eREG_SIZE.RBW_BYTE, 0x04, 2);
            _FCCREADY = new TRegister(P, 0xfc, eREG_SIZE.RBW_BYTE, 0x02, 1);
            _FCCCONF = new TRegister(P, 0xfc, eREG_SIZE.RBW_BYTE, 0x01, 0);

            // The configuration data register is the whole byte at offset 0x00, the same offset
            // _MCR maps.
            _FCCDATA = new TRegByte(P, 0x00);

            // Bits 2 to 0 of 0xF0 and bits 3 to 0 of 0xF4.
            _MAXDirectAtt = new TRegister(P, 0xF0, eREG_SIZE.RBW_BYTE, 0x4, 2);
            _MAXDirect = new TRegister(P, 0xF0, eREG_SIZE.RBW_BYTE, 0x2, 1);
            _MAXEN_Trigout = new TRegister(P, 0xF0, eREG_SIZE.RBW_BYTE, 0x1, 0);
            _MAXPLLCE = new TRegister(P, 0xF4, eREG_SIZE.RBW_BYTE, 0x8, 3);
            _MAXPLLLE = new TRegister(P, 0xF4, eREG_SIZE.RBW_BYTE, 0x4, 2);
            _MAXPLLDAT = new TRegister(P, 0xF4, eREG_SIZE.RBW_BYTE, 0x2, 1);
            _MAXPLLCLK = new TRegister(P, 0xF4, eREG_SIZE.RBW_BYTE, 0x1, 0);
            // Four-bit field in the low nibble of 0xF8.
            _MAXMode = new TRegister(P, 0xF8, eREG_SIZE.RBW_BYTE, 0xF, 0);
        }
        #endregion SetupRegisters

        #region Class RegDac_212
        /********************************************************
         * The RegDAC class supports the 212 style of the DAC.  *
         ********************************************************/
        protected class RegDac_212 : IRegDAC
        {
            /// <summary>
            /// Handles passed in by the owning FPGA_212: the DAC data word and its busy bit.
            /// </summary>
            IRegister DataReg;
            IRegister BusyReg;

            public RegDac_212(IRegister Data, IRegister Busy)
            {
                DataReg = Data;
                BusyReg = Busy;
            }

            /// <summary>
            /// Write-only: the ushort goes straight to the data register, and nothing here waits
            /// for Busy first.
            /// </summary>
            public ushort Data
            {
                set { DataReg.Set(value); }
            }

            public bool Busy
            {
                // True only when the busy field reads exactly 1; any other value, including 0,
                // gives false.
                get { return (BusyReg.Get() == (uint)1)? true: false ; }
                    // The setter ignores its value and always writes 1, so Busy = false also sets
                    // the bit.
                    set { BusyReg.Set((uint)1); }
            }

        }
        #endregion class RegDac_212
        #region Class I2C_212
        /**********************************************************
         * The I2C_212 allows communicating with the I2C protocol *
         * memories and other devices in the 212 style of the     *
         * device                                                 *
         **********************************************************/
        protected class I2C_212 : II2C
        {
            /// <summary>
            /// The code treats writing 1 to Drive_W or Clk_W as pulling that line low and 0 as
            /// releasing it, as the inverted bit shifting and the start and stop orderings below
            /// show. Data_R reads the data line's level.
            /// </summary>
            IRegister Data_R;
            IRegister Clk_W;
            IRegister Drive_W;
            IRegister WriteProtect;

            /// <summary>
            /// PhantomData is the one-byte buffer behind Data: it is set before a byte is sent and
            /// read after one is received. busIDLE is true from construction and after a stop,
            /// false after a start.
            /// </summary>
            byte PhantomData;
            bool busIDLE;

            //
            // Windows TRegister objects instanced only.
            //
            public I2C_212(IRegister Data_R, IRegister Clk_W, IRegister Drive_W, IRegister WriteProtect)
            {
                this.Data_R = Data_R;
                this.Clk_W = Clk_W;
                this.Drive_W = Drive_W;
                this.WriteProtect = WriteProtect;

                // Leaves both lines released, the state MakeStart begins from.
                busIDLE = true;
                Clk_W.Set(0);
                delay();
                Drive_W.Set(0);
            }

            /// <summary>
            /// Only the buffer changes here; nothing reaches the bus until send_cmd.
            /// </summary>
            public byte Data { get { return PhantomData; } set { PhantomData = value; } }

            private void delay()
            {
                // TimeSpan(20) is 20 ticks, 2 microseconds. Thread.Sleep works in whole
                // milliseconds, so this becomes a zero-length sleep that only yields the thread;
                // the real bit period comes from scheduling and register access time.
                TimeSpan nap = new TimeSpan(20);
                Thread.Sleep(nap);
            }
            /// <summary>
            /// Releases data, then releases the clock, then pulls data low while the clock is
            /// released, which is the start condition. Finally it pulls the clock low so the first
            /// bit can be set up.
            /// </summary>
            private void MakeStart()
            {
                Drive_W.Set(0);
                delay();
                Clk_W.Set(0);
                delay();
                Drive_W.Set(1);
                busIDLE = false;
                delay();
                Clk_W.Set(1);
                delay();
            }
            /// <summary>
            /// Pulls the clock and data low, releases the clock, then releases data while the clock
            /// is high, which is the stop condition, and marks the bus idle.
            /// </summary>
            private void MakeStop()
            {
                Clk_W.Set(1);
                delay();
                Drive_W.Set(1);
                delay();
                Clk_W.Set(0);
                delay();
                Drive_W.Set(0);
                delay();
                busIDLE = true;
            }

            /// <summary>
            /// Clocks one byte plus the acknowledge slot and returns true when the data line reads
            /// low during that slot. The command bits choose a start before the byte, the
            /// direction, whether the host holds data low in the ninth slot, and a stop after it.
            /// </summary>
            public bool send_cmd(byte command)
            {
                bool ack = false;

                // On an idle bus, the first command must carry START and must not carry WRITE_CMD;
                // otherwise exI2C is thrown before any line changes.
                if (busIDLE) {
                    if ((command & (byte)eI2C_CMD.WRITE_CMD) != 0 ||
                        (command & (byte)eI2C_CMD.START) == 0) {
                        throw new exI2C("Command without START or READ_CMD on IDLE bus.");
                        }
                }

                if ((command & (byte)eI2C_CMD.START) != 0)
                    MakeStart();


                // With WRITE_CMD set, the byte is read from the bus. Data is released, PhantomData
                // is cleared, and Data_R is sampled once per clock pulse while the clock is
                // released. For example, line levels 1,0,1,0,0,0,0,1 give 0xA1.
                if ((command & (byte)eI2C_CMD.WRITE_CMD) != 0) {
                    PhantomData = 0;
                    Drive_W.Set(0);
                    delay();
                    for (int i = 7; i >= 0; i--) {
                        Clk_W.Set(0);
                        delay();
                        // MSB read first
                        if (Data_R.Get() != 0) PhantomData |= (byte)(1 << i);
                        Clk_W.Set(1);
                        delay();
                    }
                } else {
                    // Without WRITE_CMD, PhantomData is shifted out MSB first: a 1 bit releases
                    // the data line and a 0 bit pulls it low, then the clock is released and
                    // pulled low again. For example, 0x80 releases data for the first bit and
                    // pulls it low for the other seven.
                    for (int i = 7; i >= 0; i--) {
                        Drive_W.Set((PhantomData & (1 << i)) != 0 ? (uint)0 : (uint)1);
                        delay();
                        Clk_W.Set(0);
                        delay();
                        Clk_W.Set(1);
                        delay();
                    }
                }

                // In the ninth slot, ACK_CLOSE makes the host hold data low itself; otherwise it
                // releases the line so the other device can pull it low.
                if ((command & (byte)eI2C_CMD.ACK_CLOSE) != 0)
                    Drive_W.Set(1);
                else
                    Drive_W.Set(0);

                delay();
                Clk_W.Set(0);
                delay();
                // Sampled while the clock is released; a low line reads as 0 and counts as
                // acknowledged.
                ack = (Data_R.Get() == 0) ? true : false;
                Clk_W.Set(1);
                delay();

                // Stop is optional, so several commands can run between one start and one stop.
                if ((command & (byte)eI2C_CMD.STOP) != 0)
                    MakeStop();

                return ack;
            }
        }
        #endregion class I2C_212
        #region Instance TGC DSCA specific params
        /// <summary>
        /// Loads the gain/offset table: disables the TGC, sets mode and timing, writes a leading
        /// Gain/Offset entry and then one entry per element of Gains with the matching Offsets
        /// element, writes the final entry twice more with bit 0 set, then enables. Offsets must be
        /// at least as long as Gains, or indexing throws after the TGC has been disabled.
        /// </summary>
        public void SetTGC(
            short Gain,
            short[] Gains,
            short Offset,
            short[] Offsets,
            eTGCMode Mode,
            ushort GateStart,
            ushort Holdoff)
        {
            // TGCENABLE stays 0 for the whole load and is set to 1 only as the last step. The code
            // never writes TGCAPADDR again, so the entries differ only by the order of the
            // TGCAPVALUE writes.
            TGCENABLE = 0x0;
            TGCAPADDR = 0x0;

            // Continuous gives FOLLOW 0, and every other mode gives 1. THRES is 1 only for
            // Gated_Rising.
            if (Mode == eTGCMode.Continuous) TGCFOLLOW = 0;
            else TGCFOLLOW = 0x1;

            if (Mode == eTGCMode.Gated_Rising) TGCTHRES = 0x01;
            else TGCTHRES = 0x00;

            // BoardRevision 1 clears TGC6dBGAIN; any other revision sets it.
            if (BoardRevision == 1)
                TGC6dBGAIN = 0x0;
            else
                TGC6dBGAIN = 0x1;

            // GateStart and Holdoff are written once per call; GateStart widens to the 32-bit
            // TGCAPTW.
            TGCAPTW = GateStart;
            TGCAPH = Holdoff;

            uint val = 0;

            // Packs the gain from bit 2 and the offset from bit 18; on PCBREV 2 or higher the gain
            // is stored as 16383 minus Gain. Shift binds looser than subtraction, so this is
            // (16383 - Gain) << 2. Example with PCBREV 2, Gain 1000, Offset 5: 15383 << 2 = 61532
            // and 5 << 18 = 1310720, giving 1372252. With PCBREV 1 it is 4000 | 1310720 = 1314720.
            if (PCBREV >= 2)
                val = (uint)((16383 - Gain << 2) | Offset << 18);
            else
                val = (uint)((Gain << 2) | Offset << 18);

            TGCAPVALUE = val;

            // Same packing per element. Gains up to 16383 shifted by 2 stay below bit 18, so
            // adding and or-ing give the same result for non-negative inputs.
            for (int i = 0; i < Gains.Length; i++) {
                if (PCBREV >=2)
                    val = (uint)(((16383 - Gains[i]) << 2) + (Offsets[i] << 18));
                else
                    val = (uint)((Gains[i] << 2) + (Offsets[i] << 18));
                TGCAPVALUE = val;
            }

            // val is the last packed entry, or the leading Gain/Offset entry when Gains is empty.
            // It is written twice more with bit 0 set, the only writes that use bit 0.
            TGCAPVALUE = val | 1;
            TGCAPVALUE = val | 1;

            TGCENABLE = 0x1;
        }
        #endregion Instance TGC DSCA specific params
        #region FPGADelay
        /*******************************************
         * FPGADelay replacement for Application.  *
         * DoEvents to supply ~500 nS delays       *
         * without spinning CPU to % 100.          *
         *******************************************/
        public void FPGADelay(int calls)
        {
            // Each iteration is one ReadByte at offset 0, so the pause scales with bus access time
            // rather than a clock. Zero or negative calls return at once.
            for (int i = 0; i < calls; i++)
                ReadByte(0);
        }
        #endregion FPGADelay

        #region ProgramFPGA, RBFResourceName, ConfigTagName, CheckDeviceID
        /// <summary>
        /// Streams the bitstream from GetRBFArray into FCCDATA. It checks the masked FCC status
        /// before the stream, before every byte and after the stream, and throws exFPGALoadFailed
        /// at the first mismatch. Each FCCCONF write also sleeps 50 ms through the property.
        /// </summary>
        protected void ProgramFPGA()
        {
            // DoneBits is the mask. The expected masked values are all clear at start, STATUS and
            // READY without DONE during loading, and all three at the end.
            byte DoneBits = (byte)(eFCC.CONF_DONE | eFCC.CONF_STATUS | eFCC.CONF_READY);
            byte StartBits = (byte)0;     // rev3
            byte RunningBits = (byte)(eFCC.CONF_STATUS | eFCC.CONF_READY);
            byte PostFirstByteBits = (byte)(eFCC.CONF_DONE | eFCC.CONF_STATUS | eFCC.CONF_READY); // rev3

            // Fetched before any register is touched. An empty array skips the loop, and only the
            // final check decides success.
            byte[] rbf = GetRBFArray();

            FCCCONF = (byte)0;  // Clear all bits

            //
            // Wait for conf_status = 0 and conf_done = 0
            //
            if ((FCC & DoneBits) != StartBits)
                throw new exFPGALoadFailed("FPGA Load Failed to Start.");

            // From here on, every byte requires the masked FCC value to equal RunningBits, so DONE
            // must not appear until the whole array is sent.
            FCCCONF = (byte)eFCC.CONF_READY; // Ready for stream mode

            //
            // Send the entire array as fast as possible.
            // It'll take ~.5 second. And bail out with exception if it's
            // obviously hosed up and throw a meaningful and ignorable exception.
            //
            for (int i = 0; i < rbf.Length; i++) {
                if ((FCC & DoneBits) != RunningBits)
                    throw new exFPGALoadFailed("FPGA Load Failed during Loading.");

                // Each byte goes to the whole byte at offset 0x00.
                FCCDATA = rbf[i];
            }

            // Waits 100 ms after the last byte before checking for the completed state.
            System.Threading.Thread.Sleep(100);

            if ((FCC & DoneBits) != PostFirstByteBits)
                throw new exFPGALoadFailed("FPGA Load Failed to Finish.");
        }

        /// <summary>
        /// Device ID 0x102C gives the first tag; every other ID, which CheckDeviceID limits to
        /// 0x902C, gives the second.
        /// </summary>
        protected override string ConfigTagName(ushort DeviceID)
        {
            if (DeviceID == 0x102C)
                return "AL212_RBFFileName";
            else
                return "AL2124_RBFFileName";
        }

        /// <summary>
        /// Same split as ConfigTagName, choosing between two embedded bitstream resource names.
        /// </summary>
        protected override string RBFResourceName(ushort DeviceID)
        {
            return (DeviceID == 0x102C)?
                "nsNorriRix.nsHardware.RBF_Files.al212_b_0_1_1c.rbf":
                "nsNorriRix.nsHardware.RBF_Files.al212_b_400_0_1_1E.rbf";
        }

        /// <summary>
        /// Being virtual, a derived class's override runs in its place from the constructor, before
        /// SetupRegisters creates any handle.
        /// </summary>
        protected virtual void CheckDeviceID()
        {
            if (DeviceID != 0x902C && DeviceID != 0x102C)	// AL212 or AL2124
                throw new exHardware("DeviceID does not match an AL212 or AL2124");
        }
        #endregion ProgramFPGA, RBFResourceName, ConfigTagName, CheckDeviceID
    }
}
