/*
 * Maps an FPGA board's registers onto typed C# properties, each backed by a TRegister that
 * SetupRegisters binds to an offset, width, mask and shift on the object P inherited from
 * Base_FPGA. The constructor checks the device ID and builds the register table. It can then
 * stream a configuration image into the FPGA through the FCC registers. Last, it wraps the DAC
 * select/data/busy registers and the I2C command/data bytes in the nested RegDac_4108 and I2C_4108
 * helpers. Many properties are bit fields sharing one byte, and some are banked: their accessors
 * first write a bank number into RSSEL, so each banked access is two register operations in that
 * order. SetTGC loads a gain profile by repeated writes to TGCAPGAIN between disabling and
 * re-enabling TGC.
 */
#region Using Directives

using System;
using System.Threading;

using nsNorriRix.nsHardware.SupportHW;

#endregion

namespace nsNorriRix.nsHardware.nsAL4108
{
    /// <summary>
    /// Every TRegister field stays null until the constructor calls SetupRegisters, so a property
    /// touched before that throws NullReferenceException.
    /// </summary>
    [Serializable()]
    public class FPGA_4108 : Base_FPGA
    {
        #region Control Registers

        /// <summary>
        /// _MCR views the whole byte at offset 0, while INTPMODE (bits 6–7), FIFOCLR (bit 4),
        /// GENABLE (bit 2), PDENABLE (bit 1) and PDADDCLR (bit 0) are masked fields inside that
        /// same byte, so writing MCR replaces all of them at once.
        /// </summary>
        protected TRegister _MCR;

        public byte MCR
        {
            // Get returns a uint; the byte cast keeps the low 8 bits, which hold the full value of
            // a byte-wide register.
            get { return (byte)(_MCR.Get()); }
            set { _MCR.Set(value); }
        }

        protected TRegister _INTPMODE;

        public byte INTPMODE
        {
            get { return (byte)(_INTPMODE.Get()); }
            set { _INTPMODE.Set(value); }
        }

        protected TRegister _FIFOCLR;

        public byte FIFOCLR
        {
            get { return (byte)(_FIFOCLR.Get()); }
            set { _FIFOCLR.Set(value); }
        }

        protected TRegister _GENABLE;

        public byte GENABLE
        {
            get { return (byte)(_GENABLE.Get()); }
            set { _GENABLE.Set(value); }
        }

        protected TRegister _PDENABLE;

        public byte PDENABLE
        {
            get { return (byte)(_PDENABLE.Get()); }
            set { _PDENABLE.Set(value); }
        }

        protected TRegister _PDADDCLR;

        public byte PDADDCLR
        {
            get { return (byte)(_PDADDCLR.Get()); }
            set { _PDADDCLR.Set(value); }
        }

        /// <summary>
        /// FEMPTY, FAEMPTY, OFEMPTY and OFFULL are read-only bits 7, 6, 4 and 3 of the byte at
        /// offset 1; FOVERRUN, bit 5 of that byte, is the only one of them with a setter.
        /// </summary>
        protected TRegister _FEMPTY;

        public byte FEMPTY
        {
            get { return (byte)(_FEMPTY.Get()); }
        }

        protected TRegister _FAEMPTY;

        public byte FAEMPTY
        {
            get { return (byte)(_FAEMPTY.Get()); }
        }

        protected TRegister _FOVERRUN;

        public byte FOVERRUN
        {
            get { return (byte)(_FOVERRUN.Get()); }
            set { _FOVERRUN.Set(value); }
        }

        protected TRegister _OFEMPTY;

        public byte OFEMPTY
        {
            get { return (byte)(_OFEMPTY.Get()); }
        }

        protected TRegister _OFFULL;

        public byte OFFULL
        {
            get { return (byte)(_OFFULL.Get()); }
        }

        /// <summary>
        /// NSPR and NGPR are the high nibble (mask 0xF0, shift 4) and low nibble (mask 0x0F) of
        /// offset 3, so each reads as 0–15 and neither can be written.
        /// </summary>
        protected TRegister _NSPR;

        public byte NSPR
        {
            get { return (byte)(_NSPR.Get()); }
        }
        protected TRegister _NGPR;

        public byte NGPR
        {
            get { return (byte)(_NGPR.Get()); }
        }

        /// <summary>
        /// WDGOFF, WDGLEN and WDGNA sit at offsets 4, 8 and 12, the same offsets as PDOFF, PDGLEN
        /// and PDTHRES, so a write through either group changes what the other group reads.
        /// </summary>
        protected TRegister _WDGOFF;

        public uint WDGOFF
        {
            get { return _WDGOFF.Get(); }
            set { _WDGOFF.Set(value); }
        }

        protected TRegister _WDGLEN;

        public uint WDGLEN
        {
            get { return _WDGLEN.Get(); }
            set { _WDGLEN.Set(value); }
        }

        protected TRegister _WDGNA;

        public uint WDGNA
        {
            get { return _WDGNA.Get(); }
            set { _WDGNA.Set(value); }
        }

        protected TRegister _PDOFF;

        public uint PDOFF
        {
            get { return _PDOFF.Get(); }
            set { _PDOFF.Set(value); }
        }

        protected TRegister _PDGLEN;

        public uint PDGLEN
        {
            get { return _PDGLEN.Get(); }
            set { _PDGLEN.Set(value); }
        }

        protected TRegister _PDTHRES;

        public ushort PDTHRES
        {
            get { return (ushort)_PDTHRES.Get(); }
            set { _PDTHRES.Set(value); }
        }

        /// <summary>
        /// PDMODEEN and PDMODEABS are bits 1 and 0 of offset 14, and PDCHAN is bits 4–5 of the same
        /// byte, so PDCHAN holds 0–3.
        /// </summary>
        protected TRegister _PDMODEEN;

        public byte PDMODEEN
        {
            get { return (byte)(_PDMODEEN.Get()); }
            set { _PDMODEEN.Set(value); }
        }

        protected TRegister _PDMODEABS;

        public byte PDMODEABS
        {
            get { return (byte)(_PDMODEABS.Get()); }
            set { _PDMODEABS.Set(value); }
        }

        protected TRegister _PDCHAN;

        public byte PDCHAN
        {
            get { return (byte)(_PDCHAN.Get()); }
            set { _PDCHAN.Set(value); }
        }

        /// <summary>
        /// PDTRANS and PDGATENUM both map the whole byte at offset 15, so they read and write the
        /// same value.
        /// </summary>
        protected TRegister _PDTRANS;

        public byte PDTRANS
        {
            get { return (byte)(_PDTRANS.Get()); }
            set { _PDTRANS.Set(value); }
        }

        protected TRegister _PDGATENUM;

        public byte PDGATENUM
        {
            get { return (byte)(_PDGATENUM.Get()); }
            set { _PDGATENUM.Set(value); }
        }

        /// <summary>
        /// _RSSEL, bits 0–2 of offset 0x10, has no public property; the banked accessors below
        /// write it before each access. GPRS0–5 leave it untouched, GPRS6–13 write 7, the FOL1–FOL4
        /// groups write 0–3 and FOLNEGOFF writes 6.
        /// </summary>
        protected TRegister _RSSEL;

        /// <summary>
        /// Each byte from 0x11 to 0x17 holds two 3-bit reference fields: the odd-numbered one in
        /// bits 4–6 (mask 0x70) and the even-numbered one in bits 0–2 (mask 0x07), so each value
        /// fits in 0–7.
        /// </summary>
        protected TRegister _GPRS1;

        protected TRegister _GPRS0;

        public byte GPRS0
        {
            get { return (byte)(_GPRS0.Get()); }
            set { _GPRS0.Set(value); }
        }
        public byte GPRS1
        {
            get { return (byte)(_GPRS1.Get()); }
            set { _GPRS1.Set(value); }
        }

        protected TRegister _GPRS3;

        protected TRegister _GPRS2;

        public byte GPRS2
        {
            get { return (byte)(_GPRS2.Get()); }
            set { _GPRS2.Set(value); }
        }
        public byte GPRS3
        {
            get { return (byte)(_GPRS3.Get()); }
            set { _GPRS3.Set(value); }
        }

        protected TRegister _GPRS5;

        protected TRegister _GPRS4;

        public byte GPRS4
        {
            get { return (byte)(_GPRS4.Get()); }
            set { _GPRS4.Set(value); }
        }
        public byte GPRS5
        {
            get { return (byte)(_GPRS5.Get()); }
            set { _GPRS5.Set(value); }
        }

        protected TRegister _GPRS7;

        protected TRegister _GPRS6;

        public byte GPRS6
        {
            // From GPRS6 on, each access writes 7 into RSSEL and only then touches the field;
            // these are two separate register operations, so no other banked access on the same
            // board may run between them.
            get { _RSSEL.Set(7); return (byte)(_GPRS6.Get()); }
            set { _RSSEL.Set(7); _GPRS6.Set(value); }
        }
        public byte GPRS7
        {
            get { _RSSEL.Set(7); return (byte)(_GPRS7.Get()); }
            set { _RSSEL.Set(7); _GPRS7.Set(value); }
        }

        protected TRegister _GPRS9;

        protected TRegister _GPRS8;

        public byte GPRS8
        {
            get { _RSSEL.Set(7); return (byte)(_GPRS8.Get()); }
            set { _RSSEL.Set(7); _GPRS8.Set(value); }
        }
        public byte GPRS9
        {
            get { _RSSEL.Set(7); return (byte)(_GPRS9.Get()); }
            set { _RSSEL.Set(7); _GPRS9.Set(value); }
        }

        protected TRegister _GPRS11;

        protected TRegister _GPRS10;

        public byte GPRS10
        {
            get { _RSSEL.Set(7); return (byte)(_GPRS10.Get()); }
            set { _RSSEL.Set(7); _GPRS10.Set(value); }
        }
        public byte GPRS11
        {
            get { _RSSEL.Set(7); return (byte)(_GPRS11.Get()); }
            set { _RSSEL.Set(7); _GPRS11.Set(value); }
        }

        protected TRegister _GPRS13;

        protected TRegister _GPRS12;

        public byte GPRS12
        {
            get { _RSSEL.Set(7); return (byte)(_GPRS12.Get()); }
            set { _RSSEL.Set(7); _GPRS12.Set(value); }
        }
        public byte GPRS13
        {
            get { _RSSEL.Set(7); return (byte)(_GPRS13.Get()); }
            set { _RSSEL.Set(7); _GPRS13.Set(value); }
        }

