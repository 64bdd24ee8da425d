/*
 * Exposes a COM-visible AL82G API object that swaps its hardware board object to match the
 * requested channel count, then passes control to the shared AL8XG logic. An existing board object
 * is kept when it already matches; the base method runs only after the swap.
 */
using System;
using System.Runtime.InteropServices;
using nsNorriRix.nsHardware;
using nsNorriRix.nsHardware.nsAL8XG;

namespace nsNorriRix.nsAPI
{
    [Guid("6AE328C0-7394-4164-0082-D4DFEB93F197")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class  AL82G:AL8XG 
    {
        /// <summary>
        /// Defaults to board number 0 with two channels.
        /// </summary>
        public AL82G()
            : this(0,2)
        {
        }

        public AL82G(int boardnumber,int NumChannels)
            : base(boardnumber, NumChannels)
        {
            
        }

        public override void  SetNumChannels(int numChannels, bool LoadRBF)
        {
            switch (numChannels)
            {
                case 2:
                    // A current AL82G_1C board is also replaced, so going from one channel back to
                    // two always builds a new two-channel object.
                    if (!(board is nsHardware.nsAL8XG.AL82G) || board is nsHardware.nsAL8XG.AL82G_1C)
                        board = new nsHardware.nsAL8XG.AL82G(BoardNumber, LoadRBF);
                    break;
                case 1:
                    if (!(board is nsHardware.nsAL8XG.AL82G_1C))
                        board = new nsHardware.nsAL8XG.AL82G_1C(BoardNumber, LoadRBF);
                    break;
                default:
                    throw new exAPI("Invalid number of Channels");
            }
            base.SetNumChannels(numChannels, LoadRBF);
        }
    }
}
