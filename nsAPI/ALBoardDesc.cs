/*
 * Builds a list of acquisition boards when constructed. It asks ALPLX_44 for a board count and
 * falls back to ALPLX_35 when that count is zero. It then opens each index with PCIBus and records
 * a board type and serial number per board. The type comes from the device ID, and for one device
 * ID from the subsystem ID as well; unmatched IDs give Unknown.
 */
using System;
using nsNorriRix.nsHardware.SupportHW;

namespace nsNorriRix.nsAPI
{
	public class ALBoardDesc
	{
		public eBoardType BoardType;
		public Int32 SerialNumber;
		public ALBoardDesc()
		{
		}
	}
	public class ALDriver
	{
		/// <summary>
		/// One entry per counted board, in PCIBus index order. Empty when neither count finds a
		/// board.
		/// </summary>
		public ALBoardDesc[] boards;
		public ALDriver()
		{
			Int64 u32_Counter;

			Int64 numPLX44 = ALPLX_44.GetNumberofBoards();
			// ALPLX_35 is only queried when ALPLX_44 reports no boards, so the two counts are
			// never added.
			if (numPLX44 == 0)
				numPLX44 = ALPLX_35.GetNumberofBoards();
			
			Int64 NumberofALs = numPLX44;
			boards = new ALBoardDesc[NumberofALs];
			for ( u32_Counter = 0; u32_Counter < NumberofALs ; u32_Counter++ )
			{
				boards[u32_Counter] = new ALBoardDesc();
				PCIBus ALBus = new PCIBus(u32_Counter,false);
				// Several board types appear under two device IDs, one in each group the comments
				// mark, so either form maps to the same type.
				switch (ALBus.DeviceID)
				{
						// PCI Board ID
					case 16408:
						boards[u32_Counter].BoardType = eBoardType.AL4108;
						break;
					case 4140:
						boards[u32_Counter].BoardType = eBoardType.AL212;
						break;
					case 4136:
						boards[u32_Counter].BoardType = eBoardType.AL8200;
						break;
					case 4184:
						boards[u32_Counter].BoardType = eBoardType.AL500;
						break;
					case 4264:
						boards[u32_Counter].BoardType = eBoardType.AL1G;
						break;
						// cPCI boards
					case 36908:
						boards[u32_Counter].BoardType = eBoardType.AL212;
						break;
					case 36904:
						boards[u32_Counter].BoardType = eBoardType.AL8200;
						break;
					case 36952:
						boards[u32_Counter].BoardType = eBoardType.AL500;
						break;
					case 37032:
						boards[u32_Counter].BoardType = eBoardType.AL1G;
						break;
					case 0x20A7:
						boards[u32_Counter].BoardType = eBoardType.AL82G;
						break;
					case 0x20F7:
					{
						// Subsystem IDs 0x1001 and 0x1002 map to the same types as 0x1 and 0x5.
						// Any unlisted subsystem ID gives Unknown.
						switch (ALBus.subSystemID)
						{
							case 0x0:
								boards[u32_Counter].BoardType = eBoardType.AL83G;
								break;
							case 0x1:
								boards[u32_Counter].BoardType = eBoardType.AL8xGT1;
								break;
							case 0x2:
								boards[u32_Counter].BoardType = eBoardType.AL8xGT2;
								break;
							case 0x3:
								boards[u32_Counter].BoardType = eBoardType.AL8xGT3;
								break;
							case 0x4:
								boards[u32_Counter].BoardType = eBoardType.AL8xGT15;
								break;
							case 0x5:
								boards[u32_Counter].BoardType = eBoardType.AL8xGT05;
								break;
							case 0x101:
								boards[u32_Counter].BoardType = eBoardType.AL8xGTS1;
								break;
							case 0x102:
								boards[u32_Counter].BoardType = eBoardType.AL8xGTS2;
								break;
							case 0x103:
								boards[u32_Counter].BoardType = eBoardType.AL8xGTS3;
								break;
							case 0x104:
								boards[u32_Counter].BoardType = eBoardType.AL8xGTS15;
								break;
							case 0x105:
								boards[u32_Counter].BoardType = eBoardType.AL8xGTS05;
								break;
							case 0x1001:
								boards[u32_Counter].BoardType = eBoardType.AL8xGT1;
								break;
							case 0x1002:
								boards[u32_Counter].BoardType = eBoardType.AL8xGT05;
								break;
							default:
								boards[u32_Counter].BoardType = eBoardType.Unknown;
								break;
						}
						break;
					}
					default:
						boards[u32_Counter].BoardType = eBoardType.Unknown;
						break;
				}
				// The serial number is stored for every board, including those typed Unknown.
				boards[u32_Counter].SerialNumber = ALBus.SerialNumber;
			}
		}
	}
}