        /// <summary>
        /// Routes a reference index to the matching GPRS property, so indexes 6–13 also get the
        /// RSSEL select write. A num outside 0–13 falls through the switch with no default, writes
        /// nothing and raises no exception. Example: SetReference(9, 5) writes 7 to RSSEL, then 5
        /// into bits 4–6 of offset 0x15.
        /// </summary>
        public void SetReference(int num, byte val)
        {
            switch (num)
            {
                case 0: GPRS0 = val; break;
                case 1: GPRS1 = val; break;
                case 2: GPRS2 = val; break;
                case 3: GPRS3 = val; break;
                case 4: GPRS4 = val; break;
                case 5: GPRS5 = val; break;
                case 6: GPRS6 = val; break;
                case 7: GPRS7 = val; break;
                case 8: GPRS8 = val; break;
                case 9: GPRS9 = val; break;
                case 10: GPRS10 = val; break;
                case 11: GPRS11 = val; break;
                case 12: GPRS12 = val; break;
                case 13: GPRS13 = val; break;
            }
        }

        /// <summary>
        /// _FOLOFF, _FOLLEN, _FOLTHRES and the FOL bit fields at offsets 20–30 are banked: FOL1
        /// uses RSSEL 0, FOL2 uses 1, FOL3 uses 2 and FOL4 uses 3. Reading FOL3LEN, for example,
        /// writes 2 to RSSEL and then reads the 32-bit register at 24.
        /// </summary>
        protected TRegister _FOLOFF;

        public uint FOL1OFF
        {
            get { _RSSEL.Set(0); return _FOLOFF.Get(); }
            set { _RSSEL.Set(0); _FOLOFF.Set(value); }
        }
        public uint FOL2OFF
        {
            get { _RSSEL.Set(1); return _FOLOFF.Get(); }
            set { _RSSEL.Set(1); _FOLOFF.Set(value); }
        }
        public uint FOL3OFF
        {
            get { _RSSEL.Set(2); return _FOLOFF.Get(); }
            set { _RSSEL.Set(2); _FOLOFF.Set(value); }
        }
        public uint FOL4OFF
        {
            get { _RSSEL.Set(3); return _FOLOFF.Get(); }
            set { _RSSEL.Set(3); _FOLOFF.Set(value); }
        }

        protected TRegister _FOLLEN;

        public uint FOL1LEN
        {
            get { _RSSEL.Set(0); return _FOLLEN.Get(); }
            set { _RSSEL.Set(0); _FOLLEN.Set(value); }
        }
        public uint FOL2LEN
        {
            get { _RSSEL.Set(1); return _FOLLEN.Get(); }
            set { _RSSEL.Set(1); _FOLLEN.Set(value); }
        }
        public uint FOL3LEN
        {
            get { _RSSEL.Set(2); return _FOLLEN.Get(); }
            set { _RSSEL.Set(2); _FOLLEN.Set(value); }
        }
        public uint FOL4LEN
        {
            get { _RSSEL.Set(3); return _FOLLEN.Get(); }
            set { _RSSEL.Set(3); _FOLLEN.Set(value); }
        }

        protected TRegister _FOLTHRES;

        /// <summary>
        /// FOLTHRES is a 16-bit register at offset 28; the ushort cast drops nothing a word-wide
        /// read can return.
        /// </summary>
        public ushort FOL1THRES
        {
            get { _RSSEL.Set(0); return (ushort)_FOLTHRES.Get(); }
            set { _RSSEL.Set(0); _FOLTHRES.Set(value); }
        }
        public ushort FOL2THRES
        {
            get { _RSSEL.Set(1); return (ushort)_FOLTHRES.Get(); }
            set { _RSSEL.Set(1); _FOLTHRES.Set(value); }
        }
        public ushort FOL3THRES
        {
            get { _RSSEL.Set(2); return (ushort)_FOLTHRES.Get(); }
            set { _RSSEL.Set(2); _FOLTHRES.Set(value); }
        }
        public ushort FOL4THRES
        {
            get { _RSSEL.Set(3); return (ushort)_FOLTHRES.Get(); }
            set { _RSSEL.Set(3); _FOLTHRES.Set(value); }
        }

        /// <summary>
        /// Byte 30 holds FOLMODEA (bit 7), FOLMODEPT (bit 6), FOLCHAN (bits 4–5, values 0–3) and
        /// FOLREF (bit 0). Each FOLn property writes its bank number first, so the same bits read
        /// differently per bank.
        /// </summary>
        protected TRegister _FOLMODEA;

        public byte FOL1MODEA
        {
            get { _RSSEL.Set(0); return (byte)_FOLMODEA.Get(); }
            set { _RSSEL.Set(0); _FOLMODEA.Set(value); }
        }
        public byte FOL2MODEA
        {
            get { _RSSEL.Set(1); return (byte)_FOLMODEA.Get(); }
            set { _RSSEL.Set(1); _FOLMODEA.Set(value); }
        }
        public byte FOL3MODEA
        {
            get { _RSSEL.Set(2); return (byte)_FOLMODEA.Get(); }
            set { _RSSEL.Set(2); _FOLMODEA.Set(value); }
        }
        public byte FOL4MODEA
        {
            get { _RSSEL.Set(3); return (byte)_FOLMODEA.Get(); }
            set { _RSSEL.Set(3); _FOLMODEA.Set(value); }
        }

        protected TRegister _FOLMODEPT;

        public byte FOL1MODEPT
        {
            get { _RSSEL.Set(0); return (byte)_FOLMODEPT.Get(); }
            set { _RSSEL.Set(0); _FOLMODEPT.Set(value); }
        }
        public byte FOL2MODEPT
        {
            get { _RSSEL.Set(1); return (byte)_FOLMODEPT.Get(); }
            set { _RSSEL.Set(1); _FOLMODEPT.Set(value); }
        }
        public byte FOL3MODEPT
        {
            get { _RSSEL.Set(2); return (byte)_FOLMODEPT.Get(); }
            set { _RSSEL.Set(2); _FOLMODEPT.Set(value); }
        }
        public byte FOL4MODEPT
        {
            get { _RSSEL.Set(3); return (byte)_FOLMODEPT.Get(); }
            set { _RSSEL.Set(3); _FOLMODEPT.Set(value); }
        }

        protected TRegister _FOLCHAN;

        public byte FOL1CHAN
        {
            get { _RSSEL.Set(0); return (byte)_FOLCHAN.Get(); }
            set { _RSSEL.Set(0); _FOLCHAN.Set(value); }
        }
        public byte FOL2CHAN
        {
            get { _RSSEL.Set(1); return (byte)_FOLCHAN.Get(); }
            set { _RSSEL.Set(1); _FOLCHAN.Set(value); }
        }
        public byte FOL3CHAN
        {
            get { _RSSEL.Set(2); return (byte)_FOLCHAN.Get(); }
            set { _RSSEL.Set(2); _FOLCHAN.Set(value); }
        }
        public byte FOL4CHAN
        {
            get { _RSSEL.Set(3); return (byte)_FOLCHAN.Get(); }
            set { _RSSEL.Set(3); _FOLCHAN.Set(value); }
        }

        /// <summary>
        /// FOLREF is exposed only for banks 1 and 3 (FOL2REF, FOL4REF); banks 0 and 2 have no
        /// property for bit 0 of offset 30.
        /// </summary>
        protected TRegister _FOLREF;

        public byte FOL2REF
        {
            get { _RSSEL.Set(1); return (byte)_FOLREF.Get(); }
            set { _RSSEL.Set(1); _FOLREF.Set(value); }
        }
        public byte FOL4REF
        {
            get { _RSSEL.Set(3); return (byte)_FOLREF.Get(); }
            set { _RSSEL.Set(3); _FOLREF.Set(value); }
        }

        /// <summary>
        /// FOLNEGOFF reaches bank 6 as a 16-bit register starting at offset 20, the same offset the
        /// FOLnOFF properties read as 32 bits in banks 0–3.
        /// </summary>
        protected TRegister _FOLNEGOFF;

        public ushort FOLNEGOFF
        {
            get { _RSSEL.Set(6); return (ushort)_FOLNEGOFF.Get(); }
            set { _RSSEL.Set(6); _FOLNEGOFF.Set(value); }
        }

        /// <summary>
        /// ENCMODE is the whole byte at offset 32. ENCSLSTART (bit 7), ENCCLRCNT (bit 6), ENCREAD
        /// (bit 5) and ENCDIR, ENCDIRPOL, ENCTRIGEN, ENCZEROEDGE and ENCZEROCE (bits 4 down to 0)
        /// are single bits inside it, so writing ENCMODE overwrites all of them.
        /// </summary>
        protected TRegister _ENCMODE;

        public byte ENCMODE
        {
            get { return (byte)_ENCMODE.Get(); }
            set { _ENCMODE.Set(value); }
        }

        protected TRegister _ENCSLSTART;

        /// <summary>
        /// ENCSLSTART and ENCCLRCNT have setters only, so reading them does not compile.
        /// </summary>
        public byte ENCSLSTART
        {
            set { _ENCSLSTART.Set(value); }
        }

        protected TRegister _ENCCLRCNT;

        public byte ENCCLRCNT
        {
            set { _ENCCLRCNT.Set(value); }
        }

        /// <summary>
        /// _ENCREAD has no property; ENCCP and ENCTRIGCOUNT write 1 to it before each read.
        /// </summary>
        protected TRegister _ENCREAD;

        protected TRegister _ENCDIR;

        public byte ENCDIR
        {
            get { return (byte)(_ENCDIR.Get()); }
            set { _ENCDIR.Set(value); }
        }

        protected TRegister _ENCDIRPOL;

        public byte ENCDIRPOL
        {
            get { return (byte)(_ENCDIRPOL.Get()); }
            set { _ENCDIRPOL.Set(value); }
        }

        protected TRegister _ENCTRIGEN;

        public byte ENCTRIGEN
        {
            get { return (byte)(_ENCTRIGEN.Get()); }
            set { _ENCTRIGEN.Set(value); }
        }

        protected TRegister _ENCZEROEDGE;

        public byte ENCZEROEDGE
        {
            get { return (byte)(_ENCZEROEDGE.Get()); }
            set { _ENCZEROEDGE.Set(value); }
        }

        protected TRegister _ENCZEROCE;

        public byte ENCZEROCE
        {
            get { return (byte)(_ENCZEROCE.Get()); }
            set { _ENCZEROCE.Set(value); }
        }

        /// <summary>
        /// ENCICR is the whole byte at offset 33. It holds ENCPOWEROK (bit 7, read-only), ENCCWMODE
        /// (bit 5), ENCSELECT (bits 3–4, values 0–3), ENCSDMODE (bit 2) and ENCPOWER (bit 0).
        /// </summary>
        protected TRegister _ENCICR;

        public byte ENCICR
        {
            get { return (byte)(_ENCICR.Get()); }
            set { _ENCICR.Set(value); }
        }

        protected TRegister _ENCPOWEROK;

        public byte ENCPOWEROK
        {
            get { return (byte)(_ENCPOWEROK.Get()); }
        }

        protected TRegister _ENCCWMODE;

        public byte ENCCWMODE
        {
            get { return (byte)(_ENCCWMODE.Get()); }
            set { _ENCCWMODE.Set(value); }
        }

        protected TRegister _ENCSELECT;

