/*
 * Defines the per-channel result with a waveform and a tree of gate results, plus 16-bit and 8-bit
 * concrete forms. Most public accessors look up a node by name in GateResultTree and throw when
 * the returned node's Name differs from the one requested, then return a flag, amplitude or time.
 * Time accessors pass the node's raw sample index through CalcTime to express it relative to the
 * acquisition, waveform, gate or parent gate. The _Time variants turn those samples into
 * microseconds using ap.SampleRate. These conversions read sample rate, start times and channel
 * input ranges from ap.
 */
using System;
using System.Runtime.InteropServices;

namespace nsNorriRix
{
    namespace nsAPI
    {
        /// <summary>
        /// AutoDual exposes the class to COM through a generated dual interface; subclasses supply
        /// the typed waveform storage and the sample indexer.
        /// </summary>
        [ClassInterface(ClassInterfaceType.AutoDual)]
        public abstract class ResultBase
        {
            public enum eTimeReference { Absolute = 0, FromWFStart, FromGateReference, FromGateStart }

            public AcqParams ap;
            public int Status;
            /// <summary>
            /// EncoderValue, HighTime and LowTime start at int.MinValue instead of 0 until
            /// something assigns them.
            /// </summary>
            public int EncoderValue = int.MinValue;
            public int HighTime = int.MinValue;
            public int LowTime = int.MinValue;
            public GateResultNode GateResultTree = null;
            public Array Waveform;
            public abstract void SetWaveform(Array wf);
            public abstract short this[int index] { get; }
            public ResultBase(AcqParams ap, int Length)
            {
                this.ap = ap;
                // The root is created here, so lookups on a freshly built result start from an
                // empty root node rather than null.
                GateResultTree = new GateResultNode();
            }

            /// <summary>
            /// Returns the gate's start sample converted by CalcTime to the chosen reference, so
            /// FromGateStart always yields 0 here.
            /// </summary>
            public int Start_Samples(string gateName, eTimeReference tref)
            {
                GateResultNode grn = GateResultTree.Gate(gateName);
                // A node whose Name differs from gateName counts as not found; most accessors
                // below repeat this check.
                if (grn.Name != gateName) throw new System.Exception(gateName + " Result Not Found");
                int RawTime = grn.Start;
                return CalcTime(RawTime, grn, tref);
            }
            public int Length_Samples(string gateName)
            {
                GateResultNode grn = GateResultTree.Gate(gateName);
                if (grn.Name != gateName) throw new System.Exception(gateName + " Result Not Found");
                return grn.Length;
            }

            public int Threshold16(string gateName)
            {
                GateResultNode grn = GateResultTree.Gate(gateName);
                if (grn.Name != gateName) throw new System.Exception(gateName + " Result Not Found");
                return grn.Threshold;
            }
            /// <summary>
            /// The arithmetic shift keeps the sign and drops the low byte: 0x7F00 gives 127, and
            /// -256 gives -1.
            /// </summary>
            public int Threshold8(string gateName)
            {
                GateResultNode grn = GateResultTree.Gate(gateName);
                if (grn.Name != gateName) throw new System.Exception(gateName + " Result Not Found");
                int val = grn.Threshold >> 8;
                return val;
            }

