using System;
using nsNorriRix.nsRALBETRA;

namespace nsNorriRix.Example
{
	/// <summary>
	/// The AL212 family: opens the simulated AL212 and AL8200 through their COM wrappers, sets a
	/// gate, collects one waveform from each and prints a few samples and the gate's peak and time.
	/// </summary>
	static class AL212
	{
		public static void Run(int al212, int al8200)
		{
			if (al212 >= 0)
			{
				nsRALBETRA.AL212 b = new nsRALBETRA.AL212();
				b.InitializewBrdNum(al212);
				b.SetSamplingRate(eFrequencyUnits.MHz, 100);
				b.SetInputRange(0, eVoltageUnits.mV, 1000);
				b.AddGate("ABS", 0, 2, 0, "", 0);
				b.AddGate("G1", 0.2, 1.5, 0.3, "ABS", 0);
				Program.PrintWaveformAndGate(b.BoardType, al212, b.SerialNumber, 100, (short[])b.CollectWaveformBuffer(0), b.GetGateResults("G1", 0));
			}
			if (al8200 >= 0)
			{
				nsRALBETRA.AL8200 b = new nsRALBETRA.AL8200();
				b.InitializewBrdNum(al8200);
				b.SetSamplingRate(eFrequencyUnits.MHz, 100);
				b.SetInputRange(0, eVoltageUnits.mV, 1000);
				b.AddGate("ABS", 0, 2, 0, "", 0);
				b.AddGate("G1", 0.2, 1.5, 0.3, "ABS", 0);
				Program.PrintWaveformAndGate(b.BoardType, al8200, b.SerialNumber, 100, (short[])b.CollectWaveformBuffer(0), b.GetGateResults("G1", 0));
			}
		}
	}
}
