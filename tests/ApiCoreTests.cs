/*
 * Checks API work that needs no board: building, querying, merging and pruning gate trees; cloning
 * every board's parameter class; the 8- and 16-bit software peak detectors; reading results under
 * each time reference; and decoding raw hardware result words. Tree builds a small follower tree
 * that several tests reuse. Fill and SameNotShared walk fields by reflection. The first sets every
 * setting away from its default. The second requires a clone to hold equal values without sharing
 * any reference object.
 */
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using nsNorriRix.nsAPI;
using Xunit;
using HW = nsNorriRix.nsHardware;

namespace nsNorriRix.Tests
{
	/// <summary>
	/// The API jobs that need no board (gate trees, parameter copies, software peak
	/// detection, result reading, raw result words).
	/// </summary>
	public class ApiCoreTests
	{
		static Time T(double us) { return new Time(us); }

		/// <summary>ABS at 0.2 us; follower F (rising, 0.5) with child C (0.25); leaf G (falling, -0.25).</summary>
		static GateNode Tree()
		{
			AcqParams_AL1G ap = new AcqParams_AL1G();
			ap.AddGate("ABS", T(0.2), T(0), 0, "", 0);
			// G starts 0.8 us into ABS and lasts 0.1 us. F's child C starts 0.1 us after F's
			// crossing and lasts 0.3 us.
			ap.AddGate("G", T(0.8), T(0.1), -0.25, "ABS", eEdgeMode.Falling, 0);
			ap.AddGate("F", T(0.4), T(0.4), 0.5, "ABS", eEdgeMode.Rising, 0);
			ap.AddGate("C", T(0.1), T(0.3), 0.25, "F", 0);
			return ap.ChanParams[0].GateTree;
		}

		[Fact]
		public void GateTreeBuildsQueriesMergesAndRemoves()
		{
			GateNode t = Tree();
			// The order is F, C, G, although G was added first.
			Assert.Equal(new[] { "F", "C", "G" }, t.AllChildren.Select(g => g.ID));
			Assert.Equal("F", t.Parent("C"));
			Assert.Equal("ABS", t.Parent("G"));
			Assert.Equal("F", t.Followers.Single().ID);
			Assert.Equal(0.3, t.Gate("C").Length.us, 6);
			// The tree starts at ABS 0.2 + F 0.4 = 0.6 us. It ends at 1.4 us: F can cross as late
			// as 1.0 us, and C then ends 0.1 + 0.3 us later.
			Assert.Equal(0.6, t.TreeStart.us, 6);
			Assert.Equal(1.4, t.TreeEnd.us, 6);

			// A board merges every channel tree into a blank master and places the gates under ABS.
			GateNode master = new GateNode();
			t.Merge(master);
			Assert.Equal("ABS", master.Parent("F"));
			Assert.Equal(3, master.AllChildren.Length);

			t.RemoveGate("F");
			Assert.Equal(new[] { "G" }, t.AllChildren.Select(g => g.ID));
			// master keeps its three gates after F is removed from t.
			Assert.Equal(3, master.AllChildren.Length);
		}

		[Fact]
		public void EveryBoardsParametersCloneEqualAndIndependent()
		{
			AcqParams[] kinds = { new AcqParams_AL1G(), new AcqParams_AL500(), new AcqParams_AL81G_RTG(),
				new AcqParams_AL212(), new AcqParams_AL8200(), new AcqParams_AL4108(),
				new AcqParams_AL8XG(), new AcqParams_AL8xGT() };
			foreach (AcqParams ap in kinds)
			{
				Fill(ap);
				ap.WaveFormFIRFilter = new[] { 0.25, 0.5 };
				ap.ChanParams[0].TGC.GainProfile = new[] { new Voltage(0.5) };
				ap.AddGate("ABS", T(1), T(0), 0, "", 0);
				// Adds a follower so that nested gate trees are part of what the clone must copy.
				ap.AddGate("F", T(1), T(2), 0.5, "ABS", eEdgeMode.Rising, 0, true);
				if (ap is AcqParams_AL81G_RTG)
					((AcqParams_AL81G_RTG)ap).AddGate("R", T(0.5), T(1), 0.1, "F", 0, 0.2, 0.3);
				// Clone is called by reflection so that one loop serves every class.
				object clone = ap.GetType().GetMethod("Clone").Invoke(ap, null);
				SameNotShared(ap, clone, ap.GetType().Name);
			}
		}

