/*
 * Finds the A/D boards on the PCI bus and builds one descriptor per board, holding its type and
 * serial number. The board count comes from the PLX library probes. Each index is then opened as a
 * PCIBus, and its device ID is mapped to a board type. One device ID needs the subsystem ID as a
 * second key. Entries in boards follow the bus indices, and ALBoard reads boards[0] and opens
 * board 0, so that order matters.
 */
using nsNorriRix.nsHardware.SupportHW;
using eBoardType = nsNorriRix.nsAPI.eBoardType;

namespace nsNorriRix.nsHardware.nsALDriver
{
	/// <summary>
	/// Summary description for ALDriver.
	/// </summary>
	public class ALDriver
	{
		/// <summary>
		/// Has length zero when neither probe finds a board.
		/// </summary>
		public ALBoardDesc[] boards;
		/// <summary>
		/// Counts boards through ALPLX_44 and falls back to ALPLX_35 only when that finds none.
		/// </summary>
		public ALDriver()
		{
			long nb = ALPLX_44.GetNumberofBoards();
			if(nb == 0)
				nb = ALPLX_35.GetNumberofBoards();
			
			boards = new ALBoardDesc[nb];
		
			for(long i = 0; i < nb; i++)
			{
				boards[i] = new ALBoardDesc();
				
				// Opened once per index, so DeviceID, subSystemID and SerialNumber below all come
				// from the same board as boards[i].
				PCIBus bus = new PCIBus(i,false);
		
				ushort whichBoard = bus.DeviceID;
				//First determine if AL4108 || 8200 || 212
				switch(whichBoard)
				{
					case (ushort)ePLXDeviceID.AL4108:
						boards[i].BoardType = eBoardType.AL4108;
						break;
					case (ushort)ePLXDeviceID.AL8200:
						boards[i].BoardType = eBoardType.AL8200;
						break;
					case (ushort)ePLXDeviceID.AL212:
						boards[i].BoardType = eBoardType.AL212;
						break;
					case (ushort)ePLXDeviceID.AL500:
						boards[i].BoardType = eBoardType.AL500;
						break;
					case (ushort)ePLXDeviceID.AL1G:
						boards[i].BoardType = eBoardType.AL1G;
						break;
					// Several device IDs map to one type; for example, AL8200new gives
					// eBoardType.AL8200, the same as AL8200.
					case (ushort)ePLXDeviceID.AL8200new:
						boards[i].BoardType = eBoardType.AL8200;
						break;
					case (ushort)ePLXDeviceID.AL212new:
						boards[i].BoardType = eBoardType.AL212;
						break;
					case (ushort)ePLXDeviceID.AL1Gnew:
						boards[i].BoardType = eBoardType.AL1G;
						break;
					case (ushort)ePLXDeviceID.AL82G:
						boards[i].BoardType = eBoardType.AL82G;
						break;
					// These boards share one device ID and are told apart by the subsystem ID; a
					// subsystem ID of 0 means AL83G.
					case (ushort)ePLXDeviceID.AL8xGX:
						whichBoard = bus.subSystemID;
						switch(whichBoard)
						{
							case 0:
								boards[i].BoardType = eBoardType.AL83G;
								break;
							// Each type accepts both the plain and the Flip subsystem ID, and the
							// _NS IDs map to AL8xGT1 and AL8xGT05.
							case (ushort)BoardType8xG.IQ1GS:
							case (ushort)BoardType8xG.IQ1GSFlip:
								boards[i].BoardType = eBoardType.AL8xGT1;
								break;
							case (ushort)BoardType8xG.IQ2GS:
							case (ushort)BoardType8xG.IQ2GSFlip:
								boards[i].BoardType = eBoardType.AL8xGT2;
								break;
							case (ushort)BoardType8xG.AL3G:
							case (ushort)BoardType8xG.AL3GFlip:
								boards[i].BoardType = eBoardType.AL8xGT3;
								break;
							case (ushort)BoardType8xG.AL15G:
							case (ushort)BoardType8xG.AL15GFlip:
								boards[i].BoardType = eBoardType.AL8xGT15;
								break;
							case (ushort)BoardType8xG.AL05G:
							case (ushort)BoardType8xG.AL05GFlip:
								boards[i].BoardType = eBoardType.AL8xGT05;
								break;
							case (ushort)BoardType8xG.IQ1GSFlip_NS:
								boards[i].BoardType = eBoardType.AL8xGT1;
								break;
							case (ushort)BoardType8xG.IQ05GSFlip_NS:
								boards[i].BoardType = eBoardType.AL8xGT05;
								break;
							// Unrecognised IDs are recorded as Unknown instead of throwing.
							default:
								boards[i].BoardType = eBoardType.Unknown;
								break;
							
						}
						break;
					// Unlisted device IDs still get a descriptor and a serial number, so every
					// slot in boards is filled.
					default:
						boards[i].BoardType = eBoardType.Unknown;
						break;
				}
				boards[i].SerialNumber = bus.SerialNumber;
			}
		}
	}
}
