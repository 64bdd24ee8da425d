using System;
using System.Runtime.InteropServices;

namespace nsNorriRix.nsRALBETRA
{

	/// <summary>
	/// This class is an implementaion of the AL2-212 COM API.  Because .Net classes are not easily exposed to COM objects in the form
	/// of custom classes, each method in the API is delegated to a corresponding method of the underlying board object.  
	/// </summary>
	/// 
	[ClassInterface(ClassInterfaceType.AutoDual), GuidAttribute("35363BFC-0212-0002-B446-C74C03CF03D2")]
	public partial class AL212
	{
		//board object
		protected nsAPI.AL212 board;

		//settings holders:
		protected nsAPI.AcqParams_AL212 ap;//this holds the acq params for setup
		protected nsAPI.AcqParams_AL212 ap1;//this holds the acq params as sent to the board, equals ap for non-freerun
        protected nsAPI.Result16 mResults; // this holds results from a film type scan.  It is the only way to get results out of the board.
        protected bool mIsCollecting = false;
        protected System.Collections.ArrayList FreeRunResults = new System.Collections.ArrayList(); // this holds results from encoder trigger or free running result collections.

		/// <summary>
		/// void constructor.
		/// </summary>
		public AL212() 
		{
		}


		//--------------------------------setup methods------------------------------

		/// <summary>
		/// gets DC offset for specified channel.
		/// </summary>
		/// <param name="chan"></param>
		/// <returns></returns>
		public short GetOffset(int chan)
		{
			// Depends on Initialize having created ap. Channel indexes are used unchecked against
			// the array length.
			nsAPI.ChanParams_AL212[] cps = (nsAPI.ChanParams_AL212[])ap.ChanParams;
			return  cps[chan].InputOffset;
		}

		/// <summary>
		/// Sets the DC offset of the specified channel.  The DC offset is a -512 to 511 DC offset 
		/// added to the input signal to center the value on even if the signal is below the offset to 
		/// prevent clipping of clipped signals.   For example, if the offset is set to -200 and the 
		/// input is a sine wave from -100 to 100 mV, the signal will be centered at -300 mV to allow for
		/// finer resolution of the wave shape by preventing clipping.
		/// </summary>
		/// <param name="chan">channel to be affected</param>
		/// <param name="offset">integer by which to offset the input signal.</param>
		public void SetOffset(int chan, short offset)
		{
			nsAPI.ChanParams_AL212[] cps = (nsAPI.ChanParams_AL212[])ap.ChanParams;
			cps[chan].InputOffset = offset;
		}

		/// <summary>
		/// Sets mode of encoder’s double bit DigitalIO line, 0=input, 1= output.  Encoder output writes depend on callimg ClearEncCountersNow.
		/// </summary>
		/// <param name="Port0">Direction setting for line 0.</param>
		/// <param name="Port1">Direction setting for line 1.</param>
		public void SetIODirection(bool Port0, bool Port1)
		{
			this.ap.EncTrigger.DigitalIO_Dir0 = Port0;
			this.ap.EncTrigger.DigitalIO_Dir1 = Port1;
		}

		/// <summary>
		/// Writes value short (0-3) to encoder’s DigitalIO line
		/// </summary>
		/// <param name="data"></param>
		public void SetIOData(int data)
		{
			this.ap.EncTrigger.DigitalIO = (short)data;
		}

		/// <summary>
		/// Reads data from encoder’s DigitalIO line
		/// </summary>
		/// <returns></returns>
		public int GetIOData()
		{
			return this.board.EncData;
		}

		/// <summary>
		/// Sets source of trigger for collect methods.  Typically Internal Software, or External for front panel trigger BNC, or encoder triggers (6 types).  Encoder trigger supports up to 4 positions, up to 10 gates, and 2 wavefrom ranges.
		/// </summary>
		/// <param name="src">eTriggerSource enumerated variable.</param>
		public void SetTriggerSource(eTriggerSource src) 
		{ 
			// The two enums number ManualSoftware differently, so the value goes by its name.
			nsAPI.AcqParams.eTriggerMode tm = new nsAPI.AcqParams.eTriggerMode();
			tm = (nsAPI.AcqParams.eTriggerMode)Enum.Parse(typeof(nsAPI.AcqParams.eTriggerMode), src.ToString());
			ap.TriggerMode = tm;
		}

		/// <summary>
		/// Gets the current trigger source controlling when collect returns.
		/// </summary>
		/// <returns></returns>
		public eTriggerSource GetTriggerSource()
		{
			return (eTriggerSource)Enum.Parse(typeof(eTriggerSource), ap.TriggerMode.ToString());
		}

		/// <summary>
		/// Sets polarity of external trigger raising (0) or falling (255) 
		/// </summary>
		/// <param name="polarity">0=raising, 255=falling</param>
		public void SetTriggerPolarity(byte polarity) 
		{ 
			ap.TriggerPol = polarity;
		}

		/// <summary>
		/// Gets the polarity of the currently selected external trigger.
		/// </summary>
		/// <returns></returns>
		public byte GetTriggerPolarity() 
		{ 
			return ap.TriggerPol;
		}