		[Fact]
		public void PeakDetector8And16FindPeaksCrossingsAndFollowerReference()
		{
			// 100 MHz, waveform from 0.5 us, acquisition from 0.4 us: F's window is samples 10..49.
			sbyte[] w8 = new sbyte[100];
			w8[20] = 70; w8[40] = 100; w8[45] = -90; w8[55] = -50;
			short[] w16 = w8.Select(s => (short)(s * 256)).ToArray();
			// The arguments are 100 MHz, a 1 V range, a waveform start of 0.5 us, an acquisition
			// start of 0.4 us, and 8 bits.
			PDWFParam p = new PDWFParam(new Frequency(100.0), new Voltage(1.0), T(0.5), T(0.4), 8);
			PeakDetector8 pd8 = new PeakDetector8();
			pd8.GateTree = Tree();
			pd8.WaveFormToProcess = new PDWaveForm(w8, p);
			PeakDetector16 pd16 = new PeakDetector16(new PDWaveForm(w16, p), Tree());

			foreach (PeakDetectorResults[] r in new[] { pd8.Results, pd16.Results })
			{
				Assert.Equal(new[] { "F", "C", "G" }, r.Select(x => x.GateID));
				PeakDetectorResults f = r[0], c = r[1], g = r[2];
				// F crosses 0.5 rising at sample 20, 10 samples into its window.
				Assert.True(f.FollowerCrossingFound);
				Assert.Equal(new[] { 20, 10 }, new[] { f.Start, f.TRE });
				Assert.Equal(0.2, f.FollowerTime.us, 6);
				// C starts 0.1 us after F's crossing: samples 30..59.
				Assert.Equal(0.3, c.AbsStart.us, 6);
				Assert.True(c.PosPeakFound && c.NegPeakFound && c.PosEdgeFound && c.NegEdgeFound);
				// C's peaks are 100 x 256 and -90 x 256.
				Assert.Equal(new[] { 25600, -23040 }, new int[] { c.PPA, c.NPA });
				// Counted from C's start at sample 30: the peak at 40, the trough at 45, the rise
				// over 32 at 40, and the fall at 41.
				Assert.Equal(new[] { 10, 15, 10, 11 }, new[] { c.TPP, c.TNP, c.TRE, c.TFE });
				Assert.Equal(0.15, c.NegPeakTime.us, 6);
				Assert.False(c.IsAFollower);
				// G's negative threshold: falling at 55, rising back at 56, no positive peak.
				Assert.Equal(new[] { 5, 6 }, new[] { g.TFE, g.TRE });
				Assert.True(g.NegPeakFound && !g.PosPeakFound);
			}
			// PosPeak is in each detector's own units: 100 for 8-bit, 25600 for 16-bit.
			Assert.Equal(new short[] { 100, 25600 }, new[] { pd8.Results[1].PosPeak, pd16.Results[1].PosPeak });
		}

