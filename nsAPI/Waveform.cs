/*
 * Holds one waveform of either 8-bit or 16-bit samples together with its acquisition parameters.
 * The constructor overload decides which array is used and records the choice in dataType. Length
 * and the indexer branch on dataType, so callers can read either kind as short values without
 * knowing the storage.
 */
using System;

namespace nsNorriRix
{
    namespace nsAPI
    {
        public class PDWaveForm
        {
            enum eDataType : int
            {
                Byte = 0,
                Short
            }

            eDataType dataType;
            sbyte[] _wfDataByte;
            short[] _wfDataShort;

            public PDWFParam wfParams;

            public sbyte[] wfDataByte
            {
                get { return _wfDataByte; }
            }

            public short[] wfDataShort
            {
                get { return _wfDataShort; }
            }

            public int Length
            {
                get
                {
                    if (dataType == eDataType.Byte) return _wfDataByte.Length;
                    if (dataType == eDataType.Short) return _wfDataShort.Length;
                    return 0;
                }
            }
            public short this[int index]
            {
                get
                {
                    // Byte samples are widened unchanged, not shifted: a stored -5 reads as -5,
                    // unlike in the Result8 indexers.
                    if (dataType == eDataType.Byte) return _wfDataByte[index];
                    if (dataType == eDataType.Short) return _wfDataShort[index];
                    return 0;
                }
            }
            public PDWaveForm(sbyte[] data, PDWFParam param)
            {
                _wfDataByte = data;
                wfParams = param;
                dataType = eDataType.Byte;
            }
            public PDWaveForm(short[] data, PDWFParam param)
            {
                _wfDataShort = data;
                wfParams = param;
                dataType = eDataType.Short;
            }
        }//PDWaveForm

        /// <summary>
        /// Parameters describing a waveform: sample rate, input voltage range, waveform and
        /// acquisition start times, and sample bit depth.
        /// </summary>
        public class PDWFParam
        {
            public Frequency sampRate;
            public Voltage inputRange;
            public Time WFStart;
            public Time AcqStart;
            /// <summary>
            /// The constructor always overwrites this default of 8 with its bits argument.
            /// </summary>
            public int dataBits = 8;

            public PDWFParam(Frequency samp_rate, Voltage input_range, Time start, Time acqStart, int bits)
            {
                sampRate = samp_rate;
                inputRange = input_range;
                WFStart = start;
                AcqStart = acqStart;
                dataBits = bits;
            }//ctor
        }//PDWFParams
    }
}
