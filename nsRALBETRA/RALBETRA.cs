using System;
using System.Collections;
using System.Runtime.InteropServices;
using nsNorriRix.nsAPI;

namespace nsNorriRix.nsRALBETRA
{
	/********************************************************************/
	/*** Class AL8xGT													*/
	/***																*/
	/*** This class encapsulates the AL8xGT board class from LORBERIO_API    */
	/*** for access via COM											*/
	/********************************************************************/
	[GuidAttribute("35363BFC-4108-0080-B446-C74C03CF03D2")]
	[ClassInterface(ClassInterfaceType.AutoDual)]
	public partial class AL8xGT
	{

		//internal variables
		protected nsNorriRix.nsAPI.AL8xGT board;
		protected Result8MultiChannel mResults;
		protected bool mIsCollecting = false;
		protected AcqParams_AL8xGT ap = new AcqParams_AL8xGT();
		protected AcqParams_AL8xGT ap1 = new AcqParams_AL8xGT();
		protected ArrayList FreeRunResults = new ArrayList();
		protected double GateAdjustment = 0;

		//constructor
		public AL8xGT()
		{
		}

		/********************************************************************/
		/*** ACQUISITION PARAMETER RELATED PROPERTIES / METHODS				*/
		/********************************************************************/

		public short GetOffset(int chan)
		{
			ChanParams_AL8xGT[] cpa = (ChanParams_AL8xGT[])ap.ChanParams;
			return cpa[chan].InputOffset;
		}
		public void SetOffset(int chan, short offset)
		{
			ChanParams_AL8xGT[] cpa = (ChanParams_AL8xGT[])ap.ChanParams;
			cpa[chan].InputOffset = offset;
		}

		//encoder related; IO Pin settings
		public void SetIODirection(bool Port0, bool Port1)
		{
			ap.EncTrigger.DigitalIO_Dir0 = Port0;
			ap.EncTrigger.DigitalIO_Dir1 = Port1;
		}
		public void SetIOData(int data)
		{
			ap.EncTrigger.DigitalIO = (short)data;
		}
		public int GetIOData()
		{
			return board.EncData;
		}

