/*
 * Builds the ALSASA board on the AL1G base. CreateHardware makes one HW_SASA object and stores it
 * in both the typed field and the base hardware field. ProgramChannelParams writes the data format
 * after the base setup, and validate limits the divisor to 1 to 3.
 */
using nsNorriRix.nsHardware.nsALSASA;
using nsNorriRix.nsHardware;
using nsNorriRix.nsHardware.SupportHW;

namespace nsNorriRix
{
	namespace nsHardware
	{
		namespace nsALSASA
		{
            public class ALSASA : nsNorriRix.nsHardware.nsAL1G.AL1G
			{
				/// <summary>
				/// Refers to the same object as the base hardware field, so SASA-only registers
				/// such as sasa_FPGA can be reached without a cast.
				/// </summary>
				protected HW_SASA sasa_hardware;

                /// <summary>
                /// Loads the RBF by default.
                /// </summary>
                public ALSASA(long BoardNumber) : this(BoardNumber, true) { }

                public ALSASA(long BoardNumber, bool LoadRBF) : base(BoardNumber, LoadRBF) { }

				protected override void CreateHardware(long BoardNumber, bool LoadRBF)
				{
					sasa_hardware = new HW_SASA(BoardNumber, LoadRBF);
                    // Base-class code keeps working through hardware, so both fields must refer to
                    // this one object.
                    hardware = sasa_hardware;
				}

                #region Properties
				public override string BoardType
				{
					get{ return "ALSASA";}
				}
                #endregion

				#region Programming
				protected override void ProgramChannelParams(AcqParams_AL1G ap)
				{	//Registers associated with setup between pulses
					// The base writes its registers first, so DATAFMT is the last channel register
					// written before a pulse.
					base.ProgramChannelParams(ap);
					// The format must fit the 2-bit DATAFMT field (0 to 3), or TRegister.Set
					// throws.
					sasa_hardware.sasa_FPGA.DATAFMT = (byte)((AcqParams_ALSASA)ap).DataFormat;
				}

                protected override AcqParams_AL1G validate(AcqParams_AL1G ap)
                {
                    // The cast assumes the base returns AcqParams_ALSASA; any other type throws
                    // InvalidCastException before the divisor checks run.
                    AcqParams_ALSASA api = (AcqParams_ALSASA)base.validate(ap);
                    // Only divisors 1 to 3 are accepted on this board.
                    if (api.SampleRateDivisor == 0)
                        throw new exInvalidAcqParam("Minimum Sample Rate Divisor is 1");
                    if (api.SampleRateDivisor > 3)
                        throw new exInvalidAcqParam("Maximum Sample Rate Divisor is 3");
                    return api;
                }


				#endregion
			}
		}
	}
}
