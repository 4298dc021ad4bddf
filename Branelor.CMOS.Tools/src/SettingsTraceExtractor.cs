/*
 * Keeps the trace-extraction ROIs: each ROI id maps to a list of sensors, and every change goes
 * through the UpdateSettings lock. AddRoi, SetRoi and RemoveRoi raise matching events while still
 * holding that lock, so handlers run before any other locked caller can change the ROIs. Copy
 * replaces the whole set with fresh lists taken from another instance and then calls NotifyReset.
 * The ROIs are not serialised: ToArray, ToObject and GetH5DataType carry no fields.
 */
using System;
using System.Collections.Generic;
using Branelor.CMOS.Base;
using Branelor.DataStream;

namespace Branelor.CMOS.Tools
{
	public class SettingsTraceExtractor : SettingsBase
	{
		public static string Type = "SettingsTraceExtractor";
		public static System.Guid TypeID = new System.Guid("ECB8841E-AE1E-4B23-BAFB-FBA57D6BF6B6");

		public SettingsTraceExtractor()
		{
			Version = 1;
			Notify = true;
		}

		/// <summary>
		/// Keyed by ROI id. TraceExtractor reads this under the same lock to build one output
		/// packet per key.
		/// </summary>
		internal Dictionary<int, List<InfoSensor>> Rois = new Dictionary<int, List<InfoSensor>>();

		/// <summary>
		/// Shared lock object. TraceExtractor also takes it, so ROI edits cannot happen in the
		/// middle of an extraction.
		/// </summary>
		internal object UpdateSettings = new object();

		public class PlotEventArgs
		{
			public int ID { get; private set; }
			public List<InfoSensor> Sensors { get; private set; }

			public PlotEventArgs(int id, List<InfoSensor> sensors)
			{
				ID = id;
				Sensors = sensors;
			}
		}

		public event Action<PlotEventArgs> EvtRoiAdded;
		public event Action<PlotEventArgs> EvtRoiChanged;
		public event Action<PlotEventArgs> EvtRoiRemoved;

		public override void Copy(SettingsBase copyFrom)
		{
			if (copyFrom is SettingsTraceExtractor)
			{
				SettingsTraceExtractor settings = copyFrom as SettingsTraceExtractor;

				lock (UpdateSettings)
				{
					Rois.Clear();
					// Each list is copied into a new list, so later adds to or removes from the
					// source lists do not show up here, though the InfoSensor items are shared.
					foreach (int id in settings.Rois.Keys)
					{
						Rois.Add(id, new List<InfoSensor>(settings.Rois[id]));
					}
				}

				NotifyReset();
			}
		}

		/// <summary>
		/// The ROIs are the only state and are set at run time, so the HDF5 row has no fields.
		/// </summary>
		public override byte[] ToArray()
		{
			return new byte[0];
		}

		public override void ToObject(byte[] buffer, int version)
		{
		}

		public override List<Tuple<string, enRawDataType>> GetH5DataType()
		{
			return new List<Tuple<string, enRawDataType>>();
		}

		public void RemoveRois()
		{
			lock (UpdateSettings)
			{
				Rois.Clear();
			}
		}

		public bool HasRoi(int id)
		{
			return Rois.ContainsKey(id);
		}

		/// <summary>
		/// An id that is already present is ignored and no event is raised. Use SetRoi to replace
		/// its sensors.
		/// </summary>
		public void AddRoi(int id, List<InfoSensor> sensors)
		{
			lock (UpdateSettings)
			{
				if (!Rois.ContainsKey(id))
				{
					Rois.Add(id, sensors);
					EvtRoiAdded?.Invoke(new PlotEventArgs(id, sensors));
				}
			}
		}

		/// <summary>
		/// Only existing ids are replaced. An unknown id is a silent no-op with no event.
		/// </summary>
		public void SetRoi(int id, List<InfoSensor> sensors)
		{
			lock (UpdateSettings)
			{
				if (Rois.ContainsKey(id))
				{
					Rois[id] = sensors;
					EvtRoiChanged?.Invoke(new PlotEventArgs(id, sensors));
				}
			}
		}

		public void RemoveRoi(int id)
		{
			lock (UpdateSettings)
			{
				if (Rois.ContainsKey(id))
				{
					// The event fires before the entry is removed, so a handler still finds the
					// ROI in Rois and gets its sensor list.
					EvtRoiRemoved?.Invoke(new PlotEventArgs(id, Rois[id]));
					Rois.Remove(id);
				}
			}
		}
	}
}
