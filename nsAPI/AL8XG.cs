/*
 * Wraps an 8-bit, two-channel digitizer board behind the IALAPI interface. It turns API
 * acquisition parameters and per-channel gate trees into hardware parameters, maps the gates onto
 * the board's followers and peak detectors, runs synchronous, asynchronous or free-running
 * collections, and converts hardware results back into API results. Each method that starts a
 * collection uses the same order: store the parameters in m_AP, take channel 0's gate tree as
 * SWGateTree, build m_APHW with AP_To_HW, then call SetupPeakDetectors, which rebuilds the merged
 * tree in master and fills m_APHW.Processing. The result converters read m_AP, m_APHW and master
 * again, so they must run before the next collection rebuilds them. Without a multi-trigger count
 * and with averaging on, the hardware's own follower and gate results are used. Otherwise the
 * waveforms are averaged over each multi-trigger group and run through software peak detection on
 * channel 0.
 */
using System;
using System.Threading;
using nsNorriRix.nsHardware;
using nsNorriRix;

namespace nsNorriRix.nsAPI
{
    /// <summary>
    /// This class provides the base functionality and common elements for all
    /// data acquisition cards
    /// </summary>
    public abstract partial class AL8XG : IALAPI
    {
        /// <summary>
        /// Board index given to the constructor.
        /// </summary>
        protected int BoardNumber;
        /// <summary>
        /// Hardware-layer board object. Every hardware property, collection call and the BaseRate
        /// read in SetNumChannels go through it, so it must be assigned before SetNumChannels runs,
        /// which the constructor triggers through CreateOurObjects.
        /// </summary>
        protected nsNorriRix.nsHardware.nsAL8XG.AL8XG board;
        /// <summary>
        /// API parameters of the latest collection. The result converters and SWPeakDetect read the
        /// sample rate, gate trees and averaging flags from it after the board call returns.
        /// </summary>
        protected AcqParams_AL8XG m_AP;
        /// <summary>
        /// Hardware parameters built from m_AP by AP_To_HW and completed by SetupPeakDetectors.
        /// StartCollection replaces them with the set the board returns, and the free-running reads
        /// pass that set back to the board.
        /// </summary>
        protected nsNorriRix.nsHardware.AcqParams_AL8XG m_APHW;
        /// <summary>
        /// Merged gate tree of all channels, rebuilt by every SetupPeakDetectors call. The order of
        /// its Followers decides which hardware follower slot each follower node occupies, and the
        /// converters look up follower IDs and their parents here.
        /// </summary>
        protected GateNode master = new GateNode();
        /// <summary>
        /// Gate tree handed to the software peak detector. Every method that starts a collection
        /// sets it to channel 0's tree.
        /// </summary>
        protected GateNode SWGateTree;

        protected bool mFollowerEdgeRising = false;

        /// <summary>
        /// Matches the one-argument board.CollectMultiChannelData, so CollectAllChannels_Async can
        /// start it with BeginInvoke and CallbackMethod can finish it with EndInvoke.
        /// </summary>
        protected delegate nsNorriRix.nsHardware.Result8MultiChannel
            CollectMultiChannelDataDelegate(nsNorriRix.nsHardware.AcqParams_AL8XG ap);

        /// <summary>
        /// Set while a collection runs. The synchronous collectors throw when it is already set,
        /// and CollectAllChannels_Async returns. The synchronous collectors clear it on success and
        /// on failure, CallbackMethod clears it when an asynchronous collection ends, and
        /// StopCollection clears it after free running.
        /// </summary>
        protected bool Collecting = false;

        /// <summary>
        /// Channel count the board is set up for. MakeCaps accepts only 1 or 2. It starts at 2 and
        /// is replaced by SetNumChannels.
        /// </summary>
        protected int ChannelMode = 2;
        /// <summary>
        /// Board base sample rate in MHz, copied from the board by SetNumChannels. The rate
        /// divisor, the interpolation factor and the capability rates are all derived from it, so
        /// it stays 0 until SetNumChannels has run.
        /// </summary>
        protected int BaseRate = 0;


        /// <summary>
        /// CreateOurObjects is virtual and is called from here, so a derived override runs before
        /// the derived constructor's body and cannot rely on fields that body sets.
        /// </summary>
        public AL8XG(int boardnumber, int NumChannels)
        {
            BoardNumber = boardnumber;
            this.CreateOurObjects(boardnumber, NumChannels);
        }

        


        /// <summary>
        /// Default setup: applies the channel count with LoadRBF true, which reads board.BaseRate.
        /// It then creates an initial hardware parameter set for the board and an empty API set, so
        /// members that read m_APHW or m_AP have objects before the first collection.
        /// </summary>
        protected virtual void CreateOurObjects(int boardnumber, int NumChannels)
        {
            
            this.SetNumChannels(NumChannels, true);
            this.m_APHW = new nsNorriRix.nsHardware.AcqParams_AL8XG(this.board);
            this.m_AP = new AcqParams_AL8XG();
        }


        /// <summary>
        /// This property and those below pass straight through to the board object.
        /// </summary>
        public string BoardType
        {
            get { return this.board.BoardType; }
        }

        public int SerialNumber
        {
            get { return this.board.SerialNumber; }
        }

        public int FPGAVersion
        {
            get { return this.board.FPGAVersion; }
        }

        public int OEMNumber
        {
            get { return board.OEMNumber; }
        }

        /// <summary>
        /// This is the subsystem vendor ID
        /// </summary>
        public int subVendorID
        {
            get { return board.subVendorID; }
        }

        /// <summary>
        /// This is the subsystem device ID
        /// </summary>
        public int subSystemID
        {
            get { return board.subSystemID; }
        }

        /// <summary>
        /// Provides a string with diagnostic information.
        /// </summary>
        public string Diagnostics
        {
            get
            {
                // Builds a header from the board type, then a line holding the second
                // comma-separated field of the version text, then the board's own diagnostic text.
                string strReturn = this.BoardType + " API Diagnostics\n";
                strReturn += "------------------\n";
				Version v= new Version();
                // Splits on commas into at most four fields. ar[1] is the text after the first
                // comma, so the version text must contain at least one comma.
                string [] ar = v.FullName().Split(new char[] {','}, 4);
                        
                        
                strReturn +=  string.Format("SOLTETRA{0}\n\n",ar[1]);
                strReturn += board.Diagnostics;
                return strReturn;
            }
        }

        /// <summary>
        /// Provides a string dump of FPGA registers
        /// </summary>
        public string DumpFPGARegs
        {
            get { return board.DumpFPGARegs(); }
        }

        /// <summary>
        /// Returns a Capabilities structure that describes the capabilities
        /// of the hardware, assuming that the RBF is loaded with the current
        /// number of channels.
        /// </summary>
        public Capabilities GetCapabilities
        {
            // Builds a new table on every read from the current ChannelMode and BaseRate. It
            // throws exAPI when ChannelMode is neither 1 nor 2.
            get { return MakeCaps(ChannelMode); }
        }

        /// <summary>
        /// Returns the current input from the Encoder IO process
        /// </summary>
        public int EncData
        {
            get { return board.hardware.FPGA.ENCDATA; }
        }


        /// <summary>
        /// This function calculates a sample rate divisor from a desired sample rate
        /// </summary>
        /// <param name="sr">
        /// Sample Rate in MHz
        /// </param>
        /// <returns>
        /// returns a sample rate divisor
        /// </returns>
        protected int GetSampRateDivisor(double sr)
        {
            // Truncates BaseRate / sr - 1 toward zero. With BaseRate 200 and sr 50 the result is
            // 3. For any sr above BaseRate the quotient lies between 0 and 1, so the result
            // truncates to 0 and GetInterpolationRate supplies the higher rate.
            return (int)((this.BaseRate / sr) - 1);
        }

        /// <summary>
        /// This function returns a sample rate from the divisor provided
        /// </summary>
        /// <param name="d">
        /// sample rate divisor in MHz
        /// </param>
        /// <returns></returns>
        protected double GetSampRate(int d)
        {
            // Inverse of GetSampRateDivisor: with BaseRate 200, divisor 3 gives 50.
            return this.BaseRate / (d + 1);
        }

        /// <summary>
        /// Returns 1 at or below the base rate. Above it, returns the whole-number ratio: with
        /// BaseRate 200, sr 500 gives 2 and sr 399 gives 1.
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

        /// <summary>
        /// Picks the capability table for the channel mode. 2 and 1 are the only accepted values.
        /// </summary>
        private Capabilities MakeCaps(int numChannels)
        {
            switch (numChannels)
            {
                case 2:
                    return MakeCaps_2C();
                case 1:
                    return MakeCaps_1C();
                default:
                    throw new exAPI("Invalid Number of Channels");
            }
        }

