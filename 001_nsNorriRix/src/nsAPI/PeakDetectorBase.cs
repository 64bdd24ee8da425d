using System.Collections;

namespace nsNorriRix.nsAPI
{
	/// <summary>
	/// PeakDetector Base Class
	/// </summary>
	public abstract class PeakDetectorBase
	{
		/*
		 * 
		 * Members
		 *  
		 */
		protected PDWaveForm wf;
		/// <summary>
		/// The root of the tree; normally an ABS node whose children are the top-level gates.
		/// </summary>
		protected GateNode gateTree;
		/// <summary>
		/// Full-scale sample magnitude, set by the subclass for its sample width.
		/// </summary>
		protected int maxValue;
		protected ArrayList results = new ArrayList();

		/// <summary>
		/// Constructor
		/// </summary>
		protected PeakDetectorBase()
		{
		}

		/*
		 *
		 * Public Member Functions
		 * 
		 */
		
		protected abstract void ProcessWF ( GateNode gn, double refTime , bool valid );

		/* 
		 *
		 * @PROPERTIES:
		 * 
		 */
		public PeakDetectorResults [] Results
		{
			get
			{
				return ( (PeakDetectorResults [])results.ToArray(typeof(PeakDetectorResults)) );
			}
		}


		/// <summary>
		/// Wave form to process
		/// </summary>
		/// <value>PD wave form to process.</value>
		public PDWaveForm WaveFormToProcess
		{
			// Setting a waveform clears the old results and processes the whole gate tree at once,
			// so GateTree must be set first.
			set 
			{
				wf = value;
				results.Clear();
				this.ProcessGates ( gateTree );
			}
		}

			/// <summary>
			/// Gate event structure defining each event to process
			/// </summary>
			/// <value>Gate event list describing each event to process for each channel.</value>
		public GateNode GateTree
		{
			get
			{
				return ( gateTree );
			}
			set
			{
				gateTree = value;
			}
		}

		/// <summary>
		/// Preorder walk: a parent's results are in results before its children run, which relative
		/// timing needs.
		/// </summary>
		protected void ProcessGates ( GateNode gn )
		{
			GateNode [] children = gn.Children;

			foreach ( GateNode gn2 in children )
			{
				// default start time is relative to abs start
				// therefore if this is an absolute gate, we use the GateStart
				// otherwise, we use the gate's relative start time!
				double refTime = gn2.Start.us;
				PeakDetectorResults preClean;

				// absolute start time is relative to the wave start
				// relative gate time is relative to the follower time
				// walk the tree til we get to an follower (i.e. not relative)
				bool valid = false;
						// A child of a non-ABS gate takes its reference from that parent's result:
						// the follower crossing time when the parent has children, otherwise the
						// parent's absolute start.
						if ( gn.ID != "ABS" )
						{
							for ( int i=0; i<this.results.Count; i++ )
							{
								preClean = (PeakDetectorResults)results [i];
								if ( preClean.GateID == gn. ID)
								{
									if ( gn.Children.Length > 0 )
									{
										if ( preClean.FollowerCrossingFound )
										{
											refTime = refTime + (double)preClean.FollowerTime.us;
											valid = true;
											break;
										}
										else
										{
											refTime = refTime + (double)preClean.FollowerTime.us;
											// The offset is still added when the crossing is
											// missing, but the gate is marked invalid.
											valid = false;
											break;
										}
									}
									else
									{
										refTime = preClean.AbsStart.us;
										valid = true;
									}
								}
							}
						}
						else
						{
							// Under ABS the start becomes relative to the waveform start, e.g.
							// gate 5 + ABS 10 - WFStart 3 = 12 us.
							refTime = refTime + gn.Start.us - wf.wfParams.WFStart.us;
							valid = true;
						}
						this.ProcessWF ( gn2, refTime , valid  );
						this.ProcessGates ( gn2 );
			}
		}

	}
}
