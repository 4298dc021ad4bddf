using System;

namespace Branelor.CMOS.Base
{
  /// <summary>
  /// Message to inform sub session tools that state of the tools queue changed.
  /// </summary>
  public class QueueStateEventArgs : EventArgs
  {
    /// <summary>
    /// The time stamp at which the queue state was posted.
    /// </summary>
    public long TimeStamp { get; private set; }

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
    public enQueueState State { get; private set; }
    /// <summary>
    /// Create new message.
    /// </summary>
    public QueueStateEventArgs(long timeStamp, int id, string name, enQueueState state)
    {
      // All values are fixed at construction.
      TimeStamp = timeStamp;
      ID = id;
      Name = name;
      State = state;
    }
  }
}