		/// <summary>
		/// Returns sampling rate in units of eFrequencyUnits, presently 4 only 20 f multiples of 10, time resolution in ns (100 ps resolution not supported).
		/// </summary>
		/// <param name="u"></param>
		/// <returns></returns>
		public double GetSamplingRate(eFrequencyUnits u) 
		{
			// Any unit not listed falls back to MHz, both when reading and when setting.
			eFrequencyUnits fu = u;
			double result=0;
			switch(fu)
			{
				case eFrequencyUnits.GHz:
					result = ap.SampleRate.GHz;
					break;
				case eFrequencyUnits.MHz:
					result = ap.SampleRate.MHz;
					break;
				case eFrequencyUnits.KHz:
					result = ap.SampleRate.KHz;
					break;
				case eFrequencyUnits.Hz:
					result = ap.SampleRate.Hz;
					break;
				default:
					result =  ap.SampleRate.MHz;
					break;
			}
			return result;
		}

		/// <summary>
		/// sets the samping rate in eFrequency units for the given unit, in ns units (10 or 100).
		/// </summary>
		/// <param name="u">unit</param>
		/// <param name="rate">value</param>
		public void SetSamplingRate(eFrequencyUnits u, double rate) 
		{
			eFrequencyUnits fu = u;
			switch(fu)
			{
				case eFrequencyUnits.GHz:
					ap.SampleRate.GHz = rate;
					break;
				case eFrequencyUnits.MHz:
					ap.SampleRate.MHz = rate;
					break;
				case eFrequencyUnits.KHz:
					ap.SampleRate.KHz = rate;
					break;
				case eFrequencyUnits.Hz:
					ap.SampleRate.Hz = rate;
					break;
				default:
					ap.SampleRate.MHz = rate;
					break;
			}
		}

		/// <summary>
		/// initializes board object to first board 1.
		/// </summary>
		/// <returns>nonfunctional result</returns>
		public short Initialize()
		{
		    try
		    {
				board = new nsAPI.AL212();
                ap = new nsAPI.AcqParams_AL212();
                ap1 = new nsAPI.AcqParams_AL212();
		        return 1;
		    }
		    catch (Exception ex)
		    {
		        // Only the message is carried over to the COM caller; the original exception type
		        // and stack are lost.
		        throw new SystemException(ex.Message);
		    }
		}


		/// <summary>
		/// initializes board object to specified board 1, 2 or 3.
		/// </summary>
		/// <param name="boardnumber"></param>
		/// <returns></returns>
		public short InitializewBrdNum(int boardnumber)
		{
		    try
		    {
				board = new nsAPI.AL212(boardnumber);
                ap = new nsAPI.AcqParams_AL212();
                ap1 = new nsAPI.AcqParams_AL212();
		        return 1;
		    }
		    catch (Exception ex)
		    {
		        throw new SystemException(ex.Message);
		    }
		}

		//------Identification methods
		/// <summary>
		/// gets the board type "AL2-212"
		/// </summary>
		public string BoardType
		{
			get
			{
				return board.BoardType;
			}
		}

		/// <summary>
		/// Gets Serial Number for the board.
		/// </summary>
		public string SerialNumber
		{
			get
			{
				return board.SerialNumber.ToString ();
			}
		}

		/// <summary>
		/// Gets the OEM Number for this board
		/// </summary>
		public int OEMNumber
		{
			get
			{
				return board.OEMNumber;
			}
		}

		/// <summary>
		/// gets the vendor ID of the PLX-9080
		/// </summary>
		public int subVendorID
		{
			get
			{
				return board.subVendorID;
			}
		}

		/// <summary>
		/// gets the system ID of the PCI-9080
		/// </summary>
		public int subSystemID
		{
			get
			{
				return board.subSystemID;
			}
		}

        /// <summary>
        /// Gets the diagnostic report of the found board
        /// </summary>
        public string Diagnostics
        {
            get
            {
                return board.Diagnostics;
            }
        }

        //------------Averaging properties and methods
		/// <summary>
		/// Sets the number of waveforms averaged at each call to CollectWaveform.
		/// </summary>
		/// <param name="mtct">value 0 to 255</param>
		public void SetMultiTriggerCount(int mtct) 
		{
		    ap.MultiTriggerCount = mtct;
		}

		/// <summary>
		/// Gets the number of waveforms averaged at each call to CollectWaveform
		/// </summary>
		/// <returns></returns>
		public int GetMultiTriggerCount()
		{
			return this.ap.MultiTriggerCount;
		}

		/// <summary>
		/// Gets the delay between averaged waveforms as a function of time in us.
		/// </summary>
		/// <returns></returns>
		public double GetMultiTriggerHoldoff()
		{
			return ap.MultiTriggerHoldoff.us;
		}

		/// <summary>
		/// outputs an unprocessed waveform buffer
		/// </summary>
		/// <returns>opaque object short[]</returns>
		public object CollectWaveformBuffer(int chan)
		{
            // A call made while a collection is in progress returns an empty array instead of
            // starting a second board access.
            if (mIsCollecting)
                return new short[0];
			try
			{
                mIsCollecting = true;
                nsAPI.ChanParams_AL212[] cps = (nsAPI.ChanParams_AL212[])ap.ChanParams;
				// The AD offset is always reset on channel 0 before a synchronous collect,
				// whatever channel is passed in.
				cps[0].ADOffset=0;
				nsAPI.Result16 r = (nsAPI.Result16)board.Collect_Sync(ap);
				// The last result is kept in mResults so that the gate result methods can read it
				// afterwards.
				mResults = r;
				short[] wfm = new short[r.Waveform.Length];
				for (int i=0;i<r.Waveform.Length;i++) 
				{ 
					wfm[i]=r[i]; 
				}
                // The busy flag is cleared on both the success path and the failure path, so a
                // failed collect does not block later calls.
                mIsCollecting = false;
				return (wfm);
			}
			catch (Exception ex)
			{
                mIsCollecting = false;
				throw new SystemException (ex.Message);
			}
		}

