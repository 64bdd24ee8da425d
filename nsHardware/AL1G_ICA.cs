/*
 * Holds the acquisition setup for gated peak detection. Gates carry an offset, length, threshold
 * and channel and are grouped into peak detectors, which form a processing setup together with
 * followers. Clone goes through a copy constructor that builds new arrays and new element objects
 * instead of sharing the source's. The RTG subclasses add one relative threshold gate, held in a
 * separate peak detector, which RTG_ProcessingSetup adds to its gate counts. AcqParams_AL81G_RTG
 * points the inherited Processing field at its RTG object, so code reading either field sees one
 * instance.
 */
using System;
using nsNorriRix.nsHardware.SupportHW;


namespace nsNorriRix.nsHardware
{
    #region AL1G Acquisition Support Classes
    [Serializable()]
    public class GateSetup : ICloneable
    {
        public int Offset;
        public int Length;
        public short Threshold;
        public byte Channel;
        public bool Absmode;
        public bool Enable;
        //   ParentGate only used by Custom Sampled Analysis
        public string GateName;
        public string ParentGateName;


        #region Constructors
        public GateSetup()
        {
            Offset = 0;
            Length = 0;
            Threshold = 0;
            Channel = 0;
            Absmode = false;
            Enable = false;
            GateName = "NUL";
            ParentGateName = "NUL";
        }
        /// <summary>
        /// Copies each field one for one; the two names are strings and are shared as they are.
        /// </summary>
        public GateSetup(GateSetup g)
        {
            Offset = g.Offset;
            Length = g.Length;
            Threshold = g.Threshold;
            Channel = g.Channel;
            Absmode = g.Absmode;
            Enable = g.Enable;
            GateName = g.GateName;
            ParentGateName = g.ParentGateName;
        }
        #endregion

        #region Methods

        public virtual object Clone()
        {
            return new GateSetup(this);
        }

        #endregion
    }

    /// <summary>
    /// Adds rise and fall thresholds, which AL81G_RTG scales into the FPGA's RISETHRES and
    /// FALLTHRES table when the gate is enabled.
    /// </summary>
    public class RTG_GateSetup : GateSetup
    {
        public double Rise_Threshold;     //1mV res   
        public double Fall_Threshold;     //1mV res

        #region Constructors
        
        /// <summary>
        /// The implicit base() call runs first, so the GateSetup defaults apply before the two
        /// thresholds are zeroed.
        /// </summary>
        public RTG_GateSetup()
        {
            Rise_Threshold = 0;
            Fall_Threshold = 0;
        }
        public RTG_GateSetup(RTG_GateSetup g) : base(g)
        {
            Rise_Threshold = g.Rise_Threshold;
            Fall_Threshold = g.Fall_Threshold;
        }

        #endregion

        #region Methods
        public override object Clone()
        {
            return new RTG_GateSetup(this);
        }
        #endregion

    }

    [Serializable()]
    public class PeakDetectorSetup : ICloneable
    {
        public eReference Reference;
        public GateSetup[] Gates;
       /// <summary>
       /// NumberOfEnabledGates does not compute this and the copy constructor does not copy it, so
       /// a clone starts at zero; cachedNumberOfGatesOnChannel sums it.
       /// </summary>
       public int cachedNumberOfEnabledGates;


        #region Constructors
        public PeakDetectorSetup()
        {
            Reference = eReference.Absolute;
            Gates = new GateSetup[0];
        }
        /// <summary>
        /// Slots start null, and the counters here and in ProcessingSetup skip null slots, so an
        /// unfilled detector counts zero gates.
        /// </summary>
        public PeakDetectorSetup(int NumGates)
        {
            Reference = eReference.Absolute;
            Gates = new GateSetup[NumGates];   //These are empty Gates
        }
        public PeakDetectorSetup(PeakDetectorSetup p)
        {
            Reference = p.Reference;
            // A null source slot stays null, so the copy keeps the same length and slot positions.
            Gates = new GateSetup[p.Gates.Length];
            for (int i = 0; i < p.Gates.Length; i++)
            {
                if (p.Gates[i] != null)
                {
                    Gates[i] = new GateSetup(p.Gates[i]);
                }
                else
                {
                    Gates[i] = null;
                }
            }
        }

