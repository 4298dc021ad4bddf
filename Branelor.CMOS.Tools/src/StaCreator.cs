/*
 * Builds spike-triggered sums. Each sensor with at least MinimumEventCount spike timestamps gets
 * an entry in stas the first time it is seen. Then, for each of its spike times, the block's data
 * around that time is added to the entry through stas.Sum. Sensors are handled in parallel. The
 * buffer overload repeats this for each block in sensorData, with the progress counter reset once
 * per Process call.
 */
using Branelor.CMOS.Base;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Branelor.DataStream;

namespace Branelor.CMOS.Tools
{
	public class StaCreator
	{
		public SettingsStaCreator Settings { get; set; }

		public StaCreator()
		{
			Settings = new SettingsStaCreator("SettingsStaCreator");
		}

		/// <summary>
		/// Spikes summed so far. It is shared by the parallel loop and used as the progress
		/// numerator.
		/// </summary>
		int progressCounter=0;

		public void Process(DataBufferTimestamp timeStamps, DataBufferSensor<double> sensorData, DataBufferSta stas, CancellationToken cancellationToken, IProgress<int> progress)
		{
			progressCounter = 0;
			foreach (var blk in sensorData.Entities.Values)
			{
				ProcessBlock(timeStamps, blk, stas, cancellationToken, progress);
			}
		}

		// process when there is only a single DataBlock
		public void Process(DataBufferTimestamp timeStamps, DataBlock<double> block, DataBufferSta stas, CancellationToken cancellationToken, IProgress<int> progress)
		{
			progressCounter = 0;
			ProcessBlock(timeStamps, block, stas, cancellationToken, progress);
		}

		private void ProcessBlock(DataBufferTimestamp timeStamps, DataBlock<double> block, DataBufferSta stas, CancellationToken cancellationToken, IProgress<int> progress)
		{
			var sensorIDs = new List<int>();
			foreach (int sensorID in timeStamps.Keys)
			{
				if (timeStamps.Get(sensorID).Count >= Settings.MinimumEventCount)
				{
					sensorIDs.Add(sensorID);
				}
			}
			// Total spikes over the selected sensors, used as the progress denominator.
			int spikeCount = sensorIDs.Sum(sensorID => timeStamps.Get(sensorID).Count);

			Parallel.ForEach(sensorIDs, (sensorID, loopstate) =>
			{
				var spikeTimes = timeStamps.Get(sensorID);
				if (!stas.Exist(sensorID))
				{
					// Length in samples of the pre-plus-post window, e.g. pre 5000, post 10000 and
					// tick 50 give 300. The other two dimensions are taken from the block.
					int[] dims = new int[] { (int)((Settings.PreSpikeInterval + Settings.PostSpikeInterval) / block.Meta.Tick), block.Dims[1], block.Dims[2] };
					var meta = new DataBlockMeta(block.Meta);
					// The STA time axis is relative to the spike, running from minus
					// PreSpikeInterval to PostSpikeInterval.
					meta.From = -Settings.PreSpikeInterval;
					meta.To = Settings.PostSpikeInterval;
					stas.Create(sensorID, meta, dims);
				}

				foreach (long spikeTime in spikeTimes)
				{
					stas.Sum(sensorID, block, spikeTime, Settings.PreSpikeInterval, Settings.PostSpikeInterval);

					progressCounter++;
					progress?.Report(progressCounter * 100 / spikeCount);
					// Cancellation is checked after each spike. Stop ends the parallel loop, but
					// iterations already running finish their current spike first.
					if (cancellationToken.IsCancellationRequested) loopstate.Stop();
				}
			});
		}
	}
}
