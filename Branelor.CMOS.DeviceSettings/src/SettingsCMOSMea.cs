using Branelor.DataStream;
using Branelor.InstrumentBase;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Xml;

namespace Branelor.CMOS.DeviceSettings
{
    /// <summary>
    /// This setting class is used to store the chip properties and the supply voltages.

    /// This class does already contains structures for the information per site.
    /// Each row contains the information for one sensor or stimulation site. The
    /// sensors and stimulation sites are organized in grid (grid x, grid y).

    /// There is an abstraction layer between the grid id and the logical id (number
    /// of the sensor). Both ids are stored in the structure. Per default grid id
    /// and logical id are equal.
    /// </summary>
    public class SettingsCMOSMea : Settings
    {
        #region EVENTS

        public class ResetEventArgs : EventArgs
        {
            public SettingsCMOSMea Settings { get; private set; }

            public ResetEventArgs(SettingsCMOSMea settings)
            {
                Settings = settings;
            }
        }

        /// <summary>
        /// This event is raised after the settings have been read.
        /// </summary>
        public event Action<ResetEventArgs> EvtReset;

        /// <summary>
        /// This event is raised if the chip structure is reset.
        /// </summary>
        public event Action<ResetEventArgs> EvtResetChip;

        #endregion EVENTS

        private const string name = "SettingsCMOSMea";

        #region ATTRIBUTES

        public enChipType Type { get; set; }

        public string ChipName { get; set; }

        public string SerialNumber { get; set; }

        public string Layout { get; set; }

        public int GroundVoltage { get; set; }

        public int VDDIVoltage { get; set; }

        public int VDD3IVoltage { get; set; }

        public int SensorSourceDrainVoltage { get; set; }

        public int SensorSourceGateVoltage { get; set; }

        public int SensorSourceBulkVoltage { get; set; }

        public int BathVoltage { get; set; }

        public int GateVoltage { get; set; }

        public Frame SensorFrame { get; private set; }

        public Frame StimulationFrame { get; private set; }

        public List<int> StimulusIDs { get; private set; }

        public List<InfoSite> SensorSiteInfos { get; private set; }

        public List<InfoSite> StimulusSiteInfos { get; private set; }

        #endregion ATTRIBUTES

        #region CONSTRUCT

        public SettingsCMOSMea()
        {
            Version = 1;

            Type = enChipType.Unknown;

            ChipName = "";

            SerialNumber = "";

            Layout = "";

            SensorSourceDrainVoltage = -600000; // uV

            SensorSourceGateVoltage = -650000; // uV

            SensorSourceBulkVoltage = 0; //uV

            GroundVoltage = 0; //uV

            BathVoltage = 0; //uV

            GateVoltage = 0; //uV

            VDDIVoltage = 0; //uV

            VDD3IVoltage = 0; //uV

            // **** initialize frame with site informations and stimulus ids
            SensorFrame = new Frame();
            SensorSiteInfos = new List<InfoSite>();
            StimulusIDs = new List<int>();
            StimulationFrame = new Frame();
            StimulusSiteInfos = new List<InfoSite>();
        }

        #endregion CONSTRUCT

        #region FUNCTIONS

        public void Reset(SettingsCMOSMea source)
        {
            SensorSourceDrainVoltage = source.SensorSourceDrainVoltage;
            SensorSourceGateVoltage = source.SensorSourceGateVoltage;
            SensorSourceBulkVoltage = source.SensorSourceBulkVoltage;
            GroundVoltage = source.GroundVoltage;
            BathVoltage = source.BathVoltage;
            GateVoltage = source.GateVoltage;
            VDDIVoltage = source.VDDIVoltage;
            VDD3IVoltage = source.VDD3IVoltage;

            Reset(source.Type, source.ChipName, source.SerialNumber);
            Layout = source.Layout;
        }

