using System;
using System.IO;
using System.Reflection;
using System.Text;

namespace nsNorriRix
{
	namespace nsHardware
	{
		namespace SupportHW
		{
			#region Enums
			/// <summary>
			/// PCI device IDs of the boards. The "new" IDs (0x9xxx) are the cPCI versions.
			/// </summary>
			public enum ePLXDeviceID
			{
				AL4108 = 0x4018,
				AL212 = 0x102C,
				AL8200 = 0x1028,
				AL500 = 0x1058,
				AL1G = 0x10A8,
				AL212new = 0x902C,
				AL8200new = 0x9028,
				AL1Gnew = 0x90A8,
				AL82G = 0x20A7,
				AL8xGX = 0x20F7
			}

			/// <summary>
			/// Subsystem IDs of the boards that share device ID 0x20F7 (0 is the AL83G). The Flip
			/// models add 0x100; the _NS models are 0.5 GHz style boards (bit 12 set).
			/// </summary>
			public enum BoardType8xG
			{
				IQ1GS = 0x1,
				IQ2GS = 0x2,
				AL3G = 0x3,
				AL15G = 0x4,
				AL05G = 0x5,
				IQ1GSFlip = 0x101,
				IQ2GSFlip = 0x102,
				AL3GFlip = 0x103,
				AL15GFlip = 0x104,
				AL05GFlip = 0x105,
				IQ1GSFlip_NS = 0x1001,
				IQ05GSFlip_NS = 0x1002
			}

			/// <summary>
			/// Bits of the FPGA configuration control register FCC (0xFC): CONF_READY is the
			/// configure bit the driver sets (bit 0), STATUS (bit 2) and DONE (bit 3) are set by the
			/// chip. 0x05 means loading, 0x0D loaded.
			/// </summary>
			[Flags]
			public enum eFCC
			{
				CONF_READY = 0x01,
				CONF_STATUS = 0x04,
				CONF_DONE = 0x08
			}
			#endregion

			#region IProcessingCaps
			/// <summary>
			/// The processing resources of a board's FPGA, which size the parameter objects.
			/// </summary>
			public interface IProcessingCaps
			{
				int NumFollowers { get; }
				int NumPeakDetectors { get; }
				int NumSPPeakDetectors { get; }
				int NumGatesPerPeakDetector { get; }
			}
			#endregion

			#region Base_FPGA
			/// <summary>
			/// Base of every FPGA_xxx class: opens the board through the PLX driver, gives the
			/// register window P, the PCI identity, the configuration image and DMA. The subclasses
			/// check the device ID, build their registers and load the image themselves.
			/// </summary>
			public abstract class Base_FPGA
			{
				/// <summary>
				/// The board's local register window behind the PLX bridge.
				/// </summary>
				public ALPLX P;
				private ushort _DeviceID;

				/// <summary>
				/// Opens board BoardNumber through the driver generation that finds boards, as
				/// ALDriver counts them. P and DeviceID are valid when this returns; LoadRBF is
				/// used by the subclass.
				/// </summary>
				protected Base_FPGA(long BoardNumber, bool LoadRBF)
				{
					if (ALPLX_44.GetNumberofBoards() > 0)
						P = new ALPLX_44(BoardNumber);
					else
						P = new ALPLX_35(BoardNumber);
					_DeviceID = P.DeviceID;
				}

				#region PCI identity and board values
				public ushort DeviceID
				{
					get { return _DeviceID; }
				}

				/// <summary>
				/// Kept in the PLX configuration EEPROM, so a new value is seen by the next
				/// enumeration.
				/// </summary>
				public ushort subSystemID
				{
					get { return P.SubSystemID; }
					set { P.SubSystemID = value; }
				}

				public short subVendorID
				{
					get { return P.SubVendorID; }
					set { P.SubVendorID = value; }
				}

				public int OEMNumber
				{
					get { return P.OEMNumber; }
					set { P.OEMNumber = value; }
				}

				/// <summary>
				/// The customer number in its old place, beside the one in the user EEPROM.
				/// </summary>
				public ushort oldCustomerNumber
				{
					get { return P.OldCustomerNumber; }
					set { P.OldCustomerNumber = value; }
				}

