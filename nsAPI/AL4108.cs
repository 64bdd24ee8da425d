/*
 * Drives one acquisition board for callers: it turns the caller's acquisition parameters (gate
 * trees, sample rate, triggers, channel settings) into a hardware parameter object, programs the
 * board's followers and peak detectors from the merged gate tree, runs a collection and turns the
 * hardware records back into gate result trees. Every collection path does the same steps in
 * order: store m_AP, take channel 0's gate tree as SWGateTree, build m_APHW with AP_To_HW, then
 * SetupPeakDetectors, which rebuilds master and fills m_APHW's followers and detectors. The result
 * conversions read m_AP, m_APHW and master, so they rely on that setup having run. The Collecting
 * flag keeps collections from overlapping; results come back synchronously, through
 * ResultsReturnedEvent or ErrorEvent, or in batches after StartCollection.
 */
using System;
using System.Runtime.InteropServices;
using nsNorriRix.nsHardware;
using nsNorriRix.nsHardware.nsAL4108;

namespace nsNorriRix.nsAPI
{

	[GuidAttribute("6AE328C0-7394-4164-4108-D4DFEB93F197"),
		ClassInterfaceAttribute(ClassInterfaceType.AutoDual)]
	public partial class AL4108 : IALAPI
	{

		/// <summary>
		/// Board number 0 when none is given.
		/// </summary>
		public AL4108() : this(0){}

		/// <summary>
		/// Kept so SetNumChannels can build the replacement board with the same number.
		/// </summary>
		protected int BoardNumber;
		/// <summary>
		/// Every hardware call goes through this object; SetNumChannels replaces it with the
		/// variant for the chosen channel count.
		/// </summary>
		protected nsHardware.nsAL4108.AL4108 board;

		/// <summary>
		/// Caller parameters of the latest collection, replaced at each start; the conversion
		/// methods read its channel gate trees and flags.
		/// </summary>
		protected AcqParams_AL4108 m_AP;
		/// <summary>
		/// Hardware parameters built from m_AP; SetupPeakDetectors writes followers, peak
		/// detectors, NegativeOffsetDelay and AcqLength into it, and StartCollection replaces it
		/// with what the board returns.
		/// </summary>
		protected nsHardware.AcqParams_AL4108 m_APHW;

		/// <summary>
		/// Channel 0's gate tree, handed to the software peak detector in SWPeakDetect.
		/// </summary>
		protected GateNode SWGateTree;
		/// <summary>
		/// Merged gate tree of all channels, rebuilt by each SetupPeakDetectors; its follower order
		/// fixes which hardware follower slot each follower uses, and the result conversions read
		/// it by that index.
		/// </summary>
		protected GateNode master = new GateNode();


		public AL4108(int boardnumber)
		{
			BoardNumber = boardnumber;
			// CreateObjects is virtual and called here, so an override in a derived class runs
			// before that class's constructor body.
			this.CreateObjects(boardnumber);
		}

		/// <summary>
		/// Only RisingEdgeMode reads or writes this flag.
		/// </summary>
		protected bool mFollowerEdgeRising = false;
		/// <summary>
		/// Set when a collection starts and cleared on every completion or failure path of the
		/// collect methods; it is a plain field, not a lock.
		/// </summary>
		protected bool Collecting = false;

		protected virtual void CreateObjects(int boardnumber)
		{
			board = new nsHardware.nsAL4108.AL4108((long) BoardNumber);
			// The board is handed over as its processing capabilities when the hardware parameters
			// are built.
			m_APHW = new nsHardware.AcqParams_AL4108((nsHardware.SupportHW.IProcessingCaps) board);
			m_AP = new AcqParams_AL4108();
		}


		public string BoardType
		{
			get
			{
				return board.BoardType;
			}
		}

		public int SerialNumber
		{
			get
			{
				return board.SerialNumber;
			}
		}

		public int FPGAVersion
		{
			get
			{
				return board.FPGAVersion;
			}
		}

		public int OEMNumber
		{
			get
			{
				return board.OEMNumber;
			}
		}
	
		public int subVendorID
		{
			get
			{
				return board.subVendorID;
			}
		}

		public int subSystemID
		{
			get
			{
				return board.subSystemID;
			}
		}

		public string Diagnostics
		{
			get
			{
				string rVal = BoardType+" API Diagnostics\n";
				rVal+= "------------------\n";

				Version ver=new Version();
				// At most four pieces; the text between the first and second comma of FullName is
				// used, and a name with no comma makes index 1 throw IndexOutOfRangeException.
				string[] vernum=ver.FullName().Split(new char[]{','},4);

				rVal+=String.Format("SOLTETRA{0}\n\n",vernum[1]);

				rVal+=board.Diagnostics;

				return rVal;
			}
		}

		public string DumpFPGARegs
		{
			get
			{
				return board.DumpFPGARegs();
			}
		}

		public Capabilities GetCapabilities
		{
			get
			{
				// Depends on the current ChannelMode, which starts at 4 and changes only through
				// SetNumChannels.
				return this.MakeCaps(this.ChannelMode);
			}
		}

		public int EncData
		{
			get
			{
				return board.hardware.FPGA.ENCDATA;
			}
		}

		private Capabilities MakeCaps(int numChannels)
		{	
			// Only 4, 2 and 1 channels are accepted; any other count throws exAPI.
			switch (numChannels)
			{
				case 4:
					return MakeCaps_4C();
				case 2:
					return MakeCaps_2C();
				case 1:
					return MakeCaps_1C();
				default:
					throw new exAPI("Invalid Number of Channels");
			}
		}

		public void SetSWGateTree(nsNorriRix.nsAPI.GateNode gn)
		{
			SWGateTree = gn;
		}

		/// <summary>
		/// Each valid count sets the base rate the sample rate divisor is computed from and builds
		/// a new board object of the matching variant; m_APHW is not rebuilt here, the next
		/// collection's AP_To_HW builds it from the new board. For example, 2 channels give
		/// BaseRate 200, so a 50 MHz sample rate later gives divisor 3.
		/// </summary>
		public void SetNumChannels(int numChannels)
		{
			switch (numChannels)
			{
				case 4:
					ChannelMode = 4;
					BaseRate = 100;
					board = new nsHardware.nsAL4108.AL4108((long) BoardNumber, false);
					break;
				case 2:
					ChannelMode = 2;
					BaseRate = 200;
					board = new nsHardware.nsAL4108.AL4108_2C((long) BoardNumber, false);
					break;
				case 1:
					ChannelMode = 1;
					BaseRate = 400;
					board = new nsHardware.nsAL4108.AL4108_1C((long) BoardNumber, false);
					break;
				default:
					throw new exAPI("Invalid number of Channels");
			}
		}
		