        /// <summary>
        /// This function resets the chip realted attribbutes and will set its default frames
        /// and other default global values for the specified chip type.
        /// </summary>
        /// <param name="chipType">Specifies the chip type.</param>
        public void Reset(enChipType chipType, string chipName, string serialNumber)
        {
            Type = chipType;
            ChipName = chipName;
            SerialNumber = serialNumber;

            // **** reset chip parameter
            Layout = "";
            SensorSiteInfos.Clear();
            StimulusSiteInfos.Clear();
            StimulusIDs.Clear();

            if (Type != enChipType.Unknown)
            {
                if (Type == enChipType.nMos16)
                {
                    // **** set sensor frame
                    SensorFrame = new Frame(1, 1, 65, 65);
                    int sensorID = 1;
                    for (int gridX = SensorFrame.Left; gridX <= SensorFrame.Right; gridX++)
                    {
                        for (int gridY = SensorFrame.Top; gridY <= SensorFrame.Bottom; gridY++)
                        {
                            InfoSite sensor = new InfoSite();
                            sensor.ID = sensorID;
                            sensor.GridX = gridX;
                            sensor.GridY = gridY;
                            sensor.X = (gridX - 1) * 16;
                            sensor.Y = (gridY - 1) * 16;
                            sensor.Name = "(" + gridX.ToString() + "," + gridY.ToString() + ")";

                            // add sensor to list
                            SensorSiteInfos.Add(sensor);

                            // increment id
                            sensorID++;
                        }
                    }

                    // **** set stimulusIDs
                    StimulusIDs = new List<int>();
                    StimulusIDs.Add(1);
                    StimulusIDs.Add(2);
                    StimulusIDs.Add(3);

                    // **** set stimulus frame
                    StimulationFrame = new Frame(1, 1, 32, 32);
                    sensorID = 1;
                    for (int stimGridX = StimulationFrame.Left; stimGridX <= StimulationFrame.Right; stimGridX++)
                    {
                        for (int stimGridY = StimulationFrame.Top; stimGridY <= StimulationFrame.Bottom; stimGridY++)
                        {
                            InfoSite stimulus = new InfoSite();
                            stimulus.ID = sensorID;
                            stimulus.GridX = stimGridX;
                            stimulus.GridY = stimGridY;
                            stimulus.X = 0;
                            stimulus.Y = 0;
                            stimulus.Name = "(" + stimGridX.ToString() + "," + stimGridY.ToString() + ")";

                            // add stimulus site information to list
                            StimulusSiteInfos.Add(stimulus);

                            // increment id
                            sensorID++;
                        }
                    }
                }
                else if (Type == enChipType.nMos32)
                {

                    // **** set sensor frame
                    SensorFrame = new Frame(1, 1, 65, 65);
                    int sensorID = 1;
                    for (int gridX = SensorFrame.Left; gridX <= SensorFrame.Right; gridX++)
                    {
                        for (int gridY = SensorFrame.Top; gridY <= SensorFrame.Bottom; gridY++)
                        {
                            InfoSite sensor = new InfoSite();
                            sensor.ID = sensorID;
                            sensor.GridX = gridX;
                            sensor.GridY = gridY;
                            sensor.X = (gridX - 1) * 32;
                            sensor.Y = (gridY - 1) * 32;
                            sensor.Name = "(" + gridX.ToString() + "," + gridY.ToString() + ")";

                            // add sensor to list
                            SensorSiteInfos.Add(sensor);

                            // increment id
                            sensorID++;
                        }
                    }

                    // **** set stimulusIDs
                    StimulusIDs = new List<int>();
                    StimulusIDs.Add(1);
                    StimulusIDs.Add(2);
                    StimulusIDs.Add(3);

                    // **** set stimulus frame
                    StimulationFrame = new Frame(1, 1, 32, 32);
                    sensorID = 1;
                    for (int stimGridX = StimulationFrame.Left; stimGridX <= StimulationFrame.Right; stimGridX++)
                    {
                        for (int stimGridY = StimulationFrame.Top; stimGridY <= StimulationFrame.Bottom; stimGridY++)
                        {
                            InfoSite stimulus = new InfoSite();
                            stimulus.ID = sensorID;
                            stimulus.GridX = stimGridX;
                            stimulus.GridY = stimGridY;
                            stimulus.X = 0;
                            stimulus.Y = 0;
                            stimulus.Name = "(" + stimGridX.ToString() + "," + stimGridY.ToString() + ")";

                            // add stimulus site information to list
                            StimulusSiteInfos.Add(stimulus);

                            // increment id
                            sensorID++;
                        }
                    }
                }
            }

            EvtResetChip?.Invoke(new ResetEventArgs(this));
        }

        /// <summary>
        /// This function returns the InfoSite class for the selected ID.
        /// </summary>
        /// <param name="sensorID">This parameter specifies the sensor id.</param>
        public InfoSite GetSensorInfo(int sensorID)
        {
            foreach (InfoSite sensor in SensorSiteInfos)
            {
                if (sensor.ID == sensorID)
                    return sensor;
            }

            return new InfoSite();
        }