		[Fact]
		public void ErrorPathsTheCodeChecks()
		{
			// An unknown gate throws a plain Exception, not exAPI.
			Exception e = Assert.Throws<Exception>(() => Tree().Gate("X"));
			Assert.Equal("Requested Gate Node Not Found", e.Message);

			e = Assert.Throws<exAPI>(() => new AcqParams_AL81G_RTG().AddGate("ABS", T(0), T(1), 0.1, "", 0, 0.2, 0.3));
			Assert.Contains("Relative Threshold Gate at the Head", e.Message);

			// F never reaches 0.5, so C is marked invalid although its window holds a peak above 0.25.
			sbyte[] w8 = new sbyte[100];
			// 40 is below F's level of 0.5 x 128 = 64.
			w8[25] = 40;
			PeakDetector8 pd = new PeakDetector8(new PDWaveForm(w8, new PDWFParam(new Frequency(100.0), new Voltage(1.0), T(0.5), T(0.4), 8)), Tree());
			PeakDetectorResults f = pd.Results[0], c = pd.Results[1];
			Assert.False(f.FollowerCrossingFound);
			Assert.False(c.PosPeakFound || c.NegPeakFound || c.PosEdgeFound || c.NegEdgeFound);
		}

		[Fact]
		public void GateResultsReadByAliasWithEveryTimeReference()
		{
			AcqParams_AL1G ap = new AcqParams_AL1G();
			ap.SampleRate = new Frequency(100.0);
			ap.AcqStart = T(1.0);
			ap.WaveformStart = T(1.5);
			ap.ChanParams[0].InputRange = new Voltage(1.0);
			Result8 r = new Result8(ap, 4);
			// Built the way a board turns hardware words into the result tree.
			HW.HWGateResult hw = new HW.HWGateResult(new uint[] { 0x6400A600, 0x8000010E, 0x80000113, 0x8000010E, 0x8000010F });
			GateResultNode fol = new GateResultNode("F");
			// F starts at 200, and its rising crossing at 230 is the reference for C.
			fol.Start = 200; fol.TRE = 230; fol.REF = true; fol.Follower = true;
			r.GateResultTree.Add("ABS", fol);
			r.GateResultTree.Add("F", new GateResultNode(250, 30, 8192, hw.PPA, hw.NPA, hw.PPF, hw.TOFPP,
				hw.NPF, hw.TOFNP, hw.REF, hw.TOFRE, hw.FEF, hw.TOFFE, "C", true, 0, false));

			// Absolute time counts from 0. FromWFStart subtracts the 150 samples before the 1.5 us
			// waveform start. FromGateStart gives 20. FromGateReference gives 40, which is 20 more
			// because F's crossing at 230 precedes C's start at 250.
			Assert.Equal(370, r.TPP_Samples("C", ResultBase.eTimeReference.Absolute));
			Assert.Equal(220, r.TPP_Samples("C", ResultBase.eTimeReference.FromWFStart));
			Assert.Equal(20, r.TPP_Samples("C", ResultBase.eTimeReference.FromGateStart));
			Assert.Equal(40, r.TPP_Samples("C", ResultBase.eTimeReference.FromGateReference));
			// F's TRE counts from its own start: 230 - 200 = 30.
			Assert.Equal(30, r.TRE_Samples("F", ResultBase.eTimeReference.FromGateReference));
			Assert.Equal(0.25, r.TNP_Time("C", ResultBase.eTimeReference.FromGateStart).us, 6);
			// The byte values are the 16-bit ones shifted right by 8. The threshold of 8192
			// becomes 32.
			Assert.Equal(new[] { 100, -90, 32 }, new int[] { r.PP_Byte("C"), r.NP_Byte("C"), r.Threshold8("C") });
			// Volts are the 16-bit peak as a fraction of 65535, times the 1 V range.
			Assert.Equal(25600 / 65535.0, r.PP_Volts("C").V, 9);
			Assert.True(r.ParentCrossingValid("C"));
			Assert.Equal("X Result Not Found", Assert.Throws<Exception>(() => r.PPF("X")).Message);
			// both starts count in samples: 0.3 us after 0.1 us at 1 GHz is 200 samples, not 199
			ap.AcqStart = T(0.1); ap.WaveformStart = T(0.3); ap.SampleRate = new Frequency(1000.0);
			// The result follows later changes to ap and uses the new starts and rate.
			Assert.Equal(70, r.TPP_Samples("C", ResultBase.eTimeReference.FromWFStart));
		}