        #endregion
        /// <summary>
        /// Counts from the front, skipping null slots and stopping at the first gate whose Enable
        /// is false. Enable flags true, true, false, true give 2, so an enabled gate after a
        /// disabled one is not counted.
        /// </summary>
        public int NumberOfEnabledGates
        {
            get 
            {
                int ng = 0;
                for (int i = 0; i < Gates.Length; i++)
                {
                    if (Gates[i]!=null)
                    {
                        if (!Gates[i].Enable) break;
                        ng++;
                    }
                }
                return ng;
            }
        }
        /// <summary>
        /// Sums Offset + Length over the first NumberOfEnabledGates slots. Gates (Offset 10, Length
        /// 20) and (Offset 5, Length 30) give 30 + 35 = 65.
        /// </summary>
        public int EndingOffset
        {
            get
            {
                int ng = NumberOfEnabledGates;
                int eo = 0;
                for (int i = 0; i < ng;i++ )
                {
                    eo += Gates[i].Offset + Gates[i].Length;
                }
                return eo;
            }
        }


        #region Methods

        public virtual object Clone()
        {
            return new PeakDetectorSetup(this);
        }

        #endregion
    }
    /// <summary>
    /// A peak detector that holds one relative threshold gate outside the Gates array; through the
    /// default base constructor its Gates array is empty.
    /// </summary>
    public class RTG_PeakDetectorSetup : PeakDetectorSetup
    {
        public RTG_GateSetup RelThresholdGate;
        #region Constructors
        public RTG_PeakDetectorSetup() : base()
        {
            RelThresholdGate = new RTG_GateSetup();
        }
        public RTG_PeakDetectorSetup(RTG_PeakDetectorSetup p) : base(p)
        {
            RelThresholdGate = new RTG_GateSetup(p.RelThresholdGate);
        }
        #endregion
        #region Methods
        public override object Clone()
        {
            return new RTG_PeakDetectorSetup(this);
        }
        #endregion

    }

    [Serializable()]
    public class ProcessingSetup : ICloneable
    {
        public FollowerSetup[] Followers;
        public PeakDetectorSetup[] PeakDetectors;
        /// <summary>
        /// Subtracted from gate starts when results are parsed, as in AL81G_RTG.ParseReturnData.
        /// </summary>
        public Int16 NegativeOffsetDelay;
        public bool Enable;

        #region Constructors
        public ProcessingSetup()
        {
            Followers = new FollowerSetup[0];
            PeakDetectors = new PeakDetectorSetup[0];
            NegativeOffsetDelay = 0;
            Enable = false;
        }
        /// <summary>
        /// Creates every follower and every peak detector object, but each detector's gates stay
        /// null until they are filled.
        /// </summary>
        public ProcessingSetup(int NumFollowers, int NumPeakDetectors, int NumGates)
        {
            Followers = new FollowerSetup[NumFollowers];
            for (int F = 0; F < NumFollowers; F++)
            {
                Followers[F] = new FollowerSetup();
            }
            PeakDetectors = new PeakDetectorSetup[NumPeakDetectors];
            for (int P = 0; P < NumPeakDetectors; P++)
            {
                PeakDetectors[P] = new PeakDetectorSetup(NumGates);
            }
            NegativeOffsetDelay = 0;
            Enable = false;
        }
        public ProcessingSetup(ProcessingSetup s)
        {
            Followers = new FollowerSetup[s.Followers.Length];
            for (int i = 0; i < s.Followers.Length; i++)
                Followers[i] = new FollowerSetup(s.Followers[i]);
            PeakDetectors = new PeakDetectorSetup[s.PeakDetectors.Length];
            for (int i = 0; i < s.PeakDetectors.Length; i++)
                PeakDetectors[i] = new PeakDetectorSetup(s.PeakDetectors[i]);
            NegativeOffsetDelay = s.NegativeOffsetDelay;
            Enable = s.Enable;
        }
        #endregion

        #region Methods

        /// <summary>
        /// Sums the enabled gates of each detector, counted from the front. As in
        /// NumberOfEnabledGates, the inner loop stops at a detector's first disabled gate and moves
        /// on to the next detector.
        /// </summary>
        public virtual int NumberOfTotalGates
        {
            get
            {
                int ng = 0;
                for (int i = 0; i < PeakDetectors.Length; i++)
                {
                    for (int j = 0; j < PeakDetectors[i].Gates.Length; j++)
                    {
                        if (PeakDetectors[i].Gates[j] != null)
                        {
                            if (!PeakDetectors[i].Gates[j].Enable) break;
                            ng++;
                        }
                    }
                }
                return ng;
            }
        }
        /// <summary>
        /// Unlike NumberOfTotalGates, this checks every slot, so an enabled gate after a disabled
        /// one still counts when its Channel matches.
        /// </summary>
        public virtual int NumberOfGatesOnChannel(int Channel)
        {
            int ng = 0;
            for (int i = 0; i < PeakDetectors.Length; i++)
            {
                for (int j = 0; j < PeakDetectors[i].Gates.Length; j++)
                {
                    if (PeakDetectors[i].Gates[j] != null && PeakDetectors[i].Gates[j].Enable && PeakDetectors[i].Gates[j].Channel == Channel)
                    {
                        ng++;
                    }
                }
            }
            return ng;

        }


