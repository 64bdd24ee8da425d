/*
 * Decodes a byte block returned by the board into a set of feature flags and a minimum SRD value.
 * The constructor reads the block's last byte as a status and, on status 1, keeps the last eight
 * bytes. Each property then masks one bit field out of byte 5 or byte 6 of that copy. Until a
 * valid map is kept, every flag reads false and MinSRD reads 3.
 */
namespace nsNorriRix
{
	namespace nsHardware
	{
		public class ALFeatureMap
		{
			private const int addressLinearGates = 6;
			private const byte maskLinearGates = 0x01;
			private const int addressCTG = 6;
			private const byte maskCTG = 0x02;
			private const int addressRTG = 6;
			private const byte maskRTG = 0x04;
		
			private const int addressInterleave = 5;
			private const byte maskInterleave = 0x01;
			private const int addressDualChannel = 5;
			private const byte maskDualChannel = 0x02;
			private const int addressPLL10 = 5;
			private const byte maskPLL10 = 0x04;
			private const int addressPLL15 = 5;
			private const byte maskPLL15 = 0x08;
			private const int addressMinSRD = 5;
			private const byte maskMinSRD = 0x30;
			private const byte shiftMinSRD = 4;

	 
			private byte[] map;
			private bool validMap = false;

			/// <summary>
			/// An empty array throws, since the status index is Length-1, and status 1 needs at
			/// least eight bytes. Any status other than 0, 1 or 255 leaves the map unset and
			/// invalid.
			/// </summary>
			public ALFeatureMap(byte[] Incomming)
			{
				validMap = false;				// until we are sure we have a valid map
				byte Status = Incomming[Incomming.Length-1];
				if((Status == 0) || (Status == 255))
				{
					validMap = false;		// return data is invalid...
					return;
				}
				if(Status == 0x01)			// there is a valid map, set up so that the maps structure can be read by the user
				{
					map = new byte[8];		// array holding the map data
					// The eight copied bytes end at the status byte, so map[7] holds the status
					// itself.
					int offset = Incomming.Length - map.Length;
					for(int i=0; i<map.Length; i++)
						map[i] = Incomming[offset+i];
					validMap = true;
				}

			}

			public bool ValidFearuteMap
			{
				get
				{
					return validMap;
				}
			}

			public int MinSRD
			{
				get
				{
					if(!validMap)
						return 3;
					// Bits 5:4 of byte 5 give 0..3 and the result is 3 minus that, so byte 0x20
					// gives v = 2 and MinSRD = 1.
					byte v = (byte)((map[addressMinSRD] & maskMinSRD) >> shiftMinSRD);
					return 3-v;
				}
			}

			public bool Interleave
			{
				get
				{
					// The && yields false before map is read, so an unallocated map is never
					// touched.
					return validMap && ((map[addressInterleave] & maskInterleave) == maskInterleave);
				}
			}

			public bool DualChannel
			{
				get
				{
					return validMap && ((map[addressDualChannel] & maskDualChannel) == maskDualChannel);

				}
			}

			public bool PLL10
			{
				get 
				{
					return validMap && ((map[addressPLL10] & maskPLL10) == maskPLL10);

				}
			}

			public bool PLL15
			{
				get 
				{
					return validMap && ((map[addressPLL15] & maskPLL15) == maskPLL15);

				}
			}

			public bool LinearGates
			{
				get 
				{
					return validMap && ((map[addressLinearGates] & maskLinearGates) == maskLinearGates);

				}
			}

			public bool CustomThresholdGates
			{
				get 
				{
					return validMap && ((map[addressCTG] & maskCTG) == maskCTG);

				}
			}

			public bool RelativeThresholdGates
			{
				get 
				{
					return validMap && ((map[addressRTG] & maskRTG) == maskRTG);
				}
			}

		}
	}
}
