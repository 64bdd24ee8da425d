/*
 * Wraps one acquisition board for COM clients: most setters and properties only stage settings in
 * the parameter set ap, and the board sees them when a collection passes ap or a clone of it.
 * CollectWaveformBuffer runs one synchronous capture on a clone, drops the leading samples added
 * for averaging, and keeps the result in mResults for the gate-result readers. Free running needs
 * StartCollection first, which freezes a clone into ap1 with its gate tree shifted. Repeated
 * CollectFreeRunning calls then append results to FreeRunResults, which the per-result array
 * readers and the waveform readers index until ClearResults. Initialize or InitializewBrdNum must
 * run before anything else, since the board and both parameter sets start null.
 */
using System;
using System.Collections;

namespace nsNorriRix.nsRALBETRA
{
  /// <summary>
  /// The fixed GUID and the AutoDual class interface expose every public member to COM as a dual
  /// interface, so adding, removing or reordering public members changes what COM clients bind to.
  /// </summary>
  [System.Runtime.InteropServices.Guid("35363BFC-8200-0002-B446-C74C03CF03D2")]
  [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]
  public class AL8200
  {
    /// <summary>
    /// Null until Initialize or InitializewBrdNum runs. Members that read live board state go
    /// through it rather than through ap.
    /// </summary>
    protected nsNorriRix.nsAPI.AL212 board;
    /// <summary>
    /// Every setter writes here, while CollectWaveformBuffer and StartCollection each work on their
    /// own clone of it.
    /// </summary>
    protected nsNorriRix.nsAPI.AcqParams_AL212 ap;		// the parameter to actually set the board with (updated in the clear)
    /// <summary>
    /// StartCollection replaces this with a fresh clone each time, so changes to ap after a start
    /// do not reach the running collection. GetFreeRunningWaveform reads gate geometry and the
    /// sample rate from it.
    /// </summary>
    protected nsNorriRix.nsAPI.AcqParams_AL212 ap1;	// copy of the parameters used for free running collection
    /// <summary>
    /// Set by CollectWaveformBuffer and by each non-empty CollectFreeRunning batch. GetGateResults,
    /// GetGateResults1 and AcquisitionStart all read from it.
    /// </summary>
    protected nsNorriRix.nsAPI.Result8 mResults;		// The last collected result
    /// <summary>
    /// Only CollectWaveformBuffer sets and clears this, around its synchronous call.
    /// StartCollection and CollectFreeRunning leave it alone.
    /// </summary>
    protected bool mIsCollecting = false;			// returns true if the board is collecting
    /// <summary>
    /// Grows with each CollectFreeRunning batch and is emptied only by ClearResults. Position i
    /// here is element i of the arrays that GetTimeResults, GetPeakResults and GetResultFlags
    /// return.
    /// </summary>
    protected ArrayList FreeRunResults = new System.Collections.ArrayList();

