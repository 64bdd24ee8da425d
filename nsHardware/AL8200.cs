/*
 * Parameter classes for the AL8200, built on the AL212 channel and acquisition parameters. The
 * acquisition parameters fill their channel array with AL8200 channel objects and add four trigger
 * and waveform settings, and both classes clone through copy constructors.
 */
using System;
using m=System.Math;
using nsNorriRix.nsHardware.SupportHW;
namespace nsNorriRix.nsHardware
{
    #region Structures and Data Classes

    [Serializable()]
        public class ChanParams_AL8200 : ChanParams_AL212
        {
        public ChanParams_AL8200 () : base ()
            {
            
            }

        public ChanParams_AL8200 (ChanParams_AL8200 c) : base(c)
            {
            }

        public override object Clone ()
                {
                    return new ChanParams_AL8200(this);
                }
    }

        [Serializable()]
        public class AcqParams_AL8200 : AcqParams_AL212
        {
            public ushort InternalTriggerDelay;
            public byte SMCTriggerSkip;
            public bool WaveformRelFSF;
            public bool EncEnOnZero;

        #region Constructors
        /// <summary>
        /// Private and throwing, so instances come only from processing capabilities or by copying.
        /// </summary>
        private AcqParams_AL8200()
            {
            throw new exHardware("Invalid Constructor Call for AcqParams_AL8200");
            }

        public AcqParams_AL8200(IProcessingCaps pc) : base(pc)
            {
            // Replaces the channel array with one new AL8200 channel object for each of
            // NumberChannels.
            ChanParams = new ChanParams_AL8200[NumberChannels];
            for (int Chan = 0; Chan < NumberChannels; Chan++)
                {
                ChanParams[Chan] = new ChanParams_AL8200();
                }
            }
        
        public AcqParams_AL8200(AcqParams_AL8200 ap) : base(ap)
            {
            // Inherited state is left to the base copy constructor; the body copies only the four
            // fields declared here.
            InternalTriggerDelay = ap.InternalTriggerDelay;
            SMCTriggerSkip = ap.SMCTriggerSkip;
            WaveformRelFSF = ap.WaveformRelFSF;
            EncEnOnZero = ap.EncEnOnZero;
            }
        #endregion
        public override object Clone()
            {
            return new AcqParams_AL8200(this);
            }
        }
        #endregion
    }
