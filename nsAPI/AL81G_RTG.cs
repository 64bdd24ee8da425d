/*
 * Adapts the AL1G API layer to a board with a relative threshold gate. It builds the matching
 * board and parameter objects and treats RTG gates as special. When user acquisition parameters
 * are turned into hardware parameters, it also sets up the single RTG gate found in channel 0's
 * gate tree.
 */
using System;
using nsNorriRix.nsHardware;

using nsNorriRix.nsHardware.nsAL1G;
using nsNorriRix.nsHardware.nsAL81G_RTG;
using nsNorriRix.nsHardware.SupportHW;

namespace nsNorriRix.nsAPI
{
	/// <summary>
	/// Summary description for AL81G.
	/// </summary>
	[System.Runtime.InteropServices.GuidAttribute("6AE328C0-7394-4164-8102-D4DFEB93F197")]
	[System.Runtime.InteropServices.ClassInterfaceAttribute(System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]
		public class AL81G_RTG : AL1G 
	{
		/// <summary>
		/// default constructor
		/// </summary>
		public AL81G_RTG() : this(0) {}
		/// <summary>
		/// Constructor with board argument
		/// </summary>
		/// <param name="boardnumber">physical hardware of the board you want to access</param>
		public AL81G_RTG(int boardnumber) : base(boardnumber) {}

		/// <summary>
		/// Builds board and AcqParams Objects
		/// </summary>
		/// <param name="boardnumber">Physical Hardware of the Ultrasonic Board</param>
		protected override void CreateObjects(int boardnumber)
		{
			board = new nsHardware.nsAL81G_RTG.AL81G_RTG(boardnumber);
			m_APHW = new nsHardware.AcqParams_AL81G_RTG((IProcessingCaps)board);
			m_AP = new AcqParams_AL81G_RTG();
		}

		/// <summary>
		/// Only GateNode_RTG instances count as special here; every other gate node gives false.
		/// </summary>
		protected override bool IsSpecialGate(GateNode gate)
		{
			if(gate is GateNode_RTG)
				return true;
			return false;
		}

		protected override nsHardware.AcqParams_AL1G BuildHWParam()
		{
			// The cast in AP_To_HW expects the base conversion to hand back this RTG-capable type;
			// any other type would throw InvalidCastException.
			return new nsHardware.AcqParams_AL81G_RTG((IProcessingCaps)board);
		}

		protected override nsHardware.AcqParams_AL1G AP_To_HW(AcqParams_AL1G ap)
		{
			nsHardware.AcqParams_AL81G_RTG aphw = (nsHardware.AcqParams_AL81G_RTG)base.AP_To_HW(ap);
			// Only the first channel's gate tree is searched for an RTG gate.
			GateNode gTree = ap.ChanParams[0].GateTree;

			bool foundGate = false;
			foreach (GateNode g in gTree.AllChildren)
			{
				if (g is GateNode_RTG)
				{
					// A second RTG gate in the tree raises exAPI, so at most one gate is
					// programmed.
					if (foundGate)
						throw new exAPI("There can be only one Relative Theshold Gate.");
					GateNode_RTG g2 = (GateNode_RTG)g;
					foundGate = true;

					// Setup Relative Threshold Gate
					RTG_GateSetup RTG_Gate = aphw.RTG_Processing.RTG_PeakDetector.RelThresholdGate;
					RTG_Gate.Enable = true;
					RTG_Gate.GateName = g2.ID;
					// Microseconds times MHz gives a sample count, truncated toward zero; for
					// example, 2.5 us at 100 MHz gives an offset of 250 samples.
					RTG_Gate.Offset = (int)(g2.Start.us * m_AP.SampleRate.MHz);
					RTG_Gate.Length = (int)(g2.Length.us * m_AP.SampleRate.MHz);
					// The fractional threshold is scaled to a signed 16-bit value, so 0.5 becomes
					// 16384.
					RTG_Gate.Threshold = (short)(g2.Threshold * Math.Pow(2, 15));
					RTG_Gate.Rise_Threshold = ((GateNode_RTG)g).Rise_Threshold;
					RTG_Gate.Fall_Threshold = ((GateNode_RTG)g).Fall_Threshold;
					// Setup peak detector for reference
					if (gTree.Parent(g2.ID) == "ABS")
						aphw.RTG_Processing.RTG_PeakDetector.Reference = eReference.ABS;
					else
						aphw.RTG_Processing.RTG_PeakDetector.Reference = eReference.RTG;
				}
			}

			// With no RTG gate in the tree, the base parameters come back with no RTG setup.
			return aphw;
		}	

	}
}