        public byte ENCSELECT
        {
            get { return (byte)(_ENCSELECT.Get()); }
            set { _ENCSELECT.Set(value); }
        }

        protected TRegister _ENCSDMODE;

        public byte ENCSDMODE
        {
            get { return (byte)(_ENCSDMODE.Get()); }
            set { _ENCSDMODE.Set(value); }
        }

        protected TRegister _ENCPOWER;

        public byte ENCPOWER
        {
            get { return (byte)(_ENCPOWER.Get()); }
            set { _ENCPOWER.Set(value); }
        }

        /// <summary>
        /// ENCINC (word at 34), ENCLLP (36), ENCULP (40), ENCCP (44) and ENCTRIGCOUNT (word at 48)
        /// are full-width encoder registers that follow the two encoder control bytes without
        /// overlap.
        /// </summary>
        protected TRegister _ENCINC;

        public ushort ENCINC
        {
            get { return (ushort)_ENCINC.Get(); }
            set { _ENCINC.Set(value); }
        }

        protected TRegister _ENCLLP;

        public uint ENCLLP
        {
            get { return _ENCLLP.Get(); }
            set { _ENCLLP.Set(value); }
        }

        protected TRegister _ENCULP;

        public uint ENCULP
        {
            get { return _ENCULP.Get(); }
            set { _ENCULP.Set(value); }
        }

        protected TRegister _ENCCP;

        public uint ENCCP
        {
            // Writes 1 to the ENCREAD bit of offset 32 before reading the 32-bit position at
            // offset 44.
            get { _ENCREAD.Set(1); return _ENCCP.Get(); }
            // The current position cannot be loaded with an arbitrary value. Only zero is
            // accepted, and it sets the ENCCLRCNT bit at offset 32 rather than writing the position
            // register. Any other value throws exFPGARegister.
            set
            {
                if(value == 0)
                    _ENCCLRCNT.Set(1);
                else
                    throw new exFPGARegister("Encoder Current Position Register can only be set to zero");
            }
        }

        protected TRegister _ENCTRIGCOUNT;

        public ushort ENCTRIGCOUNT
        {
            // Uses the same read sequence as ENCCP: ENCREAD is set first, then the 16-bit count at
            // 48 is read; there is no setter.
            get { _ENCREAD.Set(1); return (ushort)_ENCTRIGCOUNT.Get(); }
        }

        /// <summary>
        /// ENCHIDIR and ENCLOWDIR are bits 2 and 0 of offset 50; ENCDATA is the word at 52.
        /// </summary>
        protected TRegister _ENCHIDIR;

        public byte ENCHIDIR
        {
            get { return (byte)(_ENCHIDIR.Get()); }
            set { _ENCHIDIR.Set(value); }
        }

        protected TRegister _ENCLOWDIR;

        public byte ENCLOWDIR
        {
            get { return (byte)(_ENCLOWDIR.Get()); }
            set { _ENCLOWDIR.Set(value); }
        }

        protected TRegister _ENCDATA;

        public ushort ENCDATA
        {
            get { return (ushort)_ENCDATA.Get(); }
            set { _ENCDATA.Set(value); }
        }

        /// <summary>
        /// DATA is the read-only 32-bit register at offset 64.
        /// </summary>
        protected TRegister _DATA;

        public uint DATA
        {
            get { return _DATA.Get(); }
        }

        protected TRegister _TRIGCNT;

        public uint TRIGCNT
        {
            get { return _TRIGCNT.Get(); }
            // The setter ignores the assigned value and always writes 0, so TRIGCNT = 5 clears the
            // count exactly like TRIGCNT = 0.
            set { _TRIGCNT.Set(0); }
        }

        protected TRegister _TIMER;

        /// <summary>
        /// TIMER converts between int and the uint register with plain unchecked casts, so a raw
        /// 0xFFFFFFFF reads as -1 and assigning -1 writes 0xFFFFFFFF. MAXDMATFERCNT converts the
        /// same way.
        /// </summary>
        public int TIMER
        {
            get { return (int)(_TIMER.Get()); }
            set { _TIMER.Set((uint)value); }
        }

        protected TRegister _FPGAVERSION;

        public uint FPGAVERSION
        {
            get { return _FPGAVERSION.Get(); }
        }

        protected TRegister _MAXDMATFERCNT;

        public int MAXDMATFERCNT
        {
            get { return (int)(_MAXDMATFERCNT.Get()); }
            set { _MAXDMATFERCNT.Set((uint)value); }
        }

        protected TRegister _TRANSFERCNT;

        public uint TRANSFERCNT
        {
            get { return _TRANSFERCNT.Get(); }
            // Only 0 is accepted; any other value throws exFPGARegister before the register is
            // touched.
            set
            {
                if (value == 0)
                    _TRANSFERCNT.Set(0);
                else
                    throw new exFPGARegister("Transfer Count Register can only be set to zero");
            }
        }

        /// <summary>
        /// ACR is the whole byte at 0x80. LED1, LED0, PPPRE, GENCLR, DMAABORT, AENABLE, UEEPROMWP
        /// and PCIBUSSPEED are its bits 7 down to 0, with PCIBUSSPEED read-only.
        /// </summary>
        protected TRegister _ACR;

        public byte ACR
        {
            get { return (byte)_ACR.Get(); }
            set { _ACR.Set(value); }
        }

        protected TRegister _LED1;

        public byte LED1
        {
            get { return (byte)(_LED1.Get()); }
            set { _LED1.Set(value); }
        }

        protected TRegister _LED0;

        public byte LED0
        {
            get { return (byte)(_LED0.Get()); }
            set { _LED0.Set(value); }
        }

        protected TRegister _PPPRE;

        public byte PPPRE
        {
            get { return (byte)(_PPPRE.Get()); }
            set { _PPPRE.Set(value); }
        }

        protected TRegister _GENCLR;

        public byte GENCLR
        {
            get { return (byte)(_GENCLR.Get()); }
            set { _GENCLR.Set(value); }
        }

        protected TRegister _DMAABORT;

        public byte DMAABORT
        {
            get { return (byte)(_DMAABORT.Get()); }
            set { _DMAABORT.Set(value); }
        }

        protected TRegister _AENABLE;

        public byte AENABLE
        {
            get { return (byte)(_AENABLE.Get()); }
            set { _AENABLE.Set(value); }
        }

        protected TRegister _UEEPROMWP;

        public byte UEEPROMWP
        {
            get { return (byte)(_UEEPROMWP.Get()); }
            set { _UEEPROMWP.Set(value); }
        }

        protected TRegister _PCIBUSSPEED;

        public byte PCIBUSSPEED
        {
            get { return (byte)(_PCIBUSSPEED.Get()); }
        }

        /// <summary>
        /// AMR is the whole byte at 0x81. AOFOVERFLOW is bit 7, AOFEMPTY is bit 6 (read-only), ACS
        /// is bits 2–5 (mask 0x3C, values 0–15, read-only), ADDIRECT is bit 1 and PRETRIGGER is bit
        /// 0.
        /// </summary>
        protected TRegister _AMR;

        public byte AMR
        {
            get { return (byte)(_AMR.Get()); }
            set { _AMR.Set(value); }
        }

        protected TRegister _AOFOVERFLOW;

        public byte AOFOVERFLOW
        {
            get { return (byte)(_AOFOVERFLOW.Get()); }
            set { _AOFOVERFLOW.Set(value); }
        }

        protected TRegister _AOFEMPTY;

        public byte AOFEMPTY
        {
            get { return (byte)(_AOFEMPTY.Get()); }
        }

        protected TRegister _ACS;

        public byte ACS
        {
            get { return (byte)(_ACS.Get()); }
        }

        protected TRegister _ADDIRECT;

        public byte ADDIRECT
        {
            get { return (byte)(_ADDIRECT.Get()); }
            set { _ADDIRECT.Set(value); }
        }

        protected TRegister _PRETRIGGER;

        public byte PRETRIGGER
        {
            get { return (byte)(_PRETRIGGER.Get()); }
            set { _PRETRIGGER.Set(value); }
        }

        /// <summary>
        /// FPOSTDELAY is the word at 0x82. CPOSTDELAY, CACQLEN, ACQLEN and NUMWF are 32-bit
        /// registers at 0x84, 0x88, 0x8C and 0x90, laid out back to back.
        /// </summary>
        protected TRegister _FPOSTDELAY;

        public ushort FPOSTDELAY
        {
            get { return (ushort)(_FPOSTDELAY.Get()); }
            set { _FPOSTDELAY.Set(value); }
        }

        protected TRegister _CPOSTDELAY;

        public uint CPOSTDELAY
        {
            get { return _CPOSTDELAY.Get(); }
            set { _CPOSTDELAY.Set(value); }
        }

        protected TRegister _CACQLEN;

        public uint CACQLEN
        {
            get { return _CACQLEN.Get(); }
            set { _CACQLEN.Set(value); }
        }

        protected TRegister _ACQLEN;

        public uint ACQLEN
        {
            get { return _ACQLEN.Get(); }
            set { _ACQLEN.Set(value); }
        }

        protected TRegister _NUMWF;

        public uint NUMWF
        {
            get { return _NUMWF.Get(); }
            set { _NUMWF.Set(value); }
        }

        /// <summary>
        /// ATC is the whole byte at 0x94: SWTRIG is bit 7, TRIGPOL is bit 3 and TRIGSRC is bits 0–2
        /// (values 0–7); bits 4–6 have no named field.
        /// </summary>
        protected TRegister _ATC;

        public byte ATC
        {
            get { return (byte)(_ATC.Get()); }
            set { _ATC.Set(value); }
        }

        protected TRegister _SWTRIG;

        public byte SWTRIG
        {
            get { return (byte)(_SWTRIG.Get()); }
            set { _SWTRIG.Set(value); }
        }

        protected TRegister _TRIGPOL;

        public byte TRIGPOL
        {
            get { return (byte)(_TRIGPOL.Get()); }
            set { _TRIGPOL.Set(value); }
        }

        protected TRegister _TRIGSRC;

        public byte TRIGSRC
        {
            get { return (byte)(_TRIGSRC.Get()); }
            set { _TRIGSRC.Set(value); }
        }
        /// <summary>
        /// BNCCON, the byte at 0x95, holds BNCTERM (bit 7), BNCOUTEN (bit 6), BNCOUT (bits 4–5),
        /// BNCPOL (bit 3) and BNCSRC (bits 0–2).
        /// </summary>
        protected TRegister _BNCCON;

        public byte BNCCON
        {
            get { return (byte)(_BNCCON.Get()); }
            set { _BNCCON.Set(value); }
        }

        protected TRegister _BNCTERM;

        public byte BNCTERM
        {
            get { return (byte)(_BNCTERM.Get()); }
            set { _BNCTERM.Set(value); }
        }

        protected TRegister _BNCOUTEN;

        public byte BNCOUTEN
        {
            get { return (byte)(_BNCOUTEN.Get()); }
            set { _BNCOUTEN.Set(value); }
        }