        /// <summary>
        /// Two channels sampled at the board's base rate divided by 1, 2, 4 ... 256 (the sample
        /// rate divisor register holds 0 to 255). Each channel has one input mode, with no TGC,
        /// coupling or termination choice, and the board's followers and peak detector gates; a
        /// follower or gate follows the trigger or a follower.
        /// </summary>
        private Capabilities MakeCaps_2C()
        {
            Capabilities caps = new Capabilities();
            // Nine entries, so with BaseRate 200 the list runs 200, 100, 50 and so on down to
            // 0.78125.
            caps.SampleRates = new Frequency[9];
            for (int i = 0; i < caps.SampleRates.Length; i++)
                caps.SampleRates[i] = new Frequency((double)this.BaseRate / (1 << i));
            ChanModes mode = new ChanModes();
            mode.Name = "Normal";
            // The two parent names a follower or gate may have in the gate trees.
            string[] follows = new string[] { "ABS", "Follower" };
            ChanCaps chan = new ChanCaps();
            chan.Mode = new ChanModes[] { mode };
            // The gate count is detectors times gates per detector; for example, 4 detectors of 4
            // gates give 16.
            chan.GateCaps = new GateCapabilities[] {
                new GateCapabilities("Follower", this.board.NumFollowers, follows),
                new GateCapabilities("Gate", this.board.NumPeakDetectors * this.board.NumGatesPerPeakDetector, follows) };
            // The same ChanCaps object fills both slots, so a change to one channel's entry also
            // shows in the other.
            caps.Channels = new ChanCaps[] { chan, chan };
            return caps;
        }

        /// <summary>
        /// The interleaved board: the capabilities of one channel of the two-channel table, at the
        /// interleaved base rate.
        /// </summary>
        private Capabilities MakeCaps_1C()
        {
            Capabilities caps = MakeCaps_2C();
            // Rates and gate counts are kept; only the channel list shrinks to its first entry.
            caps.Channels = new ChanCaps[] { caps.Channels[0] };
            return caps;
        }

        /// <summary>
        /// Hook for derived boards. A gate for which it returns true is not placed on any peak
        /// detector by SetupPeakDetectors, but a special leaf under a follower still counts toward
        /// NegativeOffsetDelay. The base class flags no gate.
        /// </summary>
        protected virtual bool IsSpecialGate(GateNode gate)
        {
            return false;
        }

        /// <summary>
        /// Sets the tree SWPeakDetect uses. Each collection start overwrites it with channel 0's
        /// tree, but CollectFreeRunning does not, so a tree set after StartCollection applies to
        /// the following free-running reads.
        /// </summary>
        public void SetSWGateTree(GateNode gn)
        {
            this.SWGateTree = gn;
        }

        /// <summary>
        /// Set the number of channels being used with the digitizer
        /// </summary>
        /// <param name="numChannels">
        /// The number of channels to use (1 or 2)
        /// </param>
        /// <returns></returns>
        public virtual void SetNumChannels(int numChannels)
        {
            // Same as the two-argument form with LoadRBF false.
            this.SetNumChannels(numChannels, false);
        }


        /// <summary>
        /// Set the number of channels being used with the digitizer
        /// </summary>
        /// <param name="numChannels">
        /// The number of channels to use (1 or 2)
        /// </param>
        /// <param name="LoadRBF">
        /// Indicates if the internal correlator rbf should be loaded
        /// </param>
        /// <returns></returns>
        public virtual void SetNumChannels(int numChannels, bool LoadRBF)
        {
            // The base version ignores LoadRBF. It records the mode for GetCapabilities and copies
            // the board's base rate, which every later rate conversion uses.
            ChannelMode = numChannels;
            BaseRate = board.BaseRate;
        }


        /// <summary>
        /// Raised by Multi8Result_Fire with converted results. For asynchronous collections it is
        /// raised from CallbackMethod on a thread-pool thread, not on the thread that started the
        /// collection.
        /// </summary>
        public event MultiResultDelegate ResultsReturnedEvent;

        /// <summary>
        /// This function is called when results need to be returned via event
        /// This form is for multiple channel cards.
        /// </summary>
        /// <param name="r">
        /// a Result8MultiChannel object
        /// </param>
        public void Multi8Result_Fire(nsNorriRix.nsHardware.Result8MultiChannel r)
        {
            // Nothing is converted when there are no subscribers.
            if (this.ResultsReturnedEvent != null)
            {
                APIMultiResultArgs a = new APIMultiResultArgs();
                // The conversion is chosen by m_AP.MultiTriggerCount alone. Below 1, the hardware
                // gate results are converted; otherwise software peak detection runs on channel
                // 0's waveform. DisableAveraging is not consulted here, and no records are
                // averaged.
                if (this.m_AP.MultiTriggerCount < 1)
                {
                    a.results = this.Multi8FromHW(r);
                }
                else
                {
                    a.results = this.SWPeakDetect(r);
                }
                this.ResultsReturnedEvent(this, a);
            }
        }


        /// <summary>
        /// Raised by Error_Fire with the message text. Asynchronous collections report their
        /// failures here instead of throwing.
        /// </summary>
        public event ErrorDelegate ErrorEvent;

        /// <summary>
        /// This function is called when an error needs to be returned via event.
        /// </summary>
        /// <param name="s">
        /// Error Message
        /// </param>
        public void Error_Fire(string s)
        {
            if (this.ErrorEvent != null)
            {
                this.ErrorEvent(this, s);
            }
        }

        /// <summary>
        /// Completion callback for CollectAllChannels_Async, run on a thread-pool thread.
        /// AsyncState carries the delegate itself so EndInvoke can be called on it. EndInvoke
        /// rethrows any exception from the board call, and that exception is then reported through
        /// ErrorEvent.
        /// </summary>
        private void CallbackMethod(IAsyncResult ar)
        {
            CollectMultiChannelDataDelegate d =
                (CollectMultiChannelDataDelegate) ar.AsyncState;
            try
            {
                nsNorriRix.nsHardware.Result8MultiChannel res = d.EndInvoke(ar);
                // Cleared before the event fires, so a ResultsReturnedEvent handler can start the
                // next asynchronous collection. If it were cleared afterwards, that call would
                // find Collecting set and return without collecting.
                this.Collecting = false;
                // An exception from the conversion or from an event handler is caught below,
                // clears the flag again and is reported through ErrorEvent.
                this.Multi8Result_Fire(res);
            }
            catch (nsNorriRix.nsHardware.exDMATimeout)
            {
                this.Collecting = false;
                this.Error_Fire("DMA Timeout");
            }
            catch (Exception ex)
            {
                this.Collecting = false;
                this.Error_Fire(ex.Message);
            }
        }


        /// <summary>
        /// Collects data from all channels, Simultaneous Acquisition, Synchronous 
        /// operation
        /// </summary>
        /// <param name="ap">
        /// Acquisition Parameters
        /// </param>
        /// <returns>
        /// Result8MultiChannel
        /// </returns>
        public Result8MultiChannel CollectAllChannels_Sync(AcqParams_AL8XG ap)
        {
            // Collecting guards against overlapping collections on one board. Every exit path
            // after it is set, including failures, resets it.
            if (this.Collecting)
                throw new exAPI(
                    "Already Collecting, Can't start another collection.");
            try
            {
                // Set inside the try, so every failure below, including one in parameter
                // conversion, clears it again in the catch blocks.
                this.Collecting = true;
                this.m_AP = ap;
                // Software peak detection uses channel 0's tree only.
                this.SWGateTree = this.m_AP.ChanParams[0].GateTree;
                // Must come before SetupPeakDetectors, which reads m_APHW.AcqStart and fills
                // m_APHW.Processing. The converters later read this same m_APHW.
                this.m_APHW = AP_To_HW(m_AP);
                this.SetupPeakDetectors();
                // The board is asked for MultiTriggerCount records, or for one record when the
                // count is 0.
                int mta = m_APHW.MultiTriggerCount;
                if (mta == 0)
                    mta = 1;
                nsNorriRix.nsHardware.Result8MultiChannel[] resultsHW =
                    this.board.CollectMultiChannelData(m_APHW, mta);
                // Folds the records into one. A count of 1 leaves the single record untouched; a
                // count of 4 averages four records into the first.
                nsNorriRix.nsHardware.Result8MultiChannel[] averagedHW =
                    this.AverageResult(resultsHW);
                nsNorriRix.nsHardware.Result8MultiChannel resultHW =
                    averagedHW[0];
                this.Collecting = false;
                Result8MultiChannel results;
                // Hardware results are used only when no multi-trigger count is set and averaging
                // is on. With MultiTriggerCount 3, or with DisableAveraging set, the averaged
                // channel 0 waveform goes through software peak detection instead.
                if (m_AP.MultiTriggerCount == 0 && !m_AP.DisableAveraging)
                {
                    results =
                        this.Multi8FromHW(resultHW);
                }
                else
                {
                    results = this.SWPeakDetect(resultHW);
                }
                return results;
            }
            catch (nsNorriRix.nsHardware.exDMATimeout ex)
            {
                this.Collecting = false;
                throw new exDMATimeout(ex.Message);
            }
            catch (Exception ex)
            {
                this.Collecting = false;
                throw new exAPI(ex.Message);
            }
        }


