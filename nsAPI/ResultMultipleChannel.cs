/*
 * Builds per-channel containers of Result8 or Result16 objects, each allocated with the same
 * acquisition parameters and waveform length. The AutoDual attribute exposes each class to COM
 * clients through a generated dual class interface.
 */
using System.Runtime.InteropServices;

namespace nsNorriRix
{
    namespace nsAPI
    {
        [ClassInterface(ClassInterfaceType.AutoDual)]
        public class Result8MultiChannel
        {

            public Result8[] Channel;

            public Result8MultiChannel(int NumberChannels, AcqParams ap, int Length)
            {
                // A NumberChannels of 0 gives an empty Channel array; a negative count makes the
                // array allocation throw.
                Channel = new Result8[NumberChannels];
                for (int ch = 0; ch < NumberChannels; ch++)
                {
                    Channel[ch] = new Result8(ap, Length);
                }//ch
            }//ctor
        }//Result8MultiChannel

        [ClassInterface(ClassInterfaceType.AutoDual)]
        public class Result16MultiChannel
        {
            public Result16[] Channel;
            public Result16MultiChannel(int NumberChannels, AcqParams ap, int Length)
            {
                Channel = new Result16[NumberChannels];
                for (int ch = 0; ch < NumberChannels; ch++)
                {
                    Channel[ch] = new Result16(ap, Length);
                }//ch
            }//ctor
        }//Result16MultiChannel
    }//nsAPI
}//nsNorriRix
