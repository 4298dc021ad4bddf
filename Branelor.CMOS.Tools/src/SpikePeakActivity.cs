/*
 * Finds activity centres on the sensor grid. Each sensor's spike count is written into a map of
 * grid size, which can be Gaussian-smoothed. Local maxima of that map are kept only where the
 * unsmoothed count reaches MinimumSpikes. The result is the IDs of the sensors at those maxima.
 * SettingsCMosMea must be set before Process, because the grid size and the sensor lookups come
 * from it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Branelor.DataStream;
using Branelor.DataTypes;
using ZenviLia;
using Branelor.CMOS.DeviceSettings;
using Branelor.CMOS.Base;
using Branelor.InstrumentBase;

namespace Branelor.CMOS.Tools
{
	public enum enActivityType { MaxAmplitude, MeanAmplitude, SpikeCount, offline }

	public enum enExtractMethod { SpatialFilter }

	public class SpikePeakActivity
	{
		public SettingsSpikePeakActivity Settings { get; set; }
		public SettingsCMOSMea SettingsCMosMea { get; set; }

		public SpikePeakActivity()
		{
			Settings = new SettingsSpikePeakActivity("SpikePeakActivity");
		}

		// Process data
		public List<int> Process(Dictionary<int, List<Spike>> spikes)
		{
			var peaks = new List<int>(); // store sensor IDs of peaks

			if (Settings.ExtractMethod == enExtractMethod.SpatialFilter)
			{
				var activityMap = new DataBlock<double>(new int[] { 1, SettingsCMosMea.SensorFrame.Width, SettingsCMosMea.SensorFrame.Height }, new DataBlockMeta());
				foreach (int sensorID in spikes.Keys)
				{
					Branelor.InstrumentBase.InfoSite sensor = SettingsCMosMea.GetSensorInfo(sensorID);
					// Sensor grid coordinates start at 1 and the map starts at 0, hence the minus
					// one here and the plus one when mapping maxima back.
					activityMap.Set(0, sensor.GridX - 1, sensor.GridY - 1, spikes[sensorID].Count);
				};
				DataBlock<double> smoothed = activityMap;

				if (Settings.SpatialFilterSmoothing > 0) // apply Gaussian Filter
				{
					// Smoothing works on a copy, so activityMap keeps the raw counts used by the
					// MinimumSpikes filter.
					smoothed = new DataBlock<double>(activityMap);
					ZenviLia.SpaceFilter.Gaussian.ApplyStatic(smoothed, (double)Settings.SpatialFilterSmoothing, BorderHandlingMethod.Nearest);
				}

				var localMax = FilterMath.FindLocalMax(smoothed.Get2D(0));
				// Maxima are found on the smoothed map but judged by the raw count, e.g. a
				// smoothed peak over a sensor with 2 spikes is dropped when MinimumSpikes is 3.
				foreach (var max in localMax.Where(tuple => activityMap.Get(0, tuple.Item1, tuple.Item2) >= Settings.MinimumSpikes))
				{
					int peakSensor = SettingsCMosMea.GetSensorInfo(max.Item1 + 1, max.Item2 + 1).ID;
					peaks.Add(peakSensor);
				}
			}
			return peaks;
		}
	}
}