        /// <summary>
        /// This function returns the InfoSite class for the selected position in the grid.
        /// </summary>
        /// <param name="gridX">The x position in the grid.</param>
        /// <param name="gridY">The y position in the grid.</param>
        public InfoSite GetSensorInfo(int gridX, int gridY)
        {
            foreach (InfoSite sensor in SensorSiteInfos)
            {
                if (sensor.GridX == gridX && sensor.GridY == gridY)
                    return sensor;
            }

            return new InfoSite();
        }

        /// <summary>
        /// This function returns the InfoSite class for the selected ID.
        /// </summary>
        /// <param name="stimulusSiteID">This parameter specifies the stimulus site id.</param>
        public InfoSite GetStimulationSiteInfo(int stimulusSiteID)
        {
            foreach (InfoSite stim in StimulusSiteInfos)
            {
                if (stim.ID == stimulusSiteID)
                    return stim;
            }

            return new InfoSite();
        }

        /// <summary>
        /// This function returns the InfoSite class for the selected position in the grid.
        /// </summary>
        /// <param name="gridX">The x position in the grid.</param>
        /// <param name="gridY">The y position in the grid.</param>
        public InfoSite GetStimulationSiteInfo(int gridX, int gridY)
        {
            foreach (InfoSite stim in StimulusSiteInfos)
            {
                if (stim.GridX == gridX && stim.GridY == gridY)
                    return stim;
            }

            return new InfoSite();
        }

        /// <summary>
        /// This function returns true if the specified id is included in the given frame.
        /// </summary>
        /// <param name="frame">The frame.</param>
        /// <param name="sensorID">The sensor id.</param>
        public bool Contains(Frame frame, int sensorID)
        {
            InfoSite sensor = GetSensorInfo(sensorID);

            if (frame.Containes(sensor.GridX, sensor.GridY))
                return true;

            return false;
        }

        /// <summary>
        /// This function translates the sensor position to a position in the frame and returns the id.
        /// </summary>
        /// <param name="frame">The frame.</param>
        /// <param name="sensorID">The sensor id.</param>
        public int GetFrameDataIndex(Frame frame, int sensorID)
        {
            int dataID = -1;

            if (Contains(frame, sensorID))
            {
                InfoSite sensor = GetSensorInfo(sensorID);

                int x = sensor.GridX - (frame.Left - 1);
                int y = sensor.GridY - (frame.Top - 1);
                dataID =(x - 1) * frame.Height + (y - 1) ;
            }

            return dataID;
        }

        #endregion FUNCTIONS

        #region XML

        /// <summary>
        /// This function can be used to write the chip properties.
        /// </summary>
        /// <param name="writer"></param>
        public void WriteTemplate(XmlWriter writer)
        {
            // **** write chip properties
            writer.WriteStartElement(name);
            writer.WriteAttributeString("Version", Version.ToString());
            writer.WriteElementString("Type", Type.ToString());
            writer.WriteElementString("SensorSourceDrainVoltage", this.SensorSourceDrainVoltage.ToString());
            writer.WriteElementString("SensorSourceGateVoltage", this.SensorSourceGateVoltage.ToString());
            writer.WriteElementString("SensorSourceBulkVoltage", this.SensorSourceBulkVoltage.ToString());
            writer.WriteElementString("BathVoltage", this.BathVoltage.ToString());
            writer.WriteElementString("GateVoltage", this.GateVoltage.ToString());
            writer.WriteEndElement();
        }