		[Fact]
		public void HardwareResultWordsDecode()
		{
			uint[] stream = { 0, 0, 0xFFFF0001, 0x00000005, 0x80000006, 0x7FFFFFFF, 0x80000000 };
			// Decoding starts at index 2, so the two leading zero words are skipped.
			HW.HWGateResult g = new HW.HWGateResult(stream, 2);
			// The upper half of the word gives PPA (0xFFFF is -1) and the lower half gives NPA.
			Assert.Equal(new[] { -1, 1 }, new int[] { g.PPA, g.NPA });
			Assert.Equal(new[] { false, true, false, true }, new[] { g.PPF, g.NPF, g.REF, g.FEF });
			// In each time word the top bit is the found flag and the remaining bits are the time.
			Assert.Equal(new[] { 5, 6, 0x7FFFFFFF, 0 }, new[] { g.TOFPP, g.TOFNP, g.TOFRE, g.TOFFE });
			HW.HWFollowerResult f = new HW.HWFollowerResult(0x8000001E);
			Assert.True(f.Found);
			Assert.Equal(30, f.TOF);
			HW.Result_NanoTrap n = new HW.Result_NanoTrap(new uint[] { 5, 0x7F000001, 7, 0x80000002 });
			// Each pair of words makes a 64-bit time: the low bits of the second word add above
			// bit 32, and its top byte is the signed amplitude.
			Assert.Equal(new long[] { 5 + (1L << 32), 7 + (2L << 32) }, new[] { n.TOFMax, n.TOFMin });
			Assert.Equal(new sbyte[] { 127, -128 }, new[] { n.MaxA, n.MinA });
		}

		/// <summary>
		/// Non-public fields are included, so private state is also set and compared.
		/// </summary>
		const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

		/// <summary>Gives every setting below o (gate trees and arrays aside) a value other than its default.</summary>
		static void Fill(object o)
		{
			foreach (FieldInfo f in o.GetType().GetFields(Fields))
			{
				Type t = f.FieldType;
				// For a struct this is a boxed copy. It is filled and then written back, or the
				// change would be lost.
				object v = f.GetValue(o);
				if (t == typeof(bool)) f.SetValue(o, true);
				else if (t.IsEnum) f.SetValue(o, Enum.GetValues(t).GetValue(Enum.GetValues(t).Length - 1));
				else if (t.IsPrimitive) f.SetValue(o, Convert.ChangeType(7, t));
				else if (t.IsValueType) { Fill(v); f.SetValue(o, v); }
				else if (v is ChanParams[]) foreach (ChanParams c in (ChanParams[])v) Fill(c);
				else if (v != null && !(v is string) && !(v is GateNode) && !(v is Array)) Fill(v);
			}
		}

		/// <summary>a and b hold equal values and share no mutable object.</summary>
		static void SameNotShared(object a, object b, string path)
		{
			if (a == null || b == null) { Assert.True(a == b, path); return; }
			Type t = a.GetType();
			Assert.True(t == b.GetType(), path);
			// Strings are compared by value and may be shared.
			if (t.IsPrimitive || t.IsEnum || a is string) { Assert.True(a.Equals(b), path); return; }
			// Any reference object other than a string must be a separate instance in the clone.
			if (!t.IsValueType) Assert.False(ReferenceEquals(a, b), path + " is shared");
			if (a is IList)
			{
				IList la = (IList)a, lb = (IList)b;
				Assert.True(la.Count == lb.Count, path);
				// Lists are compared element by element, each under its index in the path.
				for (int i = 0; i < la.Count; i++) SameNotShared(la[i], lb[i], path + "[" + i + "]");
				return;
			}
			foreach (FieldInfo f in t.GetFields(Fields)) SameNotShared(f.GetValue(a), f.GetValue(b), path + "." + f.Name);
		}
	}
}
