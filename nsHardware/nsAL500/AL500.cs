/*
 * Adapts the AL1G board class to an AL500. It builds plain HW_1G hardware and rejects any board
 * whose FPGA device ID is neither 0x9058 nor 0x1058. It reports "AL500" as its type and adds a
 * sample-rate divisor check to the base validation.
 */
#region Using Statements
using System.Runtime.Serialization.Formatters.Soap;
using System.Xml.Schema;
using nsNorriRix.nsHardware.nsAL1G;
#endregion
namespace nsNorriRix.nsHardware.nsAL500
{
	/// <summary>
	/// Summary description for AL500.
	/// </summary>
	public class AL500 : nsNorriRix.nsHardware.nsAL1G.AL1G
	{
		public AL500(long BoardNumber) : this (BoardNumber, true)
		{
		}
		
		public AL500(long BoardNumber, bool LoadRBF) : base(BoardNumber, LoadRBF)
		{
		}

		protected override void CreateHardware(long BoardNumber, bool LoadRBF)
		{
			hardware = new nsNorriRix.nsHardware.nsAL1G.HW_1G(BoardNumber, LoadRBF);
			if(hardware.FPGA.DeviceID != 0x9058 && hardware.FPGA.DeviceID != 0x1058)
			{
				throw new exHardware("DeviceID does not match an AL500 or AL5004");
			}
		}

		public override string BoardType
		{
			get
			{
				return "AL500";
			}
		}

		protected override AcqParams_AL1G validate(AcqParams_AL1G ap)
		{
			// The base checks run on a clone of ap, not on ap itself. A divisor below 1, such as
			// 0, then throws exInvalidAcqParam.
			AcqParams_AL1G apNew = base.validate((AcqParams_AL1G) ap.Clone());
			
			if(apNew.SampleRateDivisor<1)
			{
				throw new exInvalidAcqParam("SampleRate is Invalid");
			}
				
			return apNew;
		}


	}
}
