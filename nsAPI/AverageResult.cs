namespace nsNorriRix.nsAPI
{
	/// <summary>
	/// The sample averaging of the boards' multi-trigger records; each board builds its averaged
	/// records and rounds the means its own way.
	/// </summary>
	internal static class RecordAverage
	{
		/// <summary>
		/// The mean, sample by sample, of the count records from start, over the records of the
		/// first one's kind (a full waveform is not averaged into gated ones). Aligned, each record
		/// is first shifted so that its first follower's crossing falls where the first record has
		/// it (when either found none, the record is not shifted). A sample is averaged over the
		/// records that reach it, and is 0 where none does. The mean is as long as the first
		/// record's waveform and on the indexer's 16-bit scale: an 8-bit mean is 256 times the
		/// mean of the bytes, so dividing it by 256 gives exactly the mean of the bytes.
		/// </summary>
		internal static double[] Mean(nsHardware.ResultBase[] records, int start, int count, bool aligned)
		{
			nsHardware.ResultBase first = records[start];
			double[] sum = new double[first.Waveform.Length];
			int[] n = new int[sum.Length];
			for (int k = start; k < start + count; k++)
			{
				nsHardware.ResultBase rk = records[k];
				if (rk.FullWaveform != first.FullWaveform)
					continue;
				int shift = 0;
				if (aligned && rk.Followers[0].Found && first.Followers[0].Found)
					shift = rk.Followers[0].TOF - first.Followers[0].TOF;
				for (int i = 0; i < sum.Length; i++)
				{
					if (i + shift >= 0 && i + shift < rk.Waveform.Length)
					{
						sum[i] += rk[i + shift];
						n[i]++;
					}
				}
			}
			for (int i = 0; i < sum.Length; i++)
				sum[i] = n[i] > 0 ? sum[i] / n[i] : 0;
			return sum;
		}

		/// <summary>
		/// The same mean of one channel of the count records from start.
		/// </summary>
		internal static double[] Mean(nsHardware.Result8MultiChannel[] records, int start, int count, int channel, bool aligned)
		{
			nsHardware.ResultBase[] group = new nsHardware.ResultBase[count];
			for (int k = 0; k < count; k++)
				group[k] = records[start + k].Channel[channel];
			return Mean(group, 0, count, aligned);
		}
	}
}