            public bool PPF(string gateName)
            {
                GateResultNode grn = GateResultTree.Gate(gateName);
                if (grn.Name != gateName) throw new System.Exception(gateName + " Result Not Found");
                return grn.PPF;
            }
            /// <summary>
            /// PP_Int and PP_Short return the raw 16-bit amplitude unchanged; only PP_Byte and
            /// PP_Volts rescale it.
            /// </summary>
            public int PP_Int(string gateName)
            {
                GateResultNode grn = GateResultTree.Gate(gateName);
                if (grn.Name != gateName) throw new System.Exception(gateName + " Result Not Found");
                int val = grn.PPA;
                return val;
            }
            public SByte PP_Byte(string gateName)
            {
                GateResultNode grn = GateResultTree.Gate(gateName);
                if (grn.Name != gateName) throw new System.Exception(gateName + " Result Not Found");
                // Takes the high byte of the 16-bit amplitude: a PPA of 32767 gives 127, and
                // -32768 gives -128.
                SByte val = (SByte)(grn.PPA >> 8);
                return val;
            }
            public short PP_Short(string gateName)
            {
                GateResultNode grn = GateResultTree.Gate(gateName);
                if (grn.Name != gateName) throw new System.Exception(gateName + " Result Not Found");
                short val = grn.PPA;
                return val;
            }
            public Voltage PP_Volts(string gateName)
            {
                GateResultNode grn = GateResultTree.Gate(gateName);
                if (grn.Name != gateName) throw new System.Exception(gateName + " Result Not Found");
                // Scales the raw amplitude by the channel's input range over 65535, using the
                // node's Channel to pick the range: a PPA of 16384 with a 2 V range gives about
                // 0.5 V.
                double val = ((double)grn.PPA * ap.ChanParams[grn.Channel].InputRange.V / 65535.0);
                return new Voltage(val);
            }
            /// <summary>
            /// TPP_Samples, TRE_Samples, TNP_Samples and TFE_Samples differ only in which raw field
            /// they pass to CalcTime.
            /// </summary>
            public int TPP_Samples(string gateName, eTimeReference tref)
            {
                GateResultNode grn = GateResultTree.Gate(gateName);
                if (grn.Name != gateName) throw new System.Exception(gateName + " Result Not Found");
                int RawTime = grn.TPP;
                return CalcTime(RawTime, grn, tref);
            }
            public Time TPP_Time(string gateName, eTimeReference tref)
            {
                // Samples divided by MHz give microseconds, matching Time's double constructor:
                // 500 samples at 250 MHz gives 2 us.
                return new Time((double)TPP_Samples(gateName, tref) / ap.SampleRate.MHz);
            }
            public bool REF(string gateName)
            {
                GateResultNode grn = GateResultTree.Gate(gateName);
                if (grn.Name != gateName) throw new System.Exception(gateName + " Result Not Found");
                return grn.REF;
            }
            public int TRE_Samples(string gateName, eTimeReference tref)
            {
                GateResultNode grn = GateResultTree.Gate(gateName);
                if (grn.Name != gateName) throw new System.Exception(gateName + " Result Not Found");
                int RawTime = grn.TRE;
                return CalcTime(RawTime, grn, tref);
            }
            public Time TRE_Time(string gateName, eTimeReference tref)
            {
                return new Time((double)TRE_Samples(gateName, tref) / ap.SampleRate.MHz);
            }

            public bool NPF(string gateName)
            {
                GateResultNode grn = GateResultTree.Gate(gateName);
                if (grn.Name != gateName) throw new System.Exception(gateName + " Result Not Found");
                return grn.NPF;
            }
            public int NP_Int(string gateName)
            {
                GateResultNode grn = GateResultTree.Gate(gateName);
                if (grn.Name != gateName) throw new System.Exception(gateName + " Result Not Found");
                int val = grn.NPA;
                return val;
            }
            public SByte NP_Byte(string gateName)
            {
                GateResultNode grn = GateResultTree.Gate(gateName);
                if (grn.Name != gateName) throw new System.Exception(gateName + " Result Not Found");
                // Applies the same high-byte scaling as PP_Byte, here to NPA.
                SByte val = (SByte)(grn.NPA >> 8);
                return val;
            }
            public short NP_Short(string gateName)
            {
                GateResultNode grn = GateResultTree.Gate(gateName);
                if (grn.Name != gateName) throw new System.Exception(gateName + " Result Not Found");
                short val = grn.NPA;
                return val;
            }
            public Voltage NP_Volts(string gateName)
            {
                GateResultNode grn = GateResultTree.Gate(gateName);
                if (grn.Name != gateName) throw new System.Exception(gateName + " Result Not Found");
                // Uses the same scaling as PP_Volts; a negative NPA gives a negative voltage.
                double val = ((double)grn.NPA * ap.ChanParams[grn.Channel].InputRange.V / 65535.0);
                return new Voltage(val);
            }
            public int TNP_Samples(string gateName, eTimeReference tref)
            {
                GateResultNode grn = GateResultTree.Gate(gateName);
                if (grn.Name != gateName) throw new System.Exception(gateName + " Result Not Found");
                int RawTime = grn.TNP;
                return CalcTime(RawTime, grn, tref);
            }
            public Time TNP_Time(string gateName, eTimeReference tref)
            {
                return new Time((double)TNP_Samples(gateName, tref) / ap.SampleRate.MHz);
            }
            public bool FEF(string gateName)
            {
                GateResultNode grn = GateResultTree.Gate(gateName);
                if (grn.Name != gateName) throw new System.Exception(gateName + " Result Not Found");
                return grn.FEF;
            }
            public int TFE_Samples(string gateName, eTimeReference tref)
            {
                GateResultNode grn = GateResultTree.Gate(gateName);
                if (grn.Name != gateName) throw new System.Exception(gateName + " Result Not Found");
                int RawTime = grn.TFE;
                return CalcTime(RawTime, grn, tref);
            }
            public Time TFE_Time(string gateName, eTimeReference tref)
            {
                return new Time((double)TFE_Samples(gateName, tref) / ap.SampleRate.MHz);
            }
            /// <summary>
            /// Checks the parent gate named by GateResultTree.Parent. A parent named ABS always
            /// counts as valid; otherwise the parent must have its REF or FEF flag set.
            /// </summary>
            public bool ParentCrossingValid(string gateName)
            {
                GateResultNode grn = GateResultTree.Gate(GateResultTree.Parent(gateName));
                if (grn.Name == "ABS") return true;
                return (grn.REF | grn.FEF);
            }

