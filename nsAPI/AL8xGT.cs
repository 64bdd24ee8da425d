/*
 * Drives one acquisition board through the hardware-level AL8xGT object. It turns API acquisition
 * parameters and their gate trees into hardware parameters, follower slots and peak detector
 * gates, runs a collection, and turns the hardware records back into API results. Each collection
 * follows the same order: store the parameters in m_AP, convert them with AP_To_HW into m_APHW,
 * then call SetupPeakDetectors, which reads both and rebuilds the merged tree in master. The
 * conversions back from hardware rely on that shared state, since follower slot j of a hardware
 * record is matched to master.Followers[j]. Without multi-triggering, results come from the
 * hardware gates; otherwise records are averaged and gated in software by SWPeakDetect, and
 * free-running reads reuse the m_APHW left by StartCollection.
 */
using System;

namespace nsNorriRix.nsAPI
{
    #region AL8xGT
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDual),
    System.Runtime.InteropServices.GuidAttribute("6AE328C0-7394-4164-8000-D4DFEB93F197")]
    public partial class AL8xGT : IALAPI
    {
        /// <summary>
        /// Board index handed to every new hardware board object built by SetNumChannels.
        /// </summary>
        protected int BoardNumber;
        /// <summary>
        /// Replaced by a new hardware object on each SetNumChannels call; all properties and
        /// collections go through the current one.
        /// </summary>
        public nsNorriRix.nsHardware.nsAL8xGT.AL8xGT board;
        /// <summary>
        /// API parameters of the latest collection; the result conversions and SWPeakDetect read it
        /// after the hardware call returns.
        /// </summary>
        protected AcqParams_AL8xGT m_AP;
        /// <summary>
        /// Built from m_AP by AP_To_HW, then given its follower and gate setup by
        /// SetupPeakDetectors. StartCollection replaces it with what the board returns, and the
        /// free-running reads pass it back to the board.
        /// </summary>
        protected nsNorriRix.nsHardware.AcqParams_AL8xGT m_APHW;

        /// <summary>
        /// Matches the single-record CollectMultiChannelData overload, so CollectAllChannels_Async
        /// can run it through BeginInvoke and CallbackMethod can read its result.
        /// </summary>
        protected delegate nsNorriRix.nsHardware.Result8MultiChannel CollectMultiChannelDataDelegate(nsNorriRix.nsHardware.AcqParams_AL8xGT ap);

        /// <summary>
        /// Gate tree merged from all channels by SetupPeakDetectors. The order of its Followers
        /// gives each follower its hardware slot index, and the conversions back from hardware rely
        /// on that index.
        /// </summary>
        protected GateNode master = new GateNode();
        /// <summary>
        /// Gate tree used by SWPeakDetect. Each collection resets it to channel 0's tree, so a tree
        /// set through SetSWGateTree lasts only until the next collection starts.
        /// </summary>
        protected GateNode SWGateTree;

        protected bool highSpeed;
        protected bool mFollowerEdgeRising = false;
        /// <summary>
        /// Set while a collection runs. The sync, async and single-channel collections refuse to
        /// start while it is set, and their error paths clear it.
        /// </summary>
        protected bool Collecting = false;

        /// <summary>
        /// Holds 1 or 2. It chooses the capability table in MakeCaps and decides whether AP_To_HW
        /// turns on interleaving; any other value makes GetCapabilities throw.
        /// </summary>
        protected int ChannelMode = 2;
        /// <summary>
        /// Read from the board in SetNumChannels, and compared by AP_To_HW against the requested
        /// rate in MHz.
        /// </summary>
        protected int BaseRate = 0;

        /// <summary>
        /// Standard-speed board; the same as passing HighSpeed false.
        /// </summary>
        public AL8xGT(int boardnumber, int NumChannels) : this(boardnumber, NumChannels, false)
        {
        }

        /// <summary>
        /// highSpeed must be stored before CreateOurObjects, because SetNumChannels passes it to
        /// the new board object and AP_To_HW later picks the holdoff scale from it.
        /// </summary>
        public AL8xGT(int boardnumber, int NumChannels, bool HighSpeed)
        {
            this.BoardNumber = boardnumber;
            this.highSpeed = HighSpeed;
            this.CreateOurObjects(boardnumber, NumChannels);
        }

        /// <summary>
        /// Builds the board with LoadRBF set, then the hardware parameter object bound to that
        /// board, which is why the board must come first. This runs from the constructor, so an
        /// override runs before a derived class's own constructor body.
        /// </summary>
        protected virtual void CreateOurObjects(int boardnumber, int NumChannels)
        {
            this.SetNumChannels(NumChannels, true);
            this.m_APHW = new nsNorriRix.nsHardware.AcqParams_AL8xGT(this.board);
            this.m_AP = new AcqParams_AL8xGT();
        }

        #region Properties
        /// <summary>
        /// The identity properties below read straight from the current board object on every
        /// access.
        /// </summary>
        public string BoardType
        {
            get
            {
                return this.board.BoardType;
            }
        }
        public int SerialNumber
        {
            get
            {
                return this.board.SerialNumber;
            }
        }
        public int FPGAVersion
        {
            get
            {
                return this.board.FPGAVersion;
            }
        }
        public int OEMNumber
        {
            get
            {
                return this.board.OEMNumber;
            }
        }

        public int subVendorID
        {
            get
            {
                return this.board.subVendorID;
            }
        }

        public int subSystemID
        {
            get
            {
                return this.board.subSystemID;
            }
        }
        /// <summary>
        /// Builds a heading, then appends the second comma-separated field of v.FullName() after a
        /// fixed label, then the board's own diagnostics. The split stops at four fields, and the
        /// name needs at least one comma or arr[1] throws.
        /// </summary>
        public string Diagnostics
        {
            get
            {
                string dStr = this.BoardType + " API Diagnostics\n";
                dStr += "------------------\n";
                Version v = new Version();
                string name = v.FullName();
                string[] arr = name.Split(new char[] { ',' }, 4);
                dStr += string.Format("SOLTETRA{0}\n\n", arr[1]);
                dStr += this.board.Diagnostics;
                return dStr;
            }
        }
        public string DumpFPGARegs
        {
            get
            {
                return this.board.DumpFPGARegs();
            }
        }
        /// <summary>
        /// Built fresh on each read from the current ChannelMode and BaseRate, so the result
        /// changes after SetNumChannels.
        /// </summary>
        public Capabilities GetCapabilities
        {
            get
            {
                return MakeCaps(this.ChannelMode);
            }
        }
        /// <summary>
        /// Reads the ENCDATA register of the board's FPGA directly on each access.
        /// </summary>
        public int EncData
        {
            get
            {
                return board.hardware.FPGA.ENCDATA;
            }
        }
        #endregion

        #region Protected Functions
        /// <summary>
        /// Returns the divisor d for which BaseRate / (d + 1) is the requested rate, truncated.
        /// With BaseRate 100 and sr 25, 100 / 25 - 1 = 3. Any sr above BaseRate gives a value
        /// between -1 and 0, which truncates to 0, so interpolated rates get divisor 0.
        /// </summary>
        protected int GetSampRateDivisor(double sr)
        {
            return (int)((((double)BaseRate) / sr) - 1);
        }

        /// <summary>
        /// Inverse of GetSampRateDivisor: with BaseRate 100, d = 3 gives 25.
        /// </summary>
        protected double GetSampRate(int d)
        {
            return ((double)BaseRate) / (d + 1);
        }

        /// <summary>
        /// Returns the whole multiple of BaseRate for rates above it, and 1 otherwise. With
        /// BaseRate 100, sr 400 gives 4 and sr 250 gives 2; AP_To_HW halves this again when one
        /// channel interleaves.
        /// </summary>
        protected int GetInterpolationRate(double sr)
        {
            int r = 1;
            if (sr > this.BaseRate)
            {
                r = (int)(sr / this.BaseRate);
            }

            return r;
        }
        #endregion

        /// <summary>
        /// Chooses by channel mode, not by how many channels the board has; only 1 and 2 are
        /// accepted.
        /// </summary>
        private Capabilities MakeCaps(int numChannels)
        {
            int nc = numChannels;
            switch (nc)
            {
                case 2:
                    return this.MakeCaps_2C();
                case 1:
                    return this.MakeCaps_1C();
                default:
                    throw new exAPI("Invalid Number of Channels");
            }
        }

        /// <summary>
        /// Rates of one channel: the interleaved and interpolated rates up to 8 x BaseRate, then
        /// BaseRate divided by 1, 2, 4 ... 256 (the 8-bit divisor register).
        /// </summary>
        private Capabilities MakeCaps_1C()
        {
            return this.MakeCaps(1, 8);
        }

        /// <summary>
        /// Rates of two channels: interpolated up to 4 x BaseRate, then BaseRate divided by 1, 2,
        /// 4 ... 256.
        /// </summary>
        private Capabilities MakeCaps_2C()
        {
            return this.MakeCaps(2, 4);
        }

        /// <summary>
        /// Every channel shares the board's followers and peak detector gates, and has one DC input
        /// mode without TGC.
        /// </summary>
        private Capabilities MakeCaps(int numChannels, int maxFactor)
        {
            Capabilities caps = new Capabilities();
            System.Collections.ArrayList rates = new System.Collections.ArrayList();
            // Halves from maxFactor: with 8 this adds 8, 4 and 2 times BaseRate. It stops before
            // 1, because the divisor loop adds BaseRate itself.
            for (int f = maxFactor; f > 1; f /= 2)
                rates.Add(new Frequency((double)(BaseRate * f)));
            // d - 1 is the divisor register value, so d = 1 gives BaseRate and d = 256 gives
            // BaseRate / 256, nine rates in all.
            for (int d = 1; d <= 256; d *= 2)
                rates.Add(new Frequency(this.GetSampRate(d - 1)));
            caps.SampleRates = (Frequency[])rates.ToArray(typeof(Frequency));
            caps.Channels = new ChanCaps[numChannels];
            for (int c = 0; c < numChannels; c++)
            {
                ChanModes mode = new ChanModes();
                mode.Name = "DC";
                caps.Channels[c].Mode = new ChanModes[] { mode };
                // The gate count is peak detectors times gates per detector; for example, 4
                // detectors of 2 gates give 8.
                caps.Channels[c].GateCaps = new GateCapabilities[] {
                    new GateCapabilities("Follower", this.board.NumFollowers, new string[] { "ABS", "Follower" }),
                    new GateCapabilities("Gate", this.board.NumPeakDetectors * this.board.NumGatesPerPeakDetector, new string[] { "ABS", "Follower" }) };
            }
            return caps;
        }

        /// <summary>
        /// Hook for derived classes. A gate for which it returns true is left out of the hardware
        /// peak detector allocation in SetupPeakDetectors; the base class places every leaf gate.
        /// </summary>
        protected virtual bool IsSpecialGate(GateNode gate)
        {
            return false;
        }

        /// <summary>
        /// Gate IDs in this tree must also exist in m_AP's channel 0 tree, because SWPeakDetect
        /// looks every result up there.
        /// </summary>
        public void SetSWGateTree(GateNode gn)
        {
            this.SWGateTree = gn;
        }

        /// <summary>
        /// Keeps the loaded FPGA image, since the new board object is built with LoadRBF false.
        /// </summary>
        public virtual void SetNumChannels(int numChannels)
        {
            this.SetNumChannels(numChannels, false);
        }

        /// <summary>
        /// Builds a new board object on each call and rereads BaseRate from it. The next AP_To_HW
        /// builds its parameters against this new board through BuildHWParam.
        /// </summary>
        public virtual void SetNumChannels(int numChannels, bool LoadRBF)
        {
            this.board = new nsNorriRix.nsHardware.nsAL8xGT.AL8xGT((long)BoardNumber, LoadRBF, this.highSpeed);
            this.ChannelMode = numChannels;
            this.BaseRate = board.BaseRate;
        }
        #region Events

        /* Result Delegate */
        public event MultiResultDelegate ResultsReturnedEvent;
        /// <summary>
        /// Skips the conversion when nobody subscribes. Without multi-triggering, the hardware gate
        /// results are converted; with MultiTriggerCount of 1 or more, the record is gated in
        /// software instead. This path gets the unaveraged record.
        /// </summary>
        public void Multi8Result_Fire(nsNorriRix.nsHardware.Result8MultiChannel r)
        {
            if (this.ResultsReturnedEvent != null)
            {
                APIMultiResultArgs args = new APIMultiResultArgs();
                if (this.m_AP.MultiTriggerCount < 1)
                {
                    args.results = this.Multi8FromHW(r);
                }
                else
                {
                    args.results = this.SWPeakDetect(r);
                }
                this.ResultsReturnedEvent(this, args);
            }
        }

        /* Error Delegates */
        public event ErrorDelegate ErrorEvent;
        /// <summary>
        /// Raises ErrorEvent only if a handler is attached; otherwise the message is dropped.
        /// </summary>
        public void Error_Fire(string s)
        {
            if (this.ErrorEvent != null)
                ErrorEvent(this, s);
        }
        #endregion

        #region Collection Functions
        /// <summary>
        /// Runs when the asynchronous CollectMultiChannelData finishes, and EndInvoke rethrows any
        /// exception from that collection. Collecting is cleared before the result event fires, so
        /// a ResultsReturnedEvent handler can start the next asynchronous collection; with the flag
        /// still set, CollectAllChannels_Async would return without doing anything.
        /// </summary>
        private void CallbackMethod(IAsyncResult ar)
        {
            CollectMultiChannelDataDelegate del = (CollectMultiChannelDataDelegate)ar.AsyncState;
            try
            {
                nsNorriRix.nsHardware.Result8MultiChannel r = del.EndInvoke(ar);
                this.Collecting = false;
                this.Multi8Result_Fire(r);

            }
            catch (nsNorriRix.nsHardware.exDMATimeout)
            {
                // A DMA timeout is reported as a fixed message rather than the exception text.
                this.Collecting = false;
                this.Error_Fire("DMA Timeout");
            }
            catch (System.Exception e)
            {
                // Also catches exceptions from the result conversion or from a
                // ResultsReturnedEvent handler, and reports them through ErrorEvent.
                this.Collecting = false;
                this.Error_Fire(e.Message);
            }
        }

        /// <summary>
        /// Blocking collection of all channels, averaged over MultiTriggerCount records. It throws
        /// exAPI at once if a collection is running. Any later failure, including an exAPI from
        /// setup, is rethrown as a new exAPI carrying the message, except DMA timeouts, which
        /// become the API exDMATimeout.
        /// </summary>
        public Result8MultiChannel CollectAllChannels_Sync(AcqParams_AL8xGT ap)
        {
            if (this.Collecting)
            {
                throw new exAPI("Already Collecting, Can't start another collection.");
            }
            try
            {
                this.Collecting = true;
                this.m_AP = ap;
                this.SWGateTree = m_AP.ChanParams[0].GateTree;
                // AP_To_HW must come first: SetupPeakDetectors reads AcqStart from m_APHW and
                // writes the follower and gate setup into it.
                this.m_APHW = this.AP_To_HW(this.m_AP);
                this.SetupPeakDetectors();
                // A multi-trigger count of zero still means one record, so 0 gives 1 and 4 gives
                // 4.
                int ctc = m_APHW.MultiTriggerCount;
                if (ctc == 0)
                {
                    ctc = 1;
                }
                nsNorriRix.nsHardware.Result8MultiChannel[] res = this.board.CollectMultiChannelData(this.m_APHW, ctc);
                // res2[0] is the average of the first ctc records; with ctc 1 it is the collected
                // record itself.
                nsNorriRix.nsHardware.Result8MultiChannel[] res2 = AverageResult(res, this.m_AP.AlignedAveraging, ctc);
                nsNorriRix.nsHardware.Result8MultiChannel r = res2[0];
                this.Collecting = false;
                Result8MultiChannel results;
                // Hardware gate results are used only for single-shot collections with averaging
                // enabled. DisableAveraging or multi-triggering moves gating to software, on the
                // averaged waveform.
                if (this.m_AP.MultiTriggerCount == 0 && !this.m_AP.DisableAveraging)
                {
                    results = this.Multi8FromHW(r);
                }
                else
                {
                    results = this.SWPeakDetect(r);
                }

                return results;
            }
            catch (nsNorriRix.nsHardware.exDMATimeout e)
            {
                this.Collecting = false;
                throw new exDMATimeout(e.Message);
            }
            catch (System.Exception e)
            {
                this.Collecting = false;
                throw new exAPI(e.Message);
            }
        }

        /// <summary>
        /// If a collection is already running, this returns without any notice. A setup exception
        /// clears Collecting and is reported through ErrorEvent; the result or a collection error
        /// arrives later through the events.
        /// </summary>
        public void CollectAllChannels_Async(AcqParams_AL8xGT ap)
        {
            try
            {
                if (this.Collecting)
                {
                    return;
                }
                this.m_AP = ap;
                this.Collecting = true;
                this.SWGateTree = m_AP.ChanParams[0].GateTree;
                this.m_APHW = this.AP_To_HW(this.m_AP);
                this.SetupPeakDetectors();
                // The single-record overload is used, so this path never averages, whatever
                // MultiTriggerCount is.
                CollectMultiChannelDataDelegate del = new CollectMultiChannelDataDelegate(this.board.CollectMultiChannelData);
                // The delegate is passed as AsyncState so CallbackMethod can call EndInvoke on it.
                // The events then fire on the thread that completes the call, not on the caller's
                // thread.
                del.BeginInvoke(this.m_APHW, new AsyncCallback(CallbackMethod), del);
            }
            catch (System.Exception e)
            {
                this.Collecting = false;
                this.Error_Fire(e.Message);
            }
        }

        /// <summary>
        /// Single-record collection returned as one Result8. Only channel 0's followers are
        /// converted, together with the hardware gate results.
        /// </summary>
        public Result8 CollectSingleChannel(AcqParams_AL8xGT ap)
        {
            if (this.Collecting)
            {
                throw new exAPI("Already Collecting, Can't start another collection.");
            }
            try
            {
                this.Collecting = true;
                this.m_AP = ap;
                this.SWGateTree = m_AP.ChanParams[0].GateTree;
                this.m_APHW = this.AP_To_HW(this.m_AP);
                this.SetupPeakDetectors();
                // CollectData's result is cast to Result8, so here it must return a single-channel
                // record.
                nsNorriRix.nsHardware.Result8 r = (nsNorriRix.nsHardware.Result8)this.board.CollectData(this.m_APHW);
                this.Collecting = false;
                Result8 results = this.Result8FromHW(r);
                return results;
            }
            catch (nsNorriRix.nsHardware.exDMATimeout e)
            {
                this.Collecting = false;
                throw new exDMATimeout(e.Message);
            }
            catch (System.Exception e)
            {
                this.Collecting = false;
                throw new exAPI(e.Message);
            }
        }

        /// <summary>
        /// Collects triggers records in one call and converts each with Result8FromHW, keeping the
        /// order the board returns them in.
        /// </summary>
        public Result8[] CollectSingleChannel(AcqParams_AL8xGT ap, int triggers)
        {
            if (this.Collecting)
            {
                throw new exAPI("Already Collecting, Can't start another collection.");
            }
            try
            {
                this.Collecting = true;

                this.m_AP = ap;
                this.SWGateTree = m_AP.ChanParams[0].GateTree;
                this.m_APHW = this.AP_To_HW(this.m_AP);
                this.SetupPeakDetectors();
                nsNorriRix.nsHardware.Result8[] r = (nsNorriRix.nsHardware.Result8[])this.board.CollectData(this.m_APHW, triggers);
                this.Collecting = false;
                Result8[] results = new Result8[r.Length];
                for (int i = 0; i < r.Length; i++)
                {
                    results[i] = Result8FromHW(r[i]);
                }
                return results;
            }
            catch (nsNorriRix.nsHardware.exDMATimeout e)
            {
                this.Collecting = false;
                throw new exDMATimeout(e.Message);
            }
            catch (System.Exception e)
            {
                this.Collecting = false;
                throw new exAPI(e.Message);
            }
        }

        /// <summary>
        /// Starts free-running collection without checking Collecting. Collecting then stays set
        /// until StopCollection or a DMA timeout in a free-running read. This must run before the
        /// CollectFreeRunning methods, which reuse m_APHW.
        /// </summary>
        public void StartCollection(AcqParams_AL8xGT ap, int trigsBetweenWFs)
        {
            this.m_AP = ap;
            this.SWGateTree = m_AP.ChanParams[0].GateTree;
            this.m_APHW = this.AP_To_HW(this.m_AP);
            this.SetupPeakDetectors();
            this.Collecting = true;
            // Set after SetupPeakDetectors, so the board receives it in the parameters it starts
            // with.
            this.m_APHW.FullWaveFormDownloads = trigsBetweenWFs;
            // The board's returned parameters replace m_APHW, and FullWFDownloadLength and later
            // reads see them.
            this.m_APHW = this.board.StartCollection(this.m_APHW);
        }

        /// <summary>
        /// Reads triggerCount groups of MultiTriggerCount records (10 triggers with count 4 give 40
        /// records) and returns them unconverted. After a good read the profile is pulsed to Arm
        /// and then to Idle; every failure leaves it at Idle.
        /// </summary>
        public nsNorriRix.nsHardware.Result8MultiChannel[] CollectFreeRunningHW(int triggerCount)
        {

            int ctc = this.m_APHW.MultiTriggerCount;
            if (ctc < 1)
            {
                ctc = 1;
            }
            try
            {
                nsNorriRix.nsHardware.Result8MultiChannel[] r = this.board.CollectFreeRunData(this.m_APHW, triggerCount * ctc);
                SetProfile(nsHardware.nsAL8xGT.eProfileRegister.Arm);
                SetProfile(nsHardware.nsAL8xGT.eProfileRegister.Idle);
                return r;
            }
            catch (nsNorriRix.nsHardware.exDMATimeout e)
            {
                this.Collecting = false;
                SetProfile(nsHardware.nsAL8xGT.eProfileRegister.Idle);
                // A timeout while the FPGA has counted trigger overruns is reported as an exAPI
                // naming the overruns, instead of as a DMA timeout.
                if (board.hardware.FPGA.OVERRUNCNT > 0)
                {
                    throw new exAPI("Timeout due to trigger overruns.");
                }
                throw new exDMATimeout(e.Message);
            }
            catch (System.Exception e)
            {
                SetProfile(nsHardware.nsAL8xGT.eProfileRegister.Idle);
                throw new exAPI(e.Message);
            }
        }

        /// <summary>
        /// Free-running read converted to API results. Single-shot with averaging gives one result
        /// per record from the hardware gates. Otherwise each group of ctc records is averaged and
        /// gated in software, so 40 records with ctc 4 give 10 results. With MultiTriggerCount 0
        /// and DisableAveraging set, ctc is 1, so each record goes through SWPeakDetect unaveraged.
        /// </summary>
        public Result8MultiChannel[] CollectFreeRunning(int triggerCount)
        {
            int ctc = this.m_APHW.MultiTriggerCount;
            if (ctc < 1)
            {
                ctc = 1;
            }
            try
            {
                nsNorriRix.nsHardware.Result8MultiChannel[] r = this.board.CollectFreeRunData(this.m_APHW, triggerCount * ctc);
                // Later reads pass m_APHW with ClearCounters off, so the caller's ClearCounters
                // setting copied by AP_To_HW applies only up to the first successful read.
                this.m_APHW.EncTrigger.ClearCounters = false;
                Result8MultiChannel[] results;
                if (this.m_AP.MultiTriggerCount == 0 && !this.m_AP.DisableAveraging)
                {
                    results = new Result8MultiChannel[r.Length];
                    for (int i = 0; i < results.Length; i++)
                    {
                        results[i] = this.Multi8FromHW(r[i]);
                    }
                }
                else
                {
                    results = new Result8MultiChannel[r.Length / ctc];
                    nsNorriRix.nsHardware.Result8MultiChannel[] res = AverageResult(r, this.m_AP.AlignedAveraging, ctc);
                    for (int i = 0; i < results.Length; i++)
                    {
                        results[i] = this.SWPeakDetect(res[i]);
                    }
                }


                return results;
            }
            catch (nsNorriRix.nsHardware.exDMATimeout e)
            {
                this.Collecting = false;
                throw new exDMATimeout(e.Message);
            }
            catch (System.Exception e)
            {
                // Unlike a DMA timeout, other errors leave Collecting set.
                throw new exAPI(e.Message);
            }
        }

        /// <summary>
        /// Stops the board first, then clears Collecting.
        /// </summary>
        public void StopCollection()
        {
            this.board.StopCollection();
            this.Collecting = false;
        }
        #endregion

        #region Conversion between API and HW

        /// <summary>
        /// Factory hook so derived classes can return a derived result type; the base class uses
        /// the hardware record's channel count.
        /// </summary>
        protected virtual Result8MultiChannel BuildMultiChannelResult(nsNorriRix.nsHardware.Result8MultiChannel rHW, AcqParams_AL8xGT ap)
        {
            return new Result8MultiChannel(rHW.Channel.Length, ap, 0);
        }
        /// <summary>
        /// Converts one hardware record channel by channel. Each channel gets its status and
        /// waveform, then a node for each enabled follower assigned to it, placed under its parent
        /// in master, then every hardware gate result, placed under its parent in that channel's
        /// own gate tree.
        /// </summary>
        protected virtual Result8MultiChannel Multi8FromHW(nsNorriRix.nsHardware.Result8MultiChannel rHW)
        {
            Result8MultiChannel r = this.BuildMultiChannelResult(rHW, m_AP);
            for (int i = 0; i < rHW.Channel.Length; i++)
            {
                nsNorriRix.nsHardware.AcqParams_AL8xGT ap = (nsNorriRix.nsHardware.AcqParams_AL8xGT)rHW.Channel[i].ap;
                r.Channel[i].Status = rHW.Channel[i].Status;
                r.Channel[i].SetWaveform(rHW.Channel[i].Waveform);
                nsNorriRix.nsHardware.AcqParams_AL8xGT pap = (nsNorriRix.nsHardware.AcqParams_AL8xGT)rHW.Channel[i].ap;
                nsNorriRix.nsHardware.ProcessingSetup proc = pap.Processing;
                // Follower slot j matches master.Followers[j], because SetupPeakDetectors filled
                // slot i from followers[i] of the same tree.
                GateNode[] followers = master.Followers;

                for (int j = 0; j < proc.Followers.Length; j++)
                {
                    if (proc.Followers[j].Channel == i)
                    {
                        nsNorriRix.nsHardware.FollowerSetup fol = proc.Followers[j];
                        if (fol.Enable)
                        {
                            string id = followers[j].ID;
                            string p = master.Parent(id);
                            int TOF = 0;
                            // Reference 1 marks a follower whose parent is ABS. Any other value
                            // means the follower hangs off another follower, so its start is
                            // counted from the crossing found in the preceding slot j - 1.
                            if (fol.Reference != 1)
                            {
                                TOF = rHW.Channel[i].Followers[j - 1].TOF;
                            }

                            GateResultNode gr = new GateResultNode(id);
                            // Removes the +1 added when the offset was programmed: offset 51 with
                            // a previous crossing at 120 gives a start of 170.
                            gr.Start = this.m_APHW.Processing.Followers[j].Offset + TOF - 1;
                            gr.Length = this.m_APHW.Processing.Followers[j].Length;
                            gr.Threshold = this.m_APHW.Processing.Followers[j].Threshold;
                            gr.Follower = true;
                            // Rising-threshold followers report their crossing as TRE and REF;
                            // falling ones report it as TFE and FEF.
                            if (fol.PosThresCross)
                            {
                                gr.TRE = rHW.Channel[i].Followers[j].TOF;
                                gr.REF = rHW.Channel[i].Followers[j].Found;
                            }
                            else
                            {
                                gr.TFE = rHW.Channel[i].Followers[j].TOF;
                                gr.FEF = rHW.Channel[i].Followers[j].Found;
                            }
                            r.Channel[i].GateResultTree.Add(p, gr);
                        }
                    }
                }
                for (int j = 0; j < rHW.Channel[i].Gates.Length; j++)
                {
                    nsNorriRix.nsHardware.HWGateResult rr = rHW.Channel[i].Gates[j];
                    GateResultNode gr = new GateResultNode(rr.Start, rr.Length, rr.Threshold, rr.PPA, rr.NPA, rr.PPF, rr.TOFPP, rr.NPF, rr.TOFNP, rr.REF, rr.TOFRE, rr.FEF, rr.TOFFE, rr.Name, rr.Enabled, i, false);
                    string p = m_AP.ChanParams[i].GateTree.Parent(rr.Name);
                    // Gates directly under ABS are shifted by 2 samples, the same +2 that
                    // SWPeakDetect adds to its gate starts.
                    if (p == "ABS")
                        gr.Start += 2;
                    r.Channel[i].GateResultTree.Add(p, gr);
                }
            }
            return r;
        }

        /// <summary>
        /// Factory hook for the single-channel result, like BuildMultiChannelResult.
        /// </summary>
        protected virtual Result8 BuildResult(AcqParams_AL8xGT ap)
        {
            return new Result8(ap, 0);
        }
        /// <summary>
        /// Single-channel form of Multi8FromHW: only followers assigned to channel 0 are taken, and
        /// gate parents come from channel 0's tree.
        /// </summary>
        protected virtual Result8 Result8FromHW(nsNorriRix.nsHardware.Result8 rHW)
        {
            Result8 r = this.BuildResult(m_AP);
            nsNorriRix.nsHardware.AcqParams_AL8xGT ap = (nsNorriRix.nsHardware.AcqParams_AL8xGT)rHW.ap;
            r.Status = rHW.Status;
            r.SetWaveform(rHW.Waveform);
            nsNorriRix.nsHardware.AcqParams_AL8xGT pap = (nsNorriRix.nsHardware.AcqParams_AL8xGT)rHW.ap;
            nsNorriRix.nsHardware.ProcessingSetup proc = pap.Processing;
            GateNode[] followers = master.Followers;

            for (int j = 0; j < proc.Followers.Length; j++)
            {
                if (proc.Followers[j].Channel == 0)
                {
                    nsNorriRix.nsHardware.FollowerSetup fol = proc.Followers[j];
                    if (fol.Enable)
                    {
                        string id = followers[j].ID;
                        string p = master.Parent(id);
                        int TOF = 0;
                        if (fol.Reference != 1)
                        {
                            TOF = rHW.Followers[j - 1].TOF;
                        }

                        GateResultNode gr = new GateResultNode(id);
                        gr.Start = this.m_APHW.Processing.Followers[j].Offset + TOF - 1;
                        gr.Length = this.m_APHW.Processing.Followers[j].Length;
                        gr.Threshold = this.m_APHW.Processing.Followers[j].Threshold;
                        gr.Follower = true;
                        if (fol.PosThresCross)
                        {
                            gr.TRE = rHW.Followers[j].TOF;
                            gr.REF = rHW.Followers[j].Found;
                        }
                        else
                        {
                            gr.TFE = rHW.Followers[j].TOF;
                            gr.FEF = rHW.Followers[j].Found;
                        }
                        r.GateResultTree.Add(p, gr);
                    }
                }
            }
            for (int j = 0; j < rHW.Gates.Length; j++)
            {
                nsNorriRix.nsHardware.HWGateResult rr = rHW.Gates[j];
                GateResultNode gr = new GateResultNode(rr.Start, rr.Length, rr.Threshold,rr.PPA, rr.NPA, rr.PPF, rr.TOFPP, rr.NPF, rr.TOFNP, rr.REF, rr.TOFRE, rr.FEF, rr.TOFFE, rr.Name, rr.Enabled, 0, false);
                string p = m_AP.ChanParams[0].GateTree.Parent(rr.Name);
                if (p == "ABS")
                    gr.Start += 2;
                r.GateResultTree.Add(p, gr);
            }
            return r;
        }

        /// <summary>
        /// Factory hook; the base class builds hardware parameters for the current board.
        /// </summary>
        protected virtual nsNorriRix.nsHardware.AcqParams_AL8xGT BuildHWParam()
        {
            return new nsNorriRix.nsHardware.AcqParams_AL8xGT(board);
        }

        /// <summary>
        /// The root gate of channel 0's tree is the waveform window: WaveformStart becomes its
        /// start. The acquisition starts at AcqStart and ends where the root or the last gate of
        /// any channel ends; the hardware counts its waveform start and both lengths in samples
        /// from AcqStart.
        /// </summary>
        protected virtual void SetParamsFromGateTree(nsNorriRix.nsHardware.AcqParams_AL8xGT aphw, AcqParams_AL8xGT ap)
        {
            GateNode root = ap.ChanParams[0].GateTree;
            double mhz = ap.SampleRate.MHz;
            // End of the root in µs, widened below to the latest tree end of any channel.
            double end = root.Start.us + root.Length.us;
            for (int i = 0; i < ap.ChanParams.Length; i++)
                end = Math.Max(end, ap.ChanParams[i].GateTree.TreeEnd.us);
            ap.SetWaveformFromGateTree(aphw);
            // Truncated to samples, then measured from AcqStart: an end of 50 µs at 100 MHz is
            // 5000 samples, so with AcqStart 1000, AcqLength is 4000. ValidatePeakDetectors may
            // lengthen it later.
            aphw.AcqLength = (int)(end * mhz) - aphw.AcqStart;
        }

        /// <summary>
        /// Builds a new hardware parameter object from ap on every call. The channel count comes
        /// from ChannelMode, not from ap.
        /// </summary>
        protected virtual nsNorriRix.nsHardware.AcqParams_AL8xGT AP_To_HW(AcqParams_AL8xGT ap)
        {
            nsNorriRix.nsHardware.AcqParams_AL8xGT aphw = this.BuildHWParam();
            this.SetParamsFromGateTree(aphw, ap);
            aphw.numChannels = this.ChannelMode;
            aphw.Processing.Enable = true;
            aphw.BNCThreshold = this.board.CalcBNCTriggerRange((int)ap.BNCThreshold.mV);
            // Both values come from the rate in MHz. With BaseRate 100, 25 MHz gives divisor 3 and
            // factor 1, while 400 MHz gives divisor 0 and factor 4.
            aphw.SampleRateDivisor = this.GetSampRateDivisor(ap.SampleRate.MHz);
            aphw.InterpolationFactor = this.GetInterpolationRate(ap.SampleRate.MHz);
            // In one-channel mode the factor is halved when interleaving, so 8 becomes interleave
            // with 4 and 2 becomes interleave with 1. Two-channel mode keeps the full factor.
            if (ChannelMode == 1 && aphw.InterpolationFactor > 1)
            {
                aphw.Interleave = true;
                aphw.InterpolationFactor /= 2;
            }
            aphw.MultiTriggerCount = ap.MultiTriggerCount;
            if (this.highSpeed)
            {
                // The holdoff in µs is scaled by a speed-dependent factor and truncated: 10 µs
                // gives 1465 on a high-speed board and 1250 otherwise.
                aphw.MultiTriggerHoldoff = (int)(ap.MultiTriggerHoldoff.us * 146.5);
            }
            else
            {
                aphw.MultiTriggerHoldoff = (int)(ap.MultiTriggerHoldoff.us * 125.0);
            }
            aphw.TriggerPol = ap.TriggerPol;
            // These casts map enum members by numeric value, so the API and hardware enums must
            // keep the same numbering.
            aphw.TriggerMode = (nsHardware.eTriggerMode)ap.TriggerMode;
            aphw.EncTrigger.Mode = (nsHardware.eEncoderMode)ap.EncTrigger.Mode;
            aphw.AdvancedTriggerValue = ap.AdvancedTriggerValue;
            aphw.triggerWidth = (nsHardware.AcqParams_AL8xGT.eTriggerWidth)ap.triggerWidth;
            aphw.UseArmTrigger = ap.UseArmTrigger;
            aphw.EncTrigger.DigitalIO = ap.EncTrigger.DigitalIO;
            aphw.EncTrigger.DigitalIO_Dir0 = ap.EncTrigger.DigitalIO_Dir0;
            aphw.EncTrigger.DigitalIO_Dir1 = ap.EncTrigger.DigitalIO_Dir1;
            aphw.EncTrigger.Increment = ap.EncTrigger.Increment;
            aphw.EncTrigger.LowerLimitPosition = ap.EncTrigger.LowerLimitPosition;
            aphw.EncTrigger.Select = ap.EncTrigger.Select;
            aphw.EncTrigger.UpperLimitPosition = ap.EncTrigger.UpperLimitPosition;
            aphw.EncTrigger.ClearCounters = ap.EncTrigger.ClearCounters;
            aphw.InputChannel = ap.InputChannel;
            // Indexes aphw.ChanParams by the API channel index, so the hardware parameters need at
            // least as many channel entries as ap has.
            for (int i = 0; i < ap.ChanParams.Length; i++)
            {
                nsNorriRix.nsHardware.ChanParams_AL8xGT cp = aphw.ChanParams[i];
                ChanParams_AL8xGT apcp = (ChanParams_AL8xGT)ap.ChanParams[i];
                // A zero range is replaced with 1 V in the caller's own parameters. This keeps the
                // next division finite, and the change stays visible to the caller.
                if (apcp.InputRange.V == 0.0)
                    apcp.InputRange.V = 1.0;
                // Truncated: 1 V gives 7200 / 3.3 = 2181, and 2 V gives 1090.
                cp.InputRange = (int)((7200.0 / apcp.InputRange.V) / 3.3);
                cp.InputOffset = apcp.InputOffset;
                cp.ADOffset = apcp.ADOffset;
                // The board converts the threshold, taking both the threshold and the range in mV.
                cp.SignalThreshold = this.board.CalcThresholdTriggerRange((int)apcp.SignalThreshold.mV, apcp.InputRange.mV);
            }
            return aphw;
        }

        /// <summary>
        /// Finds a peak detector for a gate starting at sample start, with reference code 0 for
        /// absolute and 1 to 4 for the follower references. The first detector in index order wins
        /// if it has no enabled gates, in which case it takes on the reference. It also wins if it
        /// has the same reference, a free gate slot and a last gate ending more than 2 samples
        /// before start; start is then rebased to the distance from that end, so an ending of 100
        /// and start 150 give 50, while start 102 is refused. Throws exAPI when no detector fits.
        /// </summary>
        private nsNorriRix.nsHardware.PeakDetectorSetup GetAvailablePeakDetector(ref int start, byte reference)
        {
            nsNorriRix.nsHardware.PeakDetectorSetup pds;

            int num_gates = 0;

            for (int _i = 0; _i < this.m_APHW.Processing.PeakDetectors.Length; _i++)
            {
                pds = this.m_APHW.Processing.PeakDetectors[_i];
                num_gates = pds.NumberOfEnabledGates;
                nsNorriRix.nsHardware.eReference r;
                switch (reference)
                {
                    case 0: r = nsNorriRix.nsHardware.eReference.Absolute; break;
                    case 1: r = nsNorriRix.nsHardware.eReference.Follower0; break;
                    case 2: r = nsNorriRix.nsHardware.eReference.FSF2; break;
                    case 3: r = nsNorriRix.nsHardware.eReference.Follower2; break;
                    case 4: r = nsNorriRix.nsHardware.eReference.FSF4; break;
                    // Codes above 4 fall back to absolute.
                    default: r = nsNorriRix.nsHardware.eReference.Absolute; break;
                }
                if (num_gates == 0)
                {
                    pds.Reference = r;
                    return pds;
                }
                if ((pds.Reference == r) && (((pds.EndingOffset + 2) < start)))
                {
                    if (num_gates < pds.Gates.Length)
                    {
                        start = start - pds.EndingOffset;
                        return pds;
                    }
                }
            }
            throw new exAPI("Can't set up peak detectors");
        }

        /// <summary>
        /// Rebuilds master from every channel's tree and programs the hardware follower slots in
        /// master's follower order. It then sets NegativeOffsetDelay, allocates peak detector gates
        /// for the top-level leaf gates and then for each follower's leaf children, and finally
        /// widens AcqLength to cover them. It needs m_AP and m_APHW from AP_To_HW.
        /// </summary>
        protected virtual void SetupPeakDetectors()
        {
            this.master = new GateNode();
            this.master.Start = this.m_AP.ChanParams[0].GateTree.Start;
            this.master.Length = this.m_AP.ChanParams[0].GateTree.Length;
            // Window start in samples from AcqStart: 10 µs at 100 MHz with AcqStart 800 gives 200.
            // Absolute followers and gates add this value.
            int abss = (int)(master.Start.us * this.m_AP.SampleRate.MHz - this.m_APHW.AcqStart);


            // A merge failure is ignored, and setup goes on with whatever master holds.
            for (int i = 0; i < this.m_AP.ChanParams.Length; i++)
            {
                try
                {
                    this.m_AP.ChanParams[i].GateTree.Merge(master);
                }
                catch { }
            }

            nsNorriRix.nsHardware.FollowerSetup fol;
            int tof;
            GateNode[] followers = master.Followers;
            for (int i = 0; i < this.m_APHW.Processing.Followers.Length; i++)
            {
                fol = this.m_APHW.Processing.Followers[i];
                // Slots beyond the number of followers in master are disabled.
                if (i < followers.Length)
                {
                    GateNode fn = followers[i];
                    try
                    {
                        // If anything in this block throws, the slot keeps what was already
                        // written and the loop moves on to the next one.
                        string id = master.Parent(followers[i].ID);
                        // Followers directly under ABS count from the acquisition start; the
                        // others get reference 0 and count from the preceding follower's crossing.
                        if (id == "ABS")
                        {
                            tof = abss;
                            fol.Reference = 1;
                        }
                        else
                        {
                            tof = 0;
                            fol.Reference = 0;
                        }
                        // The offset in samples plus 1, which the result conversions take back
                        // off: 2 µs at 100 MHz on an absolute follower with abss 200 gives 401.
                        fol.Offset = (int)(fn.Start.us * this.m_AP.SampleRate.MHz) + tof + 1;

                        fol.Length = (int)(fn.Length.us * this.m_AP.SampleRate.MHz);
                        // The threshold fraction is scaled to 16-bit full scale, so 0.5 gives
                        // 16384. Mode 0 selects the rising crossing.
                        fol.Threshold = (short)(fn.Threshold * 32768.0);
                        fol.Channel = (byte)fn.Channel;
                        fol.AbsValue = fn.RectifyPeakData;
                        fol.Enable = true;
                        fol.PosThresCross = ((int)fn.Mode == 0);
                    }
                    catch
                    {
                    }
                }
                else
                {
                    fol.Enable = false;
                }
            }
            this.m_APHW.Processing.PeakDetectors.Initialize();
            nsNorriRix.nsHardware.PeakDetectorSetup pds;
            // _s1 tracks the earliest leaf start under any follower, in samples, and never rises
            // above 0.
            int _s1 = 0;
            for (int fi = 0; fi < followers.Length; fi++)
            {
                string fid = followers[fi].ID;
                GateNode[] gn = master.Gate(fid).Children;
                for (int x = 0; x < gn.Length; x++)
                {
                    if (gn[x].Children.Length == 0)
                    {
                        int _so = (int)(gn[x].Start.us * this.m_AP.SampleRate.MHz);
                        if (_so < _s1)
                            _s1 = _so;
                    }
                }
            }
            // Turns that minimum into a delay that lifts it to 2: a leaf at -3 µs at 100 MHz gives
            // -300, so _s1 is 302. With no negative starts, _s1 is 2.
            _s1 = 2 - _s1;

            this.m_APHW.Processing.NegativeOffsetDelay = (short)(_s1);

            try
            {
                GateNode[] gates;
                gates = master.Children;
                // Children of master that have their own children are followers; their gates are
                // placed in the next loop.
                for (int gi = 0; gi < gates.Length; gi++)
                {
                    if (!IsSpecialGate(gates[gi]))
                    {
                        if (gates[gi].Children.Length == 0)
                        {
                            // Top-level leaf gates are absolute. With no negative follower starts,
                            // _s1 - 2 is 0 and the offset is the start in samples plus abss;
                            // otherwise they are delayed by the same amount as the follower gates.
                            int _so = (int)(gates[gi].Start.us * this.m_AP.SampleRate.MHz) + abss + _s1 - 2;
                            pds = GetAvailablePeakDetector(ref _so, 0);
                            int ng = pds.NumberOfEnabledGates;
                            // ng is the next free slot, because gates fill each detector from
                            // index 0.
                            if (pds.Gates[ng] == null) pds.Gates[ng] = new nsNorriRix.nsHardware.GateSetup();
                            pds.Gates[ng].Offset = _so;
                            pds.Gates[ng].Length = (int)(gates[gi].Length.us * this.m_AP.SampleRate.MHz);
                            pds.Gates[ng].Threshold = (short)(gates[gi].Threshold * 32768.0);
                            pds.Gates[ng].GateName = gates[gi].ID;
                            pds.Gates[ng].Channel = (byte)gates[gi].Channel;
                            pds.Gates[ng].Enable = true;
                            pds.Gates[ng].Absmode = gates[gi].RectifyPeakData;
                        }
                    }
                }
            }
            catch
            {
                throw new exAPI("Can't set up peak detectors");
            }
            // The outer catch silently skips a follower whose subtree cannot be read. A
            // peak-detector allocation failure inside it is passed on as exAPI.
            for (int fi = 0; fi < followers.Length; fi++)
            {
                try
                {
                    string fid = followers[fi].ID;
                    GateNode[] gn = master.Gate(fid).Children;
                    try
                    {
                        if (gn.Length > 0)
                        {
                            for (int x = 0; x < gn.Length; x++)
                            {
                                if (!IsSpecialGate(gn[x]))
                                {
                                    if (gn[x].Children.Length == 0)
                                    {
                                        // A follower-relative leaf start plus _s1 is at least 2,
                                        // for example -300 + 302 = 2.
                                        int _so = (int)(gn[x].Start.us * this.m_AP.SampleRate.MHz) + (_s1);
                                        // fi + 1 selects the reference for follower slot fi: 1 is
                                        // Follower0, 2 is FSF2, 3 is Follower2 and 4 is FSF4;
                                        // later slots fall back to absolute.
                                        pds = GetAvailablePeakDetector(ref _so, (byte)(fi + 1));
                                        int ng = pds.NumberOfEnabledGates;
                                        if (pds.Gates[ng] == null) pds.Gates[ng] = new nsNorriRix.nsHardware.GateSetup();
                                        pds.Gates[ng].Offset = _so;
                                        pds.Gates[ng].Length = (int)(gn[x].Length.us * this.m_AP.SampleRate.MHz);
                                        pds.Gates[ng].Threshold = (short)(gn[x].Threshold * 32768.0);
                                        pds.Gates[ng].GateName = gn[x].ID;
                                        pds.Gates[ng].Channel = (byte)gn[x].Channel;
                                        pds.Gates[ng].Enable = true;
                                        pds.Gates[ng].Absmode = gn[x].RectifyPeakData;
                                    }
                                }
                            }
                        }
                    }
                    catch
                    {
                        throw new exAPI("Can't set up peak detectors");

                    }
                }
                catch (exAPI)
                {
                    throw;
                }
                catch
                { }
            }
            // Runs last, so AcqLength can grow to cover every gate just placed.
            this.ValidatePeakDetectors(m_APHW);
        }

        /// <summary>
        /// Raises AcqLength to the latest gate end over all detectors and never shortens it. For
        /// follower-based detectors it adds the referenced follower's offset and length: a gate at
        /// offset 50 and length 100 on Follower0, with offset 300 and length 200, ends at 650.
        /// </summary>
        private void ValidatePeakDetectors(nsNorriRix.nsHardware.AcqParams_AL8xGT ap)
        {
            nsNorriRix.nsHardware.PeakDetectorSetup[] pds = ap.Processing.PeakDetectors;
            nsNorriRix.nsHardware.FollowerSetup[] followers = ap.Processing.Followers;
            int last = 0;
            for (int i = 0; i < pds.Length; i++)
            {
                // ref_follower stays -1 for absolute detectors, so only follower-referenced gates
                // add their follower's offset and length.
                int ref_follower = -1;
                switch (pds[i].Reference)
                {
                    case nsNorriRix.nsHardware.eReference.Follower0: ref_follower = 0; break;
                    case nsNorriRix.nsHardware.eReference.FSF2: ref_follower = 1; break;
                    case nsNorriRix.nsHardware.eReference.Follower2: ref_follower = 2; break;
                    case nsNorriRix.nsHardware.eReference.FSF4: ref_follower = 3; break;
                }

                for (int j = 0; j < pds[i].NumberOfEnabledGates; j++)
                {
                    int expected = pds[i].Gates[j].Length + pds[i].Gates[j].Offset;
                    if (ref_follower >= 0)
                        expected += followers[ref_follower].Offset + followers[ref_follower].Length;
                    if (expected > last)
                        last = expected;
                }
            }
            if (last > ap.AcqLength)
            {
                ap.AcqLength = last;
            }
        }
        #endregion

        #region High Speed

        public void EncTrigMultiShotStart()
        {
            this.board.EncTriggerScanLineStart();
        }

        /// <summary>
        /// The acquisition length of m_APHW, including any widening by ValidatePeakDetectors and
        /// any change the board made in StartCollection.
        /// </summary>
        public int FullWFDownloadLength
        {
            get
            {
                return this.m_APHW.AcqLength;
            }
        }

        public uint TriggerCount
        {
            get
            {
                // Reads the FPGA trigger counter on each access.
                return board.hardware.FPGA.TRIGCNT;
            }
        }   

        public bool RisingEdgeMode
        {
            get
            {
                return this.mFollowerEdgeRising;
            }
            set
            {
                this.mFollowerEdgeRising = value;
            }
        }
        #endregion

        #region Averaging


        /// <summary>
        /// Math.Round rounds halves to even, so 2.5 gives 2 and 3.5 gives 4. Values outside the
        /// sbyte range are clamped, so 200.4 gives 127 and -300 gives -128.
        /// </summary>
        private sbyte RoundAndSaturateByte(double x)
        {
            double y = Math.Round(x);
            sbyte z;
            if (y > 127.0)
                z = 127;
            else if (y < -128)
                z = -128;
            else
                z = (sbyte)y;
            return z;
        }

        /// <summary>
        /// Averages every count records into one: sample by sample per channel, rounded and
        /// saturated, over the records of the first one's kind (a full waveform download is not
        /// averaged into gated ones). Aligned averaging first shifts each record so that its
        /// first follower's crossing falls where the group's first record has it. The followers
        /// and gates of the group's first record are kept. With one record per group the record
        /// is returned as it is.
        /// </summary>
        private nsNorriRix.nsHardware.Result8MultiChannel[] AverageResult(nsNorriRix.nsHardware.Result8MultiChannel[] r, bool aligned, int count)
        {
            // Integer division drops a partial last group: 10 records with count 4 give 2
            // averages, and the last 2 records are not used. count must be at least 1.
            nsNorriRix.nsHardware.Result8MultiChannel[] avg = new nsNorriRix.nsHardware.Result8MultiChannel[r.Length / count];
            for (int g = 0; g < avg.Length; g++)
            {
                nsNorriRix.nsHardware.Result8MultiChannel first = r[g * count];
                if (count == 1)
                {
                    avg[g] = first;
                    continue;
                }
                int[] gates = new int[first.Channel.Length];
                for (int c = 0; c < gates.Length; c++)
                    gates[c] = first.Channel[c].Gates.Length;
                // Sized from the group's first record: its channel count, waveform length,
                // follower count and gate count per channel.
                avg[g] = new nsNorriRix.nsHardware.Result8MultiChannel(first.Channel.Length, first.Channel[0].ap, first.Channel[0].Waveform8.Length, first.Channel[0].Followers.Length, gates);
                for (int c = 0; c < gates.Length; c++)
                {
                    nsNorriRix.nsHardware.Result8 a = avg[g].Channel[c];
                    a.Followers = first.Channel[c].Followers;
                    a.Gates = first.Channel[c].Gates;
                    a.Status = first.Channel[c].Status;
                    a.FullWaveform = first.Channel[c].FullWaveform;
                    // Mean of channel c over records g*count to g*count + count - 1; for example,
                    // group 1 with count 4 covers records 4 to 7.
                    double[] mean = RecordAverage.Mean(r, g * count, count, c, aligned);
                    for (int i = 0; i < a.Waveform8.Length; i++)
                        a.Waveform8[i] = this.RoundAndSaturateByte(mean[i] / 256);    // the mean is on the 16-bit scale
                }
            }
            return avg;
        }

        /// <summary>
        /// Causal FIR: output i sums h[j] times sample i + j - (hlen - 1), so the last tap weights
        /// the current sample and lower taps weight earlier samples, with samples before the start
        /// counting as zero. With h {0.5, 0.5}, y[0] is half of wf[0] and y[i] is the mean of
        /// wf[i-1] and wf[i]. The output keeps the input length and is rounded and saturated.
        /// </summary>
        private sbyte[] ApplyFIRFilter8(sbyte[] wf, double[] h)
        {
            int hlen = h.Length;
            int wflen = wf.Length;
            sbyte[] y = new sbyte[wflen];
            for (int i = 0; i < wflen; i++)
            {
                double sum = 0;
                for (int j = 0; j < hlen; j++)
                {
                    int k = (i + j) - (hlen - 1);
                    if (k >= 0)
                    {
                        sum += wf[k] * h[j];
                    }
                }
                y[i] = this.RoundAndSaturateByte(sum);
            }
            return y;
        }

        /// <summary>
        /// Gates channel 0 in software. Its waveform, FIR-filtered if that is enabled, is run
        /// through PeakDetector8 with SWGateTree, and the results go into channel 0 of a new result
        /// whose other channels stay empty.
        /// </summary>
        private Result8MultiChannel SWPeakDetect(nsNorriRix.nsHardware.Result8MultiChannel rHW)
        {
            PeakDetector8 pd8 = new PeakDetector8();
            PDWFParam param = new PDWFParam(this.m_AP.SampleRate, this.m_AP.ChanParams[0].InputRange, this.m_AP.WaveformStart, this.m_AP.AcqStart, 8);
            PDWaveForm pdwf;
            if (m_AP.ApplyWaveFormFIRFilter)
            {
                pdwf = new PDWaveForm(ApplyFIRFilter8(rHW.Channel[0].Waveform8, m_AP.WaveFormFIRFilter), param);
            }
            else
            {
                pdwf = new PDWaveForm(rHW.Channel[0].Waveform8, param);
            }
            pd8.GateTree = SWGateTree;
            pd8.WaveFormToProcess = pdwf;
            PeakDetectorResults[] pdr = pd8.Results;

            Result8MultiChannel r = new Result8MultiChannel(rHW.Channel.Length, m_AP, 0);

            // The stored waveform is the one that was gated, so it is the filtered one when
            // filtering is on.
            r.Channel[0].Waveform8 = pdwf.wfDataByte;
            for (int i = 0; i < pdr.Length; i++)
            {
                GateResultNode gr = new GateResultNode("ABS");
                gr.Name = pdr[i].GateID;
                gr.Length = pdr[i].Length;
                gr.Threshold = pdr[i].Thresh;
                // Every start gets +2, like the absolute gate results from hardware.
                gr.Start = pdr[i].Start + 2;
                // Looked up in m_AP's channel 0 tree, not in SWGateTree, so every gate ID produced
                // must exist there.
                GateNode gn = m_AP.ChanParams[0].GateTree.Gate(pdr[i].GateID);
                // A gate with children is a follower: only its edge crossing is reported, as Start
                // plus the relative time, without the +2 given to leaf gate times.
                if (gn.Children.Length > 0)
                {
                    gr.Follower = true;
                    if (gn.Mode == 0)
                    {
                        gr.TRE = pdr[i].Start + pdr[i].TRE;
                        gr.REF = pdr[i].PosEdgeFound;
                    }
                    else
                    {
                        gr.TFE = pdr[i].Start + pdr[i].TFE;
                        gr.FEF = pdr[i].NegEdgeFound;
                    }
                }
                else
                {
                    gr.Follower = false;
                    // Leaf gates report both peaks and both edges; their times are relative to
                    // Start in pdr, and Start + 2 is added to each.
                    gr.PPA = pdr[i].PPA;
                    gr.PPF = pdr[i].PosPeakFound;
                    gr.NPA = pdr[i].NPA;
                    gr.NPF = pdr[i].NegPeakFound;
                    gr.REF = pdr[i].PosEdgeFound;
                    gr.FEF = pdr[i].NegEdgeFound;
                    gr.TFE = pdr[i].Start + pdr[i].TFE + 2;
                    gr.TNP = pdr[i].Start + pdr[i].TNP + 2;
                    gr.TPP = pdr[i].Start + pdr[i].TPP + 2;
                    gr.TRE = pdr[i].Start + pdr[i].TRE + 2;
                }
                // The result is nested under the same parent as the gate has in the tree.
                string par = m_AP.ChanParams[0].GateTree.Parent(gn.ID);
                r.Channel[0].GateResultTree.Add(par, gr);
            }
            return r;
        }


        #endregion

        #region Encoder Stuff

        public int EncCount
        {
            get
            {
                return this.board.EncCount;
            }
        }

        public void ClearEncCount()
        {
            this.board.ClearEncCount();
        }

        public uint NumWFInMemory
        {
            get
            {
                // Number of waveforms the FPGA holds, read on each access.
                return this.board.hardware.FPGA.NUMWF;
            }
        }

        public void IssueSoftwareTrigger()
        {
            this.board.IssueSoftwareTrigger();
        }

        #endregion

        /// <summary>
        /// Free-running read into flat per-channel GateResult arrays. Only single-shot with
        /// averaging is handled; otherwise the ApplicationException thrown here is caught below and
        /// rethrown as exAPI with its message. Errors other than a DMA timeout leave Collecting
        /// set, as in CollectFreeRunning.
        /// </summary>
        public Result8ArrayMultiChannel[] CollectFreeRunningArray(int triggerCount)
        {
            int ctc = this.m_APHW.MultiTriggerCount;
            if (ctc < 1)
            {
                ctc = 1;
            }
            try
            {
                nsNorriRix.nsHardware.Result8MultiChannel[] r = this.board.CollectFreeRunData(this.m_APHW, triggerCount * ctc);
                this.m_APHW.EncTrigger.ClearCounters = false;
                Result8ArrayMultiChannel[] results;
                if (this.m_AP.MultiTriggerCount == 0 && !this.m_AP.DisableAveraging)
                {
                    results = new Result8ArrayMultiChannel[r.Length];
                    for (int i = 0; i < results.Length; i++)
                    {
                        results[i] = this.Multi8ArrayFromHW(r[i]);
                    }
                }
                else
                {
                    throw new ApplicationException("MultiTriggerCount not supported in Array Mode");
                }
                return results;
            }
            catch (nsNorriRix.nsHardware.exDMATimeout e)
            {
                this.Collecting = false;
                throw new exDMATimeout(e.Message);
            }
            catch (System.Exception e)
            {
                throw new exAPI(e.Message);
            }
        }
        #region GateArray Stuff

        /// <summary>
        /// Factory hook for the array result type, like BuildMultiChannelResult.
        /// </summary>
        protected virtual Result8ArrayMultiChannel BuildArrayMultiChannelResult(nsNorriRix.nsHardware.Result8MultiChannel rHW, AcqParams_AL8xGT ap)
        {
            return new Result8ArrayMultiChannel(rHW.Channel.Length, ap, 0);
        }
        /// <summary>
        /// Array form of Multi8FromHW, with the same follower and gate conversions. Instead of a
        /// tree, it stores the enabled followers first in slot order, then the hardware gates in
        /// their own order.
        /// </summary>
        protected virtual Result8ArrayMultiChannel Multi8ArrayFromHW(nsNorriRix.nsHardware.Result8MultiChannel rHW)
        {
            Result8ArrayMultiChannel r = this.BuildArrayMultiChannelResult(rHW, m_AP);
            for (int i = 0; i < rHW.Channel.Length; i++)
            {
                nsNorriRix.nsHardware.AcqParams_AL8xGT ap = (nsNorriRix.nsHardware.AcqParams_AL8xGT)rHW.Channel[i].ap;
                r.Channel[i].Status = rHW.Channel[i].Status;
                r.Channel[i].SetWaveform(rHW.Channel[i].Waveform);
                nsNorriRix.nsHardware.AcqParams_AL8xGT pap = (nsNorriRix.nsHardware.AcqParams_AL8xGT)rHW.Channel[i].ap;
                nsNorriRix.nsHardware.ProcessingSetup proc = pap.Processing;
                // The array is sized for this channel's enabled followers plus its gates.
                int numGates = 0;
                for (int j = 0; j < proc.Followers.Length; j++)
                    if (proc.Followers[j].Enable && proc.Followers[j].Channel == i)
                        numGates++;
                numGates += rHW.Channel[i].Gates.Length;
                r.Channel[i].GateResults = new GateResult[numGates];
                int n = 0;
                GateNode[] followers = master.Followers;

                for (int j = 0; j < proc.Followers.Length; j++)
                {
                    if (proc.Followers[j].Channel == i)
                    {
                        nsNorriRix.nsHardware.FollowerSetup fol = proc.Followers[j];
                        if (fol.Enable)
                        {
                            string id = followers[j].ID;
                            string p = master.Parent(id);
                            int TOF = 0;
                            if (fol.Reference != 1)
                            {
                                TOF = rHW.Channel[i].Followers[j - 1].TOF;
                            }

                            GateResult gr = new GateResult(id);
                            gr.Start = this.m_APHW.Processing.Followers[j].Offset + TOF - 1;
                            gr.Length = this.m_APHW.Processing.Followers[j].Length;
                            gr.Threshold = this.m_APHW.Processing.Followers[j].Threshold;
                            gr.Follower = true;
                            if (fol.PosThresCross)
                            {
                                gr.TRE = rHW.Channel[i].Followers[j].TOF;
                                gr.REF = rHW.Channel[i].Followers[j].Found;
                            }
                            else
                            {
                                gr.TFE = rHW.Channel[i].Followers[j].TOF;
                                gr.FEF = rHW.Channel[i].Followers[j].Found;
                            }
                            // n counts the filled entries and ends equal to numGates, because the
                            // sizing pass and this pass test the same enable and channel
                            // conditions.
                            r.Channel[i].GateResults[n] = gr;
                            n++;
                        }
                    }
                }
                for (int j = 0; j < rHW.Channel[i].Gates.Length; j++)
                {
                    nsNorriRix.nsHardware.HWGateResult rr = rHW.Channel[i].Gates[j];
                    GateResult gr = new GateResult(rr.Start, rr.Length, rr.Threshold, rr.PPA, rr.NPA, rr.PPF, rr.TOFPP, rr.NPF, rr.TOFNP, rr.REF, rr.TOFRE, rr.FEF, rr.TOFFE, rr.Name, rr.Enabled, false);
                    string p = m_AP.ChanParams[i].GateTree.Parent(rr.Name);
                    if (p == "ABS")
                        gr.Start += 2;
                    r.Channel[i].GateResults[n] = gr;
                    n++;

                }
            }
            return r;
        }

        #endregion

        /// <summary>
        /// Writes the profile register through the board; CollectFreeRunningHW uses it to pulse Arm
        /// and then Idle.
        /// </summary>
        public void SetProfile(nsNorriRix.nsHardware.nsAL8xGT.eProfileRegister Val)
        {
            board.SetProfile(Val);
        }

        /// <summary>
        /// NumTriggers is a byte, so one call passes at most 255.
        /// </summary>
        public void ArmTriggers(byte NumTriggers)
        {
            board.ArmTriggers(NumTriggers);
        }
    }

    #endregion
}
