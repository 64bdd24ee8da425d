/*
 * Abstract base for per-channel array results. It stores acquisition parameters, a status code,
 * the waveform as an untyped Array and gate results, and subclasses must supply SetWaveform and a
 * short sample indexer.
 */
using System;

namespace nsNorriRix
{
    namespace nsAPI
    {
        public abstract class ResultBaseArray
        {
            public enum eTimeReference { Absolute = 0, FromWFStart, FromGateReference, FromGateStart }

            public AcqParams    ap;
            public int          Status;
            public Array        Waveform;
            public GateResult[] GateResults;
            public abstract void SetWaveform(Array wf);
            public abstract short this[int index] { get; }

            public ResultBaseArray(AcqParams ap, int Length)
            {
                this.ap = ap;
            }
        }//ResultBaseArray
    }//nsAPI
}//nsNorriRix
