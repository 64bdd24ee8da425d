using System;
using System.Collections;
using nsNorriRix.nsAPI;

namespace nsNorriRix.Example
{
	/// <summary>
	/// Plays the caller of the library, as a COM or .NET program would: lists the boards, then each
	/// board family opens its board and collects from it.
	/// </summary>
	class Program
	{
		static int Main(string[] args)
		{
			ALBoardDesc[] boards = ListBoards();
			// Each board family's run (example/<Family>.cs) opens its board(s) and collects once.
			AL8XG.Run(BoardNumber(boards, eBoardType.AL82G), BoardNumber(boards, eBoardType.AL83G));
			AL1G.Run(BoardNumber(boards, eBoardType.AL1G), BoardNumber(boards, eBoardType.AL500));
			AL4108.Run(BoardNumber(boards, eBoardType.AL4108));
			AL212.Run(BoardNumber(boards, eBoardType.AL212), BoardNumber(boards, eBoardType.AL8200));
			AL8xGT.Run(BoardNumber(boards, eBoardType.AL8xGT1));
			return 0;
		}

		/// <summary>
		/// Prints the type and serial number of every board the driver finds.
		/// </summary>
		static ALBoardDesc[] ListBoards()
		{
			ALBoardDesc[] boards = new ALDriver().boards;
			Console.WriteLine("{0} board(s) found", boards.Length);
			for (int i = 0; i < boards.Length; i++)
				Console.WriteLine("  board {0}: {1}, serial number {2}", i, boards[i].BoardType, boards[i].SerialNumber);
			return boards;
		}

		/// <summary>
		/// Number of the first board of a type, or -1.
		/// </summary>
		static int BoardNumber(ALBoardDesc[] boards, eBoardType type)
		{
			return Array.FindIndex(boards, b => b.BoardType == type);
		}

		/// <summary>
		/// Prints samples of a board's waveform a tenth of its length apart and gate G1's peak and
		/// time, as the AL1G and AL212 family runs collect them through the COM wrappers.
		/// </summary>
		internal static void PrintWaveformAndGate(string type, int number, string serial, double MHz, short[] wf, ArrayList g)
		{
			Console.WriteLine("{0} (board {1}, serial {2}) at {3} MHz: {4} samples", type, number, serial, MHz, wf.Length);
			Console.Write("  samples:");
			for (int i = 0; i < wf.Length; i += wf.Length / 10)
				Console.Write(" [{0}] {1}", i, wf[i]);
			Console.WriteLine();
			Console.WriteLine("  gate G1: peak {0} at {1} us", g[1], g[2]);
		}
	}
}