		//trigger source
		public void SetTriggerSource(eTriggerSource src)
		{
			//check that the interface data types match up
			// The two enums number ManualSoftware differently, so the value goes by its name.
			AcqParams.eTriggerMode coerceVar = 0;
			coerceVar = (AcqParams.eTriggerMode)Enum.Parse(typeof(AcqParams.eTriggerMode), src.ToString());
			ap.TriggerMode = coerceVar;
		}
		public eTriggerSource GetTriggerSource()
		{
			//check that the interface data types match up
			return (eTriggerSource)Enum.Parse(typeof(eTriggerSource), ap.TriggerMode.ToString());
		}
		public void SetTriggerPolarity(byte polarity)
		{
			ap.TriggerPol = polarity;
		}
		public byte GetTriggerPolarity()
		{
			return ap.TriggerPol;
		}
		//sampling rate
		public double GetSamplingRate(eFrequencyUnits u)
		{
			switch (u)
			{
				case eFrequencyUnits.GHz:
					return ap.SampleRate.GHz;
				case eFrequencyUnits.MHz:
					return ap.SampleRate.MHz;
				case eFrequencyUnits.KHz:
					return ap.SampleRate.KHz;
				case eFrequencyUnits.Hz:
					return ap.SampleRate.Hz;
				default:
					return ap.SampleRate.MHz;
			}
		}
		public void SetSamplingRate(eFrequencyUnits u, double rate)
		{
			switch (u)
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
		//API Initialization
		//board needs to be inited and activated before the class instance
		//can be created and used
		public short Initialize(bool HighSpeed)
		{
			try
			{
				board = new nsNorriRix.nsAPI.AL8xGT(0, 2, HighSpeed);
				return 1;
			}
			catch (Exception ex)
			{
				throw new SystemException(ex.Message);
			}
		}
		public short InitializewBrdNum(int boardnumber, bool HighSpeed)
		{
			try
			{
				board = new nsNorriRix.nsAPI.AL8xGT(boardnumber, 2, HighSpeed);
				return 1;
			}
			catch (Exception ex)
			{
				throw new SystemException(ex.Message);
			}
		}

		//board properties; pass thru properties
		public string BoardType
		{
			get	{ return board.BoardType;}
		}
		public string SerialNumber
		{
			get { return board.SerialNumber.ToString(); }
		}
		public int OEMNumber
		{
			get { return board.OEMNumber; }
		}
		public int subVendorID
		{
			get { return board.subVendorID; }
		}
		public int subSystemID
		{
			get { return board.subSystemID; }
		}
		public string Diagnostics
		{
			get { return board.Diagnostics; }
		}

		/********************************************************************/
		/*** Single Shot / General Methods									*/
		/********************************************************************/

		//single shot data collection
		//returns an object which can be variant or byte because short[] is
		//not supported by vbscript.
		public object CollectWaveformBuffer(int chan)
		{
			if (mIsCollecting)
			{
				return new short[0];
			}
			try
			{
				// Cleared again on both the success and the exception path, so a failed collection
				// does not block later calls.
				mIsCollecting = true;
				ChanParams_AL8xGT[] cpa = (ChanParams_AL8xGT[])ap.ChanParams;
				for (int i = 0; i < ap.ChanParams.Length; i++)
				{
					// ADOffset is reset to zero on every channel before each single-shot
					// collection.
					cpa[i].ADOffset = 0;
				}
				// With MultiTriggerCount above zero this widens the root gate of channel 0 in a
				// copy of ap, and returns how many samples the waveform gate now sits
				// before the requested start.
				AcqParams_AL8xGT apc = (AcqParams_AL8xGT)ap.Clone();
				int GateAdjustment = AdjustGateTreeForAveraging(apc.ChanParams[0].GateTree);
				Result8MultiChannel res = board.CollectAllChannels_Sync(apc);
				// Kept so GetGateResults, GetGateResults1 and AcquisitionStart read this shot's
				// data.
				mResults = res;

				// Drops the leading samples that the averaging adjustment added, so index 0 lines
				// up with the requested gate start. For example, 300 extra samples at the front of
				// a 2000-sample record leave 1700 samples.
				short[] wf = new short[res.Channel[chan].Waveform.Length - GateAdjustment];
				for (int i = 0; i < res.Channel[chan].Waveform.Length - GateAdjustment; i++)
				{
					wf[i] = res.Channel[chan].Waveform8[i + GateAdjustment];
				}
				mIsCollecting = false;
				return wf;
			}
			catch (Exception ex)
			{
				mIsCollecting = false;
				throw new SystemException(ex.Message);
			}

		}
		//gate results retrieval:
		// return ArrayList of all results
		public ArrayList GetGateResults(string GateID, int chan)
		{
			try
			{
				ArrayList r = new ArrayList();
				// The list order is fixed and callers index into it: 0 PPF, 1 PP, 2 TPP, 3 TRE, 4
				// NPF, 5 NP, 6 TNP, 7 TFE, 8 REF, 9 FEF, 10 start in us.
				r.Add(mResults.Channel[chan].PPF(GateID));
				r.Add(mResults.Channel[chan].PP_Byte(GateID));
				r.Add(mResults.Channel[chan].TPP_Time(GateID, ResultBase.eTimeReference.Absolute).us);
				r.Add(mResults.Channel[chan].TRE_Time(GateID, ResultBase.eTimeReference.Absolute).us);
				r.Add(mResults.Channel[chan].NPF(GateID));
				r.Add(mResults.Channel[chan].NP_Byte(GateID));
				r.Add(mResults.Channel[chan].TNP_Time(GateID, ResultBase.eTimeReference.Absolute).us);
				r.Add(mResults.Channel[chan].TFE_Time(GateID, ResultBase.eTimeReference.Absolute).us);
				r.Add(mResults.Channel[chan].REF(GateID));
				r.Add(mResults.Channel[chan].FEF(GateID));
				// Dividing a sample count by the rate in MHz gives microseconds. For example, 500
				// samples at 100 MHz is 5 us.
				r.Add(mResults.Channel[chan].Start_Samples(GateID, ResultBase.eTimeReference.Absolute) / mResults.Channel[chan].ap.SampleRate.MHz);
				// For gate IDs that contain "SF", slot 0 takes the REF flag and slot 2 takes the
				// TRE time, in place of PPF and TPP.
				if (GateID.IndexOf("SF") >= 0)
				{
					r[0] = r[8];
					r[2] = r[3];
				}
				return r;
			}
			catch
			{
				throw new SystemException("Results for " + GateID + " not available");
			}
		}
		public GateResults GetGateResults1(string GateID, int chan)
		{
			try
			{
				GateResults r = new GateResults();
				r.PPF = mResults.Channel[chan].PPF(GateID);
				r.PP = mResults.Channel[chan].PP_Byte(GateID);
				// As in GetGateResults, the times and AbsStart are measured from the trigger.
				r.TPP = mResults.Channel[chan].TPP_Time(GateID, ResultBase.eTimeReference.Absolute).us;
				r.TRE = mResults.Channel[chan].TRE_Time(GateID, ResultBase.eTimeReference.Absolute).us;
				r.NPF = mResults.Channel[chan].NPF(GateID);
				r.NP = mResults.Channel[chan].NP_Byte(GateID);
				r.TNP = mResults.Channel[chan].TNP_Time(GateID, ResultBase.eTimeReference.Absolute).us;
				r.TFE = mResults.Channel[chan].TFE_Time(GateID, ResultBase.eTimeReference.Absolute).us;
				r.REF = mResults.Channel[chan].REF(GateID);
				r.FEF = mResults.Channel[chan].FEF(GateID);
				r.AbsStart = mResults.Channel[chan].Start_Samples(GateID, ResultBase.eTimeReference.Absolute) / mResults.Channel[chan].ap.SampleRate.MHz;
				return r;
			}
			catch
			{
				throw new SystemException("Results for " + GateID + " not available");
			}
		}

		/********************************************************************/
		/*** Method for Explicit Getting / Setting							*/
		/********************************************************************/

		//input range

		public double GetInputRange(short chan, eVoltageUnits u)
		{
			switch (u)
			{
				case eVoltageUnits.uV:
					return ap.ChanParams[chan].InputRange.uV;
				case eVoltageUnits.mV:
					return ap.ChanParams[chan].InputRange.mV;
				default:
					return ap.ChanParams[chan].InputRange.V;
			}
		}
		public void SetInputRange(short chan, eVoltageUnits u, double v)
		{
			Voltage vin = new Voltage();
			switch (u)
			{
				case eVoltageUnits.uV:
					vin.uV = v;
					break;
				case eVoltageUnits.mV:
					vin.mV = v;
					break;
				default:
					vin.V = v;
					break;
			}
			ap.ChanParams[chan].InputRange = vin;

		}
		//add a gate
		//if the gate is an absolute gate on the WF input, then remove
		//any present gates and setup the absolute gate
		//note that there is no way to delete an existing child gate
		//once its added
		public void AddGate(string ID, double start, double length, double threshold, string follows, int chan)
		{
			Time start_t = new Time(start);
			Time length_t = new Time(length);
			// A null tree or the ID "ABS" replaces the whole tree for this channel with a new
			// root. Earlier gates are discarded.
			if (ap.ChanParams[chan].GateTree == null | ID == "ABS")
			{
				ap.ChanParams[chan].GateTree = new GateNode(ID, ID, start_t, length_t, threshold, chan);
			}
			else
			{
				// Defaults to the zero edge mode. Falling-edge mode is picked only when the board
				// is not in rising-edge mode and the threshold is negative.
				nsNorriRix.nsAPI.eEdgeMode mode = 0;
				if (!board.RisingEdgeMode)
				{
					if (threshold < 0)
						mode = nsNorriRix.nsAPI.eEdgeMode.Falling;
				}

				ap.ChanParams[chan].GateTree.Add(ID, ID, start_t, length_t, threshold, mode, follows, chan);
			}

			// With multi-trigger averaging the board also gets the software gate tree, always
			// taken from channel 0.
			if (ap.MultiTriggerCount > 0)
			{
				board.SetSWGateTree(ap.ChanParams[0].GateTree);
			}
		}

		/********************************************************************/
		/*** Free Run Utility Methods										*/
		/********************************************************************/

		//retrieves vbscript compliant objects of time results of a given
		//gate and chan
		public object GetTimeResults(string gateID, eResultType type, int chan)
		{
			// One entry per stored free-run record. An empty store returns an empty array.
			double[] FRResults = new double[FreeRunResults.Count];
			try
			{
				for (int i = 0; i < FreeRunResults.Count; i++)
				{
					Result8MultiChannel mc = (Result8MultiChannel)FreeRunResults[i];
					Result8 r = mc.Channel[chan];
					// A type that is not a time type leaves the entries at 0.
					if (type == eResultType.TPP)
						FRResults[i] = r.TPP_Time(gateID, ResultBase.eTimeReference.FromWFStart).us;
					else if (type == eResultType.TRE)
						FRResults[i] = r.TRE_Time(gateID, ResultBase.eTimeReference.FromWFStart).us;
					if (type == eResultType.TNP)
						FRResults[i] = r.TNP_Time(gateID, ResultBase.eTimeReference.FromWFStart).us;
					else if (type == eResultType.TFE)
						FRResults[i] = r.TFE_Time(gateID, ResultBase.eTimeReference.FromWFStart).us;
				}
				return FRResults;
			}
			catch
			{
				throw new System.SystemException("requested data not available");
			}

		}
		//retrieves vbscript compliant objects of peak amplitude results
		//of a given gate and chan
		public object GetPeakResults(string gateID, eResultType type, int chan)
		{
			short[] FRResults = new short[FreeRunResults.Count];
			try
			{
				for (int i = 0; i < FreeRunResults.Count; i++)
				{
					Result8MultiChannel mc = (Result8MultiChannel)FreeRunResults[i];
					Result8 r = mc.Channel[chan];
					// Types other than PP and NP leave the entries at 0.
					if (type == eResultType.PP)
						FRResults[i] = r.PP_Byte(gateID);
					else if (type == eResultType.NP)
						FRResults[i] = r.NP_Byte(gateID);
				}
				return FRResults;
			}
			catch
			{
				throw new System.SystemException("requested data not available");
			}

		}
		//retrieves vbscript compliant objects of flag results
		//eg. PPF, NPF, REF, FEF
		public object GetResultFlags(string gateID, eResultType type, int chan)
		{
			bool[] FRResults = new bool[FreeRunResults.Count];
			try
			{
				for (int i = 0; i < FreeRunResults.Count; i++)
				{
					Result8MultiChannel mc = (Result8MultiChannel)FreeRunResults[i];
					Result8 r = mc.Channel[chan];
					// Types other than the four flags leave the entries false.
					if (type == eResultType.PPF)
						FRResults[i] = r.PPF(gateID);
					else if (type == eResultType.NPF)
						FRResults[i] = r.NPF(gateID);
					else if (type == eResultType.REF)
						FRResults[i] = r.REF(gateID);
					else if (type == eResultType.FEF)
						FRResults[i] = r.FEF(gateID);
				}
				return FRResults;
			}
			catch
			{
				throw new System.SystemException("requested data not available");
			}

		}

		//start a free running collection
		//for free running it is necessary to maintain two separate
		//AcqParam objects to accomodate adjustments for gate tree 
		//and waveform gate
		public void StartCollection(int trigsBetweenWFs)
		{
			// The free-run adjustments below change gate starts and lengths. They work on this
			// clone so that ap keeps the user's values for later single shots.
			ap1 = (AcqParams_AL8xGT)ap.Clone();
			//apply adjustments for WaveformGate
			for (int i = 0; i < ap1.ChanParams.Length; i++)
			{
				if (ap1.ChanParams[i].GateTree != null)
				{
					AdjustGatesForFreeRunning(ap1.ChanParams[i].GateTree);
					if (ap1.MultiTriggerCount > 0)
					{
						// Adjusts the tree of the channel the loop is on.
						AdjustGateTreeForAveraging(ap1.ChanParams[i].GateTree);
					}
					// Runs after the start shifts, so the waveform gate is set up on the adjusted
					// tree.
					SetupWFGate(ap1.ChanParams[i].GateTree);
				}
			}

			board.StartCollection(ap1, trigsBetweenWFs);
			// Resets the flag on ap1 and ap after the board has taken it, so a clear goes with
			// this start only.
			ap1.EncTrigger.ClearCounters = false;
			ap.EncTrigger.ClearCounters = false;
		}

		//stop the free running collection
		//free running collection will continue until this method is called
		public void StopCollection()
		{
			board.StopCollection();
		}
		//collect the free running collection equal to trigger count
		//return int = new trigger count
		public int CollectFreeRunning(int triggerCount, int chan)
		{
			try
			{
				// Appends every returned record to FreeRunResults, which grows until ClearResults
				// is called.
				Result8MultiChannel[] res = board.CollectFreeRunning(triggerCount);
				for (int i = 0; i < res.Length; i++)
				{
					FreeRunResults.Add(res[i]);
				}
				// An empty result array leaves mResults as it was.
				if (res.Length > 0)
					mResults = res[res.Length - 1];
				return res.Length;
			}
			catch (Exception ex)
			{
				throw new SystemException(ex.Message);
			}
		}
		//returns the last full waveform buffer of a free run 
		//collection
		//this method needs the Collect() method to be used on regular
		//intervals. During this time the board is free to add junk records
		//in FreeRunResults which causes the real waveform buffers to be
		//lost. 
		//In addition to that, the collection of the waveforms has shown
		//to interfere with the continuity of the free running mode.
		public object GetLastWaveform(int chan)
		{
			// Searches from the newest record back for one that holds a full-length download.
			// Shorter records are skipped.
			for (int i = FreeRunResults.Count - 1; i >= 0; i--)
			{
				Result8MultiChannel mc = (Result8MultiChannel)FreeRunResults[i];
				Result8 r = mc.Channel[chan];
				if (r.Waveform.Length >= board.FullWFDownloadLength)
				{
					short[] wf = new short[r.Waveform.Length];
					for (int j = 0; j < r.Waveform.Length; j++)
					{
						wf[j] = r.Waveform8[j];
					}
					return wf;
				}
			}
			// Thrown when no stored record has a full waveform, including when the store is empty.
			throw new SystemException("requested waveform not available");
		}

		//this function returns only those samples that are used for the
		//waveform gate calculations. Adjustment of the results based on
		//difference of waveform / gt triggers and add on mode is required
		public object GetFreeRunningWaveform(int index, int chan)
		{
			try
			{
				Result8MultiChannel mc = (Result8MultiChannel)FreeRunResults[index];
				Result8 r = mc.Channel[chan];
				// StartOffset is where the waveform gate begins inside the stored record, in
				// samples.
				int StartOffset = 0;

				// When WF follows a gate other than ABS, the offset is the WF start plus the
				// parent's edge sample. For example, 2 us at 100 MHz plus edge sample 50 gives
				// 250.
				if (ap1.ChanParams[chan].GateTree.Parent("WF") != "ABS")

				{
					int WF_Start_Sample;

					string WaveFormParent = ap1.ChanParams[chan].GateTree.Parent("WF");
					// The edge used for the parent follows the board's current edge mode, read
					// when this method is called.
					if (RisingEdgeMode == true)
					{
						WF_Start_Sample = r.TRE_Samples(WaveFormParent, ResultBase.eTimeReference.FromWFStart);
					}
					else
					{
						WF_Start_Sample = r.TFE_Samples(WaveFormParent, ResultBase.eTimeReference.FromWFStart);
					}
					StartOffset = (int)(
						(ap.ChanParams[chan].GateTree.Gate("WF").Start.us
						* ap1.SampleRate.MHz) + WF_Start_Sample);

				}

				// A record whose length is not tree length × rate is taken to start at AcqStart,
				// so the tree's distance from AcqStart is added. For example, (12 - 10) us × 100
				// MHz adds 200 samples.
				if (r.Waveform.Length !=
					(int)(ap1.ChanParams[chan].GateTree.Length.us
					* ap1.SampleRate.MHz))
				{
					StartOffset += (int)(
						(ap1.ChanParams[chan].GateTree.Start.us
						- ap1.AcqStart.us)
						* ap1.SampleRate.MHz);
				}
				int length = (int)(ap1.ChanParams[chan].GateTree.Length.us * ap1.SampleRate.MHz);
				short[] wf = new short[length];
				for (int i = 0; i < length; i++)
				{
					// Samples outside the record are left as 0, so the result always has the full
					// gate length.
					if (i + StartOffset >= 0 & i + StartOffset < r.Waveform.Length)
					{
						wf[i] = r.Waveform8[i + StartOffset];
					}
				}
				return wf;
			}
			catch
			{
				throw new SystemException("requested waveform data not available");
			}
		}

		//method to return the acquisition start time used for the last
		//single shot collection or the last free run collection.
		public double AcquisitionStart(int chan)
		{
			// Uses the parameters stored with the latest result, which is either the last single
			// shot or the last record from CollectFreeRunning.
			return mResults.Channel[chan].ap.AcqStart.us;
		}

		/********************************************************************/
		/*** Encoder Trigger related Properties/ Methods, SetIODirection,   */
		/*** SetIOData and GetIOData are in the AcqParams section above     */
		/********************************************************************/

		public int EncTriggerLowerLimit
		{
			get { return ap.EncTrigger.LowerLimitPosition; }
			set { ap.EncTrigger.LowerLimitPosition = value; }
		}
		public int EncTriggerUpperLimit
		{
			get { return ap.EncTrigger.UpperLimitPosition; }
			set { ap.EncTrigger.UpperLimitPosition = value; }
		}
		public eEncoderMode EncTriggerMode
		{
			get { return (eEncoderMode)ap.EncTrigger.Mode; }
			set { ap.EncTrigger.Mode = (nsAPI.EncTrigger.eEncoderMode)value; }
		}
		public short EncTriggerIncrement
		{
			get { return ap.EncTrigger.Increment; }
			set { ap.EncTrigger.Increment = value; }
		}
		public byte EncTriggerSelect
		{
			get { return ap.EncTrigger.Select; }
			set { ap.EncTrigger.Select = value; }
		}
		public void EncTriggerScanLineStart()
		{
			board.EncTrigMultiShotStart();
		}
		public void EncClearCounters()
		{
			ap.EncTrigger.ClearCounters = true;
		}

		//clear the results ArrayList of free run results
		public void ClearResults()
		{
			FreeRunResults.Clear();
		}
		//number of results in FreeRunResults
		public int ResultCount
		{
			get
			{
				return FreeRunResults.Count;
			}
		}
		public bool RisingEdgeMode
		{
			get { return board.RisingEdgeMode; }
			set { board.RisingEdgeMode = value; }
		}
		public void SetNumberOfChannels(int chans)
		{
			// Only 1 or 2 channels are accepted. Anything else throws before the board is touched.
			if ((chans == 1) || (chans == 2))
				board.SetNumChannels(chans);
			else
				throw new SystemException("Valid Number of Channels = 1 or 2");
		}
		//Multi Trigger Properties
		public void SetMultiTriggerCount(int mtct)
		{
			ap.MultiTriggerCount = mtct;
		}
		public int GetMultiTriggerCount()
		{
			return ap.MultiTriggerCount;
		}
		public double GetMultiTriggerHoldoff()
		{
			return ap.MultiTriggerHoldoff.us;
		}
		//NL thresholds
		public void SetSignalThreshold(int chan, eVoltageUnits vUnit, double thresh)
		{
			switch (vUnit)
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
				default:
					break;
			}
		}
		public double GetSignalThreshold(int chan, eVoltageUnits vUnit)
		{
			switch (vUnit)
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
		//Trigger and Encoder counters
		public int TriggerCount
		{
			get
			{
				return (int)board.TriggerCount;
			}
		}
		public int EncCount
		{
			get
			{
				return board.EncCount;
			}
		}
		//BNCThreshold
		public void SetBNCThreshold(int chan, eVoltageUnits vUnit, double thresh)
		{
			switch (vUnit)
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
				default:
					break;
			}
		}
		public double GetBNCThreshold(int chan, eVoltageUnits vUnit)
		{
			switch (vUnit)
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

		//AdvancedTrigger
		public void SetAdvancedTriggerValue(int data)
		{
			ap.AdvancedTriggerValue = data;
		}

		//Garbage Collection
		public void GarbageCollection()
		{
			// Forces a full collection, which can release large result records once ClearResults
			// has dropped them.
			GC.Collect();
		}

		public void SetDisableAveraging(bool Disable)
		{
			ap.DisableAveraging = Disable;
		}

		public bool GetDisableAveraging()
		{
			return ap.DisableAveraging;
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

		public void SetTriggerOutputWidth(int i)
		{
			// The integer is cast straight to the enum with no range check.
			ap.triggerWidth = (AcqParams_AL8xGT.eTriggerWidth)i;
		}
		public void SetTriggerArmControl(bool useArm)
		{
			ap.UseArmTrigger = useArm;
		}
		public void ArmTriggers(byte NumTriggers)
		{
			board.ArmTriggers(NumTriggers);
		}

		//private helper method
		//This method returns the number of samples by which the WF gate is
		//actually displaced from the internal "copy" of the AcqParams
		private int AdjustGateTreeForAveraging(GateNode gn)
		{
			double AdjustTime = 0.0;
			// Example: tree start 2 us, gate start 5 us, length 10 us, tree end 20 us. AdjustTime
			// is 3, the start becomes 2, the length becomes 18 because 20 is past 15, children
			// move by +3, and at 100 MHz it returns 300.
			if (ap.MultiTriggerCount > 0)        // fast multi-trigger averaging through board.
			{
				if (gn.TreeStart.us < gn.Start.us)
				{
					AdjustTime = gn.Start.us - gn.TreeStart.us;
				}
				double TreeEnd = gn.TreeEnd.us;
				// GateEnd is taken before the start moves, so it is the original end.
				double GateEnd = gn.Start.us + gn.Length.us;

				gn.Start.us -= AdjustTime;
				if (TreeEnd > GateEnd)
				{
					gn.Length.us = TreeEnd - gn.Start.us;
				}
				else
				{
					gn.Length.us = GateEnd - gn.Start.us;
				}

				foreach (GateNode child in gn.Children)
				{
					child.Start.us += AdjustTime;
				}
			}


			// Truncated toward zero. For example, 0.015 us at 100 MHz gives 1 sample.
			return (int)(AdjustTime * ap.SampleRate.MHz);
		}
		private void SetupWFGate(GateNode gn)
		{
			WFGate.SetupWFGate(gn);
		}
		//Waveform gate adjustment for free running.
		private void AdjustGatesForFreeRunning(GateNode gn)
		{
			if (gn.Children.Length > 0)
			{
				double minimum = gn.Children[0].Start.us;
				for (int i = 0; i < gn.Children.Length; i++)
				{
					if (gn.Children[i].Start.us < minimum)
					{
						minimum = gn.Children[i].Start.us;
					}
				}
				gn.Start.us += minimum;
				for (int i = 0; i < gn.Children.Length; i++)
				{
					gn.Children[i].Start.us -= minimum;
				}
			}
		}
	}

	//Public Enums
	[GuidAttribute("35363BFC-0000-0001-B446-C74C03CF03D3")]
	public enum eFrequencyUnits
	{
		Hz = 0,
		KHz,
		MHz,
		GHz,
	};
	[GuidAttribute("35363BFC-0000-0001-B446-C74C03CF03D0")]
	public enum eThresholdTriggerSource
	{
		ChanA = 0,
		ChanB,
		ChanC,
		ChanD,
		LogicExp1,
		LogicExp2,
	};

	[GuidAttribute("35363BFC-0000-0001-B446-C74C03CF03D5")]
	public enum eEncoderMode
	{
		Quadrature = 0,
		StepDirection,
		CWCCW
	};

	[GuidAttribute("35363BFC-0000-0001-B446-C74C03CF03D7")]
	public enum eResultType
	{
		PPF = 0,
		NPF,
		REF,
		FEF,
		PP,
		NP,
		TPP,
		TRE,
		TNP,
		TFE
	};

	[GuidAttribute("35363BFC-0000-0001-B446-C74C03CF03D8")]
	public enum eTGCMode
	{
		Absolute = 0,
		Gated,
	};

	/********************************************************************/
	/*** Class GateResults												*/
	/***																*/
	/*** Simple structure to be used in COM usage							*/
	/********************************************************************/
	[ClassInterface(ClassInterfaceType.AutoDual)]
	[GuidAttribute("35363BFC-0000-0002-B446-C74C03CF03D1")]
	public class GateResults
	{
		//Internal Variables
		public bool PPF;
		public short PP;
		public double TPP;
		public double TRE;
		public bool NPF;
		public short NP;
		public double TNP;
		public double TFE;
		public bool REF;
		public bool FEF;
		public double AbsStart;
		//Constructor
		public GateResults()
		{
		}
	}

	//	Class Version encapsulates the version number of the Assembly
	//	within the class "Version" which can be accessed by VBScript clients
	public class Version
	{
		public Version()
		{
		}
		//	this method returns an instance of the current running assembly for COM usage
		public System.Reflection.Assembly GetAssembly()
		{
			return System.Reflection.Assembly.GetExecutingAssembly();
		}

		//	this method returns the assembly version string
		public string FullName()
		{
			System.Reflection.Assembly assembly;
			assembly = System.Reflection.Assembly.GetExecutingAssembly();
			return assembly.FullName;
		}
	}

}
