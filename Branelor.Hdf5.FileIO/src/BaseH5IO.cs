/*
 * Defines the shared naming scheme for the HDF5 files: each kind of file and stream object has a
 * fixed string name paired with a Guid. There are data and settings file types, an acquisition
 * type, and five stream families (sensor, channel, event, segment and spike), each with stream,
 * meta and data variants. Subclasses reach the file through File and the optional native h5File
 * handle, and Close releases both. GetItemCount turns a dataset shape of up to three dimensions
 * into an element count.
 */
using System;


namespace Branelor.Hdf5.FileIO
{
	public abstract class BaseH5IO
	{
		public static string StreamSubType = "SubType";

		/// <summary>
		/// Each name here is paired with the Guid on the following line. DataIOArray writes
		/// TypeSensorEntityData and its Guid into every dataset it creates, so editing a pair
		/// changes what new files contain.
		/// </summary>
		public static string DataFileType = "BranelorData";
		public static Guid DataFileTypeID = new Guid("CABB6CDD-47E0-417A-8E04-5664CBBC449B");

		public static string SettingsFileType = "BranelorSettings";
		public static Guid SettingsFileTypeID = new Guid("BBDBAB5F-5C91-406C-9632-12CB1CB38D60");

		public static string TypeAcquisition = "Acquisition";
		public static Guid TypeIDAcquisition = new Guid("650D88CE-9F24-4B20-AC2B-254DEFD12761");

		public static string TypeSensorStream = "SensorStream";
		public static Guid TypeIDSensorStream = new Guid("15E5A1FE-DF2F-421B-8B60-23EEB2213C45");

		public static string TypeSensorEntityMeta = "SensorMeta";
		public static Guid TypeIDSensorEntityMeta = new Guid("AB2AA189-2E72-4148-A2EF-978119223412");

		public static string TypeSensorEntityData = "SensorData";
		public static Guid TypeIDSensorEntityData = new Guid("49DA47DF-F397-4121-B5DA-35317A93E705");


		public static string TypeChannelStream = "ChannelStream";
		public static Guid TypeIDChannelStream = new Guid("9217AEB4-59A0-4D7F-BDCD-0371C9FD66EB");

		public static string TypeChannelEntityMeta = "ChannelMeta";
		public static Guid TypeIDChannelEntityMeta = new Guid("9E8AC9CD-5571-4EE5-BBFA-8E9D9C436DAA");

		public static string TypeChannelEntityData = "ChannelData";
		public static Guid TypeIDChannelEntityData = new Guid("5EFE7932-DCFE-49FF-BA53-25ACCFF5D622");


		public static string TypeEventStream = "EventStream";
		public static Guid TypeIDEventStream = new Guid("09F288A5-6286-4BED-A05C-02859BAEA8E3");

		public static string TypeEventEntityMeta = "EventMeta";
		public static Guid TypeIDEventEntityMeta = new Guid("8F58017A-1279-4D0F-80B0-78F2D80402B4");

		public static string TypeEventEntityData = "EventData";
		public static Guid TypeIDEventEntityData = new Guid("ABCA7B0C-B6CE-49FA-AD74-A20C352FE4A7");


		public static string TypeSegmentStream = "SegmentStream";
		public static Guid TypeIDSegmentStream = new Guid("DD6D8CBE-71A1-4FD1-8A0D-C58DC8EEA787");

		public static string TypeSegmentEntityMeta = "SegmentMeta";
		public static Guid TypeIDSegmentEntityMeta = new Guid("02961D89-A9A2-4B74-9B32-37F828A79973");

		public static string TypeSegmentEntityData = "SegmentData";
		public static Guid TypeIDSegmentEntityData = new Guid("890197AE-379B-42DD-BEFD-6FE750D9CFA6");


		public static string TypeSpikeStream = "SpikeStream";
		public static Guid TypeIDSpikeStream = new Guid("26EFE891-C075-409B-94F8-EB3A7DD68C94");

		public static string TypeSpikeEntityMeta = "SpikeMeta";
		public static Guid TypeIDSpikeEntityMeta = new Guid("E1D7616F-621C-4A26-8F60-A7E63A9030B7");

		public static string TypeSpikeEntityData = "SpikeData";
		public static Guid TypeIDSpikeEntityData = new Guid("3E8AAACC-268B-4057-B0BB-45D7DC9EC73B");

		/// <summary>
		/// Close calls this unconditionally, so it must be assigned before Close is called.
		/// </summary>
		public BranelorHdfFile File { get; internal set; }

		/// <summary>
		/// Optional low-level handle; Close closes and disposes it only when it is non-null.
		/// </summary>
		protected Hdf5File h5File;

		public void Close()
		{
			// The wrapper file is closed before the raw handle.
			File.Close();

			if(h5File != null)
			{
				h5File.Close();
				h5File.Dispose();
			}
		}

		/// <summary>
		/// Multiplies the extents of a shape with one to three dimensions; for example {2000, 13,
		/// 13} gives 338000. An empty array or one with more than three dimensions returns 0.
		/// </summary>
		public static ulong GetItemCount(ulong[] dims)
		{
			var items = 0ul;
			if(dims.Length == 1)
			{
				items = dims[0];
			}
			else if(dims.Length == 2)
			{
				items = dims[0]*dims[1];
			}
			else if(dims.Length == 3)
			{
				items = dims[0]*dims[1]*dims[2];
			}
			return items;
		}
	}
}
