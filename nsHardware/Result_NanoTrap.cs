/*
 * Holds one NanoTrap trigger result, the maximum and minimum amplitudes and their times of flight,
 * decoded from four 32-bit words.
 */
namespace nsNorriRix
{
	namespace nsHardware
	{
		public class Result_NanoTrap
		{
			public sbyte MaxA;
			public sbyte MinA;
			public long	TOFMax;
			public long TOFMin;

			public Result_NanoTrap()
			{
				MaxA = 0;						
				MinA = 0;
				TOFMax = 0;
				TOFMin = 0;
			}

			public Result_NanoTrap(uint[] Data)
			{
				// Word 0 is the low 32 bits, and the low 24 bits of word 1 add bits 32..55. The
				// top byte of word 1 is the signed amplitude, so 0xFF000001 gives TOFMax = 2^32
				// plus word 0 and MaxA = -1.
				TOFMax = Data[0] + ((long)(Data[1] & 0x00FFFFFF) << 32);
				MaxA = (sbyte)((Data[1] & 0xFF000000) >> 24);
				TOFMin = Data[2] + ((long)(Data[3] & 0x00FFFFFF) << 32);
				MinA = (sbyte)((Data[3] & 0xFF000000) >> 24);
			}

			public Result_NanoTrap(Result_NanoTrap r)
			{
				MaxA = r.MaxA;
				MinA = r.MinA;
				TOFMax = r.TOFMax;
				TOFMin = r.TOFMin;
			}


			public override string ToString()
			{
				string s = "";

				s += "Max Amp       = " + MaxA.ToString() + "\n";
				s += "Min Amp       = " + MinA.ToString() + "\n";
				s += "TOF Max Peak  = " + TOFMax.ToString() + "\n";
				s += "TOF Min Peak  = " + TOFMin.ToString() + "\n";
		
				return s;
			}
		}
	}
}