        protected TRegister _BNCOUT;

        public byte BNCOUT
        {
            get { return (byte)(_BNCOUT.Get()); }
            set { _BNCOUT.Set(value); }
        }

        protected TRegister _BNCPOL;

        public byte BNCPOL
        {
            get { return (byte)(_BNCPOL.Get()); }
            set { _BNCPOL.Set(value); }
        }

        protected TRegister _BNCSRC;

        public byte BNCSRC
        {
            get { return (byte)(_BNCSRC.Get()); }
            set { _BNCSRC.Set(value); }
        }

        /// <summary>
        /// SMCCON is the byte at 0x96. Besides SMCOUT (bits 4–5), SMCPOL (bit 3) and SMCSRC (bits
        /// 0–2), its top two bits are the DAC busy bit (7) and first select bit (6) that
        /// RegDac_4108 drives.
        /// </summary>
        protected TRegister _SMCCON;

        public byte SMCCON
        {
            get { return (byte)(_SMCCON.Get()); }
            set { _SMCCON.Set(value); }
        }
        /// <summary>
        /// DACHACK covers mask 0xC0, the same two bits as DACBUSY and DACSEL1, so one write sets
        /// both. For example, DACHACK = 2 sets busy and clears the select bit, and DACHACK = 1 does
        /// the reverse.
        /// </summary>
        protected TRegister _DACHACK;

        public byte DACHACK
        {
            get { return (byte)(_DACHACK.Get()); }
            set { _DACHACK.Set(value); }
        }

        protected TRegister _DACBUSY;

        public byte DACBUSY
        {
            get { return (byte)(_DACBUSY.Get()); }
            set { _DACBUSY.Set(value); }
        }


        protected TRegister _DACSEL1;

        public byte DACSEL1
        {
            get { return (byte)(_DACSEL1.Get()); }
            set { _DACSEL1.Set(value); }
        }

        protected TRegister _SMCOUT;

        public byte SMCOUT
        {
            get { return (byte)(_SMCOUT.Get()); }
            set { _SMCOUT.Set(value); }
        }

        protected TRegister _SMCPOL;

        public byte SMCPOL
        {
            get { return (byte)(_SMCPOL.Get()); }
            set { _SMCPOL.Set(value); }
        }

        protected TRegister _SMCSRC;

        public byte SMCSRC
        {
            get { return (byte)(_SMCSRC.Get()); }
            set { _SMCSRC.Set(value); }
        }

        protected TRegister _SAMPLERATE;

        /// <summary>
        /// SAMPLERATE is the byte at 0x97, and DACDATA is the 16-bit word at 0x98 that every
        /// RegDac_4108 writes through.
        /// </summary>
        public byte SAMPLERATE
        {
            get { return (byte)(_SAMPLERATE.Get()); }
            set { _SAMPLERATE.Set(value); }
        }

        protected TRegister _DACDATA;

        public ushort DACDATA
        {
            get { return (ushort)(_DACDATA.Get()); }
            set { _DACDATA.Set(value); }
        }

        /// <summary>
        /// ADCBUSY (bit 15), ADCREADY (bit 12) and ADCDATA (bits 0–11) are fields of the 16-bit
        /// word at 0x9C. DACSEL2 is bit 6 of the byte at 0x9D, which lies inside that same word.
        /// </summary>
        protected TRegister _ADCBUSY;

        public byte ADCBUSY
        {
            get { return (byte)(_ADCBUSY.Get()); }
        }

        protected TRegister _DACSEL2;

        public byte DACSEL2
        {
            get { return (byte)(_DACSEL2.Get()); }
            set { _DACSEL2.Set(value); }
        }

        protected TRegister _ADCREADY;

        public byte ADCREADY
        {
            get { return (byte)(_ADCREADY.Get()); }
        }

        protected TRegister _ADCDATA;

        public int ADCDATA
        {
            get
            {
                // Returns 2048 minus the 12-bit raw value, inverting the sign around mid-scale.
                // Raw 0 gives 2048, raw 2048 gives 0 and raw 4095 gives -2047, so results run from
                // -2047 to 2048.
                int val = (int)_ADCDATA.Get();
                return (val - 2048) * -1;
            }
        }

        protected TRegister _ADCSEL;

        /// <summary>
        /// ADCSEL is the low nibble of 0x9E, values 0–15.
        /// </summary>
        public byte ADCSEL
        {
            get { return (byte)(_ADCSEL.Get()); }
            set { _ADCSEL.Set(value); }
        }

        protected TRegister _MTHOLDOFF;

        /// <summary>
        /// MTHOLDOFF (32-bit at 0xA0), MTCNT (byte at 0xA4) and INTCNT (word at 0xA8) are separate
        /// full-width registers.
        /// </summary>
        public uint MTHOLDOFF
        {
            get { return _MTHOLDOFF.Get(); }
            set { _MTHOLDOFF.Set(value); }
        }

        protected TRegister _MTCNT;

        public byte MTCNT
        {
            get { return (byte)(_MTCNT.Get()); }
            set { _MTCNT.Set(value); }
        }

        protected TRegister _INTCNT;

        public ushort INTCNT
        {
            get { return (ushort)_INTCNT.Get(); }
            set { _INTCNT.Set(value); }
        }

        /// <summary>
        /// _INTFLAG is the whole byte at 0xAA and has no property; INTPENDING (bit 7) and INTENABLE
        /// (bit 0) are the named bits inside it.
        /// </summary>
        protected TRegister _INTFLAG;

        protected TRegister _INTPENDING;

        public byte INTPENDING
        {
            get { return (byte)_INTPENDING.Get(); }
            set { _INTPENDING.Set(value); }
        }

        protected TRegister _INTENABLE;

        public byte INTENABLE
        {
            get { return (byte)_INTENABLE.Get(); }
            set { _INTENABLE.Set(value); }
        }

        /// <summary>
        /// i2c and RegDac1–3 are created by the constructor from the same register objects these
        /// properties use. Helper writes and property writes therefore reach the same hardware
        /// bits.
        /// </summary>
        public II2C i2c;

        /// <summary>
        /// RegDac1, RegDac2 and RegDac3 differ only in DacSelect 0, 1 and 2, which the helper
        /// splits into DACSEL1 (bit 0) and DACSEL2 (bit 1).
        /// </summary>
        public IRegDAC RegDac1;
        public IRegDAC RegDac2;
        public IRegDAC RegDac3;

        /// <summary>
        /// I2CCMD (0xAC) and I2CDATA (0xAD) are the whole bytes that I2C_4108 polls and writes;
        /// writing I2CCMD here goes around the wait loops in send_cmd.
        /// </summary>
        protected TRegister _I2CCMD;

        public byte I2CCMD
        {
            get { return (byte)_I2CCMD.Get(); }
            set { _I2CCMD.Set(value); }
        }

        protected TRegister _I2CDATA;

        public byte I2CDATA
        {
            get { return (byte)_I2CDATA.Get(); }
            set { _I2CDATA.Set(value); }
        }

        /// <summary>
        /// TCRLE1E, TCRLE2E, TCRPOL and TCRSRC are bits 5, 4, 3 and 0–2 of 0xB0.
        /// </summary>
        protected TRegister _TCRLE1E;

        public byte TCRLE1E
        {
            get { return (byte)(_TCRLE1E.Get()); }
            set { _TCRLE1E.Set(value); }
        }

        protected TRegister _TCRLE2E;

        public byte TCRLE2E
        {
            get { return (byte)(_TCRLE2E.Get()); }
            set { _TCRLE2E.Set(value); }
        }

        protected TRegister _TCRPOL;

        public byte TCRPOL
        {
            get { return (byte)(_TCRPOL.Get()); }
            set { _TCRPOL.Set(value); }
        }

        protected TRegister _TCRSRC;

        public byte TCRSRC
        {
            get { return (byte)(_TCRSRC.Get()); }
            set { _TCRSRC.Set(value); }
        }

        /// <summary>
        /// Offsets 0xB1 and 0xB2 each hold four mask/polarity bit pairs, from A in bits 7–6 down to
        /// D in bits 1–0. The TLE1 set uses 0xB1 and the TLE2 set uses 0xB2.
        /// </summary>
        protected TRegister _TLE1AMASK;

        public byte TLE1AMASK
        {
            get { return (byte)(_TLE1AMASK.Get()); }
            set { _TLE1AMASK.Set(value); }
        }

        protected TRegister _TLE1APOL;

        public byte TLE1APOL
        {
            get { return (byte)(_TLE1APOL.Get()); }
            set { _TLE1APOL.Set(value); }
        }

        protected TRegister _TLE1BMASK;

        public byte TLE1BMASK
        {
            get { return (byte)(_TLE1BMASK.Get()); }
            set { _TLE1BMASK.Set(value); }
        }

        protected TRegister _TLE1BPOL;

        public byte TLE1BPOL
        {
            get { return (byte)(_TLE1BPOL.Get()); }
            set { _TLE1BPOL.Set(value); }
        }

        protected TRegister _TLE1CMASK;

        public byte TLE1CMASK
        {
            get { return (byte)(_TLE1CMASK.Get()); }
            set { _TLE1CMASK.Set(value); }
        }

        protected TRegister _TLE1CPOL;

        public byte TLE1CPOL
        {
            get { return (byte)(_TLE1CPOL.Get()); }
            set { _TLE1CPOL.Set(value); }
        }

        protected TRegister _TLE1DMASK;

        public byte TLE1DMASK
        {
            get { return (byte)(_TLE1DMASK.Get()); }
            set { _TLE1DMASK.Set(value); }
        }

        protected TRegister _TLE1DPOL;

        public byte TLE1DPOL
        {
            get { return (byte)(_TLE1DPOL.Get()); }
            set { _TLE1DPOL.Set(value); }
        }

        protected TRegister _TLE2AMASK;

        public byte TLE2AMASK
        {
            get { return (byte)(_TLE2AMASK.Get()); }
            set { _TLE2AMASK.Set(value); }
        }

        protected TRegister _TLE2APOL;

        public byte TLE2APOL
        {
            get { return (byte)(_TLE2APOL.Get()); }
            set { _TLE2APOL.Set(value); }
        }

        protected TRegister _TLE2BMASK;

        public byte TLE2BMASK
        {
            get { return (byte)(_TLE2BMASK.Get()); }
            set { _TLE2BMASK.Set(value); }
        }

        protected TRegister _TLE2BPOL;

        public byte TLE2BPOL
        {
            get { return (byte)(_TLE2BPOL.Get()); }
            set { _TLE2BPOL.Set(value); }
        }

        protected TRegister _TLE2CMASK;

        public byte TLE2CMASK
        {
            get { return (byte)(_TLE2CMASK.Get()); }
            set { _TLE2CMASK.Set(value); }
        }

        protected TRegister _TLE2CPOL;

        public byte TLE2CPOL
        {
            get { return (byte)(_TLE2CPOL.Get()); }
            set { _TLE2CPOL.Set(value); }
        }

