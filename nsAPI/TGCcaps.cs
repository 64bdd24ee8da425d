/*
 * Describes time-gain control support: availability, point time step and maximum points.
 */
namespace nsNorriRix
{
    namespace nsAPI
    {
        public struct TGCcaps
        {
            public bool Available;
            public Time TimeIncrement;
            public int MaxPoints;
        }//TGCcaps
    }//nsAPI
}//nsNorriRix