        /// <summary>
        /// Collects data from all channels, Simultaneous Acquisition,
        /// Asynchronous Operation
        /// Callback is through ResultsReturned delegate
        /// </summary>
        /// <param name="ap">
        /// Acquisition Parameters
        /// </param>
        public void CollectAllChannels_Async(AcqParams_AL8XG ap)
        {
            try
            {
                // A call made while a collection runs returns silently, with no exception and no
                // event.
                if (this.Collecting)
                    return;
                this.m_AP = ap;
                // Set before setup; a setup failure caught below clears it again.
                this.Collecting = true;
                
                this.SWGateTree = this.m_AP.ChanParams[0].GateTree;
                this.m_APHW = AP_To_HW(m_AP);
                this.SetupPeakDetectors();
                CollectMultiChannelDataDelegate aes =
                    new CollectMultiChannelDataDelegate(
                    this.board.CollectMultiChannelData);
                // BeginInvoke returns at once, and the board call runs on a thread-pool thread.
                // The delegate is passed as the state object so CallbackMethod can call EndInvoke
                // on it.
                aes.BeginInvoke(
                    this.m_APHW,
                    new AsyncCallback(this.CallbackMethod),
                    aes);
            }
            catch (Exception ex)
            {
                // Setup failures before the board call are reported through ErrorEvent rather than
                // thrown, in the same way CallbackMethod reports collection failures.
                this.Collecting = false;
                this.Error_Fire(ex.Message);
            }

        }


        /// <summary>
        /// This collects data from single channel only, Synchronous operation.
        /// </summary>
        /// <param name="ap">
        /// Acquisition Params
        /// </param>
        /// <returns>
        /// Result8
        /// </returns>
        public Result8 CollectSingleChannel(AcqParams_AL8XG ap)
        {
            // Same guard and setup order as CollectAllChannels_Sync, but with one board record and
            // no averaging or software peak detection.
            if (this.Collecting)
                throw new exAPI(
                    "Already Collecting, Can't start another collection.");
            try
            {
                this.Collecting = true;
                this.m_AP = ap;
                this.SWGateTree = this.m_AP.ChanParams[0].GateTree;
                this.m_APHW = AP_To_HW(m_AP);
                this.SetupPeakDetectors();
                nsNorriRix.nsHardware.Result8 resultHW =
                    (nsNorriRix.nsHardware.Result8) this.board.CollectData(m_APHW);
                this.Collecting = false;
                // Conversion reads m_AP, m_APHW and master, all just rebuilt for this collection.
                return Result8FromHW(resultHW);
            }
            catch (nsNorriRix.nsHardware.exDMATimeout ex)
            {
                this.Collecting = false;
                throw new exDMATimeout(ex.Message);
            }

            catch (Exception ex)
            {
                this.Collecting = false;
                throw new exAPI(ex.Message);
            }
        }

        /// <summary>
        /// This function will collect multiple waveforms from a single channel system
        /// </summary>
        /// <param name="ap">
        /// Acquisition parameters
        /// </param>
        /// <param name="triggers">
        /// The number of triggers to accept
        /// </param>
        /// <returns>
        /// Array of Result8
        /// </returns>
        public Result8 [] CollectSingleChannel(AcqParams_AL8XG ap, int triggers)
        {
            if (this.Collecting)
                throw new exAPI(
                    "Already Collecting, Can't start another collection.");
            try
            {
                this.Collecting = true;
                this.m_AP = ap;
                this.SWGateTree = this.m_AP.ChanParams[0].GateTree;
                this.m_APHW = AP_To_HW(m_AP);
                this.SetupPeakDetectors();
                nsNorriRix.nsHardware.Result8 [] resultHW =
                    (nsNorriRix.nsHardware.Result8[]) this.board.CollectData(m_APHW, triggers);
                this.Collecting = false;
                // Each record is converted on its own, in the order the board returned them;
                // nothing is averaged.
                Result8 [] returnResult = new Result8[resultHW.Length];
                for (int i = 0; i < resultHW.Length; i++)
                    returnResult[i] = Result8FromHW(resultHW[i]);
                return returnResult;
            }
            catch (nsNorriRix.nsHardware.exDMATimeout ex)
            {
                this.Collecting = false;
                throw new exDMATimeout(ex.Message);
            }
            catch (Exception ex)
            {
                this.Collecting = false;
                throw new exAPI(ex.Message);
            }
        }

        /// <summary>
        /// This function starts Data Collection with Full Waveform download.
        /// </summary>
        /// <param name="ap">
        /// Acquisition Parameters
        /// </param>
        /// <param name="trigsBetweenWFs"></param>
        public void StartCollection(AcqParams_AL8XG ap, int trigsBetweenWFs)
        {
            // Unlike the other collectors, there is no Collecting check and no try block, so a
            // failure in setup or in the board call reaches the caller without being rewrapped.
            this.m_AP = ap;
            this.SWGateTree = this.m_AP.ChanParams[0].GateTree;
            this.m_APHW = AP_To_HW(m_AP);
            this.SetupPeakDetectors();
            // Set only after setup succeeds. StopCollection clears it, and so does a DMA timeout
            // in CollectFreeRunning or CollectFreeRunningArray.
            this.Collecting = true;
            this.m_APHW.FullWaveFormDownloads = trigsBetweenWFs;
            // The board returns its own parameter set, which replaces m_APHW. CollectFreeRunning,
            // CollectFreeRunningArray and FullWFDownloadLength then read that set.
            this.m_APHW = this.board.StartCollection(m_APHW);
        }

        /// <summary>
        /// This function collects data during Free Running Async Operation with Full Waveform Download
        /// </summary>
        /// <param name="triggerCount">
        /// Trigger Count between Full Waveform Transfers
        /// </param>
        /// <returns>
        /// Returns Array of Result8MultiChannel
        /// </returns>
        public Result8MultiChannel[] CollectFreeRunning(int triggerCount)
        {
            // Number of records that make up each output: MultiTriggerCount, at least 1. It relies
            // on StartCollection having built m_APHW and m_AP for this run.
            int mta = m_APHW.MultiTriggerCount;
            if (mta < 1)
                mta = 1;
            try
            {
                // Requests triggerCount times that many records; for example, triggerCount 5 with
                // a count of 4 asks for 20.
                nsNorriRix.nsHardware.Result8MultiChannel[] resultsHW =
                    this.board.CollectFreeRunData(m_APHW, triggerCount * mta);
                // turn off special clear processing for multi-resulta
                this.m_APHW.EncTrigger.ClearCounters = false;

                Result8MultiChannel[] results;

                // Without a multi-trigger count and with averaging on, each record is converted on
                // its own with its hardware gate results.
                if (m_AP.MultiTriggerCount == 0 && !m_AP.DisableAveraging)
                {
                    results = new Result8MultiChannel[resultsHW.Length];
                    for (int i = 0; i < results.Length; i++)
                    {
                        results[i] =
                            Multi8FromHW(resultsHW[i]);
                    }
                }
                else
                {
                    // Otherwise the records are taken in groups of mta, and each group is averaged
                    // and passed through software peak detection. The integer division drops an
                    // incomplete final group: with mta 4 and 18 records, 4 results come from
                    // records 0, 4, 8 and 12. With MultiTriggerCount 0 and DisableAveraging set,
                    // mta is 1, so every record is detected unaveraged.
                    results = new Result8MultiChannel[resultsHW.Length / mta];
                    for (int i = 0; i < results.Length; i++)
                    {
                        nsNorriRix.nsHardware.Result8MultiChannel r =
                            AverageResult(resultsHW, i * mta);
                        results[i] =
                            SWPeakDetect(r);
                    }
                }
                return results;
            }
            catch (nsNorriRix.nsHardware.exDMATimeout ex)
            {
                this.Collecting = false;
                throw new exDMATimeout(ex.Message);
            }
            catch (Exception ex)
            {
                throw new exAPI(ex.Message);
            }
        }

        /// <summary>
        /// This function Halts Data Collection.
        /// </summary>
        public void StopCollection()
        {
            // The board is stopped first and Collecting is cleared afterwards, so the flag stays
            // set if the board call throws.
            this.board.StopCollection();
            this.Collecting = false;
        }

        /// <summary>
        /// Hook for derived boards to return their own result type. The base builds one with the
        /// hardware record's channel count and the given parameters.
        /// </summary>
        protected virtual Result8MultiChannel BuildMultiChannelResult(
            nsNorriRix.nsHardware.Result8MultiChannel rHW, AcqParams_AL8XG ap)
        {
            return new Result8MultiChannel(rHW.Channel.Length,
                ap, 0);
        }
        
