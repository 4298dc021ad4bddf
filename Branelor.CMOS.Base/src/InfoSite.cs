/*
 * Describes a site by ID, label, position and grid position. name is set to the runtime type name,
 * so a derived class gets its own name; Copy copies the six properties but not name.
 */
using Branelor.Hdf5.FileIO;




namespace Branelor.CMOS.Base
{
  public class InfoSite
  {
    protected string name;
    public int ID { get; set; }
    public string Label { get; set; }
    public int X { get; set; }
    public int Y { get; set; }
    public int GridX { get; set; }
    public int GridY { get; set; }
    public InfoSite()
    {
      name = GetType().Name;
    }
    public void Copy(InfoSite source)
    {
      ID = source.ID;
      X = source.X;
      Y = source.Y;
      GridX = source.GridX;
      GridY = source.GridY;
      Label = source.Label;
    }
  }

}
