/*
 * Declares shared enums, event delegate types and per-channel capability structs used across the
 * API.
 */
namespace nsNorriRix
{
    namespace nsAPI
    {
        public enum eInputChannel { A = 0, B, C, D };

        /// <summary>
        /// Members take consecutive values from 0 in declaration order, so inserting a board type
        /// shifts the number of every one after it, including Unknown.
        /// </summary>
        public enum eBoardType { AL4108 = 0, AL212, AL1G, AL8200, AL500, AL82G, AL83G, AL8xGT1, AL8xGT2, AL8xGT3, AL8xGT15, AL8xGT05, AL8xGTS1, AL8xGTS2, AL8xGTS3, AL8xGTS15, AL8xGTS05, AL8xGT05A, AL8xGT052A, AL8xGT10A, AL8xGTS05A, AL8xGTS052A, AL8xGTS10A, Unknown };

        public enum eClockSource_AL212 { Internal_OutputOff=0, Internal_OutputOn, ExternalClock, ExternalReference};


        public enum eEdgeMode {Rising=0, Falling}

        /// <summary>
        /// Handlers receive the sending object plus either a plain message or a result argument
        /// object.
        /// </summary>
        public delegate void ErrorDelegate(object source, string message);
        public delegate void MultiResultDelegate(object source, APIMultiResultArgs arg);
        public delegate void ResultDelegate(object source, APIResultArgs arg);

        public struct ChanModes
        {
            public string Name;
            public bool TGC;
            public bool ACCoupled;
            public bool Term50Ohm;
        }//ChanModes

        public struct ChanCaps
        {
            public ChanModes[] Mode;
            public GateCapabilities[] GateCaps;
        }//ChanCaps
    }//nsAPI
}//nsNorriRix