		/// <summary>
		/// outputs an array list of flags and times for the specified gate for AL2-212
		/// </summary>
		/// <param name="GateID">gate ID to lookup</param>
		/// <returns>opaque object System.Collections.ArrayList</returns>
		public System.Collections.ArrayList GetGateResults(string GateID, int chan)
		{
		    try
		    {
				// List order is fixed and callers index it by position: PPF, PP, TPP, TRE, NPF,
				// NP, TNP, TFE, REF, FEF, absolute start in us. All times are measured from the
				// acquisition start.
				System.Collections.ArrayList result = new System.Collections.ArrayList();
				result.Add(mResults.PPF(GateID));
				result.Add(mResults.PP_Short(GateID));
				result.Add(mResults.TPP_Time(GateID, nsAPI.ResultBase.eTimeReference.Absolute).us);
				result.Add(mResults.TRE_Time(GateID, nsAPI.ResultBase.eTimeReference.Absolute).us);
				result.Add(mResults.NPF(GateID));
				result.Add(mResults.NP_Short(GateID));
				result.Add(mResults.TNP_Time(GateID, nsAPI.ResultBase.eTimeReference.Absolute).us);
				result.Add(mResults.TFE_Time(GateID, nsAPI.ResultBase.eTimeReference.Absolute).us);
				result.Add(mResults.REF(GateID));
				result.Add(mResults.FEF(GateID));
				// The start in samples divided by the rate in MHz gives microseconds. For example,
				// 500 samples at 100 MHz is 5 us.
				result.Add(mResults.Start_Samples(GateID, nsAPI.ResultBase.eTimeReference.Absolute) / mResults.ap.SampleRate.MHz);
				if ((GateID.IndexOf("SF") >= 0) )//handle floating gates follower gates as special case.
				{
					result[0] = result[8];
					result[2] = result[3];
				}
				return result;
		    }
		    catch
		    {
		        throw new SystemException("Results for " + GateID + " not available");
		    }
		}

		/// <summary>
		/// outputs the flags and times for the specified gate for AL2-212
		/// </summary>
		/// <param name="GateID">gate ID to lookup</param>
		/// <returns>GateResults</returns>
		public GateResults GetGateResults1(string GateID, int chan)
		{
			try
			{
				GateResults gr = new GateResults();
				gr.PPF = mResults.PPF(GateID);
				gr.PP = mResults.PP_Short(GateID);
				// Unlike GetGateResults, the times here are measured from the gate start. Only
				// AbsStart is measured from the acquisition start.
				gr.TPP = mResults.TPP_Time(GateID, nsAPI.ResultBase.eTimeReference.FromGateStart).us;
				gr.TRE = mResults.TRE_Time(GateID, nsAPI.ResultBase.eTimeReference.FromGateStart).us;
				gr.NPF = mResults.NPF(GateID);
				gr.NP = mResults.NP_Short(GateID);
				gr.TNP = mResults.TNP_Time(GateID, nsAPI.ResultBase.eTimeReference.FromGateStart).us;
				gr.TFE = mResults.TFE_Time(GateID, nsAPI.ResultBase.eTimeReference.FromGateStart).us;
				gr.REF = mResults.REF(GateID);
				gr.FEF = mResults.FEF(GateID);
				gr.AbsStart = mResults.Start_Samples(GateID, nsAPI.ResultBase.eTimeReference.Absolute) / mResults.ap.SampleRate.MHz;
				return gr;
			}
			catch
			{
				throw new SystemException("Results for " + GateID + " not available");
			}
		}

		//------------waveform properties and methods----------------

		/// <summary>
		/// gets the input range of the specified channel
		/// </summary>
		/// <param name="chan">channel for which to report</param>
		/// <param name="u">unit wanted</param>
		/// <returns>scalar value in requested units</returns>
		public double GetInputRange(short chan, eVoltageUnits u) 
		{
			eVoltageUnits vu = u;
			switch(vu)
			{
				case eVoltageUnits.uV:
					return ap.ChanParams[chan].InputRange.uV;
				case eVoltageUnits.mV:
					return ap.ChanParams[chan].InputRange.mV;
				default:
					return ap.ChanParams[chan].InputRange.V;
			}
		}

		/// <summary>
		/// sets the input range of the specified channel
		/// </summary>
		/// <param name="chan">channel for which to set</param>
		/// <param name="u">unit of value supplied</param>
		/// <param name="v">value for which to set channel</param>
		public void SetInputRange(short chan, eVoltageUnits u, double v) 
		{ 
			nsAPI.Voltage vltg = new nsAPI.Voltage();
			eVoltageUnits vu = u;
			switch(vu)
			{
				case eVoltageUnits.uV:
					vltg.uV = v;
					break;
				case eVoltageUnits.mV:
					vltg.mV = v;
					break;
				default:
					vltg.V = v;
					break;
			}
			ap.ChanParams[chan].InputRange = vltg;
		}

