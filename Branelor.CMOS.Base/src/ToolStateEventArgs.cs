using System;

namespace Branelor.CMOS.Base
{
  /// <summary>
  /// Message to inform sub session tools that the tools state changed.
  /// </summary>
  public class ToolStateEventArgs : EventArgs
  {
    /// <summary>
    /// Type of tool that posted the message
    /// </summary>
    public int ID { get; private set; }
    /// <summary>
    /// Name of tool that posted the message
    /// </summary>
    public string Name { get; private set; }
    /// <summary>
    /// State of the invoking tool.
    /// </summary>
    public enToolState State { get; private set; }
    /// <summary>
    /// Create new message.
    /// </summary>
    public ToolStateEventArgs(int id, string name, enToolState state)
    {
      // ID is a tool type number, not a unique instance ID.
      ID = id;
      Name = name;
      State = state;
    }
  }
}
