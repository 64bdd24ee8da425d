// Plain stand-in for the PLX PCI driver and the boards (a simulated board, not the real device).
using System;
using System.Collections.Generic;

namespace nsNorriRix.nsHardware.SupportHW
{
	/// <summary>
	/// A part of a simulated board that answers at some bytes of the board's register window:
	/// a bus slave, a busy flag, a PLL. The board stores every byte written and then tells each
	/// part; a read passes the stored byte through each part.
	/// </summary>
	public abstract class SimPart
	{
		public virtual void Written(int offset, byte value) {}
		public virtual byte Read(int offset, byte stored) { return stored; }
	}

	/// <summary>
	/// One simulated board. Its state belongs to the board number, so every open of that board
	/// sees the same window.
	/// </summary>
	public partial class SimBoard
	{
		public ushort DeviceID;
		public ushort SubSystemID;
		public int SerialNumber;
		public int Revision;
		public readonly List<SimPart> Parts = new List<SimPart>();

		/// <summary>
		/// Adds the chips of this kind of board (stubs/SimChips.cs).
		/// </summary>
		partial void AttachChips();
	}
}