        protected TRegister _TLE2DMASK;

        public byte TLE2DMASK
        {
            get { return (byte)(_TLE2DMASK.Get()); }
            set { _TLE2DMASK.Set(value); }
        }

        protected TRegister _TLE2DPOL;

        public byte TLE2DPOL
        {
            get { return (byte)(_TLE2DPOL.Get()); }
            set { _TLE2DPOL.Set(value); }
        }

        /// <summary>
        /// ETSRATE, ETSINC, ETSDELAY and PCBREV are whole bytes at 0xBC to 0xBF, each readable and
        /// writable.
        /// </summary>
        protected TRegister _ETSRATE;

        public byte ETSRATE
        {
            get { return (byte)(_ETSRATE.Get()); }
            set { _ETSRATE.Set(value); }
        }

        protected TRegister _ETSINC;

        public byte ETSINC
        {
            get { return (byte)(_ETSINC.Get()); }
            set { _ETSINC.Set(value); }
        }

        protected TRegister _ETSDELAY;

        public byte ETSDELAY
        {
            get { return (byte)(_ETSDELAY.Get()); }
            set { _ETSDELAY.Set(value); }
        }

        protected TRegister _PCBREV;

        public byte PCBREV
        {
            get { return (byte)(_PCBREV.Get()); }
            set { _PCBREV.Set(value); }
        }

        /// <summary>
        /// Bytes 0xC0–0xC3 configure inputs A–D with one layout: range in bits 6–7 (A and B only),
        /// coupling in bit 5, 50TERM in bit 4 and source in bits 0–1.
        /// </summary>
        protected TRegister _AINRANGE;

        public byte AINRANGE
        {
            get { return (byte)(_AINRANGE.Get()); }
            set { _AINRANGE.Set(value); }
        }

        protected TRegister _ADCCOUPLE;

        public byte ADCCOUPLE
        {
            get { return (byte)(_ADCCOUPLE.Get()); }
            set { _ADCCOUPLE.Set(value); }
        }

        protected TRegister _A50TERM;

        public byte A50TERM
        {
            get { return (byte)(_A50TERM.Get()); }
            set { _A50TERM.Set(value); }
        }

        protected TRegister _AADSRC;

        public byte AADSRC
        {
            get { return (byte)(_AADSRC.Get()); }
            set { _AADSRC.Set(value); }
        }

        protected TRegister _BINRANGE;

        public byte BINRANGE
        {
            get { return (byte)(_BINRANGE.Get()); }
            set { _BINRANGE.Set(value); }
        }

        protected TRegister _BDCCOUPLE;

        public byte BDCCOUPLE
        {
            get { return (byte)(_BDCCOUPLE.Get()); }
            set { _BDCCOUPLE.Set(value); }
        }

        protected TRegister _B50TERM;

        public byte B50TERM
        {
            get { return (byte)(_B50TERM.Get()); }
            set { _B50TERM.Set(value); }
        }

        protected TRegister _BADSRC;

        public byte BADSRC
        {
            get { return (byte)(_BADSRC.Get()); }
            set { _BADSRC.Set(value); }
        }

        protected TRegister _CDCCOUPLE;

        public byte CDCCOUPLE
        {
            get { return (byte)(_CDCCOUPLE.Get()); }
            set { _CDCCOUPLE.Set(value); }
        }

        protected TRegister _C50TERM;

        public byte C50TERM
        {
            get { return (byte)(_C50TERM.Get()); }
            set { _C50TERM.Set(value); }
        }

        protected TRegister _CADSRC;

        public byte CADSRC
        {
            get { return (byte)(_CADSRC.Get()); }
            set { _CADSRC.Set(value); }
        }

        protected TRegister _DDCCOUPLE;

        public byte DDCCOUPLE
        {
            get { return (byte)(_DDCCOUPLE.Get()); }
            set { _DDCCOUPLE.Set(value); }
        }

        protected TRegister _D50TERM;

        public byte D50TERM
        {
            get { return (byte)(_D50TERM.Get()); }
            set { _D50TERM.Set(value); }
        }

        protected TRegister _DADSRC;

        public byte DADSRC
        {
            get { return (byte)(_DADSRC.Get()); }
            set { _DADSRC.Set(value); }
        }

        /// <summary>
        /// CCR is the whole byte at 0xC4: PLLSTATUS is bit 7 (read-only), PLLCILE bit 6, PLLSD bit
        /// 5, PLLSC bit 4, ADIMODE bits 2–3 and CMS bits 0–1.
        /// </summary>
        protected TRegister _CCR;

        public byte CCR
        {
            get { return (byte)(_CCR.Get()); }
            set { _CCR.Set(value); }
        }

        protected TRegister _PLLSTATUS;

        public byte PLLSTATUS
        {
            get { return (byte)(_PLLSTATUS.Get()); }
        }

        protected TRegister _PLLCILE;

        public byte PLLCILE
        {
            get { return (byte)(_PLLCILE.Get()); }
            set { _PLLCILE.Set(value); }
        }

        protected TRegister _PLLSD;

        public byte PLLSD
        {
            get { return (byte)(_PLLSD.Get()); }
            set { _PLLSD.Set(value); }
        }

        protected TRegister _PLLSC;

        public byte PLLSC
        {
            get { return (byte)(_PLLSC.Get()); }
            set { _PLLSC.Set(value); }
        }

        protected TRegister _ADIMODE;

        public byte ADIMODE
        {
            get { return (byte)(_ADIMODE.Get()); }
            set { _ADIMODE.Set(value); }
        }

        protected TRegister _CMS;

        public byte CMS
        {
            get { return (byte)(_CMS.Get()); }
            set { _CMS.Set(value); }
        }

        /// <summary>
        /// The TGC control bits at 0xD0 are TGCRESET (bit 3), TGCENABLE (bit 2), TGCFOLLOW (bit 1)
        /// and TGCTHRES (bit 0). The constructor clears TGCRESET, and SetTGC clears and then sets
        /// TGCENABLE around its writes.
        /// </summary>
        protected TRegister _TGCRESET;

        public byte TGCRESET
        {
            get { return (byte)(_TGCRESET.Get()); }
            set { _TGCRESET.Set(value); }
        }

        protected TRegister _TGCENABLE;

        public byte TGCENABLE
        {
            get { return (byte)(_TGCENABLE.Get()); }
            set { _TGCENABLE.Set(value); }
        }

        protected TRegister _TGCFOLLOW;

        public byte TGCFOLLOW
        {
            get { return (byte)(_TGCFOLLOW.Get()); }
            set { _TGCFOLLOW.Set(value); }
        }

        protected TRegister _TGCTHRES;

        public byte TGCTHRES
        {
            get { return (byte)(_TGCTHRES.Get()); }
            set { _TGCTHRES.Set(value); }
        }

        /// <summary>
        /// TGCAPH, TGCAPTW, TGCAPLEN, TGCAPADDR and TGCAPGAIN (0xD2–0xDC) are the registers SetTGC
        /// loads; TGCAPGAIN is written once per profile step.
        /// </summary>
        protected TRegister _TGCAPH;

        public ushort TGCAPH
        {
            get { return (ushort)_TGCAPH.Get(); }
            set { _TGCAPH.Set(value); }
        }

        protected TRegister _TGCAPTW;

        public uint TGCAPTW
        {
            get { return _TGCAPTW.Get(); }
            set { _TGCAPTW.Set(value); }
        }

        protected TRegister _TGCAPLEN;

        public ushort TGCAPLEN
        {
            get { return (ushort)_TGCAPLEN.Get(); }
            set { _TGCAPLEN.Set(value); }
        }

        protected TRegister _TGCAPADDR;

        public ushort TGCAPADDR
        {
            get { return (ushort)_TGCAPADDR.Get(); }
            set { _TGCAPADDR.Set(value); }
        }

        protected TRegister _TGCAPGAIN;

        public uint TGCAPGAIN
        {
            get { return _TGCAPGAIN.Get(); }
            set { _TGCAPGAIN.Set(value); }
        }

        /// <summary>
        /// TGCGAINA–D are single bytes at 0xDF, 0xDE, 0xDD and 0xDC, in reverse address order and
        /// all inside the four bytes of TGCAPGAIN, so writing TGCAPGAIN changes what they read.
        /// </summary>
        protected TRegister _TGCGAINA;

        public byte TGCGAINA
        {
            get { return (byte)(_TGCGAINA.Get()); }
            set { _TGCGAINA.Set(value); }
        }

        protected TRegister _TGCGAINB;

        public byte TGCGAINB
        {
            get { return (byte)(_TGCGAINB.Get()); }
            set { _TGCGAINB.Set(value); }
        }

        protected TRegister _TGCGAINC;

        public byte TGCGAINC
        {
            get { return (byte)(_TGCGAINC.Get()); }
            set { _TGCGAINC.Set(value); }
        }

        protected TRegister _TGCGAIND;

        public byte TGCGAIND
        {
            get { return (byte)(_TGCGAIND.Get()); }
            set { _TGCGAIND.Set(value); }
        }

        /// <summary>
        /// DDCAAR, DDCWDH and DDCRDH are bytes at 0xE0–0xE2, with DDCRDH read-only; DDCC0–DDCC3 are
        /// read-only words at 0xE8, 0xEA, 0xEC and 0xEE.
        /// </summary>
        protected TRegister _DDCAAR;

        public byte DDCAAR
        {
            get { return (byte)(_DDCAAR.Get()); }
            set { _DDCAAR.Set(value); }
        }

        protected TRegister _DDCWDH;

        public byte DDCWDH
        {
            get { return (byte)(_DDCWDH.Get()); }
            set { _DDCWDH.Set(value); }
        }

        protected TRegister _DDCRDH;

        public byte DDCRDH
        {
            get { return (byte)(_DDCRDH.Get()); }
        }

        protected TRegister _DDCC0;

        public ushort DDCC0
        {
            get { return (ushort)(_DDCC0.Get()); }
        }

        protected TRegister _DDCC1;

        public ushort DDCC1
        {
            get { return (ushort)(_DDCC1.Get()); }
        }

        protected TRegister _DDCC2;

        public ushort DDCC2
        {
            get { return (ushort)(_DDCC2.Get()); }
        }

        protected TRegister _DDCC3;

        public ushort DDCC3
        {
            get { return (ushort)(_DDCC3.Get()); }
        }

        /// <summary>
        /// FCC is the whole byte at 0xFC that ProgramFPGA tests with mask 0x0D. FCCDONE (bit 3),
        /// FCCSTATUS (bit 2) and FCCCONF (bit 0) are the bits it checks; FCCREADY (bit 1) is
        /// outside that mask.
        /// </summary>
        protected TRegister _FCC;

        public byte FCC
        {
            get { return (byte)(_FCC.Get()); }
            set { _FCC.Set(value); }
        }

        protected TRegister _FCCDONE;

        public byte FCCDONE
        {
            get { return (byte)(_FCCDONE.Get()); }
        }