        /// <summary>
        /// this Function converts the Hardware Multi Channel Results to 
        /// Array form
        /// </summary>
        /// <param name="rHW">
        /// Hardware Result object
        /// </param>
        /// <returns>
        /// API Result object
        /// </returns>
        protected virtual Result8MultiChannel Multi8FromHW(
            nsNorriRix.nsHardware.Result8MultiChannel rHW)
        {
            // The result is sized like the hardware record. Each channel then gets its status,
            // waveform, follower results and gate results, all added under their parents in that
            // channel's GateResultTree.
            Result8MultiChannel r = BuildMultiChannelResult(rHW, m_AP);
            for (int i = 0; i < rHW.Channel.Length; i++)
            {
                nsNorriRix.nsHardware.AcqParams_AL8XG ap =
                    (nsNorriRix.nsHardware.AcqParams_AL8XG)
                    rHW.Channel[i].ap;

                r.Channel[i].Status =
                    rHW.Channel[i].Status;
                r.Channel[i].SetWaveform(
                    rHW.Channel[i].Waveform);
                // ps is the follower setup the hardware record carries. Its slot j lines up with
                // master.Followers[j], the order SetupPeakDetectors used when it filled the slots.
                nsNorriRix.nsHardware.AcqParams_AL8XG ap2 =
                    (nsNorriRix.nsHardware.AcqParams_AL8XG)
                    rHW.Channel[i].ap;
                nsNorriRix.nsHardware.ProcessingSetup ps =
                    ap2.Processing;
                GateNode[] Followers =
                    master.Followers;
                // Only enabled followers assigned to this channel produce results.
                for (int j = 0; j < ps.Followers.Length; j++)
                {
                    if (ps.Followers[j].Channel == i)
                    {
                        nsNorriRix.nsHardware.FollowerSetup fs =
                            ps.Followers[j];
                        if (fs.Enable)
                        {
                            // store results for follower
                            string idN =
                                Followers[j].ID;
                            string parN =
                                master.Parent(idN);
                            int ofsN = 0;
                            // determine if this follower is
                            // referenced to another
                            if (fs.Reference != 1)
                            {
                                // Get result TOF of referenced follower
                                ofsN =
                                    rHW.Channel[i].Followers[j - 1].TOF;
                            }
                            GateResultNode grnF =
                                new GateResultNode(idN);
                            // Offset, length and threshold come from the current m_APHW. Start
                            // undoes the +1 that SetupPeakDetectors adds to each follower offset.
                            // For a follower under "ABS", Offset is the start in samples plus
                            // absoffset plus 1; for example, 2 us at 100 MHz with absoffset 100
                            // gives Offset 301 and Start 300. A follower under another follower
                            // also adds the TOF found for slot j - 1.
                            grnF.Start =
                                this.m_APHW.Processing.Followers[j].Offset +
                                    ofsN - 1;
                            grnF.Length =
                                this.m_APHW.Processing.Followers[j].Length;
                            grnF.Threshold =
                                this.m_APHW.Processing.Followers[j].Threshold;
                            grnF.Follower = true;
                            // The crossing direction, which SetupPeakDetectors set from the
                            // follower's edge mode, decides where the time and found flag go: a
                            // rising crossing fills TRE and REF, a falling one fills TFE and FEF.
                            if (fs.PosThresCross)
                            {
                                grnF.TRE =
                                    rHW.Channel[i].Followers[j].TOF;
                                grnF.REF =
                                    rHW.Channel[i].Followers[j].Found;
                            }
                            else
                            {
                                grnF.TFE =
                                    rHW.Channel[i].Followers[j].TOF;
                                grnF.FEF =
                                    rHW.Channel[i].Followers[j].Found;
                            }
                            r.Channel[i].GateResultTree.Add(parN, grnF);

                        }
                    }
                }
                // Hardware gate results are copied field by field and tagged with channel i.
                for (int j = 0; j < rHW.Channel[i].Gates.Length; j++)
                {
                    nsNorriRix.nsHardware.HWGateResult hwgr = rHW.Channel[i].Gates[j];
                    GateResultNode grn = new GateResultNode(
                        hwgr.Start,
                        hwgr.Length,
                        hwgr.Threshold,
                        hwgr.PPA,
                        hwgr.NPA,
                        hwgr.PPF,
                        hwgr.TOFPP,
                        hwgr.NPF,
                        hwgr.TOFNP,
                        hwgr.REF,
                        hwgr.TOFRE,
                        hwgr.FEF,
                        hwgr.TOFFE,
                        hwgr.Name,
                        hwgr.Enabled,
                        i,
                        false);
                    // The parent comes from this channel's own tree in m_AP, not from master.
                    // Gates directly under "ABS" have their start moved 2 samples later; gates
                    // under a follower are left as reported.
                    string par = m_AP.ChanParams[i].GateTree.Parent(hwgr.Name);
                    if (par == "ABS")
                        grn.Start += 2;
                    r.Channel[i].GateResultTree.Add(par, grn);
                }
            }
            return r;
        }

        /// <summary>
        /// Hook for derived boards to return their own single-channel result type.
        /// </summary>
        protected virtual Result8 BuildResult(AcqParams_AL8XG ap)
        {
            return new Result8(ap, 0);
        }

        /// <summary>
        /// convert HW result to API result for single channel
        /// </summary>
        /// <param name="rHW"></param>
        /// <returns></returns>
        protected virtual Result8 Result8FromHW(
            nsNorriRix.nsHardware.Result8 rHW)
        {
            // Single-channel form of Multi8FromHW. Only followers assigned to channel 0 are read,
            // and gate parents come from channel 0's tree. Follower starts get the same -1, and
            // gates under "ABS" get the same +2.
            Result8 r = BuildResult(m_AP);
            nsNorriRix.nsHardware.AcqParams_AL8XG ap =
                (nsNorriRix.nsHardware.AcqParams_AL8XG)
                rHW.ap;

            r.Status =
                rHW.Status;
            r.SetWaveform(
                rHW.Waveform);
            nsNorriRix.nsHardware.AcqParams_AL8XG ap2 =
                (nsNorriRix.nsHardware.AcqParams_AL8XG)
                rHW.ap;
            nsNorriRix.nsHardware.ProcessingSetup ps =
                ap2.Processing;
            GateNode[] Followers =
                master.Followers;
            // Slot j lines up with master.Followers[j], as in the multi-channel conversion.
            for (int j = 0; j < ps.Followers.Length; j++)
            {
                if (ps.Followers[j].Channel == 0)
                {
                    nsNorriRix.nsHardware.FollowerSetup fs = ps.Followers[j];
                    if (fs.Enable)
                    {
                        // store results for follower
                        string idN =
                            Followers[j].ID;
                        string parN =
                            master.Parent(idN);
                        int ofsN = 0;
                        // determine if this follower is
                        // referenced to another
                        if (fs.Reference != 1)
                        {
                            // Get result TOF of referenced follower
                            ofsN =
                                rHW.Followers[j - 1].TOF;
                        }
                        GateResultNode grnF =
                            new GateResultNode(idN);
                        // Same start rule as Multi8FromHW: the +1 of the setup is removed, and a
                        // follower under another follower adds the TOF of slot j - 1.
                        grnF.Start =
                            this.m_APHW.Processing.Followers[j].Offset +
                                ofsN - 1;
                        grnF.Length =
                            this.m_APHW.Processing.Followers[j].Length;
                        grnF.Threshold =
                            this.m_APHW.Processing.Followers[j].Threshold;
                        grnF.Follower = true;
                        if (fs.PosThresCross)
                        {
                            grnF.TRE =
                                rHW.Followers[j].TOF;
                            grnF.REF =
                                rHW.Followers[j].Found;
                        }
                        else
                        {
                            grnF.TFE =
                                rHW.Followers[j].TOF;
                            grnF.FEF =
                                rHW.Followers[j].Found;
                        }
                        r.GateResultTree.Add(parN, grnF);

                    }
                }
            }
            // Each hardware gate becomes a node tagged with channel 0.
            for (int j = 0; j < rHW.Gates.Length; j++)
            {
                nsNorriRix.nsHardware.HWGateResult hwgr = rHW.Gates[j];
                GateResultNode grn = new GateResultNode(
                    hwgr.Start,
                    hwgr.Length,
                    hwgr.Threshold,
                    hwgr.PPA,
                    hwgr.NPA,
                    hwgr.PPF,
                    hwgr.TOFPP,
                    hwgr.NPF,
                    hwgr.TOFNP,
                    hwgr.REF,
                    hwgr.TOFRE,
                    hwgr.FEF,
                    hwgr.TOFFE,
                    hwgr.Name,
                    hwgr.Enabled,
                    0,
                    false);
                string par = m_AP.ChanParams[0].GateTree.Parent(hwgr.Name);
                if (par == "ABS")
                    grn.Start += 2;
                r.GateResultTree.Add(par, grn);
            }
            return r;
        }

