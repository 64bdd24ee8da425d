using System;
using System.Threading;

namespace nsNorriRix.nsHardware.nsAL4108 {
    /// <summary>
    /// Streaming variant. It uses its own hardware object, and data moves through repeated
    /// CollectStreamData calls after StartCollection.
    /// </summary>
    public class AL4108_C : AL4108 {
        public HW_4108_C AL4108_C_hardware;
        private volatile bool armAbort;

        #region Constructors
        public AL4108_C()
            : this(0, true) {
        }
        public AL4108_C(long BoardNumber)
            : this(BoardNumber, true) {
        }
        public AL4108_C(long BoardNumber, bool LoadRBF)
            : base(BoardNumber, LoadRBF) {

        }
        #endregion
        #region overrides
        protected override void CreateHardware(long BoardNumber, bool LoadRBF) {
            AL4108_C_hardware = new HW_4108_C(BoardNumber, LoadRBF);
            // Both fields refer to the same object, so the base class and this class see the same
            // hardware state.
            hardware = AL4108_C_hardware;
        }
        public override string BoardType {
            get { return "AL4108_C"; }
        }
        protected override void ProgramAcqParams(AcqParams_AL4108 ap) {
            base.ProgramAcqParams(ap);
            AL4108_C_hardware.AL4108_FPGA_C.AMODE = 0x10;
        }
        #endregion

        public override AcqParams_AL4108 StartCollection(AcqParams_AL4108 ap) {
            AcqParams_AL4108 NewParams = validate(ap);

            // Acquisition and DMA are stopped and FIFOs cleared before the new parameters are
            // programmed. Each clear bit is pulsed 1 then 0.
            hardware.FPGA.TRANSFERCNT = 0;
            hardware.FPGA.AENABLE = 0;
            hardware.FPGA.GENABLE = 0;
            hardware.FPGA.GENCLR = 1;	// always do this
            hardware.FPGA.GENCLR = 0;
            hardware.FPGA.FIFOCLR = 1;
            hardware.FPGA.FIFOCLR = 0;
            // These lines clear the 3 overflow errors and insure that no error is showing at the transfer boundaries
            hardware.FPGA.FOVERRUN = 1;
            hardware.FPGA.AOFOVERFLOW = 1;
            hardware.FPGA.DMAABORT = 0;

            // Collect Data
            ProgramAcqParams(NewParams);

            NewParams.ProcessedTriggers = 0;		// reset the attribute that counts number of processed triggers
            hardware.FPGA.LED1 = 1;
            // TimeSpan(50) is 50 ticks, which is 5 microseconds, so Sleep rounds this to a very
            // short pause.
            TimeSpan ts = new TimeSpan(50);
            Thread.Sleep(ts);

            return NewParams;
        }

        public void CollectStreamData(Byte[] data, int Amount, bool FirstCall) {
            // Amount is in bytes, and the register counts 32-bit words. Example: 4096 bytes gives
            // 1024. Any remainder past a multiple of 4 is dropped from the count.
            hardware.FPGA.MAXDMATFERCNT = Amount / 4;     // this is a dword read, so 4 byte count
            Thread t = null;
            //
            //	Arm the data collection only when we are on the first, or last transfers.
            //
            if (FirstCall) {
                // Arm runs on its own thread because it must wait until the DMA transfer started
                // below reports busy.
                armAbort = false;
                t = new Thread(new ThreadStart(this.Arm));
                t.Start();
            }
            //
            //	This is the call that does the full transfer.  If it times out, the exception occurs.
            //
            try {
                hardware.FPGA.DoDMATransferWithSize(data, Amount);
            }
            catch {
                // Any failure during the transfer is rethrown as a timeout carrying a register
                // dump, so the original exception is lost. In that case the arming thread is told
                // to stop and is joined first.
                armAbort = true;
                if (t != null) t.Join();
                throw new exDMATimeout("\n" + hardware.FPGA.DumpRegs(true));
            }
            if (t != null) t.Join();
        }

        public Boolean Overflow {
            get {
                if (AL4108_C_hardware.AL4108_FPGA_C.AOFOVERFLOW != 0) return true;
                else return false;
            }
        }
        // this routine is used to arm the non-DMA transfers, or the final DMA transfer queued
        // by Windows.  A side effect in those 2 cases is that we must also start the 
        // acquisition since we may still be waiting for the TRIGIN
        private void Arm() {
            byte stat = hardware.FPGA.P.PLXReadByte(0xA8);
            // This polls bit 0 of register 0xA8 with no timeout, so it spins for as long as that
            // bit stays clear, unless the transfer has failed.
            while ((stat & 0x01) == 0) {      // loop until BUSY is asserted (0x'xxxx'xxx0')
                if (armAbort) return;
                Thread.Sleep(1);
                stat = hardware.FPGA.P.PLXReadByte(0xA8);
            }

            // Enables are set only after busy is seen, so data flows into a DMA that is already
            // running. The software trigger then starts capture without waiting for an external
            // trigger.
            hardware.FPGA.GENABLE = 1;        // start the DMA transfer
            hardware.FPGA.AENABLE = 1;        // force ACQ as well to get a transfer headed quickly)

            IssueSoftwareTrigger();
        }
    }
}
