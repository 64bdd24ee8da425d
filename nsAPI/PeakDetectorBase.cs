using System;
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
											refTime = refTime + preClean.FollowerTime.us;
											valid = true;
											break;
										}
										else
										{
											refTime = refTime + preClean.FollowerTime.us;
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

		/// <summary>
		/// Measures gn in its window of wf, which begins refTime us after the waveform start and
		/// runs for gn.Length, and appends the result. Peaks and crossings are looked for only on
		/// the samples inside both the window and the waveform; the threshold is gn.Threshold of
		/// full scale (maxValue). The positive and negative peaks are the largest and smallest
		/// sample (the first one on a tie), found when they reach the threshold's magnitude on
		/// their side. A rising crossing is the first sample at or above the threshold after one
		/// below it, a falling crossing the first at or below it after one above it; a follower
		/// looks only for the crossing its Mode selects. Rectified gates measure |sample|. The
		/// times TPP, TNP, TRE and TFE count samples from the window start; PPA, NPA and Thresh
		/// are on the 16-bit scale of the hardware results, and Start counts samples from the
		/// acquisition start, like the raw times of a gate result. FollowerTime is the crossing
		/// time from the waveform start (the window start when there is none), which the
		/// children of a follower take as their reference. An invalid gate (its follower found
		/// no crossing) is not measured, so nothing is found in it.
		/// </summary>
		protected void MeasureGate ( GateNode gn, double refTime, bool valid )
		{
			PeakDetectorResults r = new PeakDetectorResults();
			double mhz = wf.wfParams.sampRate.MHz;
			r.GateID = gn.ID;
			r.AbsStart = new Time ( refTime );
			r.GateStart = gn.Start;
			r.GateLen = gn.Length;
			r.GateThresh = gn.Threshold;
			r.IsAFollower = gn.Children.Length > 0;
			int first = (int)Math.Round ( refTime * mhz );
			r.Length = (int)Math.Round ( gn.Length.us * mhz );
			r.Start = first + (int)Math.Round ( ( wf.wfParams.WFStart.us - wf.wfParams.AcqStart.us ) * mhz );
			r.Thresh = (int)( gn.Threshold * 32768 );
			double thresh = gn.Threshold * maxValue;
			bool rise = !r.IsAFollower || gn.Mode == eEdgeMode.Rising;
			bool fall = !r.IsAFollower || gn.Mode == eEdgeMode.Falling;
			int lo = Math.Max ( first, 0 );
			int hi = Math.Min ( first + r.Length, wf.Length );
			if ( valid && hi > lo )
			{
				int pos = int.MinValue, neg = int.MaxValue, prev = 0;
				for ( int i=lo; i<hi; i++ )
				{
					int smp = gn.RectifyPeakData ? Math.Abs ( (int)wf[i] ) : wf[i];
					if ( smp > pos ) { pos = smp; r.TPP = i - first; }
					if ( smp < neg ) { neg = smp; r.TNP = i - first; }
					if ( i > lo && rise && !r.PosEdgeFound && prev < thresh && smp >= thresh )
					{
						r.PosEdgeFound = true;
						r.TRE = i - first;
					}
					if ( i > lo && fall && !r.NegEdgeFound && prev > thresh && smp <= thresh )
					{
						r.NegEdgeFound = true;
						r.TFE = i - first;
					}
					prev = smp;
				}
				r.PosPeak = Clamp16 ( pos );
				r.NegPeak = Clamp16 ( neg );
				r.PPA = Clamp16 ( (long)pos * 32768 / maxValue );
				r.NPA = Clamp16 ( (long)neg * 32768 / maxValue );
				r.PosPeakFound = pos >= Math.Abs ( thresh );
				r.NegPeakFound = neg <= -Math.Abs ( thresh );
			}
			r.PosPeakTime = new Time ( r.TPP / mhz );
			r.NegPeakTime = new Time ( r.TNP / mhz );
			r.PosEdgeTime = new Time ( r.TRE / mhz );
			r.NegEdgeTime = new Time ( r.TFE / mhz );
			r.FollowerTime = r.AbsStart + r.FollowerCrossingTime;
			results.Add ( r );
		}

		private static short Clamp16 ( long v )
		{
			return (short)Math.Max ( short.MinValue, Math.Min ( short.MaxValue, v ) );
		}

	}
}
