using System;
using System.Runtime.InteropServices;
using System.Collections;
using nsNorriRix.nsAPI;

namespace nsNorriRix.nsRALBETRA
{

	/// <summary>
	/// Defines the Lorlania COM interface.
	/// </summary>
	[GuidAttribute("35363BFC-81A0-0002-B446-C74C03CF03D2"),
	ClassInterface(ClassInterfaceType.AutoDual)]
	public partial class AL1G
	{
		/// <summary>
		/// Every member below dereferences board, ap or ap1, so Initialize or InitializewBrdNum
		/// must run first or these calls throw a NullReferenceException.
		/// </summary>
		protected nsAPI.AL1G board;
		/// <summary>
		/// ap is the editable setup that the setters write to; ap1 is the clone handed to the board
		/// by StartCollection, so later edits to ap do not reach a collection already running.
		/// </summary>
		protected AcqParams_AL1G ap;
		protected AcqParams_AL1G ap1;
		/// <summary>
		/// Holds the most recent result, from CollectWaveformBuffer or the last item of a
		/// CollectFreeRunning batch; GetGateResults and AcquisitionStart read it and fail until one
		/// exists.
		/// </summary>
		protected Result8 mResults;
		/// <summary>
		/// Stops a re-entrant CollectWaveformBuffer call from starting a second synchronous
		/// collection; such a call gets an empty array instead.
		/// </summary>
		protected bool mIsCollecting = false;
		/// <summary>
		/// Grows with every CollectFreeRunning batch and is emptied only by ClearResults, so
		/// indexes and the per-gate result arrays span every batch since the last clear.
		/// </summary>
		protected ArrayList FreeRunResults = new ArrayList();

		/// <summary>
		/// Constructor.
		/// </summary>
		public AL1G(){}

		/// <summary>
		/// Called once to obtain handle to device driver.
		/// </summary>
		/// <returns>1 on success, negative on error.</returns>
		public virtual short Initialize()
		{
			try
			{
				board = new nsAPI.AL1G();
				ap = new AcqParams_AL1G();
				ap1 = new AcqParams_AL1G();
				return 1;
			}
			catch (Exception e)
			{
				// Driver errors are rethrown as SystemException carrying only the message, so COM
				// clients see one exception type and the inner stack trace is lost.
				throw new SystemException(e.Message);
			}
		}
		
		/// <summary>
		/// Called once to obtain handle to device driver.
		/// </summary>
		/// <param name="boardnumber">0-3.</param>
		/// <returns>1 on success, negative on error.</returns>
		public virtual short InitializewBrdNum(int boardnumber)
		{			
			try
			{
				board = new nsAPI.AL1G(boardnumber);
				ap = new AcqParams_AL1G();
				ap1 = new AcqParams_AL1G();
				return 1;
			}
			catch (Exception e)
			{
				throw new SystemException(e.Message);
			}
		}


		/// <summary>
		/// Board-type identifier. E.g. AL1G, that distinguishes Generations/models of Lorlania products.
		/// </summary>
		public string BoardType
		{
			get{return board.BoardType;}			
		}

		/// <summary>
		/// Serial number of the installed board, if supplied. Otherwise 0.
		/// </summary>
		public string SerialNumber
		{
			get{return board.SerialNumber.ToString();}
		}

		/// <summary>
		/// OEM code of the installed device. 0 for Lorlania boards.
		/// </summary>
		public int OEMNumber
		{
			get{return board.OEMNumber;}
		}

		/// <summary>
		/// Short Integer containing the subVendorID, read from a device's PCI configuration space. This is 
		/// generally the same as the OEM code, if supplied (i.e. the Lorlania code for Lorlania boards).
		/// </summary>
		public int subVendorID
		{
			get{return board.subVendorID;}
		}

		/// <summary>
		/// Provides an indication as to the minimum software revision level of the AcqAPI.DLL software that is compatible with 
		/// this device. For example:\n
		/// \n
		/// For example, a result of 8 for Getsubsystemid indicates that your Getdeviceid program 
		/// must be using AcqAPI.lib with software revision 8 to operate this product, or voltage scaling of data by AcqVoltageConvert() will fail.
		/// </summary>
		public int subSystemID
		{
			get{return board.subSystemID;}
		}