		/// <summary>
		/// Adds a gate to the gate tree for triggering and measuring. 
		/// </summary>
		/// <param name="ID">gate ID for recall in GetGateResults</param>
		/// <param name="start">start position of gate in us</param>
		/// <param name="length">length of gate in us</param>
		/// <param name="threshold">threshold for waveform in volts</param>
		/// <param name="follows">gate ID for gate to follow</param>
		/// <param name="chan">channel to be set</param>
		public void AddGate(string ID, double start, double length, double threshold, string follows, int chan) 
		{
			nsAPI.Time st = new nsAPI.Time(start), len = new nsAPI.Time(length);
			// The single bar evaluates both sides. A gate named "ABS", or the first gate on a
			// channel, replaces the whole tree and discards any gates already added.
			if (ap.ChanParams[chan].GateTree== null | ID == ("ABS") )
			{
                ap.ChanParams[chan].GateTree = new nsAPI.GateNode(ID, ID, st, len, threshold, chan);
			}
			else
			{
			    nsAPI.eEdgeMode em = new nsAPI.eEdgeMode();
			    // The falling-edge mode is chosen only for a negative threshold when the board is
			    // not in rising-edge mode. In every other case the default edge mode is used.
			    if ((!board.RisingEdgeMode) & (threshold < 0.0))
			    {
			        em = nsAPI.eEdgeMode.Falling;
			    }
				ap.ChanParams[chan].GateTree.Add(ID, ID, st, len, threshold, em, follows, chan);
			}
			// When averaging, the board gets channel 0's tree after every add, whichever channel
			// was changed.
			if (ap.MultiTriggerCount > 0)
				board.SetSWGateTree(ap.ChanParams[0].GateTree);
		}


		//-------(FreeRunning or Averaging) And EncoderTrigger collection methods
		/// <summary>
		/// gets array doubles for all results stored using collection methods for the spefied gate and channel.  Types are eTimeFlags, TPP, TRE, TNP, TFE.
		/// </summary>
		/// <param name="gateID">gate for which to return times.</param>
		/// <param name="type">an element of enum eResultType specifyingresult desired</param>
		/// <param name="chan">channel on which to return times</param>
		/// <returns></returns>
		public object GetTimeResults(string gateID, eResultType type, int chan)
		{
			// The arrays are sized to the stored result count, so they are empty when nothing has
			// been collected. Any failed lookup turns into a single general error.
			double[] results = new double[this.FreeRunResults.Count];
			try
			{
				for (int i=0;i<this.FreeRunResults.Count;i++)
				{
					nsAPI.Result16 r = (nsAPI.Result16)this.FreeRunResults[i];
					if (type == eResultType.TPP)
					{
						results[i] = r.TPP_Time(gateID, nsAPI.ResultBase.eTimeReference.Absolute).us;
					}
					else if (type == eResultType.TRE)
					{
						results[i] = r.TRE_Time(gateID, nsAPI.ResultBase.eTimeReference.Absolute).us;
					}
					// This test is a separate if, not an else-if, so the TNP and TFE branches are
					// checked again after TPP or TRE has been set.
					if (type == eResultType.TNP)
					{
						results[i] = r.TNP_Time(gateID, nsAPI.ResultBase.eTimeReference.Absolute).us;
					}
					else if (type == eResultType.TFE)
					{
						results[i] = r.TFE_Time(gateID, nsAPI.ResultBase.eTimeReference.Absolute).us;
					}
				}
			}
			catch
			{
				throw new SystemException("requested data not available");
			}
			return results;
		}

		/// <summary>
		/// gets array doubles for all results stored using collection methods for the spefied gate and channel. Types are PP or NP.  Flags and times not available.
		/// </summary>
		/// <param name="gateID">gate for which to return times.</param>
		/// <param name="type">an element of enum eResultType specifyingresult desired</param>
		/// <param name="chan">channel on which to return times</param>
		/// <returns></returns>
		public object GetPeakResults(string gateID, eResultType type, int chan)
		{
			short[] results = new short[this.FreeRunResults.Count];
			try
			{
				for (int i=0;i<this.FreeRunResults.Count;i++)
				{
					nsAPI.Result16 r = (nsAPI.Result16)this.FreeRunResults[i];
					if (type == eResultType.PP)
					{
						results[i] = r.PP_Short(gateID);
					}
					else if (type == eResultType.NP)
					{
						results[i] = r.NP_Short(gateID);
					}
				}
			}
			catch
			{
				throw new SystemException("requested data not available");
			}
			return results;
		}

		/// <summary>
		/// gets array doubles for all results stored using collection methods for the spefied gate and channel. Types are PPF, REF, FEF, NPF.
		/// </summary>
		/// <param name="gateID">gate for which to return times.</param>
		/// <param name="type">an element of enum eResultType specifyingresult desired</param>
		/// <param name="chan">channel on which to return times</param>
		/// <returns></returns>
		public object GetResultFlags(string gateID, eResultType type, int chan)
		{
			bool[] results = new bool[this.FreeRunResults.Count];
			try
			{
				for (int i=0;i<this.FreeRunResults.Count;i++)
				{
					nsAPI.Result16 r = (nsAPI.Result16)this.FreeRunResults[i];
					if (type == eResultType.PPF)
					{
						results[i] = r.PPF(gateID);
					}
					else if (type == eResultType.NPF)
					{
						results[i] = r.NPF(gateID);
					}
					else if (type == eResultType.REF)
					{
						results[i] = r.REF(gateID);
					}
					else if (type == eResultType.FEF)
					{
						results[i] = r.FEF(gateID);
					}
				}
			}
			catch
			{
				throw new SystemException("requested data not available");
			}
			return results;
		}

