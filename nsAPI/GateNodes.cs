using System;
using System.Collections;

namespace nsNorriRix.nsAPI
{
	#region GateNode Structure
	#region GateNode (Parent) related declarations

	#endregion GateNode (Parent) related declarations


	// GateNode is a node in a tree structure used to establish interdependent
	// gate timing relationship
	// use Add esp method to add new child node to the tree.
	public partial class GateNode : System.IComparable , System.ICloneable
	{
		public Time Start;
		public Time Length;
		public double Threshold;
		public eEdgeMode Mode;
		public int Channel;
		public bool RectifyPeakData;

		// this node can only have a single parent, and 0 or more children
		public string ID = "";
		public string Alias = "";
		protected ArrayList _children = new ArrayList();		

		/// <summary>
		/// An empty "ABS" root at time 0, like the blank GateResultNode: the blank tree of a new
		/// ChanParams, the master tree that channel trees merge into, and the placeholder that the
		/// tree searches fill in.
		/// </summary>
		public GateNode() : this(new Time(), new Time())
		{
		}
		/// <summary>
		/// A node with ID "ABS" is treated as the absolute root: tree start/end and peak processing
		/// measure from its Start instead of following an edge.
		/// </summary>
		public GateNode( Time start, Time length )
		{
			Start = start;
			Length = length;
			Threshold = 0;
			ID = "ABS";
			Alias = ID;
			Mode = eEdgeMode.Falling;
			RectifyPeakData = false;
		}
		/// <summary>
		/// An empty alias falls back to id, because lookups and duplicate checks compare Alias, not
		/// ID.
		/// </summary>
		public GateNode( string id, string alias, Time start, Time length, double thresh, eEdgeMode mode, int chan )
		{
			Start = start;
			Length = length;
			Threshold = thresh;
			Channel = chan;
			ID = id;
			Mode = mode;
			// if Alias is not specified, create a duplicate of id
			if ( alias == "")
				Alias = ID;
			else
				Alias = alias;

		}

		public GateNode( string id, string alias, Time start, Time length, double thresh, eEdgeMode mode, int chan, bool Rectify)
		{
			Start = start;
			Length = length;
			Threshold = thresh;
			Channel = chan;
			ID = id;
			Mode = mode;
			RectifyPeakData = Rectify;
			// if Alias is not specified, create a duplicate of id
			if ( alias == "")
				Alias = ID;
			else
				Alias = alias;

		}

		/// <summary>
		/// Mode defaults to Falling when no edge mode is given.
		/// </summary>
		public GateNode( string id, string alias, Time start, Time length, double thresh, int chan )
		{
			Channel = chan;
			Start = start;
			Length = length;
			Threshold = thresh;
			ID = id;
			Mode = eEdgeMode.Falling;
			// if Alias is not specified, create a duplicate of id
			if ( alias == "")
				Alias = ID;
			else
				Alias = alias;
		}

		public GateNode( string id, string alias, Time start, Time length, double thresh, int chan, bool Rectify)
		{
			Channel = chan;
			Start = start;
			Length = length;
			Threshold = thresh;
			ID = id;
			Mode = eEdgeMode.Falling;
			RectifyPeakData = Rectify;
			// if Alias is not specified, create a duplicate of id
			if ( alias == "")
				Alias = ID;
			else
				Alias = alias;
		}

		/// <summary>
		/// Deep copy: each child is cloned, subtree included, so the new tree shares no nodes with
		/// gn.
		/// </summary>
		public GateNode( GateNode gn )
		{
			// set the defining members
			Channel = gn.Channel;
			Start = gn.Start;
			Length = gn.Length;
			Threshold = gn.Threshold;
			ID = gn.ID;
			Mode = gn.Mode;
			Alias = gn.Alias;
			RectifyPeakData = gn.RectifyPeakData;

			// add the same children to the new node
			string parent = ID;
			// Children are attached under this node's own ID, which always matches the first test
			// in Add.
			GateNode tempgn;
			// go through all the children
			foreach ( GateNode child in gn.Children )
			{
				// clone the child complete with their children (sigh)
				tempgn = (GateNode)child.Clone();

				// add the new node to the existing tree we're developing
				// (also creates a hard copy)
				Add ( parent, tempgn );
			}
		}

