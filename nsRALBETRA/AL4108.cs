using System;
using System.Collections;

namespace nsNorriRix.nsRALBETRA
{

	/// <summary>Class which implements NorriRix AL5100 COMAPI interface</summary>
	[System.Runtime.InteropServices.ClassInterfaceAttribute(System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]
	[System.Runtime.InteropServices.GuidAttribute("35363BFC-4108-0002-B446-C74C03CF03D2")]
	public partial class AL4108
	{
		public AL4108()
		{
		}
		protected nsAPI.AL4108 board;
		protected nsAPI.Result8MultiChannel mResults;
		protected bool mIsCollecting=false;
		protected nsAPI.AcqParams_AL4108 ap=new nsAPI.AcqParams_AL4108();
		protected nsAPI.AcqParams_AL4108 ap1=new nsAPI.AcqParams_AL4108();
		protected ArrayList FreeRunResults=new ArrayList();
		protected double GateAdjustment=0;

		/// <summary>This method retrieves the input range offset for the selected channel.</summary>
		/// <param name="chan">Channel number.  The range of valid values for this parameter is 0-3.</param>
		/// <returns>Input offset.  This is a 16 bit value.</returns>
		public short GetOffset(int chan)
		{
			// The cast needs ChanParams to hold AL4108 channel parameters. chan is not checked,
			// and an index outside the array throws.
			nsAPI.ChanParams_AL4108[] chanp=(nsAPI.ChanParams_AL4108[])ap.ChanParams;
			return chanp[chan].InputOffset;
		}

		/// <summary>This method sets the input range offset for the selected channel.</summary>
		/// <param name="chan">Channel number.  The range of valid values for this parameter is 0-3.</param>
		/// <param name="offset">Input offset.  This is a 16 bit value.</param>
		public void SetOffset(int chan,short offset)
		{
			nsAPI.ChanParams_AL4108[] chanp=(nsAPI.ChanParams_AL4108[])ap.ChanParams;
			chanp[chan].InputOffset=offset;
		}

		/// <summary>This method sets digital IO pins to input or output.  When set to output, the pins are useful to trigger other instruments.</summary>
		/// <param name="Port0">Pin group #0 - True:output, False: input</param>
		/// <param name="Port1">Pin group #1 - True:output, False: input</param>
		public void SetIODirection(bool Port0,bool Port1)
		{
			ap.EncTrigger.DigitalIO_Dir0=Port0;
			ap.EncTrigger.DigitalIO_Dir1=Port1;
		}

		/// <summary>This method allows the user to set the digital IO lines if they are in output mode.</summary>
		/// <param name="data">this is a 16 bit value.  the lower byte sets group 0, the upper byte sets group 1.  A high on the pin is equal to 1</param>
		public void SetIOData(int data)
		{
			// The cast to short keeps only the low 16 bits of data.
			ap.EncTrigger.DigitalIO=(short)data;
		}

		/// <summary>This method retrieves the state of the digital IO pins.</summary>
		/// <returns>16 bits which indicate the status of the pins</returns>
		public int GetIOData()
		{
			return board.EncData;
		}

		/// <summary>This method sets the trigger source.</summary>
		/// <param name="src">Trigger source.</param>
		public void SetTriggerSource(eTriggerSource src)
		{
			nsAPI.AcqParams.eTriggerMode tm=new nsAPI.AcqParams.eTriggerMode();
			// The two enums number ManualSoftware differently, so the value goes by its name.
			tm=(nsAPI.AcqParams.eTriggerMode)Enum.Parse(typeof(nsAPI.AcqParams.eTriggerMode), src.ToString());
			ap.TriggerMode=tm;
		}

		/// <summary>This method retrieves the trigger source.</summary>
		/// <returns>Trigger source.</returns>
		public eTriggerSource GetTriggerSource()
		{
			return (eTriggerSource)Enum.Parse(typeof(eTriggerSource), ap.TriggerMode.ToString());
		}

		/// <summary>This parameter sets the trigger polarity.</summary>
		/// <param name="polarity">Trigger polarities are bitwise twiddled.  Bit position indicates whether the polarity is inversion (Not Set) or direct (Set), including reporting of ETS or Ultra Precision borrowed triggers.</param>
		public void SetTriggerPolarity(byte polarity)
		{
			ap.TriggerPol=polarity;
		}

		/// <summary>This method retrieves the trigger polarities.</summary>
		/// <returns>Trigger polarities are bitwise twiddled.  Bit position indicates whether the polarity is inversion (Not Set) or direct (Set), including reporting of ETS or Ultra Precision borrowed triggers.</returns>
		public byte GetTriggerPolarity()
		{
			return ap.TriggerPol;
		}

		/// <summary>This method returns the sampling rate.</summary>
		/// <param name="u">Preferred Sample Units</param>
		/// <returns>Preferred Sample Units</returns>
		public double GetSamplingRate(eFrequencyUnits u)
		{
			switch(u)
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

		/// <summary>This method sets the sampling rate.</summary>
		/// <param name="u">Sample rate units</param>
		/// <param name="rate">Sample rate value</param>
		public void SetSamplingRate(eFrequencyUnits u,double rate)
		{
			switch(u)
			{
				case eFrequencyUnits.GHz:
					 ap.SampleRate.GHz=rate;
					 break;
				case eFrequencyUnits.MHz:
					ap.SampleRate.MHz=rate;
					break;
				case eFrequencyUnits.KHz:
					ap.SampleRate.KHz=rate;
					break;
				case eFrequencyUnits.Hz:
					ap.SampleRate.Hz=rate;
					break;
				default:
					ap.SampleRate.MHz=rate;
					break;
			}
		}


		/// <summary>This method initializes the instrument.  It must be called before any other method.</summary>
		/// <returns>1 for success</returns>
		public short Initialize()
		{
			try
			{
			board=new nsAPI.AL4108();
			return 1;
			}
			catch(Exception e)
			{
                throw new System.SystemException(e.Message);
			}
		}

		public short InitializewBrdNum(int boardnumber)
		{
			try
			{
				board=new nsAPI.AL4108(boardnumber);
				return 1;
			}
			catch(Exception e)
			{
                throw new System.SystemException(e.Message);
			}
		}


		/// <summary>This method returns the NorriRix board type</summary>
		/// <returns>NorriRix board type.  e.g.;AL4108</returns>
		public string BoardType
		{
			get
			{
				return board.BoardType;
			}
		}


		/// <summary>This method returns the serial number of the NorriRix board.</summary>
		/// <returns>Serial number of the board.</returns>
		public string SerialNumber
		{
			get
			{
				return board.SerialNumber.ToString();
			}
		}


		/// <summary>This value is defined by Acqiris.  It indicates backward compatibility of the acqiris firmware.</summary>
		/// <returns>Get OEM number</returns>
		public int OEMNumber
		{
			get
			{
				return board.OEMNumber;
			}
		}


		/// <summary>This value is defined by PCI spec.</summary>
		/// <returns>Get subVendorID number</returns>
		public int subVendorID
		{
			get
			{
				return board.subVendorID;
			}
		}

		/// <summary>This value is defined by PCI spec.</summary>
		/// <returns>Get subsystemID</returns>
		public int subSystemID
		{
			get
			{
				return board.subSystemID;
			}
		}

		/// <summary>This method returns diagnostic information</summary>
		/// <returns>String containing diagnostic information</returns>
		public string Diagnostics
		{
			get
			{
				return board.Diagnostics;
			}
		}

		/// <summary>This method collects a single waveform.</summary>
		/// <param name="chan">number of the channel to digitize</param>
		/// <returns>An object which contains an array of shorts representing the waveform</returns>
		public object CollectWaveformBuffer(int chan)
		{
			// A call that arrives while a collection is in progress gets an empty array instead of
			// an exception, so callers have to check the length.
			if(mIsCollecting==true) return new short[0];
			try
			{
				mIsCollecting=true;
				nsAPI.ChanParams_AL4108[] cp=(nsAPI.ChanParams_AL4108[])ap.ChanParams;
				for(int i=0;i<ap.ChanParams.Length;i++)
				{
					// Every channel is forced to zero AD offset and source 0 before each single
					// shot. This overwrites any direct-channel choice made with SetDirectChannel.
					cp[i].ADOffset=(short)0;
					cp[i].Source=0;
				}
				// This adjusts a copy of ap, so under averaging the channel 0 gate tree in ap is
				// left as set. The returned sample count is the number of leading samples cut from
				// the waveform below.
				nsAPI.AcqParams_AL4108 acq=(nsAPI.AcqParams_AL4108)ap.Clone();
				int length=AdjustGateTreeForAveraging(acq.ChanParams[0].GateTree);
				nsAPI.Result8MultiChannel r=board.CollectAllChannels_Sync(acq);
				// Kept so that GetGateResults, GetGateResults1 and AcquisitionStart report on this
				// shot.
				mResults=r;
				// The first `length` samples are dropped so that sample 0 matches the un-adjusted
				// gate start. If `length` is larger than the waveform, the array size is negative
				// and the catch rethrows.
				short[] wf=new short[r.Channel[chan].Waveform.Length-length];
				for(int i=0;i<r.Channel[chan].Waveform.Length-length;i++)
				{
					wf[i]=r.Channel[chan].Waveform8[i+length];
				}
				mIsCollecting=false;
				return wf;
			}
			catch(Exception e)
			{
				// The flag is reset on failure as well; otherwise every later call would return an
				// empty array.
				mIsCollecting=false;
                throw new System.SystemException(e.Message);
			}
		}


		/// <summary>This method retrieves results for the defined Gate.  This method returns all results in an ArrayList.  The data is also returned individually in methods below.</summary>
		/// <param name="GateID">This is the name of the Gate to retrieve results for.  This gate must have been added with the AddGate method.</param>
		/// <param name="chan">This is the channel from which to retrieve results.</param>
		/// <returns>ArrayList object containing results: (Object[11])
		///		[0] : PPF Reference Edge Found (bool)
		///		[1] : Reference Edge (byte)
		///		[2] : Reference Edge Time (us)
		///		[3] : Reference Edge Zero Crossing Time (us)
		///		[4] : PPF Terminal Edge Found (bool)
		///		[5] : Terminal Edge (byte)
		///		[6] : Terminal Edge Time (us)
		///		[7] : Terminal Edge Zero Crossing Time (us)
		///		[8] : Rising Edge Found (bool)
		///		[9] : Falling Edge Found (bool)
		///		[10] : Time of first sample in ArrayList[] (us)
		///	</returns>
		public ArrayList GetGateResults(string GateID,int chan)
		{
			try
			{
				ArrayList al=new ArrayList();
				al.Add(mResults.Channel[chan].PPF(GateID));
				al.Add(mResults.Channel[chan].PP_Byte(GateID));
				al.Add(mResults.Channel[chan].TPP_Time(GateID,nsAPI.ResultBase.eTimeReference.Absolute).us);
				al.Add(mResults.Channel[chan].TRE_Time(GateID,nsAPI.ResultBase.eTimeReference.Absolute).us);
				al.Add(mResults.Channel[chan].NPF(GateID));
				al.Add(mResults.Channel[chan].NP_Byte(GateID));
				al.Add(mResults.Channel[chan].TNP_Time(GateID,nsAPI.ResultBase.eTimeReference.Absolute).us);
				al.Add(mResults.Channel[chan].TFE_Time(GateID,nsAPI.ResultBase.eTimeReference.Absolute).us);
				al.Add(mResults.Channel[chan].REF(GateID));
				al.Add(mResults.Channel[chan].FEF(GateID));
				// Start in samples divided by MHz gives microseconds, e.g. 500 samples at 100 MHz
				// is 5 us. It uses the rate stored with the result, not the current setting.
				al.Add((mResults.Channel[chan].Start_Samples(GateID,nsAPI.ResultBase.eTimeReference.Absolute))/mResults.Channel[chan].ap.SampleRate.MHz);
				// For gates whose ID contains "SF", the rising-edge flag and the rising
				// zero-crossing time replace slots 0 and 2.
				if(GateID.IndexOf("SF")>=0)
				{
					al[0]=al[8];
					al[2]=al[3];
				}
				return al;
			}
			catch
			{
                throw new System.SystemException("Results for "+GateID+" not available");
			}
		}

		/// <summary>This method retrieves results for the defined Gate.  This method returns all results in an ArrayList.  The data is also returned individually in methods below.</summary>
		/// <param name="GateID">This is the name of the Gate to retrieve results for.  This gate must have been added with the AddGate method.</param>
		/// <param name="chan">This is the channel to retrieve results from</param>
		/// <returns>GateResults object containing results
		///		GateResults.PPF: found any edge
		///		GateResults.PP: byte preceding the edge
		///		GateResults.TPP: time of the edge from absolute sample 0
		///		GateResults.TRE: rising edge crossing
		///		GateResults.NP: byte after edge
		///		GateResults.TNP: time from absolute sample 0
		///		GateResults.TFE: falling edge crossing
		///		GateResults.REF: rising edge found
		///		GateResults.FEF: falling edge found
		///		GateResults.AbsStart: absolute time of first sample
		///	</returns>
		public GateResults GetGateResults1(string GateID,int chan)
		{
			try
			{
				GateResults rs=new GateResults();
				rs.PPF=mResults.Channel[chan].PPF(GateID);
				rs.PP=mResults.Channel[chan].PP_Byte(GateID);
				// Unlike GetGateResults, times here are relative to the gate. Only AbsStart is
				// absolute.
				rs.TPP=mResults.Channel[chan].TPP_Time(GateID,nsAPI.ResultBase.eTimeReference.FromGateStart).us;
				rs.TRE=mResults.Channel[chan].TRE_Time(GateID,nsAPI.ResultBase.eTimeReference.FromGateStart).us;
				rs.NPF=mResults.Channel[chan].NPF(GateID);
				rs.NP=mResults.Channel[chan].NP_Byte(GateID);
				rs.TNP=mResults.Channel[chan].TNP_Time(GateID,nsAPI.ResultBase.eTimeReference.FromGateStart).us;
				rs.TFE=mResults.Channel[chan].TFE_Time(GateID,nsAPI.ResultBase.eTimeReference.FromGateStart).us;
				rs.REF=mResults.Channel[chan].REF(GateID);
				rs.FEF=mResults.Channel[chan].FEF(GateID);
				rs.AbsStart=(mResults.Channel[chan].Start_Samples(GateID,nsAPI.ResultBase.eTimeReference.Absolute))/mResults.Channel[chan].ap.SampleRate.MHz;
				return rs;
			}
			catch
			{
                throw new System.SystemException("Results for "+GateID+" not available");
			}
		}

		/// <summary>This method retrieves the input range of the device for a particular channel.</summary>
		/// <param name="chan">This is the channel whos input range to retrieve</param>
		/// <param name="u">This is the preferred units.  The value will be returned in these units.</param>
		/// <returns>A double which contains the input range of the specified channel in the preferred units requested</returns>
		public double GetInputRange(short chan,eVoltageUnits u)
		{
			switch(u)
			{
				case eVoltageUnits.uV:
					return ap.ChanParams[chan].InputRange.uV;
				case eVoltageUnits.mV:
					return ap.ChanParams[chan].InputRange.mV;
				default:
					return ap.ChanParams[chan].InputRange.V;
			}
		}

		/// <summary>This method sets the input range of the device for a particular channel.</summary>
		/// <param name="chan">This is the channel who's input range to set</param>
		/// <param name="u">This is the preferred units.</param>
		/// <param name="v">The value for the input range.  The input range will be set to this value times the units above.  </param>
		public void SetInputRange(short chan,eVoltageUnits u,double v)
		{
			nsAPI.Voltage vl=new nsAPI.Voltage();
			switch(u)
			{
				case eVoltageUnits.uV:
					vl.uV=v;
					break;
				case eVoltageUnits.mV:
					vl.mV=v;
					break;
				default:
					vl.V=v;
					break;
			}
			ap.ChanParams[chan].InputRange=vl;
		}


		/// <summary>This method adds a gate to the gate tree.  Gates must be added in order as they appear in time.  Overlapping gates are not permitted.</summary>
		/// <param name="ID">This is the ID of the new gate.</param>
		/// <param name="start">This is the start time in micro seconds of the gate.  This is defined as the offset from the Gate it follows.  If followsID is "AbsTime" that it is defined as time from time=0.</param>
		/// <param name="length">This is the length in micro seconds of the gate.</param>
		/// <param name="threshold">This is the threshold value for evaluating a result on the gate.</param>
		/// <param name="follows">ID of the Gate which this gate follows.</param>
		/// <param name="chan">Channel to add gate to</param>
		public void AddGate(string ID,double start,double length,double threshold,string follows,int chan)
		{
			nsAPI.Time st=new nsAPI.Time(start);
			nsAPI.Time l=new nsAPI.Time(length);
			// A null tree or the ID "ABS" replaces the whole tree with a new root, and any gates
			// already there are discarded.
			if(ap.ChanParams[chan].GateTree==null | ID=="ABS")
			{
				ap.ChanParams[chan].GateTree=new nsAPI.GateNode(ID,ID,st,l,threshold,chan);
			}
			else
			{
				nsAPI.eEdgeMode em=0;
				// The falling-edge mode is chosen only when rising-edge mode is off and the
				// threshold is negative. In every other case the enum value 0 is passed.
				if(board.RisingEdgeMode==false & threshold <0)
				{
					em=nsAPI.eEdgeMode.Falling;
				}
				ap.ChanParams[chan].GateTree.Add(ID,ID,st,l,threshold,em,follows,chan);
			}
			// Under multi-triggering the channel 0 tree is sent to the board after each add,
			// whatever channel was changed.
			if(ap.MultiTriggerCount>0)
			{
				board.SetSWGateTree(ap.ChanParams[0].GateTree);
			}
		}

		/// <summary>This method retrieves a list of triggers collected in freerunning mode for time results.  The results are either Times or Peak objects</summary>
		/// <param name="gateID">Gate for which to retrieve results</param>
		/// <param name="type">Type of time results, i.e.; TPP,TRE,TNP, or TFE</param>
		/// <param name="chan">Channel from wich to retrieve results</param>
		/// <returns>Times or Peak objects containing desired data</returns>
		public object GetTimeResults(string gateID,eResultType type,int chan)
		{
			// Sized from the results stored so far; with no results this returns an empty array.
			double[] rTime=new double[FreeRunResults.Count];
			try
			{
				for(int i=0;i<FreeRunResults.Count;i++)
				{
					nsAPI.Result8MultiChannel r=(nsAPI.Result8MultiChannel)FreeRunResults[i];
					nsAPI.Result8 md=r.Channel[chan];
					// TPP/TRE and TNP/TFE are two separate if chains, and both use the same
					// element. Any other type leaves the element at 0.0.
					if(type==eResultType.TPP)
					{
						rTime[i]=md.TPP_Time(gateID,nsAPI.ResultBase.eTimeReference.Absolute).us;
					}
					else if(type==eResultType.TRE)
					{
						rTime[i]=md.TRE_Time(gateID,nsAPI.ResultBase.eTimeReference.Absolute).us;
					}
					if(type==eResultType.TNP)
					{
						rTime[i]=md.TNP_Time(gateID,nsAPI.ResultBase.eTimeReference.Absolute).us;
					}
					else if(type==eResultType.TFE)
					{
						rTime[i]=md.TFE_Time(gateID,nsAPI.ResultBase.eTimeReference.Absolute).us;
					}
				}
				return rTime;
			}
			catch
			{
                throw new System.SystemException("requested data not available");
			}
		}

		/// <summary>This method retrieves a list of triggers collected in freerunning mode for peak results.  The results are either Times or Peak objects</summary>
		/// <param name="gateID">Gate for which to retrieve results</param>
		/// <param name="type">Type of peak results, i.e.; PP or NP</param>
		/// <param name="chan">Channel from wich to retrieve results</param>
		/// <returns>Times or Peak objects containing desired data</returns>
		public object GetPeakResults(string gateID,eResultType type,int chan)
		{
			short[] s=new short[FreeRunResults.Count];
			try
			{
				for(int i=0;i<FreeRunResults.Count;i++)
				{
					nsAPI.Result8MultiChannel r=(nsAPI.Result8MultiChannel)FreeRunResults[i];
					nsAPI.Result8 md=r.Channel[chan];
					// Any type other than PP or NP leaves the element at 0.
					if(type==eResultType.PP)
					{
						s[i]=md.PP_Byte(gateID);
					}
					else if(type==eResultType.NP)
					{
						s[i]=md.NP_Byte(gateID);
					} 
				}
				return s;
			}
			catch
			{
                throw new System.SystemException("requested data not available");
			}
		}

		/// <summary>This method retrieves a list of triggers collected in freerunning mode for result flags.  The results are either Results flags</summary>
		/// <param name="gateID">Gate for which to retrieve results</param>
		/// <param name="type">Type of flags, i.e.; PPF, NPF, REF or FEF</param>
		/// <param name="chan">Channel from wich to retrieve results</param>
		/// <returns>Times or Peak objects containing desired data</returns>
		public object GetResultFlags(string gateID,eResultType type,int chan)
		{
			bool[] b=new bool[FreeRunResults.Count];
			try
			{
				for(int i=0;i<FreeRunResults.Count;i++)
				{
					nsAPI.Result8MultiChannel r=(nsAPI.Result8MultiChannel)FreeRunResults[i];
					nsAPI.Result8 md=r.Channel[chan];
					if(type==eResultType.PPF)
					{
						b[i]=md.PPF(gateID);
					}
					else if(type==eResultType.NPF)
					{
						b[i]=md.NPF(gateID);
					} 
					else if(type==eResultType.REF)
					{
						b[i]=md.REF(gateID);
					}
					else if(type==eResultType.FEF)
					{
						b[i]=md.FEF(gateID);
					} 
				}
				return b;
			}
			catch
			{
                throw new System.SystemException("requested data not available");
			}
		}

		/// <summary>This method starts a collection in freerunning mode.  The collection continues until StopCollection is called.  The CollectFreeRunning methods are required to access the data.  Gate Definitions must all be grouped underneath the "WF" trigger gate.  Logic is added in the CollectFreeRunning methods which is required if there is a "WF" gate defined.</summary>
		/// <param name="trigsBetweenWFs">Defines the number of acceptable triggers which are generated by the conditions between each collected waveform.  The card gets rearmed and waits until a new trigger condition occurs before collecting.</param>
		public void StartCollection(int trigsBetweenWFs)
		{
			// Work is done on a clone so that the free-running gate shifts never change ap.
			// GetFreeRunningWaveform later reads both ap and ap1, and relies on them differing.
			ap1=(nsAPI.AcqParams_AL4108)ap.Clone();
			for(int i=0;i<ap1.ChanParams.Length;i++)
			{
				if(ap1.ChanParams[i].GateTree!=null)
				{
					AdjustGatesForFreeRunning(ap1.ChanParams[i].GateTree);
					// Averaging adjusts each channel's own tree once.
					if(ap1.MultiTriggerCount>0)
					{
						AdjustGateTreeForAveraging(ap1.ChanParams[i].GateTree);
					}
					SetupWFGate(ap1.ChanParams[i].GateTree);
				}
			}
			board.StartCollection(ap1,trigsBetweenWFs);
			// The clear request is dropped after start, on ap1 and ap, so that it does not repeat.
			ap1.EncTrigger.ClearCounters=false;
			ap.EncTrigger.ClearCounters=false;
		}

		/// <summary>This method stops a freerunning collection</summary>
		public void StopCollection()
		{
			board.StopCollection();
		}


		/// <summary>This method collects the triggers in freerunning mode which match the conditions and are after the WF gate.  Each gate added is reported in the array list for each trigger which occured.</summary>
		/// <param name="triggerCount">This is the number of triggers to collect.  If averaging is disabled, there is a limit of how many can be collected.  Additionally, multiple calls to this method may be required if the conditions are very tight.</param>
		/// <returns>Number of results collected by this call.</returns>
		public int CollectFreeRunning(int triggerCount,int chan)
		{
			try
			{
				// Results build up across calls until ClearResults, so the indexes used by
				// GetFreeRunningWaveform stay stable between calls.
				nsAPI.Result8MultiChannel[] r=board.CollectFreeRunning(triggerCount);
				for(int i=0;i<r.Length;i++)
				{
					FreeRunResults.Add(r[i]);
				}
				// If the board returns no results, mResults keeps the previous result and 0 is
				// returned.
				if(r.Length>0)
				{
					mResults=r[r.Length-1];
				}
				return r.Length;
			}
			catch(Exception e)
			{
                throw new System.SystemException(e.Message);
			}
		}

		/// <summary>This method will return the last full wf collected when collecting in freerunning mode.  There should always be a signal to avoid returning a partial waveform.</summary>
		/// <param name="chan">This is the number of the channel to return</param>
		/// <returns>An array of waveform data of the last full waveform collected</returns>
		public object GetLastWaveform(int chan)
		{
			// Searched from newest to oldest. Shorter, partial records are skipped, and an
			// exception is thrown if none is full length.
			for(int j=FreeRunResults.Count-1;j>=0;j--)
			{
				nsAPI.Result8MultiChannel md=(nsAPI.Result8MultiChannel)FreeRunResults[j];
				nsAPI.Result8 cr=md.Channel[chan];
				if(cr.Waveform.Length>=board.FullWFDownloadLength)
				{
					short[] wf=new short[cr.Waveform.Length];
					for(int i=0;i<cr.Waveform.Length;i++)
					{
						wf[i]=cr.Waveform8[i];
					}
					return wf;
				}
			}
            throw new System.SystemException("requested waveform not available");
		}


		/// <summary>This method returns the waveform of a result collected in freerunning mode, aligned to the gate tree.</summary>
		/// <param name="index">This is the index of the result in the freerunning results.</param>
		/// <param name="chan">Channel on from which to retrieve waveform</param>
		/// <returns>object containing an array of shorts with the waveform data.</returns>
		public object GetFreeRunningWaveform(int index,int chan)
		{
			try
			{
				nsAPI.Result8MultiChannel r=(nsAPI.Result8MultiChannel)FreeRunResults[index];
				nsAPI.Result8 md=r.Channel[chan];
				int adjust=0;
				// When WF follows a gate other than ABS, the waveform is shifted by WF's start
				// offset plus the edge time of its parent gate on this trigger. The offset comes
				// from ap and the parent from ap1. E.g. 1 us at 100 MHz with an edge at sample 40
				// gives an adjust of 140.
				if(ap1.ChanParams[chan].GateTree.Parent("WF")!="ABS")

				{
					string gateID=ap1.ChanParams[chan].GateTree.Parent("WF");
					int edgeTime;
					if(RisingEdgeMode==true)
					{
						edgeTime=(md.TRE_Samples(gateID,nsAPI.ResultBase.eTimeReference.Absolute));
					}
					else
					{
						edgeTime=(md.TFE_Samples(gateID,nsAPI.ResultBase.eTimeReference.Absolute));
					}
					 adjust=(int)(ap.ChanParams[chan].GateTree.Gate("WF").Start.us*ap1.SampleRate.MHz)+(edgeTime);
				}
				// A record whose length differs from the root gate length also gets shifted by the
				// gap between the gate start and the acquisition start, converted to samples.
				if((md.Waveform.Length) != (int)(ap1.ChanParams[chan].GateTree.Length.us*ap1.SampleRate.MHz))
				{
					adjust+=(int)((ap1.ChanParams[chan].GateTree.Start.us-ap1.AcqStart.us)*ap1.SampleRate.MHz);
				}
				int l=(int)(ap1.ChanParams[chan].GateTree.Length.us*ap1.SampleRate.MHz);
				short[] sm=new short[l];
				for(int i=0;i<l;i++)
				{
					// Samples that fall outside the record stay 0, so the output always has the
					// gate length.
					if(i+adjust>=0 & i+adjust<md.Waveform.Length)
					{
						sm[i]=md.Waveform8[i+adjust];
					}
				}
				return sm;
			}
			catch
			{
                throw new System.SystemException("requested waveform data not available");
			}
		}


		/// <summary>This method returns the absolute start time of the last waveform collected.</summary>
		/// <param name="chan">channel to use</param>
		/// <returns>Time in us from beginning of record acquisition</returns>
		public double AcquisitionStart(int chan)
		{
			return mResults.Channel[chan].ap.AcqStart.us;
		}

		/// <summary>This method retrieves the current state of the 50 ohm terminator setting</summary>
		/// <param name="chan">Channel number to set</param>
		/// <returns>Current state of 50 ohm terminator setting for the selected channel, true on, false, off.</returns>
		public bool GetTerm50ohm(int chan)
		{
			nsAPI.ChanParams_AL4108 cp=(nsAPI.ChanParams_AL4108)ap.ChanParams[chan];
			return cp.Term50Ohm;
		}

		/// <summary>This method sets the 50 ohm terminator setting for a specified channel.</summary>
		/// <param name="chan">Channel number to set</param>
		/// <param name="term">Setting for 50 ohm terminator.  true on, false, off.</param>
		public void SetTerm50ohm(int chan,bool term)
		{
			nsAPI.ChanParams_AL4108 cp=(nsAPI.ChanParams_AL4108)ap.ChanParams[chan];
			cp.Term50Ohm=term;
		}


		/// <summary>This method retrieves the state of AC Coupling setting for the selected channel.</summary>
		/// <param name="chan">Channel number to get</param>
		/// <returns>state of AC coupling setting for selected channel.</returns>
		public bool GetACCoupling(int chan)
		{
			nsAPI.ChanParams_AL4108 cp=(nsAPI.ChanParams_AL4108)ap.ChanParams[chan];
			return cp.ACCoupled;
		}


		/// <summary>This method sets the state of AC Coupling setting for the selected channel, true:AC coupled, false:DC coupled.</summary>
		/// <param name="chan">Channel number to set</param>
		/// <param name="AC">true:AC coupled, false:DC coupled.</param>
		public void SetACCoupling(int chan,bool AC)
		{
			nsAPI.ChanParams_AL4108 cp=(nsAPI.ChanParams_AL4108)ap.ChanParams[chan];
			cp.ACCoupled=AC;	
		}

		/// <summary>This property is only available on boards with a digital IO interface.  This property sets the lower limit in counts to trigger on.</summary>
		/// <returns>Lower limit in counts</returns>
		public int EncTriggerLowerLimit
		{
			get
			{
				return 	ap.EncTrigger.LowerLimitPosition;
			}
			set
			{
				ap.EncTrigger.LowerLimitPosition=value;
			}
		}

		/// <summary>This property is only available on boards with a digital IO interface.  This property sets the upper limit in counts to trigger on.</summary>
		/// <returns>Upper limit in counts</returns>
		public int EncTriggerUpperLimit
		{
			get
			{
				return 	ap.EncTrigger.UpperLimitPosition;
			}
			set
			{
				ap.EncTrigger.UpperLimitPosition=value;
			}
		}

		/// <summary>This property is only available on boards with a digital IO interface.  This property sets encoder trigger mode.</summary>
		public eEncoderMode EncTriggerMode
		{
			get
			{
				return (eEncoderMode)ap.EncTrigger.Mode;
			}
			set
			{
				ap.EncTrigger.Mode=(nsAPI.EncTrigger.eEncoderMode)value;
			}
		}

		/// <summary>This property is only available on boards with a digital IO interface.  This property sets the step size for triggering.</summary>
		public short EncTriggerIncrement
		{
			get
			{
				return ap.EncTrigger.Increment;
			}
			set
			{
				ap.EncTrigger.Increment=value;
			}
		}

		/// <summary>This property is only available on boards with a digital IO interface.  This property sets which lines to trigger on.  Bit mapped.</summary>
		public byte EncTriggerSelect
		{
			get
			{
				return ap.EncTrigger.Select;
			}
			set
			{
				ap.EncTrigger.Select=value;
			}
		}

		/// <summary>This method starts the collection.  Collection with a lower and upper defined will loop from start to finish repetatively.</summary>
		public void EncTriggerScanLineStart()
		{
			board.EncTrigMultiShotStart();
		}


		/// <summary>This method clears the position counters.</summary>
		public void EncClearCounters()
		{
			// Only a flag is set here. The counters are cleared when StartCollection sends the
			// parameters. EncClearCountersNow clears them at once.
			ap.EncTrigger.ClearCounters=true;
		}

		/// <summary>This method clears the results taken while in freerunnning mode.</summary>
		public void ClearResults()
		{
			FreeRunResults.Clear();
		}

		public int ResultCount
		{
			get
			{
				return FreeRunResults.Count;
			}
		}

		/// <summary>This property is true if the rising edge success criteria is used.</summary>
		/// <returns>Boolean indicating rising edge is used to determine if a waveform is to be saved.</returns>
		public bool RisingEdgeMode
		{
			get
			{
				return board.RisingEdgeMode;
			}
			set
			{
				board.RisingEdgeMode=value;
			}
		}

		/// <summary>This method sets the TGC profile for a specified channel</summary>
		/// <param name="vUnit">Voltage units in which the profile is defined.</param>
		/// <param name="gains">Array of gain values in the defined voltage units.</param>
		/// <param name="chan">Channel number to reset.  Range is 0-3.</param>
		public void SetTGCProfile(eVoltageUnits vUnit,ref double[] gains,int chan) 
		{
			// The profile is replaced with a new array of the same length as gains. An unlisted
			// unit leaves those entries at their default value.
			ap.ChanParams[chan].TGC.GainProfile=new nsAPI.Voltage[gains.Length];
			for(int i=0;i<gains.Length;i++)
			{
				switch (vUnit)
				{
					case eVoltageUnits.mV:
						ap.ChanParams[chan].TGC.GainProfile[i].mV=gains[i];
						break;
					case eVoltageUnits.V:
						ap.ChanParams[chan].TGC.GainProfile[i].V=gains[i];
						break;
					case eVoltageUnits.uV:
						ap.ChanParams[chan].TGC.GainProfile[i].uV=gains[i];
						break;
				}
			}
		}

		/// <summary>This method sets TGC to absolute time mode, start from beginning of waveform.</summary>
		/// <param name="tUnit">Time units to use when defining the profile.</param>
		/// <param name="gateHoldoff">Number of samples (in defined time units) to skip at the beginning of the waveform (10 is the default). This feature is used to avoid vilolating the gain slope at the beginning of the waveform.</param>
		/// <param name="chan">Channel number to reset.  Range is 0-3.</param>
		public void SetTGCAbsolute(eTimeUnits tUnit,double gateHoldoff,int chan)
		{
			switch (tUnit)
			{
				case eTimeUnits.ms:
					ap.ChanParams[chan].TGC.Holdoff.ms=gateHoldoff;
					break;
				case eTimeUnits.sec:
					ap.ChanParams[chan].TGC.Holdoff.sec=gateHoldoff;
					break;
				case eTimeUnits.us:
					ap.ChanParams[chan].TGC.Holdoff.us=gateHoldoff;
					break;
				case eTimeUnits.ns:
					ap.ChanParams[chan].TGC.Holdoff.ns=gateHoldoff;
					break;
			}
			ap.ChanParams[chan].TGC.Mode=nsAPI.TGC.eTGCMode.Absolute;
		}


		/// <summary>This method sets TGC mosde for gated system.  This is useful for free running systems where trigger continue to be collected even while results are being post processed</summary>
		/// <param name="tUnit">Time unit to use when defining the profile.</param>
		/// <param name="gateStart">Number of samples (units defined in tUnit) before gating pulse.</param>
		/// <param name="gateHoldoff">Number of samples (in defined time units) to skip at the beginning of the waveform (10 is the default). This feature is used to avoid vilolating the gain slope at the beginning of the waveform.</param>
		/// <param name="chan">Channel number to reset.  Range is 0-3.</param>
		/// <param name="RisingEdge">Boolean indicating whether to trigger on rising edge or falling edge of gating pulse.</param>
		public void SetTGCGated(eTimeUnits tUnit,double gateStart,double gateHoldoff,int chan,
			bool RisingEdge)
		{
			switch (tUnit)
			{
				case eTimeUnits.ms:
					ap.ChanParams[chan].TGC.Holdoff.ms=gateHoldoff;
					ap.ChanParams[chan].TGC.GateStart.ms=gateStart;
					break;
				case eTimeUnits.sec:
					ap.ChanParams[chan].TGC.Holdoff.sec=gateHoldoff;
					ap.ChanParams[chan].TGC.GateStart.sec=gateStart;
					break;
				case eTimeUnits.us:
					ap.ChanParams[chan].TGC.Holdoff.us=gateHoldoff;
					ap.ChanParams[chan].TGC.GateStart.us=gateStart;
					break;
				case eTimeUnits.ns:
					ap.ChanParams[chan].TGC.Holdoff.ns=gateHoldoff;
					ap.ChanParams[chan].TGC.GateStart.ns=gateStart;
					break;
			}
			if(RisingEdge==true)
			{
				ap.ChanParams[chan].TGC.Mode=nsAPI.TGC.eTGCMode.Gated_Rising;
			}
			else
			{
				ap.ChanParams[chan].TGC.Mode=nsAPI.TGC.eTGCMode.Gated_Falling;
			}
		}


		/// <summary>This method sets TGC mosde for gated system.  This is useful for free running systems where trigger continue to be collected even while results are being post processed.  By default this mode triggers on the falling edge of the front panel input.</summary>
		/// <param name="tUnit">Time unit to use when defining the profile.</param>
		/// <param name="gateStart">Number of samples (units defined in tUnit) before gating pulse.</param>
		/// <param name="gateHoldoff">Number of samples (in defined time units) to skip at the beginning of the waveform (10 is the default). This feature is used to avoid vilolating the gain slope at the beginning of the waveform.</param>
		/// <param name="chan">Channel number to reset.  Range is 0-3.</param>
		public void SetTGCGated(eTimeUnits tUnit,double gateStart,double gateHoldoff,int chan)
		{
			SetTGCGated(tUnit,gateStart,gateHoldoff,chan,false);
		}


		/// <summary>This method turns TGC off.</summary>
		/// <param name="chan">Channel number to reset.  Range is 0-3.</param>
		public void SetTGCOff(int chan)
		{
			// An empty gain profile is what turns TGC off; the mode setting is left unchanged.
			ap.ChanParams[chan].TGC.GainProfile=new nsAPI.Voltage[0];
		}

		/// <summary>This method turns the TGC filter on or off.  The filter is designed to remove ringing introduced by TGC step changes.</summary>
		/// <param name="chan">Number of channel to configure.  valid values are 0-3.</param>
		/// <param name="filterOn">Boolean indicating whether to turn on the filter.</param>
		public void SetTGCFilter(int chan,bool filterOn)
		{
			ap.ChanParams[chan].TGC.ApplyFilter=filterOn;
		}
		
		
		/// <summary>This method sets whether a channel is directly connected to the waveform display or if it is sent through processing such as FIR filter and TGC.  This works only on channels 0 and 1.</summary>
		/// <param name="chan">Channel 0 or 1 to configure.</param>
		/// <param name="on">Boolean indicating whether to connect the channel to the display directly.</param>
		public void SetDirectChannel(int chan,bool on)
		{
			if(chan==0 | chan==1)
			{
				nsAPI.ChanParams_AL4108 cp=(nsAPI.ChanParams_AL4108)ap.ChanParams[chan];
				if(on==true)
				{
					cp.Source=2;
				}
				else
				{
					cp.Source=0;
				}
			}
			else
			{
                throw new System.SystemException("Direct Channel is available for channels 0 and 1 only.");
			}
		}

		/// <summary>This method returns the setting for whether the channel's signal is routed directly to the screen or if it is processed via FIR filtering and TGC.</summary>
		/// <param name="chan">Channel 0 or 1 to query for direct settings.  Direct mode is available only on channels 0 and 1 with the AL5100 card.</param>
		/// <returns>Boolean indicating whether the channel is set for direct connection mode.</returns>
		public bool GetDirectChannel(int chan)
		{
			if(chan==0 | chan==1)
			{
				nsAPI.ChanParams_AL4108 cp=(nsAPI.ChanParams_AL4108)ap.ChanParams[chan];
				if(cp.Source==2)
				{
					return true;
				}
				else
				{
					return false;
				}
			}
			else
			{
				return false;
			}
		}


		/// <summary>This method sets the input range for a channel which is set in directmode (channels 0 and 1 only).</summary>
		/// <param name="chan">Channel to configur.e. direct mode available only on channels 0 and 1</param>
		/// <param name="vUnit">Units in which to configure the input range</param>
		/// <param name="range">Value of input range.</param>
		public void SetDirectChannelInputRange(int chan,eVoltageUnits vUnit,double range)
		{
			if(chan==0 | chan==1)
			{
				nsAPI.ChanParams_AL4108 cp=(nsAPI.ChanParams_AL4108)ap.ChanParams[chan];
				switch(vUnit)
				{
					case eVoltageUnits.mV:
						// Stored in whole mV, so the cast truncates: 0.5 V gives 500, while 500 uV
						// gives 0.
						cp.InputRangeDirect=(int)range;
						break;
					case eVoltageUnits.V:
						cp.InputRangeDirect=(int)(range*1000.0);
						break;
					case eVoltageUnits.uV:
						cp.InputRangeDirect=(int)(range/1000.0);
						break;
				}
			}
			else
			{
                throw new System.SystemException("Direct Channel is available for channels 0 and 1 only.");
			}
		}

		/// <summary>This method reutrns the input range setting for a channel set in direct mode</summary>
		/// <param name="chan">Channel to configure. Direct mode is available only on channels 0 and 1.</param>
		/// <param name="vUnit">Units in which to configure the input range</param>
		/// <returns>Input range value in prefered units.</returns>
		public double GetDirectChannelInputRange(int chan,eVoltageUnits vUnit)
		{
			if(chan==0 | chan==1)
			{
				nsAPI.ChanParams_AL4108 cp=(nsAPI.ChanParams_AL4108)ap.ChanParams[chan];
				switch(vUnit)
				{
					case eVoltageUnits.mV:
						// The stored value is in mV, so V divides by 1000 and uV multiplies by
						// 1000.
						return cp.InputRangeDirect;
					case eVoltageUnits.V:
						return cp.InputRangeDirect/1000.0;
					case eVoltageUnits.uV:
						return cp.InputRangeDirect*1000.0;
					default:
						return 0.0;
				}
			}
			else
			{
                throw new System.SystemException("Direct Channel is available for channels 0 and 1 only.");
			}
		}


		/// <summary>This method sets the number of channels to use for minimum dead time digitizing.  Fewer channels allows use of higher acquisition rates and higher max waveform lengths.</summary>
		/// <param name="chans">Number of channels to configure.  Options are 1, 2, or 4.</param>
		public void SetNumberOfChannels(int chans)
		{
			// Only 1, 2 or 4 channels are passed to the board; any other count throws before the
			// board is touched.
			if(chans==1 | chans==2 | chans==4)
			{
				board.SetNumChannels(chans);
			}
			else
			{
                throw new System.SystemException("Valid Number of Channels = 1, 2 or 4");
			}
		}


		/// <summary>This method sets advanced triggering SA value.  This is useful when scanning probes and increment between scans is achieved with digital levels.</summary>
		/// <param name="src">Selection to trigger on CH1, CH2 or both CH1 and CH2.</param>
		public void SetThresholdTriggerSource(eThresholdTriggerSource src)
		{
			ap.ThresholdTrigger.Source=(nsAPI.AcqParams_AL4108.eThresholdTriggerSource)src;
		}


		/// <summary>This method defines the polarity (rising or falling) for the above edge of trigger threshold.</summary>
		/// <param name="pol">Boolean indicated whether to trigger of positive or negative edge.</param>
		public void SetThresholdTriggerEdgePolarity(bool pol)
		{
			ap.ThresholdTrigger.EdgePol=pol;
		}

		/// <summary>This method returns the polarity (rising or falling) for the above edge of trigger threshold.</summary>
		/// <returns>Boolean indicated whether to trigger of positive or negative edge.</returns>
		public bool GetThresholdTriggerEdgePolarity()
		{
			return ap.ThresholdTrigger.EdgePol;
		}
		

		/// <summary>This method defines the number of triggers (excluding first trigger) to discard when triggering is issued by threshold crossing. </summary>
		/// <param name="mtct">Number of triggers to discard from thrshold crossing trigger.</param>
		public void SetMultiTriggerCount(int mtct)
		{
			ap.MultiTriggerCount=mtct;
		}


		/// <summary>This method returns the Multitrigger count value for user defined holdoff between discarded triggers. </summary>
		/// <returns>Multitrigger count be discarded for every trigger condition.</returns>
		public int GetMultiTriggerCount()
		{
			return ap.MultiTriggerCount;
		}


		/// <summary>This method returns the MultiTrigger holdoff time.  MultiTrigger is not available in version 0000v208.  Use version v210 or higher to use this feature.</summary>
		/// <returns>MultiTrigger holdoff in us</returns>
		public double GetMultiTriggerHoldoff()
		{
			return ap.MultiTriggerHoldoff.us;
		}

		/// <summary>This method sets an advanced trigger value.  This is a 16 bit number where the upper byte sets CH1 and the lower byte sets CH2 trigger SA level.</summary>
		/// <param name="chan">Channel to override.  Only 0 and 1 are permitted.</param>
		/// <param name="vUnit">Voltage units in which to define the threshold value.</param>
		/// <param name="thresh">Threshold value.</param>
		public void SetSignalThreshold(int chan,eVoltageUnits vUnit,double thresh)
		{
			switch(vUnit)
			{
				case eVoltageUnits.mV:
					ap.ChanParams[chan].SignalThreshold.mV=thresh;
					break;
				case eVoltageUnits.V:
					ap.ChanParams[chan].SignalThreshold.V=thresh;
					break;
				case eVoltageUnits.uV:
					ap.ChanParams[chan].SignalThreshold.uV=thresh;
					break;
			}
		}

		/// <summary>This method returns an advanced trigger value.</summary>
		/// <param name="chan">Channel to override.  Only 0 and 1 are permitted.</param>
		/// <param name="vUnit">Voltage units in which the threshold value is defined.</param>
		/// <returns>Threshold value.</returns>
		public double GetSignalThreshold(int chan,eVoltageUnits vUnit)
		{
			switch(vUnit)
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

		/// <summary>This method sets a mask value for the trigger logic specified.  Match constraints can span two logic expressions.  </summary>
		/// <param name="logicExp">Logic Expression (1 or 2) where mask is to be applied.</param>
		/// <param name="mask">Mask value to set.</param>
		/// <param name="setting">Setting to apply.</param>
		public void SetThresholdTriggerLogicMask(int logicExp,int mask,bool setting)
		{
			// The chosen expression is changed through exp, so it has to refer to the object held
			// in ap for the change to last.
			nsAPI.AcqParams_AL4108.ThresholdTriggerLogicExp exp ;
			if(logicExp==1)
			{
				exp=ap.ThresholdTrigger.LogicExp1;
			}
			else if(logicExp==2)
			{
				exp=ap.ThresholdTrigger.LogicExp2;
			}
			else
			{
                throw new System.SystemException("Logic Expression must be 1 or 2");
			}
			switch(mask)
			{
				case 0:
					exp.Mask_A=setting;
					break;
				case 1:
					exp.Mask_B=setting;
					break;
				case 2:
					exp.Mask_C=setting;
					break;
				case 3:
					exp.Mask_D=setting;
					break;
				default:
                    throw new System.SystemException("Mask must be 0, 1, 2 or 3");
			}
		}


		/// <summary>This method returns a mask value for the trigger logic specified.  Match constraints can span two logic expressions.  </summary>
		/// <param name="logicExp">Logic Expression (1 or 2) where mask is to be applied.</param>
		/// <param name="mask">Mask value to get.</param>
		/// <param name="setting">Setting to apply.</param>
		/// <returns>Setting of queried mask value.</returns>
		public bool GetThresholdTriggerLogicMask(int logicExp,int mask,bool setting)
		{
			nsAPI.AcqParams_AL4108.ThresholdTriggerLogicExp exp ;
			if(logicExp==1)
			{
				exp=ap.ThresholdTrigger.LogicExp1;
			}
			else if(logicExp==2)
			{
				exp=ap.ThresholdTrigger.LogicExp2;
			}
			else
			{
				throw new System.SystemException("Logic Expression must be 1 or 2");
			}
			switch(mask)
			{
				case 0:
					return exp.Mask_A;
				case 1:
					return exp.Mask_B;
				case 2:
					return exp.Mask_C;
				case 3:
					return exp.Mask_D;
				default:
					throw new System.SystemException("Mask must be 0, 1, 2 or 3");
			}
		}

		/// <summary>This method sets whether a mask value is active on its current polarity.</summary>
		/// <param name="logicExp">Logic Expression (1 or 2) where mask is to be applied.</param>
		/// <param name="pol">Polarity to set.</param>
		/// <param name="setting">Setting to apply.</param>
		public void SetThresholdTriggerLogicPolarity(int logicExp,int pol,bool setting)
		{
			nsAPI.AcqParams_AL4108.ThresholdTriggerLogicExp exp ;
			if(logicExp==1)
			{
				exp=ap.ThresholdTrigger.LogicExp1;
			}
			else if(logicExp==2)
			{
				exp=ap.ThresholdTrigger.LogicExp2;
			}
			else
			{
				throw new System.SystemException("Logic Expression must be 1 or 2");
			}
			switch(pol)
			{
				case 0:
					exp.Pol_A=setting;
					break;
				case 1:
					exp.Pol_B=setting;
					break;
				case 2:
					exp.Pol_C=setting;
					break;
				case 3:
					exp.Pol_D=setting;
					break;
				default:
					throw new System.SystemException("Pol must be 0, 1, 2 or 3");
			}
		}


		/// <summary>This method gets whether a mask value is active on its current polarity.</summary>
		/// <param name="logicExp">Logic Expression (1 or 2) where mask is to be applied.</param>
		/// <param name="pol">Polarity to get.</param>
		/// <param name="setting">Setting to get.</param>
		/// <returns>Setting of queried polarity.</returns>
		public bool GetThresholdTriggerLogicPolarity(int logicExp,int pol,bool setting)
		{
			nsAPI.AcqParams_AL4108.ThresholdTriggerLogicExp exp ;
			if(logicExp==1)
			{
				exp=ap.ThresholdTrigger.LogicExp1;
			}
			else if(logicExp==2)
			{
				exp=ap.ThresholdTrigger.LogicExp2;
			}
			else
			{
				throw new System.SystemException("Logic Expression must be 1 or 2");
			}
			switch(pol)
			{
				case 0:
					return exp.Pol_A;
				case 1:
					return exp.Pol_B;
				case 2:
					return exp.Pol_C;
				case 3:
					return exp.Pol_D;
				default:
					throw new System.SystemException("Pol must be 0, 1, 2 or 3");
			}
		}


		/// <summary>This method sets whether a logic statement is enabled for advanced triggering.</summary>
		/// <param name="logicExp">Logic Expression (1 or 2) to enable.</param>
		/// <param name="setting">Logical setting for enabled.</param>
		public void EnableThresholdTriggerLogicExp(int logicExp,bool setting)
		{
			if(logicExp==1)
			{
				ap.ThresholdTrigger.LogicExp1Enable=setting;
			}
			else if(logicExp==2)
			{
				ap.ThresholdTrigger.LogicExp2Enable=setting;
			}
			else
			{
				throw new System.SystemException("Logic Expression must be 1 or 2");
			}
		}

		private void SetupWFGate(nsAPI.GateNode gn)
		{
			WFGate.SetupWFGate(gn);
		}

		/// <summary>
		/// Only acts when MultiTriggerCount is above zero; otherwise the tree is untouched and 0 is
		/// returned. It moves the root gate's start back to the tree's earliest start, stretches
		/// its length to cover the later of its own end and the tree's end, and shifts each child
		/// forward by the same amount. The return value is that shift in samples, e.g. a 2 us shift
		/// at 100 MHz gives 200. The tree passed in is changed in place.
		/// </summary>
		private int AdjustGateTreeForAveraging(nsAPI.GateNode gn)
		{
			double adjust=0;
			if(ap.MultiTriggerCount>0)
			{
				// Only a tree that starts before the root gate needs the root pulled earlier;
				// otherwise adjust stays 0 and just the length may grow.
				if(gn.TreeStart.us <(gn.Start.us))
				{
					adjust=gn.Start.us-gn.TreeStart.us;
				}
				// Both ends are captured before Start is moved, because the new length is measured
				// from the moved start.
				double edge=gn.TreeEnd.us;
				double end=gn.Start.us+gn.Length.us;
				gn.Start.us-=adjust;
				if(edge>end)
				{
					gn.Length.us=edge-gn.Start.us;
				}
				else
				{
					gn.Length.us=end-gn.Start.us;
				}
				// Children are shifted forward by the amount the root moved back. This keeps their
				// start offsets pointing at the same absolute times.
				foreach(nsAPI.GateNode gm in gn.Children)
				{
					gm.Start.us+=adjust;
				}
			}
			// The cast truncates toward zero, so a fractional sample shift is dropped.
			return (int)(adjust*ap.SampleRate.MHz);
		}

		/// <summary>
		/// Moves the earliest child start into the parent gate: the parent start grows by the
		/// smallest child start, and each child loses that amount. E.g. children at 5 and 8 us
		/// become 0 and 3 us, and the parent moves 5 us later. Absolute child times stay the same.
		/// A gate with no children is left alone. Changes the tree in place.
		/// </summary>
		private void AdjustGatesForFreeRunning(nsAPI.GateNode gn)
		{
			if(gn.Children.Length>0)
			{
				// Seeded from the first child so that negative starts are found as well; the loop
				// below then checks index 0 again, which does no harm.
				double min=gn.Children[0].Start.us;
				for(int i=0;i<gn.Children.Length;i++)
				{
					if(gn.Children[i].Start.us < min)
					{
						min=gn.Children[i].Start.us;
					}
				}
				gn.Start.us+=min;
				for(int i=0;i<gn.Children.Length;i++)
				{
					gn.Children[i].Start.us-=min;
				}
			}
		}
		

		/// <summary>This method retrieves the number of triggers sent at the AcqControl.</summary>
		/// <returns>Number of triggers at AcqController.</returns>
		public int TriggerCount
		{
			get
			{
				return (int)board.TriggerCount;
			}
		}


		/// <summary>This method retrieves the number of positions recorded at the AcqController.</summary>
		/// <returns>Number of positions recorded at AcqController.</returns>
		public int EncCount
		{
			get
			{
				return board.EncCount;
			}
		}

		/// <summary>This method configures the threshold signal on the rear BNC (if applicable). The polarity of this signal is internally combined with the polarity of input signals to determine whether a trigger condition is present.</summary>
		/// <param name="chan">Number of channel to configure.</param>
		/// <param name="vUnit">Voltage units for the threshold.</param>
		/// <param name="thresh">Threshold value.</param>
		public void SetBNCThreshold(int chan,eVoltageUnits vUnit,double thresh)
		{
			switch(vUnit)
			{
				case eVoltageUnits.mV:
					ap.BNCThreshold.mV=thresh;
					break;
				case eVoltageUnits.V:
					ap.BNCThreshold.V=thresh;
					break;
				case eVoltageUnits.uV:
					ap.BNCThreshold.uV=thresh;
					break;
			}
		}

		/// <summary>This method queries the BNC threshold parameter.</summary>
		/// <param name="chan">Number of channel to query.</param>
		/// <param name="vUnit">Voltage units for the threshold.</param>
		/// <returns>Value for threshold setting.</returns>
		public double GetBNCThreshold(int chan,eVoltageUnits vUnit)
		{
			switch(vUnit)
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


		/// <summary>This method Sets the waveform level FIR filter coefficients.</summary>
		/// <param name="coeff">Array of FIR coefficients to be normalized between -1 and +1.</param>
		public void SetFIRFilter(ref double[] coeff)
		{
			// Loading coefficients turns the filter on; ClearFIRFilter turns it off.
			ap.ApplyWaveFormFIRFilter=true;
			ap.WaveFormFIRFilter=new double[coeff.Length];
			for(int i=0;i<coeff.Length;i++)
			{
				ap.WaveFormFIRFilter[i]=coeff[i];
			}
		}

		/// <summary>This method turns off FIR filter.</summary>
		public void ClearFIRFilter()
		{
			ap.ApplyWaveFormFIRFilter=false;
			ap.WaveFormFIRFilter=new double[0];
		}

		/// <summary>This method sets value for advanced triggering direct control of trigger level SAs </summary>
		/// <param name="data">Number defining SA level for trigger discriminator.Each channel is configured with an 8 bit DAC: the upper 8 bits (15 - 8) control the "above" level DAC for channel 0 and the lower 8 bits (7 - 0) control the "below" level DAC for channel 0 all the other byte values are ignored. For example, data=0x800 sets the "above" level DAC for channel 0 to the mid range value and the "below" level DAC for channel 0 to 0. (APPLICABLE ONLY FOR 0000v210 OR HIGHER DRIVER REVISIONS) </param>
		public void SetAdvancedTriggerValue(int data)
		{
			ap.AdvancedTriggerValue=data;
		}

		/// <summary>This method forces garbage collection.</summary>
		public void GarbageCollection()
		{
			GC.Collect();
		}


		/// <summary>This method sets averaging to be on or off.  This averaging is intended to damp offset variances, so a long records length is required to get significant averaging information.</summary>
		/// <param name="Disable">Boolean indicating whether to disable averaging.</param>
		public void SetDisableAveraging(bool Disable)
		{
			ap.DisableAveraging=Disable; 
		}

		/// <summary>This method queries the averaging state.</summary>
		/// <returns>Boolean indicating whether to disable averaging.</returns>
		public bool GetDisableAveraging()
		{
			return ap.DisableAveraging;
		}


		/// <summary>This property turns Aligned Averaging on or off. Aligned Averaging applies an alignment algorithm to correct for potential timing drifts in the digitized waveform.</summary>
		public bool AlignedAveraging
		{
			get
			{
				return ap.AlignedAveraging;
			}
			set
			{
				ap.AlignedAveraging=value;
			}
		}


		/// <summary>This method clears the position counters.</summary>
		public void EncClearCountersNow()
		{
			board.ClearEncCount();
		}

	}
}