        /// <summary>
        /// Turns the acquisition start, the waveform start (times from the trigger) and the end of
        /// the channels' gate trees into the hardware windows in samples: AcqStart counted from the
        /// trigger, WaveformStart from AcqStart, and both lengths running to the latest gate end,
        /// never below the hardware parameters' defaults.
        /// </summary>
        private void SetParamsFromGateTree(nsNorriRix.nsHardware.AcqParams_AL8XG aphw, AcqParams_AL8XG ap)
        {
            double mhz = ap.SampleRate.MHz;
            // end becomes the latest TreeEnd over all channels, in microseconds, and stays 0 when
            // there are no channels.
            double end = 0;
            foreach (ChanParams c in ap.ChanParams)
                end = Math.Max(end, c.GateTree.TreeEnd.us);
            // Starts are truncated and the end is rounded up, so the window covers the last gate
            // sample. Example at 100 MHz: AcqStart 5 us, WaveformStart 8 us and a latest end of
            // 20.004 us give 500, 800 and 2001.
            int acqStart = (int)(ap.AcqStart.us * mhz);
            int wfStart = (int)(ap.WaveformStart.us * mhz);
            int last = (int)Math.Ceiling(end * mhz);
            aphw.AcqStart = acqStart;
            // Stored relative to AcqStart; in the example, 800 - 500 = 300.
            aphw.WaveformStart = wfStart - acqStart;
            // Lengths only grow. The example asks for at least 1501 for the acquisition and 1201
            // for the waveform, and keeps the defaults if those are larger. ValidatePeakDetectors
            // may raise AcqLength further.
            aphw.AcqLength = Math.Max(aphw.AcqLength, last - acqStart);
            aphw.WaveformLength = Math.Max(aphw.WaveformLength, last - wfStart);
        }

        // converts the AP to hw form
        protected virtual nsNorriRix.nsHardware.AcqParams_AL8XG
            BuildHWParam()
        {
            // Hook for derived boards. Each call creates a new hardware parameter set for this
            // board, so AP_To_HW starts from that set's defaults rather than from the previous
            // collection's parameters.
            return new nsNorriRix.nsHardware.AcqParams_AL8XG(this.board);
        }

        protected virtual nsNorriRix.nsHardware.AcqParams_AL8XG
            AP_To_HW(AcqParams_AL8XG ap)
        {
            // The gate-tree windows are set first. SetupPeakDetectors later fills the processing
            // section and may lengthen AcqLength.
            nsNorriRix.nsHardware.AcqParams_AL8XG ophw =
                BuildHWParam();
            SetParamsFromGateTree(ophw, ap);
            ophw.Processing.Enable = true;
            // The board converts the BNC trigger threshold, given in whole millivolts, to its own
            // range value; fractions of a millivolt are dropped by the cast.
            ophw.BNCThreshold =
                this.board.CalcBNCTriggerRange((int)ap.BNCThreshold.mV);
            // The divisor and the interpolation factor together reach the requested rate. On a 200
            // MHz base, 50 MHz gives divisor 3 and factor 1, and 400 MHz gives divisor 0 and
            // factor 2.
            ophw.SampleRateDivisor =
                this.GetSampRateDivisor(ap.SampleRate.MHz);
            ophw.InterpolationFactor =
                this.GetInterpolationRate(ap.SampleRate.MHz);
            ophw.MultiTriggerCount =
                ap.MultiTriggerCount;
            // Holdoff is counted at 50 per microsecond and truncated, so 2.5 us gives 125.
            ophw.MultiTriggerHoldoff =
                (int)(ap.MultiTriggerHoldoff.us * 50.0);
            ophw.TriggerPol =
                ap.TriggerPol;
            // Enum values are cast by number, so the API and hardware enums must keep matching
            // numeric values.
            ophw.TriggerMode =
                (nsHardware.eTriggerMode)ap.TriggerMode;
            ophw.EncTrigger.Mode =
                (nsHardware.eEncoderMode)ap.EncTrigger.Mode;
            ophw.AdvancedTriggerValue =
                ap.AdvancedTriggerValue;
            ophw.EncTrigger.DigitalIO =
                ap.EncTrigger.DigitalIO;
            ophw.EncTrigger.DigitalIO_Dir0 =
                ap.EncTrigger.DigitalIO_Dir0;
            ophw.EncTrigger.DigitalIO_Dir1 =
                ap.EncTrigger.DigitalIO_Dir1;
            ophw.EncTrigger.Increment =
                ap.EncTrigger.Increment;
            ophw.EncTrigger.LowerLimitPosition =
                ap.EncTrigger.LowerLimitPosition;
            ophw.EncTrigger.Select =
                ap.EncTrigger.Select;
            ophw.EncTrigger.UpperLimitPosition =
                ap.EncTrigger.UpperLimitPosition;
            ophw.EncTrigger.ClearCounters =
                ap.EncTrigger.ClearCounters;


            // Loops over the API channels, so the hardware set must have at least that many
            // channel entries.
            for (int chan = 0; chan < ap.ChanParams.Length; chan++)
            {
                nsNorriRix.nsHardware.ChanParams_AL8XG ochw =
                    ophw.ChanParams[chan];
                ChanParams_AL8XG c =
                    (ChanParams_AL8XG)ap.ChanParams[chan];

                // A zero input range is taken as 1 V before use, so the threshold conversion below
                // gets a range of 1000 mV instead of zero.
                if (c.InputRange.V == 0.0)
                    c.InputRange.V = 1.0;


                ochw.InputRange =
                    (int)c.InputRange.mV;
                ochw.InputOffset =
                    c.InputOffset;
                ochw.ADOffset =
                    c.ADOffset;
                // The signal threshold is converted against the channel's input range, both in
                // millivolts.
                ochw.SignalThreshold =
                    this.board.CalcThresholdTriggerRange(
                        (int)c.SignalThreshold.mV,
                        c.InputRange.mV);
            }
            return ophw;
        }


        /// <summary>
        /// Finds a peak detector for one gate, scanning the detectors in order. The first detector
        /// with no enabled gates is claimed, its reference is set and start is left unchanged. An
        /// earlier detector is reused if it already has the same reference, a free gate slot and an
        /// ending offset more than 2 samples before start; start is then made relative to that
        /// ending offset. Throws exAPI when no detector fits.
        /// </summary>
        private nsNorriRix.nsHardware.PeakDetectorSetup
            GetAvailablePeakDetector(
                ref int start,
                byte reference)
        {
            int NumberOfEnabledGates = 0;
            nsNorriRix.nsHardware.PeakDetectorSetup pds;
            nsNorriRix.nsHardware.eReference r;
            for (int i = 0; i < this.m_APHW.Processing.PeakDetectors.Length;
                i++)
            {

                pds =
                    this.m_APHW.Processing.PeakDetectors[i];
                NumberOfEnabledGates =
                    pds.NumberOfEnabledGates;
                // 0 maps to START and 1 to 4 map to FOLLOWER1 to FOLLOWER4; any other value also
                // maps to START.
                switch (reference)
                {
                    case 0:
                    default:
                        r =
                            nsNorriRix.nsHardware.eReference.START;
                        break;
                    case 1:
                        r =
                            nsNorriRix.nsHardware.eReference.FOLLOWER1;
                        break;
                    case 2:
                        r =
                            nsNorriRix.nsHardware.eReference.FOLLOWER2;
                        break;
                    case 3:
                        r =
                            nsNorriRix.nsHardware.eReference.FOLLOWER3;
                        break;
                    case 4:
                        r =
                            nsNorriRix.nsHardware.eReference.FOLLOWER4;
                        break;
                }
                if (NumberOfEnabledGates == 0)
                {
                    pds.Reference =
                        r;
                    return pds;
                }
                // Example: a START detector with EndingOffset 300 accepts a gate starting at 450,
                // because 302 < 450, and the gate's offset becomes 150. A gate at 301 does not
                // fit, and the scan moves on.
                if ((pds.Reference == r) &&
                    (pds.EndingOffset + 2 < start) &&
                    (NumberOfEnabledGates < pds.Gates.Length))
                {
                    start =
                        start - pds.EndingOffset;
                    return pds;
                }
            }
            throw new exAPI("Can't set up peak detectors");
        }

