using System;
using System.Reflection;
using System.IO;

namespace nsNorriRix
{
	namespace nsHardware
	{
		namespace nsALSASA
		{
			public class FPGA_SASA : nsNorriRix.nsHardware.nsAL1G.FPGA_1G
			{
				/// <summary>
				/// A 2-bit field in bits 7:6 of byte register 0xA1, written by read-modify-write so
				/// bits 5:0 are kept.
				/// </summary>
				protected nsNorriRix.nsHardware.SupportHW.TRegister _DATAFMT;//bits 7:6 signal data format

				public byte DATAFMT    //Takes bits 7:6 from the register
				{
					get { return (byte)(_DATAFMT.Get()); }
					set { _DATAFMT.Set(value); }
				}

				public FPGA_SASA(long BoardNumber) : this(BoardNumber, true) { }

				public FPGA_SASA(long BoardNumber, bool LoadRBF) : base (BoardNumber, LoadRBF)  {}

				protected override void SetupRegisters()
				{
					base.SetupRegisters();
					_DATAFMT = new SupportHW.TRegister(P, 0xA1, SupportHW.eREG_SIZE.RBW_BYTE, 0xC0, 6);
				}

				protected override byte[] GetRBFArray()
				{
					byte [] RBF_bin;
					try
					{		//We need to find and read the RBF file the App specified, or the embedded one
							// normally the embedded one is used.
						ReadConfig rc = new ReadConfig();
			
						string FN;
						// DeviceID 0x1058 uses the ALSASA config key; any other accepted ID
						// (0x9058) uses the ALSASA4 key.
						if (DeviceID == 0x1058)
							FN = rc["ALSASA_RBFFileName"];
						else
							FN = rc["ALSASA4_RBFFileName"];
						if (FN == "")
						{	//Normal case, returns the RBF file embedded in the DLL
							Assembly My_Assembly = Assembly.GetExecutingAssembly();
							Stream strm;
							// Both branches load the same embedded image, so the two IDs share
							// firmware unless the config names a file.
							if (DeviceID == 0x1058)
								strm = My_Assembly.GetManifestResourceStream("nsNorriRix.nsHardware.z_al_81GS_sasa_5_2_2e.rbf");
							else
								strm = My_Assembly.GetManifestResourceStream("nsNorriRix.nsHardware.z_al_81GS_sasa_5_2_2e.rbf");

							// Create byte array of proper size
							RBF_bin = new Byte[strm.Length];
							// Read file into array
							strm.Read(RBF_bin, 0, (int) strm.Length);
							// Close stream
							strm.Close();
						}
						else
						{	// in debug there generally is a file specifed, which we use
							string Path = rc["RBFPath"];
							if(Path == "") //then we don't have it, so use the default path
								Path = ".\\";
							
							FileInfo f = new FileInfo(Path+"\\"+FN);
							if(!f.Exists)
							{
								throw new exRBFFile(f.FullName);
							}
							else
							{
								FileStream fs = new FileStream(f.FullName, FileMode.Open,FileAccess.Read );
								RBF_bin = new byte[f.Length];
								fs.Read(RBF_bin, 0, (int)f.Length);
								fs.Close();
							}
						}
					}
					catch (Exception ex)
					{
						throw new exRBFFile("Error Trying to Read RBF file. " + ex.ToString() );
					}
					return RBF_bin;
				}

				protected override void CheckDeviceID()
				{  //ALSASA is 0x1058, ALSASA4 is 0x9058
					// Only IDs 0x1058 and 0x9058 are accepted.
					if((DeviceID != 0x1058) && (DeviceID != 0x9058))
						throw new exHardware("DeviceID does not match an AL500 or AL5004");
				}

			}
		}
	}
}
