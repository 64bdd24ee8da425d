using System;

namespace nsNorriRix.nsHardware.nsAL8XG
{
	public abstract partial class AL8XG
	{
		/// <summary>
		/// Parses one trigger's record of a DMA block, as ProgramAcqSection and
		/// ProgramProcessingSection sized it: the waveform (isDMAWaveformLength bytes, or
		/// isDMAFullWaveformLength on every FullWaveFormDownloads-th trigger; two channels
		/// interleave A and B bytes, one channel is contiguous), then the marker dword 0x004467xx
		/// (the clock pad, kept as Status), then, when processing is enabled, the 4 follower words
		/// and 5 words per enabled gate, peak detector by peak detector. Each gate result goes to
		/// the result channel the gate was programmed on; every channel gets the follower results.
		/// Times over the extra start samples are reduced by them, as the full waveform is.
		/// </summary>
		/// <param name="data">The DMA block</param>
		/// <param name="Offset">Where this trigger's record starts</param>
		/// <param name="ap">The programmed acquisition parameters</param>
		/// <param name="SizeOfResult">The size of the record in bytes</param>
		/// <returns>The result of this trigger</returns>
		protected virtual Result8MultiChannel ParseReturnData(byte[] data, int Offset, AcqParams_AL8XG ap, out int SizeOfResult)
		{
			int exsamples = ap.isExtraStartSamples_SR;
			bool fullwaveform = ap.FullWaveFormDownloads > 0 && (ap.ProcessedTriggers % ap.FullWaveFormDownloads) == 0;
			int wavelength = fullwaveform ? ap.AcqLength : ap.WaveformLength;
			int dmawavelength = fullwaveform ? ap.isDMAFullWaveformLength : ap.isDMAWaveformLength;

			int marker = BitConverter.ToInt32(data, Offset + dmawavelength);
			if ((marker & 0x00FFFF00) != 0x00446700)
			{
				LogMessage(tsMainTrace.TraceError, marker.ToString("X8") + " at " + (Offset + dmawavelength).ToString(), "Invalid Marker DWord");
				throw new exInvalidMarkerDWord(marker.ToString("X8"));
			}

			ProcessingSetup ps = ap.Processing;
			int[] NumGates = new int[Constants.NumChannels];
			for (int c = 0; c < NumGates.Length; c++)
				NumGates[c] = ps.NumberOfGatesOnChannel(c);
			Result8MultiChannel r = BuildNewResult(ap, wavelength, NumGates);
			ParseWaveformData(data, Offset, wavelength, fullwaveform ? exsamples * Constants.NumChannels : 0, r, ap);
			foreach (Result8 ch in r.Channel)
			{
				ch.FullWaveform = fullwaveform;
				ch.Status = marker;
			}

			int offset = Offset + dmawavelength + 4;
			if (ps.Enable)
			{
				for (int f = 0; f < 4; f++, offset += 4)
					foreach (Result8 ch in r.Channel)
					{
						ch.Followers[f].SetData(BitConverter.ToUInt32(data, offset));
						if (ch.Followers[f].TOF > exsamples)
							ch.Followers[f].TOF -= exsamples;
					}

				int[] next = new int[NumGates.Length];
				uint[] gr = new uint[5];
				for (int i = 0; i < ps.PeakDetectors.Length; i++)
				{
					HWGateResult last = null;
					for (int k = 0; k < ps.PeakDetectors[i].NumberOfEnabledGates; k++, offset += 20)
					{
						GateSetup g = ps.PeakDetectors[i].Gates[k];
						for (int j = 0; j < 5; j++)
							gr[j] = BitConverter.ToUInt32(data, offset + 4 * j);
						HWGateResult hwgr = new HWGateResult(gr);
						hwgr.Enabled = true;
						hwgr.Name = g.GateName;
						// The first gate of a detector starts from its reference (the trigger or a
						// follower's crossing), less the negative offset delay; every later gate
						// from the end of the gate before it.
						if (last == null)
						{
							int reference = (int)ps.PeakDetectors[i].Reference;
							int lastStart = (reference == 0) ? 0 : ps.FollowerStart(reference - 1, r.Channel[0].Followers);
							hwgr.Start = g.Offset + lastStart - ps.NegativeOffsetDelay;
						}
						else
							hwgr.Start = g.Offset + last.Start + last.Length;
						hwgr.Length = g.Length;
						hwgr.Threshold = g.Threshold;
						hwgr.FromAcqStart(exsamples);
						r.Channel[g.Channel].Gates[next[g.Channel]++] = hwgr;
						last = hwgr;
					}
				}
			}
			SizeOfResult = offset - Offset;
			return r;
		}
	}
}
