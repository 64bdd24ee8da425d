using System;
using System.Collections;

namespace nsNorriRix.nsAPI
{
	/// <summary>
	/// GateResultNode class
	/// </summary>
	public class GateResultNode 
	{
		public int Start, Length, Threshold, Channel;
		/* additional Result Control Flags and Member variables */
		ArrayList _children;
		public string Name;
		public bool Follower;
		public bool Enabled;
		public short PPA, NPA;
		public bool PPF;
		public int TPP;
		public bool NPF;
		public int TNP;
		public bool REF;
		public int TRE;
		public bool FEF;
		public int TFE;

		/**
		 *
		 * Constructors and Important Native Member Functions
		 *
		 */
		/// <summary>
		/// GateResultNode Constructor
		/// </summary>
		public GateResultNode( )
		{
			Name = "ABS";
			_children = new ArrayList();
		}

		/// <summary>
		/// Constructor taking a name parameter
		/// </summary>
		/// <param name="name">Gate node name, not for results matching.</param>
		public GateResultNode ( string name )
		{
			Name = name;
			_children = new ArrayList();
		}

		/// <summary>
		/// GateResultNode Constructor with Data Storage Initialization
		/// </summary>
		/// <param name="start"></param>
		/// <param name="length"></param>
		/// <param name="thresh"></param>
		/// <param name="ppa"></param>
		/// <param name="npa"></param>
		/// <param name="ppf"></param>
		/// <param name="tpp"></param>
		/// <param name="npf"></param>
		/// <param name="tnp"></param>
		/// <param name="ref_"></param>
		/// <param name="tre"></param>
		/// <param name="fef"></param>
		/// <param name="tfe"></param>
		/// <param name="name"></param>
		/// <param name="enabled"></param>
		/// <param name="chan"></param>
		/// <param name="follower"></param>
		public GateResultNode (int start, int length, int thresh, short ppa, 
			short npa, bool ppf, int tpp, bool npf, int tnp, bool ref_, 
			int tre, bool fef, int tfe, string name, bool enabled, int chan, bool follower) 
		{
			this.Start = start;
			this.Length = length;
			this.Threshold = thresh;
			this.Channel = chan;
			this.PPA = ppa;
			this.NPA = npa;
			this.PPF = ppf;
			this.TPP = tpp;
			this.NPF = npf;
			this.TNP = tnp;
			this.REF = ref_;
			this.TRE = tre;
			this.FEF = fef;
			this.TFE = tfe;
			this.Name = name;
			this.Enabled = enabled;
			this.Follower = follower;
			this._children = new ArrayList();
		}

		// AddChild must remove existing gate node of same name. do not delete!
		private void AddChild ( GateResultNode child )
		{
			int i;
			for ( i=0; i<this._children.Count; i++ )
			{
				GateResultNode gn = (GateResultNode)_children[i];
				if ( gn.Name == child.Name )
					this._children.RemoveAt ( i );
			}
			this._children.Add ( child );
		}

		/// <summary>
		/// Private recursion member function to add child to existing results tree
		/// </summary>
		/// <param name="parent">parent name</param>
		/// <param name="child">new child</param>
		/// <returns>true iff successful (otherwise not added like if parent not exist);</returns>
		public bool Add ( string parent, GateResultNode child )
		{
			if ( this.Name == parent )
			{
				this._children.Add ( (object)child );
				return ( true );
			}
			GateResultNode gn = new GateResultNode();
			if ( this.GetNode ( parent, ref gn ) )
			{
				gn._children.Add ( (object)child );
				return ( true );
			}
			return ( false );

		}
		/// <summary>
		/// Returns gate result node by name
		/// </summary>
		/// <param name="id">gate name</param>
		/// <returns>Gate Results Node</returns>
		public GateResultNode Gate ( string id )
		{
			GateResultNode gn = new GateResultNode();
			this.GetNode ( id, ref gn );
			return ( gn );
		}

		/// <summary>
		/// Search for specific node in tree; targetContent will be copy of node if match is found; if target name is no match, then original passed in child is returned unchanged and function result is false.
		/// </summary>
		/// <param name="id">Search term for child</param>
		/// <param name="target">Child matching id is returned for match.</param>
		/// <returns>true iff child exists in tree.</returns>
		private bool GetNode ( string id, ref GateResultNode target )
		{
			foreach ( GateResultNode gn in this._children ) 
			{
				gn.GetNode ( id, ref target );
				if ( gn.Name == id ) 
				{
					target = gn;
					return ( true );
				}
			}
		
			// Also true when id is "ABS", because the placeholder target is itself named "ABS".
			if ( target.Name == id ) return ( true );
			return ( false );

		}

		/// <summary>
		/// Returns the name of a parent node..try to find parent node before calling this!
		/// </summary>
		/// <param name="id">child name</param>
		/// <returns>parent name</returns>
		public string Parent ( string id )
		{
			GateResultNode gn = new GateResultNode();
			string p="";
			this.GetParent ( id, ref gn, ref p );
			return ( p );
		}
		
		private bool GetParent ( string id, ref GateResultNode target, ref string parent )
		{
			if ( parent != "" ) return ( true );

			foreach ( GateResultNode gn in this._children ) 
			{
				GateResultNode gtemp = gn;
				gn.GetParent ( id, ref gtemp, ref parent );
				if ( gn.Name == id ) 
				{
					parent = this.Name;
					return ( true );
				}
			}

			return ( false );
		}
		private void GetChildren ( GateResultNode parent, ArrayList list )
		{
			// Lists names only, in preorder.
			foreach ( object o in parent._children )
			{
				GateResultNode child = (GateResultNode)o;
				list.Add ( child.Name );
				GetChildren ( child, list );
			}
		}

		/// <summary>
		/// Returns array detailing all results by name from top to bottom of tree
		/// </summary>
		public string [] ListAll
		{
			get
			{
				ArrayList list = new ArrayList( );
				this.GetChildren( this, list );
				string []gn = new string[list.Count];

				for ( int i=0; i< list.Count; i++ )
				{
					gn[i] = (string)(list[i]);
				}
				return ( gn );
			}
		}

	
	}
}