        /// <summary>
        /// This function can be used to read the template values.
        /// </summary>
        /// <param name="reader"></param>
        public void ReadTemplate(XmlReader reader)
        {
            Notify = false;

            // **** read chip properties settings
            reader.Read();
            reader.IsStartElement();
            if (name == reader.Name)
            {
                // try to get version
                string version = reader.GetAttribute("Version");
                if (version != null)
                {
                    int numVersion = int.Parse(version);
                }
            }
            else
                throw new System.FieldAccessException("Cannot read SettingsCMOSMea");

            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement)
                {
                    if (reader.Name == name)
                        break;
                }
                else
                {
                    if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                    {
                        if ("Type" == reader.Name)
                        {
                            if ((enChipType)Enum.Parse(typeof(enChipType), reader.ReadString()) != this.Type)
                            {
                            }
                        }
                        else if ("SensorSourceDrainVoltage" == reader.Name)
                        {
                            SensorSourceDrainVoltage = int.Parse(reader.ReadString());
                        }
                        else if ("SensorSourceGateVoltage" == reader.Name)
                        {
                            SensorSourceGateVoltage = int.Parse(reader.ReadString());
                        }
                        else if ("SensorSourceBulkVoltage" == reader.Name)
                        {
                            SensorSourceBulkVoltage = int.Parse(reader.ReadString());
                        }
                        else if ("BathVoltage" == reader.Name)
                        {
                            BathVoltage = int.Parse(reader.ReadString());
                        }
                        else if ("GateVoltage" == reader.Name)
                        {
                            GateVoltage = int.Parse(reader.ReadString());
                        }
                    }
                }
            }

            Notify = true;