		// return all children
		public GateNode[] Children
		{
			get
			{
				GateNode []ch = new GateNode[_children.Count];
				for ( int i=0; i<_children.Count; i++ )
					ch[i] = (GateNode)(_children[i]);

				return ch;
			}
		}

		/// <summary>
		/// Orders nodes by Start only, so AddChild keeps siblings sorted by start time; equal
		/// starts compare as 0.
		/// </summary>
		public int CompareTo( object o )
		{
			Time start;
			if ( o is GateNode )
			{
				GateNode gn = (GateNode)o;
				start = gn.Start;
				if ( Start.us > start.us ) return ( 1 );
				if ( Start.us < start.us ) return ( -1 );
			} 
			else
			{
				throw( new Exception("CompareTo object is not a GateNode"));
			}
			return( 0 );
		}
		
		/// <summary>
		/// A child is skipped when one with the same Alias and Channel already exists, so the same
		/// alias may appear once per channel.
		/// </summary>
		protected void AddChild ( GateNode child )
		{
			int index=0;
			// already have them?
			foreach ( GateNode gn in this.Children )
			{
				if ( gn.Alias == child.Alias && gn.Channel == child.Channel)
				{
					return;
				}
				index++;
			}
			_children.Add ( child );
			// Re-sorting after every add keeps Children in ascending Start order, which
			// ProcessGates relies on.
			_children.Sort();
		}



		// Add a node to the tree.
		// Passing "" as the parent will automatically connect new node to top
		// e.g Add("", new GateNode(...));
		// returns true if succeeded, false otherwise.
		public bool Add ( string parent, GateNode child )
		{
			// special case: parent = ""
			if ( this.ID == parent )
			{
				this.AddChild ( child );
				return ( true );
			}
			// normal case
			GateNode gn = new GateNode( );
			// GetNode writes the found node into gn; the new dummy node is only a placeholder whose
			// alias is "ABS", which no gate below the root carries.
			if ( this.GetNode ( parent, ref gn ) )
			{
				gn.AddChild ( child );
				return ( true );
			}

			// fail to add
			return ( false );

		}

		public bool Add ( string id, string alias, Time start, Time length, double thresh, string parent, int channel)
		{
			GateNode child = new GateNode ( id, alias, start, length, thresh, channel );
			// special case: parent = ""
			if ( this.ID == parent )
			{
				this.AddChild ( child );
				return ( true );
			}
			// normal case
			GateNode gn = new GateNode( );
			if ( this.GetNode ( parent, ref gn ) )
			{
				gn.AddChild ( child );
				return ( true );
			}

			// fail to add
			return ( false );
		}

		public bool Add ( string id, string alias, Time start, Time length, double thresh, eEdgeMode mode, string parent, int channel)
		{
			GateNode child = new GateNode ( id, alias, start, length, thresh, mode, channel );
			// special case: parent = ""
			if ( this.ID == parent )
			{
				this.AddChild ( child );
				return ( true );
			}
			// normal case
			GateNode gn = new GateNode( );
			if ( this.GetNode ( parent, ref gn ) )
			{
				gn.AddChild ( child );
				return ( true );
			}

			// fail to add
			return ( false );
		}

		public bool Add ( string id, string alias, Time start, Time length, double thresh, string parent, int channel, bool Rectify)
		{
			GateNode child = new GateNode ( id, alias, start, length, thresh, channel, Rectify );
			// special case: parent = ""
			if ( this.ID == parent )
			{
				this.AddChild ( child );
				return ( true );
			}
			// normal case
			GateNode gn = new GateNode( );
			if ( this.GetNode ( parent, ref gn ) )
			{
				gn.AddChild ( child );
				return ( true );
			}

			// fail to add
			return ( false );
		}

