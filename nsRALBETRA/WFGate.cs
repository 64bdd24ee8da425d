using System;
using nsNorriRix.nsAPI;

namespace nsNorriRix.nsRALBETRA
{
	/// <summary>
	/// The waveform gate of the free-running collections, the same for every board's wrapper.
	/// </summary>
	internal static class WFGate
	{
		/// <summary>
		/// Sets up the waveform gate on a channel's gate tree (after the free-running and
		/// averaging adjustments). The root gate is the waveform window that the board sends on
		/// every trigger and that GetFreeRunningWaveform cuts the "WF" gate's samples from, so it
		/// is widened, never narrowed, to take in "WF" wherever the edges it follows may put it:
		/// from WF's start behind the start of each gate above it to its end behind their ends.
		/// Where the root's start moves back, its children move forward by as much, so every gate
		/// keeps its time. A tree without "WF" is left as it is.
		/// </summary>
		internal static void SetupWFGate(GateNode tree)
		{
			string parent = tree.Parent("WF");
			if (parent == "")
				return;
			GateNode wf = tree.Gate("WF");
			double first = wf.Start.us;
			double last = wf.Start.us + wf.Length.us;
			while (parent != tree.ID && parent != "")
			{
				GateNode p = tree.Gate(parent);
				first += p.Start.us;
				last += p.Start.us + p.Length.us;
				parent = tree.Parent(parent);
			}
			double end = Math.Max(tree.Start.us + tree.Length.us, tree.Start.us + last);
			if (first < 0)
			{
				foreach (GateNode child in tree.Children)
					child.Start.us -= first;
				tree.Start.us += first;
			}
			if (end > tree.Start.us + tree.Length.us)
				tree.Length.us = end - tree.Start.us;
		}
	}
}
