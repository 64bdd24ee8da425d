using System;
using System.Collections;
using nsNorriRix.nsRALBETRA;

namespace nsNorriRix.Example
{
	/// <summary>
	/// The simulated AL8xGT through its COM wrapper: one collection of both channels, a few
	/// samples and the peaks of a gate on each channel.
	/// </summary>
	static class AL8xGT
	{
		public static void Run(int boardNumber)
		{
			if (boardNumber < 0)
				return;
			nsRALBETRA.AL8xGT board = new nsRALBETRA.AL8xGT();
			board.InitializewBrdNum(boardNumber, false);
			Console.WriteLine("{0} (board {1}), serial number {2}", board.BoardType, boardNumber, board.SerialNumber);

			board.SetSamplingRate(eFrequencyUnits.MHz, 1000);
			for (int chan = 0; chan < 2; chan++)
			{
				board.SetInputRange((short)chan, eVoltageUnits.mV, 1000);
				board.AddGate("ABS", 0, 1, 0, "", chan);
				board.AddGate("G" + chan, 0.1, 0.6, 0.3, "ABS", chan);
			}

			short[] wf = (short[])board.CollectWaveformBuffer(0);
			Console.Write("  channel 0, every 50th sample from 0 us:");
			for (int i = 0; i < wf.Length; i += 50)
				Console.Write(" {0}", wf[i]);
			Console.WriteLine();
			ArrayList g0 = board.GetGateResults("G0", 0);
			ArrayList g1 = board.GetGateResults("G1", 1);
			Console.WriteLine("  gate G0 (channel 0): positive peak {0} at {1:F3} us", g0[1], g0[2]);
			Console.WriteLine("  gate G1 (channel 1): negative peak {0} at {1:F3} us", g1[5], g1[6]);
		}
	}
}
