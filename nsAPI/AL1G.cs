namespace nsNorriRix.nsAPI
{
	using System; 
	using System.Runtime.InteropServices;
	using nsHW = nsNorriRix.nsHardware;
	using nsAL1G = nsNorriRix.nsHardware.nsAL1G;
	using nsAL1GD = nsNorriRix.nsHardware.nsAL1G.AL1G_D;	// Derived class
	using Microsoft.Win32;

	/// <summary>
	/// AL1G is the main object to work with an ACQ-DMA-1G board in managed code.
	/// </summary>
	[Guid("6AE328C0-7394-4164-8100-D4DFEB93F197"), ClassInterface(ClassInterfaceType.AutoDual)]
	public partial class AL1G : IALAPI
	{
		/// <summary>
		/// Base sample rate of 1000 MHz
		/// </summary>
		protected const int BaseRate = 1000;
		// Board
		/// <summary>
		/// reference to the hardware interface
		/// </summary>
		protected nsAL1G.AL1G board;
		// Hardware Param
		/// <summary>
		/// hardware configuration to load into the board
		/// </summary>
		protected nsHW.AcqParams_AL1G m_APHW;
		// API Parameters
		/// <summary>
		/// API configuration to read from the board
		/// </summary>
		protected AcqParams_AL1G m_AP;
		// GateNode tree for SW processing
		/// <summary>
		/// Tree of gates to process the waveform
		/// </summary>
		protected GateNode SWGateTree;
		// Internal bookkeeping for generating gates, and running hte peak detectors
		// This information is needed to be stored between the AP_To_HW call
		// and the include result generation.  No need to make copies like the
		// module.
		/// <summary>
		/// Master gate node, holds everything, no children, but holds followers
		/// </summary>
		protected GateNode master = new GateNode();
		/// <summary>
		/// If true, trigger follower on rising edge
		/// </summary>
		protected bool mFollowerEdgeRising = false;
		protected int SampleOffset = 0;
		/// <summary>
		/// This flag is to protect against concurrent collection commands
		/// </summary>
		protected bool Collecting = false;

		/// <summary>
		/// Init the board on device 0
		/// </summary>
		public AL1G() : this(0) {}

		/// <summary>
		/// Initializes the board, will throw exAPI if unsuccessful
		/// </summary>
		/// <param name="boardnumber">please specify the board you want to use</param>
		public AL1G(int boardnumber) 
		{
			// Create the objects we are going to need
			CreateObjects(boardnumber);
		}
		/// <summary>
		/// 
		///  IMPORTANT NOTE: This is overridden in AL1G_D derived class.
		///  Please make appropriate changes there as well
		/// </summary>
		/// <param name="boardnumber"></param>
		protected virtual void CreateObjects(int boardnumber)
		{
			// Create the Board 
			// These objects are stored in the class
			board = new nsAL1G.AL1G(boardnumber);
			// Create the hardware parameters that support the gates
			m_APHW = new nsHW.AcqParams_AL1G(board as nsHW.SupportHW.IProcessingCaps);
			// Build the API parameters
			m_AP = new AcqParams_AL1G();
		}

		// -------------------------------------------------------
		// Query Functions
		// -------------------------------------------------------
		/// <summary>
		/// Returns the Type of Board this instance represents
		/// </summary>
		public string BoardType 
		{
			// This is read from the board object created in CreateObjects.
			get {return board.BoardType;}
		}
		/// <summary>
		/// Returns the serial number of this board
		/// </summary>
		public int SerialNumber
		{
			get {return board.SerialNumber;}
		}
		/// <summary>
		/// The version of the FPGA on this board
		/// </summary>
		public int FPGAVersion
		{
			get { return board.FPGAVersion;}
		}
		/// <summary>
		/// The OEM Number (or Model Number) of this board
		/// </summary>
		public int OEMNumber
		{
			get {return board.OEMNumber;}
		}

		public int subVendorID
		{
			get {return board.subVendorID;}
		}
		public int subSystemID
		{
			get {return board.subSystemID;}
		}
		/// <summary>
		/// Returns a diagnostics string (useful printing what this board is doing)
		/// </summary>
		public string Diagnostics
		{
			// The full name is split on commas into at most four parts, and the second part is
			// appended after the product name.
			get { return BoardType + " API Diagnostics\n" +
					  "------------------\n" + "SOLTETRA" + (new Version()).FullName().Split(new char[] {','},4)[1] + "\n\n" + board.Diagnostics;}
		}
		/// <summary>
		/// Returns a formated string of the FPGA registers
		/// </summary>
		public string DumpFPGARegs
		{
			get { return board.DumpFPGARegs();	}
		}
		/// <summary>
		/// Returns the Capabilities of this board
		/// </summary>
		public Capabilities GetCapabilities
		{
			get {return MakeCaps();}
		}

		// -------------------------------------------------------
		// HW to/from API Conversion Routines
		// -------------------------------------------------------

		/// <summary>
		/// Takes an integer sample rate and returns what the divisor is on the board
		/// </summary>
		/// <param name="sr">Sample rate in MHz</param>
		/// <returns></returns>
		protected int GetSampRateDivisor(double sr)
		{
			// BaseRates
			return (int)(BaseRate/sr-1);
		}
		/// <summary>
		/// Takes an integer sample rate and returns what the interpolation rate is
		/// </summary>
		/// <param name="sr">sample rate in MHz</param>
		/// <returns></returns>
		protected int GetInterpolationRate(double sr)
		{
			int InterpolationFactor = 1;
			// If sample rate is more than base rate interpolate
			if(sr>BaseRate)
			{
				// Above the base rate the factor is the whole multiple. 2000 MHz gives 2, and 2500
				// MHz gives 2.
				InterpolationFactor=(int)(sr/BaseRate);
			}
			return InterpolationFactor;
		}
		/// <summary>
		/// the inverse of Get SampRateDivisor
		/// </summary>
		/// <param name="d">clock divisor</param>
		/// <returns></returns>
		protected double GetSampRate(int d)
		{
			return	((double)BaseRate)/(d+1);
		}
		
		/// <summary>
		/// Returns the current encoder position
		/// </summary>
		public int EncData
		{
			get { return board.hardware.FPGA.ENCDATA;}
		}


		/// <summary>
		/// sets tree of gates to process the waveform
		/// </summary>
		/// <param name="gn"></param>
		public void SetSWGateTree(GateNode gn)
		{
			SWGateTree = gn;
		}
		/// <summary>
		/// Builds the object to configure the hardware
		/// </summary>
		/// <returns></returns>
		protected virtual nsHW.AcqParams_AL1G BuildHWParam()
		{
			return new nsHW.AcqParams_AL1G(board as nsHW.SupportHW.IProcessingCaps);
		}
		/// <summary>
		/// Transforms the API param class into a hardware-ready param structure
		/// which is loaded into the board with a call to Configure() or CollectData()
		/// </summary>
		/// <param name="ap">high level API parameters, used by user</param>
		/// <returns>hardware parameter class, not for API users</returns>
		protected virtual nsHW.AcqParams_AL1G AP_To_HW(AcqParams_AL1G ap)
		{
			// Create a new param
			nsHW.AcqParams_AL1G hwp = BuildHWParam();
            SetParamsFromGateTree(hwp, ap);
            // The gate tree is applied first, then processing is switched on, before the global
            // settings.
            hwp.Processing.Enable = true;

			//------------------------------------------------
			// Setup global params

			// BNC Trigger Threshold
			hwp.BNCThreshold = board.CalcBNCTriggerRange((int)ap.BNCThreshold.mV);
			// Sample Rate
			hwp.SampleRateDivisor = GetSampRateDivisor(ap.SampleRate.MHz);
			hwp.InterpolationFactor = GetInterpolationRate(ap.SampleRate.MHz);
			// Trigger polarity
			hwp.TriggerPol = ap.TriggerPol;
			// Trigger & Advanced Trigger Mode
			hwp.TriggerMode = (nsHW.eTriggerMode)ap.TriggerMode;
			// Encoder trigger parameters
			hwp.EncTrigger.Mode=(nsHW.eEncoderMode)ap.EncTrigger.Mode;
			hwp.AdvancedTriggerValue=ap.AdvancedTriggerValue;
			hwp.EncTrigger.DigitalIO=ap.EncTrigger.DigitalIO;
			hwp.EncTrigger.DigitalIO_Dir0=ap.EncTrigger.DigitalIO_Dir0;
			hwp.EncTrigger.DigitalIO_Dir1=ap.EncTrigger.DigitalIO_Dir1;
			hwp.EncTrigger.Increment=ap.EncTrigger.Increment;
			hwp.EncTrigger.LowerLimitPosition=ap.EncTrigger.LowerLimitPosition;
			hwp.EncTrigger.Select=ap.EncTrigger.Select;
			hwp.EncTrigger.UpperLimitPosition=ap.EncTrigger.UpperLimitPosition;
			hwp.EncTrigger.ClearCounters=ap.EncTrigger.ClearCounters;
			hwp.MultiTriggerCount = ap.MultiTriggerCount;
			// Holdoff in microseconds is multiplied by 62.5 and truncated, so 10 us gives 625.
			hwp.MultiTriggerHoldoff = (int)(ap.MultiTriggerHoldoff.us * 62.5);

			// The hardware takes a single input range, offset and threshold. Each channel
			// overwrites them, so the last channel's values remain.
			for(int j=0; j<ap.ChanParams.Length; j++)
			{
				ChanParams_AL1G cp = (ChanParams_AL1G)ap.ChanParams[j];
				// A range other than 1000, 500, 250 or 125 mV leaves InputRange as BuildHWParam
				// set it.
				switch((int) cp.InputRange.mV)
				{
					case 1000:
						hwp.InputRange = nsHW.eInputRange_AL1G.range_1000mV; break;
					case  500:
						hwp.InputRange = nsHW.eInputRange_AL1G.range_500mV;	break;
					case  250:
						hwp.InputRange = nsHW.eInputRange_AL1G.range_250mV;	break;
					case  125:
						hwp.InputRange = nsHW.eInputRange_AL1G.range_125mV;	break;
				}
				hwp.ADOffset = cp.ADOffset;
				hwp.SignalThreshold = 
					board.CalcThresholdTriggerRange((int)cp.SignalThreshold.mV, cp.InputRange.mV);
			}
			return hwp;
		}

		/// <summary>
		/// Finds a peak detector that can run a gate at the given offset.
		/// Followers are flipped to peak detectors for easier processing
		/// But there are board constrictions, and if this function can't find a
		/// suitable place for a peak detector, it will throw an exAPI()
		/// </summary>
		/// <param name="start"></param>
		/// <param name="reference"></param>
		/// <returns></returns>
		private nsHW.PeakDetectorSetup GetAvailablePeakDetector(ref int start, byte reference)
		{
			nsHW.PeakDetectorSetup nextPD;
			int used = 0;
			for(int i = 0; i < m_APHW.Processing.PeakDetectors.Length; i++)
			{
				nextPD = m_APHW.Processing.PeakDetectors[i];
				used = nextPD.NumberOfEnabledGates;
				nsHW.eReference Reference;
				// Codes 2 and 3 map to Follower3 and Follower2, in that order.
				// ValidatePeakDetectors maps them back the same way, so the two switches must
				// change together.
				switch(reference)
				{
					case 0:
						Reference = nsHW.eReference.Start; break;
					case 1:
						Reference = nsHW.eReference.Follower1; break;
					case 2:
						Reference = nsHW.eReference.Follower3; break;
					case 3:
						Reference = nsHW.eReference.Follower2; break;
					case 4:
						Reference = nsHW.eReference.Follower4; break;
					default:
						Reference = nsHW.eReference.Start; break;
				}
				// Test to see if this PD is not in use
				if(used==0)
				{
					nextPD.Reference = Reference;
					return nextPD;
				} 
				// If it is in use, check to see if the reference is consistant,
				// and if there is a gate in the can run at the current offset
				if(nextPD.Reference==Reference && (nextPD.EndingOffset+2)<start && used<nextPD.Gates.Length)
				{
					start -= nextPD.EndingOffset;
					return nextPD;
				}
			}
			// Temporary exception, should never hit this unless they want a lot of gates
			
			throw new exAPI("Can't set up peak detectors");
		}

		virtual protected bool IsSpecialGate(GateNode gate)
		{
			return false;
		}
		/// <summary>
		/// Only works in derived class for new gate types
		/// </summary>
		/// <param name="ap"></param>
		/// <param name="gate"></param>
		/// <param name="offset"></param>
		virtual protected void SetupSpecialGate(nsHW.AcqParams_AL1G ap, GateNode gate, int offset){}

		private void SetupPeakDetectors()
		{
			string id="";
			// - All channels must have a proper tree.
			
			// 1) Setup "master" node, merge with other channels
			master = new GateNode();
			master.Start = m_AP.ChanParams[0].GateTree.Start;
			master.Length = m_AP.ChanParams[0].GateTree.Length;
			// Master gate start in samples, measured from AcqStart. For example, 2 us at 100 MHz
			// gives 200, and minus AcqStart 50 gives 150. This local hides the field of the same
			// name for the rest of this method.
			int SampleOffset = (int)(master.Start.us*m_AP.SampleRate.MHz - m_APHW.AcqStart);
			for(int i = 0; i<m_AP.ChanParams.Length; i++)
			{
				try{
					// A channel whose tree cannot be merged into master is skipped silently.
					m_AP.ChanParams[i].GateTree.Merge(master);
				} catch{}
			}

			// 2) Setup Followers based on (parent) "master" node
			GateNode[] followers = master.Followers;
			GateNode g;
			for(int n = 0; n < m_APHW.Processing.Followers.Length; n++)
			{
				nsHW.FollowerSetup f = m_APHW.Processing.Followers[n];
				// Hardware followers beyond the number of tree followers are switched off.
				if(n<followers.Length)
				{
					g = followers[n];
					try {
						string parent = master.Parent(followers[n].ID);
						int vSampOffset;
						// Followers under the ABS parent are placed in absolute samples with
						// reference 1. All others are placed relative to the previous follower
						// with reference 0 and no sample offset.
						if(parent=="ABS") 
						{
							vSampOffset = SampleOffset;
							f.Reference = 1;
						}
						else 
						{
							vSampOffset = 0;
							f.Reference = 0;
						}
						f.Offset = (int)(g.Start.us*m_AP.SampleRate.MHz)+vSampOffset;
						f.Length = (int)(g.Length.us*m_AP.SampleRate.MHz);
						// Thresholds are scaled by 32768 into a short, so 0.5 becomes 16384.
						f.Threshold = (short)(g.Threshold*32768);
						f.Channel = (byte)g.Channel;
						f.AbsValue = g.RectifyPeakData;
						f.Enable = true;
						// Mode 0 selects a positive threshold crossing, and any other mode selects
						// a negative one.
						f.PosThresCross = g.Mode==0?true:false;
					} catch {}
				}
				else
				{
					f.Enable = false;
				}
			}
			
			// 3) Setup Peak Detectors from master tree
			m_APHW.Processing.PeakDetectors.Initialize();
			nsHW.PeakDetectorSetup pd;
			int negativeoffsetdelay = 0;
			// This pass only finds the most negative leaf start under the followers, before any
			// gate is placed.
			for(int i=0; i<followers.Length; i++)
			{
				string part = followers[i].ID;
				GateNode[] list = master.Gate(part).Children;
				for(int j=0; j<list.Length; j++)
				{
					if(list[j].Children.Length==0)
					{
						// We're at the bottom of this tree...
						int start = (int)(list[j].Start.us*m_AP.SampleRate.MHz);
						if(start<negativeoffsetdelay)
						{
							negativeoffsetdelay = start;
						}
					}
				}
			}
			// We want two samples of lead time...
			negativeoffsetdelay = 2 - negativeoffsetdelay;
			m_APHW.Processing.NegativeOffsetDelay = (short) negativeoffsetdelay;
			// Gates segmented with regard to the start trigger
			try{
				foreach(GateNode n1 in master.Children) 
				{
					if(!IsSpecialGate(n1))
					{
						if(n1.Children.Length == 0) 
						{
							// Gate is not a container...
							id=n1.ID;
							// Start-referenced gates add the master sample offset.
							// Follower-referenced gates below do not, except special gates.
							int start = (int)(n1.Start.us*m_AP.SampleRate.MHz)+SampleOffset;
							start += negativeoffsetdelay;
							pd = GetAvailablePeakDetector(ref start, 0);
							int i = pd.NumberOfEnabledGates;
							// Gate slots are created on first use and reused on later setups.
							if(pd.Gates[i]==null) pd.Gates[i] = new nsHW.GateSetup();
							pd.Gates[i].Offset = start;
							pd.Gates[i].Length = (int)(n1.Length.us*m_AP.SampleRate.MHz);
							pd.Gates[i].Threshold = (short)(n1.Threshold*32768);
							pd.Gates[i].GateName = n1.ID;
							pd.Gates[i].Channel = (byte)n1.Channel;
							pd.Gates[i].Enable = true;
							pd.Gates[i].Absmode = n1.RectifyPeakData;
						} 
					}
					else // special gates
					{
						int start = (int)(n1.Start.us*m_AP.SampleRate.MHz)+SampleOffset;
						start += negativeoffsetdelay;
						SetupSpecialGate(m_APHW, n1, start);
					}
				}
			} catch {throw new exAPI("Can't find a peak detector to run gate " + id);}
			// Gates segmented with respect to follower value
			for(int i = 0; i < followers.Length; i++)
			{
				string part = followers[i].ID;
				GateNode[] list = master.Gate(part).Children;
				try{
					if(list.Length > 0)
					{
						foreach(GateNode n1 in list) 
						{
							if(!IsSpecialGate(n1))
							{
								if(n1.Children.Length == 0) //Gate is not a container
								{
									id=n1.ID;
									int start = (int)(n1.Start.us*m_AP.SampleRate.MHz)+negativeoffsetdelay;
									pd = GetAvailablePeakDetector(ref start, (byte)(i+1));
									int j = pd.NumberOfEnabledGates;
									if(pd.Gates[j]==null) pd.Gates[j] = new nsHW.GateSetup();
									pd.Gates[j].Offset = start;
									pd.Gates[j].Length = (int)(n1.Length.us*m_AP.SampleRate.MHz);
									pd.Gates[j].Threshold = (short)(n1.Threshold*32768);
									pd.Gates[j].GateName = n1.ID;
									pd.Gates[j].Channel = (byte)n1.Channel;
									pd.Gates[j].Enable = true;
									pd.Gates[j].Absmode = n1.RectifyPeakData;
								}
							}
							else // special gates
							{
								int start = (int)(n1.Start.us*m_AP.SampleRate.MHz)+SampleOffset+negativeoffsetdelay;
								SetupSpecialGate(m_APHW, n1, start);
							}
						}
					}
				}
				catch {throw new exAPI("Can't find a peak detector to run gate " + id);}
			}
			ValidatePeakDetectors(m_APHW);
		}
		/// <summary>
		/// for testing purposes.  Checks that the peakdetectors don't max out the acq Length
		/// </summary>
		/// <param name="ap"></param>
		private void ValidatePeakDetectors(nsHW.AcqParams_AL1G ap)
		{
			nsHW.PeakDetectorSetup[] Detectors = ap.Processing.PeakDetectors;
			nsHW.FollowerSetup[] FOL = ap.Processing.Followers;
			int EndOfAcq=0;
			for(int j=0;j<Detectors.Length;j++)
			{
				int n = 0;
				switch(Detectors[j].Reference)
				{
					case nsHW.eReference.Follower1: n=0; break;
					case nsHW.eReference.Follower3: n=1; break;
					case nsHW.eReference.Follower2: n=2; break;
					case nsHW.eReference.Follower4: n=3; break;
					default: n=-1; break;
				}
				for(int i=0;i<Detectors[j].NumberOfEnabledGates;i++)
				{
					nsHW.GateSetup g = Detectors[j].Gates[i];
					int end = g.Length+g.Offset;
					if(n>=0) end+=FOL[n].Offset+FOL[n].Length;
					if(end>EndOfAcq) EndOfAcq=end;
				}
			}
			// Test last gate of each detector
			if(EndOfAcq>ap.AcqLength) ap.AcqLength = EndOfAcq;

		}

		/// <summary>
		/// Synchronously invokes trigger logic on the board
		/// (Use this if you are using a motor encoder and want to wait until the 
		/// next trigger before moving again)
		/// </summary>
		public void EncTrigMultiShotStart()
		{
			board.EncTriggerScanLineStart();
		}
		/// <summary>
		/// The length of Wave forms that will be downloaded (varies from acq length)
		/// </summary>
		public int FullWFDownloadLength
		{
			get { return m_APHW.AcqLength;}
		}
		/// <summary>
		/// Set/return the current follower mode; used in multi-threading...
		/// </summary>
		public bool RisingEdgeMode
		{
			get {return mFollowerEdgeRising;}
			set {mFollowerEdgeRising = value;}
		}
		/// <summary>
		/// Returns the number of triggers counted by the board
		/// </summary>
		public uint TriggerCount
		{
			get { return board.GetTriggerCount();	}
		}
		/// <summary>
		/// Overriden in derived AL1G classes to allow polymorphic use...
		/// </summary>
		/// <param name="ap"></param>
		/// <param name="Length"></param>
		/// <returns></returns>
		protected virtual ResultBase BuildNewResult(AcqParams ap, int Length)
		{
			return new Result8(ap, Length);
		}
		/// <summary>
		/// threading tool, first thing called from async callback to convert result to managed code
		/// </summary>
		/// <param name="rHW"></param>
		/// <returns></returns>
		protected virtual ResultBase ResultBaseFromHW(nsHW.ResultBase rHW)
		{
			// Build new result of the appropriate type
			ResultBase r = BuildNewResult(m_AP, rHW.Waveform.Length);
			r.Status = rHW.Status;
			
			// Set Waveform
			r.SetWaveform(rHW.Waveform);

			// Setup follower list
				
			nsHW.AcqParams_AL1G ap = (nsHW.AcqParams_AL1G)rHW.ap;
			nsHW.ProcessingSetup ps = ap.Processing;
			GateNode[] folList = master.Followers;
			for(int j=0;j<ps.Followers.Length; j++)
			{
				// Only followers on channel 0 are reported.
				if(ps.Followers[j].Channel==0)
				{
					int res = 0;
					nsHW.FollowerSetup f = ps.Followers[j];
					if(f.Enable)
					{
						string id = folList[j].ID;
						string parent = master.Parent(id);
						// A follower that does not use absolute reference 1 is placed relative to
						// the previous follower, so its start moves by that follower's time of
						// flight.
						if(f.Reference!=1) res = rHW.Followers[j-1].TOF;
						GateResultNode gres = new GateResultNode(id);
						gres.Start = ((nsHW.AcqParams)m_APHW).Processing.Followers[j].Offset;
						gres.Start += res;
						gres.Length = ((nsHW.AcqParams)m_APHW).Processing.Followers[j].Length;
						gres.Threshold = ((nsHW.AcqParams)m_APHW).Processing.Followers[j].Threshold;
						gres.Follower = true;
						if(f.PosThresCross)
						{
							gres.TRE = rHW.Followers[j].TOF;
							gres.REF = rHW.Followers[j].Found;
						}
						else
						{
							gres.TFE = rHW.Followers[j].TOF;
							gres.FEF = rHW.Followers[j].Found;
						}
						// Add gate to results
						r.GateResultTree.Add(parent, gres);
					}
				}
			}

			for(int i=0; i<rHW.Gates.Length; i++)
			{
				nsHW.HWGateResult res = rHW.Gates[i];
				GateResultNode gres = new GateResultNode(res.Start, res.Length,
					res.Threshold, res.PPA,	res.NPA, res.PPF, res.TOFPP, res.NPF,
					res.TOFNP, res.REF, res.TOFRE, res.FEF, res.TOFFE,
					res.Name, res.Enabled, 0, false);
				// Parents are looked up in channel 0's tree, whatever channel the gate ran on.
				string parent = m_AP.ChanParams[0].GateTree.Parent(res.Name);
				// This is a gate on the leaf of the tree (not a container)
				r.GateResultTree.Add(parent, gres);
			}
			return r;
		}
		/// <summary>
		/// The event that subscribing classes implement -- called when results are returned asynchronously
		/// </summary>
		public event nsAPI.ResultDelegate ResultsReturnedEvent;
		/// <summary>
		/// Internal method to call both the hardward event and the IALAPI Inteface event aggregated into one
		/// </summary>
		/// <param name="r"> a Hardware object</param>
		public void ResultBaseResult_Fire(nsHW.ResultBase r)
		{
			// Results are converted only when someone is subscribed.
			if(ResultsReturnedEvent!=null)
			{
				APIResultArgs rArgs = new APIResultArgs();
				rArgs.results =   ResultBaseFromHW(r);
				ResultsReturnedEvent(this, rArgs);
			}
		}
		/// <summary>
		/// The event that subscribing classes implement...called whenever an IALAPI.exception is thrown
		/// </summary>
		public event nsAPI.ErrorDelegate ErrorEvent;
		/// <summary>
		/// Internal call to fire the correct hardware and IALAPI exception thrown
		/// </summary>
		/// <param name="s">Error String</param>
		public void Error_Fire(string s)
		{
			if(ErrorEvent!=null)
			{
				ErrorEvent(this, s);
			}
		}
		private delegate nsHW.ResultBase CollectDataDelegate(nsHW.AcqParams_AL1G ap);
		private void CallbackMethod(IAsyncResult ar)
		{
			// AsyncState must be the delegate that started the call, or EndInvoke cannot be
			// reached.
			AL1G.CollectDataDelegate del = (AL1G.CollectDataDelegate)ar.AsyncState;
			try
			{
				nsHW.ResultBase results = del.EndInvoke(ar);
				// The flag is cleared before the event fires, so a handler may start another
				// collect.
				Collecting = false;
				ResultBaseResult_Fire(results);
			}
			catch(nsHW.exDMATimeout)
			{
				Collecting = false;
				Error_Fire("DMA Timeout"); 	// Raise exDMATimeout
			}
			catch(Exception except)
			{
				Collecting = false;
				Error_Fire(except.Message);			// Raise the exception
			}
		}

		/// <summary>
		/// Collect Data
		/// Throws an API exception on an error
		/// type cast return to derived classes Result32/Result8/Result32_16EdgeDetect
		/// </summary>
		/// <param name="ap"></param>
		/// <param name="triggers">The number of triggers made during this capture</param>
		/// <returns>A derived class of the result</returns>
		public ResultBase[] Collect_Sync(AcqParams_AL1G ap, int triggers)
		{
			nsHW.ResultBase[] results;
			if(Collecting)
			{
				throw new exAPI("Already Collecting, can't start another collect.");
			}
			try
			{
				Collecting = true;
				// The FIR filter runs only in the software path, so a multi-trigger count of at
				// least 1 is forced. This changes the caller's object.
				if(ap.ApplyWaveFormFIRFilter && ap.MultiTriggerCount==0)
				{
					ap.MultiTriggerCount = 1;
				}
				m_AP = ap;
				SWGateTree = m_AP.ChanParams[0].GateTree;	
				// SetupPeakDetectors reads both m_AP and m_APHW, so it must run after they are
				// replaced.
				m_APHW = AP_To_HW(m_AP);
				SetupPeakDetectors();
				int n = m_APHW.MultiTriggerCount;
				if(n==0) n = 1;
				// Each requested trigger takes n raw captures, and these are averaged back down.
				results = board.CollectData(m_APHW, triggers*n);
				
				nsHW.ResultBase[] averaged = AverageResult(results, m_AP.AlignedAveraging, n);
				nsHW.ResultBase[] ret = new nsHW.ResultBase[averaged.Length];

				for(int i = 0; i<averaged.Length; i++)
				{
					ret[i] = averaged[i];
				}
				// Collecting is cleared on every exit path so a later collect is not refused.
				Collecting = false;
				
				ResultBase[] managed = new ResultBase[ret.Length];
				for(int q=0; q<ret.Length; q++)
				{
					// Hardware gate results are used only with no multi-triggering and averaging
					// enabled. Otherwise the waveform is peak-detected in software.
					if(m_AP.MultiTriggerCount==0 && !m_AP.DisableAveraging)
					{
						managed[q] = ResultBaseFromHW(ret[q]);
					}
					else
					{
						managed[q] = SWPeakDetect(ret[q]);
					}
				}
				return managed;
			}
			catch (nsHW.exDMATimeout e)
			{
				Collecting = false;
	
				throw new exDMATimeout(e.Message);
			}
			catch (Exception e)
			{
				Collecting = false;
				throw new exAPI(e.Message);
			}
		}
		/// <summary>
		/// Collects one trigger asynchronously: the result comes through ResultsReturnedEvent, a
		/// failure through ErrorEvent, as is a setup failure. A call while collecting returns
		/// without notice.

		/// </summary>
		public void Collect_Async(AcqParams_AL1G ap)
		{
			try
			{
				if(Collecting)
					return;
				m_AP = ap;
				Collecting = true;
				SWGateTree = m_AP.ChanParams[0].GateTree;
				m_APHW = AP_To_HW(m_AP);
				SetupPeakDetectors();
				CollectDataDelegate del = new CollectDataDelegate(board.CollectData);
				del.BeginInvoke(m_APHW, new AsyncCallback(CallbackMethod), del);
			}
			catch(Exception e)
			{
				Collecting = false;
				Error_Fire(e.Message);
			}

		}
		/// <summary>
		/// Same as above, just wont perform averaging
		/// </summary>
		/// <param name="ap">API Params of this board</param>
		/// <returns>One result</returns>
		public ResultBase Collect_Sync(AcqParams_AL1G ap)
		{
			// This returns only the first result of a single trigger.
			ResultBase[] res = Collect_Sync(ap, 1);
			return res[0];
		}
		/// <summary>
		/// Change the AcqParams after board open
		/// If using a hardware trigger, a trigger signal must be present for this command 
		/// to complete.  
		/// </summary>
		/// <param name="ap">Acq. Parameters - Determines hardware setup of board</param>
		public void StartCollection(AcqParams_AL1G ap, int trigsBetweenWFs)
		{
			if(ap.ApplyWaveFormFIRFilter && ap.MultiTriggerCount==0)
			{
				ap.MultiTriggerCount = 1;
			}
			m_AP = ap;
			SWGateTree = m_AP.ChanParams[0].GateTree;
			m_APHW = AP_To_HW(m_AP);
			SetupPeakDetectors();
			// The board returns the parameters it actually loaded, and those replace m_APHW.
			Collecting=true;
			m_APHW.FullWaveFormDownloads = trigsBetweenWFs;
			m_APHW = board.StartCollection(m_APHW);
		}

		/// <summary>
		/// Collect Free Running Data
		/// Throws an API exception on an error
		/// </summary>
		public ResultBase[] CollectFreeRunning(int triggerCount)
		{
			try
			{
				int n = m_APHW.MultiTriggerCount;
				if(n<1) n = 1;
				nsHW.ResultBase[] results = board.CollectFreeRunData(m_APHW, triggerCount*n);
				// Don't clear counters next time..
				m_APHW.EncTrigger.ClearCounters = false;
				ResultBase[] ret = new ResultBase[results.Length];
				if(m_AP.MultiTriggerCount==0)
				{
					ret = new ResultBase[results.Length];
				
					for(int i=0; i<ret.Length; i++)
					{
						ret[i] = ResultBaseFromHW(results[i]);
					}
				}
				else
				{
					// Need to average waveforms first
					// SW Average Stuff
					ret = new ResultBase[results.Length/n];
					nsHW.ResultBase[] averaged = AverageResult(results, m_AP.AlignedAveraging, n);
					for(int i=0; i<ret.Length; i++)
					{
						ret[i] = SWPeakDetect(averaged[i]);
					}
				}
				return ret;
			}
			catch (nsHW.exDMATimeout e)
			{
				Collecting = false;
	
				throw new exDMATimeout(e.Message);
			}
			catch (Exception e)
			{
				throw new exAPI(e.Message);
			}
		}

		/// <summary>
		/// Stops data being collected and disables the timer
		/// </summary>
		public void StopCollection()
		{
			board.StopCollection();
			Collecting = false;
		}
		/// <summary>
		/// Does a clamping to byte range and a rounding on double
		/// </summary>
		/// <param name="x"></param>
		/// <returns></returns>
		private sbyte RoundAndSaturateByte(double x)
		{
			sbyte y;
			// Math.Round rounds halves to even, so 2.5 gives 2 and 3.5 gives 4. Results are then
			// clamped, so 200.4 gives 127.
			double z = Math.Round(x);
			if(z>127.0) y=127;
			else if (z<-128.0) y=-128;
			else y = (sbyte)z;
			return y;
		}
		/// <summary>
		/// Convolves wf with h and stores result in array of same size as wf
		/// </summary>
		/// <param name="wf"></param>
		/// <param name="h"></param>
		/// <returns></returns>
		private sbyte[] ApplyFIRFilter8(sbyte[] wf, double[] h)
		{
			int i,j;
			int hlen = h.Length;
			int wflen = wf.Length;
			sbyte[] res = new sbyte[wflen];
			double t;
			for(i=0;i<wflen;i++)
			{
				t = 0;
				for(j=0;j<hlen;j++)
				{
					// This is a causal filter: h[hlen-1] weights the current sample, and samples
					// before the start count as zero. With three taps, output 0 uses only
					// h[2]·wf[0].
					int n = i+j-(hlen-1);
					if(n>=0)
					{
						t +=wf[n]*h[j];
					}
				}
				res[i] = RoundAndSaturateByte(t);
			}
			return res;
		}
		/// <summary>
		/// Creates a PeakDetector8 objects and does the calls to SW PeakDetection
		/// </summary>
		/// <param name="rHW"></param>
		/// <returns></returns>
		private ResultBase SWPeakDetect(nsHW.ResultBase rHW)
		{
			// This is supported only for 8-bit data no means to display 16-bit data yet!
			if(rHW is nsHW.Result8)
			{
				nsHW.Result8 rHW8 = (nsHW.Result8)rHW;
				PDWFParam pdp = new PDWFParam(m_AP.SampleRate, m_AP.ChanParams[0].InputRange,
					m_AP.WaveformStart, m_AP.AcqStart, 8);
				PDWaveForm pdwf;
				if(m_AP.ApplyWaveFormFIRFilter)
				{
					pdwf = new PDWaveForm(ApplyFIRFilter8(rHW8.Waveform8, m_AP.WaveFormFIRFilter), pdp);
				}
				else
				{
					pdwf = new PDWaveForm(rHW8.Waveform8, pdp);
				}
				PeakDetector8 pd8 = new PeakDetector8(pdwf, SWGateTree);
				PeakDetectorResults[] pdres = pd8.Results;
				Result8 res = new Result8(m_AP, 0);
				res.Waveform8 = pdwf.wfDataByte;
				for(int i=0;i<pdres.Length; i++)
				{
					GateResultNode g = new GateResultNode("ABS");
					g.Name = pdres[i].GateID;
					g.Length = pdres[i].Length;
					g.Threshold = pdres[i].Thresh;
					g.Start = pdres[i].Start;
					GateNode gn = m_AP.ChanParams[0].GateTree.Gate(pdres[i].GateID);
					// Container gates report only the edge chosen by their Mode. Leaf gates report
					// peaks and both edges.
					if(gn.Children.Length>0)
					{
						
						if(gn.Mode==0)
						{
							// Detector times are relative to the gate, so the gate start is added
							// to make them absolute.
							g.TRE = pdres[i].Start + pdres[i].TRE;
							g.REF = pdres[i].PosEdgeFound;
						}
						else
						{
							g.TFE = pdres[i].Start + pdres[i].TFE;
							g.FEF = pdres[i].NegEdgeFound;
						}
					}
					else
					{
						g.PPA = pdres[i].PPA;
						g.PPF = pdres[i].PosPeakFound;
						g.NPA = pdres[i].NPA;
						g.NPF = pdres[i].NegPeakFound;
						g.REF = pdres[i].PosEdgeFound;
						g.FEF = pdres[i].NegEdgeFound;
						g.TFE = pdres[i].Start + pdres[i].TFE;
						g.TNP = pdres[i].Start + pdres[i].TNP;
						g.TPP = pdres[i].Start + pdres[i].TPP;
						g.TRE = pdres[i].Start + pdres[i].TRE;
					}
					string parent = m_AP.ChanParams[0].GateTree.Parent(gn.ID);
					res.GateResultTree.Add(parent, g);
				}
				return res;
			}
			else
			{
				throw new exAPI("SW Peak Detection Not Available for 16-bit Data");
			}
		}

		/// <summary>
		/// The current encoder count value
		/// </summary>
		public int EncCount
		{
			get { return (int)board.hardware.FPGA.ENCCP;}
		}
		/// <summary>
		/// Clears the encoder count value
		/// </summary>
		public void ClearEncCount()
		{
			// Writing 1 to this register clears the encoder count.
			board.hardware.FPGA.ENCCLRCNT = 1;
		}
		/// <summary>
		/// The board Temperature
		/// </summary>
		public double Temperature
		{
			get { return board.Temperature;}
		}
		/// <summary>
		/// The Number of waveforms in the memory bank
		/// </summary>
		public uint NumWFInMemory
		{
			get { return board.hardware.FPGA.NUMWF;}
		}
		/// <summary>
		/// forces a software trigger on the board, Must be in aynchronous
		/// mode to work properly (Sync.set False)
		/// </summary>
		public void IssueSoftwareTrigger()
		{
			// The board must be collecting asynchronously for this trigger to return data.
			board.IssueSoftwareTrigger();
		}

		#region Capabilities, gate tree windows and averaging
		/// <summary>
		/// The sample rates of the divisors 0 to 9 (from 1000 MHz down; the AL500 from 500 MHz),
		/// the one channel with its input ranges, and the followers and peak detector gates the
		/// board can run.
		/// </summary>
		private Capabilities MakeCaps()
		{
			Capabilities caps = new Capabilities();
			int first = (board is nsHW.nsAL500.AL500) ? 1 : 0;
			caps.SampleRates = new Frequency[10 - first];
			for(int d=first; d<10; d++)
				caps.SampleRates[d - first] = new Frequency(GetSampRate(d));
			string[] ranges = { "1000 mV", "500 mV", "250 mV", "125 mV" };
			ChanCaps cc = new ChanCaps();
			cc.Mode = new ChanModes[ranges.Length];
			for(int i=0; i<ranges.Length; i++)
				cc.Mode[i].Name = ranges[i];
			cc.GateCaps = new GateCapabilities[] {
				new GateCapabilities("Follower", board.NumFollowers, new string[] {"ABS", "Follower"}),
				new GateCapabilities("Gate", board.NumPeakDetectors * board.NumGatesPerPeakDetector, new string[] {"ABS", "Follower"}) };
			caps.Channels = new ChanCaps[] { cc };
			return caps;
		}

		/// <summary>
		/// The hardware windows in samples: the acquisition from AcqStart, the waveform that the
		/// root of channel 0's gate tree spans (which becomes the waveform start of ap, the time the
		/// software peak detector and the results count from), and an acquisition long enough for
		/// the waveform and every gate of the tree.
		/// </summary>
		protected void SetParamsFromGateTree(nsHW.AcqParams_AL1G hwp, AcqParams_AL1G ap)
		{
			GateNode tree = ap.ChanParams[0].GateTree;
			double mhz = ap.SampleRate.MHz;
			ap.WaveformStart = tree.Start;
			hwp.AcqStart = (int)(ap.AcqStart.us * mhz);
			hwp.WaveformStart = (int)(tree.Start.us * mhz) - hwp.AcqStart;
			hwp.WaveformLength = (int)(tree.Length.us * mhz);
			hwp.AcqLength = Math.Max(hwp.WaveformStart + hwp.WaveformLength, (int)(tree.TreeEnd.us * mhz) - hwp.AcqStart);
		}

		/// <summary>
		/// Averages each group of n consecutive records into one, sample by sample, rounded and
		/// saturated to 8 bits, over the records of the first one's kind (a full waveform is not
		/// averaged into gated ones); aligned, each record is first shifted so that its first
		/// follower's crossing falls where the group's first record has it (records whose
		/// follower found none are not shifted). The averaged record keeps the first record's
		/// results.
		/// </summary>
		private nsHW.ResultBase[] AverageResult(nsHW.ResultBase[] results, bool aligned, int n)
		{
			if(n <= 1)
				return results;
			nsHW.ResultBase[] ret = new nsHW.ResultBase[results.Length / n];
			for(int i=0; i<ret.Length; i++)
			{
				nsHW.Result8 first = (nsHW.Result8)results[i*n];
				nsHW.Result8 avg = new nsHW.Result8(first.ap, first.Waveform8.Length, first.Followers.Length, 0);
				avg.Status = first.Status;
				avg.FullWaveform = first.FullWaveform;
				avg.Followers = first.Followers;
				avg.Gates = first.Gates;
				double[] mean = RecordAverage.Mean(results, i*n, n, aligned);
				for(int j=0; j<avg.Waveform8.Length; j++)
					avg.Waveform8[j] = RoundAndSaturateByte(mean[j] / 256);	// the mean is on the 16-bit scale
				ret[i] = avg;
			}
			return ret;
		}
		#endregion
	}

	/// <summary>
	/// AL1G_D: A wrapper class for AL1G derived from LORBERIO1G class (for .NET)
	/// Only supports minimal functions like Collect_Sync, GetCapabilities 
	/// SetSWGateTree, StartCollection, CollectFreeRunning
	/// </summary>
	[Guid("6AE328C0-7394-4164-8101-D4DFEB93F197"), ClassInterface(ClassInterfaceType.AutoDual)]
	public class AL1G_D:AL1G
	{
		/// <summary>
		/// Derived class constructor which passes 0 as the boardnumber
		/// </summary>
		public AL1G_D():this(0){}
        /// <summary>
        /// Derived class constructor 
        /// </summary>
        /// <param name="boardnumber">specifies board number, default is 0</param>
		public AL1G_D(int boardnumber) : base(boardnumber)
		{}
        /// <summary>
        /// Hook for Derived class
        /// IMPORTANT NOTE: The below method is overridden in AL1G class.
        ///  Please make appropriate changes there as well
        /// </summary>
        /// <param name="boardnumber"> board number</param>
		protected override void CreateObjects(int boardnumber)
		{
			// Create the Board 
			// These objects are stored in the class
			board = new nsAL1GD(boardnumber);
			// Create the hardware parameters that support the gates
			m_APHW = new nsHW.AcqParams_AL1G(board as nsHW.SupportHW.IProcessingCaps);
			// Build the API parameters
			m_AP = new AcqParams_AL1G();
		}
	}
}