		/// <summary>
		/// sets up and starts asynchromous collection for encoder trigger or free running (averaging available for fixed time as well).
		/// </summary>
		public void StartCollection(int trigsBetweenWFs) 
		{ 
			// ap1 is a clone of ap, so the gate shifts made below change only the copy sent to the
			// board. The caller's setup in ap is left as entered, and a later StartCollection
			// starts again from the unshifted gates.
			this.ap1 = (nsAPI.AcqParams_AL212)this.ap.Clone();
			for (int i=0;i<this.ap1.ChanParams.Length;i++)
			{
				if (ap1.ChanParams[i].GateTree != null)
				{
					this.AdjustGatesForFreeRunning(ap1.ChanParams[i].GateTree);
					if (ap1.MultiTriggerCount > 0)
						this.AdjustGateTreeForAveraging(ap1.ChanParams[i].GateTree);
					SetupWFGate(ap1.ChanParams[i].GateTree);
				}
			}
			board.StartCollection(this.ap1, trigsBetweenWFs);
			// ClearCounters is cleared on ap1 and ap after the board has been started with it, so
			// the clear request reaches the board once.
			this.ap1.EncTrigger.ClearCounters=false;//clear counters is only on for start
			this.ap.EncTrigger.ClearCounters=false;

			//NOTE: In encoder triggering the board needs to see a read of register 6C first then to automatically
			//NOTE: perform the next read, so do not read between StartCollection and the first CollectFreeRunning.
		}

		/// <summary>
		/// Widens the top gate so that it also covers its children when averaging is on. If the
		/// tree starts before the gate, the gate start is moved back by the difference. The length
		/// is then stretched to reach whichever is later, the tree end or the gate's own end, and
		/// the children are shifted forward by the same offset so that their absolute positions
		/// stay the same. Example: start 10 us, tree start 8 us, length 5 us, tree end 20 us gives
		/// offset 2 us, new start 8 us and length 12 us. The return value is that offset in
		/// samples; at 100 MHz the 2 us becomes 200.
		/// </summary>
		private int AdjustGateTreeForAveraging(nsAPI.GateNode gn)
		{
			double offset=0;
			// The MultiTriggerCount test reads ap, not the ap1 copy being adjusted. The two only
			// hold the same value because ap1 has just been cloned from ap.
			if (ap.MultiTriggerCount > 0)
			{
				if (gn.TreeStart.us < gn.Start.us)
				{
					offset = gn.Start.us - gn.TreeStart.us;
				}
				double totend = gn.TreeEnd.us;
				double wend = gn.Start.us + gn.Length.us;

				//adjust the gate
				gn.Start.us -= offset;//backup the overall start by the offset
				if ( totend > wend)//end has moved with children, so set end
					gn.Length.us = totend - gn.Start.us;
				else
					gn.Length.us = wend - gn.Start.us;
				//done
				foreach (nsAPI.GateNode gn1 in gn.Children)
				{
					gn1.Start.us += offset;
				}
			}
			// Casting to int truncates toward zero, so a fractional sample is dropped.
			return ((int)(offset * this.ap.SampleRate.MHz));
		}

		/// <summary>
		/// stops collection for encoder trigger or free running collections.
		/// </summary>
		public void StopCollection() 
		{ 
			board.StopCollection();
			System.Collections.ArrayList tResults = new System.Collections.ArrayList();
		}

		/// <summary>
		/// collects specified number of waveforms in free running mode, returns number collected, results can be analyzed by gate.
		/// </summary>
		/// <param name="triggerCount">number of triggers to collect</param>
		public int CollectFreeRunning(int triggerCount, int chan) 
		{ 
			try
			{
				// Results are appended to those already held; only ClearResults empties the list.
				// A call that returns no results leaves mResults as it was.
				nsAPI.ResultBase[] results = board.CollectFreeRunning(triggerCount);
				for (int i=0;i<results.Length;i++)
					this.FreeRunResults.Add(results[i]);
				// mResults becomes the newest result, so the single-gate result methods report the
				// last trigger of this batch.
				if (results.Length > 0)
					mResults = (nsAPI.Result16)results[results.Length -1];
				return (results.Length);
			}
			catch (Exception ex)
			{
				throw new SystemException (ex.Message);
			}
		}

        /// <summary>
        /// get last waveform
        /// </summary>
        /// <returns></returns>
        public object GetLastWaveform(int chan)
        {
            for (int i = this.FreeRunResults.Count - 1; i >= 0; i--)
            {
                nsAPI.Result16 r = (nsAPI.Result16)this.FreeRunResults[i];
                // Searches from the newest result backwards and returns the first one holding at
                // least a full download length. Shorter, gated-only results are skipped. If none
                // is long enough, an exception is thrown.
                if (r.Waveform.Length >= board.FullWFDownloadLength)
                {
                    short[] wfm = new short[r.Waveform.Length];
                    for (int ii = 0; ii < r.Waveform.Length; ii++)
                    {
                        wfm[ii] = r[ii];
                    }
                    return wfm;
                }
            }
            throw new SystemException("requested waveform not available");
        }