        /// <summary>
        /// This function performs operations to map the AL gates to
        /// peak detector configuration
        /// </summary>
        /// <returns></returns>
        protected virtual void SetupPeakDetectors()
        {
            // Rebuilds master with channel 0's start and length, then merges every channel's tree
            // into it. A channel whose merge throws is left out, and setup continues.
            this.master = new GateNode();
            this.master.Start = this.m_AP.ChanParams[0].GateTree.Start;
            this.master.Length = this.m_AP.ChanParams[0].GateTree.Length;
            // absoffset is the master start in samples, measured from the hardware acquisition
            // start; for example, 6 us at 100 MHz with AcqStart 500 gives 100. It shifts every
            // ABS-referenced follower and gate into acquisition-relative samples, so
            // m_APHW.AcqStart must already be set.
            int absoffset =
                        (int)((this.master.Start.us *
                        this.m_AP.SampleRate.MHz) -
                        this.m_APHW.AcqStart);
            
            for (int chan = 0;
                chan < this.m_AP.ChanParams.Length;
                chan++)
            {
                try
                {
                    this.m_AP.ChanParams[chan].GateTree.Merge(
                        this.master);
                }
                catch
                {
                }
            }

            // build followers
            nsNorriRix.nsHardware.FollowerSetup f;
            int ADJ;
            GateNode[] Followers =
                this.master.Followers;
            // Hardware follower slot i takes master.Followers[i]. Slots beyond the tree's
            // followers are disabled, and tree followers beyond the available slots are not
            // configured.
            for (int i = 0; i <
                this.m_APHW.Processing.Followers.Length; i++)
            {
                
                f =
                    this.m_APHW.Processing.Followers[i];
                if (i < Followers.Length)
                {
                    GateNode gn = Followers[i];
                    try
                    {
                        // A follower under "ABS" gets Reference 1 and the absoffset shift. One
                        // under another follower gets Reference 0 and an offset relative to that
                        // follower. Multi8FromHW checks this same value when deciding whether to
                        // add the preceding follower's TOF.
                        string p = this.master.Parent(Followers[i].ID);
                        if (p == "ABS")
                        {
                            ADJ = absoffset;
                            f.Reference = 1;
                        }
                        else
                        {
                            ADJ = 0;
                            f.Reference = 0;
                        }
                        
                        // Offset is in samples plus 1; for example, 2 us at 100 MHz under "ABS"
                        // with absoffset 100 gives 301.
                        f.Offset =
                            (int)(gn.Start.us *
                                this.m_AP.SampleRate.MHz) + ADJ + 1;
                        f.Length =
                            (int)(gn.Length.us *
                                this.m_AP.SampleRate.MHz);
                        // The threshold fraction is scaled to 16-bit signed full scale: 0.5 gives
                        // 16384 and -0.25 gives -8192.
                        f.Threshold =
                            (short)(gn.Threshold * 32768.0);
                        f.Channel =
                            (byte)gn.Channel;
                        f.AbsValue =
                            gn.RectifyPeakData;
                        f.Enable =
                            true;
                        // Rising edge mode selects a positive threshold crossing; any other mode
                        // selects a negative one.
                        f.PosThresCross =
                            (gn.Mode == eEdgeMode.Rising) ?
                            true : false;
                    }
                    catch
                    {
                    }
                }
                else
                {
                    f.Enable =
                        false;
                }
            }

           
            m_APHW.Processing.PeakDetectors.Initialize();
            

            nsNorriRix.nsHardware.PeakDetectorSetup pds;

            // Must scan all gates for possible negative pre-offset
            int NegOffset =
                0;
            // Looks at the leaf children of every follower. NegOffset ends at the most negative
            // start in samples, or stays 0 if no start is negative.
            for (int i = 0; i < Followers.Length; i++)
            {
                string par =
                    Followers[i].ID;
                GateNode[] gn = this.master.Gate(par).Children;
                for (int j = 0; j < gn.Length; j++)
                {
                    if (gn[j].Children.Length == 0)
                    {
                        int offset =
                            (int)(gn[j].Start.us *
                                this.m_AP.SampleRate.MHz);
                        if (offset < NegOffset)
                            NegOffset = offset;
                    }
                }
            }
            // Turned into a positive delay of 2 plus that depth. An earliest start of -10 samples
            // gives 12, and no negative start gives 2. Follower gate offsets below add this delay,
            // so a gate at -10 lands at 2.
            NegOffset = 2 - NegOffset;
            this.m_APHW.Processing.NegativeOffsetDelay = (short)NegOffset;
            // The limit is checked on the value already stored as a short.
            if (this.m_APHW.Processing.NegativeOffsetDelay > 8000)
            {
                throw new exAPI(
                    "Negative Offset Must be less than 8000 Samples");
            }
            try
            {
                GateNode[] abs =
                    this.master.Children;
                // Absolute gates: the non-special leaf children of master, each placed on a
                // START-referenced detector.
                for (int i = 0; i < abs.Length; i++)
                {
                    if (!IsSpecialGate(abs[i]) && (abs[i].Children.Length == 0))
                    {
                        // Shifted by absoffset and by the delay minus 2. With no negative starts
                        // (delay 2), the offset is absoffset plus the gate start in samples; for
                        // example, 1 us at 100 MHz with absoffset 100 gives 200, before
                        // GetAvailablePeakDetector may make it relative to an earlier gate.
                        int strt =
                            absoffset + (int)(abs[i].Start.us *
                                this.m_AP.SampleRate.MHz) + NegOffset - 2;
                        pds =
                            GetAvailablePeakDetector(ref strt, 0);
                        // The new gate goes at index NumberOfEnabledGates and is created first if
                        // that slot is still null.
                        int pno =
                            pds.NumberOfEnabledGates;
                        if (pds.Gates[pno] == null)
                            pds.Gates[pno] =
                                new nsNorriRix.nsHardware.GateSetup();
                        pds.Gates[pno].Offset =
                            strt;
                        pds.Gates[pno].Length =
                            (int)(abs[i].Length.us *
                                this.m_AP.SampleRate.MHz);
                        pds.Gates[pno].Threshold =
                            (short)(abs[i].Threshold * 32768.0);
                        pds.Gates[pno].GateName =
                            abs[i].ID;
                        pds.Gates[pno].Channel =
                            (byte)abs[i].Channel;
                        pds.Gates[pno].Enable =
                            true;
                        pds.Gates[pno].Absmode =
                            abs[i].RectifyPeakData;
                    }
                }
            }
            catch
            {
                // Any failure in this block, including one from GetAvailablePeakDetector, is
                // reported with this same exAPI message.
                throw new exAPI(
                    "Can't set up peak detectors");
            }

            for (int i = 0; i < Followers.Length; i++)
            {
                // A follower whose subtree cannot be read is skipped by this outer block, and the
                // remaining followers are still processed. A peak-detector allocation failure is
                // passed on as exAPI.

                try
                {
                    string par =
                        Followers[i].ID;
                    // Gates of follower i are placed on detectors with reference i + 1, with
                    // offsets counted from the follower plus the negative-offset delay.
                    GateNode[] gn = this.master.Gate(par).Children;
                    try
                    {
                        if (gn.Length > 0)
                        {
                            for (int j = 0; j < gn.Length; j++)
                            {
                                if (!IsSpecialGate(gn[j])
                                        && (gn[j].Children.Length == 0))
                                {
                                    // No absoffset is added here because the offset is relative to
                                    // the follower; for example, a gate at 0.5 us at 100 MHz with
                                    // delay 2 gives 52.
                                    int strt =
                                        (int)(gn[j].Start.us *
                                            this.m_AP.SampleRate.MHz) + NegOffset;
                                    pds =
                                        GetAvailablePeakDetector(
                                        ref strt, (byte)(i + 1));
                                    int pno =
                                        pds.NumberOfEnabledGates;
                                    if (pds.Gates[pno] == null)
                                        pds.Gates[pno] =
                                            new nsNorriRix.nsHardware.GateSetup();
                                    pds.Gates[pno].Offset =
                                        strt;
                                    pds.Gates[pno].Length =
                                        (int)(gn[j].Length.us *
                                            this.m_AP.SampleRate.MHz);
                                    pds.Gates[pno].Threshold =
                                        (short)(gn[j].Threshold * 32768.0);
                                    pds.Gates[pno].GateName =
                                        gn[j].ID;
                                    pds.Gates[pno].Channel =
                                        (byte)gn[j].Channel;
                                    pds.Gates[pno].Enable =
                                        true;
                                    pds.Gates[pno].Absmode =
                                        gn[j].RectifyPeakData;
                                }

                            }
                        }
                    }
                    catch
                    {
                        throw new exAPI(
                            "Can't set up peak detectors");
                    }
                }
                catch (exAPI)
                {
                    // An exAPI from detector allocation is passed on; any other exception skips
                    // only this follower.
                    throw;
                }
                catch
                { }
            }
            // Runs after all gates are placed, so AcqLength can be raised to cover the latest gate
            // end.
            this.ValidatePeakDetectors(this.m_APHW);
        }

