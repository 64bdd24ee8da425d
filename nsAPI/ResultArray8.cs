/*
 * Wraps 8-bit signed waveforms in the ResultBaseArray shape and groups one per channel.
 * Result8Array keeps its typed sbyte array and points the base Waveform field at the same array on
 * every assignment. Samples read back through the indexer are scaled to 16 bits.
 */
using System;

namespace nsNorriRix
{
    namespace nsAPI
    {
        //Array Results
        public class Result8Array : ResultBaseArray
        {
            protected sbyte[] _Waveform8;

            public Result8Array(AcqParams ap, int Length)
                : base(ap, Length)
            {
                _Waveform8 = new sbyte[Length];
                Waveform = _Waveform8;
            }
            public override void SetWaveform(Array wf)
            {
                // The cast throws InvalidCastException unless wf is an sbyte[].
                _Waveform8 = (sbyte[])wf;
                Waveform = _Waveform8;
            }

            public sbyte[] Waveform8
            {
                get { return _Waveform8; }
                set
                {
                    _Waveform8 = value; Waveform = _Waveform8;
                }
            }
            public override short this[int index]
            {
                // Shifts each sample into the high byte so values match 16-bit results: -128 gives
                // -32768, and 127 gives 32512.
                get { return (short)(_Waveform8[index] << 8); }
            }
        }//Result8Array

        public class Result8ArrayMultiChannel
        {

            public Result8Array[] Channel;

            public Result8ArrayMultiChannel(int NumberChannels, AcqParams ap, int Length)
            {
                Channel = new Result8Array[NumberChannels];
                for (int ch = 0; ch < NumberChannels; ch++)
                {
                    Channel[ch] = new Result8Array(ap, Length);
                }//ch
            }//ctor
        }//Result8ArrayMultiChannel
    }//nsAPI
}//nsNorriRix
