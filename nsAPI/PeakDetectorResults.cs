using System;

namespace nsNorriRix.nsAPI
{
	/// <summary>
	/// Class for storing Peak Detection Results
	/// </summary>
	public class PeakDetectorResults
	{
		/* Results Data */
		public string GateID;
		// start, length, threshold, and mode as defined for this gate..
		public Time AbsStart;
		public Time GateStart;
		public Time GateLen; 
		public double GateThresh;

		/* additional Result Control Flags and Member variables */
		public bool NegPeakFound=false;
		public bool NegEdgeFound=false;
		public bool PosPeakFound=false;
		public bool PosEdgeFound=false;
		public bool IsAFollower=false;

		// determine if any gate requests for this gate result from PeakResults
		public short PosPeak;
		public Time PosPeakTime;
		public Time PosEdgeTime;
		public short NegPeak;
		public Time NegPeakTime;
		public Time NegEdgeTime;
		public int TFE;
		public int TRE;
		public int TNP;
		public int TPP;
		public short PPA;
		public short NPA;

		public int Thresh;	// gate threshold
		public int Length; // allocated gate length (relative)
		public int Start;	// gate start time
		public Time FollowerTime;
            
		/// <summary>
		/// Determines if there is a follower crossing value
		/// </summary>
		public bool FollowerCrossingFound
		{
			get
			{
				// An edge counts as a follower crossing only when this gate is a follower.
				return( (this.IsAFollower) && ( this.PosEdgeFound || this.NegEdgeFound )  );
			}
		}

		public override string ToString()
		{
			return ( "ID=" + this.GateID + " Start=" + this.AbsStart.us.ToString() +
				 " Len=" + this.GateLen.us.ToString() + " Thresh=" + this.GateThresh.ToString() + "\n" +
				 "PPF=" + this.PosPeakFound.ToString() + " PP=" + this.PosPeak.ToString() + " TPP=" + this.PosPeakTime.us.ToString()  + "\n" + 
				"NPF=" + this.NegPeakFound.ToString() + " NP=" + this.NegPeak.ToString() + " TNP=" + this.NegPeakTime.us.ToString() );
		}
		// return crossing time of above flag back
		// also corrects for the need for an absolute time
		// rather than relative time
		public Time FollowerCrossingTime
		{
			get
			{
				if ( !this.IsAFollower ) return ( new Time ( 0 ));
				if ( this.PosEdgeFound ) 
				{
					return ( PosEdgeTime );
				}
				if ( this.NegEdgeFound ) return ( NegEdgeTime );
					
				return ( new Time(0));
			}
		}

		/// <summary>
		/// Same as FollowerCrossingTime but adds GateStart, e.g. edge 2 + start 10 = 12 us.
		/// </summary>
		public Time FollowerCrossingTime1
		{
			get
			{
				if ( !this.IsAFollower ) return ( new Time ( 0 ));
				if ( this.PosEdgeFound ) return ( new Time(this.PosEdgeTime.us + this.GateStart.us) );
				if ( this.NegEdgeFound ) return ( new Time(this.NegEdgeTime.us + this.GateStart.us) );
					
				return ( new Time(0));
			}
		}

	}
}