    public AL8200() : base()
    {
    }
    /// <summary>
    /// Creates the board with its default constructor and two fresh parameter sets, then returns 1.
    /// Any failure is rethrown as a SystemException that keeps only the message.
    /// </summary>
    public short Initialize()
    {
      try
      {
        this.board = new nsNorriRix.nsAPI.AL8200();									// initialize the board
        this.ap = new nsNorriRix.nsAPI.AcqParams_AL8200();								// initialize parameters
        this.ap1 = new nsNorriRix.nsAPI.AcqParams_AL8200();								// initialize parameters
        return 1;
      }
      catch (Exception exc)
      {
        throw new SystemException(exc.Message);
      }
    }
    
    
    /// <summary>
    /// Same as Initialize, but the board is chosen by boardnumber.
    /// </summary>
    public short InitializewBrdNum(int boardnumber)
    {
      try
      {
        this.board = new nsNorriRix.nsAPI.AL8200(boardnumber);									// initialize the board
        this.ap = new nsNorriRix.nsAPI.AcqParams_AL8200();								// initialize parameters
        this.ap1 = new nsNorriRix.nsAPI.AcqParams_AL8200();								// initialize parameters
        return 1;
      }
      catch (Exception exc)
      {
        throw new SystemException(exc.Message);
      }
    }
    /// <summary>
    /// This property and the ones below it up to Diagnostics pass straight through to the board, so
    /// they need Initialize first.
    /// </summary>
    public string BoardType
    {
      get
      {
        return this.board.BoardType;
      }
    }
    public string SerialNumber
    {
      get
      {
        return this.board.SerialNumber.ToString();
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
    
    public String Diagnostics
    {
      get
      {
        return this.board.Diagnostics;
      }
    }
    /// <summary>
    /// Reads the staged offset from ap, not from the board. ap.ChanParams must really be a
    /// ChanParams_AL212[] for the cast to succeed, and chan indexes it directly.
    /// </summary>
    public short GetOffset(int chan)
    {
      
      nsAPI.ChanParams_AL212 [] ChanParams212 = (nsAPI.ChanParams_AL212 []) this.ap.ChanParams;
        
      return ChanParams212[chan].InputOffset;
      
    }
    /// <summary>
    /// Only edits ap. The board gets the offset at the next collection that passes ap or a clone of
    /// it.
    /// </summary>
    public void SetOffset(int chan, short offset)
    {
      
      nsAPI.ChanParams_AL212 [] ChanParams212 = (nsAPI.ChanParams_AL212 []) this.ap.ChanParams;
      ChanParams212[chan].InputOffset = offset;
      
    }
    public void SetTriggerSource(eTriggerSource src)
    {
      // The two enums number ManualSoftware differently, so the value goes by its name.
      nsNorriRix.nsAPI.AcqParams.eTriggerMode tm;			// 0 is external, 1-8 channel, 9 int
      // Enum.Parse throws ArgumentException if src has no member of the same name in the board's
      // trigger-mode enum.
      tm = (nsNorriRix.nsAPI.AcqParams.eTriggerMode) Enum.Parse(typeof(nsNorriRix.nsAPI.AcqParams.eTriggerMode), src.ToString());
      this.ap.TriggerMode = tm;
    }
    /// <summary>
    /// Maps the board-side mode back to eTriggerSource by name, so a mode that has no same-named
    /// member throws.
    /// </summary>
    public eTriggerSource GetTriggerSource()
    {
      eTriggerSource ret_val;
      ret_val = (eTriggerSource)Enum.Parse(typeof(eTriggerSource), this.ap.TriggerMode.ToString());
      return ret_val;
    }
    /// <summary>
    /// The byte is stored without any range check.
    /// </summary>
    public void SetTriggerPolarity(byte polarity)
    {
      this.ap.TriggerPol = polarity;
    }
    
    public byte GetTriggerPolarity()
    {
      byte ret_val;
      ret_val = this.ap.TriggerPol;
      return ret_val;
    }

    /// <summary>
    /// Staged in ap.EncTrigger, so the directions apply with the next collection.
    /// </summary>
    public void SetIODirection(Boolean Port0, Boolean Port1)
    {
      this.ap.EncTrigger.DigitalIO_Dir0 = Port0;
      this.ap.EncTrigger.DigitalIO_Dir1 = Port1;
    }
    
    public void SetIOData(int data)
    {
      // The cast keeps only the low 16 bits in the default unchecked context, so 0x12345 becomes
      // 0x2345.
      this.ap.EncTrigger.DigitalIO = (short) data;
      
    }
    
    /// <summary>
    /// Reads live data from the board, not the value staged by SetIOData.
    /// </summary>
    public int GetIOData()
    {
      return this.board.EncData;
    }
    
    /// <summary>
    /// The unit picks which property of ap.SampleRate is read, and a value outside the four cases
    /// falls back to MHz.
    /// </summary>
    public double GetSamplingRate(eFrequencyUnits u)
    {
      double ret_val;
      switch (u)
      {
        case eFrequencyUnits.GHz:
			ret_val = this.ap.SampleRate.GHz;
			break;
        case eFrequencyUnits.MHz:
			ret_val = this.ap.SampleRate.MHz;
			break;
        case eFrequencyUnits.KHz:
			ret_val = this.ap.SampleRate.KHz;
			break;
        case eFrequencyUnits.Hz:
			ret_val = this.ap.SampleRate.Hz;
			break;
        default:
			ret_val = this.ap.SampleRate.MHz;
			break;
      }
      return ret_val;
    }
    
    /// <summary>
    /// The unit picks which property of ap.SampleRate receives rate, and a value outside the four
    /// cases is written as MHz.
    /// </summary>
    public void SetSamplingRate(eFrequencyUnits u, double rate)
    {
      switch (u)
      {
        case eFrequencyUnits.GHz:
			this.ap.SampleRate.GHz = rate;
			break;
        case eFrequencyUnits.MHz:
			this.ap.SampleRate.MHz = rate;
			break;
        case eFrequencyUnits.KHz:
			this.ap.SampleRate.KHz = rate;
			break;
        case eFrequencyUnits.Hz:
			this.ap.SampleRate.Hz = rate;
			break;
        default:
			this.ap.SampleRate.MHz = rate;
			break;
      }

    }

    /// <summary>
    /// Returns an empty array without touching the board if a capture is already in progress.
    /// </summary>
    public object CollectWaveformBuffer(int chan)
    {
      if (mIsCollecting) return new short[0];

      try
      {
		// Under multi-trigger averaging this widens the first gate in the tree by the samples
		// needed before its start, and returns that widening as a sample count. The tree of a
		// clone is edited, so the stored gates in ap stay as the user set them.
		nsAPI.AcqParams_AL212 apc = (nsAPI.AcqParams_AL212) this.ap.Clone();
		int SampleShift = AdjustGateTreeForAveraging(apc.ChanParams[0].GateTree); // added so returned waveform doesnt have 'empty' data 
        // Set only after the clone is prepared. Both the success path and the catch path clear it
        // again, so a failed capture does not block later calls.
        this.mIsCollecting= true;
        nsAPI.ChanParams_AL212 [] ChanParams212 = (nsAPI.ChanParams_AL212 []) apc.ChanParams;
        // Zeroes the AD offset on the clone's channel 0 only, so the offset staged in ap is kept.
        ChanParams212[0].ADOffset = 0;
        nsAPI.Result8 res = (nsAPI.Result8) this.board.Collect_Sync(apc);
        // Kept so that GetGateResults and AcquisitionStart describe this capture.
        mResults = res;
        // Drops the first SampleShift samples. With 1000 samples and a shift of 50, the array
        // holds 950 values and ret_val[0] is sample 50.
        short [] ret_val	 = new short[res.Waveform.Length - SampleShift];
        for (int i = 0; i < res.Waveform.Length - SampleShift ; i++)
        {
          ret_val[i] = res.Waveform8[i+SampleShift];
        }
        this.mIsCollecting = false;
        return ret_val;
        
      }
      catch (Exception exc)
      {
        this.mIsCollecting = false;
        throw new SystemException(exc.Message);
      }
    }
    
    /// <summary>
    /// Returns eleven values in a fixed order. Indexes 0 to 9 are PPF, PP, TPP µs, TRE µs, NPF, NP,
    /// TNP µs, TFE µs, REF and FEF, and index 10 is the gate start.
    /// </summary>
    public ArrayList GetGateResults(string GateID, int chan)
    {
     
      try
      {

        ArrayList result = new ArrayList(); 
		result.Add (mResults.PPF(GateID));
		result.Add (mResults.PP_Byte(GateID));
		result.Add (mResults.TPP_Time(GateID, nsNorriRix.nsAPI.ResultBase.eTimeReference.Absolute).us);
		result.Add (mResults.TRE_Time(GateID, nsNorriRix.nsAPI.ResultBase.eTimeReference.Absolute).us);
		result.Add (mResults.NPF(GateID));
		result.Add (mResults.NP_Byte(GateID));
		result.Add (mResults.TNP_Time(GateID, nsNorriRix.nsAPI.ResultBase.eTimeReference.Absolute).us);
		result.Add (mResults.TFE_Time(GateID, nsNorriRix.nsAPI.ResultBase.eTimeReference.Absolute).us);
		result.Add (mResults.REF(GateID));
		result.Add (mResults.FEF(GateID));
		// Divides the start sample by the captured parameters' rate in MHz, which gives
		// microseconds: 500 samples at 100 MHz give 5. It uses the rate stored with the result,
		// not ap's current rate.
		result.Add (mResults.Start_Samples(GateID, nsNorriRix.nsAPI.ResultBase.eTimeReference.Absolute)/mResults.ap.SampleRate.MHz);
        // if this is a shear wave gate, some results are different - up date the same as peak zero for polarity
        if (GateID.IndexOf("SF")>= 0)
        {
          // IndexOf matches "SF" anywhere in the ID, so both "SF1" and "ASF" count. Slot 0 then
          // holds the REF flag and slot 2 the TRE time.
          result[0] = result[8];
		  result[2] = result[3];
        }
        return result;
      }
      catch
      {
        // Any failure, including no collection yet or an unknown gate ID, ends here, and the
        // original exception is discarded.
        throw new SystemException("Results for " + GateID + " not available");
      }
    }

	/// <summary>
	/// Holds the same values as GetGateResults, with AbsStart computed the same way, but applies no
	/// substitution for "SF" gates.
	/// </summary>
	public GateResults GetGateResults1(string GateID, int chan)
	{
		try
		{
			GateResults GR = new GateResults();
			GR.PPF = mResults.PPF(GateID);
			GR.PP = mResults.PP_Byte(GateID);
			// Times here are measured from the trigger (absolute), as in GetGateResults and as
			// AbsStart.
			GR.TPP = mResults.TPP_Time(GateID, nsNorriRix.nsAPI.ResultBase.eTimeReference.Absolute).us;
			GR.TRE = mResults.TRE_Time(GateID, nsNorriRix.nsAPI.ResultBase.eTimeReference.Absolute).us;
			GR.NPF = mResults.NPF(GateID);
			GR.NP = mResults.NP_Byte(GateID);
			GR.TNP = mResults.TNP_Time(GateID, nsNorriRix.nsAPI.ResultBase.eTimeReference.Absolute).us;
			GR.TFE = mResults.TFE_Time(GateID, nsNorriRix.nsAPI.ResultBase.eTimeReference.Absolute).us;
			GR.REF = mResults.REF(GateID);
			GR.FEF = mResults.FEF(GateID);
			GR.AbsStart = mResults.Start_Samples(GateID, nsNorriRix.nsAPI.ResultBase.eTimeReference.Absolute)/mResults.ap.SampleRate.MHz;
			return GR;
		}
		catch
		{
			throw new SystemException("Results for " + GateID + " not available");
		}
	}

    /// <summary>
    /// Reads from ap's channel entry. Any unit other than uV or mV is read as volts.
    /// </summary>
    public double GetInputRange(short chan, eVoltageUnits u)
    {
      double result;

      switch (u)
      {
        case eVoltageUnits.uV:
          result = this.ap.ChanParams[chan].InputRange.uV;
          break;
        case eVoltageUnits.mV:
          result = this.ap.ChanParams[chan].InputRange.mV;
          break;
        default:
          result = this.ap.ChanParams[chan].InputRange.V;
          break;
      }
      return result;
    }
    

    /// <summary>
    /// Builds a new Voltage set in a single unit and replaces the channel's whole InputRange. Any
    /// unit other than uV or mV is taken as volts.
    /// </summary>
    public void SetInputRange(short chan, eVoltageUnits u, double v)
    {
      nsAPI.Voltage setting = new nsAPI.Voltage();
      switch (u)
      {
        case eVoltageUnits.uV:
          setting.uV = v;
          break;
        case eVoltageUnits.mV:
          setting.mV = v;
          break;
        default:
          setting.V = v;
          break;
      }
      this.ap.ChanParams[chan].InputRange = setting;
    }

    
    /// <summary>
    /// Edits ap's tree for chan, and with multi-trigger averaging also pushes channel 0's tree to
    /// the board at once.
    /// </summary>
    public void AddGate(string ID, double start, double length, double threshold, string follows, int chan)
    {

      nsAPI.Time sTime = new nsAPI.Time(start);
      nsAPI.Time lTime = new nsAPI.Time(length);
      // A missing tree or the ID "ABS" makes this gate the new root, so adding "ABS" discards all
      // gates already on that channel.
      if (this.ap.ChanParams[chan].GateTree == null | ID == "ABS")
      {
        this.ap.ChanParams[chan].GateTree = new nsAPI.GateNode(ID, ID, sTime, lTime, threshold, chan);
      }
      else
      {
        
        // Rising unless the board is not in rising-edge mode and the threshold is negative. With
        // RisingEdgeMode false and a threshold of -0.2 the mode is Falling, and with
        // RisingEdgeMode true it is always Rising.
        nsAPI.eEdgeMode em = nsAPI.eEdgeMode.Rising;
        if (!(this.board.RisingEdgeMode))               // switched for this parameter so it works if RisingEdgeMode is True
        {
          if (threshold < 0)
            em = nsAPI.eEdgeMode.Falling;      
        }
        

        this.ap.ChanParams[chan].GateTree.Add(ID, ID, sTime, lTime, threshold, em, follows, chan);
      }
	  // Always sends channel 0's tree, whatever chan was edited.
	  if (this.ap.MultiTriggerCount > 0)
		this.board.SetSWGateTree (this.ap.ChanParams[0].GateTree);
    }

    /// <summary>
    /// Returns one double per stored free-run result, in collection order. A type other than TPP,
    /// TRE, TNP or TFE leaves zeros, and an empty list gives an empty array.
    /// </summary>
    public Object GetTimeResults(string gateID, eResultType type, int chan)
    {
      double[] ret_val = new double[this.FreeRunResults.Count];
      try
      {
        for (int i = 0; i < this.FreeRunResults.Count; i++)
        {
          nsAPI.Result8 res = (nsAPI.Result8) this.FreeRunResults[i];
          if (type == eResultType.TPP)
            ret_val[i] = res.TPP_Time(gateID, nsNorriRix.nsAPI.ResultBase.eTimeReference.Absolute).us;
          else if (type == eResultType.TRE)
            ret_val[i] = res.TRE_Time(gateID, nsNorriRix.nsAPI.ResultBase.eTimeReference.Absolute).us;
          if (type == eResultType.TNP)
            ret_val[i] = res.TNP_Time(gateID, nsNorriRix.nsAPI.ResultBase.eTimeReference.Absolute).us;
          else if (type == eResultType.TFE)
            ret_val[i] = res.TFE_Time(gateID, nsNorriRix.nsAPI.ResultBase.eTimeReference.Absolute).us;
        }
      }
      catch
      {
        throw new SystemException("requested data not available");
      }
      return ret_val;
    }
    /// <summary>
    /// Gives PP or NP per stored result. Any other type leaves zeros.
    /// </summary>
    public Object GetPeakResults(string gateID, eResultType type, int chan)
    {
      short[] ret_val = new short[this.FreeRunResults.Count];
      try
      {
        for (int i = 0; i < this.FreeRunResults.Count; i++)
        {
          nsAPI.Result8 res = (nsAPI.Result8) this.FreeRunResults[i];
          if (type == eResultType.PP)
            ret_val[i] =  res.PP_Byte(gateID);
          else if (type == eResultType.NP)
            ret_val[i] =  res.NP_Byte(gateID);           

        }
      }
      catch
      {
        throw new SystemException("requested data not available");
      }
      return ret_val;
    }
    /// <summary>
    /// Gives PPF, NPF, REF or FEF per stored result. Any other type leaves false.
    /// </summary>
    public Object GetResultFlags(string gateID, eResultType type, int chan)
    {
      Boolean[] ret_val = new Boolean[this.FreeRunResults.Count];
      try
      {
        for (int i = 0; i < this.FreeRunResults.Count; i++)
        {
          nsAPI.Result8 res = (nsAPI.Result8) this.FreeRunResults[i];
          if (type == eResultType.PPF)
            ret_val[i] =  res.PPF(gateID);
          else if (type == eResultType.NPF)
            ret_val[i] =  res.NPF(gateID);
          else if (type == eResultType.REF)
            ret_val[i] = res.REF(gateID);
          else if (type == eResultType.FEF)
            ret_val[i] = res.FEF(gateID);
        }
      }
      catch
      {
        throw new SystemException("requested data not available");
      }
      return ret_val;
    }
    
    /// <summary>
    /// Freezes ap into ap1, so later setter calls wait for the next start.
    /// </summary>
    public void StartCollection(int trigsBetweenWFs)
    {
      this.ap1 = (nsAPI.AcqParams_AL8200) this.ap.Clone();
      // find the actual start of the first gate, then move all the gates up to start at 0
      // shift the waveform aquisition start back by this amount
      if (ap1.ChanParams[0].GateTree != null)
      {
        // Must run before the averaging adjustment, which reads the shifted child starts and the
        // tree extent that result from this step.
        this.AdjustGatesForFreeRunning(ap1.ChanParams[0].GateTree);
        // The returned sample shift is not used here. The tree itself is widened in ap1.
        if (this.ap1.MultiTriggerCount > 0)
          AdjustGateTreeForAveraging(ap1.ChanParams[0].GateTree);
        
        this.SetupWFGate(ap1.ChanParams[0].GateTree);
      }
      // The board gets ap1, including any ClearCounters request staged in ap at clone time.
      board.StartCollection(this.ap1, trigsBetweenWFs);
      // The clear request travels with the parameters passed to StartCollection. It is reset on
      // both the clone and ap, so it applies to this start only.
      ap1.EncTrigger.ClearCounters = false;
      ap.EncTrigger.ClearCounters = false;
    }
    /// <summary>
    /// Acts on the board at once. FreeRunResults is kept.
    /// </summary>
    public void StopCollection()
    {
      this.board.StopCollection();
    }

    /// <summary>
    /// Returns the number of results added. A result that fails the cast to Result8 stops the loop,
    /// and results already appended from that batch stay in the list.
    /// </summary>
    public int CollectFreeRunning(int triggerCount, int chan)
    {
      try
      {
        nsAPI.ResultBase[] results = this.board.CollectFreeRunning (triggerCount);
        for (int i = 0; i < results.Length; i++)
        {
          this.FreeRunResults.Add((nsAPI.Result8)results[i]);
        }
        // The last result of the batch becomes mResults. An empty batch leaves mResults as it
        // was.
        if (results.Length > 0)
          this.mResults = (nsAPI.Result8) results[results.Length-1];
        return results.Length;
      }
      catch (Exception exc)
      {
        throw new SystemException(exc.Message);
      }
    }

    /// <summary>
    /// Scans from the newest result backwards and returns the first one whose waveform is at least
    /// the board's full download length. Shorter waveforms are skipped, and if none is long enough
    /// this throws.
    /// </summary>
    public Object GetLastWaveform(int chan)
    {
      for (int i = this.FreeRunResults.Count - 1; i >= 0; i--)
      {
        nsAPI.Result8 res = (nsAPI.Result8) this.FreeRunResults[i];
        if (res.Waveform.Length >= this.board.FullWFDownloadLength)
        {
          short[] data = new short[res.Waveform8.Length];
          for (int j = 0; j < res.Waveform8.Length; j++)
          {
            data[j] = res.Waveform8[j];
          }
          return data;
        }
      }     
      throw new SystemException("requested waveform not available");
    }
    /// <summary>
    /// Cuts one stored result's waveform down to the root gate's length in ap1, shifted so that it
    /// lines up with the "WF" gate.
    /// </summary>
    public Object GetFreeRunningWaveform(int index, int chan)
    {
      try
      {
        nsAPI.Result8 res = (nsAPI.Result8) this.FreeRunResults[index];
        int lShift = 0;

        // When "WF" hangs under a gate other than "ABS", the shift becomes WF's start in samples
        // plus the sample where the parent gate's edge was found. The edge is rising or falling
        // according to RisingEdgeMode.
        if (this.ap.ChanParams[0].GateTree.Parent("WF") != "ABS")
        {      
          string gID = ap1.ChanParams[chan].GateTree.Parent("WF");

		  int PeakSamples;
		  if (this.RisingEdgeMode)
			   PeakSamples = res.TRE_Samples(gID, nsAPI.ResultBase.eTimeReference.Absolute);
		  else
			  PeakSamples = res.TFE_Samples(gID, nsAPI.ResultBase.eTimeReference.Absolute);
               
          lShift = (int)(this.ap.ChanParams[chan].GateTree.Gate("WF").Start.us * ap1.SampleRate.MHz)+ PeakSamples ;
        }
        // A waveform whose length differs from the root length in samples is offset further by the
        // root start minus the acquisition start. 3 µs at 100 MHz adds 300 samples.
        if (res.Waveform.Length != (int)(ap1.ChanParams[chan].GateTree.Length.us*ap1.SampleRate.MHz))
          lShift += (int)((this.ap1.ChanParams[chan].GateTree.Start.us - this.ap1.AcqStart.us) * this.ap1.SampleRate.MHz);
        int lDisplayCount =  (int)(this.ap1.ChanParams[chan].GateTree.Length.us * ap1.SampleRate.MHz);
        short [] ret_val = new short[lDisplayCount];
        
        for (int i = 0; i < lDisplayCount; i++)
        {
          // Indexes outside the waveform stay zero. With 500 display samples and a shift of -20,
          // the first 20 entries are 0 and the rest hold samples 0 to 479.
          if (i+lShift >= 0 & i+lShift < res.Waveform.Length)
          {
            ret_val[i] = res.Waveform8[i+lShift];
            
          }
        }
        return ret_val;
      }
      catch
      {
        throw new SystemException("requested waveform data not available");
      }
      
    }
    
    
    /// <summary>
    /// Reports the acquisition start of the last capture, whether synchronous or free-running, not
    /// ap's current value.
    /// </summary>
    public double AcquisitionStart(int chan)
    {
      return this.mResults.ap.AcqStart.us;
    }


    /// <summary>
    /// Reads from ap's channel entry cast to ChanParams_AL212.
    /// </summary>
    public Boolean GetTerm50ohm(int chan)
    {
      nsAPI.ChanParams_AL212 ChanParams212 = (nsAPI.ChanParams_AL212) this.ap.ChanParams[chan];
      Boolean value = ChanParams212.Term50Ohm;
      return value;
    }
    /// <summary>
    /// Staged in ap until the next collection.
    /// </summary>
    public void SetTerm50ohm(int chan, Boolean term)
    {
      nsAPI.ChanParams_AL212 ChanParams212 = (nsAPI.ChanParams_AL212) this.ap.ChanParams[chan];
      ChanParams212.Term50Ohm = term;
    }
    
    
    public Boolean GetACCoupling(int chan)
    {
      nsAPI.ChanParams_AL212 ChanParams212 = (nsAPI.ChanParams_AL212) this.ap.ChanParams[chan];
      Boolean value = ChanParams212.ACCoupled;
      return value;
    }
    
    /// <summary>
    /// Staged in ap until the next collection.
    /// </summary>
    public void SetACCoupling(int chan, Boolean AC)
    {
      nsAPI.ChanParams_AL212 ChanParams212 = (nsAPI.ChanParams_AL212) this.ap.ChanParams[chan];
      
      ChanParams212.ACCoupled = AC;
    }

    
    /// <summary>
    /// The encoder properties below all stage values in ap.EncTrigger, so each applies at the next
    /// collection.
    /// </summary>
    public int EncTriggerLowerLimit
    {      
      get
      {
        return ap.EncTrigger.LowerLimitPosition;
      }
      
      set
      {
        ap.EncTrigger.LowerLimitPosition = value;
      }
    }
    
    public int EncTriggerUpperLimit
    {      
      get          
      {
        return ap.EncTrigger.UpperLimitPosition;
      }
      
      set
      {
        ap.EncTrigger.UpperLimitPosition = value;
      }
    }
    
    public eEncoderMode EncTriggerMode
    {      
      get          
      {
        // Converts between the two encoder-mode enums by numeric value, so their members must keep
        // matching numbers. Trigger source, by contrast, maps by name.
        return (eEncoderMode)ap.EncTrigger.Mode;
      }
      
      set
      {
        ap.EncTrigger.Mode = (nsAPI.EncTrigger.eEncoderMode)value;
      }
    }
    
    public short EncTriggerIncrement
    {      
      get          
      {
        return ap.EncTrigger.Increment;
      }

      set
      {
        ap.EncTrigger.Increment = value;
      }
    }

    public System.Byte EncTriggerSelect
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
    /// Acts on the board immediately instead of staging.
    /// </summary>
    public void EncTriggerScanLineStart()
    {
      board.EncTrigMultiShotStart();
    }
    /// <summary>
    /// Only sets the request flag. The next StartCollection carries it and resets it. A
    /// CollectWaveformBuffer before then also passes it in its clone, without resetting it.
    /// </summary>
    public void EncClearCounters()
    {
      ap.EncTrigger.ClearCounters = true;
    }
    /// <summary>
    /// mResults keeps the last result, so GetGateResults still works afterwards.
    /// </summary>
    public void ClearResults()
    {
      this.FreeRunResults.Clear();
    }
    
    public int ResultCount
    {      
      get          
      {
        return FreeRunResults.Count;
      }
    }
    
    /// <summary>
    /// This is board state, not part of ap. It decides the edge mode in AddGate and the edge used
    /// in GetFreeRunningWaveform.
    /// </summary>
    public bool RisingEdgeMode
    {
      get 
      {
        return board.RisingEdgeMode;
      }
      set
      {
        board.RisingEdgeMode = value;
      }
    }

		/// <summary>
		/// Replaces the profile with one entry per gain, each written in vUnit. A unit outside the
		/// three cases leaves the entries at their defaults, and gains itself is not modified.
		/// </summary>
		public void SetTGCProfile(eVoltageUnits vUnit, ref double[] gains, int chan)
		{
			this.ap.ChanParams[chan].TGC.GainProfile = new nsAPI.Voltage[gains.Length];
			for (int i = 0; i < gains.Length; i++)
				switch (vUnit)
				{	
					case eVoltageUnits.uV:
						ap.ChanParams[chan].TGC.GainProfile[i].uV = gains[i];
						break;
					case eVoltageUnits.mV:
						ap.ChanParams[chan].TGC.GainProfile[i].mV = gains[i];
						break;
					case eVoltageUnits.V:
						ap.ChanParams[chan].TGC.GainProfile[i].V = gains[i];
						break;
				}
		}

		/// <summary>
		/// The mode is set to Absolute even when tUnit matches no case and the holdoff stays
		/// unchanged.
		/// </summary>
		public void SetTGCAbsolute(eTimeUnits tUnit, double gateHoldoff, int chan)
		{
			switch (tUnit)
			{	
				case eTimeUnits.us:
					ap.ChanParams[chan].TGC.Holdoff.us = gateHoldoff;
					break;
				case eTimeUnits.ns:
					ap.ChanParams[chan].TGC.Holdoff.ns = gateHoldoff;
					break;
				case eTimeUnits.ms:
					ap.ChanParams[chan].TGC.Holdoff.ms = gateHoldoff;
					break;
				case eTimeUnits.sec:
					ap.ChanParams[chan].TGC.Holdoff.sec = gateHoldoff;
					break;
			}
			ap.ChanParams[chan].TGC.Mode = nsAPI.TGC.eTGCMode.Absolute;
		}
// chaged default for RisingEdge to False - it is the direction for teh standard input not a hidden extra		
		public void SetTGCGated(eTimeUnits tUnit, double gateStart, double gateHoldoff, int chan)
		{
			// Defaults to falling-edge gating.
			SetTGCGated(tUnit, gateStart, gateHoldoff, chan, false);
		}
		/// <summary>
		/// Both times are written in the same unit. The mode is then Gated_Rising or Gated_Falling
		/// according to RisingEdge.
		/// </summary>
		public void SetTGCGated(eTimeUnits tUnit, double gateStart, double gateHoldoff, int chan, Boolean RisingEdge)
		{
			
			switch (tUnit)
			{	
				case eTimeUnits.us:
					ap.ChanParams[chan].TGC.Holdoff.us = gateHoldoff;
					ap.ChanParams[chan].TGC.GateStart.us = gateStart;
					break;
				case eTimeUnits.ns:
					ap.ChanParams[chan].TGC.Holdoff.ns = gateHoldoff;
					ap.ChanParams[chan].TGC.GateStart.ns = gateStart;
					break;
				case eTimeUnits.ms:
					ap.ChanParams[chan].TGC.Holdoff.ms = gateHoldoff;
					ap.ChanParams[chan].TGC.GateStart.ms = gateStart;
					break;
				case eTimeUnits.sec:
					ap.ChanParams[chan].TGC.Holdoff.sec = gateHoldoff;
					ap.ChanParams[chan].TGC.GateStart.sec = gateStart;
					break;
			}
			if (RisingEdge)
				ap.ChanParams[chan].TGC.Mode = nsAPI.TGC.eTGCMode.Gated_Rising ;
			else
				ap.ChanParams[chan].TGC.Mode = nsAPI.TGC.eTGCMode.Gated_Falling ;
		}

		/// <summary>
		/// Only empties the gain profile. The TGC mode and timing stay as they were.
		/// </summary>
		public void SetTGCOff(int chan)
		{
			ap.ChanParams[chan].TGC.GainProfile = new nsAPI.Voltage[0];		
		}

		public void SetTGCFilter(int chan, Boolean filterOn)
		{
			ap.ChanParams[chan].TGC.ApplyFilter = filterOn;
		}
		
		/// <summary>
		/// Accepts chan 1 or 2, but always writes channel 0's entry, as whole millivolts: 2.5 V
		/// becomes 2500, 1500 µV becomes 1 and 12.7 mV becomes 12.
		/// </summary>
		public void SetDirectChannelInputRange(int chan, eVoltageUnits vUnit, double range)
		{
			if (chan == 1 | chan == 2)
			{
				nsAPI.ChanParams_AL212 ChanParams212 = (nsAPI.ChanParams_AL212) this.ap.ChanParams[0];
				switch (vUnit)
				{
					case eVoltageUnits.mV:
						ChanParams212.InputRangeDirect = (int) range;
						break;
					case eVoltageUnits.V:
						ChanParams212.InputRangeDirect = (int) (range * 1000);
						break;				
					case eVoltageUnits.uV:
						ChanParams212.InputRangeDirect = (int) (range / 1000);
						break;				

				}
			}
			else
				throw new SystemException("Direct Channel is available for channels 1 and 2 only.");
		}
		
		
		/// <summary>
		/// A unit outside the three cases changes nothing.
		/// </summary>
		public void SetSignalThreshold(int chan, eVoltageUnits vUnit, double thresh)
		{
			switch (vUnit)
			{	
				case eVoltageUnits.uV:
					ap.ChanParams[chan].SignalThreshold.uV = thresh;
					break;
				case eVoltageUnits.mV:
					ap.ChanParams[chan].SignalThreshold.mV = thresh;
					break;
				case eVoltageUnits.V:
					ap.ChanParams[chan].SignalThreshold.V = thresh;
					break;
			}
		}
		/// <summary>
		/// Changes only the gate passed in and its direct children, and does nothing unless ap's
		/// multi-trigger count is above zero.
		/// </summary>
		private int AdjustGateTreeForAveraging(nsAPI.GateNode gn)
		{	// added to ensure that the samples required for averaging are present (even if they extend beyond the core of the waveform)
			// added to allow the current gate GUI to be used to set up an averaged aquisition in freerun mode
			// returns the number of shifted samples
			double dOffset = 0;
			if (this.ap.MultiTriggerCount > 0)
			{
				// adjust gate start if required
				if (gn.TreeStart.us < gn.Start.us)
					dOffset =  gn.Start.us - gn.TreeStart.us; 
				// Both ends are taken before the start moves, so the new length stretches from the
				// new start to whichever end is later.
				double TreeEnd = gn.TreeEnd.us;
				double LocalEnd = gn.Start.us + gn.Length.us;
				// For example, a start of 10 µs, a length of 4 µs, a tree start of 8 and a tree
				// end of 20 give an offset of 2, so the start becomes 8 and the length 12.
				gn.Start.us -= dOffset;
				if (TreeEnd > LocalEnd)
					gn.Length.us = TreeEnd - gn.Start.us;						
				else
					gn.Length.us = LocalEnd - gn.Start.us;
				
				// Children move up by the same offset, which keeps each start plus child start
				// unchanged.
				foreach (nsAPI.GateNode g in gn.Children)
				{
					g.Start.us += dOffset;
				}
			}
			// The offset becomes whole samples, truncated: 2 µs at 100 MHz gives 200. No averaging
			// gives 0.
			return (int)(dOffset * this.ap.SampleRate.MHz);
		}
		
		
		/// <summary>
		/// A count above zero turns on the averaging paths in AddGate, CollectWaveformBuffer and
		/// StartCollection.
		/// </summary>
		public void SetMultiTriggerCount(int mtct)
		{
			this.ap.MultiTriggerCount = mtct;
		}
		
		public int GetMultiTriggerCount()
		{
			return this.ap.MultiTriggerCount;
		}
		
		/// <summary>
		/// Reports the holdoff in microseconds only.
		/// </summary>
		public double GetMultiTriggerHoldoff()
		{
			return this.ap.MultiTriggerHoldoff.us;
		}
		
		/// <summary>
		/// A unit outside the three cases returns 0.
		/// </summary>
		public double GetSignalThreshold(int chan, eVoltageUnits vUnit)
		{
			double ret_val;
			switch (vUnit)
			{	
				case eVoltageUnits.uV:
					ret_val = ap.ChanParams[chan].SignalThreshold.uV;
					break;
				case eVoltageUnits.mV:
					ret_val = ap.ChanParams[chan].SignalThreshold.mV;
					break;
				case eVoltageUnits.V:
					ret_val = ap.ChanParams[chan].SignalThreshold.V;
					break;
				default:
					ret_val = 0;
					break;
			}
			return ret_val;
		}


		/// <summary>
		/// Moves the parent start up by the earliest child start and makes that child start at 0. A
		/// root at 10 with children at 3 and 5 becomes 13 with children at 0 and 2.
		/// </summary>
		private void AdjustGatesForFreeRunning(nsAPI.GateNode gn)
		{
			// A tree with no children is left as it is.
			if (gn.Children.Length > 0)
			{
				double shift;
				shift = gn.Children[0].Start.us;						// find the earliest gate
				for (int i = 0; i < gn.Children.Length; i++)			// find the earliest gate
				{													
					if (gn.Children[i].Start.us < shift)
						shift = gn.Children[i].Start.us;
				}

				// the parent gate value
				gn.Start.us += shift;
			
				// shift the children
				for (int i = 0; i < gn.Children.Length; i++)
				{
					gn.Children[i].Start.us -= shift;				// move up every gate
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

		/// <summary>
		/// Writes the single ap.BNCThreshold, whatever chan is. A unit outside the three cases
		/// changes nothing.
		/// </summary>
		public void SetBNCThreshold(int chan, eVoltageUnits vUnit, double thresh)
		{
			switch (vUnit)
			{	
				case eVoltageUnits.uV:
					ap.BNCThreshold.uV = thresh;
					break;
				case eVoltageUnits.mV:
					ap.BNCThreshold.mV = thresh;
					break;
				case eVoltageUnits.V:
					ap.BNCThreshold.V = thresh;
					break;
			}
		}

		/// <summary>
		/// A unit outside the three cases returns 0.
		/// </summary>
		public double GetBNCThreshold(int chan, eVoltageUnits vUnit)
		{
			double ret_val;
			switch (vUnit)
			{	
				case eVoltageUnits.uV:
					ret_val = ap.BNCThreshold.uV;
					break;
				case eVoltageUnits.mV:
					ret_val = ap.BNCThreshold.mV;
					break;
				case eVoltageUnits.V:
					ret_val = ap.BNCThreshold.V;
					break;
				default:
					ret_val = 0;
					break;
			}
			return ret_val;
		}
		
		/// <summary>
		/// Read live from the board.
		/// </summary>
		public int TriggerCount
		{
			get
			{
				return (int)this.board.TriggerCount;
			}
		}
		public void SetInputChannel(int chan)
		{
			
			switch(chan)
			{
				// Only channel 0's input is switched, to A for 0 or B for 1. Other values
				// change nothing.
				case 0:
					((nsAPI.ChanParams_AL212)ap.ChanParams[0]).InputChannel = nsAPI.eInputChannel.A;
					break;
				case 1:
					((nsAPI.ChanParams_AL212)ap.ChanParams[0]).InputChannel = nsAPI.eInputChannel.B;
					break;
			}
		}
		/// <summary>
		/// Copies the coefficients into a new array, so later changes to the caller's array do not
		/// reach ap, and turns the filter on.
		/// </summary>
		public void SetFIRFilter(ref double[] coeff)
		{
			ap.ApplyWaveFormFIRFilter = true;
			ap.WaveFormFIRFilter = new double[coeff.Length];
			for (int i = 0; i < coeff.Length; i++)
				ap.WaveFormFIRFilter[i] = coeff[i];
				
		}

		/// <summary>
		/// Turns the filter off and leaves an empty coefficient array.
		/// </summary>
		public void ClearFIRFilter()
		{
			ap.ApplyWaveFormFIRFilter = false;
			ap.WaveFormFIRFilter = new double[0];
		}
		/// <summary>
		/// Forces a full garbage collection of all generations.
		/// </summary>
		public void GarbageCollection()
		{
			System.GC.Collect();
		}
		/// <summary>
		/// Staged in ap until the next collection.
		/// </summary>
		public void SetDisableAveraging(Boolean Disable)
		{
			this.ap.DisableAveraging = Disable;
		}
		public Boolean GetDisableAveraging()
		{
			return this.ap.DisableAveraging;
		}
		/// <summary>
		/// Staged in ap.EncTrigger, like the other encoder settings.
		/// </summary>
		public Boolean EncDualTrigger
		{      
			get          
			{
				return ap.EncTrigger.EnableDualTrigger;
			}

			set
			{
				ap.EncTrigger.EnableDualTrigger = value;
			}
		}
		public int EncDualTriggerDelay1
		{      
			get          
			{
				return ap.EncTrigger.DualTriggerDelay1;
			}

			set
			{
				ap.EncTrigger.DualTriggerDelay1 = value;
			}
		}

		public int EncDualTriggerDelay2
		{      
			get          
			{
				return ap.EncTrigger.DualTriggerDelay2;
			}

			set
			{
				ap.EncTrigger.DualTriggerDelay2 = value;
			}
		}

		/// <summary>
		/// Staged in ap until the next collection.
		/// </summary>
		public Boolean AlignedAveraging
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

		/// <summary>
		/// Clears the counters on the board at once, unlike EncClearCounters, which waits for the
		/// next StartCollection.
		/// </summary>
		public void EncClearCountersNow()
		{
			this.board.ClearEncCount();
		}

		/// <summary>
		/// Read live from the board.
		/// </summary>
		public int EncCount
		{
			get
			{
				return this.board.EncCount;
			}
		}
	}
}