		/// <summary>
		/// Backing delegate for ErrorEvent; the synchronized accessors lock the instance while
		/// adding or removing handlers.
		/// </summary>
		private ErrorDelegate n = null;
		public event ErrorDelegate ErrorEvent 
		{
			[System.Runtime.CompilerServices.MethodImpl(
				 System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
				add 
			{
				n+=value;
			}
			[System.Runtime.CompilerServices.MethodImpl(
				 System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
				remove
			{
				n-=value;
			}
		}

		/// <summary>
		/// Handlers get this instance as sender and the message text; with no handlers the message
		/// is dropped.
		/// </summary>
		public void Error_Fire(string s)
		{
			// Check if there are listeners
			if (n != null) 
				// Notify the listeners
				n(this,s);
		}	
		

		private MultiResultDelegate m = null;
		public event MultiResultDelegate ResultsReturnedEvent 
		{
			[System.Runtime.CompilerServices.MethodImpl(
				 System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
				add 
			{
				m+=value;
			}
			[System.Runtime.CompilerServices.MethodImpl(
				 System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
				remove
			{
				m-=value;
			}
		}

		/// <summary>
		/// Only called from CallbackMethod after an asynchronous collection completes.
		/// </summary>
		public void Multi8Result_Fire(nsHardware.Result8MultiChannel r)
		{
			// Check if there are listeners
			if (m != null) 
			{
				// A MultiTriggerCount below 1 uses the board's own gate results; otherwise channel
				// 0's waveform goes through software peak detection. Unlike
				// CollectAllChannels_Sync, DisableAveraging is not consulted here and no averaging
				// is done.
				APIMultiResultArgs mr = new APIMultiResultArgs();
				if (m_AP.MultiTriggerCount < 1)
				{
					mr.results = this.Multi8FromHW(r);
				}
				else
				{
					mr.results = SWPeakDetect(r);
				}

				// Notify the listeners
				m(this, mr);
			}
		}

		/// <summary>
		/// Runs when the asynchronous collection started by CollectAllChannels_Async ends;
		/// AsyncState carries the delegate so EndInvoke can be called on it, and EndInvoke rethrows
		/// any exception the board call raised.
		/// </summary>
		private void CallbackMethod(IAsyncResult ar)
		{
			CollectMultiChannelDataDelegate del = (CollectMultiChannelDataDelegate) ar.AsyncState;
			try
			{
				nsHardware.Result8MultiChannel r = del.EndInvoke(ar);
				// Cleared before the event fires so a handler can start the next collection.
				Collecting = false;
				Multi8Result_Fire(r);
				return;
			}
			catch (nsHardware.exDMATimeout)
			{
				Collecting = false;
				Error_Fire("DMA Timeout");
				return;
			}
			catch(Exception ex)
			{
				Collecting = false;
				Error_Fire(ex.Message);
			}
		}

		/// <summary>
		/// Blocks until the board returns; a DMA timeout surfaces as the API's exDMATimeout and any
		/// other failure as exAPI with the same message, without the original as inner exception.
		/// </summary>
		public Result8MultiChannel CollectAllChannels_Sync(AcqParams_AL4108 ap)
		{
			// Collecting is a plain flag, not a lock. Every exit path after it is set clears it.
			if (Collecting)
			{
				throw new exAPI("Already Collecting, Can't start another collection.");
			}
			try
			{
				Collecting = true;

				m_AP = ap;

				// Channel 0's tree is the one used for software peak detection; an empty
				// ChanParams array throws here and surfaces as exAPI.
				this.SWGateTree = m_AP.ChanParams[0].GateTree;			
				m_APHW = this.AP_To_HW(m_AP);

				this.SetupPeakDetectors();

				int count 
					= m_APHW.MultiTriggerCount;
				// A MultiTriggerCount of 0 still collects one record, so there is always a record
				// to return.
				if (count == 0)
				{
					count = 1;
				}

				nsHardware.Result8MultiChannel[] r = board.CollectMultiChannelData(m_APHW, count);					
				// With count records returned, averaging leaves one record; only that first entry
				// is used. For example MultiTriggerCount 4 gives 4 records averaged into
				// rAveraged[0].
				nsHardware.Result8MultiChannel[] rAveraged = this.AverageResult(r, m_AP.AlignedAveraging, count);
				nsHardware.Result8MultiChannel rHW = rAveraged[0];
				
				Collecting = false;
				Result8MultiChannel rSW;
				// The board's gate results are used only when one trigger was taken and averaging
				// is allowed; otherwise gates are found in software on the possibly averaged
				// channel 0 waveform.
				if (m_AP.MultiTriggerCount == 0 && !m_AP.DisableAveraging)
				{						
					rSW = this.Multi8FromHW(rHW);
					
				}
				else
				{						
					rSW = this.SWPeakDetect(rHW);						
				}
				return rSW;				
			}			
			catch(nsHardware.exDMATimeout ex)
			{
				Collecting = false;
				throw new exDMATimeout(ex.Message);
			}
			catch (Exception exp)
			{
				Collecting = false;
				throw new exAPI(exp.Message);
			}			
		}

		/// <summary>
		/// Returns at once; the outcome comes through ResultsReturnedEvent, or ErrorEvent when
		/// setup or the collection fails.
		/// </summary>
		public void CollectAllChannels_Async(AcqParams_AL4108 ap)
		{			
			try
			{
				if (Collecting)
				{
					// A second asynchronous request while busy is dropped silently. Setup errors
					// clear the flag and are reported through ErrorEvent.
					return;
				}

				m_AP = ap;
				Collecting = true;
				
				this.SWGateTree = m_AP.ChanParams[0].GateTree;
				m_APHW = this.AP_To_HW(m_AP);

				this.SetupPeakDetectors();

				// Bound to the one-argument CollectMultiChannelData; BeginInvoke runs it on a
				// thread-pool thread and Collecting stays set until CallbackMethod clears it.
				CollectMultiChannelDataDelegate colMultiAsync 
					= new CollectMultiChannelDataDelegate(board.CollectMultiChannelData);				

				colMultiAsync.BeginInvoke(
					m_APHW,
					new AsyncCallback(CallbackMethod),
					colMultiAsync
					);
			}
			catch (Exception ex)
			{
				Collecting = false;
				Error_Fire(ex.Message);
			}
		}

		/// <summary>
		/// One trigger, read as a single record and converted as channel 0.
		/// </summary>
		public Result8 CollectSingleChannel(AcqParams_AL4108 ap)
		{
			if (Collecting)
			{
				throw new exAPI("Already Collecting, Can't start another collection.");
			}
			try
			{
				Collecting = true;

				m_AP = ap;

				this.SWGateTree = m_AP.ChanParams[0].GateTree;
				m_APHW = this.AP_To_HW(m_AP);

				this.SetupPeakDetectors();

				// No averaging or software peak detection on this path; the board's gate and
				// follower results are converted directly.
				nsHardware.Result8 rHW = board.CollectData(m_APHW);
				Collecting = false;

				Result8 rSW = Result8FromHW(rHW);
				return rSW;
			}
			catch(nsHardware.exDMATimeout ex)
			{
				Collecting = false;
				throw new exDMATimeout(ex.Message);
			}
			catch (Exception exp)
			{
				Collecting = false;
				throw new exAPI(exp.Message);
			}
		}

		/// <summary>
		/// Collects triggers records and converts each one independently; the result array has as
		/// many entries as the board returned.
		/// </summary>
		public Result8[] CollectSingleChannel(AcqParams_AL4108 ap, int triggers)
		{
			if (Collecting)
			{
				throw new exAPI("Already Collecting, Can't start another collection.");
			}
			try
			{
				Collecting = true;

				m_AP = ap;

				this.SWGateTree = m_AP.ChanParams[0].GateTree;
				m_APHW = this.AP_To_HW(m_AP);

				this.SetupPeakDetectors();

				nsHardware.Result8[] rHW = board.CollectData(m_APHW, triggers);
				Collecting = false;
	
				Result8[] rSW = new Result8[rHW.Length];
				for (int i=0;i<rHW.Length;i++)
				{
					rSW[i]= Result8FromHW(rHW[i]);
				}
				return rSW;
			}
			catch(nsHardware.exDMATimeout ex)
			{
				Collecting = false;
				throw new exDMATimeout(ex.Message);
			}
			catch (Exception exp)
			{
				Collecting = false;
				throw new exAPI(exp.Message);
			}
		}

		/// <summary>
		/// Same setup as the collect methods, but it neither checks Collecting nor catches, so
		/// setup failures reach the caller unchanged and leave Collecting as it was.
		/// </summary>
		public void StartCollection(AcqParams_AL4108 ap, int trigsBetweenWFs)
		{
			m_AP = ap;

			this.SWGateTree = m_AP.ChanParams[0].GateTree;
			m_APHW = this.AP_To_HW(m_AP);

			this.SetupPeakDetectors();

			this.Collecting = true;
			// Passed to the board in the hardware parameters before the start.
			m_APHW.FullWaveFormDownloads = trigsBetweenWFs;
			// The board's returned parameters replace m_APHW, and CollectFreeRunning reads them
			// for every later batch.
			m_APHW = board.StartCollection(m_APHW);
		}

		/// <summary>
		/// Needs StartCollection first, since it reads m_AP and m_APHW set there.
		/// </summary>
		public Result8MultiChannel[] CollectFreeRunning(int triggerCount)
		{
			try
			{		
				// A MultiTriggerCount of 0 still collects one trigger per result, as in
				// CollectAllChannels_Sync.
				int count = System.Math.Max(1, m_APHW.MultiTriggerCount);
				// Asks for triggerCount results of count records each; for example triggerCount 10
				// with MultiTriggerCount 4 requests 40 records, averaged below into 10.
				nsHardware.Result8MultiChannel[] r 
					= board.CollectFreeRunData(
					m_APHW, 
					triggerCount*count);

				// Later batches pass the same m_APHW, so they go to the board with ClearCounters
				// false.
				this.m_APHW.EncTrigger.ClearCounters = false;

				Result8MultiChannel[] rAveraged;
				if (m_AP.MultiTriggerCount == 0 && !m_AP.DisableAveraging)
				{						
					// Here count is 1, so each record becomes one result.
					rAveraged = new Result8MultiChannel[r.Length];
					for (int i=0;i<rAveraged.Length;i++)
					{
						rAveraged[i] = this.Multi8FromHW(r[i]);
					}
				}
				else
				{
					// Integer division drops a trailing partial run, for example 41 records with
					// count 4 give 10 results.
					rAveraged = new Result8MultiChannel[r.Length/count];
					nsHardware.Result8MultiChannel[] rHW = this.AverageResult(r, m_AP.AlignedAveraging, count);
					for (int i=0;i<rAveraged.Length;i++)
					{
						rAveraged[i] = this.SWPeakDetect(rHW[i]);
					}
				}
				return rAveraged;
			}
			catch (nsHardware.exDMATimeout ex)
			{
				Collecting = false;
				throw new exDMATimeout(ex.Message);
			}
			catch(Exception ex)
			{
				throw new exAPI(ex.Message);
			}
		}

		public void StopCollection()
		{
			board.StopCollection();
			Collecting = false;
		}


		/// <summary>
		/// Per channel copies status and waveform, then adds one result node per enabled follower
		/// of that channel under the follower's parent in master, then one node per hardware gate
		/// under its parent in the channel's own tree.
		/// </summary>
		virtual protected Result8MultiChannel Multi8FromHW(nsHardware.Result8MultiChannel rHW)
		{			
			Result8MultiChannel rSW 
				= new Result8MultiChannel(rHW.Channel.Length, m_AP, 0);

			for (int chanIndex=0;chanIndex<rHW.Channel.Length;chanIndex++)
			{
				rSW.Channel[chanIndex].Status = rHW.Channel[chanIndex].Status;
				rSW.Channel[chanIndex].SetWaveform(rHW.Channel[chanIndex].Waveform);
				

				nsHardware.AcqParams_AL4108 chan = (nsHardware.AcqParams_AL4108) rHW.Channel[chanIndex].ap;
				ProcessingSetup ps	   = chan.Processing;
			
				// Follower i of master was programmed into hardware follower slot i by
				// SetupPeakDetectors, so the same index pairs tree node, setup and result.
				GateNode[] tlFollowers = this.master.Followers;

				for (int i=0;i<ps.Followers.Length;i++)
				{
					if (ps.Followers[i].Channel == chanIndex)
					{
						FollowerSetup f = ps.Followers[i];
						if (f.Enable)
						{
							string currentFollower = tlFollowers[i].ID;
							string currentFollowerParent = this.master.Parent(currentFollower);

							int previousOffset = 0;
							// SetupPeakDetectors gives Reference 1 to followers whose parent is
							// ABS; any other follower starts from the previous follower's TOF in
							// the same channel's record.
							if (f.Reference!=1)
							{								
								previousOffset = rHW.Channel[chanIndex].Followers[i-1].TOF;
							}

							GateResultNode newResult = new GateResultNode(currentFollower);
							// SetupPeakDetectors added 1 to the offset, and the -1 takes it back:
							// offset 1001 with no previous follower gives start 1000.
							newResult.Start = m_APHW.Processing.Followers[i].Offset + previousOffset - 1;
							newResult.Length = m_APHW.Processing.Followers[i].Length;
							newResult.Threshold = m_APHW.Processing.Followers[i].Threshold;
							newResult.Follower = true;
							// Follower Mode 0 set PosThresCross, so the TOF is stored as a
							// rising-edge time and flag, otherwise as a falling-edge one.
							if (f.PosThresCross)
							{
								newResult.TRE = rHW.Channel[chanIndex].Followers[i].TOF;
								newResult.REF = rHW.Channel[chanIndex].Followers[i].Found;
							}
							else
							{
								newResult.TFE = rHW.Channel[chanIndex].Followers[i].TOF;
								newResult.FEF = rHW.Channel[chanIndex].Followers[i].Found;
							}
							rSW.Channel[chanIndex].GateResultTree.Add(currentFollowerParent, newResult);
						}
					}
				}	
				
				for (int i=0;i<rHW.Channel[chanIndex].Gates.Length;i++)
				{
					HWGateResult hwr = rHW.Channel[chanIndex].Gates[i];

					
					GateResultNode newResult = new GateResultNode(
						hwr.Start,
						hwr.Length,
						hwr.Threshold,
						hwr.PPA,
						hwr.NPA,
						hwr.PPF,
						hwr.TOFPP,						
						hwr.NPF,
						hwr.TOFNP,
						hwr.REF,
						hwr.TOFRE,
						hwr.FEF,
						hwr.TOFFE,
						hwr.Name,
						hwr.Enabled,
						chanIndex,
						false);

					// The parent comes from this channel's own tree; gates directly under ABS get
					// 2 added to their start, so a hardware start of 40 is stored as 42.
					string swparent = m_AP.ChanParams[chanIndex].GateTree.Parent(hwr.Name);
					if (swparent=="ABS")
					{
						newResult.Start+=2;
					}

					rSW.Channel[chanIndex].GateResultTree.Add(swparent, newResult);
				}
			}
			return rSW;
		}

		/// <summary>
		/// Single-channel form of Multi8FromHW: only followers set up on channel 0 are added, and
		/// gates are placed with channel 0's gate tree.
		/// </summary>
		virtual protected Result8 Result8FromHW(nsHardware.Result8 rHW)
		{			
			Result8 rSW 
				= new Result8(m_AP, 0);

			rSW.Status = rHW.Status;
			rSW.SetWaveform(rHW.Waveform);
				

			nsHardware.AcqParams_AL4108 chan = (nsHardware.AcqParams_AL4108) rHW.ap;
			ProcessingSetup ps	   = chan.Processing;
			
			GateNode[] tlFollowers = this.master.Followers;

			for (int i=0;i<ps.Followers.Length;i++)
			{
				if (ps.Followers[i].Channel == 0)
				{
					FollowerSetup f = ps.Followers[i];
					if (f.Enable)
					{
						string currentFollower = tlFollowers[i].ID;
						string currentFollowerParent = this.master.Parent(currentFollower);

						int previousOffset = 0;
						if (f.Reference!=1)
						{								
							// Same rule as in Multi8FromHW: a follower not under ABS starts from
							// the previous follower's TOF.
							previousOffset = rHW.Followers[i-1].TOF;
						}

						GateResultNode newResult = new GateResultNode(currentFollower);
						newResult.Start = m_APHW.Processing.Followers[i].Offset + previousOffset - 1;
						newResult.Length = m_APHW.Processing.Followers[i].Length;
						newResult.Threshold = m_APHW.Processing.Followers[i].Threshold;
						newResult.Follower = true;
						if (f.PosThresCross)
						{
							newResult.TRE = rHW.Followers[i].TOF;
							newResult.REF = rHW.Followers[i].Found;
						}
						else
						{
							newResult.TFE = rHW.Followers[i].TOF;
							newResult.FEF = rHW.Followers[i].Found;
						}
						rSW.GateResultTree.Add(currentFollowerParent, newResult);
					}
				}
			}	
				
			for (int i=0;i<rHW.Gates.Length;i++)
			{
				HWGateResult hwr = rHW.Gates[i];

				
				GateResultNode newResult = new GateResultNode(
					hwr.Start,
					hwr.Length,
					hwr.Threshold,
					hwr.PPA,
					hwr.NPA,
					hwr.PPF,
					hwr.TOFPP,						
					hwr.NPF,
					hwr.TOFNP,
					hwr.REF,
					hwr.TOFRE,
					hwr.FEF,
					hwr.TOFFE,
					hwr.Name,
					hwr.Enabled,
					0,
					false);

				string swparent = m_AP.ChanParams[0].GateTree.Parent(hwr.Name);
				if (swparent=="ABS")
				{
					newResult.Start+=2;
				}

				rSW.GateResultTree.Add(swparent, newResult);
			}
			return rSW;
		}

		/// <summary>
		/// A fresh hardware parameter object for each collection; derived classes can supply their
		/// own.
		/// </summary>
		virtual protected nsHardware.AcqParams_AL4108 BuildHWParam()
		{
			return new nsHardware.AcqParams_AL4108((nsHardware.SupportHW.IProcessingCaps) board);
		}

		protected virtual nsHardware.AcqParams_AL4108 AP_To_HW(AcqParams_AL4108 ap)
		{
			nsHardware.AcqParams_AL4108 rVal = this.BuildHWParam();

			// Runs first because it sets the waveform window and AcqLength on rVal and writes the
			// waveform start back into ap.
			this.SetParamsFromGateTree(rVal, ap);

			rVal.Processing.Enable = true;
			rVal.ClockSource = (nsHardware.eClockSource_AL4108)ap.ClockSource;		
			// The threshold is passed in whole mV, truncated.
			rVal.BNCThreshold = board.CalcBNCTriggerRange((int)ap.BNCThreshold.mV);
			// With BaseRate 100, 25 MHz gives divisor 3 and interpolation 1; 200 MHz gives
			// (100/200)-1 = -0.5, truncated to divisor 0, and interpolation 2.
			rVal.SampleRateDivisor		=		this.GetSampRateDivisor(ap.SampleRate.MHz);			
			rVal.InterpolationFactor	=		this.GetInterpolationRate(ap.SampleRate.MHz);
			rVal.MultiTriggerCount		=		ap.MultiTriggerCount;
			// Microseconds times 50, truncated: 2.5 us becomes 125.
			rVal.MultiTriggerHoldoff	=		(int) (ap.MultiTriggerHoldoff.us*50);
			
			rVal.ThresholdTriggerSettings.Source			= (nsHardware.eThresholdTriggerSource_AL4108)ap.ThresholdTrigger.Source;
			rVal.ThresholdTriggerSettings.EdgePol			= ap.ThresholdTrigger.EdgePol;
			rVal.ThresholdTriggerSettings.LogicExp1.Mask_A	= ap.ThresholdTrigger.LogicExp1.Mask_A;
			rVal.ThresholdTriggerSettings.LogicExp1.Mask_B	= ap.ThresholdTrigger.LogicExp1.Mask_B;
			rVal.ThresholdTriggerSettings.LogicExp1.Mask_C	= ap.ThresholdTrigger.LogicExp1.Mask_C;
			rVal.ThresholdTriggerSettings.LogicExp1.Mask_D	= ap.ThresholdTrigger.LogicExp1.Mask_D;
			rVal.ThresholdTriggerSettings.LogicExp1.Pol_A	= ap.ThresholdTrigger.LogicExp1.Pol_A;
			rVal.ThresholdTriggerSettings.LogicExp1.Pol_B	= ap.ThresholdTrigger.LogicExp1.Pol_B;
			rVal.ThresholdTriggerSettings.LogicExp1.Pol_C	= ap.ThresholdTrigger.LogicExp1.Pol_C;
			rVal.ThresholdTriggerSettings.LogicExp1.Pol_D	= ap.ThresholdTrigger.LogicExp1.Pol_D;
			rVal.ThresholdTriggerSettings.LogicExp1Enable	= ap.ThresholdTrigger.LogicExp1Enable;			
			rVal.ThresholdTriggerSettings.LogicExp2.Mask_A	= ap.ThresholdTrigger.LogicExp2.Mask_A;
			rVal.ThresholdTriggerSettings.LogicExp2.Mask_B	= ap.ThresholdTrigger.LogicExp2.Mask_B;
			rVal.ThresholdTriggerSettings.LogicExp2.Mask_C	= ap.ThresholdTrigger.LogicExp2.Mask_C;
			rVal.ThresholdTriggerSettings.LogicExp2.Mask_D	= ap.ThresholdTrigger.LogicExp2.Mask_D;
			rVal.ThresholdTriggerSettings.LogicExp2.Pol_A	= ap.ThresholdTrigger.LogicExp2.Pol_A;
			rVal.ThresholdTriggerSettings.LogicExp2.Pol_B	= ap.ThresholdTrigger.LogicExp2.Pol_B;
			rVal.ThresholdTriggerSettings.LogicExp2.Pol_C	= ap.ThresholdTrigger.LogicExp2.Pol_C;
			rVal.ThresholdTriggerSettings.LogicExp2.Pol_D	= ap.ThresholdTrigger.LogicExp2.Pol_D;
			rVal.ThresholdTriggerSettings.LogicExp2Enable	= ap.ThresholdTrigger.LogicExp2Enable;


			rVal.TriggerPol				=		ap.TriggerPol;			
			rVal.TriggerMode			=		(nsHardware.eTriggerMode)ap.TriggerMode;
			rVal.EncTrigger.Mode		=		(nsHardware.eEncoderMode)ap.EncTrigger.Mode;
			rVal.AdvancedTriggerValue	=		ap.AdvancedTriggerValue;			
			rVal.EncTrigger.DigitalIO   =		ap.EncTrigger.DigitalIO;
			rVal.EncTrigger.DigitalIO_Dir0 = ap.EncTrigger.DigitalIO_Dir0;
			rVal.EncTrigger.DigitalIO_Dir1 = ap.EncTrigger.DigitalIO_Dir1;
			rVal.EncTrigger.Increment	=		ap.EncTrigger.Increment;
			rVal.EncTrigger.LowerLimitPosition = ap.EncTrigger.LowerLimitPosition;
			rVal.EncTrigger.Select		=		ap.EncTrigger.Select;
			rVal.EncTrigger.UpperLimitPosition = ap.EncTrigger.UpperLimitPosition;
			rVal.EncTrigger.ClearCounters      = ap.EncTrigger.ClearCounters;

			// TGC times are scaled from microseconds by the same factor as the multi-trigger
			// holdoff.
			int clockDiv = 50;
			for (int chIndex =0;chIndex<ap.ChanParams.Length;chIndex++)
			{				
				// Indexed by the caller's channel count, so the hardware array must be at least
				// that long.
				nsHardware.ChanParams_AL4108 doIt = rVal.ChanParams[chIndex];
				ChanParams_AL4108 chanSW = (ChanParams_AL4108) ap.ChanParams[chIndex];
				
				doIt.ACCoupled				=		chanSW.ACCoupled;

				// A zero range is replaced by 1 V in the caller's own channel parameters, so the
				// change stays in ap.
				if (chanSW.InputRange.V == 0)
				{
					chanSW.InputRange.V = 1;
				}
				doIt.InputRange				=		board.CalcInputRange(chIndex, (int)chanSW.InputRange.mV);
				doIt.InputOffset			=		chanSW.InputOffset;
				doIt.ADOffset				=		chanSW.ADOffset;
				// The direct input range is kept in mV; the board takes the code of the range
				// that holds it: 0 250 mV, 1 500 mV, 2 1 V, 3 2.5 V.
				doIt.InputRangeDirect	=		(chanSW.InputRangeDirect <= 250) ? 0 : (chanSW.InputRangeDirect <= 500) ? 1 : (chanSW.InputRangeDirect <= 1000) ? 2 : 3;
				doIt.Source					=		chanSW.Source;				
				doIt.Term50Ohm				=		chanSW.Term50Ohm;				
				doIt.VideoBalance			=		chanSW.VideoBalance;
				// The board computes the threshold code from threshold, offset and input range
				// together, so a change to any of them changes the code.
				doIt.SignalThreshold		=		board.CalcThresholdTriggerRange(
														(int)chanSW.SignalThreshold.mV,
														(int)chanSW.InputOffset,
														chanSW.InputRange.mV);
				doIt.TGC.GateStart			=		(int)(chanSW.TGC.GateStart.us * clockDiv);
				doIt.TGC.Holdoff			=		(int)(chanSW.TGC.Holdoff.us * clockDiv);
				// Holdoffs above 5 lose 5: 0.2 us gives 10 and then 5, while 0.1 us gives 5 and
				// stays 5.
				if (doIt.TGC.Holdoff > 5)
				{
					doIt.TGC.Holdoff		-=		5;
				}
				doIt.TGC.Mode				=		(nsHardware.eTGCMode)chanSW.TGC.Mode;
				doIt.TGC.GainProfile		=		new short[chanSW.TGC.GainProfile.Length];
				doIt.TGC.ApplyFilter		=		chanSW.TGC.ApplyFilter;
				for (int gainIndex=0;gainIndex<chanSW.TGC.GainProfile.Length;gainIndex++)
				{
					int swvalue = (int) chanSW.TGC.GainProfile[gainIndex].mV;
					// Only values strictly between 20 and 2000 mV are converted; any other entry
					// repeats the previous converted entry, or for the first entry the channel's
					// input range code. For example 500, 0, 3000 mV give the 500 mV code three
					// times.
					if ((swvalue>20)
						&&
						(swvalue<2000))
					{
						doIt.TGC.GainProfile[gainIndex] 
							= board.CalcInputRange(chIndex, (int)chanSW.TGC.GainProfile[gainIndex].mV);
					}
					else
					{
						if (gainIndex>0)
						{
							doIt.TGC.GainProfile[gainIndex] = doIt.TGC.GainProfile[gainIndex-1];
						}
						else
						{
							doIt.TGC.GainProfile[gainIndex] = (short) doIt.InputRange;
						}
					}
				}
			}
			return rVal;
		}

		/// <summary>
		/// Scans detectors in array order: the first unused one takes the reference and the start
		/// unchanged; a used one is taken only if it already has the same reference, the start lies
		/// past its EndingOffset plus 2 and it has a free gate slot, and then the start is made
		/// relative to its EndingOffset. For example EndingOffset 100 and start 150 give 48 &gt; 0,
		/// so start becomes 50; start 102 gives 0 and that detector is skipped. If none fits, exAPI
		/// is thrown.
		/// </summary>
		private PeakDetectorSetup GetAvailablePeakDetector(ref int start, byte reference)
		{
			PeakDetectorSetup result;
			int numUsed = 0;
			for (int i=0;i<m_APHW.Processing.PeakDetectors.Length;i++)
			{				
				result = m_APHW.Processing.PeakDetectors[i];
				numUsed = result.NumberOfEnabledGates;
				eReference pdRef;
				// Reference codes map in this order: 0 ABSData, 1 Follower1, 2 FSF2, 3
				// Follower2, 4 Follower5. ValidatePeakDetectors must use the same order to find
				// the follower index.
				switch (reference)
				{
					case 0:
						pdRef = eReference.ABSData;
						break;
					case 1:
						pdRef = eReference.Follower1;
						break;
					case 2:
						pdRef = eReference.FSF2;
						break;
					case 3:
						pdRef = eReference.Follower2;
						break;
					case 4:
						pdRef = eReference.Follower5;
						break;
					default:
						pdRef = eReference.ABSData;
						break;
				}
				if (numUsed == 0)
					{
					result.Reference = pdRef;
					return result;
				}				
				else
				{
					if (result.Reference == pdRef)
					{
						int space = result.EndingOffset + 2; //2 to prevent unwanted detection due to processing delay;
						if ((start-space)>0)
						{
							if (numUsed<result.Gates.Length)
							{
								// start is passed by ref, so the caller stores this relative
								// offset in the gate.
								start = start - result.EndingOffset;
								return result;
							}
						}
					}
				}
			}
			throw new exAPI("Can't set up peak detectors (Out of Peak Detectors)");
		}


		/// <summary>
		/// Derived classes can claim gates for other hardware; here every gate goes to a peak
		/// detector.
		/// </summary>
		protected virtual bool IsSpecialGate(GateNode gate)
		{
			return false;
		}

		/// <summary>
		/// Called with the gate's sample location for gates IsSpecialGate claims; here it does
		/// nothing.
		/// </summary>
		protected virtual void SetupSpecialGate(nsHardware.AcqParams_AL4108 ap, GateNode gate, int offset)
		{
		}

		/// <summary>
		/// Builds master from all channel trees, then programs followers, NegativeOffsetDelay, the
		/// peak detector gates of ABS and of each follower, and finally lets ValidatePeakDetectors
		/// stretch AcqLength to cover every gate.
		/// </summary>
		private void SetupPeakDetectors()
		{			
			// Root start and length come from channel 0's tree.
			master = new GateNode();
			master.Start  = this.m_AP.ChanParams[0].GateTree.Start;
			master.Length = this.m_AP.ChanParams[0].GateTree.Length;

			// ABS start in samples minus the hardware acquisition start: 10 us at 100 MHz is 1000,
			// less an AcqStart of 200 gives 800.
			int offset = (int) (this.master.Start.us*this.m_AP.SampleRate.MHz - m_APHW.AcqStart);
			int ret;

			for (int i=0;i<this.m_AP.ChanParams.Length;i++)
			{
				try
				{
					// A channel whose merge throws is skipped without notice, so master lacks its
					// gates.
					this.m_AP.ChanParams[i].GateTree.Merge(master);
				}
				catch
				{

				}
			}

			FollowerSetup f;
			GateNode[] follower=this.master.Followers;
			// Follower slots beyond the tree's followers are disabled so stale settings from
			// earlier setups are not left enabled.
			for (int i=0;i<this.m_APHW.Processing.Followers.Length;i++)				
			{
				f = m_APHW.Processing.Followers[i];
				if (i<follower.Length)
				{

					GateNode mf = follower[i];
					try
					{
						string p = this.master.Parent(follower[i].ID);
						if (p=="ABS")
						{
							ret = offset;
							f.Reference = (byte) 1;
						}
						else
						{
							ret = 0;
							f.Reference = 0;
						}
						// Offset is the follower start in samples, plus the ABS offset for ABS
						// children, plus 1: 2 us at 100 MHz with offset 800 gives 200 + 800 + 1 =
						// 1001.
						f.Offset = (int) (mf.Start.us*this.m_AP.SampleRate.MHz) + ret + 1;
						f.Length = (int) (mf.Length.us*this.m_AP.SampleRate.MHz);
						// The threshold fraction is scaled by 32768, so 0.25 becomes 8192.
						f.Threshold = (short) (mf.Threshold*32768);
						f.Channel = (byte) mf.Channel;						
						f.AbsValue=	mf.RectifyPeakData;
						f.Enable = true;
						// Mode 0 selects a positive threshold crossing; every other mode a
						// negative one.
						switch (mf.Mode)
						{
							case 0:
								f.PosThresCross = true;
								break;
							default:
								f.PosThresCross = false;
								break;
						}
					}
					catch (Exception)
					{
					}
				}
				else
				{
					f.Enable = false;
				}
			}

			this.m_APHW.Processing.PeakDetectors.Initialize();
			PeakDetectorSetup pd;

			// Starts at 0 and takes the smallest start in samples of any leaf gate under a
			// follower; the delay is 2 minus that, so a leaf at -0.5 us at 100 MHz (-50) gives 52,
			// and leaves with no negative start give 2.
			int forwardDelay = 0;
			for (int i=0;i<follower.Length;i++)
			{
				string fid = follower[i].ID;
				GateNode[] children = this.master.Gate(fid).Children;
				for (int j=0;j<children.Length;j++)
				{
					if (children[j].Children.Length == 0)
					{
						int temp = (int) (children[j].Start.us*this.m_AP.SampleRate.MHz);
						if (temp<forwardDelay)
						{
							forwardDelay = temp;
						}
					}
				}
			}
			forwardDelay = 2-forwardDelay;
			this.m_APHW.Processing.NegativeOffsetDelay = (short) forwardDelay;

			try
			{
				GateNode[] children = this.master.Children;
				for (int j=0;j<children.Length;j++)
				{
					if (!this.IsSpecialGate(children[j]))
					{
						if (children[j].Children.Length == 0)
						{
							// ABS leaf gates sit at their start in samples plus the ABS offset and
							// the forward delay, less 2: 5 us at 100 MHz with offset 800 and delay
							// 2 gives 1300 before GetAvailablePeakDetector rebases it.
							int pdlocation  = (int) (children[j].Start.us*this.m_AP.SampleRate.MHz) + offset + forwardDelay - 2;
							pd = this.GetAvailablePeakDetector(ref pdlocation, 0);
							// The gate goes into the slot at the detector's enabled-gate count; an
							// empty slot gets a new GateSetup first.
							int pdIndex = pd.NumberOfEnabledGates;
							if (pd.Gates[pdIndex] == null)
							{
								pd.Gates[pdIndex] = new GateSetup();
							}
							pd.Gates[pdIndex].Offset = pdlocation;
							pd.Gates[pdIndex].Length = (int) (children[j].Length.us*this.m_AP.SampleRate.MHz);
							pd.Gates[pdIndex].Threshold = (short) (children[j].Threshold*32768);
							pd.Gates[pdIndex].GateName = children[j].ID;
							pd.Gates[pdIndex].Channel = (byte) children[j].Channel;
							pd.Gates[pdIndex].Enable = true;
							pd.Gates[pdIndex].Absmode = children[j].RectifyPeakData;
						}
					}
					else
					{
						// Special gates get the same location without the 2 subtracted.
						int specLocation  = (int) (children[j].Start.us*this.m_AP.SampleRate.MHz) + offset + forwardDelay;
						this.SetupSpecialGate(m_APHW, children[j], specLocation);
					}
				}
			}
			catch (exAPI ae)
			{
				throw ae;
			}
			catch
			{				
				
				throw new exAPI("Can't set up peak detectors (ABS Children Setup)");
			}

			// Follower j's leaf gates use reference code j+1, so GetAvailablePeakDetector maps
			// follower 0 to Follower1, 1 to FSF2, 2 to Follower2 and 3 to Follower5; their
			// locations count from the follower, so no ABS offset is added.
			for (int j=0;j<follower.Length;j++)
			{
				try
				{
					string id = follower[j].ID;
					GateNode[] children;
					try
					{
						children = this.master.Gate(id).Children;				
					}
					catch
					{
						children = null;
					}

					try
					{
						if ((children!=null)&&(children.Length>0))
						{
							for (int i=0;i<children.Length;i++)
							{
								if (!this.IsSpecialGate(children[i]))
								{
									if (children[i].Children.Length == 0)
									{
										// For example a child at 1 us at 100 MHz with delay 2
										// gives 102.
										int pdlocation =  (int) (children[i].Start.us*this.m_AP.SampleRate.MHz) + forwardDelay;
										pd = this.GetAvailablePeakDetector(ref pdlocation, (byte) (j+1));
										int pdIndex = pd.NumberOfEnabledGates;
										if (pd.Gates[pdIndex] == null)
										{
											pd.Gates[pdIndex] = new GateSetup();
										}
										pd.Gates[pdIndex].Offset = pdlocation;
										pd.Gates[pdIndex].Length = (int) (children[i].Length.us*this.m_AP.SampleRate.MHz);
										pd.Gates[pdIndex].Threshold = (short) (children[i].Threshold*32768);
										pd.Gates[pdIndex].GateName = children[i].ID;
										pd.Gates[pdIndex].Channel = (byte) children[i].Channel;
										pd.Gates[pdIndex].Enable = true;
										pd.Gates[pdIndex].Absmode = children[i].RectifyPeakData;
									}
								}
								else
								{
									int specLocation  = (int) (children[i].Start.us*this.m_AP.SampleRate.MHz) + offset + forwardDelay;
									this.SetupSpecialGate(m_APHW, children[i], specLocation);
								}
							}
						}
					}
					catch (exAPI ae)
					{
						throw ae;
					}
					catch
					{
						throw new exAPI("Can't set up peak detectors (FOLLOWER Children Setup)");
					}
				}
				catch (System.IndexOutOfRangeException)
				{					
					throw new exAPI("Error Setting up Peak Detectors locating Follower");
				}
			}
			// Runs last because it needs every detector's final offsets and the follower offsets
			// set above.
			this.ValidatePeakDetectors(this.m_APHW);

		}

		/// <summary>
		/// For each enabled gate the end is offset plus length, plus the follower's offset and
		/// length when the detector follows a follower; AcqLength is raised to the largest end and
		/// never lowered. For example a gate at 102 of length 50 under a follower at 1001 of length
		/// 300 ends at 1453.
		/// </summary>
		private void ValidatePeakDetectors(nsHardware.AcqParams_AL4108 ap)
		{
			PeakDetectorSetup[] pdA = ap.Processing.PeakDetectors;
			FollowerSetup[] followers = ap.Processing.Followers;
			int maxLocation = 0;
			for (int i=0;i<pdA.Length; i++)
			{
				int followerOffset=-1;
				// Maps the reference back to follower indices 0 to 3, matching the order in
				// GetAvailablePeakDetector. ABSData leaves followerOffset at -1, so ABS gates add
				// no follower's offset and length.
				switch (pdA[i].Reference)
				{
					case eReference.Follower1:
						followerOffset = 0;
						break;
					case eReference.FSF2:
						followerOffset = 1;
						break;
					case eReference.Follower2:
						followerOffset = 2;
						break;
					case eReference.Follower5:
						followerOffset = 3;
						break;
				}

				for (int j=0;j<pdA[i].NumberOfEnabledGates;j++)
				{
					int gateLocation = pdA[i].Gates[j].Length + pdA[i].Gates[j].Offset;
					if (followerOffset>=0)
					{
						gateLocation+=followers[followerOffset].Offset + followers[followerOffset].Length;
					}

					if (gateLocation>maxLocation)
					{
						maxLocation = gateLocation;
					}
				}
			}

			if (maxLocation>ap.AcqLength)
			{
				ap.AcqLength = maxLocation;
			}
		}

		public void EncTrigMultiShotStart()
		{
			board.EncTriggerScanLineStart();
		}

		/// <summary>
		/// Reflects the latest setup, or what the board returned from StartCollection.
		/// </summary>
		public int FullWFDownloadLength
		{
			get
			{
				return m_APHW.AcqLength;
			}
		}

		public uint TriggerCount
		{
			get
			{
				return board.hardware.FPGA.TRIGCNT;
			}
		}

		public bool RisingEdgeMode
		{
			get
			{
				return mFollowerEdgeRising;
			}
			set
			{
				mFollowerEdgeRising = value;
			}
		}

		/// <summary>
		/// Matches the one-argument board collection call so BeginInvoke and EndInvoke can be used
		/// on it.
		/// </summary>
		private delegate nsHardware.Result8MultiChannel CollectMultiChannelDataDelegate(nsHardware.AcqParams_AL4108 ap);


		/// <summary>
		/// Math.Round rounds halves to even, so 2.5 gives 2; 127.6 rounds to 128 and saturates to
		/// 127, and -130 saturates to -128.
		/// </summary>
		private sbyte RoundAndSaturateByte(double x)
		{
			sbyte rVal;
			double y = System.Math.Round(x);
			if (y > 127) rVal = 127;
			else if (y < -128) rVal = -128;
			else rVal = (sbyte)y;
			return rVal;
		}

		/// <summary>
		/// Causal FIR: out[i] is the sum of h[j]*wf[i+j-(hLen-1)], so the last tap weights the
		/// current sample and samples before the start count as zero. For h = {0.5, 0.5}, out[i] is
		/// the mean of wf[i-1] and wf[i], and out[0] is half of wf[0]; the output has the
		/// waveform's length.
		/// </summary>
		private sbyte[] ApplyFIRFilter8(sbyte[] wf, double[] h)
		{
			int hLen = h.Length;
			int wLen = wf.Length;
			sbyte[] outWF = new sbyte[wLen];
			for (int i = 0; i < wLen; i++)
			{
				double sum = 0;
				for (int j = 0; j < hLen; j++)
				{
					int k = i + j - (hLen - 1);
					if (k >= 0 && k <= (wLen - 1)) sum += wf[k] * h[j];
				}
				outWF[i] = RoundAndSaturateByte(sum);
			}
			return outWF;
		}

		/// <summary>
		/// Finds gates in software on channel 0's waveform only, optionally filtered first, and
		/// places each result under its parent from channel 0's gate tree; the other channels keep
		/// empty results.
		/// </summary>
		private Result8MultiChannel SWPeakDetect(nsHardware.Result8MultiChannel rHW)
		{
			PeakDetector8 pd = new PeakDetector8();
			PDWFParam rParam = new PDWFParam(
				this.m_AP.SampleRate,
				this.m_AP.ChanParams[0].InputRange,
				this.m_AP.WaveformStart,
				this.m_AP.AcqStart,
				8
				);
			
			PDWaveForm wf;
			if (m_AP.ApplyWaveFormFIRFilter)
				wf = new PDWaveForm(
					ApplyFIRFilter8(rHW.Channel[0].Waveform8, m_AP.WaveFormFIRFilter),
					rParam);
			else
				wf = new PDWaveForm(
					rHW.Channel[0].Waveform8,
					rParam);
			
			pd.GateTree = this.SWGateTree;
			pd.WaveFormToProcess = wf;
			
			// The detector is given the gate tree and waveform first, and the results are read
			// from it afterwards, one entry per gate.
			PeakDetectorResults[] r = pd.Results;
			
			Result8MultiChannel rSW 
				= new Result8MultiChannel(rHW.Channel.Length, m_AP, 0);
		
			// The stored waveform comes from the PDWaveForm, which was built from the filtered
			// data when filtering is on.
			rSW.Channel[0].Waveform8 = wf.wfDataByte;

			for (int i=0;i<r.Length;i++)
			{
				GateResultNode newResult = new GateResultNode("ABS");
				newResult.Name			= r[i].GateID;
				newResult.Length		= r[i].Length;
				newResult.Threshold		= r[i].Thresh;
				// Gates with children report only one edge time, start plus TRE or TFE; leaf gates
				// report every time with 2 added. For Start 100 and TRE 15 that gives 115 for a
				// gate with children and 117 for a leaf.
				newResult.Start			= r[i].Start+2;
				// Looked up by ID in channel 0's tree, which was merged into master during setup.
				GateNode gn = m_AP.ChanParams[0].GateTree.Gate(r[i].GateID);

				if (gn.Children.Length > 0)
				{
					if (gn.Mode == 0)
					{
						newResult.TRE = r[i].Start + r[i].TRE;
						newResult.REF = r[i].PosEdgeFound;
					}
					else
					{
						newResult.TFE = r[i].Start + r[i].TFE;
						newResult.FEF = r[i].NegEdgeFound;
					}
				}
				else
				{
					newResult.PPA			= r[i].PPA;
					newResult.PPF			= r[i].PosPeakFound;
					newResult.NPA			= r[i].NPA;
					newResult.NPF			= r[i].NegPeakFound;
					newResult.REF			= r[i].PosEdgeFound;
					newResult.FEF			= r[i].NegEdgeFound;
					newResult.TFE			= r[i].Start + r[i].TFE+2;
					newResult.TNP			= r[i].Start + r[i].TNP + 2;
					newResult.TPP			= r[i].Start + r[i].TPP + 2;
					newResult.TRE			= r[i].Start + r[i].TRE+2;
				}

				// Holds the parent's ID, under which the new node is added.
				string child = m_AP.ChanParams[0].GateTree.Parent(gn.ID);				
				rSW.Channel[0].GateResultTree.Add(child, newResult);					
			}

			return rSW;
		}

		public int EncCount
		{
			get
			{
				return this.board.EncCount;
			}
		}
		public void ClearEncCount()
		{
			board.ClearEncCount();
		}

		/// <summary>
		/// Base rate over sample rate, less 1, truncated: 100 over 25 MHz gives 3.
		/// </summary>
		protected int GetSampRateDivisor(double sr)
		{
			return (int) ((this.BaseRate/sr) - 1);
		}

		protected double GetSampRate(int d)
		{
			// Integer division before conversion to double: d = 2 at base 100 gives 33, not 33.3.
			return this.BaseRate/(d + 1);
		}

		/// <summary>
		/// Rates above the base rate interpolate by their truncated ratio: 400 MHz at base 100
		/// gives 4, 150 MHz gives 1.
		/// </summary>
		protected int GetInterpolationRate(double sr)
		{
			int rVal = 1;

			if (sr > this.BaseRate)
			{
				rVal = (int) (sr/this.BaseRate);
			}

			return rVal;
		}
		
		public uint NumWFInMemory
		{
			get
			{
				return board.hardware.FPGA.NUMWF;
			}
		}		
		
		public void IssueSoftwareTrigger()
		{
			board.IssueSoftwareTrigger();
		}					

		/// <summary>
		/// Default 4 channels at base 100, matching the board built in CreateObjects;
		/// SetNumChannels changes both together.
		/// </summary>
		private int ChannelMode = 4;
		protected int BaseRate = 100;

		#region Capabilities, windows from the gate tree, averaging
		private Capabilities MakeCaps_4C()
		{
			return MakeCaps(4, 100);
		}

		private Capabilities MakeCaps_2C()
		{
			return MakeCaps(2, 200);
		}

		private Capabilities MakeCaps_1C()
		{
			return MakeCaps(1, 400);
		}

		/// <summary>
		/// numChannels channels at baseRate MHz and the rates its divisor gives for 2, 4 and 8.
		/// Every channel runs processed (TGC, coupling, termination); channels 0 and 1 also
		/// direct, without TGC. The gates: the board's followers and its peak detectors' gates,
		/// which follow ABS or a follower (the second and fourth follower can follow the one before).
		/// </summary>
		private Capabilities MakeCaps(int numChannels, double baseRate)
		{
			// The board supplies the follower, peak detector and gate-per-detector counts below.
			nsHardware.SupportHW.IProcessingCaps pc = board;
			ChanModes processed = new ChanModes();
			processed.Name = "Processed";
			processed.TGC = true;
			processed.ACCoupled = true;
			processed.Term50Ohm = true;
			ChanModes direct = processed;
			direct.Name = "Direct";
			direct.TGC = false;

			Capabilities caps = new Capabilities();
			// Base rate divided by 1, 2, 4 and 8: base 200 gives 200, 100, 50 and 25 MHz.
			caps.SampleRates = new Frequency[] { new Frequency(baseRate), new Frequency(baseRate / 2), new Frequency(baseRate / 4), new Frequency(baseRate / 8) };
			caps.Channels = new ChanCaps[numChannels];
			for (int c = 0; c < numChannels; c++)
			{
				caps.Channels[c].Mode = (c < 2) ? new ChanModes[] { processed, direct } : new ChanModes[] { processed };
				caps.Channels[c].GateCaps = new GateCapabilities[] {
					new GateCapabilities("Follower", pc.NumFollowers, new string[] { "ABS", "Follower" }),
					new GateCapabilities("Gate", pc.NumPeakDetectors * pc.NumGatesPerPeakDetector, new string[] { "ABS", "Follower" }) };
			}
			return caps;
		}

		/// <summary>
		/// The board's windows in samples from the gate trees. The acquisition starts at AcqStart
		/// (from the trigger). The waveform is channel 0's root gate (ABS), whose start also
		/// becomes ap.WaveformStart, so software peak detection and FromWFStart times measure
		/// from it. The acquisition lasts to the end of the waveform or of the latest gate of any
		/// channel.
		/// </summary>
		private void SetParamsFromGateTree(nsHardware.AcqParams_AL4108 hw, AcqParams_AL4108 ap)
		{
			double sr = ap.SampleRate.MHz;
			ap.SetWaveformFromGateTree(hw);
			int end = hw.WaveformStart + hw.WaveformLength;
			for (int c = 0; c < ap.ChanParams.Length; c++)
			{
				// Each tree's end in samples from the acquisition start: a 20 us end with AcqStart
				// 2 us at 100 MHz gives 1800.
				int treeEnd = (int)((ap.ChanParams[c].GateTree.TreeEnd.us - ap.AcqStart.us) * sr);
				if (treeEnd > end)
				{
					end = treeEnd;
				}
			}
			hw.AcqLength = end;
		}

		/// <summary>
		/// Averages each run of count consecutive records into one: per channel the mean of the
		/// waveforms of the first record's kind (a full waveform is not averaged into gated ones),
		/// rounded and saturated to a byte. With aligned averaging every record is first shifted
		/// so that its first follower's crossing falls where the first record has it (records
		/// whose follower found none are not shifted); a sample is averaged over the waveforms
		/// that reach it. Gates, followers and status are the first record's. With one record per
		/// run the records are returned as they are.
		/// </summary>
		private nsHardware.Result8MultiChannel[] AverageResult(nsHardware.Result8MultiChannel[] r, bool aligned, int count)
		{
			// The input array itself is returned, not a copy.
			if (count == 1)
				return r;
			// Integer division drops a trailing partial run.
			nsHardware.Result8MultiChannel[] rVal = new nsHardware.Result8MultiChannel[r.Length / count];
			for (int i = 0; i < rVal.Length; i++)
			{
				// Each run's first record is reused, so its waveforms are overwritten in place
				// inside r.
				rVal[i] = r[i * count];
				for (int ch = 0; ch < rVal[i].Channel.Length; ch++)
				{
					nsHardware.Result8 first = rVal[i].Channel[ch];
					double[] mean = RecordAverage.Mean(r, i * count, count, ch, aligned);
					sbyte[] avg = new sbyte[first.Waveform8.Length];
					for (int j = 0; j < avg.Length; j++)
						avg[j] = RoundAndSaturateByte(mean[j] / 256);	// the mean is on the 16-bit scale
					first.Waveform8 = avg;
					// Both waveform properties are given the same averaged array.
					first.Waveform = avg;
				}
			}
			return rVal;
		}
		#endregion
	}
}