		/// <summary>
		/// gets an result waveform stored using CollectFreeRunning.  The start and end are from gates on waveform or equivalent on encoder
		/// </summary>
		/// <param name="index">numbered result from last collection in this zero based array</param>
		/// <returns>opaque object short[]</returns>
		public object GetFreeRunningWaveform(int index, int chan) 
		{
			try
			{
				nsAPI.Result16 r = (nsAPI.Result16)this.FreeRunResults[index];
			    int start = 0;
			    // The WF gate's position is measured from its parent's edge only when it does not
			    // hang off ABS. The sample where that edge fell is taken from rising or falling
			    // edge times, depending on the board's edge mode.
			    if (ap1.ChanParams[chan].GateTree.Parent("WF") !="ABS")

				{
					string parent = ap1.ChanParams[chan].GateTree.Parent("WF");
					int s;
					if (RisingEdgeMode)
						s = r.TRE_Samples(parent, nsAPI.ResultBase.eTimeReference.Absolute);
					else
						s = r.TFE_Samples(parent, nsAPI.ResultBase.eTimeReference.Absolute);
					start = (int)(ap.ChanParams[chan].GateTree.Gate("WF").Start.us * ap1.SampleRate.MHz) + s;
				}
				// A waveform shorter than the full tree length means the board returned a partial
				// record. The start index is then moved by the distance from the acquisition start
				// to the tree start, converted to samples.
				if (r.Waveform.Length != (int)(ap1.ChanParams[chan].GateTree.Length.us * ap1.SampleRate.MHz))
				{
					//partial waveform, need to add times before and adjust indexes.
					start += (int)((ap1.ChanParams[chan].GateTree.Start.us - ap1.AcqStart.us) * ap1.SampleRate.MHz);
				}
				int length = (int)(ap1.ChanParams[chan].GateTree.Length.us * ap1.SampleRate.MHz);
				short[] wf = new short[length];
				for (int i=0;i<length;i++)
				{
					// Indexes that fall outside the stored waveform leave zeros in the output, so
					// the returned array always has the full tree length.
					if ((i+start) >= 0 & (i+start) < r.Waveform.Length)
						wf[i] = r[i+start];
				}
				return wf;
			}
			catch 
			{
				throw new SystemException("requested waveform data not available");
			}
		}

		//------free running or averaging and encoder trigger control and property methods.
		/// <summary>
		/// gets the start position of the result stored in the result object, in us
		/// </summary>
		/// <param name="chan"> channel for which to report</param>
		/// <returns>double</returns>
		public double AcquisitionStart(int chan)
		{
			return mResults.ap.AcqStart.us;
		}

		/// <summary>
		/// gets the coupling setting, impedance 1 Meg or 50 ohms
		/// </summary>
		/// <param name="chan">channel for which to report</param>
		/// <returns>bool false=1meg, true = 50 ohm</returns>
		public bool GetTerm50ohm(int chan)
		{
            nsAPI.ChanParams_AL212 cp = (nsAPI.ChanParams_AL212)ap.ChanParams[chan];
			return cp.Term50Ohm;
		}

		/// <summary>
		/// sets the impedance for the specified channel false=1meg, true=50 ohm
		/// </summary>
		/// <param name="chan">channel to set</param>
		/// <param name="term">bool ture = 50ohm, false=1meg</param>
		public void SetTerm50ohm(int chan,  bool term)
		{
            nsAPI.ChanParams_AL212 cp = (nsAPI.ChanParams_AL212)ap.ChanParams[chan];
			cp.Term50Ohm=term;
		}

		/// <summary>
		/// gets the coupling setting for specified channel
		/// </summary>
		/// <param name="chan">channel to report</param>
		/// <returns>bool false=DC, true=AC</returns>
		public bool GetACCoupling(int chan)
		{
            nsAPI.ChanParams_AL212 cp = (nsAPI.ChanParams_AL212)ap.ChanParams[chan];
			return cp.ACCoupled;
		}

		/// <summary>
		/// sets the coupling for the specified channel
		/// </summary>
		/// <param name="chan">channel to set</param>
		/// <param name="AC">bool false=DC, true=AC</param>
		public void SetACCoupling(int chan, bool AC)
		{
            nsAPI.ChanParams_AL212 cp = (nsAPI.ChanParams_AL212)ap.ChanParams[chan];
			cp.ACCoupled=AC;
		}

		/// <summary>
		/// gets/sets the value for the lower limit of the position range for triggering
		/// </summary>
		public int EncTriggerLowerLimit
		{
			get
			{
				return this.ap.EncTrigger.LowerLimitPosition;
			}
			set
			{
				ap.EncTrigger.LowerLimitPosition = value;
			}
		}

		/// <summary>
		/// gets/sets the position for the upper limit of the position range for triggering
		/// </summary>
		public int EncTriggerUpperLimit
		{
			get
			{
				return this.ap.EncTrigger.UpperLimitPosition;
			}
			set
			{
				this.ap.EncTrigger.UpperLimitPosition = value;
			}
		}

		/// <summary>
		/// gets/sets the mode of the position range for triggering, eEncoderMode see manual for description
		/// </summary>
		public eEncoderMode EncTriggerMode
		{
			get
			{
				return (eEncoderMode)this.ap.EncTrigger.Mode;
			}
			set
			{
				this.ap.EncTrigger.Mode = (nsAPI.EncTrigger.eEncoderMode)value;
			}
		}

		/// <summary>
		/// gets/sets the encder trigger increment
		/// </summary>
		public Int16 EncTriggerIncrement
		{
			get
			{
				return this.ap.EncTrigger.Increment;
			}
			set
			{
				this.ap.EncTrigger.Increment = value;
			}
		}

		public byte EncTriggerSelect
		{
			get
			{
				return ap.EncTrigger.Select;
			}
			set
			{
				ap.EncTrigger.Select = value;
			}
		}

		/// <summary>
		/// when this method is called the next two position reads will be ignored by board
		/// </summary>
		public void EncTriggerScanLineStart()
		{
            board.EncTrigMultiShotStart();
		}
        