		public bool Add ( string id, string alias, Time start, Time length, double thresh, eEdgeMode mode, string parent, int channel, bool Rectify)
		{
			GateNode child = new GateNode ( id, alias, start, length, thresh, mode, channel, Rectify );
			// special case: parent = ""
			if ( this.ID == parent )
			{
				this.AddChild ( child );
				return ( true );
			}
			// normal case
			GateNode gn = new GateNode( );
			if ( this.GetNode ( parent, ref gn ) )
			{
				gn.AddChild ( child );
				return ( true );
			}

			// fail to add
			return ( false );
		}

		/// <summary>
		/// Earliest absolute start across non-ABS nodes; stays positive infinity when the tree has
		/// no gates.
		/// </summary>
		public Time TreeStart
		{
			get
			{
				Time begintime;
				double start = Double.PositiveInfinity;

				GetStart ( this, ref start, 0 );

				begintime = new Time ( start );
				return ( begintime );
			}
		}

		/// <summary>
		/// Latest absolute end across the tree; 0 when there are no gates.
		/// </summary>
		public Time TreeEnd
		{
			get
			{
				Time endtime;
				double end=0.0;

				GetEnd ( this, ref end, 0 );

				endtime = new Time ( end );
				return ( endtime );
			}
		}

		/// <summary>
		/// Throws when no node with this alias exists below this node.
		/// </summary>
		public GateNode Gate ( string alias )
		{
			GateNode child = new GateNode( );
			if ( this.GetNode ( alias, ref child ) )
			{
				return ( child );
			}

			throw ( new Exception ( "Requested Gate Node Not Found" ) );
		}

		/// <summary>
		/// Returns "" when the gate is not found or has no parent below this node.
		/// </summary>
		public string Parent ( string gateID )
		{
			GateNode gn = new GateNode();
			string p = "";
			this.GetParent( gateID, ref gn, ref p );
			return ( p );
		}

		public override string ToString()
		{
			return ( this.ID + " Start=" + this.Start.us.ToString() + " Len=" +
				this.Length.us.ToString() + " Thresh=" + this.Threshold.ToString() + 
				" Chan=" + this.Channel.ToString() +
				" Children=" + this._children.Count.ToString() );
		}



		#region Protected Member Functions
		/*
		 *
		 * Protected Member Functions
		 * 
		 */
		// recursively search the tree for target gate node
		// if found, returns Gate node and the function result =true!
		protected bool GetParent ( string alias, ref GateNode target, ref string parent )
		{
			// Stops the search once a parent has been found further down.
			if ( parent != "" ) return ( true );

			foreach ( GateNode gn in this._children ) 
			{
				GateNode gtemp = gn;
				gn.GetParent ( alias, ref gtemp, ref parent );
				if ( gn.Alias == alias ) 
				{
					parent = this.ID;
					return ( true );
				}
			}

			return ( false );
		}
		
		protected bool GetNode ( string alias, ref GateNode target )
		{
			foreach ( GateNode gn in this._children ) 
			{
				// The recursive call's result is ignored; a match deep in the tree is carried back
				// through target and checked after the loop.
				gn.GetNode ( alias, ref target );
				if ( gn.Alias == alias ) 
				{
					target = gn;
					return ( true );
				}
			}
			
			// target keeps a deep match, or the placeholder the caller passed in.
			if ( target.Alias == alias ) return ( true );
			return ( false );
		}
		
		//get the end member from a recursive tree search
		// the parent passed in indicates the parent we're starting from
		protected void GetEnd ( GateNode parent, ref double end, double refTime )
		{
			GateNode [] children = parent.Children;

			// new reftime footprint
			if ( parent.ID == "ABS" )
				refTime += parent.Start.us;
			else
				refTime += parent.Length.us + parent.Start.us;

			double tend = 0;
			foreach ( GateNode gn in children )
			{
				string t = gn.Alias;
				this.GetEnd( gn , ref end, refTime );
				// tend is the largest child Start+Length, measured from refTime.
				if ( gn.Length.us+gn.Start.us > tend )
					tend = gn.Length.us+gn.Start.us;
			}
			// An ABS parent adds no end of its own; only its children count.
			if ( parent.ID != "ABS" )
			{
				if ( refTime+tend > end )
					end = refTime+tend;
			}

		}
		
