/*
 * Reads the type of the first board the driver lists, builds the matching board object as board 0,
 * and forwards every IALBoard property and method to it, so callers never touch the concrete type.
 */
using nsNorriRix.nsHardware.nsAL4108;
using nsNorriRix.nsHardware.nsAL212;
using nsNorriRix.nsHardware.nsAL8200;
using nsNorriRix.nsHardware.nsAL1G;
using nsNorriRix.nsHardware.nsALDriver;
using eBoardType = nsNorriRix.nsAPI.eBoardType;

namespace nsNorriRix.nsHardware
{
	/// <summary>
	/// Summary description for ALBoard.
	/// </summary>
	public class ALBoard : IALBoard
	{
		/// <summary>
		/// Set only by the constructor. Every member below reads or writes through it.
		/// </summary>
		public IALBoard board;
		public ALBoard()
		{
			ALDriver aldrv = new ALDriver();
			
			// Only entry 0 is examined, and each concrete board is also opened as board 0.
			switch(aldrv.boards[0].BoardType)
			{
				case eBoardType.AL4108:
					board = new AL4108(0);
					break;
				case eBoardType.AL212:
					board = new AL212(0);
					break;
				case eBoardType.AL8200:
					board = new AL8200(0);
					break;
				case eBoardType.AL1G:
					board = new AL1G(0);
					break;
				default:
					throw new exALBoard("No Supported A/D boards Found.");
			}
		}
		#region IALBoard Members

		public int SerialNumber
		{
			get
			{
				return board.SerialNumber;
			}
		}

		public string BoardType
		{
			get
			{
				return board.BoardType;
			}
		}

		public int FPGAVersion
		{
			get
			{
				return board.FPGAVersion;
			}
		}

		public int OEMNumber
		{
			get
			{
				return board.OEMNumber;
			}
			set
			{
				board.OEMNumber = value;
			}
		}

		public int subSystemID
		{
			get
			{
				return board.subSystemID;
			}
			set
			{
				// The int is narrowed to ushort, so in the default unchecked context 70000 is
				// stored as 4464.
				board.subSystemID = (ushort) value;
			}
		}

		public int subVendorID
		{
			get
			{
				return board.subVendorID;
			}
			set
			{
				board.subVendorID = (short) value;
			}
		}

		public int CustomerNumber
		{
			get
			{
				return board.CustomerNumber;
			}
			set
			{
				// Narrowed to short, so 40000 becomes -25536 in an unchecked context.
				board.CustomerNumber = (short) value;
			}
		}

		public string DumpFPGARegs()
		{
			return board.DumpFPGARegs();
		}

		public string DumpPLXRegs()
		{
			return board.DumpPLXRegs();
		}

		#endregion
	}
}
