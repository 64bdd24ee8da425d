// Plain stand-in for the PLX PCI driver and the boards (a simulated board, not the real device).
using System;

namespace nsNorriRix.nsHardware.SupportHW
{
	/// <summary>
	/// An open board as the PLX driver gives it: the FPGA's register window behind the bridge,
	/// the bridge's own registers, PCI identity and DMA. Every access goes to the SimBoard of
	/// that board number.
	/// </summary>
	public abstract class ALPLX : ISizedRegister
	{
		protected readonly SimBoard Board;
		protected readonly long BoardNumber;

		protected ALPLX(long BoardNumber)
		{
			this.BoardNumber = BoardNumber;
			Board = SimBoard.Open(BoardNumber);
		}

		#region ISizedRegister
		public byte Get_byte(int address) { return (byte)Board.Read(address, 1); }
		public ushort Get_ushort(int address) { return (ushort)Board.Read(address, 2); }
		public uint Get_uint(int address) { return Board.Read(address, 4); }
		public void Set_byte(int address, byte v) { Board.Write(address, 1, v); }
		public void Set_ushort(int address, ushort v) { Board.Write(address, 2, v); }
		public void Set_uint(int address, uint v) { Board.Write(address, 4, v); }
		#endregion

		#region PCI identity and values kept by the bridge
		public ushort DeviceID { get { return Board.DeviceID; } }
		public ushort SubSystemID { get { return Board.SubSystemID; } set { Board.SubSystemID = value; } }
		public short SubVendorID { get { return Board.SubVendorID; } set { Board.SubVendorID = value; } }
		public int Revision { get { return Board.Revision; } }
		public int OEMNumber { get { return Board.OEMNumber; } set { Board.OEMNumber = value; } }
		public ushort OldCustomerNumber { get { return Board.OldCustomerNumber; } set { Board.OldCustomerNumber = value; } }
		public int AssemblyRevision { get { return Board.AssemblyRevision; } }
		public byte PciConfigByte(int offset) { return Board.PciConfigByte(offset); }
		#endregion

		#region Bridge registers and DMA
		public byte PLXReadByte(int offset) { return Board.PlxRead(offset); }

		/// <summary>
		/// Sets the DMA channel 0 mode word (the bridge's DMAMODE0 register at 0x80).
		/// </summary>
		public void SetDMADesc(int mode) { Board.PlxWrite(0x80, mode); }

		public void DMATransfer(byte[] data, int size) { Board.DMA(data, size); }
		#endregion

		public override string ToString()
		{
			return string.Format("{0} (simulated PLX bridge), board {1}, device 0x{2:X4}, subsystem 0x{3:X4}, DMA mode 0x{4:X8}",
				GetType().Name, BoardNumber, Board.DeviceID, Board.SubSystemID, Board.PlxReadDWord(0x80));
		}
	}

	/// <summary>
	/// The current driver generation.
	/// </summary>
	public class ALPLX_44 : ALPLX
	{
		public ALPLX_44(long BoardNumber) : base(BoardNumber) {}
		public static long GetNumberofBoards() { return SimBoard.Count(44); }
	}

	/// <summary>
	/// The older driver generation, asked only when the current one finds no board.
	/// </summary>
	public class ALPLX_35 : ALPLX
	{
		public ALPLX_35(long BoardNumber) : base(BoardNumber) {}
		public static long GetNumberofBoards() { return SimBoard.Count(35); }
	}

	/// <summary>
	/// PCI configuration of board BoardNumber, as board enumeration reads it.
	/// </summary>
	public class PCIBus
	{
		public readonly ushort DeviceID;
		public readonly ushort subSystemID;
		public readonly int SerialNumber;

		public PCIBus(long BoardNumber, bool KeepOpen)
		{
			SimBoard b = SimBoard.Open(BoardNumber);
			DeviceID = b.DeviceID;
			subSystemID = b.SubSystemID;
			SerialNumber = b.SerialNumber;
		}
	}
}