		//get the start member from a recursive tree search
		protected void GetStart ( GateNode parent, ref double start, double refTime )
		{
			GateNode [] children = parent.Children;
			// new reftime footprint
			refTime += parent.Start.us;

			// tstart begins at 0, so only negative child starts pull the result below the parent's
			// reference.
			double tstart = 0;
			foreach ( GateNode gn in children )
			{
				string t = gn.Alias;
				this.GetStart ( gn, ref start, refTime );
				if ( gn.Start.us < tstart ) tstart = gn.Start.us;
			}
			if ( parent.ID != "ABS" )
			{
				if ( refTime+tstart < start )
					start = refTime + tstart;
			}
		}

		/// <summary>
		/// Depth-first preorder: each node comes before its descendants.
		/// </summary>
		protected void GetChildren ( GateNode parent, ArrayList list )
		{
			foreach ( GateNode child in parent.Children )
			{
				// adds entire node object
				list.Add ( child );
				GetChildren ( child, list );
			}
		}
		#endregion Protected Member Functions
		/*
		 *
		 * Members 
		 * 
		 */
		public string ListAll
		{
			get
			{
				int i;

				ArrayList list = new ArrayList( );
				this.GetChildren( this, list );
				GateNode []gn = (GateNode [])list.ToArray(typeof(GateNode));

				string temp = "";
				for ( i=0; i< gn.Length; i++ )
				{
					temp = temp + gn[i].ToString();
					// Parent is searched from this node, so a top-level gate reports this node's
					// ID.
					string p = this.Parent ( gn[i].Alias );
					if ( p != "" )
						temp = temp + "  Follows " + p;
					temp = temp + "\r\n";
				}
				return ( temp );
			}

		}
		public GateNode [] AllChildren
		{
			get
			{
				ArrayList list = new ArrayList();
				this.GetChildren( this, list );
				GateNode [] res = new GateNode[list.Count];
				for (int i=0; i<list.Count; i++ )
					res[i] = (GateNode)(list[i]);
				return ( res );
			}
		}
		/// <summary>
		/// Every descendant that has children of its own, in preorder.
		/// </summary>
		public GateNode [] Followers
		{
			get 
			{
				ArrayList alltemp = new ArrayList();
				this.GetChildren( this, alltemp );
				ArrayList list = new ArrayList();

				for ( int i=0; i<alltemp.Count; i++ )
				{
					GateNode gnx = (GateNode)alltemp [i];
					if ( gnx.Children.Length > 0 )
						list.Add ( gnx );
				}

				return ( (GateNode [])list.ToArray(typeof(GateNode)) );

			}
		}

		/// <summary>
		/// Children of source are cloned under dest, at the node whose ID or alias equals
		/// source.Alias; throws when that node is missing.
		/// </summary>
		protected void Combine ( GateNode source, GateNode dest )
		{
			int i;
			string parent = source.Alias;

			// go through all the children
			foreach ( GateNode child in source.Children )
			{
				// clone the child complete with their children (sigh)
				GateNode gn = (GateNode)child.Clone();

				// add the new node to the existing tree we're developing
				// (also creates a hard copy)
				if ( !dest.Add ( parent, gn ) ) throw( new Exception("Could not build gate tree"));
			}
		}

		/// <summary>
		/// Copies this node's children into g; this node itself is unchanged.
		/// </summary>
		public void Merge ( GateNode g )
		{
			Combine ( this, g );
		}

		/// <summary>
		/// Deletes the first node with a matching alias, depth-first, along with its subtree; the
		/// loop breaks straight after Remove, so the enumerator is never advanced after a change.
		/// </summary>
		protected void remove ( string alias, GateNode g, ref bool bDone )
		{
			foreach ( GateNode gn in g._children )
			{
				if ( gn.Alias == alias )
				{
					g._children.Remove ( gn );
					bDone = true;
					break;
				}
				else 
					if ( gn._children.Count > 0 && !bDone )
					remove ( alias, gn, ref bDone );
			}
		}

		public void RemoveGate ( string gateID )
		{
			bool done = false;
			remove ( gateID, this, ref done );
		}

		public virtual object Clone()
		{
			GateNode clone = new GateNode ( this );
			return ( clone );
		}

	}
	#endregion GateNode Structure