		/// <summary>
		/// sets the current encoder position to zero.
		/// </summary>
		public void EncClearCounters()
		{
			this.ap.EncTrigger.ClearCounters = true;
		}

        public void ClearResults()
        {
            this.FreeRunResults.Clear();
        }
        
		/// <summary>
		/// gets the count of results in the last collection.
		/// </summary>
		public int ResultCount
		{
			get
			{
				return this.FreeRunResults.Count;
			}
		}

        public bool RisingEdgeMode
        {
            get
            {
                return this.board.RisingEdgeMode;
            }
            set
            {
                this.board.RisingEdgeMode = value;
            }
        }

		public void SetTGCProfile(eVoltageUnits vUnit, ref double[] gains, int chan)//should be double[]
		{
				// Replaces the whole profile with one entry per gain, in the caller's order. An
				// empty array gives an empty profile, the same state SetTGCOff sets.
				ap.ChanParams[chan].TGC.GainProfile = new nsAPI.Voltage[gains.Length];
				for(int i=0; i<gains.Length; i++)
				{
					eVoltageUnits vu = vUnit;
					// Units other than mV, uV or V leave that entry at its default value.
					switch(vu)
					{
						case eVoltageUnits.mV:
							this.ap.ChanParams[chan].TGC.GainProfile[i].mV = gains[i];
							break;
						case eVoltageUnits.uV:
							this.ap.ChanParams[chan].TGC.GainProfile[i].uV = gains[i];
							break;
						case eVoltageUnits.V:
							this.ap.ChanParams[chan].TGC.GainProfile[i].V = gains[i];
							break;
					}
				}
		}

		public void SetTGCAbsolute(eTimeUnits tUnit, double gateHoldoff, int chan)
		{
			eTimeUnits tu = tUnit;
			switch(tu)
			{
				case eTimeUnits.ms:
					ap.ChanParams[chan].TGC.Holdoff.ms = gateHoldoff;
					break;
				case eTimeUnits.sec:
					ap.ChanParams[chan].TGC.Holdoff.sec = gateHoldoff;
					break;
				case eTimeUnits.us:
					ap.ChanParams[chan].TGC.Holdoff.us = gateHoldoff;
					break;
				case eTimeUnits.ns:
					ap.ChanParams[chan].TGC.Holdoff.ns = gateHoldoff;
					break;
			}//end switch
			ap.ChanParams[chan].TGC.Mode = nsAPI.TGC.eTGCMode.Absolute;
		}

        public void SetTGCGated(eTimeUnits tUnit, double gateStart, double gateHoldoff, int chan, bool RisingEdge)
        {
            eTimeUnits tu = tUnit;
            switch (tu)
            {
                case eTimeUnits.ms:
                    ap.ChanParams[chan].TGC.Holdoff.ms = gateHoldoff;
                    ap.ChanParams[chan].TGC.GateStart.ms = gateStart;
                    break;
                case eTimeUnits.sec:
                    ap.ChanParams[chan].TGC.Holdoff.sec = gateHoldoff;
                    ap.ChanParams[chan].TGC.GateStart.sec = gateStart;
                    break;
                case eTimeUnits.us:
                    ap.ChanParams[chan].TGC.Holdoff.us = gateHoldoff;
                    ap.ChanParams[chan].TGC.GateStart.us = gateStart;
                    break;
                case eTimeUnits.ns:
                    ap.ChanParams[chan].TGC.Holdoff.ns = gateHoldoff;
                    ap.ChanParams[chan].TGC.GateStart.ns = gateStart;
                    break;
            }//end switch
            if (RisingEdge)
                ap.ChanParams[chan].TGC.Mode = nsAPI.TGC.eTGCMode.Gated_Rising;
            else
                ap.ChanParams[chan].TGC.Mode = nsAPI.TGC.eTGCMode.Gated_Falling;
        }

		public void SetTGCGated(eTimeUnits tUnit, double gateStart, double gateHoldoff, int chan)
		{
            // Without an edge argument, the falling-edge gated mode is used.
            SetTGCGated(tUnit, gateStart, gateHoldoff, chan, false);
		}

		public void SetTGCOff(int chan)
		{
			this.ap.ChanParams[chan].TGC.GainProfile = new nsAPI.Voltage[0];
		}

		/// <summary>
		/// sets the gain for the specified channel 1 or 2, sets and unsets direct mode, no TGC available.
		/// </summary>
		/// <param name="chan">direct channel 1 or 2</param>
		/// <param name="vUnit">units for value supplied</param>
		/// <param name="range">range in units above</param>
		public void SetDirectChannelInputRange(int chan, eVoltageUnits vUnit, double range)
		{
			// Any channel other than 1 or 2 throws before any setting is changed.
			if ((chan == 1) | (chan == 2))
			{
				nsAPI.ChanParams_AL212 cps = (nsAPI.ChanParams_AL212)ap.ChanParams[0];
				eVoltageUnits vu = vUnit;
				switch (vu)
				{
					case eVoltageUnits.mV:
						// The direct range is stored in whole mV, so fractions are truncated. For
						// example, 0.25 V becomes 250 and 1.5 mV becomes 1.
						cps.InputRangeDirect = (int) range;
						break;
					case eVoltageUnits.V:
						cps.InputRangeDirect = (int)(range * 1000);
						break;
					case eVoltageUnits.uV:
						cps.InputRangeDirect = (int)(range / 1000);
						break;
				}
			}
			else
			{
				throw new SystemException("Direct Channel is available for channels 1 and 2 only.");
			}
		}

