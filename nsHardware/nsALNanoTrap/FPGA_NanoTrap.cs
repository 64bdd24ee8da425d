using System;
using System.Reflection;
using System.IO;

namespace nsNorriRix
{
	namespace nsHardware
	{
		namespace nsALNanoTrap
		{
			public class FPGA_NanoTrap : nsNorriRix.nsHardware.nsAL1G.FPGA_1G
			{
				// Controls
				protected SupportHW.TRegister _INTERVALLEN;				
				protected SupportHW.TRegister _HIINTERVALLEN;

				// Controls
				public uint INTERVALLEN
				{
					get { return _INTERVALLEN.Get(); }
					set { _INTERVALLEN.Set(value); }
				}
				public uint HIINTERVALLEN
				{
					get { return _HIINTERVALLEN.Get(); }
					set { _HIINTERVALLEN.Set(value); }
				}

				public FPGA_NanoTrap(long BoardNumber) : this(BoardNumber, true) { }

				public FPGA_NanoTrap(long BoardNumber, bool LoadRBF) : base (BoardNumber, LoadRBF)  {}

				protected override void SetupRegisters()
				{
					base.SetupRegisters();																												  
					// The interval is split across two registers: a 32-bit low part at 132 and a
					// high byte at 136.
					_INTERVALLEN = new SupportHW.TRegLong(P, 132);
					_HIINTERVALLEN = new SupportHW.TRegByte(P, 136);

					// Adjust for firmware 6dot
					_SWTRIG = new SupportHW.TRegByte(P, 131);//0x83
				}

				/// <summary>
				/// Uses the embedded firmware image unless ALNanoTrap_RBFFileName is set in the
				/// config. A configured name is read from RBFPath, or from the current directory
				/// when RBFPath is empty. Every failure is rethrown as exRBFFile.
				/// </summary>
				protected override byte[] GetRBFArray()
				{
					byte [] RBF_bin;
					try
					{		//We need to find and read the RBF file the App specified, or the embedded one
							// normally the embedded one is used.
						ReadConfig rc = new ReadConfig();
						
						string FN = rc["ALNanoTrap_RBFFileName"];
						if (FN == "")
						{	//Normal case, returns the RBF file embedded in the DLL
							Assembly My_Assembly = Assembly.GetExecutingAssembly();
							// A missing resource returns a null stream, which lands in the catch
							// block and is rethrown as exRBFFile.
							Stream strm = My_Assembly.GetManifestResourceStream("nsNorriRix.nsHardware.z_al_81gs_400_nanotrap_6_0_1.rbf");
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
				{	// AL81G is 0x10A8, AL81G4 is 0x90A8
					if((DeviceID != 0x10A8) && (DeviceID != 0x90A8))
						throw new exHardware("DeviceID does not match an AL81G or AL81G4");
				}
			}
		}
	}
}