        /// <summary>
        /// Takes no channel and sums each detector's cachedNumberOfEnabledGates, so the result is
        /// only as current as those fields.
        /// </summary>
        public virtual int cachedNumberOfGatesOnChannel()
        {
            int ng = 0;
            for (int i = 0; i < PeakDetectors.Length; i++)
            {
                ng += PeakDetectors[i].cachedNumberOfEnabledGates;
            }
            return ng;
        }

        /// <summary>
        /// Where a peak detector's first gate starts when it follows follower f (0..3): the
        /// follower's crossing when found, otherwise its programmed offset, which for a second
        /// follower (f odd) with Reference 0 adds to where the follower before it starts.
        /// </summary>
        /// <param name="f">The follower slot, 0..3</param>
        /// <param name="found">The parsed follower results of the trigger</param>
        public int FollowerStart(int f, HWFollowerResult[] found)
        {
            if (found[f].Found)
                return found[f].TOF;
            // With follower 0 not found at Offset 100 and follower 1 not found at Offset 50 under
            // Reference 0, f = 1 gives 100 + 50 = 150. The recursion goes at most one level, since
            // f - 1 is even.
            if ((f % 2) == 1 && Followers[f].Reference == 0)
                return FollowerStart(f - 1, found) + Followers[f].Offset;
            return Followers[f].Offset;
        }

        public virtual object Clone()
        {
            return new ProcessingSetup(this);
        }

        #endregion
    }

    /// <summary>
    /// Keeps the relative threshold detector apart from the regular PeakDetectors array, so the
    /// base counts miss it and the overrides below add it.
    /// </summary>
    public class RTG_ProcessingSetup : ProcessingSetup
    {
        public RTG_PeakDetectorSetup RTG_PeakDetector;
        #region Constructors
        public RTG_ProcessingSetup()
        {
            RTG_PeakDetector = new RTG_PeakDetectorSetup();
        }
        public RTG_ProcessingSetup(int NumFollowers, int NumPeakDetectors, int NumGates) : base (NumFollowers,NumPeakDetectors,NumGates)
        {
            RTG_PeakDetector = new RTG_PeakDetectorSetup();
        }
        public RTG_ProcessingSetup(RTG_ProcessingSetup s)
            : base(s)
        {
            RTG_PeakDetector = new RTG_PeakDetectorSetup(s.RTG_PeakDetector);
        }

        #endregion

        #region Methods
        /// <summary>
        /// Adds one when the relative threshold gate is enabled; AL81G_RTG.ParseReturnData writes
        /// that gate's result into the last gate result slot.
        /// </summary>
        public override int NumberOfTotalGates
        {
            get
            {
                int ng = base.NumberOfTotalGates;
                if (RTG_PeakDetector.RelThresholdGate.Enable) ng++;
                return ng;
            }
        }
        /// <summary>
        /// Adds one when the relative threshold gate is enabled, whatever the requested Channel and
        /// whatever the gate's own Channel.
        /// </summary>
        public override int NumberOfGatesOnChannel(int Channel)
        {
            int ng = base.NumberOfGatesOnChannel(Channel);
            if (RTG_PeakDetector.RelThresholdGate.Enable) ng++;
            return ng;
        }


        public override object Clone()
        {
            return new RTG_ProcessingSetup(this);
        }
        #endregion
    }

    public class AcqParams_AL81G_RTG : AcqParams_AL1G
    {
        public RTG_ProcessingSetup RTG_Processing;

        #region Constructors
        public AcqParams_AL81G_RTG()
        {
            // Throws, so parameters can be built only from processing capabilities, which size the
            // followers, detectors and gates, or copied from another instance.
            throw new Exception("Invalid Constructor Call for AcqParams_AL81G_RTG");
        }
        public AcqParams_AL81G_RTG(IProcessingCaps pc) : base(pc)
        {
            RTG_Processing = new RTG_ProcessingSetup(pc.NumFollowers, pc.NumPeakDetectors, pc.NumGatesPerPeakDetector);
            // Points the inherited Processing field at the RTG object, so both fields name one
            // instance and the virtual gate counts include the relative threshold gate.
            Processing = RTG_Processing;
        }
        public AcqParams_AL81G_RTG(AcqParams_AL81G_RTG ap) : base(ap)
        {
            // Copies the source's processing object, so a clone and its original change
            // independently.
            RTG_Processing = new RTG_ProcessingSetup(ap.RTG_Processing);
            // As in the capabilities constructor, Processing names the new RTG copy rather than
            // whatever the base copy produced.
            Processing = RTG_Processing;
        }
        #endregion

        #region Methods
        public override object Clone()
        {
            return new AcqParams_AL81G_RTG(this);
        }
        #endregion
    }
    #endregion

}