	#region GateNode_RTG Structure


	// GateNode is a node in a tree structure used to establish interdependent
	// gate timing relationship
	// use Add esp method to add new child node to the tree.
	public class GateNode_RTG : GateNode
	{
		public double Rise_Threshold;
		public double Fall_Threshold;

		public GateNode_RTG( )
		{
			Rise_Threshold = 0;
			Fall_Threshold = 0;
		}
		public GateNode_RTG( Time start, Time length ) : base (start, length )
		{
			Rise_Threshold = 0;
			Fall_Threshold = 0;
		}

		/// <summary>
		/// Adds separate rise and fall thresholds to the base gate.
		/// </summary>
		public GateNode_RTG( string id, string alias, Time start, Time length, double thresh, eEdgeMode mode, int chan, double Rise_Thres, double Fall_Thres)
			: base ( id, alias, start, length, thresh, mode, chan )
		{
			Rise_Threshold = Rise_Thres;
			Fall_Threshold = Fall_Thres;
		}

		public GateNode_RTG( string id, string alias, Time start, Time length, double thresh, int chan, double Rise_Thres, double Fall_Thres )
			:base ( id, alias, start, length, thresh, chan )
		{
			Rise_Threshold = Rise_Thres;
			Fall_Threshold = Fall_Thres;
		}

		/// <summary>
		/// The base copy clones children through Clone, which is virtual, so RTG children stay RTG.
		/// </summary>
		public GateNode_RTG( GateNode_RTG gn ) : base ( (GateNode)gn )
		{
			// set the defining members
			Rise_Threshold = gn.Rise_Threshold;
			Fall_Threshold = gn.Fall_Threshold;

		}

		/// <summary>
		/// Same search as the base class, but every child is cast to GateNode_RTG, so a plain
		/// GateNode child throws InvalidCastException.
		/// </summary>
		protected bool GetNode ( string alias, ref GateNode_RTG target )
		{
			foreach ( GateNode_RTG gn in this._children ) 
			{
				gn.GetNode ( alias, ref target );
				if ( gn.Alias == alias ) 
				{
					target = gn;
					return ( true );
				}
			}
			
			if ( target.Alias == alias ) return ( true );
			return ( false );
		}

		// Add new gate with rise & fall threshold
		public bool Add ( string id, string alias, Time start, Time length, double thresh, string parent, int channel, double Rise_Thres, double Fall_Thres )
		{
			GateNode_RTG child = new GateNode_RTG ( id, alias, start, length, thresh, channel, Rise_Thres, Fall_Thres );
			if ( this.ID == parent )
			{
				this.AddChild ( child );
				return ( true );
			}

			GateNode_RTG gn = new GateNode_RTG();
			if ( this.GetNode ( parent, ref gn ) )
				{
					gn.AddChild ( child );
					return ( true );
				}
				return ( false );
			}

		public override string ToString()
		{
			return ( this.ID + " Start=" + this.Start.us.ToString() + " Len=" +
				this.Length.us.ToString() + " Thresh=" + this.Threshold.ToString() +
				" RiseThresh=" + this.Rise_Threshold.ToString() +
				" FallThresh=" + this.Fall_Threshold.ToString() +
				" Chan=" + this.Channel.ToString() +
				" Children=" + this._children.Count.ToString() );
		}

		/// <summary>
		/// Rebuilds the children of source under dest, matched by parent ID, one level at a time
		/// while recursing.
		/// </summary>
		protected void cloneTree ( GateNode_RTG source, ref GateNode_RTG dest )
		{
			int i;
			string parent = source.ID;

			// go through all the children
			foreach ( GateNode_RTG child in source.Children )
			{
				// clone the child complete with their children (sigh)
				dest.Add ( child.ID, child.Alias, child.Start, child.Length, child.Threshold, parent, child.Channel, child.Rise_Threshold, child.Fall_Threshold );
				this.cloneTree ( child, ref dest );
			}
		}
		public override object Clone()
		{
			GateNode_RTG clone = new GateNode_RTG ( this );
			return ( clone );
		}
	}	
	#endregion GateNode_RTG Structure

}
