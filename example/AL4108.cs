using System;
using System.Collections;

namespace nsNorriRix.Example
{
	/// <summary>
	/// The AL4108 as a COM caller uses it: opens the board through nsRALBETRA.AL4108, sets a gate
	/// on each of the four channels, collects one trigger of all four channels and prints a few
	/// samples around each channel's pulse and the gate's peak.
	/// </summary>
	static class AL4108
	{
		public static void Run(int n)
		{
			if (n < 0)
			{
				Console.WriteLine("No AL4108 found");
				return;
			}
			nsRALBETRA.AL4108 board = new nsRALBETRA.AL4108();
			board.InitializewBrdNum(n);
			Console.WriteLine("Board {0}: {1}, serial number {2}", n, board.BoardType, board.SerialNumber);
			board.SetSamplingRate(nsRALBETRA.eFrequencyUnits.MHz, 100);
			for (int c = 0; c < 4; c++)
			{
				board.AddGate("ABS", 0, 20, 0, "", c);
				board.AddGate("G" + c, 1, 18, 0.2, "ABS", c);
			}
			// every trigger sends its whole acquisition; one trigger of all four channels
			board.StartCollection(1);
			board.CollectFreeRunning(1, 0);
			board.StopCollection();
			for (int c = 0; c < 4; c++)
			{
				short[] wf = (short[])board.GetLastWaveform(c);
				ArrayList g = board.GetGateResults("G" + c, c);
				int peak = (int)Math.Round((double)g[2] * 100);
				Console.Write("  channel {0}: {1} samples; samples {2}..{3}:", c, wf.Length, peak - 2, peak + 2);
				for (int i = peak - 2; i <= peak + 2; i++)
					Console.Write(" {0}", wf[i]);
				Console.WriteLine("; gate G{0} peak {1} at {2} us", c, g[1], g[2]);
			}
		}
	}
}