            /// <summary>
            /// Converts a raw sample index into samples relative to tref. Any exception inside,
            /// including one from a parent gate lookup, is replaced by a plain "Result Not Found"
            /// exception.
            /// </summary>
            private int CalcTime(int rawtime, GateResultNode grn, eTimeReference tref)
            {
                // Acquisition start in samples, truncated toward zero: an AcqStart of 10 us at 100
                // MHz gives 1000.
                int AcqSampStart = (int)(ap.AcqStart.us * ap.SampleRate.MHz);
                // Offset in samples from the acquisition start to the waveform start, both counted
                // in samples; this is subtracted in the FromWFStart case.
                int WFOffset = (int)(ap.WaveformStart.us * ap.SampleRate.MHz) - AcqSampStart;
                int Result;
                try
                {
                    switch (tref)
                    {
                        case eTimeReference.Absolute:
                            // Adds the acquisition offset, so raw 250 with the example above
                            // becomes 1250.
                            Result = rawtime + AcqSampStart;
                            break;
                        case eTimeReference.FromGateStart:
                            int s = (rawtime - grn.Start);
                            // Negative offsets are clamped to 0: raw 90 with Start 100 gives 0,
                            // and raw 130 gives 30.
                            if (s < 0) s = 0;
                            Result = s;
                            break;
                        case eTimeReference.FromGateReference:
                            string gname = GateResultTree.Parent(grn.Name);
                            if (gname == "ABS")	// parent is hardware gate which has same start time
                            {
                                int st = (rawtime - grn.Start);
                                if (st < 0) st = 0;
                                Result = st;
                            }
                            else
                            {
                                GateResultNode rgr = GateResultTree.Gate(gname);
                                // Otherwise the time is taken relative to the sum of the parent
                                // node's TRE and TFE: raw 400 with parent TRE 150 and TFE 0 gives
                                // 250. No clamp applies here, so results can be negative.
                                Result = rawtime - rgr.TRE - rgr.TFE;
                            }
                            break;
                        case eTimeReference.FromWFStart:
                            // With a WFOffset of 200 (WaveformStart 12 us, AcqStart 10 us, 100
                            // MHz), raw 250 gives 50.
                            Result = rawtime - WFOffset;
                            break;
                        default:
                            // Only an integer cast to eTimeReference outside 0 to 3 lands here.
                            throw new Exception("Result Not Found");
                    }
                    return Result;
                }
                catch
                {
                    throw new System.Exception("Result Not Found");
                }
            }//method
        }//ResultBase

        /// <summary>
        /// Keeps 16-bit samples in _Waveform16 and points the base Waveform at the same array
        /// whenever it is replaced, so both views stay in step.
        /// </summary>
        [ClassInterface(ClassInterfaceType.AutoDual)]
        public class Result16 : ResultBase
        {
            protected short[] _Waveform16;

            public Result16(AcqParams ap, int Length)
                : base(ap, Length)
            {
                _Waveform16 = new short[Length];
                Waveform = _Waveform16;
            }
            public override void SetWaveform(Array wf)
            {
                // The cast throws InvalidCastException unless wf is a short[].
                _Waveform16 = (short[])wf;
                Waveform = _Waveform16;
            }

            public short[] Waveform16
            {
                get { return _Waveform16; }
                set { _Waveform16 = value; Waveform = _Waveform16; }
            }
            public override short this[int index]
            {
                // Returns samples unscaled, on the same 16-bit scale that Result8 reaches by
                // shifting.
                get { return _Waveform16[index]; }
            }
        }//Result16

        /// <summary>
        /// 8-bit counterpart of Result16, with the same array-sharing rule.
        /// </summary>
        [ClassInterface(ClassInterfaceType.AutoDual)]
        public class Result8 : ResultBase
        {
            protected SByte[] _Waveform8;

            public Result8(AcqParams ap, int Length)
                : base(ap, Length)
            {
                _Waveform8 = new SByte[Length];
                Waveform = _Waveform8;
            }
            public override void SetWaveform(Array wf)
            {
                _Waveform8 = (sbyte[])wf;
                Waveform = _Waveform8;
            }

            public SByte[] Waveform8
            {
                get { return _Waveform8; }
                set
                {
                    _Waveform8 = value; Waveform = _Waveform8;
                }
            }
            public override short this[int index]
            {
                // Moves each 8-bit sample into the high byte so callers see the same scale as
                // Result16: 64 becomes 16384.
                get { return (short)(_Waveform8[index] << 8); }
            }
        }//Result8
    }//nsAPI
}//nsNorriRix
