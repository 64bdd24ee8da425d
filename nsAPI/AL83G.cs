/*
 * Does the same for the AL83G. SetNumChannels picks the AL83G or AL83G_1C hardware object for two
 * or one channels before calling the base method.
 */
using System;
using System.Runtime.InteropServices;
using nsNorriRix.nsHardware;
using nsNorriRix.nsHardware.nsAL8XG;

namespace nsNorriRix.nsAPI
{
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("6AE328C0-7394-4164-0083-D4DFEB93F197")]
    public class  AL83G : AL8XG 
    {
        /// <summary>
        /// Uses board 0 and two channels.
        /// </summary>
        public AL83G():this(0,2)
        {
        }

        public AL83G(int boardnumber,int NumChannels):base(boardnumber,NumChannels)
        {
            
        }

        public override void SetNumChannels(int numChannels, bool LoadRBF)
        {
            switch (numChannels)
            {
                case 2:
                    if (!(board is nsHardware.nsAL8XG.AL83G) || board is nsHardware.nsAL8XG.AL83G_1C)
                        board = new nsHardware.nsAL8XG.AL83G( this.BoardNumber,LoadRBF);
                    break;
                case 1:
                    if (!(board is nsHardware.nsAL8XG.AL83G_1C))
                        board = new nsHardware.nsAL8XG.AL83G_1C( this.BoardNumber, LoadRBF);
                    break;
                default:
                    // Any count other than 1 or 2 throws exAPI before the base method runs, and
                    // the board is left unchanged.
                    throw new exAPI("Invalid number of Channels");
            }
            base.SetNumChannels(numChannels, LoadRBF);
        }

   }
}
