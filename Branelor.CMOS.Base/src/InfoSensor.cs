using System;

using Branelor.Hdf5.FileIO;

namespace Branelor.CMOS.Base
{
  public class InfoSensor : InfoSite
  {
    public int Version { get; set; }
    /// <summary>
    /// ID related to openings.
    /// </summary>
    public int RegionID { get; set; }
    /// <summary>
    /// Conversion factor from raw to signal value.
    /// </summary>
    public long ConversionFactor { get; set; }
    /// <summary>
    /// Tick interval between two consecutive sample points in the raw data.
    /// </summary>
    public long Tick { get; set; }

    public InfoSensor()
    {
      // Sets the protected name to the runtime type name, so a subclass gets its own name.
      name = GetType().Name;
    }
    public void Copy(InfoSensor source)
    {
      // Version is not copied.
      base.Copy(source);
      RegionID = source.RegionID;
      ConversionFactor = source.ConversionFactor;
      Tick = source.Tick;
    }
  }
}