        /// <summary>
        /// Finds the latest sample any enabled gate needs and raises AcqLength to it; AcqLength is
        /// never lowered.
        /// </summary>
        private void ValidatePeakDetectors(nsNorriRix.nsHardware.AcqParams_AL8XG ap)
        {
            nsNorriRix.nsHardware.PeakDetectorSetup[] pds =
                ap.Processing.PeakDetectors;
            nsNorriRix.nsHardware.FollowerSetup[] fs =
                ap.Processing.Followers;
            int Max =
                0;
            for (int i = 0; i < pds.Length; i++)
            {
                int fn =
                    -1;
                // fn maps FOLLOWER1 to FOLLOWER4 onto follower slots 0 to 3. Any other reference
                // leaves fn at -1, so no follower span is added.
                switch (pds[i].Reference)
                {
                    case
                        nsNorriRix.nsHardware.eReference.FOLLOWER1:
                        fn =
                            0;
                        break;
                    case
                        nsNorriRix.nsHardware.eReference.FOLLOWER2:
                        fn =
                            1;
                        break;
                    case
                        nsNorriRix.nsHardware.eReference.FOLLOWER3:
                        fn =
                            2;
                        break;
                    case
                        nsNorriRix.nsHardware.eReference.FOLLOWER4:
                        fn =
                            3;
                        break;
                }
                for (int j = 0; j <
                    pds[i].NumberOfEnabledGates; j++)
                {
                    // A gate ends at its offset plus its length, and a follower-referenced
                    // detector also adds that follower's offset and length. Example: a gate with
                    // offset 100 and length 50 on FOLLOWER2, whose slot has offset 200 and length
                    // 30, ends at 380.
                    int end =
                        pds[i].Gates[j].Length + pds[i].Gates[j].Offset;
                    if (fn >= 0)
                        end += fs[fn].Offset + fs[fn].Length;
                    if (end > Max)
                        Max = end;
                }
            }
            if (Max > ap.AcqLength)
                ap.AcqLength = Max;
        }

        /// <summary>
        /// This function resets the TDC for COMPUGATE type hardware
        /// </summary>
        public void EncTrigMultiShotStart()
        {
            this.board.EncTriggerScanLineStart();
        }
        /// <summary>
        /// This function returns the waveform length of a full waveform 
        /// download
        /// </summary>
        public int FullWFDownloadLength
        {
            get
            {
                // AcqLength of the current m_APHW. It includes any lengthening by
                // SetParamsFromGateTree and ValidatePeakDetectors and, after StartCollection,
                // reflects the set the board returned.
                return this.m_APHW.AcqLength;
            }
        }

