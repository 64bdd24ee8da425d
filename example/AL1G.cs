using System;
using System.Collections;
using nsNorriRix.nsRALBETRA;

namespace nsNorriRix.Example
{
	/// <summary>
	/// The AL1G family: opens the simulated AL1G and AL500 through their COM wrappers, sets a
	/// gate, collects one waveform from each and prints a few samples and the gate's peak.
	/// </summary>
	static class AL1G
	{
		public static void Run(int al1g, int al500)
		{
			Collect(new nsRALBETRA.AL1G(), al1g, 1000);
			Collect(new nsRALBETRA.AL500(), al500, 500);
		}

		static void Collect(nsRALBETRA.AL1G board, int number, double MHz)
		{
			if (number < 0)
				return;
			board.InitializewBrdNum(number);
			board.SetSamplingRate(eFrequencyUnits.MHz, MHz);
			board.SetInputRange(0, eVoltageUnits.mV, 1000);
			board.AddGate("ABS", 0, 1, 0, "", 0);
			board.AddGate("G1", 0.05, 0.9, 0.1, "ABS", 0);
			short[] wf = (short[])board.CollectWaveformBuffer(0);
			ArrayList g = board.GetGateResults("G1", 0);
			Program.PrintWaveformAndGate(board.BoardType, number, board.SerialNumber, MHz, wf, g);
		}
	}
}