		/// <summary>
		/// Contains results of self test/diagnostics. This will only contain data if the InitializeDiagnostics 
		/// API call was used, and Diagnostics() has been called. 
		/// </summary>
		public string Diagnostics
		{
			get{return board.Diagnostics;}
		}

		
		/// <summary>
		/// Set TriggerMode - 0 for internal trigger, 1 for external trigger.
		/// </summary>
		public void SetTriggerSource( eTriggerSource src)
		{
			AcqParams.eTriggerMode mode = new nsAPI.AcqParams.eTriggerMode();
			// The two enums number ManualSoftware differently, so the value goes by its name.
			mode = (AcqParams.eTriggerMode)Enum.Parse(typeof(AcqParams.eTriggerMode), src.ToString());
			ap.TriggerMode = mode;
		}

		/// <summary>
		/// Get TriggerMode - 0 for internal trigger, 1 for external trigger.
		/// </summary>
		public eTriggerSource GetTriggerSource()
		{
			return (eTriggerSource)Enum.Parse(typeof(eTriggerSource), ap.TriggerMode.ToString());
		}

		/// <summary>
		/// Sets polarity on an external trigger (1=normal,0=inverted).
		/// </summary>
		/// <param name="polarity">1=normal,0=inverted</param>
		public void SetTriggerPolarity(byte polarity)
		{
			ap.TriggerPol = polarity;
		}

		/// <summary>
		/// Gets polarity of an external trigger (1=normal,0=inverted).
		/// </summary>
		/// <returns>1=normal,0=inverted</returns>
		public byte GetTriggerPolarity()
		{
			return ap.TriggerPol;
		}


		/// <summary>
		/// Get Hardware Sampling Rate.
		/// </summary>
		/// <param name="u">Frequency Unit Type.</param>
		/// <returns>desired value.</returns>
		public double GetSamplingRate(eFrequencyUnits u)
		{
			eFrequencyUnits FU = u;
			switch(FU)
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
					// Unit values outside the four listed fall back to MHz rather than throwing.
					return ap.SampleRate.MHz;					
			}
		}