        /// <summary>
        /// This fuction returns the counter counting triggers
        /// </summary>
        public uint TriggerCount
        {
            get
            {
                return this.board.hardware.FPGA.TRIGCNT;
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

        /// <summary>
        /// Rounds to the nearest integer and clamps to -128..127: 127.5 rounds to 128 and is
        /// clamped to 127, 2.5 rounds to 2, and -130.2 is clamped to -128.
        /// </summary>
        private sbyte RoundAndSaturateByte(double x)
        {
            sbyte y;
            // Round to integer using Banker's rounding (to nearest even)
            double r = Math.Round(x);
            if (r > 127)
            {
                y = 127;
            }
            else
            {
                if (r < -128)
                {
                    y = -128;
                }
                else
                {
                    y = (sbyte)r;
                }
            }
            return y;
        }

        /// <summary>
        /// Averages each channel's waveform over the multi-trigger group that starts at record
        /// start: MultiTriggerCount records, at least one, of the first one's kind (a full
        /// waveform is not averaged into gated ones). The group's first record takes the
        /// averaged waveforms and keeps its own marker, follower and gate results.
        /// </summary>
        private nsNorriRix.nsHardware.Result8MultiChannel AverageResult(
            nsNorriRix.nsHardware.Result8MultiChannel[] r, int start)
        {
            // Uses m_APHW's count, the same value the collectors used to request records, so r
            // must hold count records from start onward.
            int count = Math.Max(1, this.m_APHW.MultiTriggerCount);
            nsNorriRix.nsHardware.Result8MultiChannel ret = r[start];
            // A count of 1 returns the record as it is, with no rounding.
            if (count == 1)
                return ret;
            for (int c = 0; c < ret.Channel.Length; c++)
            {
                nsNorriRix.nsHardware.Result8 ch = ret.Channel[c];
                // Channel c's mean over the group. It must have at least as many entries as the
                // first record's waveform.
                double[] mean = RecordAverage.Mean(r, start, count, c, false);
                sbyte[] avg = new sbyte[ch.Waveform8.Length];
                // Each mean is divided by 256 and rounded back to signed 8 bits; for example,
                // 12800 gives 50 and -6400 gives -25.
                for (int i = 0; i < avg.Length; i++)
                    avg[i] = RoundAndSaturateByte(mean[i] / 256);    // the mean is on the 16-bit scale
                // Both waveform fields receive the same averaged array.
                ch.Waveform8 = avg;
                ch.Waveform = avg;
            }
            return ret;
        }

        /// <summary>
        /// The one averaged result of a synchronous collection's records.
        /// </summary>
        private nsNorriRix.nsHardware.Result8MultiChannel[] AverageResult(
            nsNorriRix.nsHardware.Result8MultiChannel[] r)
        {
            // Wraps the group starting at record 0 in a one-element array.
            return new nsNorriRix.nsHardware.Result8MultiChannel[] { AverageResult(r, 0) };
        }

        /// <summary>
        /// Causal FIR filter. Output k is the sum of h[j] times input k + j - (M - 1), with samples
        /// before the start taken as zero, then rounded and saturated to 8 bits. h[M - 1] weights
        /// the current sample and h[0] the oldest. With h = {0.5, 0.5}, input {10, 20, 30} gives
        /// {5, 15, 25}, and the output keeps the input's length.
        /// </summary>
        private sbyte[] ApplyFIRFilter8(sbyte[] wf, double[] h)
        {
            int M = h.Length;
            int N;
            N = wf.Length;
            sbyte[] wfOut = new sbyte[N];
            for (int k = 0; k < N; k++)
            {
                double sum = 0;
                for (int j = 0; j < M; j++)
                {
                    int tmpK = k + j - (M - 1);
                    if (tmpK >= 0)
                        sum += (wf[tmpK] * h[j]);
                }
                wfOut[k] = RoundAndSaturateByte(sum);
            }
            return wfOut;
        }

        /// <summary>
        /// Runs the software peak detector on channel 0 with SWGateTree. It builds a result whose
        /// channel 0 holds the processed waveform and one gate result per detector result; the
        /// other channels stay as constructed.
        /// </summary>
        private Result8MultiChannel SWPeakDetect(
            nsNorriRix.nsHardware.Result8MultiChannel rHW)
        {            
            PeakDetector8 pd =
                new PeakDetector8();

            // Waveform parameters come from m_AP, using channel 0's input range.
            PDWFParam p =
                new PDWFParam(
                    this.m_AP.SampleRate,
                    this.m_AP.ChanParams[0].InputRange,
                    this.m_AP.WaveformStart,
                    this.m_AP.AcqStart,
                    8);

            PDWaveForm w;
            // With ApplyWaveFormFIRFilter set, the samples are filtered with WaveFormFIRFilter
            // before detection, and the returned waveform is read back from the same PDWaveForm.
            if (m_AP.ApplyWaveFormFIRFilter)
                w = new PDWaveForm(
                    ApplyFIRFilter8(rHW.Channel[0].Waveform8, m_AP.WaveFormFIRFilter),
                    p);
            else
                 w = new PDWaveForm(
                    rHW.Channel[0].Waveform8,
                    p);
           
            
            // Parents and edge modes below are looked up by gate ID in m_AP's channel 0 tree, so
            // this tree must hold the same gate IDs.
            pd.GateTree = SWGateTree;
            pd.WaveFormToProcess =
                w;
            
            PeakDetectorResults[] res =
                pd.Results;
            Result8MultiChannel ret =
                new Result8MultiChannel(rHW.Channel.Length,
                this.m_AP, 0);
            ret.Channel[0].Waveform8 =
                w.wfDataByte;
            for (int i = 0; i < res.Length; i++)
            {

                // Created with "ABS" and then renamed to the result's gate ID.
                GateResultNode gn = new GateResultNode("ABS");
                gn.Name = res[i].GateID;
                gn.Length = res[i].Length;
                gn.Threshold = res[i].Thresh;
                // Start is reported 2 samples later, as gate starts under "ABS" are in the
                // hardware converters.
                gn.Start = res[i].Start + 2;
                GateNode sgn =
                    this.m_AP.ChanParams[0].GateTree.Gate(res[i].GateID);
                // A gate with children acts as a follower. Only its edge time and found flag are
                // kept, chosen by its edge mode, and the time is counted from the gate start
                // without the +2.
                if (sgn.Children.Length > 0)
                {
                    if (sgn.Mode == eEdgeMode.Rising)
                    {
                        gn.TRE = res[i].Start + res[i].TRE;
                        gn.REF = res[i].PosEdgeFound;
                    }
                    else
                    {
                        gn.TFE = res[i].Start + res[i].TFE;
                        gn.FEF = res[i].NegEdgeFound;
                    }
                }
                else
                {
                    // A leaf gate keeps its peak amplitudes, all found flags and all four times.
                    // Each time is counted from the gate start plus 2; for example, start 100 and
                    // TPP 15 give 117.
                    gn.PPA = res[i].PPA;
                    gn.PPF = res[i].PosPeakFound;
                    gn.NPA = res[i].NPA;
                    gn.NPF = res[i].NegPeakFound;
                    gn.REF = res[i].PosEdgeFound;
                    gn.FEF = res[i].NegEdgeFound;
                    gn.TFE = res[i].Start + res[i].TFE + 2;
                    gn.TNP = res[i].Start + res[i].TNP + 2;
                    gn.TPP = res[i].Start + res[i].TPP + 2;
                    gn.TRE = res[i].Start + res[i].TRE + 2;
                }
                // The result node is filed under the gate's parent in channel 0's tree.
                string par =
                    this.m_AP.ChanParams[0].GateTree.Parent(sgn.ID);
                ret.Channel[0].GateResultTree.Add(par, gn);
            }
            return ret;
        }


        /// <summary>
        /// This function returns the encoder counter
        /// </summary>
        public int EncCount
        {
            get
            {
                return board.EncCount;
            }
        }

        /// <summary>
        /// This function clears the encoder counter
        /// </summary>
        public void ClearEncCount()
        {
            board.ClearEncCount();
        }

        /// <summary>
        /// This function returns the number of acquired full waveforms
        /// </summary>
        public uint NumWFInMemory
        {
            get
            {
                return board.hardware.FPGA.NUMWF;
            }
        }


        /// <summary>
        /// This function collects data during Free Running Async Operation
        /// with Full Waveform Download, returns Result8ArrayMultiChannel
        /// </summary>
        /// <param name="triggerCount">
        /// Trigger Count between Full Waveform Transfers
        /// </param>
        /// <returns>
        /// Returns Array of Result8ArrayMultiChannel
        /// </returns>
        public Result8ArrayMultiChannel[] CollectFreeRunningArray(
            int triggerCount)
        {
            // Requests records the same way as CollectFreeRunning, but only the unaveraged case
            // with hardware results is supported.
            int mta = m_APHW.MultiTriggerCount;
            if (mta < 1)
                mta = 1;
            try
            {
                nsNorriRix.nsHardware.Result8MultiChannel[] resultsHW =
                    this.board.CollectFreeRunData(m_APHW, triggerCount * mta);
                // turn off special clear processing for multi-resulta
                this.m_APHW.EncTrigger.ClearCounters = false;

                Result8ArrayMultiChannel[] results;

                if (m_AP.MultiTriggerCount == 0 && !m_AP.DisableAveraging)
                {
                    results = new Result8ArrayMultiChannel[resultsHW.Length];
                    for (int i = 0; i < results.Length; i++)
                    {
                        results[i] =
                            Multi8ArrayFromHW(resultsHW[i]);
                    }
                }
                else
                {
                    // This ApplicationException is caught by the generic catch below and reaches
                    // the caller as exAPI with the same message.
                    throw new ApplicationException(
                            "MultiTriggerCount not supported in Array Mode");
                }
                return results;
            }
            catch (nsNorriRix.nsHardware.exDMATimeout ex)
            {
                this.Collecting = false;
                throw new exDMATimeout(ex.Message);
            }
            catch (Exception ex)
            {
                throw new exAPI(ex.Message);
            }
        }


        /// <summary>
        /// Hook for derived boards to return their own array result type.
        /// </summary>
        protected virtual Result8ArrayMultiChannel
            BuildArrayMultiChannelResult(
            nsNorriRix.nsHardware.Result8MultiChannel rHW, AcqParams_AL8XG ap)
        {
            return new Result8ArrayMultiChannel(rHW.Channel.Length,
                ap, 0);
        }

        /// <summary>
        /// this Function converts the Hardware Multi Channel Results to 
        /// Array form
        /// </summary>
        /// <param name="rHW">
        /// Hardware Result object
        /// </param>
        /// <returns>
        /// API Result object
        /// </returns>
        protected virtual Result8ArrayMultiChannel Multi8ArrayFromHW(
            nsNorriRix.nsHardware.Result8MultiChannel rHW)
        {
            // Same conversion as Multi8FromHW, but written into a flat GateResults array per
            // channel instead of a tree.
            Result8ArrayMultiChannel r = BuildArrayMultiChannelResult(
                rHW,
                m_AP);
            for (int i = 0; i < rHW.Channel.Length; i++)
            {
                nsNorriRix.nsHardware.AcqParams_AL8XG ap =
                    (nsNorriRix.nsHardware.AcqParams_AL8XG)
                    rHW.Channel[i].ap;

                r.Channel[i].Status =
                    rHW.Channel[i].Status;
                r.Channel[i].SetWaveform(
                    rHW.Channel[i].Waveform);
                nsNorriRix.nsHardware.AcqParams_AL8XG ap2 =
                    (nsNorriRix.nsHardware.AcqParams_AL8XG)
                    rHW.Channel[i].ap;
                nsNorriRix.nsHardware.ProcessingSetup ps =
                    ap2.Processing;
                // calculate number of gates
                int tGates = 0;
                // Counts the enabled followers assigned to this channel, the same ones the fill
                // loop below turns into entries.
                for (int j = 0; j < ps.Followers.Length; j++)
                {
                    if (ps.Followers[j].Enable && ps.Followers[j].Channel == i)
                        ++tGates;
                }
                tGates += rHW.Channel[i].Gates.Length;
                // The array is sized for this channel's enabled followers plus its hardware
                // gates. Entries are then filled in the same order as Multi8FromHW: followers
                // first, then gates.
                r.Channel[i].GateResults = new GateResult[tGates];

                int gCnt = 0;

                GateNode[] Followers =
                    master.Followers;
                for (int j = 0; j < ps.Followers.Length; j++)
                {
                    if (ps.Followers[j].Channel == i)
                    {
                        nsNorriRix.nsHardware.FollowerSetup fs =
                            ps.Followers[j];
                        if (fs.Enable)
                        {
                            // store results for follower
                            string idN =
                                Followers[j].ID;
                            string parN =
                                master.Parent(idN);
                            int ofsN = 0;
                            // determine if this follower is
                            // referenced to another
                            if (fs.Reference != 1)
                            {
                                // Get result TOF of referenced follower
                                ofsN =
                                    rHW.Channel[i].Followers[j - 1].TOF;
                            }
                            GateResult grnF =
                                new GateResult(idN);
                            // Same start rule as Multi8FromHW: the +1 of the setup is removed, and
                            // a follower under another follower adds the TOF of slot j - 1.
                            grnF.Start =
                                this.m_APHW.Processing.Followers[j].Offset +
                                    ofsN - 1;
                            grnF.Length =
                                this.m_APHW.Processing.Followers[j].Length;
                            grnF.Threshold =
                                this.m_APHW.Processing.Followers[j].Threshold;
                            grnF.Follower = true;
                            if (fs.PosThresCross)
                            {
                                grnF.TRE =
                                    rHW.Channel[i].Followers[j].TOF;
                                grnF.REF =
                                    rHW.Channel[i].Followers[j].Found;
                            }
                            else
                            {
                                grnF.TFE =
                                    rHW.Channel[i].Followers[j].TOF;
                                grnF.FEF =
                                    rHW.Channel[i].Followers[j].Found;
                            }

                            r.Channel[i].GateResults[gCnt] = grnF;
                            ++gCnt;

                        }
                    }
                }
                for (int j = 0; j < rHW.Channel[i].Gates.Length; j++)
                {
                    nsNorriRix.nsHardware.HWGateResult hwgr = rHW.Channel[i].Gates[j];
                    GateResult grn = new GateResult(
                        hwgr.Start,
                        hwgr.Length,
                        hwgr.Threshold,
                        hwgr.PPA,
                        hwgr.NPA,
                        hwgr.PPF,
                        hwgr.TOFPP,
                        hwgr.NPF,
                        hwgr.TOFNP,
                        hwgr.REF,
                        hwgr.TOFRE,
                        hwgr.FEF,
                        hwgr.TOFFE,
                        hwgr.Name,
                        hwgr.Enabled,
                        false);
                    string par = m_AP.ChanParams[i].GateTree.Parent(hwgr.Name);
                    // Gates under "ABS" move 2 samples later, as in the tree form.
                    if (par == "ABS")
                        grn.Start += 2;
                    r.Channel[i].GateResults[gCnt] = grn;
                    ++gCnt;

                }
            }
            return r;
        }

        public void IssueSoftwareTrigger()
        {
            board.IssueSoftwareTrigger();
        }

    }

}