        protected TRegister _FCCSTATUS;

        public byte FCCSTATUS
        {
            get { return (byte)(_FCCSTATUS.Get()); }
        }

        protected TRegister _FCCREADY;

        public byte FCCREADY
        {
            get { return (byte)(_FCCREADY.Get()); }
        }

        protected TRegister _FCCCONF;

        public byte FCCCONF
        {
            // FCCCONF pauses 500 ticks (50 microseconds) before a read and after a write, on the
            // calling thread; ProgramFPGA's own sleeps come on top of these.
            get
            {
                TimeSpan ts = new TimeSpan(500);
                Thread.Sleep(ts);
                return (byte)(_FCCCONF.Get());
            }
            set
            {
                _FCCCONF.Set(value);
                TimeSpan ts = new TimeSpan(500);
                Thread.Sleep(ts);
            }
        }

        /// <summary>
        /// FCCDATA maps the whole byte at offset 0, the same byte as MCR; ProgramFPGA streams the
        /// configuration image through it one byte at a time.
        /// </summary>
        protected TRegister _FCCDATA;

        public byte FCCDATA
        {
            get { return (byte)_FCCDATA.Get(); }
            set { _FCCDATA.Set(value); }
        }

        #endregion

        #region Constructors
        /// <summary>
        /// Same as FPGA_4108(BoardNumber, true), so the FPGA image is loaded.
        /// </summary>
        public FPGA_4108(long BoardNumber)
            : this(BoardNumber, true)
        { }

        public FPGA_4108(long BoardNumber, bool LoadRBF)
            : base(BoardNumber, LoadRBF)
        {
            // The base constructor has already run and supplied DeviceID and P; any other ID than
            // 0x4018 throws exHardware before a single register is built.
            if (DeviceID != 0x4018)
                throw new exHardware("DeviceID does not match an AL4108");

            // Runs before SetupRegisters, so it uses P directly rather than any register object.
            P.SetDMADesc(393815);

            // SetupRegisters must come before ProgramFPGA, which reads FCC and writes FCCCONF and
            // FCCDATA, and before the helpers below, which capture the register objects. With
            // LoadRBF false, the image step is skipped and the FPGA is used in whatever state it
            // is in.
            SetupRegisters();
            if (LoadRBF)
                ProgramFPGA();

            // Writes 0 into TGCRESET (bit 3 of 0xD0) once the FPGA is configured or found already
            // loaded.
            TGCRESET = 0;

            // The helpers receive TRegister objects rather than values, so they act on the live
            // hardware.
            i2c = new I2C_4108(_I2CCMD, _I2CDATA);
            RegDac1 = new RegDac_4108(_DACDATA, _DACBUSY, _DACSEL1, _DACSEL2, 0);
            RegDac2 = new RegDac_4108(_DACDATA, _DACBUSY, _DACSEL1, _DACSEL2, 1);
            RegDac3 = new RegDac_4108(_DACDATA, _DACBUSY, _DACSEL1, _DACSEL2, 2);
        }
        #endregion

        #region SetupRegisters

