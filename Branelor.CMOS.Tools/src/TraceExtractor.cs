/*
 * Cuts the traces of each ROI's sensors out of a packet of blocks. The work is done under the
 * settings' UpdateSettings lock, so ROIs cannot change partway through. For each sensor, every
 * block whose region contains it supplies that sensor's trace, using offsets local to the block.
 * The traces are grouped into one RawDataPacket per ROI id. The result has an entry for every ROI,
 * even one with no sensors found.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Branelor.CMOS.Base;
using Branelor.CMOS.DeviceSettings;
using Branelor.DataStream;
using Branelor.InstrumentBase;
using System.Threading;

namespace Branelor.CMOS.Tools
{
	public class TraceExtractor
	{
		public SettingsTraceExtractor Settings { get; private set; }

		public TraceExtractor()
		{
			Settings = new SettingsTraceExtractor();
		}

		public Dictionary<int, RawDataPacket<T>> Process<T>(Dictionary<int, DataBlock<T>> packet, CancellationToken cancellationToken, IProgress<int> progress) where T : struct
		{
			var packets = new Dictionary<int, RawDataPacket<T>>();

			lock (Settings.UpdateSettings)
			{
				long from = -1;
				long till = -1;
				foreach (int roiID in Settings.Rois.Keys)
				{
					var chunks = new Dictionary<int, DataChunk<T>>();
					foreach (InfoSensor sensor in Settings.Rois[roiID])
					{
						foreach (DataBlock<T> blk in packet.Values)
						{
							// From and till are overwritten on each block visit, so each ROI
							// packet carries the times of the last block seen. They stay -1 only
							// if no block has been visited yet.
							from = blk.Meta.From;
							till = blk.Meta.To;
							if (blk.Meta.Region.Containes(sensor.GridX, sensor.GridY))
							{
								// Grid coordinates are turned into block-local offsets, e.g. GridX
								// 35 in a region with Left 32 gives x 3.
								int x = sensor.GridX - blk.Meta.Region.Left;
								int y = sensor.GridY - blk.Meta.Region.Top;
								var traces = blk.Get(x, y);
								var chunk = new DataChunk<T>(sensor.ID, from, false, traces);
								// A sensor found in the regions of two blocks would make Add throw
								// for the duplicate ID.
								chunks.Add(sensor.ID, chunk);
							}
						}
					}
					packets.Add(roiID, new RawDataPacket<T>(from, till, chunks));
				}
			}
			return packets;
		}
	}
}
