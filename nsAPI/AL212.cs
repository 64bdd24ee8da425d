/*
 * Translates caller acquisition parameters into board parameters, lays out the board's followers
 * and peak detectors from the gate trees, collects data, and turns board results into API results
 * with gate result trees. Each collection start runs AP_To_HW and then SetupPeakDetectors, which
 * rebuild m_AP, m_APHW, master and SWGateTree; result conversion reads these later.
 * CollectFreeRunning therefore depends on StartCollection having run first. Results go through
 * ResultBaseFromHW, which copies the board's own gate and follower results, or through
 * AverageResult and SWPeakDetect, which run peak detection in software. The Collecting flag keeps
 * Collect_Async and Collect_Sync from overlapping.
 */
using System;
using nsNorriRix.nsHardware.nsAL212;
using nsNorriRix.nsHardware;
using AL212HW = nsNorriRix.nsHardware.nsAL212.AL212;
using AcqParams_AL212HW = nsNorriRix.nsHardware.AcqParams_AL212;
using ChanParams_AL212HW = nsNorriRix.nsHardware.ChanParams_AL212;

namespace nsNorriRix.nsAPI
{
	#region AL212 API for USB
	[System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDual),System.Runtime.InteropServices.GuidAttribute("6AE328C0-7394-4164-0212-D4DFEB93F197")]
	public partial class AL212:IALAPI
	{
		/// <summary>
		/// Base sample rate in MHz. Rates at or below it come from a divisor, and rates above it
		/// from an interpolation factor of 2, 4 or 8 applied to it.
		/// </summary>
		protected const int BaseRate = 200;
        public AL212HW board;
		/// <summary>
		/// Board parameters from the latest AP_To_HW. SetupPeakDetectors fills in their followers
		/// and detectors and may lengthen AcqLength. Result conversion and CollectFreeRunning read
		/// them afterwards.
		/// </summary>
		protected AcqParams_AL212HW m_APHW;
		/// <summary>
		/// Caller parameters of the latest collection. AP_To_HW reads its sample rate, so it must
		/// be assigned before that call.
		/// </summary>
		protected AcqParams_AL212 m_AP;
		/// <summary>
		/// SWGateTree is the tree handed to the software peak detectors. master is rebuilt on every
		/// setup, and its follower order fixes which board follower slot each follower uses.
		/// </summary>
		protected GateNode SWGateTree, master = new GateNode();
		private Capabilities _Caps;
		protected bool mFollowerEdgeRising = false;
		protected int SampleOffset = 0;
		/// <summary>
		/// Set when a collection starts and cleared when it ends or fails. Collect_Async returns
		/// silently while it is set, and Collect_Sync throws.
		/// </summary>
		protected bool Collecting = false;
		/// <summary>
		/// Copied into the encoder trigger setup of every AP_To_HW conversion.
		/// </summary>
		private bool _UpdateDigitalIO = true;
		#region constructor
		public AL212():this(0)
		{

		}
		/// <summary>
		/// CreateObjects must run before MakeCaps because MakeCaps queries the board. Both are
		/// virtual, so an override runs before the derived constructor's body.
		/// </summary>
		public AL212(int boardnumber)
		{
			CreateObjects(boardnumber);		
			_Caps = MakeCaps();
		}
		protected virtual void CreateObjects(int boardnumber)
		{
			board = new AL212HW(boardnumber);
            m_APHW = new AcqParams_AL212HW(board);
			m_AP =new AcqParams_AL212();		
		}
		#endregion

        public string BoardType
		{
			get{return board.BoardType;}
		}
		public int SerialNumber
		{
			get{return board.SerialNumber;}
		}
		public int FPGAVersion
		{
			get{return board.FPGAVersion;}
		}
		public int OEMNumber
		{
			get { return board.OEMNumber; }
		}
		public int subVendorID
		{
			get{return board.subVendorID;}
		}
		public int subSystemID
		{
			get{return board.subSystemID;}
		}

		public string DumpFPGARegs
		{
			get
			{
				return board.DumpFPGARegs();
			}
		}

		public string Diagnostics
		{
			get
			{
				// The header takes the second comma-separated field of the version name, so that
				// name needs at least one comma or s[1] throws.
				string diag = BoardType +" API Diagnostics\n";
				diag += "------------------\n";
				Version v = new Version();
				string[] s = v.FullName().Split(new char[] {','}, 4);
				diag += string.Format("SOLTETRA{0}\n\n", s[1]);
				diag += board.Diagnostics;
				return diag;
			}
		}


		#region IAL212 Members

		public Capabilities GetCapabilities
		{
			get
			{
				return _Caps;
			}
		}
		protected int GetSampRateDivisor(double sr)
		{
			// Divides the base rate by the requested rate and subtracts one, truncating. At 50 MHz
			// the divisor is 200/50 - 1 = 3; at 200 MHz it is 0. A rate that does not divide 200
			// evenly truncates, so 60 MHz gives (int)(3.33 - 1) = 2, which plays back as 66.67 MHz
			// through GetSampRate.
			return (int)((BaseRate/sr) - 1);
		}
		
		/// <summary>
		/// Inverse of GetSampRateDivisor. For example, d = 0 gives 200 MHz and d = 3 gives 50 MHz.
		/// </summary>
		protected double GetSampRate(int d)
		{
			return(((double)BaseRate)/(d+1));
		}
	
		public int EncData
		{
			get {return board.hardware.FPGA.ENCDATA;}
		}

		public int StartingSamples
		{
			get
			{
				return m_APHW.AcqStart;
			}
		}

		public int LengthSamples
		{
			get
			{
				return m_APHW.AcqLength;
			}
		}

		/// <summary>
		/// Reads channel 0 of the latest converted parameters, so the value is only meaningful
		/// after a collection has been set up.
		/// </summary>
		public int ThresholdCnts
		{
			get
			{
				return m_APHW.ChanParams[0].SignalThreshold;
			}
		}

		public int InputRangeCnts
		{
			get
			{
				return m_APHW.ChanParams[0].InputRange;
			}
		}

		#endregion
		public void SetSWGateTree(GateNode gn)
		{
			SWGateTree = gn;
		}
		protected virtual AcqParams_AL212HW BuildapHW(AL212HW board)
		{
			return new AcqParams_AL212HW(board);
		}
		
		/// <summary>
		/// The board input is A when s2 is true. s2 goes to every CalcInputRange call for both the
		/// input range and the TGC gain profile. SetParamsFromGateTree runs first so the
		/// acquisition window exists before the peak detector setup extends it.
		/// </summary>
		protected virtual AcqParams_AL212HW AP_To_HW(AcqParams_AL212 ap)
		{
			bool s2 = ((ChanParams_AL212)ap.ChanParams[0]).InputChannel == eInputChannel.A;

			AcqParams_AL212HW apHW =  BuildapHW(board);
			SetParamsFromGateTree(apHW, ap);
		
			apHW.Processing.Enable = true;

			apHW.BNCThreshold = board.CalcBNCTriggerRange((int)ap.BNCThreshold.mV);
			apHW.ClockSource = ap.ClockSource;

			// Decimal keeps the comparisons exact. A rate above 200 must round to 400, 800 or
			// 1600. For example, 799.7 gives (int)800.2 = 800 and a factor of 4, while 300 throws
			// exAPI. These rates always use divisor 0.
			decimal Sr = Convert.ToDecimal(m_AP.SampleRate.MHz);
			if (Sr <= BaseRate)
			{
				apHW.SampleRateDivisor =  GetSampRateDivisor(m_AP.SampleRate.MHz);
				apHW.InterpolationFactor = 1;
			}
			else
			{
				apHW.SampleRateDivisor = 0;
				switch((int)(Sr + 0.5M))
				{
					case 400:
						apHW.InterpolationFactor = 2;
						break;
					case 800:
						apHW.InterpolationFactor = 4;
						break;
					case 1600:
						apHW.InterpolationFactor = 8;
						break;
						default:
						throw new exAPI("Invalid SampleRate");
				}
			}

			apHW.MultiTriggerCount = ap.MultiTriggerCount;
			// Microseconds are multiplied by 50 and truncated, so 2.5 us becomes 125.
			apHW.MultiTriggerHoldoff = (int)(ap.MultiTriggerHoldoff.us * 50);
			apHW.TriggerPol = ap.TriggerPol;
			apHW.TriggerMode = (nsHardware.eTriggerMode)ap.TriggerMode;
			apHW.AdvancedTriggerValue = ap.AdvancedTriggerValue;

			apHW.EncTrigger.Mode = (nsHardware.eEncoderMode)ap.EncTrigger.Mode;
			apHW.EncTrigger.DigitalIO = ap.EncTrigger.DigitalIO;
			apHW.EncTrigger.DigitalIO_Dir0 = ap.EncTrigger.DigitalIO_Dir0;
			apHW.EncTrigger.DigitalIO_Dir1 = ap.EncTrigger.DigitalIO_Dir1;
			apHW.EncTrigger.Increment = ap.EncTrigger.Increment;
			apHW.EncTrigger.LowerLimitPosition = ap.EncTrigger.LowerLimitPosition;
			apHW.EncTrigger.Select = ap.EncTrigger.Select;
			apHW.EncTrigger.UpperLimitPosition = ap.EncTrigger.UpperLimitPosition;
			apHW.EncTrigger.ClearCounters = ap.EncTrigger.ClearCounters;
			apHW.EncTrigger.UpdateDigitalIO = _UpdateDigitalIO;
			apHW.EncTrigger.EnableDualTrigger = ap.EncTrigger.EnableDualTrigger;
			// Both delays are divided by 20 before the narrowing cast. For example, 1000 becomes
			// 50.
			apHW.EncTrigger.DualTriggerDelay1 = (ushort)(ap.EncTrigger.DualTriggerDelay1 / 20);
			apHW.EncTrigger.DualTriggerDelay2 = (ushort)(ap.EncTrigger.DualTriggerDelay2 / 20);

			for (int i = 0; i < ap.ChanParams.Length; i++)
			{
				ChanParams_AL212HW cHW = apHW.ChanParams[i];
				ChanParams_AL212 c = (ChanParams_AL212)ap.ChanParams[i];
				cHW.ACCoupled = c.ACCoupled;

				// A zero range would give no usable conversion, so it is replaced by 1 V before
				// CalcInputRange and before the threshold calculation that uses it.
				if (c.InputRange.V == 0)
					c.InputRange.V = 1;
				
				cHW.InputRange = board.CalcInputRange(s2, (short)c.InputRange.mV);
				cHW.InputChannel = c.InputChannel;
				cHW.InputOffset = c.InputOffset;
				cHW.ADOffset = c.ADOffset;
				
				// The threshold depends on the hardware offset set above and on the possibly
				// adjusted range, so those lines must come first.
				cHW.SignalThreshold = board.CalcThresholdTriggerRange((int)c.SignalThreshold.mV, cHW.InputOffset, c.InputRange.mV);
				
				cHW.Term50Ohm = c.Term50Ohm;
				
				// TGC times are converted at 50 per microsecond whatever the sample rate. A
				// holdoff above 5 is reduced by 5, so 1 us gives 50 - 5 = 45, while 0.1 us gives 5
				// and stays 5.
				int wfSampRateMult = 50;
				cHW.TGC.GateStart = (int)(c.TGC.GateStart.us * wfSampRateMult);
				cHW.TGC.Holdoff = (int)(c.TGC.Holdoff.us * wfSampRateMult);
				cHW.TGC.ApplyFilter = c.TGC.ApplyFilter;
				cHW.TGC.Mode = (nsHardware.eTGCMode)c.TGC.Mode;
				if (cHW.TGC.Holdoff > 5)
					cHW.TGC.Holdoff -= 5;
				// Entries from 50 to 5000 mV are converted, and a conversion that throws leaves
				// the entry at 0. Other entries repeat the previous entry, or the channel's input
				// range for the first. For example, [100 mV, 0, 6000 mV] becomes three copies of
				// the 100 mV value.
				cHW.TGC.GainProfile = new short[c.TGC.GainProfile.Length];
				for (int j = 0; j < cHW.TGC.GainProfile.Length; j++)
				{
					int mv = (int)c.TGC.GainProfile[j].mV;
					if (mv >= 50 & mv <= 5000)
					{
						try
						{
							cHW.TGC.GainProfile[j] = board.CalcInputRange(s2, (short)c.TGC.GainProfile[j].mV);
						}
						catch{}
					}
					else
					{
						if (j >0)
							cHW.TGC.GainProfile[j] = cHW.TGC.GainProfile[j-1];
						else
							cHW.TGC.GainProfile[j] = (short)cHW.InputRange;
					}
				}
			}

			return apHW;
		}

		/// <summary>
		/// Scans the detectors in order and maps reference 0–4 to an eReference, with any other
		/// value treated as Trigger. It returns the first detector that has no enabled gates and
		/// gives it that reference. Otherwise it returns a detector with the same reference, spare
		/// gate slots and EndingOffset + 2 &lt; start, and makes start relative to that detector's
		/// end. For example, EndingOffset 100 and start 150 gives start 50, but start 101 skips the
		/// detector. Throws when no detector fits.
		/// </summary>
		private PeakDetectorSetup GetAvailablePeakDetector(ref int start, byte reference)
		{
			for (int i = 0; i < m_APHW.Processing.PeakDetectors.Length; i ++)
			{
				PeakDetectorSetup pd = m_APHW.Processing.PeakDetectors[i];
				int numG = pd.NumberOfEnabledGates;
				eReference pdRef;
				switch (reference)
				{
					case 0:
						pdRef = eReference.Trigger;
						break;
					case 1:
						pdRef = eReference.Follower_1;
						break;
					case 2:
						pdRef = eReference.Follower_2;
						break;
					case 3:
						pdRef = eReference.Rising_Edge;
						break;
					case 4:
						pdRef = eReference.Falling_Edge;
						break;
					default:
						pdRef = eReference.Trigger;
						break;
				}
				
				if (numG == 0)
				{
					pd.Reference =  pdRef;
					return pd;
				}
				else
				{
					if (pd.Reference == pdRef && pd.EndingOffset + 2 < start)
					{
						// start is reduced only when the detector has room for another gate.
						//next check to see if there is room 
						if (numG < pd.Gates.Length)
						{
							start -= pd.EndingOffset;
							return pd;
						}
					}
				}
			}
			throw new exAPI("Can't set up peak detectors");
		}

		private void SetupPeakDetectors()
		{
			// Built from channel 0's root gate start and length. Every channel's tree is then
			// merged into it, and a merge that throws is ignored, leaving master with the channels
			// merged so far.
			master = new GateNode();
			master.Start = m_AP.ChanParams[0].GateTree.Start;
			master.Length = m_AP.ChanParams[0].GateTree.Length;

			// Root gate start in samples relative to the acquisition start. For example, 10 us at
			// 100 MHz with AcqStart 200 gives 800.
			int start2 = (int)(master.Start.us * m_AP.SampleRate.MHz - m_APHW.AcqStart);
			for (int i = 0; i < m_AP.ChanParams.Length; i++)
			{
				try
				{
					m_AP.ChanParams[i].GateTree.Merge(master);
				}
				catch{}
			}
			
			FollowerSetup f;
			int start;

			GateNode[] followers = master.Followers;
		
			// Board follower slot i takes master follower i, and slots without a follower are
			// disabled. A follower whose parent is ABS gets reference 1 and an offset counted from
			// the acquisition start. Any other follower gets reference 0 and its own start alone.
			// An exception leaves the slot partly set.
			for (int i = 0; i < m_APHW.Processing.Followers.Length; i ++)
			{
				f = m_APHW.Processing.Followers[i];
				if (i < followers.Length)
				{
					GateNode g = followers[i];
					try
					{
						string parent = master.Parent(followers[i].ID);
						if (parent == "ABS")
						{
							start = start2;
							f.Reference = 1;
						}
						else
						{
							start = 0;
							f.Reference = 0;
						}
						f.Offset = (int)(g.Start.us * m_AP.SampleRate.MHz) + start;
						f.Length = (int)(g.Length.us * m_AP.SampleRate.MHz);
						// The gate threshold is scaled by 0x8000, so 0.5 becomes 16384.
						f.Threshold = (short)(g.Threshold * 0x8000);
						f.Channel = (byte)g.Channel;
						f.PosThresCross = true;
						f.AbsValue = g.RectifyPeakData;
						f.Enable = true;
						// This overrides the unconditional true set above. Only Rising mode
						// produces a positive threshold crossing.
						f.PosThresCross = (g.Mode == eEdgeMode.Rising) ? true : false;
					}
					catch{}
				}
				else
				{
					f.Enable = false;
				}
			}

			
			m_APHW.Processing.PeakDetectors.Initialize();
			PeakDetectorSetup pd;
			// Finds the most negative start among the leaf children of all followers. The delay is
			// then 2 minus that value, so a leaf at -30 samples gives 32, and no negative leaf
			// gives 2. The delay is added to every gate offset below.
			int maxOffset = 0;
			for (int i = 0; i < followers.Length; i++)
			{
				string FollowID = followers[i].ID;
    			GateNode[] children = master.Gate(FollowID).Children;
				for (int j=0; j<children.Length; j++)
				{
                    if (children[j].Children.Length == 0)
					{
						start = (int)(children[j].Start.us * m_AP.SampleRate.MHz);
						if (start < maxOffset)
							maxOffset = start;
					}
				}
			}
			maxOffset = 2 - maxOffset;
			m_APHW.Processing.NegativeOffsetDelay = (short)maxOffset;
			//now peakdetectors

			try
			{
				// Leaf children of master become trigger-referenced gates. Their offset includes
				// the root start and the delay, and children that have children of their own are
				// skipped.
				GateNode[] children2 = master.Children;
				for (int i=0; i< children2.Length; i++)
				{
                    if (children2[i].Children.Length == 0)
					{
						start = (int)(children2[i].Start.us * m_AP.SampleRate.MHz) + start2 + maxOffset;
						// start comes back reduced when the gate shares a detector, so the offset
						// stored below is relative to that detector's previous end.
						pd = GetAvailablePeakDetector(ref start, 0);
						int num = pd.NumberOfEnabledGates;

						//ensure the gate array is properly initialized
						if (pd.Gates[num] == null)
						    pd.Gates[num] = new GateSetup();
						
						pd.Gates[num].Offset = start;
						pd.Gates[num].Length = (int)(children2[i].Length.us * m_AP.SampleRate.MHz);
						pd.Gates[num].Threshold = (short)(children2[i].Threshold * 0x8000);
						pd.Gates[num].GateName = children2[i].ID;
						pd.Gates[num].Channel = (byte)children2[i].Channel;
						pd.Gates[num].Enable = true;
						pd.Gates[num].Absmode = children2[i].RectifyPeakData;
					}
				}
			}
			catch{throw new exAPI("Can't set up peak detectors");}
			
			// Leaf children of follower i use reference i + 1. Followers 0 and 1 map to Follower_1
			// and Follower_2, and later indices map to the edge references. A detector failure
			// becomes exAPI and propagates, while a failure to look up the follower's gate is
			// ignored.
			for (int i =0; i < followers.Length; i++)
			{
				try
				{
					string FollowID = followers[i].ID;
					GateNode[] children3 = master.Gate(FollowID).Children;
				
					try
					{
						if (children3.Length > 0)
						{
							for (int j=0; j< children3.Length; j++)
							{
                                if (children3[j].Children.Length == 0)
								{
									start = (int)(children3[j].Start.us * m_AP.SampleRate.MHz) + maxOffset;
									pd = GetAvailablePeakDetector(ref start, (byte) (i+1));
									int num = pd.NumberOfEnabledGates;

									//ensure the gate array is properly initialized
									if (pd.Gates[num] == null)
										pd.Gates[num] = new GateSetup();

									pd.Gates[num].Offset = start;
									pd.Gates[num].Length = (int)(children3[j].Length.us * m_AP.SampleRate.MHz);
									pd.Gates[num].Threshold = (short)(children3[j].Threshold * 0x8000);
									pd.Gates[num].GateName = children3[j].ID;
									pd.Gates[num].Channel = (byte)children3[j].Channel;
									pd.Gates[num].Enable = true;
									pd.Gates[num].Absmode = children3[j].RectifyPeakData;

								}
							}
						}	
					}
					catch{throw new exAPI("Can't set up peak detectors");}
				}
				catch(exAPI){throw;}
				catch{}
			}
			
			// Must run last because it needs every follower and gate placed.
			ValidatePeakDetectors(m_APHW);
		}
		/// <summary>
		/// Finds the furthest gate end in samples and lengthens AcqLength to reach it, but never
		/// shortens it. For a follower-referenced detector, the follower's offset and length are
		/// added. For example, a gate at offset 100 with length 50 on Follower_1, whose offset is
		/// 300 and length 200, ends at 650. Trigger-referenced detectors use the gate's own end.
		/// </summary>
		private void ValidatePeakDetectors(AcqParams_AL212HW ap)
		{
			PeakDetectorSetup[] pd = ap.Processing.PeakDetectors;
			FollowerSetup[] f = ap.Processing.Followers;
			int lastindex = 0;

			for (int i = 0; i < pd.Length; i++)
			{
				int folID = -1;
				switch (pd[i].Reference)
				{
					case eReference.Follower_1:
						folID = 0;
						break;
					case eReference.Follower_2:
						folID = 1;
						break;
					case eReference.Rising_Edge:
						folID = 2;
						break;
					case eReference.Falling_Edge:
						folID = 3;
						break;
				}

				for (int j = 0; j < pd[i].NumberOfEnabledGates; j++)
				{
					int end = pd[i].Gates[j].Length + pd[i].Gates[j].Offset;
					// Only follower-referenced detectors add their follower's span.
					if (folID >= 0)
						end += f[folID].Offset + f[folID].Length;

					if (end > lastindex)
						lastindex = end;
				}
			}

			if (lastindex > ap.AcqLength)
				ap.AcqLength = lastindex;
		}

		public void EncTrigMultiShotStart()
		{
			board.EncTriggerScanLineStart();
		}

		public int FullWFDownloadLength
		{
			get{return m_APHW.AcqLength;}
		}
		public bool RisingEdgeMode
		{
			get{return mFollowerEdgeRising;}
			set{mFollowerEdgeRising = value;}
		}
		protected virtual ResultBase BuildNewResult(AcqParams ap, int Length)
		{
			return new Result16(ap, Length);
		}
		/// <summary>
		/// The result is built from m_AP, with the length of the board waveform. Follower nodes
		/// come first, then every board gate result, each added under its parent.
		/// </summary>
		protected virtual ResultBase ResultBaseFromHW(nsHardware.ResultBase rHW)
		{
			int g_length = rHW.Waveform.Length;
			ResultBase r = BuildNewResult(m_AP, g_length);
			r.Status = rHW.Status;
			r.EncoderValue = rHW.EncoderValue;
			r.HighTime = rHW.HighTime;
			r.LowTime = rHW.LowTime;
			r.SetWaveform(rHW.Waveform);

			//first do the followers, then stash them in the node tree
			//as well as the peakdetectors.
			AcqParams_AL212HW apHW = (AcqParams_AL212HW)rHW.ap;
			ProcessingSetup ps = apHW.Processing;
			GateNode[] followers = master.Followers;
			// Only enabled channel 0 slots are reported. Slot i is paired with master follower i
			// by position, so master must still be the tree the collection was set up with.
			for (int i=0; i < ps.Followers.Length; i++)
			{
				if (ps.Followers[i].Channel == 0)
				{
					FollowerSetup pf = ps.Followers[i];
					if (pf.Enable)
					{
						string folName = followers[i].ID;
						string folParent = master.Parent(folName);
						int start = 0;
						// A follower not counted from the acquisition start has its node start
						// shifted by the previous follower's crossing time.
						if (pf.Reference != 1)
							start = rHW.Followers[i-1].TOF;
						GateResultNode node = new GateResultNode(folName);
						node.Start = m_APHW.Processing.Followers[i].Offset + start;
						node.Length = m_APHW.Processing.Followers[i].Length;
						node.Threshold = m_APHW.Processing.Followers[i].Threshold;
						node.Follower = true;
						// A positive-crossing follower reports into the rising-edge fields, and
						// any other follower into the falling-edge fields.
						if (pf.PosThresCross)
						{
							node.TRE = rHW.Followers[i].TOF;
							node.REF = rHW.Followers[i].Found;
						}
						else
						{
							node.TFE = rHW.Followers[i].TOF;
							node.FEF = rHW.Followers[i].Found;
						}
						r.GateResultTree.Add(folParent, node);
					}
				}
			}
			//now the regular gates
			for (int i=0; i < rHW.Gates.Length; i++)
			{
				HWGateResult g = rHW.Gates[i];
				GateResultNode node = new GateResultNode(g.Start, g.Length, g.Threshold, g.PPA, g.NPA, g.PPF, g.TOFPP, g.NPF, g.TOFNP, g.REF, g.TOFRE, g.FEF, g.TOFFE, g.Name, g.Enabled, 0, false); 
				
				// Board gates are placed under their parent in channel 0's tree, not under their
				// parent in master.
				string parent = m_AP.ChanParams[0].GateTree.Parent(g.Name);
				r.GateResultTree.Add(parent, node);
			}
			return r;
		}
		public event ResultDelegate ResultsReturnedEvent;
		public void ResultBaseResult_Fire(nsHardware.ResultBase r)
		{
			// With no subscriber the board result is not converted at all.
			if (ResultsReturnedEvent != null)
			{
				APIResultArgs args = new APIResultArgs();
				args.results = ResultBaseFromHW(r);
				ResultsReturnedEvent(this, args);
			}
		}
		public event ErrorDelegate ErrorEvent;
		public void Error_Fire(string s)
		{
			if (ErrorEvent != null)
				ErrorEvent(this, s);
		}
		delegate nsHardware.ResultBase CollectDataDelegate(AcqParams_AL212HW ap);

		/// <summary>
		/// Runs when the asynchronous collection completes. Collecting is cleared before any event
		/// is raised, so a handler can start the next collection; otherwise Collect_Async would
		/// return without doing anything. A DMA timeout is reported as "DMA Timeout", and any other
		/// exception by its message.
		/// </summary>
		private void CallbackMethod(System.IAsyncResult ar)
		{
			CollectDataDelegate d = (CollectDataDelegate)ar.AsyncState; 
			try
			{
				nsHardware.ResultBase r = d.EndInvoke(ar); 
				Collecting = false;
				this.ResultBaseResult_Fire(r);
			}
			catch(nsHardware.exDMATimeout)
			{
				Collecting = false;
				this.Error_Fire("DMA Timeout");
			}
			catch(Exception e)
			{
				Collecting = false;
				this.Error_Fire(e.Message);
			}
		}
		/// <summary>
		/// Collects one trigger asynchronously; the result comes back through
		/// ResultsReturnedEvent, a failure through ErrorEvent. Returns at once when a collection
		/// runs; a setup error clears the collecting flag and goes to ErrorEvent.
		/// </summary>
		public void Collect_Async(AcqParams_AL212 ap)
		{
			try
			{
				if (Collecting)
					return;
				m_AP = ap;
				Collecting = true;
				SWGateTree = m_AP.ChanParams[0].GateTree;
				m_APHW = AP_To_HW(m_AP);
				SetupPeakDetectors();
				CollectDataDelegate d = new CollectDataDelegate(board.CollectData);
				// The delegate travels as the async state so the callback can call EndInvoke on
				// it.
				d.BeginInvoke(m_APHW, new System.AsyncCallback(CallbackMethod), d);
			}
			catch(Exception e)
			{
				Collecting = false;
				this.Error_Fire(e.Message);
			}

		}
		/// <summary>
		/// Collects triggers × multi records and averages each run of multi records into one. For
		/// example, 3 triggers with MultiTriggerCount 4 collects 12 records and returns 3. When a
		/// FIR filter is requested, a zero MultiTriggerCount is raised to 1 so that every result
		/// takes the software peak-detection path.
		/// </summary>
		public ResultBase[] Collect_Sync(AcqParams_AL212 ap, int triggers)
		{
			if (Collecting)
				throw new exAPI("API-Already Collecting, Can't start another collection.");
			try
			{
				
				Collecting = true;
				m_AP = ap;
				if (m_AP.ApplyWaveFormFIRFilter)
					if(m_AP.MultiTriggerCount == 0)
						m_AP.MultiTriggerCount = 1;
				SWGateTree = m_AP.ChanParams[0].GateTree;
				m_APHW = AP_To_HW(m_AP);
				SetupPeakDetectors();
				// when multi triggering-> trigger x times -> average x WFs then return the one averaged result
				int multi = m_APHW.MultiTriggerCount;
				if (multi == 0) 
					multi = 1;

				nsHardware.ResultBase[] results = board.CollectData(m_APHW, (triggers*multi));
				nsHardware.ResultBase[] averagedResult = AverageResult(results, m_AP.AlignedAveraging, multi);

				nsHardware.ResultBase[] r2 = new nsHardware.ResultBase[averagedResult.Length];
				int n;
				for (n = 0; n <averagedResult.Length ; n++)
					r2[n] = averagedResult[n];

				Collecting = false;
				ResultBase[] r = new ResultBase[r2.Length];
				for (int i =0; i < r2.Length; i++)
				{
					// Board results are used directly only when multi-triggering is off and
					// averaging is allowed. Otherwise the possibly averaged waveform is
					// peak-detected in software.
					if ((m_AP.MultiTriggerCount == 0) && (m_AP.DisableAveraging == false))
						r[i] = ResultBaseFromHW(r2[i]);
					else
						r[i] = SWPeakDetect(r2[i]);
				}
				
				return r;
			}
			catch (nsHardware.exDMATimeout e)
			{
    Collecting = false;
				throw new exDMATimeout(e.Message);
			}
			catch (Exception e)
			{
				Collecting = false;
				throw new exAPI("API-" + e.Message);
			}
		}
		/// <summary>
		/// Runs a single trigger and returns its only result.
		/// </summary>
		public ResultBase Collect_Sync(AcqParams_AL212 ap)
		{
			ResultBase[] r = Collect_Sync(ap, 1);
			return r[0];
		}

		/// <summary>
		/// Prepares the parameters the same way Collect_Sync does but does not check Collecting.
		/// The parameters the board returns replace m_APHW, and CollectFreeRunning then reads them.
		/// </summary>
		public void StartCollection(AcqParams_AL212 ap, int trigsBetweenWFs)
		{
			m_AP = ap;
			if (m_AP.ApplyWaveFormFIRFilter)
				if(m_AP.MultiTriggerCount == 0)
					m_AP.MultiTriggerCount = 1;
			SWGateTree = m_AP.ChanParams[0].GateTree;
			m_APHW =AP_To_HW(m_AP);
			SetupPeakDetectors();
			Collecting = true;
			//this will not always make sense to some people, but expect the number used to specify how many triggers there will be 
			//  between the first waveform download each time 
			m_APHW.FullWaveFormDownloads = trigsBetweenWFs;
			m_APHW = board.StartCollection(m_APHW);
		}
		/// <summary>
		/// Reads triggerCount × multi records of the running collection. On the averaging path a
		/// trailing incomplete run is dropped, so 10 records with multi 3 give 3 results.
		/// </summary>
		public ResultBase[] CollectFreeRunning(int triggerCount)
		{
			try
			{
				int multi = m_APHW.MultiTriggerCount;
				if (multi < 1) 
					multi = 1;
				nsHardware.ResultBase[] Bresults;
				Bresults = board.CollectFreeRunData(m_APHW, triggerCount*multi);
				// After the first read, later reads pass ClearCounters as false to the board.
				m_APHW.EncTrigger.ClearCounters = false;
				

				ResultBase[] r = new ResultBase[Bresults.Length];
				
				if ((m_AP.MultiTriggerCount == 0) && (m_AP.DisableAveraging == false))
				{
					r = new ResultBase[Bresults.Length];
					for (int i = 0; i < r.Length; i++)
						r[i] = ResultBaseFromHW(Bresults[i]);
				}
				else
				{
					r = new ResultBase[Bresults.Length / multi];
					nsHardware.ResultBase[] averagedResult = AverageResult(Bresults, m_AP.AlignedAveraging, multi);
					for (int i = 0; i < r.Length; i++)
						r[i] = SWPeakDetect(averagedResult[i]);
				}
				return r;
			}
			catch (nsHardware.exDMATimeout e)
			{
                Collecting = false;
				throw new exDMATimeout(e.Message);
			}
			catch (Exception e)
			{
				throw new exAPI(e.Message);
			}
		}
		public void StopCollection()
		{
			board.StopCollection();
			Collecting = false;
		}

		//this is used by ApplyFIRFilter8 to round and saturate
		private sbyte RoundAndSaturateByte(double x)
		{
			sbyte value;
			double temp = Math.Round(x);
			if (temp > 127.0){value = (sbyte)127;}
			else if (temp < -128.0){value = (sbyte)-128;}
			else{value = (sbyte)temp;}

			return value;
		}
		/// <summary>
		/// Causal FIR that keeps the input length. Output i sums h[j] × wf[i + j - (n - 1)], so h[n
		/// - 1] weights the current sample, h[0] the oldest, and samples before the start count as
		/// zero. For example, with h = {0.5, 0.5}, output 0 is 0.5·wf[0] and output 1 is 0.5·wf[0]
		/// + 0.5·wf[1]. An empty h gives all zeros.
		/// </summary>
		private sbyte[] ApplyFIRFilter8(sbyte[] wf, double[] h)
		{
			int n = h.Length;
			int N = wf.Length;
			sbyte[] output = new sbyte[N];
			for (int i = 0 ; i < N ; i++)
			{
				double summ = 0;
				for (int j = 0 ; j < n ; j++)
				{	
					int Index = i + j - (n - 1);
					if (Index >= 0)
					{
						summ += wf[Index] * h[j];
					}
				}
				output[i] = RoundAndSaturateByte(summ);
			}
			return output;
		}

		/// <summary>
		/// The same causal filter as ApplyFIRFilter8, with each sum rounded and clamped to the
		/// short range.
		/// </summary>
		private short[] ApplyFIRFilter16(short[] wf, double[] h)
		{
			int n = h.Length;
			int N = wf.Length;
			short[] output = new short[N];
			for (int i = 0 ; i < N ; i++)
			{
				double summ = 0;
				for (int j = 0 ; j < n ; j++)
				{	
					int Index = i + j - (n - 1);
					if (Index >= 0)
					{
						summ += wf[Index] * h[j];
					}
				}
				double rounded = Math.Round(summ);
				if (rounded > short.MaxValue) rounded = short.MaxValue;
				else if (rounded < short.MinValue) rounded = short.MinValue;
				output[i] = (short)rounded;
			}
			return output;
		}
		
		/// <summary>
		/// Runs peak detection in software on the possibly filtered waveform against SWGateTree and
		/// builds a result from m_AP with the filtered samples. Returns null for any other result
		/// type.
		/// </summary>
		private ResultBase SWPeakDetect(nsHardware.ResultBase rHW)
		{
			if (rHW is nsHardware.Result8)
			{
				
				nsHardware.Result8 r = (nsHardware.Result8)rHW;
				PDWFParam p = new PDWFParam(m_AP.SampleRate, m_AP.ChanParams[0].InputRange, m_AP.WaveformStart, m_AP.AcqStart, 8);

				PDWaveForm w;
				if (m_AP.ApplyWaveFormFIRFilter)
				{
					w = new PDWaveForm(ApplyFIRFilter8(r.Waveform8,m_AP.WaveFormFIRFilter),p);
				}
				else
				{
					w = new PDWaveForm(r.Waveform8, p);
				}

				PeakDetector8 pd = new PeakDetector8(w, SWGateTree);
				
				PeakDetectorResults[] Results = pd.Results;

				Result8 r2 = new Result8(m_AP, 0);
				r2.Waveform8 = w.wfDataByte;

			
				for (int i=0; i <Results.Length; i++)
				{
					GateResultNode gr = new GateResultNode("ABS");
					
					gr.Name = Results[i].GateID;
					gr.Length = Results[i].Length;
					gr.Threshold = Results[i].Thresh;
					gr.Start = Results[i].Start;

					// A gate with children reports only the edge its Mode selects. A leaf gate
					// reports both peaks and both edges. Detector times are made absolute by
					// adding the gate's start.
					GateNode gn = m_AP.ChanParams[0].GateTree.Gate(Results[i].GateID);
					if (gn.Children.Length > 0)
					{
						if (gn.Mode == eEdgeMode.Rising)
						{
							gr.TRE = Results[i].Start + Results[i].TRE;
							gr.REF = Results[i].PosEdgeFound;
						}
						else
						{
							gr.TFE = Results[i].Start + Results[i].TFE;
							gr.FEF = Results[i].NegEdgeFound;
						}
					}
					else
					{
						gr.PPA = Results[i].PPA;
						gr.PPF = Results[i].PosPeakFound;
						gr.NPA = Results[i].NPA;
						gr.NPF = Results[i].NegPeakFound;
						
						gr.REF = Results[i].PosEdgeFound;
						gr.FEF = Results[i].NegEdgeFound;

						gr.TFE = Results[i].Start + Results[i].TFE;
						gr.TNP = Results[i].Start + Results[i].TNP;
						gr.TPP = Results[i].Start + Results[i].TPP;
						gr.TRE = Results[i].Start + Results[i].TRE;
					}
					//add this gate results node to the results tree
					string parent = m_AP.ChanParams[0].GateTree.Parent(gn.ID);
					r2.GateResultTree.Add(parent, gr);
				}
				return r2;
			}
			else if (rHW is nsHardware.Result16)
			{
				nsHardware.Result16 r = (nsHardware.Result16)rHW;
				PDWFParam p = new PDWFParam(m_AP.SampleRate, m_AP.ChanParams[0].InputRange, m_AP.WaveformStart, m_AP.AcqStart, 16);

				PDWaveForm w;
				if (m_AP.ApplyWaveFormFIRFilter)
				{
					w = new PDWaveForm(ApplyFIRFilter16(r.Waveform16,m_AP.WaveFormFIRFilter),p);
				}
				else
				{
					w = new PDWaveForm(r.Waveform16, p);
				}

				PeakDetector16 pd = new PeakDetector16(w, SWGateTree);
				
				PeakDetectorResults[] Results = pd.Results;

				Result16 r2 = new Result16(m_AP, 0);
				r2.Waveform16 = w.wfDataShort;

			
				for (int i=0; i <Results.Length; i++)
				{
					GateResultNode gr = new GateResultNode("ABS");
					
					gr.Name = Results[i].GateID;
					gr.Length = Results[i].Length;
					gr.Threshold = Results[i].Thresh;
					gr.Start = Results[i].Start;

					GateNode gn = m_AP.ChanParams[0].GateTree.Gate(Results[i].GateID);
					if (gn.Children.Length > 0)
					{
						if (gn.Mode == eEdgeMode.Rising)
						{
							gr.TRE = Results[i].Start + Results[i].TRE;
							gr.REF = Results[i].PosEdgeFound;
						}
						else
						{
							gr.TFE = Results[i].Start + Results[i].TFE;
							gr.FEF = Results[i].NegEdgeFound;
						}
					}
					else
					{
						gr.PPA = Results[i].PPA;
						gr.PPF = Results[i].PosPeakFound;
						gr.NPA = Results[i].NPA;
						gr.NPF = Results[i].NegPeakFound;
						
						gr.REF = Results[i].PosEdgeFound;
						gr.FEF = Results[i].NegEdgeFound;

						gr.TFE = Results[i].Start + Results[i].TFE;
						gr.TNP = Results[i].Start + Results[i].TNP;
						gr.TPP = Results[i].Start + Results[i].TPP;
						gr.TRE = Results[i].Start + Results[i].TRE;
					}
					//add this gate results node to the results tree
					string parent = m_AP.ChanParams[0].GateTree.Parent(gn.ID);
					r2.GateResultTree.Add(parent, gr);
				}
				return r2;
			}


			return null;
		}
		/*Calibration and Diagnostics*/

		public uint TriggerCount
		{
			get
			{
				return board.hardware.FPGA.TRIGCNT;
			}
		}

		public void SoftwareTrigger()
		{		
			board.IssueSoftwareTrigger();
		}
		public uint NumWFInMemory
		{
			get{return board.hardware.FPGA.NUMWF;}
		}
		public bool UpdateDigitalIO
		{
			set{ _UpdateDigitalIO = value;}
			get{return _UpdateDigitalIO;}
		}

		/// <summary>
		/// Both direction flags are written as 1 or 0 before the data word.
		/// </summary>
		public void SetDigitalIO(ushort Data, 
			bool DirectionHigh, 
			bool DirectionLow)
		{
			board.hardware.FPGA.ENCLOWDIR = (byte)(DirectionLow == true ? 1:0);
			board.hardware.FPGA.ENCHIDIR = (byte)(DirectionHigh == true ? 1 : 0);
			board.hardware.FPGA.ENCDATA = Data;
		}

		public ushort GetDigitalIO(ushort Data)
		{
			return board.hardware.FPGA.ENCDATA;
		}

		public int EncCount
		{
			get{return board.EncCount;}
		}

		public void ClearEncCount()
		{
			board.ClearEncCount();
		}

		public void IssueSoftwareTrigger()
		{
			this.board.IssueSoftwareTrigger();
		}

		#region capabilities, gate tree windows and averaging
		/// <summary>
		/// The sample rates of the divisors 0 to 4 of the base rate, the interpolated 400, 800 and
		/// 1600 MHz where the board's constants take the interpolation factor, and the one
		/// channel's input modes and gates.
		/// </summary>
		protected virtual Capabilities MakeCaps()
		{
			Capabilities caps = new Capabilities();
			System.Collections.ArrayList rates = new System.Collections.ArrayList();
			for (int d = 0; d < 5; d++)
				rates.Add(new Frequency(GetSampRate(d)));
			// Tries factors 2, 4 and 8. A factor for which the board constants throw exHardware is
			// left out of the rate list.
			for (int y = 2; y <= 8; y *= 2)
			{
				try
				{
					board.Constants.IntOffset_AR(y);
					rates.Add(new Frequency((double)(BaseRate * y)));
				}
				catch (exHardware) {}
			}
			caps.SampleRates = (Frequency[])rates.ToArray(typeof(Frequency));
			ChanCaps c = new ChanCaps();
			// The two modes take their names from eInputChannel values 0 and 1.
			c.Mode = new ChanModes[2];
			for (int i = 0; i < c.Mode.Length; i++)
			{
				c.Mode[i].Name = ((eInputChannel)i).ToString();
				c.Mode[i].TGC = true;
				c.Mode[i].ACCoupled = true;
				c.Mode[i].Term50Ohm = true;
			}
			string[] follows = new string[] {"ABS", "Follower"};
			// The gate count is the number of detectors times the gates each one holds.
			c.GateCaps = new GateCapabilities[] {
				new GateCapabilities("Gate", board.NumPeakDetectors * board.NumGatesPerPeakDetector, follows),
				new GateCapabilities("Follower", board.NumFollowers, follows)};
			caps.Channels = new ChanCaps[] {c};
			return caps;
		}

		/// <summary>
		/// Sets the windows of apHW in samples: the acquisition starts AcqStart after the
		/// trigger; the waveform is the root gate of channel 0's tree, whose start becomes
		/// ap.WaveformStart (the time software peak detection and FromWFStart times count from);
		/// the acquisition is as long as the waveform's end (the peak detector setup lengthens it
		/// to the furthest gate).
		/// </summary>
		protected virtual void SetParamsFromGateTree(AcqParams_AL212HW apHW, AcqParams_AL212 ap)
		{
			ap.SetWaveformFromGateTree(apHW);
			// For example, WaveformStart 100 and WaveformLength 1000 give AcqLength 1100.
			apHW.AcqLength = apHW.WaveformStart + apHW.WaveformLength;
		}

		/// <summary>
		/// Averages each run of multi results into one (an incomplete last run is dropped). The
		/// average takes the first result's length, followers, gates and words, and only the
		/// results of its kind (full waveform or not) go into it. Aligned, each waveform is first
		/// shifted so that its first follower's crossing falls on the first result's (results
		/// whose follower found none are not shifted); a sample is averaged over the waveforms
		/// that reach it. With one result per run the results are returned as they are.
		/// </summary>
		private nsHardware.ResultBase[] AverageResult(nsHardware.ResultBase[] results, bool aligned, int multi)
		{
			if (multi == 1)
				return results;
			// Integer division drops an incomplete run, so 10 records with multi 4 give 2
			// averages.
			nsHardware.ResultBase[] averaged = new nsHardware.ResultBase[results.Length / multi];
			for (int n = 0; n < averaged.Length; n++)
			{
				nsHardware.ResultBase first = results[n * multi];
				int length = first.Waveform.Length;
				nsHardware.ResultBase r = (first is nsHardware.Result8) ?
					(nsHardware.ResultBase)new nsHardware.Result8(first.ap, length, first.Followers.Length, 0) :
					new nsHardware.Result16(first.ap, length, first.Followers.Length, 0);
				r.Followers = first.Followers;
				r.Gates = first.Gates;
				r.FullWaveform = first.FullWaveform;
				r.Status = first.Status;
				r.SampleRate = first.SampleRate;
				r.EncoderValue = first.EncoderValue;
				r.HighTime = first.HighTime;
				r.LowTime = first.LowTime;
				// Mean of the multi records starting at n × multi.
				double[] mean = RecordAverage.Mean(results, n * multi, multi, aligned);
				int scale = (first is nsHardware.Result8) ? 256 : 1;	// round 8-bit samples on their own scale
				for (int i = 0; i < length; i++)
					r[i] = (short)(scale * Math.Round(mean[i] / scale));
				averaged[n] = r;
			}
			return averaged;
		}
		#endregion
	}
	#endregion
	}