        /// <summary>
        /// Builds every TRegister on P. TRegByte, TRegWord and TRegLong map a whole 8-, 16- or
        /// 32-bit register at the given byte offset. TRegister with eREG_SIZE, mask and shift maps
        /// a bit field whose shift is the position of the mask's lowest bit (0xC0 with 6, 0x30 with
        /// 4). Because the method is virtual and called from the constructor, an override runs
        /// before the derived class's own constructor body.
        /// </summary>
        protected virtual void SetupRegisters()
        {
            _MCR = new TRegByte(P, 0);
            _INTPMODE = new TRegister(P, 0, eREG_SIZE.RBW_BYTE, 0xC0, 6);
            _FIFOCLR = new TRegister(P, 0, eREG_SIZE.RBW_BYTE, 0x10, 4);
            _GENABLE = new TRegister(P, 0, eREG_SIZE.RBW_BYTE, 0x04, 2);
            _PDENABLE = new TRegister(P, 0, eREG_SIZE.RBW_BYTE, 0x02, 1);
            _PDADDCLR = new TRegister(P, 0, eREG_SIZE.RBW_BYTE, 0x01, 0);

            _FEMPTY = new TRegister(P, 1, eREG_SIZE.RBW_BYTE, 0x80, 7);
            _FAEMPTY = new TRegister(P, 1, eREG_SIZE.RBW_BYTE, 0x40, 6);
            _FOVERRUN = new TRegister(P, 1, eREG_SIZE.RBW_BYTE, 0x20, 5);
            _OFEMPTY = new TRegister(P, 1, eREG_SIZE.RBW_BYTE, 0x10, 4);
            _OFFULL = new TRegister(P, 1, eREG_SIZE.RBW_BYTE, 0x08, 3);

            _NSPR = new TRegister(P, 3, eREG_SIZE.RBW_BYTE, 0xF0, 4);
            _NGPR = new TRegister(P, 3, eREG_SIZE.RBW_BYTE, 0x0F, 0);

            _WDGOFF = new TRegLong(P, 4);
            _WDGLEN = new TRegLong(P, 8);
            _WDGNA = new TRegByte(P, 12);

            // These three rebind offsets 4, 8 and 12, already used by the WDG registers just
            // above.
            _PDOFF = new TRegLong(P, 4);
            _PDGLEN = new TRegLong(P, 8);
            _PDTHRES = new TRegWord(P, 12);

            _PDCHAN = new TRegister(P, 14, eREG_SIZE.RBW_BYTE, 0x30, 4);
            _PDMODEEN = new TRegister(P, 14, eREG_SIZE.RBW_BYTE, 0x02, 1);
            _PDMODEABS = new TRegister(P, 14, eREG_SIZE.RBW_BYTE, 0x01, 0);
            _PDTRANS = new TRegByte(P, 15);
            _PDGATENUM = new TRegByte(P, 15);

            // Three bits give banks 0–7; only banks 0–3, 6 and 7 are selected by the properties in
            // this class.
            _RSSEL = new TRegister(P, 0x10, eREG_SIZE.RBW_BYTE, 0x07, 0);

            _GPRS1 = new TRegister(P, 0x11, eREG_SIZE.RBW_BYTE, 0x70, 4);
            _GPRS0 = new TRegister(P, 0x11, eREG_SIZE.RBW_BYTE, 0x07, 0);

            _GPRS3 = new TRegister(P, 0x12, eREG_SIZE.RBW_BYTE, 0x70, 4);
            _GPRS2 = new TRegister(P, 0x12, eREG_SIZE.RBW_BYTE, 0x07, 0);

            _GPRS5 = new TRegister(P, 0x13, eREG_SIZE.RBW_BYTE, 0x70, 4);
            _GPRS4 = new TRegister(P, 0x13, eREG_SIZE.RBW_BYTE, 0x07, 0);

            _GPRS7 = new TRegister(P, 0x14, eREG_SIZE.RBW_BYTE, 0x70, 4);
            _GPRS6 = new TRegister(P, 0x14, eREG_SIZE.RBW_BYTE, 0x07, 0);

            _GPRS9 = new TRegister(P, 0x15, eREG_SIZE.RBW_BYTE, 0x70, 4);
            _GPRS8 = new TRegister(P, 0x15, eREG_SIZE.RBW_BYTE, 0x07, 0);

            _GPRS11 = new TRegister(P, 0x16, eREG_SIZE.RBW_BYTE, 0x70, 4);
            _GPRS10 = new TRegister(P, 0x16, eREG_SIZE.RBW_BYTE, 0x07, 0);

            _GPRS13 = new TRegister(P, 0x17, eREG_SIZE.RBW_BYTE, 0x70, 4);
            _GPRS12 = new TRegister(P, 0x17, eREG_SIZE.RBW_BYTE, 0x07, 0);

            _FOLOFF = new TRegLong(P, 20);
            _FOLLEN = new TRegLong(P, 24);
            _FOLTHRES = new TRegWord(P, 28);
            _FOLMODEA = new TRegister(P, 30, eREG_SIZE.RBW_BYTE, 0x80, 7);
            _FOLMODEPT = new TRegister(P, 30, eREG_SIZE.RBW_BYTE, 0x40, 6);
            _FOLCHAN = new TRegister(P, 30, eREG_SIZE.RBW_BYTE, 0x30, 4);
            _FOLREF = new TRegister(P, 30, eREG_SIZE.RBW_BYTE, 0x01, 0);

            _FOLNEGOFF = new TRegWord(P, 20);

            _ENCMODE = new TRegByte(P, 32);
            _ENCSLSTART = new TRegister(P, 32, eREG_SIZE.RBW_BYTE, 0x80, 7);
            _ENCCLRCNT = new TRegister(P, 32, eREG_SIZE.RBW_BYTE, 0x40, 6);
            _ENCREAD = new TRegister(P, 32, eREG_SIZE.RBW_BYTE, 0x20, 5);
            _ENCDIR = new TRegister(P, 32, eREG_SIZE.RBW_BYTE, 0x10, 4);
            _ENCDIRPOL = new TRegister(P, 32, eREG_SIZE.RBW_BYTE, 0x08, 3);
            _ENCTRIGEN = new TRegister(P, 32, eREG_SIZE.RBW_BYTE, 0x04, 2);
            _ENCZEROEDGE = new TRegister(P, 32, eREG_SIZE.RBW_BYTE, 0x02, 1);
            _ENCZEROCE = new TRegister(P, 32, eREG_SIZE.RBW_BYTE, 0x01, 0);
            _ENCICR = new TRegByte(P, 33);
            _ENCPOWEROK = new TRegister(P, 33, eREG_SIZE.RBW_BYTE, 0x80, 7);
            _ENCCWMODE = new TRegister(P, 33, eREG_SIZE.RBW_BYTE, 0x20, 5);
            _ENCSELECT = new TRegister(P, 33, eREG_SIZE.RBW_BYTE, 0x18, 3);
            _ENCSDMODE = new TRegister(P, 33, eREG_SIZE.RBW_BYTE, 0x04, 2);
            _ENCPOWER = new TRegister(P, 33, eREG_SIZE.RBW_BYTE, 0x01, 0);
            _ENCINC = new TRegWord(P, 34);
            _ENCLLP = new TRegLong(P, 36);
            _ENCULP = new TRegLong(P, 40);
            _ENCCP = new TRegLong(P, 44);
            _ENCTRIGCOUNT = new TRegWord(P, 48);

            _ENCHIDIR = new TRegister(P, 50, eREG_SIZE.RBW_BYTE, 0x04, 2);
            _ENCLOWDIR = new TRegister(P, 50, eREG_SIZE.RBW_BYTE, 0x01, 0);
            _ENCDATA = new TRegWord(P, 52);

            _DATA = new TRegLong(P, 64);

            _TRIGCNT = new TRegLong(P, 104);
            _TIMER = new TRegLong(P, 108);
            _FPGAVERSION = new TRegLong(P, 124);
            _MAXDMATFERCNT = new TRegLong(P, 112);
            _TRANSFERCNT = new TRegLong(P, 120);

            _ACR = new TRegByte(P, 0x80);
            _LED1 = new TRegister(P, 0x80, eREG_SIZE.RBW_BYTE, 0x80, 7);
            _LED0 = new TRegister(P, 0x80, eREG_SIZE.RBW_BYTE, 0x40, 6);
            _PPPRE = new TRegister(P, 0x80, eREG_SIZE.RBW_BYTE, 0x20, 5);
            _GENCLR = new TRegister(P, 0x80, eREG_SIZE.RBW_BYTE, 0x10, 4);
            _DMAABORT = new TRegister(P, 0x80, eREG_SIZE.RBW_BYTE, 0x08, 3);
            _AENABLE = new TRegister(P, 0x80, eREG_SIZE.RBW_BYTE, 0x04, 2);
            _UEEPROMWP = new TRegister(P, 0x80, eREG_SIZE.RBW_BYTE, 0x02, 1);
            _PCIBUSSPEED = new TRegister(P, 0x80, eREG_SIZE.RBW_BYTE, 0x01, 0);

            _AMR = new TRegByte(P, 0x81);
            _AOFOVERFLOW = new TRegister(P, 0x81, eREG_SIZE.RBW_BYTE, 0x80, 7);
            _AOFEMPTY = new TRegister(P, 0x81, eREG_SIZE.RBW_BYTE, 0x40, 6);
            _ACS = new TRegister(P, 0x81, eREG_SIZE.RBW_BYTE, 0x3C, 2);
            _ADDIRECT = new TRegister(P, 0x81, eREG_SIZE.RBW_BYTE, 0x02, 1);
            _PRETRIGGER = new TRegister(P, 0x81, eREG_SIZE.RBW_BYTE, 0x01, 0);

            _FPOSTDELAY = new TRegWord(P, 0x82);
            _CPOSTDELAY = new TRegLong(P, 0x84);
            _CACQLEN = new TRegLong(P, 0x88);
            _ACQLEN = new TRegLong(P, 0x8C);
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
            _DACHACK = new TRegister(P, 0x96, eREG_SIZE.RBW_BYTE, 0xC0, 6);
            _DACBUSY = new TRegister(P, 0x96, eREG_SIZE.RBW_BYTE, 0x80, 7);
            _DACSEL1 = new TRegister(P, 0x96, eREG_SIZE.RBW_BYTE, 0x40, 6);
            _SMCOUT = new TRegister(P, 0x96, eREG_SIZE.RBW_BYTE, 0x30, 4);
            _SMCPOL = new TRegister(P, 0x96, eREG_SIZE.RBW_BYTE, 0x08, 3);
            _SMCSRC = new TRegister(P, 0x96, eREG_SIZE.RBW_BYTE, 0x07, 0);

            _SAMPLERATE = new TRegByte(P, 0x97);
            _DACDATA = new TRegWord(P, 0x98);

            _ADCBUSY = new TRegister(P, 0x9C, eREG_SIZE.RBW_WORD, 0x8000, 15);
            _DACSEL2 = new TRegister(P, 0x9D, eREG_SIZE.RBW_BYTE, 0x40, 6);
            _ADCREADY = new TRegister(P, 0x9C, eREG_SIZE.RBW_WORD, 0x1000, 12);
            _ADCDATA = new TRegister(P, 0x9C, eREG_SIZE.RBW_WORD, 0x0FFF, 0);

            _ADCSEL = new TRegister(P, 0x9E, eREG_SIZE.RBW_BYTE, 0x0F, 0);

            _MTHOLDOFF = new TRegLong(P, 0xA0);
            _MTCNT = new TRegByte(P, 0xA4);
            _INTCNT = new TRegWord(P, 0xA8);
            _INTFLAG = new TRegByte(P, 0xAA);
            _INTPENDING = new TRegister(P, 0xAA, eREG_SIZE.RBW_BYTE, 0x80, 7);
            _INTENABLE = new TRegister(P, 0xAA, eREG_SIZE.RBW_BYTE, 0x01, 0);

            _I2CCMD = new TRegByte(P, 0xAC);
            _I2CDATA = new TRegByte(P, 0xAD);

            _TCRLE1E = new TRegister(P, 0xB0, eREG_SIZE.RBW_BYTE, 0x20, 5);
            _TCRLE2E = new TRegister(P, 0xB0, eREG_SIZE.RBW_BYTE, 0x10, 4);
            _TCRPOL = new TRegister(P, 0xB0, eREG_SIZE.RBW_BYTE, 0x08, 3);
            _TCRSRC = new TRegister(P, 0xB0, eREG_SIZE.RBW_BYTE, 0x07, 0);

            _TLE1AMASK = new TRegister(P, 0xB1, eREG_SIZE.RBW_BYTE, 0x80, 7);
            _TLE1APOL = new TRegister(P, 0xB1, eREG_SIZE.RBW_BYTE, 0x40, 6);
            _TLE1BMASK = new TRegister(P, 0xB1, eREG_SIZE.RBW_BYTE, 0x20, 5);
            _TLE1BPOL = new TRegister(P, 0xB1, eREG_SIZE.RBW_BYTE, 0x10, 4);
            _TLE1CMASK = new TRegister(P, 0xB1, eREG_SIZE.RBW_BYTE, 0x08, 3);
            _TLE1CPOL = new TRegister(P, 0xB1, eREG_SIZE.RBW_BYTE, 0x04, 2);
            _TLE1DMASK = new TRegister(P, 0xB1, eREG_SIZE.RBW_BYTE, 0x02, 1);
            _TLE1DPOL = new TRegister(P, 0xB1, eREG_SIZE.RBW_BYTE, 0x01, 0);

            _TLE2AMASK = new TRegister(P, 0xB2, eREG_SIZE.RBW_BYTE, 0x80, 7);
            _TLE2APOL = new TRegister(P, 0xB2, eREG_SIZE.RBW_BYTE, 0x40, 6);
            _TLE2BMASK = new TRegister(P, 0xB2, eREG_SIZE.RBW_BYTE, 0x20, 5);
            _TLE2BPOL = new TRegister(P, 0xB2, eREG_SIZE.RBW_BYTE, 0x10, 4);
            _TLE2CMASK = new TRegister(P, 0xB2, eREG_SIZE.RBW_BYTE, 0x08, 3);
            _TLE2CPOL = new TRegister(P, 0xB2, eREG_SIZE.RBW_BYTE, 0x04, 2);
            _TLE2DMASK = new TRegister(P, 0xB2, eREG_SIZE.RBW_BYTE, 0x02, 1);
            _TLE2DPOL = new TRegister(P, 0xB2, eREG_SIZE.RBW_BYTE, 0x01, 0);

            _ETSRATE = new TRegByte(P, 0xBC);
            _ETSINC = new TRegByte(P, 0xBD);
            _ETSDELAY = new TRegByte(P, 0xBE);
            _PCBREV = new TRegByte(P, 0xBF);

            _AINRANGE = new TRegister(P, 0xC0, eREG_SIZE.RBW_BYTE, 0xC0, 6);
            _ADCCOUPLE = new TRegister(P, 0xC0, eREG_SIZE.RBW_BYTE, 0x20, 5);
            _A50TERM = new TRegister(P, 0xC0, eREG_SIZE.RBW_BYTE, 0x10, 4);
            _AADSRC = new TRegister(P, 0xC0, eREG_SIZE.RBW_BYTE, 0x03, 0);

            _BINRANGE = new TRegister(P, 0xC1, eREG_SIZE.RBW_BYTE, 0xC0, 6);
            _BDCCOUPLE = new TRegister(P, 0xC1, eREG_SIZE.RBW_BYTE, 0x20, 5);
            _B50TERM = new TRegister(P, 0xC1, eREG_SIZE.RBW_BYTE, 0x10, 4);
            _BADSRC = new TRegister(P, 0xC1, eREG_SIZE.RBW_BYTE, 0x03, 0);

            _CDCCOUPLE = new TRegister(P, 0xC2, eREG_SIZE.RBW_BYTE, 0x20, 5);
            _C50TERM = new TRegister(P, 0xC2, eREG_SIZE.RBW_BYTE, 0x10, 4);
            _CADSRC = new TRegister(P, 0xC2, eREG_SIZE.RBW_BYTE, 0x03, 0);

            _DDCCOUPLE = new TRegister(P, 0xC3, eREG_SIZE.RBW_BYTE, 0x20, 5);
            _D50TERM = new TRegister(P, 0xC3, eREG_SIZE.RBW_BYTE, 0x10, 4);
            _DADSRC = new TRegister(P, 0xC3, eREG_SIZE.RBW_BYTE, 0x03, 0);


            _CCR = new TRegByte(P, 0xC4);
            _PLLSTATUS = new TRegister(P, 0xC4, eREG_SIZE.RBW_BYTE, 0x80, 7);
            _PLLCILE = new TRegister(P, 0xC4, eREG_SIZE.RBW_BYTE, 0x40, 6);
            _PLLSD = new TRegister(P, 0xC4, eREG_SIZE.RBW_BYTE, 0x20, 5);
            _PLLSC = new TRegister(P, 0xC4, eREG_SIZE.RBW_BYTE, 0x10, 4);
            _ADIMODE = new TRegister(P, 0xC4, eREG_SIZE.RBW_BYTE, 0x0C, 2);
            _CMS = new TRegister(P, 0xC4, eREG_SIZE.RBW_BYTE, 0x03, 0);

            _TGCRESET = new TRegister(P, 0xD0, eREG_SIZE.RBW_BYTE, 0x08, 3);
            _TGCENABLE = new TRegister(P, 0xD0, eREG_SIZE.RBW_BYTE, 0x04, 2);
            _TGCFOLLOW = new TRegister(P, 0xD0, eREG_SIZE.RBW_BYTE, 0x02, 1);
            _TGCTHRES = new TRegister(P, 0xD0, eREG_SIZE.RBW_BYTE, 0x01, 0);
            _TGCAPH = new TRegWord(P, 0xD2);
            _TGCAPTW = new TRegLong(P, 0xD4);
            _TGCAPLEN = new TRegWord(P, 0xD8);
            _TGCAPADDR = new TRegWord(P, 0xDA);
            _TGCAPGAIN = new TRegLong(P, 0xDC);

            _TGCGAINA = new TRegByte(P, 0xDF);
            _TGCGAINB = new TRegByte(P, 0xDE);
            _TGCGAINC = new TRegByte(P, 0xDD);
            _TGCGAIND = new TRegByte(P, 0xDC);


            _DDCAAR = new TRegByte(P, 0xE0);
            _DDCWDH = new TRegByte(P, 0xE1);
            _DDCRDH = new TRegByte(P, 0xE2);
            _DDCC0 = new TRegWord(P, 0xE8);
            _DDCC1 = new TRegWord(P, 0xEA);
            _DDCC2 = new TRegWord(P, 0xEC);
            _DDCC3 = new TRegWord(P, 0xEE);

            _FCC = new TRegByte(P, 0xFC);
            _FCCDONE = new TRegister(P, 0xFC, eREG_SIZE.RBW_BYTE, 0x08, 3);
            _FCCSTATUS = new TRegister(P, 0xFC, eREG_SIZE.RBW_BYTE, 0x04, 2);
            _FCCREADY = new TRegister(P, 0xFC, eREG_SIZE.RBW_BYTE, 0x02, 1);
            _FCCCONF = new TRegister(P, 0xFC, eREG_SIZE.RBW_BYTE, 0x01, 0);
            _FCCDATA = new TRegByte(P, 0);

        }
        #endregion