            if (EvtReset != null)
                EvtReset.Invoke(new ResetEventArgs(this));
        }

        /// <summary>
        /// This function can be used to write the chip properties.
        /// </summary>
        /// <param name="writer"></param>
        public void Write(XmlWriter writer)
        {
            // **** write chip properties
            writer.WriteStartElement(name);
            writer.WriteAttributeString("Version", Version.ToString());
            writer.WriteElementString("Type", Type.ToString());
            writer.WriteElementString("ChipName", ChipName);
            writer.WriteElementString("SerialNumber", SerialNumber);
            writer.WriteElementString("Layout", Layout);
            writer.WriteElementString("GroundVoltage", GroundVoltage.ToString());
            writer.WriteElementString("VDDIVoltage", VDDIVoltage.ToString());
            writer.WriteElementString("VDD3IVoltage", VDD3IVoltage.ToString());
            writer.WriteElementString("SensorSourceDrainVoltage", this.SensorSourceDrainVoltage.ToString());
            writer.WriteElementString("SensorSourceGateVoltage", this.SensorSourceGateVoltage.ToString());
            writer.WriteElementString("SensorSourceBulkVoltage", this.SensorSourceBulkVoltage.ToString());
            writer.WriteElementString("BathVoltage", this.BathVoltage.ToString());
            writer.WriteElementString("GateVoltage", this.GateVoltage.ToString());
            writer.WriteEndElement();
        }

        /// <summary>
        /// This function can be used to read the chip properties.
        /// </summary>
        /// <param name="reader"></param>
        public void Read(XmlReader reader)
        {
            Notify = false;

            // **** read chip properties settings
            reader.Read();
            reader.IsStartElement();
            if (name == reader.Name)
            {
                // try to get version
                string version = reader.GetAttribute("Version");
                if (version != null)
                {
                    int numVersion = int.Parse(version);
                }
            }
            else
                throw new System.FieldAccessException("Cannot read SettingsCMOSMea");

            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement)
                {
                    if (reader.Name == name)
                        break;
                }
                else
                {
                    if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                    {
                        if ("Type" == reader.Name)
                        {
                            Type = (enChipType)Enum.Parse(typeof(enChipType), reader.ReadString());
                        }
                        else if ("ChipName" == reader.Name)
                        {
                            ChipName = reader.ReadString();
                        }
                        else if ("SerialNumber" == reader.Name)
                        {
                            SerialNumber = reader.ReadString();
                        }
                        else if ("Layout" == reader.Name)
                        {
                            Layout = reader.ReadString();
                        }
                        else if ("GroundVoltage" == reader.Name)
                        {
                            GroundVoltage = int.Parse(reader.ReadString());
                        }
                        else if ("VDDIVoltage" == reader.Name)
                        {
                            VDDIVoltage = int.Parse(reader.ReadString());
                        }
                        else if ("VDD3IVoltage" == reader.Name)
                        {
                            VDD3IVoltage = int.Parse(reader.ReadString());
                        }
                        else if ("SensorSourceDrainVoltage" == reader.Name)
                        {
                            SensorSourceDrainVoltage = int.Parse(reader.ReadString());
                        }
                        else if ("SensorSourceGateVoltage" == reader.Name)
                        {
                            SensorSourceGateVoltage = int.Parse(reader.ReadString());
                        }
                        else if ("SensorSourceBulkVoltage" == reader.Name)
                        {
                            SensorSourceBulkVoltage = int.Parse(reader.ReadString());
                        }
                        else if ("BathVoltage" == reader.Name)
                        {
                            BathVoltage = int.Parse(reader.ReadString());
                        }
                        else if ("GateVoltage" == reader.Name)
                        {
                            GateVoltage = int.Parse(reader.ReadString());
                        }
                    }
                }
            }

            string layout = Layout;
            Reset(Type, ChipName, SerialNumber);
            Layout = layout;

            Notify = true;

            EvtReset?.Invoke(new ResetEventArgs(this));
        }

        #endregion XML

        #region BINARY

        /// <summary>
        /// Can be used to map the class into an byte array.
        /// </summary>
        public byte[] ToArray()
        {
            MemoryStream memory = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(memory);

            // write data
            writer.Write(Marshal.StringToHGlobalAnsi(Type.ToString().Trim()).ToInt64());
            writer.Write(Marshal.StringToHGlobalAnsi(ChipName.Trim()).ToInt64());
            writer.Write(Marshal.StringToHGlobalAnsi(SerialNumber.Trim()).ToInt64());
            writer.Write(Marshal.StringToHGlobalAnsi(Layout.Trim()).ToInt64());
            writer.Write(GroundVoltage);
            writer.Write(VDDIVoltage);
            writer.Write(VDD3IVoltage);
            writer.Write(SensorSourceDrainVoltage);
            writer.Write(SensorSourceGateVoltage);
            writer.Write(SensorSourceBulkVoltage);
            writer.Write(BathVoltage);
            writer.Write(GateVoltage);

            return memory.ToArray();
        }

        /// <summary>
        /// Converts a array of bytes into type specific data structures.
        /// </summary>
        public void ToObject(byte[] buffer, int version)
        {
            BinaryReader reader = new BinaryReader(new MemoryStream(buffer));

            Notify = false;

            Type = (enChipType)Enum.Parse(typeof(enChipType), Marshal.PtrToStringAnsi((new IntPtr(reader.ReadInt64()))));
            ChipName = Marshal.PtrToStringAnsi((new IntPtr(reader.ReadInt64())));
            SerialNumber = Marshal.PtrToStringAnsi((new IntPtr(reader.ReadInt64())));
            Layout = Marshal.PtrToStringAnsi((new IntPtr(reader.ReadInt64())));
            GroundVoltage = reader.ReadInt32();
            VDDIVoltage = reader.ReadInt32();
            VDD3IVoltage = reader.ReadInt32();
            SensorSourceDrainVoltage = reader.ReadInt32();
            SensorSourceGateVoltage = reader.ReadInt32();
            SensorSourceBulkVoltage = reader.ReadInt32();
            BathVoltage = reader.ReadInt32();
            GateVoltage = reader.ReadInt32();

            string layout = Layout;
            Reset(Type, ChipName, SerialNumber);
            Layout = layout;

            Notify = true;

            EvtReset?.Invoke(new ResetEventArgs(this));
        }

        /// <summary>
        /// Returns the list of variables and its hdf5 datatypes.
        /// </summary>
        public List<Tuple<string, enRawDataType>> GetH5DataType()
        {
            return new List<Tuple<string, enRawDataType>>
            {
                new Tuple<string, enRawDataType>("Type", enRawDataType.hString),
                new Tuple<string, enRawDataType>("ChipName", enRawDataType.hString),
                new Tuple<string, enRawDataType>("SerialNumber", enRawDataType.hString),
                new Tuple<string, enRawDataType>("Layout", enRawDataType.hString),
                new Tuple<string, enRawDataType>("GroundVoltage", enRawDataType.hInteger),
                new Tuple<string, enRawDataType>("VDDIVoltage", enRawDataType.hInteger),
                new Tuple<string, enRawDataType>("VDD3IVoltage", enRawDataType.hInteger),
                new Tuple<string, enRawDataType>("SensorSourceDrainVoltage", enRawDataType.hInteger),
                new Tuple<string, enRawDataType>("SensorSourceGateVoltage", enRawDataType.hInteger),
                new Tuple<string, enRawDataType>("SensorSourceBulkVoltage", enRawDataType.hInteger),
                new Tuple<string, enRawDataType>("BathVoltage", enRawDataType.hInteger),
                new Tuple<string, enRawDataType>("GateVoltage", enRawDataType.hInteger),
            };
        }

        #endregion BINARY
    }
}
