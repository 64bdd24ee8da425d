/*
 * Holds the measured values for one named gate as plain public fields: positions and lengths as
 * ints, the PPA and NPA amplitudes as shorts, and paired flags with their times (PPF/TPP, NPF/TNP,
 * REF/TRE, FEF/TFE). Nothing validates or links the fields, so callers fill them directly or
 * through a constructor.
 */
namespace nsNorriRix
{
    namespace nsAPI
    {
        public class GateResult
        {
            public string   Name;
            public bool     Follower;
            public bool     Enabled;
            public int      Start;
            public int      Length;
            public int      Threshold;
            public short    PPA;
            public short    NPA;
            public bool     PPF;
            public int      TPP;
            public bool     NPF;
            public int      TNP;
            public bool     REF;
            public int      TRE;
            public bool     FEF;
            public int      TFE;

            public GateResult() { }
            public GateResult(string name) 
            {
                this.Name = name;
            }
            /// <summary>
            /// Parameter order differs from field order, because name, enabled and follower come
            /// last, so positional calls must follow this list. The trailing underscore in ref_ is
            /// needed because ref is a C# keyword.
            /// </summary>
            public GateResult(int start, int length, int thresh, short ppa, short npa, bool ppf, int tpp, bool npf, int tnp, bool ref_, int tre, bool fef, int tfe, string name, bool enabled, bool follower) 
            {
                this.Start = start;
                this.Length = length;
                this.Threshold = thresh;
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
            }
        }//class GateResult
    }//nsAPI
}//nsNorriRix