		/// <summary>
		/// Set Hardware Sampling Rate.
		/// </summary>
		/// <param name="u">Frequency Unit Type.</param>
		/// <param name="rate">desired rate.</param>
		public void SetSamplingRate(eFrequencyUnits u, double rate)
		{
			eFrequencyUnits FU = u;
			switch(FU)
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
		/// Get offset.
		/// </summary>
		/// <param name="chan">Channel number.</param>
		/// <returns>desired value.</returns>
		public short GetOffset(int chan)
		{
			ChanParams_AL1G[] chParams = (ChanParams_AL1G[])ap.ChanParams;
			// Throws IndexOutOfRangeException when chan is outside the channel array; the driver
			// value is narrowed to short.
			return (short)chParams[chan].ADOffset;
		}

		/// <summary>
		/// Set offset.
		/// </summary>
		/// <param name="chan">Channel number.</param>
		/// <param name="offset">desired offset.</param>
		public void SetOffset(int chan, short offset)
		{
			ChanParams_AL1G[] chParams = (ChanParams_AL1G[])ap.ChanParams;
			chParams[chan].ADOffset = offset;
		}

		/// <summary>
		/// Set I/O direction for both bytes of the Digital I/O port.
		/// </summary>
		/// <param name="Port0">Set true to set direction to out.</param>
		/// <param name="Port1">Set true to set direction to out.</param>
		public void SetIODirection(bool Port0, bool Port1)
		{
			ap.EncTrigger.DigitalIO_Dir0 = Port0;
			ap.EncTrigger.DigitalIO_Dir1 = Port1;
		}


		/// <summary>
		/// Set I/O Data.
		/// </summary>
		/// <param name="data">IO data 0-0xFFFF.</param>
		public void SetIOData(int data)
		{
			// Values above 0x7FFF wrap to negative shorts, so the full 16-bit pattern is kept.
			ap.EncTrigger.DigitalIO = (short)data;
		}

		/// <summary>
		/// Get I/O Data.
		/// </summary>
		/// <returns>IO data 0-0xFFFF.</returns>
		public int GetIOData()
		{
			// Reads the live board value, not the value last set with SetIOData.
			return board.EncData;
		}

		/// <summary>
		/// Collects waveform. Returns single array with requested waveform only.
		/// </summary>
		/// <param name="chan">Channel number.</param>
		/// <returns>waveform array.</returns>
		public object CollectWaveformBuffer(int chan)
		{
			if(mIsCollecting){return new short[0];}
			try
			{
				// Must run before Collect_Sync because it widens gate 0 of a copy of ap; xStart is
				// the count of extra leading samples it adds, which are cut off below.
				AcqParams_AL1G apc = (AcqParams_AL1G)ap.Clone();
				int xStart = AdjustGateTreeForAveraging(apc.ChanParams[0].GateTree);
				mIsCollecting = true;
				ChanParams_AL1G[] chParams = (ChanParams_AL1G[])apc.ChanParams;
				Result8 res = (Result8)board.Collect_Sync(apc);
				mResults = res;
				
				// Example: 1000 samples with xStart 20 gives a 980-sample array starting at sample
				// 20, so the caller sees the window it asked for.
				short[] wfData = new short[res.Waveform.Length - xStart];
				for (int i=0; i<res.Waveform.Length - xStart; i++)
				{
					wfData[i] = res.Waveform8[i + xStart];
				}
				mIsCollecting = false;
				return wfData;
			}
			catch(Exception e)
			{
				mIsCollecting = false;
				throw new SystemException(e.Message);
			}
		}

		/* ///////// new averaging API /////////// */

		/// <summary>
		/// Sets the number of triggers that will occur for each waveform to collection.
		/// </summary>
		/// <param name="mtct">Number of multiple triggers to collect for each waveform.</param>
		/// <seealso cref="StartCollection">StartCollection</seealso>
		/// <seealso cref="StopCollection">StopCollection</seealso>
		/// <seealso cref="CollectFreeRunning">CollectFreeRunning</seealso>
		public void SetMultiTriggerCount(int mtct)
		{
			ap.MultiTriggerCount = mtct;
		}

		/// <summary>
		/// Gets the number of triggers that will occur for each waveform to collection.
		/// </summary>
		public int GetMultiTriggerCount()
		{
			return ap.MultiTriggerCount;
		}

		/// <summary>
		/// Gets the time, in microseconds, between triggers.
		/// </summary>
		public double GetMultiTriggerHoldoff()
		{
			return ap.MultiTriggerHoldoff.us;
		}

		/// <summary>
		/// With multi-trigger averaging on, pulls the root gate's start back to its TreeStart and
		/// stretches its length to cover both TreeEnd and its old end, then shifts the children
		/// forward so their absolute times stay the same. Example: Start 10 us, TreeStart 8 us,
		/// Length 5 us, TreeEnd 20 us gives Start 8 us, Length 12 us, children plus 2 us, and at
		/// 100 MHz it returns 200 samples.
		/// </summary>
		private int AdjustGateTreeForAveraging(GateNode gn)
		{
			double xtraLengthForStart = 0;
			if(ap.MultiTriggerCount > 0)
			{
				if(gn.TreeStart.us < gn.Start.us)
				{
					xtraLengthForStart = gn.Start.us - gn.TreeStart.us;
				}
				double absEnd = gn.TreeEnd.us;
				double group4End = gn.Start.us + gn.Length.us;
				// group4End is taken before Start moves, so the old end of the gate is kept.
				gn.Start.us -= xtraLengthForStart;
				if(absEnd > group4End)
				{
					gn.Length.us = absEnd - gn.Start.us;
				}
				else
				{
					gn.Length.us = group4End - gn.Start.us;
				}
				foreach(GateNode node in gn.Children)
				{
					node.Start.us += xtraLengthForStart;
				}
			}
			// Returns 0 when MultiTriggerCount is 0 or TreeStart is not earlier than Start; the
			// cast to int truncates fractional samples.
			return (int)(xtraLengthForStart * ap.SampleRate.MHz);
		}

		/// <summary>
		/// Gets results from a gate.
		/// </summary>
		/// <param name="GateID">Gate identifier.</param>
		/// <param name="chan">channel.</param>
		/// <returns>ArrayList of results doubles.</returns>
		public System.Collections.ArrayList GetGateResults(string GateID, int chan)
		{
			try
			{
				ArrayList results = new ArrayList();

				// The index comments give the fixed positions COM clients read; adding or
				// reordering entries breaks them.
				results.Add(mResults.PPF(GateID));                // 0
				results.Add(mResults.PP_Byte(GateID));            // 1
				results.Add(mResults.TPP_Time(
					GateID, ResultBase.eTimeReference.Absolute).us
					);                                            // 2
				results.Add(mResults.TRE_Time(
					GateID,ResultBase.eTimeReference.Absolute).us
					);                                            // 3
				results.Add(mResults.NPF(GateID));                // 4
				results.Add(mResults.NP_Byte(GateID));            // 5
				results.Add(mResults.TNP_Time(
					GateID, ResultBase.eTimeReference.Absolute).us
					);				                               // 6
				results.Add(mResults.TFE_Time(
					GateID, ResultBase.eTimeReference.Absolute).us
					);      		                               // 7
				results.Add(mResults.REF(GateID));                // 8
				results.Add(mResults.FEF(GateID));                // 9

				// Sample count divided by the rate in MHz gives microseconds.
				results.Add(
					mResults.Start_Samples(GateID,
					ResultBase.eTimeReference.Absolute)/
					mResults.ap.SampleRate.MHz
					);                                            // 10

				// For any gate ID containing "SF", slot 0 takes the REF flag and slot 2 takes the
				// rising-edge time in place of the positive-peak ones.
				if(GateID.IndexOf("SF") >= 0) // logic for swap.
				{
					results[0] = results[8];   //PPF
					results[2] = results[3];   //TPP
				}
				
				return results;
			}
			catch
			{
				// Any failure, a null mResults or an unknown gate ID among them, becomes this
				// single message.
				throw new SystemException("Results for " + GateID + " not available");
			}
		}


		/// <summary>
		/// Gets results from a gate.
		/// </summary>
		/// <param name="GateID">Gate identifier.</param>
		/// <param name="chan">channel.</param>
		/// <returns>the GateResults struct.</returns>
		public GateResults GetGateResults1(string GateID, int chan)
		{
			try
			{
				GateResults results = new GateResults();

				results.PPF = mResults.PPF(GateID);
				results.PP = mResults.PP_Byte(GateID);
				// These times are measured from the gate start, while GetGateResults measures
				// from the trigger, so the two methods give different times for one gate;
				// AbsStart is measured from the trigger.
				results.TPP = mResults.TPP_Time(
					GateID, ResultBase.eTimeReference.FromGateStart).us;
				results.TRE = mResults.TRE_Time(
					GateID,ResultBase.eTimeReference.FromGateStart).us;
				results.NPF = mResults.NPF(GateID);
				results.NP = mResults.NP_Byte(GateID);
				results.TNP = mResults.TNP_Time(
					GateID, ResultBase.eTimeReference.FromGateStart).us;
				results.TFE = mResults.TFE_Time(
					GateID, ResultBase.eTimeReference.FromGateStart).us;
				results.REF = mResults.REF(GateID);
				results.FEF = mResults.FEF(GateID);

				results.AbsStart = 
					mResults.Start_Samples(GateID,
					ResultBase.eTimeReference.Absolute)/
					mResults.ap.SampleRate.MHz;

				return results;
			}
			catch
			{
				throw new SystemException("Results for " + GateID + " not available");
			}
		}


		/// <summary>
		/// Gets Input Range.
		/// </summary>
		/// <param name="chan">Channel number.</param>
		/// <param name="u">output units.</param>
		/// <returns>desired value.</returns>
		public double GetInputRange(short chan, eVoltageUnits u)
		{
			eVoltageUnits VU = u;
			switch(VU)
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
		/// Set Input Range.
		/// </summary>
		/// <param name="chan">Channel number.</param>
		/// <param name="u">input units.</param>
		/// <param name="v">input value.</param>
		public void SetInputRange(short chan, eVoltageUnits u, double v)
		{
			Voltage vs = new Voltage();
			eVoltageUnits VU = u;
			switch(VU)
			{
				case eVoltageUnits.uV:
					vs.uV = v;
					break;
				case eVoltageUnits.mV:
					vs.mV = v;
					break;
				default:
					vs.V = v;
					break;
			}
			ap.ChanParams[chan].InputRange = vs;
		}

		/// <summary>
		/// Adds a gate to the gate tree.
		/// </summary>
		/// <param name="ID">Gate identifier.</param>
		/// <param name="start">The start time.</param>
		/// <param name="length">The length.</param>
		/// <param name="threshold">The threshold.</param>
		/// <param name="follows">The parent gate.</param>
		/// <param name="chan">Channel number the gate will apear on.</param>
		public void AddGate
			    (string ID, 
				 double start, 
				 double length, 
				 double threshold, 
				 string follows,
			     int chan)
		{
			Time StartTime = new Time(start);
			Time Length = new Time(length);
			// A new tree is made when the channel has none, or when ID is "ABS", which throws away
			// every gate added before it.
			if(ap.ChanParams[chan].GateTree == null | ID == "ABS")
			{
				ap.ChanParams[chan].GateTree = 
					new GateNode(ID, //recordname
								 ID, 
								 StartTime, 
								 Length, 
								 threshold, 
								 chan);
			} 
			else 
			{
				eEdgeMode mode = new eEdgeMode();
				// Falling-edge mode is picked only when the board is not in rising-edge mode and
				// the threshold is negative; in all other cases the default edge mode is used.
				if(!board.RisingEdgeMode & threshold < 0)
				{
					mode = eEdgeMode.Falling;
				}
				ap.ChanParams[chan].GateTree.Add( 
					 ID, //recordname
					 ID,
					 StartTime,
					 Length,
					 threshold,
					 mode,
					 follows,
					 chan );
			}

			// In averaging mode the channel-0 tree is pushed to the board at once, whatever chan
			// the gate was added to.
			if(ap.MultiTriggerCount > 0)
			{
				board.SetSWGateTree(ap.ChanParams[0].GateTree);
			}
		}

		/// <summary>
		/// Gets the requested time result.
		/// </summary>
		/// <param name="gateID">Gate identifier.</param>
		/// <param name="type">The ResultType.</param>
		/// <param name="chan">Channel number.</param>
		/// <returns>The array of results or hasobject depending on type.</returns>
		public object GetTimeResults(string gateID, eResultType type, int chan)
		{
			// One entry per stored free-run result; an empty store gives an empty array rather
			// than an error.
			double [] results = new double[FreeRunResults.Count];
			try
			{
				for(int i=0; i<FreeRunResults.Count; i++)
				{
					Result8 res = (Result8)FreeRunResults[i];
					//TimeResults.
					if(type == eResultType.TPP)
					{
						results[i] = res.TPP_Time(gateID, 
							ResultBase.eTimeReference.Absolute).us;
					}
					else if(type == eResultType.TRE)
					{
						results[i] = res.TRE_Time(gateID, 
							ResultBase.eTimeReference.Absolute).us;
					}
					
					// This is a separate if rather than else-if, but the four types are matched
					// one at a time, so at most one branch writes. Types not listed leave 0.
					if(type == eResultType.TNP)
					{
						results[i] = res.TNP_Time(gateID, 
							ResultBase.eTimeReference.Absolute).us;
					}
					else if(type == eResultType.TFE)
					{
						results[i] = res.TFE_Time(gateID, 
							ResultBase.eTimeReference.Absolute).us;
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
		/// Gets the requested peak result.
		/// </summary>
		/// <param name="gateID">Gate identifier.</param>
		/// <param name="type">The ResultType.</param>
		/// <param name="chan">Channel number.</param>
		/// <returns>The array of results or peakobject depending on type.</returns>
		public object GetPeakResults(string gateID, eResultType type, int chan)
		{
			short [] results  = new short[FreeRunResults.Count];
			try
			{
				for(int i=0; i<FreeRunResults.Count; i++)
				{
					Result8 res = (Result8)FreeRunResults[i];
					//Peak.
					if(type == eResultType.PP)
					{
						results[i] = res.PP_Byte(gateID);
					}
					else if(type == eResultType.NP)
					{
						results[i] = res.NP_Byte(gateID);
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
		/// Gets the requested peak result flag.
		/// </summary>
		/// <param name="gateID">Gate identifier.</param>
		/// <param name="type">The ResultType.</param>
		/// <param name="chan">Channel number.</param>
		/// <returns>The array of results or peak flags depending on type.</returns>
		public object GetResultFlags(string gateID, eResultType type, int chan)
		{
			bool [] results = new bool[FreeRunResults.Count];
			try
			{
				for(int i=0; i<FreeRunResults.Count; i++)
				{
					Result8 res = (Result8)FreeRunResults[i];
					if(type == eResultType.PPF)
					{
						results[i] = res.PPF(gateID);
					}
					else if(type == eResultType.NPF)
					{
						results[i] = res.NPF(gateID);
					}
					else if(type == eResultType.REF)
					{
						results[i] = res.REF(gateID);
					}
					else if(type == eResultType.FEF)
					{
						results[i] = res.FEF(gateID);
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
		/// Starts collection in free running mode.
		/// </summary>
		/// <param name="trigsBetweenWFs">The trigsBetweenWFs.</param>
		/// <seealso cref="StopCollection">StopCollection</seealso>
		/// <seealso cref="CollectFreeRunning">CollectFreeRunning</seealso>
		/// <seealso cref="SetMultiTriggerCount">SetMultiTrigger</seealso>
		public void StartCollection(int trigsBetweenWFs)
		{
			// Works on a clone so that the gate moves below leave ap as the user set it.
			ap1 = (AcqParams_AL1G)ap.Clone();
			for(int i = 0; i < ap1.ChanParams.Length; i++)
			{
				if(ap1.ChanParams[i].GateTree != null)
				{
					AdjustGatesForFreeRunning(
						ap1.ChanParams[i].GateTree);
					if(ap1.MultiTriggerCount > 0)
					{
						// Each channel's own gate tree is widened once.
						AdjustGateTreeForAveraging(ap1.ChanParams[i].GateTree);
					}
					SetupWFGate(ap1.ChanParams[i].GateTree);
				}
			}
			board.StartCollection(ap1, trigsBetweenWFs);
			// Clears the flag on the clone and on ap once the board has it, so a counter reset is
			// sent only with this start.
			ap1.EncTrigger.ClearCounters = false;
			ap.EncTrigger.ClearCounters = false;
		}

		/// <summary>
		/// Stops collection in free running mode.
		/// </summary>
		/// <seealso cref="StartCollection">StartCollection</seealso>
		/// <seealso cref="CollectFreeRunning">CollectFreeRunning</seealso>
		/// <seealso cref="SetMultiTriggerCount">SetMultiTrigger</seealso>
		public void StopCollection()
		{
			board.StopCollection();
		}

		/// <summary>
		/// Collects multiples in free running mode.
		/// </summary>
		/// <param name="triggerCount">Number of triggers to collect.</param>
		/// <param name="chan">channel.</param>
		/// <returns>count of waveforms.</returns>
		/// <seealso cref="StartCollection">StartCollection</seealso>
		/// <seealso cref="StopCollection">StopCollection</seealso>
		/// <seealso cref="SetMultiTriggerCount">SetMultiTrigger</seealso>	
		public int CollectFreeRunning(int triggerCount, int chan)
		{
			try
			{
				ResultBase[] Results = 
					board.CollectFreeRunning(triggerCount);
				for(int i=0; i<Results.Length; i++)
				{
					FreeRunResults.Add((Result8)Results[i]);
				}

				// An empty batch leaves mResults as it was.
				if(Results.Length > 0)
				{
					mResults = (Result8)Results[Results.Length - 1];
				}

				return Results.Length;
			}
			catch(Exception e)
			{
				throw new SystemException(e.Message);
			}
		}

		/// <summary>
		/// Gets the last wavform in free running mode.
		/// </summary>
		/// <param name="chan">channel.</param>
		/// <returns>The waveform arrays.</returns>
		public object GetLastWaveform(int chan)
		{
			for(int i = FreeRunResults.Count - 1; i >= 0; i--)
			{
				Result8 res = (Result8)FreeRunResults[i];
				// Searches back for the newest result that holds a full-length download, skipping
				// the shorter ones.
				if(res.Waveform.Length >= board.FullWFDownloadLength)
				{
					short[] wfData = 
						new short[res.Waveform8.Length];
					for(int j=0; j<res.Waveform8.Length; j++)
					{
						wfData[j] = res.Waveform8[j];
					}
					return wfData;
				}
			}
			throw new SystemException("requested waveform not available");
		}

		/// <summary>
		/// Gets a waveform in free running mode.
		/// </summary>
		/// <param name="index">The index of the desired waveform.</param>
		/// <param name="chan">channel.</param>
		/// <returns>The waveform arrays.</returns>
		public object GetFreeRunningWaveform(int index, int chan)
		{
			try
			{
				Result8 res = (Result8)FreeRunResults[index];
				int xOffset = 0;
				// When the WF gate follows a gate other than ABS, its offset is the edge sample of
				// the parent plus WF's own start in samples; the edge used depends on
				// RisingEdgeMode.
				if(ap1.ChanParams[chan].GateTree.Parent("WF") != "ABS")
				{
					string parent = 
						ap1.ChanParams[chan].GateTree.Parent("WF");
					int HWSamples;
					if(RisingEdgeMode)
					{
						HWSamples = 
							res.TRE_Samples(
							parent, 
							ResultBase.eTimeReference.Absolute);
					}
					else
					{
						HWSamples = 
							res.TFE_Samples(
							parent,
							ResultBase.eTimeReference.Absolute);
					}
					xOffset = (int)(
						ap.ChanParams[chan].GateTree.Gate("WF").Start.us *
						ap1.SampleRate.MHz) + HWSamples;
				}
				// A waveform whose length differs from the gate-tree window is taken to start at
				// AcqStart, so the gap from AcqStart to the tree start is added.
				if(res.Waveform.Length != 
					(int)(ap1.ChanParams
					[chan].GateTree.Length.us * 
					ap1.SampleRate.MHz))
				{
					xOffset += (int)
						((ap1.ChanParams[chan].GateTree.Start.us -
						ap1.AcqStart.us) * ap1.SampleRate.MHz);
				}
				int xLen = (int)(ap1.ChanParams[chan].GateTree.Length.us * 
					ap1.SampleRate.MHz);

				short [] wfData = new short[xLen];
				for(int j = 0; j < xLen; j++)
				{
					// Samples outside the stored waveform are left at 0 instead of throwing.
					if(j + xOffset >= 0 & j + xOffset < res.Waveform8.Length)
					{
						wfData[j] = res.Waveform8[j + xOffset];
					}
				}
				return wfData;
			}
			catch
			{
				throw new SystemException("requested waveform data not available");
			}
		}

		/// <summary>
		/// Gets acquisition start time.
		/// </summary>
		/// <returns>The Acq start time.</returns>
		public double AcquisitionStart(int chan)
		{
			return mResults.ap.AcqStart.us;
		}

		/* //////////// encoder trigger parameters. /////////////////// */

		/// <summary>
		/// this is the lower limit of the encoder triggering window. setSamplingMode must be tri register.
		/// </summary>
		/// <param name="pos">lower limit.</param>
		public int EncTriggerLowerLimit
		{
			get{return ap.EncTrigger.LowerLimitPosition;}
			set{ap.EncTrigger.LowerLimitPosition = value;}
		}

		/// <summary>
		/// this is the upper limit of the encoder triggering window. setSamplingMode must be tri register.
		/// </summary>
		/// <param name="pos">upper limit.</param>
		public int EncTriggerUpperLimit
		{
			get{return ap.EncTrigger.UpperLimitPosition;}
			set{ap.EncTrigger.UpperLimitPosition = value;}
		}

		/// <summary>
		/// If mode = enc_trig_count, then multishot will always be called with minumumMultishots, but no trigger pulse
		/// will be generated unless the encoder position is between lower and upper encoder limits and on an increment.
		/// If mode = enc_trigger,		then multishot will not be called unless the encoder counter is both 
		/// within the these limits and divisible by the increment.
		/// </summary>
		/// <param name="emode">The mode.</param>
		public eEncoderMode EncTriggerMode
		{
			get{return (eEncoderMode)ap.EncTrigger.Mode;}
			set{ap.EncTrigger.Mode = (nsAPI.EncTrigger.eEncoderMode)value;}
		}

		/// <summary>
		/// This is the increment for the encoder scanning window. If set to zero, the functions that require a counter
		///                        will automatically increment the counter on every clock.
		/// </summary>
		/// <param name="i">The increment.</param>
		public short EncTriggerIncrement
		{
			get{return ap.EncTrigger.Increment;}
			set{ap.EncTrigger.Increment = value;}
		}

		/// <summary>
		/// Allows 1 of 8 selections for encoder input to use. See encoder parameters above. Encoder_1 is
		/// primary encoder. Encoder_2 is secondary encoder.
		/// </summary>
		/// <param name="s">The selection.</param>
		public byte EncTriggerSelect
		{
			get{return ap.EncTrigger.Select;}
			set{ap.EncTrigger.Select = value;}
		}

		/// <summary>
		///This function will fire the system automatically during triggering. specify parameters before calling this function.
		/// </summary>
		public void EncTriggerScanLineStart()
		{
			board.EncTrigMultiShotStart();
		}

		/// <summary>
		/// This clears the encoder count, allowing the encoder count to start at zero. To reset it at a given point 
		/// during triggering, this must be set true and the setup file sent, and then the system triggered.
		/// </summary>
		public void EncClearCounters()
		{
			ap.EncTrigger.ClearCounters = true;
		}

		/// <summary>
		/// This clears any stored results.
		/// </summary>
		public void ClearResults()
		{
			FreeRunResults.Clear();
		}

		/// <summary>
		/// This gets the size of the Results Array.
		/// </summary>
		public int ResultCount
		{
			get{return FreeRunResults.Count;}
		}

		/// <summary>
		/// Gets/Sets the RisingEdgeMode.
		/// </summary>
		public bool RisingEdgeMode
		{
			get{return board.RisingEdgeMode;}
			set{board.RisingEdgeMode = value;}
		}

		/// <summary>
		/// Sets threshold.
		/// </summary>
		/// <param name="chan">channel.</param>
		/// <param name="vUnit">voltageunits.</param>
		/// <param name="thresh">threshold.</param>
		public void SetSignalThreshold(int chan, 
			eVoltageUnits vUnit, double thresh)
		{
			eVoltageUnits VU = vUnit;
			switch(VU)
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

		/// <summary>
		/// Gets threshold.
		/// </summary>
		/// <param name="chan">channel.</param>
		/// <param name="vUnit">voltageunits.</param>
		/// <returns>The threshold.</returns>
		public double GetSignalThreshold(int chan, 
			eVoltageUnits vUnit)
		{
			eVoltageUnits VU = vUnit;
			switch(VU)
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

		private void SetupWFGate(GateNode gn)
		{
			WFGate.SetupWFGate(gn);
		}

		private void AdjustGatesForFreeRunning(GateNode gn)
		{
			// Moves the root start forward by the earliest child start and rebases the children on
			// it. Example: root 0 us with children at 5 and 9 us becomes root 5 us with children
			// at 0 and 4 us.
			if(gn.Children.Length > 0)
			{
				double additionalTime = gn.Children[0].Start.us;
				for(int i=0; i<gn.Children.Length; i++)
				{
					if(gn.Children[i].Start.us < additionalTime)
					{
						additionalTime = gn.Children[i].Start.us;
					}
				}
				gn.Start.us += additionalTime;
				for(int i=0; i<gn.Children.Length; i++)
				{
					gn.Children[i].Start.us -= additionalTime;
				}
			}
		}

		/// <summary>
		/// Gets the maximum number of triggers for free run mode.
		/// </summary>
		/// <returns>The number of triggers for free run mode.</returns>
		public int TriggerCount
		{
			get{return (int)board.TriggerCount;}
		}

		/// <summary>
		/// Sets bnc threshold.
		/// </summary>
		/// <param name="chan">channel.</param>
		/// <param name="vUnit">voltageunits.</param>
		/// <param name="thresh">threshold.</param>
		public void SetBNCThreshold(int chan, 
			eVoltageUnits vUnit, double thresh)
		{
			eVoltageUnits VU = vUnit;
			switch(VU)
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
		
		/// <summary>
		/// Gets bnc threshold.
		/// </summary>
		/// <param name="chan">channel.</param>
		/// <param name="vUnit">voltageunits.</param>
		/// <returns>The threshold.</returns>
		public double GetBNCThreshold(int chan, 
			eVoltageUnits vUnit)
		{
			eVoltageUnits VU = vUnit;
			switch(VU)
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

		public void SetFIRFilter(ref double [] coeff)
		{
			ap.ApplyWaveFormFIRFilter = true;
			// The coefficients are copied, so later changes to the caller's array have no effect.
			ap.WaveFormFIRFilter = new double[coeff.Length];
			for(int i = 0; i < coeff.Length; i++) 
			{
				ap.WaveFormFIRFilter[i] = coeff[i];
			}	
		}

		public void ClearFIRFilter()
		{
			ap.ApplyWaveFormFIRFilter = false;
			// Sets an empty array rather than null, so code reading WaveFormFIRFilter can still
			// take its length.
			ap.WaveFormFIRFilter =  new double[0];
		}

		public int EncCount
		{
			get{return board.EncCount;}
		}

		/// <summary>
		/// This can be called manually by VB to aid in garbage collection.
		/// </summary>
		public void GarbageCollection()
		{
			// Forces a full collection; this is slow and blocks, so it belongs outside collection
			// loops.
			GC.Collect();
		}

		/// <summary>
		/// Sets DisableAveraging. This function can be use  instead of using the StartCollection method
		///	to stream waveforms or retrieving debug data from the Last_Debug data member of the result class. Simply use the SetMultiTriggerCount function 
		/// to set the number of triggers, call this function with a true flag, and call CollectFreeRunning normally. See the documentation for the
		/// Acq_Result class for more information.
		/// </summary>
		public void SetDisableAveraging(bool Disable)
		{
			ap.DisableAveraging = Disable;
		}

		/// <summary>
		/// Gets DisableAveraging. This function can be use instead of using the StartCollection method
		///	to stream waveforms or retrieving debug data from the Last_Debug data member of the result class. Simply use the SetMultiTriggerCount function 
		/// to set the number of triggers, call this function with a true flag, and call CollectFreeRunning normally. See the documentation for the
		/// Acq_Result class for more information.
		/// </summary>
		public bool GetDisableAveraging()
		{
			return ap.DisableAveraging;
		}

		public bool AlignedAveraging
		{
			get{return ap.AlignedAveraging;}
			set{ap.AlignedAveraging = value;}
		}

		public void EncClearCountersNow()
		{
			// Acts on the board at once, unlike EncClearCounters, which only flags the next start.
			board.ClearEncCount();
		}

	} // class AL1G
}//namespace
