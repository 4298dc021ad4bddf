/*
 * Detects spikes by threshold crossing and returns them grouped by sensor ID. The double overload
 * handles ROI blocks and estimates noise from each trace on its own. The short overload handles
 * raw packets: it removes each trace's mean and gets noise from EstimateNoise, which can build up
 * samples across packets in the shared noise and noiseData dictionaries, depending on the timing
 * mode. After a crossing, the spike is aligned inside the dead-time window, a waveform is cut out
 * if requested, and the scan jumps ahead by the dead time. StartNoiseMeasure, also called from the
 * settings' reset event, makes the next SingleInterval packet start a new noise window.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Linq;
using ZenviLia;
using Branelor.DataStream;
using Branelor.DataTypes;
using System.Runtime.CompilerServices;

namespace Branelor.CMOS.Tools
{
	public enum enSpikeDetectionMethod { Threshold }

	public enum enSpikePolarity { Positive, Negative, Absolute }

	public enum enSpikeAlignment { Crossing, Max, Min, AbsoluteMax, MaxSlope, MinSlope }

	public enum enNoiseMeasure { StandardDeviation, MedianAbsoluteDeviation }

	public enum enNoiseMeasureTiming { Continuous, SingleInterval, RepeatInterval }

	public class SpikeDetector
	{
		public SettingsSpikeDetector Settings { get; set; }

		private object spikeContainerAccess = new object();
		private object noiseContainerAccess = new object();
		/// <summary>
		/// Packet start time of the current noise window. EstimateNoise compares each packet's From
		/// against it.
		/// </summary>
		private long startNoiseMeasureTimeStamp;
		/// <summary>
		/// True at construction, so the first SingleInterval packet opens a window without an
		/// explicit StartNoiseMeasure call.
		/// </summary>
		private bool startNoiseMeasure = true;
		/// <summary>
		/// Latest noise estimate per sensor ID. It is reused once the window has passed.
		/// </summary>
		private Dictionary<int, double> noise = new Dictionary<int, double>();
		/// <summary>
		/// Samples gathered per sensor during the window. It always gets a key at the same time as
		/// noise.
		/// </summary>
		private Dictionary<int, List<short>> noiseData = new Dictionary<int, List<short>>();

		public SpikeDetector()
		{
			Settings = new SettingsSpikeDetector("SettingsSpikeDetector");
			Settings.EvtResetNoiseMeasure += OnSettingsEvtResetNoiseMeasure;
		}

		private void OnSettingsEvtResetNoiseMeasure()
		{
			StartNoiseMeasure();
		}

		public void StartNoiseMeasure()
		{
			startNoiseMeasure = true;
		}


		/// <summary>
		/// Noise is computed per trace and never stored, so the packet-spanning timing modes do not
		/// apply here.
		/// </summary>
		public Dictionary<int, List<Spike>> Process(Dictionary<int, DataBlock<double>> sensorData, CancellationToken cancellationToken, IProgress<int> progress)
		{
			var detectedEvents = new Dictionary<int, List<Spike>>();

			foreach (int roiID in sensorData.Keys)
			{
				var from = sensorData[roiID].Meta.From;
				var tick = sensorData[roiID].Meta.Tick;

				// Converts times to samples by truncation, e.g. DeadTime 1000 with tick 50 gives
				// 20 samples; a dead time below one tick still skips one sample.
				int deadTicks = Math.Max(1, (int)(Settings.DeadTime / tick));
				// Pre and post windows are truncated to whole samples, e.g. 1100 with tick 50
				// gives 22.
				int extractWfPre = (int)(Settings.PreDetectionInterval / tick);
				int extractWfPost = (int)(Settings.PostDetectionInterval / tick);

				bool extractWaveform = Settings.ExtractWaveform;
				var spikeDetectionMethod = Settings.SpikeDetectionMethod;
				double thresh = Settings.Threshold;
				var pol = Settings.Polarity;
				var align = Settings.SpikeAlignment;
				enNoiseMeasure noiseMeasure = Settings.NoiseMeasure;
				object peakListLock = new object();
				Progress<int> axisProgress = new Progress<int>();
				// Number of traces in the ROI, used as the progress denominator, e.g. a 10 x 10
				// block makes each trace add 1%.
				int traces = sensorData[roiID].Dims[1] * sensorData[roiID].Dims[2];
				int traceCounter = 0;
				sensorData[roiID].ApplyAlongAxis((trace, col, row) =>
				{
					int sensorID = sensorData[roiID].Meta.SensorID[col, row];
					progress.Report(100 * (++traceCounter) / traces);
					double noise;
					if (spikeDetectionMethod == enSpikeDetectionMethod.Threshold)
					{
						switch (noiseMeasure)
						{
							case enNoiseMeasure.StandardDeviation:
								noise = FilterMath.Std(trace);
								break;
							case enNoiseMeasure.MedianAbsoluteDeviation:
								noise = FilterMath.MedianAbsoluteDeviation(trace) * 1.4826; // scale consistent with estimate of std, see https://en.wikipedia.org/wiki/Median_absolute_deviation#relation_to_standard_deviation
								break;
							default: // no noise estimation
								// A noise of 0 makes the threshold 0, so with Positive polarity
								// every sample above zero counts as a crossing.
								noise = 0;
								break;
						}
					}
					else // corresponds to default for a simple amplitude threshold
					{
						noise = 1;
					}

					bool conditionMatched = false;
					var detected = new List<Spike>();
					// do spike detection
					for (int t = 0; t < trace.Length; )
					{
						switch (pol)
						{
							case enSpikePolarity.Positive:
								conditionMatched = trace[t] > thresh * noise;
								break;
							case enSpikePolarity.Negative:
								conditionMatched = trace[t] < -thresh * noise;
								break;
							case enSpikePolarity.Absolute:
								conditionMatched = Math.Abs(trace[t]) > thresh * noise;
								break;
							default:
								conditionMatched = false;
								break;
						}

						if (conditionMatched) // spike found
						{
							int s; // sample index of aligned spike
							switch (align)
							{
								case enSpikeAlignment.Crossing:
									s = t;
									break;
								case enSpikeAlignment.AbsoluteMax:
									// Alignment picks the extreme value between the crossing and
									// crossing plus deadTicks, capped at the trace length, so s
									// never comes before t.
									s = FilterMath.ArgMax(FilterMath.Abs(trace), t, Math.Min(t + deadTicks, trace.Length));
									break;
								case enSpikeAlignment.Max:
									s = FilterMath.ArgMax(trace, t, Math.Min(t + deadTicks, trace.Length));
									break;
								case enSpikeAlignment.Min:
									s = FilterMath.ArgMin(trace, t, Math.Min(t + deadTicks, trace.Length));
									break;
								case enSpikeAlignment.MaxSlope:
									s = FilterMath.ArgMax(FilterMath.Differences(trace), t, Math.Min(t + deadTicks, trace.Length));
									break;
								case enSpikeAlignment.MinSlope:
									s = FilterMath.ArgMin(FilterMath.Differences(trace), t, Math.Min(t + deadTicks, trace.Length));
									break;
								default:
									s = t;
									break;
							}

							// check if detection point is not too close to edge of data frame
							if ((s - extractWfPre >= 0) && (s + extractWfPost < trace.Length))
							{
								long timeStamp = from + s * tick;
								if (extractWaveform)
								{
									var waveform = new double[extractWfPost + extractWfPre];
									// (timeStamp - from) / tick equals s again, so the copy starts
									// at s - pre, and the aligned sample sits at waveform index
									// pre.
									Array.Copy(trace, (timeStamp - from) / tick - extractWfPre, waveform, 0, extractWfPre + extractWfPost);
									detected.Add(new Spike(sensorID, timeStamp, waveform));
								}
								else
								{
									detected.Add(new Spike(sensorID, timeStamp));
								}
							}
							// The skip is measured from the crossing t, not from the aligned s, so
							// the next search starts deadTicks after the crossing.
							t += deadTicks;
						}
						else
						{
							t++;
						}
					}
					lock (peakListLock)
					{
						// Sensors without spikes get no entry. A sensor ID that appears in two
						// ROIs is given the spikes found in the last of them.
						if (detected.Count > 0)
							detectedEvents[sensorID] = detected;
					}
				}, 0, axisProgress);
			}
			return detectedEvents;
		}

		/// <summary>
		/// From and Tick of the first block set the sample counts for every block, so the packet
		/// needs at least one block.
		/// </summary>
		public Dictionary<int, List<Spike>> Process(Dictionary<int, DataBlock<short>> packet, CancellationToken cancellationToken, IProgress<int> progress)
		{
			var sensorIDs = new List<int>(packet.Keys);
			var from = packet[sensorIDs[0]].Meta.From;
			var tick = packet[sensorIDs[0]].Meta.Tick;

			bool extractWaveform = Settings.ExtractWaveform;
			var align = Settings.SpikeAlignment;
			int extractWfPre = (int)(Settings.PreDetectionInterval / tick);
			int extractWfPost = (int)(Settings.PostDetectionInterval / tick);

			double thresh = Settings.Threshold;
			int deadTicks = Math.Max(1, (int)(Settings.DeadTime / tick));

			var pol = Settings.Polarity;
			var noiseMeasure = Settings.NoiseMeasure;
			var noiseMeasureTiming = Settings.NoiseMeasureTiming;
			long noiseMeasureDuration = Settings.NoiseMeasureDuration;
			long noiseMeasureRepeating = Settings.NoiseMeasureRepeatInterval;

			// The window restarts only once per StartNoiseMeasure request. Otherwise it keeps
			// running across packets.
			if (noiseMeasureTiming == enNoiseMeasureTiming.SingleInterval)
			{
				if (startNoiseMeasure)
				{
					noiseData.Clear();
					noise.Clear();
					startNoiseMeasureTimeStamp = from;
					startNoiseMeasure = false;
				}
			}
			else if (noiseMeasureTiming == enNoiseMeasureTiming.RepeatInterval)
			{
				// The window restarts whenever a packet starts on an exact multiple of the repeat
				// interval, e.g. interval 1,000,000 with packets at 0, 500,000 and 1,000,000
				// restarts at 0 and 1,000,000. A zero interval makes % throw.
				if ((from%noiseMeasureRepeating) == 0)
				{
					noiseData.Clear();
					noise.Clear();
					startNoiseMeasureTimeStamp = from;
				}
			}

			Dictionary<int, List<Spike>> detectedEvents = new Dictionary<int, List<Spike>>();
			foreach (var data in packet.Values)
			{
				data.AnalyzeAlongAxis((trace, col, row) =>
				{
					int sensorID = data.Meta.SensorID[col, row];
					double mean = FilterMath.Mean(trace);
					// The threshold then applies to the deviation from this packet's own mean, and
					// the mean-free samples are what EstimateNoise stores.
					trace = FilterMath.Subtract(trace, mean);
					// estimate threshold
					double noise = EstimateNoise(noiseMeasure, noiseMeasureTiming, noiseMeasureDuration, sensorID, data.Meta.From, trace);

					// find spikes
					bool conditionMatched = false;
					var detected = new List<Spike>();
					for (int s = 0; s < trace.Length; )
					{
						switch (pol)
						{
							case enSpikePolarity.Positive:
								conditionMatched = trace[s] > thresh * noise;
								break;
							case enSpikePolarity.Negative:
								conditionMatched = trace[s] < -thresh * noise;
								break;
							case enSpikePolarity.Absolute:
								conditionMatched = Math.Abs((double)trace[s]) > thresh * noise;
								break;
							default:
								conditionMatched = false;
								break;
						}
						if (conditionMatched) // spike found
						{
							// Same alignment rule as the double overload, shared through
							// AlignSpike.
							int frame = AlignSpike(align, s, deadTicks, trace);

							// The time comes from this block's own From and Tick, not from the
							// first block used for the sample counts.
							long timeStamp = data.Meta.From + frame * data.Meta.Tick;
							if (extractWaveform)
							{
								// check if detection point is not too close to edge of data frame
								if ((frame - extractWfPre >= 0) && ((frame + extractWfPost) < trace.Length))
								{
									var waveform = new double[extractWfPost + extractWfPre];
									Array.Copy(trace, frame - extractWfPre, waveform, 0, extractWfPre + extractWfPost);
									// Raw samples are scaled by the sensor's conversion factor
									// divided by 1000, e.g. a factor of 500 halves each value.
									waveform = FilterMath.Multiply(waveform, (double)data.Meta.ConversionFactor[col, row] / 1000.0);
									detected.Add(new Spike(sensorID, timeStamp, waveform));
								}
							}
							else
							{
								detected.Add(new Spike(sensorID, timeStamp));
							}
							s += deadTicks;
						}
						else
						{
							s++;
						}
					}
					if (detected.Count > 0)
					{
						// Guards the shared result dictionary, because the callback may run for
						// several traces at once.
						lock (spikeContainerAccess)
						{
							detectedEvents[sensorID] = detected;
						}
					}
				}, 0, progress);
			}
			return detectedEvents;
		}

		/// <summary>
		/// Continuous mode estimates noise from this trace alone. The other modes add samples to a
		/// per-sensor buffer while the packet start is within noiseMeasureDuration of the window
		/// start, or while the sensor has no stored value, and after that reuse the last stored
		/// value.
		/// </summary>
		private double EstimateNoise(enNoiseMeasure noiseMeasure, enNoiseMeasureTiming noiseMeasureTiming, long noiseMeasureDuration, int sensorID, long dataFrom, short[]trace)
		{
			// In Continuous mode this trace is the only input and nothing is stored, so calls for
			// different sensors share no state.
			double result = 0;
			if (noiseMeasureTiming==enNoiseMeasureTiming.Continuous)
			{
				switch (noiseMeasure)
				{
					case enNoiseMeasure.StandardDeviation:
						result = FilterMath.Std(trace);
						break;
					case enNoiseMeasure.MedianAbsoluteDeviation:
						result = FilterMath.MedianAbsoluteDeviation(trace) * 1.4826; // scale consistent with estimate of std, see https://en.wikipedia.org/wiki/Median_absolute_deviation#relation_to_standard_deviation
						break;
					default: // no noise estimation
						result = 0;
						break;
				}
				return result;
			}

			lock (noiseContainerAccess)
			{
				// Example: with the window starting at 0 and duration 2,000,000, packets from 0 up
				// to 2,000,000 add samples, and later packets reuse the stored value. A sensor
				// first seen after the window gets an estimate from its first trace only.
				if ((dataFrom-startNoiseMeasureTimeStamp)<= noiseMeasureDuration || !noise.ContainsKey(sensorID))
				{
					if (!noiseData.ContainsKey(sensorID))
					{
						noiseData.Add(sensorID, new List<short>());
						noise.Add(sensorID, 0);
					}
					noiseData[sensorID].AddRange(trace);
					switch (noiseMeasure)
					{
						case enNoiseMeasure.StandardDeviation:
							// The estimate is recomputed over every sample gathered so far, so
							// each call costs more as the window fills.
							noise[sensorID] = FilterMath.Std(noiseData[sensorID].ToArray());
							break;
						case enNoiseMeasure.MedianAbsoluteDeviation:
							noise[sensorID] = FilterMath.MedianAbsoluteDeviation(noiseData[sensorID].ToArray()) * 1.4826; // scale consistent with estimate of std, see https://en.wikipedia.org/wiki/Median_absolute_deviation#relation_to_standard_deviation
							break;
						default: // no noise estimation
							noise[sensorID] = 0;
							break;
					}
				}
				return noise[sensorID];
			}
		}

		/// <summary>
		/// Returns a sample index in the trace, starting at the crossing frame and looking no
		/// further than frame plus deadTicks, capped at the trace length.
		/// </summary>
		private int AlignSpike(enSpikeAlignment align, int frame, int deadTicks, short[] trace)
		{
			switch (align)
			{
				case enSpikeAlignment.Crossing:
					return frame;
				case enSpikeAlignment.AbsoluteMax:
					return FilterMath.ArgMax(FilterMath.Abs(trace), frame, Math.Min(frame + deadTicks, trace.Length));
				case enSpikeAlignment.Max:
					return FilterMath.ArgMax(trace, frame, Math.Min(frame + deadTicks, trace.Length));
				case enSpikeAlignment.Min:
					return FilterMath.ArgMin(trace, frame, Math.Min(frame + deadTicks, trace.Length));
				case enSpikeAlignment.MaxSlope:
					return FilterMath.ArgMax(FilterMath.Differences(trace), frame, Math.Min(frame + deadTicks, trace.Length));
				case enSpikeAlignment.MinSlope:
					return FilterMath.ArgMin(FilterMath.Differences(trace), frame, Math.Min(frame + deadTicks, trace.Length));
				default:
					return frame;
			}

		}
	}
}