				/// <summary>
				/// PCB revision, the PCI revision ID. Values above 250 mean "not programmed".
				/// </summary>
				public int BoardRevision
				{
					get { return P.Revision; }
				}

				public int AssemblyRevision
				{
					get { return P.AssemblyRevision; }
				}
				#endregion

				#region Raw reads and dumps
				public byte ReadByte(int offset)
				{
					return P.Get_byte(offset);
				}

				public uint ReadDWord(int offset)
				{
					return P.Get_uint(offset);
				}

				/// <summary>
				/// Hex dump of the FPGA register window, 16 bytes a line. Used in log and exception
				/// texts; the flag is kept for the callers, which all ask for the whole window.
				/// </summary>
				public string DumpRegs(bool All)
				{
					return Dump("FPGA Registers", 256, delegate(int a) { return P.Get_byte(a); });
				}

				public string PLXDumpRegs()
				{
					return Dump("PLX Registers", 256, delegate(int a) { return P.PLXReadByte(a); });
				}

				public string DumpPciConfig()
				{
					return Dump("PCI Configuration", 64, delegate(int a) { return P.PciConfigByte(a); });
				}

				private delegate byte ByteSource(int address);

				private static string Dump(string title, int length, ByteSource source)
				{
					StringBuilder sb = new StringBuilder(title + "\n");
					for (int a = 0; a < length; a++)
					{
						if (a % 16 == 0)
							sb.AppendFormat("{0:X2}:", a);
						sb.AppendFormat(" {0:X2}", source(a));
						if (a % 16 == 15)
							sb.Append("\n");
					}
					return sb.ToString();
				}
				#endregion

				#region DMA
				/// <summary>
				/// Transfers data.Length bytes from the board's data FIFO in the mode SetDMADesc
				/// set. Throws when the transfer fails; callers turn that into exDMATimeout.
				/// </summary>
				public void DoDMATransfer(byte[] data)
				{
					P.DMATransfer(data, data.Length);
				}

				public void DoDMATransferWithSize(byte[] data, int size)
				{
					P.DMATransfer(data, size);
				}
				#endregion

				#region Configuration image
				/// <summary>
				/// Key in the ALN_Hardware section of AL.NET.config that names an image file for
				/// this device ID.
				/// </summary>
				protected abstract string ConfigTagName(ushort DeviceID);

				/// <summary>
				/// Name of the image embedded in the library for this device ID.
				/// </summary>
				protected abstract string RBFResourceName(ushort DeviceID);

				/// <summary>
				/// The assembly that embeds the configuration images.
				/// </summary>
				protected Assembly GetRBFAssembly
				{
					get { return typeof(Base_FPGA).Assembly; }
				}

				/// <summary>
				/// The image file that AL.NET.config names (in RBFPath, default the current
				/// directory), else the embedded image. Every failure is thrown as exRBFFile.
				/// </summary>
				protected virtual byte[] GetRBFArray()
				{
					byte[] RBFArray;
					try
					{
						ReadConfig configFile = new ReadConfig();
						string rbfFile = configFile[ConfigTagName(DeviceID)];
						if (rbfFile == "")
						{
							Stream Rstr = GetRBFAssembly.GetManifestResourceStream(RBFResourceName(DeviceID));
							RBFArray = new byte[Rstr.Length];
							Rstr.Read(RBFArray, 0, (int)Rstr.Length);
							Rstr.Close();
						}
						else
						{
							string rbfPath = configFile["RBFPath"];
							if (rbfPath == "")
								rbfPath = ".";
							FileInfo rbfinfo = new FileInfo(Path.Combine(rbfPath, rbfFile));
							if (!rbfinfo.Exists)
								throw new exRBFFile(rbfinfo.FullName);
							RBFArray = File.ReadAllBytes(rbfinfo.FullName);
						}
					}
					catch (Exception e)
					{
						throw new exRBFFile("Error Trying to Read RBF file. " + e.ToString());
					}
					return RBFArray;
				}
				#endregion
			}
			#endregion
		}
	}
}
