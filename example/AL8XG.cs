using System;
using nsNorriRix.nsAPI;

namespace nsNorriRix.Example
{
	/// <summary>
	/// The AL82G and AL83G through the API (the family has no COM wrapper): opens each with two
	/// channels, sets a gate on each channel, collects once and prints a few samples and the
	/// gates' peaks.
	/// </summary>
	static class AL8XG
	{
		public static void Run(int n82, int n83)
		{
			if (n82 >= 0)
				Collect(new nsAPI.AL82G(n82, 2), 1000.0);
			if (n83 >= 0)
				Collect(new nsAPI.AL83G(n83, 2), 1500.0);
		}

		static void Collect(nsAPI.AL8XG board, double MHz)
		{
			Console.WriteLine("{0} serial number {1}", board.BoardType, board.SerialNumber);
			AcqParams_AL8XG ap = new AcqParams_AL8XG();
			ap.SampleRate = new Frequency(MHz);
			ap.AddGate("A", new Time(0.0), new Time(2.0), 0.1, "ABS", 0);
			ap.AddGate("B", new Time(0.0), new Time(2.0), 0.1, "ABS", 1);
			Result8MultiChannel r = board.CollectAllChannels_Sync(ap);
			for (int c = 0; c < r.Channel.Length; c++)
			{
				Result8 ch = r.Channel[c];
				string gate = c == 0 ? "A" : "B";
				// the simulated pulse is positive on channel A, negative on B
				int at = c == 0 ? ch.TPP_Samples(gate, ResultBase.eTimeReference.FromWFStart)
					: ch.TNP_Samples(gate, ResultBase.eTimeReference.FromWFStart);
				Console.Write("  channel {0}: {1} samples, around the peak:", c, ch.Waveform8.Length);
				for (int i = Math.Max(0, at - 4); i < Math.Min(ch.Waveform8.Length, at + 5); i += 2)
					Console.Write(" {0}", ch.Waveform8[i]);
				Console.WriteLine();
				Console.WriteLine("  gate {0}: positive peak {1} (found {2}) at {3:F3} us, negative peak {4} at {5:F3} us",
					gate, ch.PP_Byte(gate), ch.PPF(gate), ch.TPP_Time(gate, ResultBase.eTimeReference.Absolute).us,
					ch.NP_Byte(gate), ch.TNP_Time(gate, ResultBase.eTimeReference.Absolute).us);
			}
		}
	}
}