        /// <summary>
        /// Loads a TGC gain profile. It disables TGC, zeroes TGCAPADDR, writes the mode, gate
        /// start, holdoff and starting gains, then writes one packed 32-bit gain word per profile
        /// step to TGCAPGAIN and re-enables TGC last. A null array throws NullReferenceException at
        /// its Length; an empty array is allowed and leaves that channel's byte at its starting
        /// gain.
        /// </summary>
        public void SetTGC(byte GainA, byte GainB, byte GainC, byte GainD, short[] GainsA, short[] GainsB, short[] GainsC, short[] GainsD, eTGCMode Mode, ushort GateStart, ushort Holdoff)
        {
            // Every write below happens with TGCENABLE at 0, because TGC is only set back to 1 at
            // the end.
            TGCENABLE = 0;
            TGCAPADDR = 0;

            // tgcFollow256 writes 0 to TGCFOLLOW; every other eTGCMode value writes 1.
            TGCFOLLOW = (byte)(Mode == eTGCMode.tgcFollow256 ? 0 : 1);
            // The 16-bit GateStart widens to the 32-bit TGCAPTW unchanged.
            TGCAPTW = GateStart;

            TGCAPH = Holdoff;

            // Packs the starting gains into one word: A in bits 24–31, B in bits 16–23, and C and
            // D inverted as 0xFF minus the gain in bits 8–15 and 0–7. Example: A=0x10, B=0x20,
            // C=0x30 and D=0x40 give 0x1020CFBF.
            uint temp = (((uint)GainA) << 24) + (((uint)GainB) << 16) + (uint)((0xff - GainC) << 8) + (uint)(0xFF - GainD);

            TGCAPGAIN = temp;

            // len is the longest of the four arrays; shorter ones contribute only for the steps
            // they cover.
            int len = GainsA.Length;
            if (GainsB.Length > len)
                len = GainsB.Length;
            if (GainsC.Length > len)
                len = GainsC.Length;
            if (GainsD.Length > len)
                len = GainsD.Length;

            // Lengths 1 to 3 are rejected. A length of 0 means no profile, and a length of 4 or
            // more is loaded.
            if ((len > 0) && (len < 4))
                throw new exInvalidAcqParam("TGC Profile Length must be at least 4 in Length");

            // TGCAPLEN is stored as len minus 2: 10 steps write 8, and the minimum of 4 steps
            // writes 2; an empty profile writes 0.
            if (len == 0)
                TGCAPLEN = 0;
            else
                TGCAPLEN = (ushort)(len + 1 - 3);

            uint temp1;
            // temp1 carries over between steps, starting from the packed start gains. Once an
            // array runs out, its byte keeps the last value written for it, or its start gain if
            // the array is empty.
            temp1 = temp;
            for (int i = 0; i < len; i++)
            {
                if (i < GainsA.Length)
                {
                    // Each channel clears only its own byte before OR-ing in the new gain, so
                    // entries must lie in 0–255 to stay within that byte.
                    temp1 &= 0x00FFFFFF;
                    temp1 |= ((uint)GainsA[i] << 24);
                }
                if (i < GainsB.Length)
                {
                    temp1 &= 0xFF00FFFF;
                    temp1 |= ((uint)GainsB[i] << 16);
                }
                if (i < GainsC.Length)
                {
                    temp1 &= 0xFFFF00FF;
                    // C and D are inverted like the start gains: GainsC[i]=0x30 becomes 0xCF in
                    // bits 8–15, and GainsD[i]=0x40 becomes 0xBF in bits 0–7.
                    temp1 |= (uint)((0x0FF - GainsC[i]) << 8);
                }
                if (i < GainsD.Length)
                {
                    temp1 &= 0xFFFFFF00;
                    temp1 |= (byte)(0x0FF - GainsD[i]);
                }

                // One TGCAPGAIN write per step gives len writes in total; nothing is read back.
                TGCAPGAIN = temp1;
            }

            // Re-enabled even when len is 0, in which case only the start gains and a TGCAPLEN of
            // 0 have been written.
            TGCENABLE = 1;
        }

        #region ProgramFPGA
        /// <summary>
        /// Streams the configuration image from GetRBFArray into the FPGA. It drops FCCCONF and
        /// expects the FCC status bits to read clear, then raises FCCCONF and waits. Each image
        /// byte is written to FCCDATA after a status check, and at the end all status bits must be
        /// set. Any unexpected status throws exFPGALoadFailed at once, with the load left partway.
        /// </summary>
        protected void ProgramFPGA()
        {
            // TEST1 masks FCC bits 0, 2 and 3 (FCCCONF, FCCSTATUS, FCCDONE). START1 expects all
            // three clear. DOING1 (0x05) expects FCCCONF and FCCSTATUS set with FCCDONE clear.
            // END1 expects all three set.
            const byte TEST1 = 0x0D;
            const byte START1 = 0x00;
            const byte DOING1 = 0x05;
            const byte END1 = 0x0D;

            byte[] ba = GetRBFArray();

            // 100 ticks is 10 microseconds; the FCCCONF setter adds its own 50-microsecond pause
            // after each write.
            TimeSpan ts = new TimeSpan(100);
            FCCCONF = 0x00;
            Thread.Sleep(ts);

            if ((FCC & TEST1) != START1)
                throw new exFPGALoadFailed("FPGA Load Failed to Start.");

            FCCCONF = 0x01;
            // 80000 ticks is 8 milliseconds, waited once after FCCCONF goes to 1 and before the
            // loop's first status check.
            TimeSpan tsConf = new TimeSpan(80000);
            Thread.Sleep(tsConf);

            // The status is tested before each byte, so a failure after the last byte is caught
            // only by the END1 check; an empty image skips the loop and goes straight to that
            // check.
            for (int i = 0; i < ba.Length; i++)
            {
                if ((FCC & TEST1) != DOING1)
                    throw new exFPGALoadFailed("FPGA Load Failed during Loading.");

                // Bytes go out in array order, with nothing between them but the FCC read that
                // precedes each one.
                FCCDATA = ba[i];
            }
            Thread.Sleep(ts);

            if ((FCC & TEST1) != END1)
                throw new exFPGALoadFailed("FPGA Load Failed to Finish.");

        }
        #endregion

        #region Routines to support base class

        /// <summary>
        /// Both overrides ignore the DeviceID argument and return a fixed name, so every device ID
        /// maps to the same config tag and embedded image resource.
        /// </summary>
        protected override string ConfigTagName(ushort DeviceID)
        {
            return "AL4108_RBFFileName";
        }

        protected override string RBFResourceName(ushort DeviceID)
        {
            return "nsNorriRix.nsHardware.RBF_Files.al4108_b_0_1_2b.rbf";
        }
        #endregion

        #region RegDac_4108 support class

        /// <summary>
        /// Drives one of three DACs that share one data register and one busy bit: the two select
        /// bits pick the DAC, and setting the busy bit starts the write. Instances hold references
        /// to the shared TRegister objects, so all three see the same hardware state.
        /// </summary>
        [Serializable()]
        protected class RegDac_4108 : IRegDAC
        {
            byte DacSelect;
            IRegister DataReg;
            IRegister BusyReg;
            IRegister SelReg2;
            IRegister SelReg1;

            /// <summary>
            /// DacSelect is stored as given; values 0–3 map to four distinct select pairs, and only
            /// 0–2 are used by the constructor above.
            /// </summary>
            public RegDac_4108(IRegister Data, IRegister Busy, IRegister Sel1, IRegister Sel2, byte DacSelect)
            {
                this.DacSelect = DacSelect;
                DataReg = Data;
                BusyReg = Busy;
                SelReg1 = Sel1;
                SelReg2 = Sel2;
            }

            public ushort Data
            {
                // Sets DACSEL1 to bit 0 and DACSEL2 to bit 1 of DacSelect, then the data word,
                // then the busy bit, so select and data are in place before busy is raised. For
                // example, DacSelect 2 gives DACSEL1=0 and DACSEL2=1. The setter returns without
                // polling Busy.
                set
                {
                    SelReg1.Set((uint)(DacSelect & 0x01));
                    SelReg2.Set((uint)(DacSelect >> 1));
                    DataReg.Set(value);
                    BusyReg.Set(1);
                }
            }

            public bool Busy
            {
                // Busy reads true while bit 7 of 0x96 is nonzero; assigning writes 1 or 0
                // directly.
                get { return (BusyReg.Get() != 0); }
                set { BusyReg.Set((uint)(value ? 1 : 0)); }
            }
        }
        #endregion

        #region I2C_4108 support class

        /// <summary>
        /// Wraps the I2C command and data bytes: data is read and written straight through, and
        /// commands go through send_cmd's poll, write, poll sequence on the command register.
        /// </summary>
        [Serializable()]
        protected class I2C_4108 : II2C
        {
            IRegister DataReg;
            IRegister CmdReg;

            public byte Data
            {
                get { return (byte)(DataReg.Get()); }
                set { DataReg.Set(value); }
            }

            public I2C_4108(IRegister CmdReg, IRegister DataReg)
            {
                this.CmdReg = CmdReg;
                this.DataReg = DataReg;
            }


            /// <summary>
            /// Waits until bit 4 (WORKING) of the command register reads clear, writes the command
            /// with bit 4 forced on, and waits for bit 4 to clear again. It then returns whether
            /// bit 5 (ACK) is set in that final status. Both loops spin with no limit or sleep.
            /// Example: command 0x03 is written as 0x13, and a final status of 0x20 returns true
            /// while 0x00 returns false.
            /// </summary>
            public bool send_cmd(byte command)
            {
                const byte WORKING = 16;
                const byte ACK = 32;

                // stat starts as WORKING so each loop reads the register at least once.
                byte stat = WORKING;
                while ((stat & WORKING) == WORKING)
                    stat = (byte)CmdReg.Get();

                // OR-ing 16 sets WORKING, so a command whose own bit 4 is already set is written
                // unchanged.
                CmdReg.Set((byte)(command | 16));

                stat = WORKING;
                while ((stat & WORKING) == WORKING)
                    stat = (byte)CmdReg.Get();

                return ((stat & ACK) == ACK);
            }

        }
        #endregion

    }

}