        public void SetSignalThreshold(int chan, eVoltageUnits vUnit, double thresh)
        {
            eVoltageUnits vu = vUnit;
            switch (vu)
            {
                case eVoltageUnits.mV:
                    ap.ChanParams[chan].SignalThreshold.mV = thresh;
                    break;
                case eVoltageUnits.V:
                    ap.ChanParams[chan].SignalThreshold.V = thresh;
                    break;
                case eVoltageUnits.uV:
                    ap.ChanParams[chan].SignalThreshold.uV = thresh;
                    break;
            }
        }

        public double GetSignalThreshold(int chan, eVoltageUnits vUnit)
        {
            eVoltageUnits vu = vUnit;
            switch (vu)
            {
                case eVoltageUnits.mV:
                    return ap.ChanParams[chan].SignalThreshold.mV;
                case eVoltageUnits.V:
                    return ap.ChanParams[chan].SignalThreshold.V;
                case eVoltageUnits.uV:
                    return ap.ChanParams[chan].SignalThreshold.uV;
                default:
                    return 0;
            }
        }

		/// <summary>
		/// Moves each child gate's start into its parent gate. The parent's start is pushed forward
		/// by the earliest child start, and every child start is reduced by the same amount, so the
		/// earliest child then starts at zero relative to the parent. Example: with children at 3
		/// us and 5 us and the parent at 10 us, the parent moves to 13 us and the children become 0
		/// us and 2 us. A node with no children is left unchanged. Only the top node and its direct
		/// children are touched.
		/// </summary>
		private void AdjustGatesForFreeRunning(nsAPI.GateNode gn)
		{
			if (gn.Children.Length>0)
			{
				double offset = gn.Children[0].Start.us;
				for(int i=0;i<gn.Children.Length;i++)
				{
				    if (gn.Children[i].Start.us < offset)
                        offset = gn.Children[i].Start.us;
				}
				gn.Start.us += offset;
				for (int i=0; i<gn.Children.Length; i++)
				{
					gn.Children[i].Start.us -= offset;
				}
			}
		}

		/// <summary>
		/// Sets up the waveform gate "WF" on the adjusted tree (the shared WFGate helper).
		/// </summary>
		private void SetupWFGate(nsAPI.GateNode gn)
		{
			WFGate.SetupWFGate(gn);
		}

        public void SetBNCThreshold(int chan, eVoltageUnits vUnit, double thresh)
        {
            eVoltageUnits vu = vUnit;
            switch (vu)
            {
                case eVoltageUnits.mV:
                    ap.BNCThreshold.mV = thresh;
                    break;
                case eVoltageUnits.V:
                    ap.BNCThreshold.V = thresh;
                    break;
                case eVoltageUnits.uV:
                    ap.BNCThreshold.uV = thresh;
                    break;
            }
        }

        public double GetBNCThreshold(int chan, eVoltageUnits vUnit)
        {
            eVoltageUnits vu = vUnit;
            switch (vu)
            {
                case eVoltageUnits.mV:
                    return ap.BNCThreshold.mV;
                case eVoltageUnits.V:
                    return ap.BNCThreshold.V;
                case eVoltageUnits.uV:
                    return ap.BNCThreshold.uV;
                default:
                    return 0;
            }
        }

        public int TriggerCount
        {
            get
            {
                return (int)board.TriggerCount;
            }
        }

		/// <summary>
		/// sets the source of the input for both collection methods.
		/// </summary>
		/// <param name="chan">accepts treated as set cahnnel, set to 0 for Output BNC or 1 for ExamPusler Channel</param>
		public void SetInputChannel(int chan)
		{
			// Both choices write channel 0's input selector. Values other than 0 or 1 are ignored.
			switch (chan)
			{
				case 0:
					((nsAPI.ChanParams_AL212)ap.ChanParams[0]).InputChannel = nsAPI.eInputChannel.A;
					break;
				case 1:
					((nsAPI.ChanParams_AL212)ap.ChanParams[0]).InputChannel = nsAPI.eInputChannel.B;
					break;
			}
		}

		public void GarbageCollection()
		{
			System.GC.Collect();
		}

        public void SetDisableAveraging(bool Disable)
        {
            this.ap.DisableAveraging = Disable;
        }

        public bool GetDisableAveraging()
        {
            return this.ap.DisableAveraging;
        }

        public bool EncDualTrigger
        {
            get
            {
                return this.ap.EncTrigger.EnableDualTrigger;
            }
            set
            {
                this.ap.EncTrigger.EnableDualTrigger = value;
            }
        }

        public int EncDualTriggerDelay1
        {
            get
            {
                return this.ap.EncTrigger.DualTriggerDelay1;
            }
            set
            {
                this.ap.EncTrigger.DualTriggerDelay1 = value;
            }
        }

        public int EncDualTriggerDelay2
        {
            get
            {
                return this.ap.EncTrigger.DualTriggerDelay2;
            }
            set
            {
                this.ap.EncTrigger.DualTriggerDelay2 = value;
            }
        }
        public bool AlignedAveraging
        {
            get
            {
                return ap.AlignedAveraging;
            }
            set
            {
                ap.AlignedAveraging = value;
            }
        }

		public void EncClearCountersNow()
		{
            board.ClearEncCount();
		}
		public int EncCount
		{
			get
			{
				return this.board.EncCount;
			}
		}
    }//end AL212 class

}//end namespace
