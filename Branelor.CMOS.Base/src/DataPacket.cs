using System;
using System.Collections.Generic;

using Branelor.DataTypes;
using Branelor.DataStream;


namespace Branelor.CMOS.Base
{
  /// <summary>
  /// Content specific data packet.
  /// </summary>
  public class DataPacket
  {
    /// <summary>
    /// Data buffer content.
    /// </summary>
    public enum enContent
    {
      /// <summary>
      /// Segments has no constructor here, so a packet with this content is never created in this
      /// class.
      /// </summary>
      Spikes,
      Events,
      Frames,
      Segments,
      DigitalChannels,
      AnalogChannels
    }

    /// <summary>
    /// Content of the packet.
    /// </summary>
    public enContent Content { get; private set; }
    /// <summary>
    /// Id of a session stream.
    /// </summary>
    public Guid Stream { get; private set; }
    /// <summary>
    /// Spike packet.
    /// </summary>
    public SpikePacket Spikes { get; private set; }
    /// <summary>
    /// Event packet.
    /// </summary>
    public DataEvent<uint> Event { get; private set; }
    /// <summary>
    /// Frames.
    /// </summary>
    public Dictionary<int, DataBlock<short>> FrameBlocks { get; private set; }
    /// <summary>
    /// Digital channels.
    /// </summary>
    public RawDataPacket<uint> DigitalChannel { get; private set; }
    /// <summary>
    /// Analog channel.
    /// </summary>
    public RawDataPacket<int> AnalogChannel { get; private set; }
    /// <summary>
    /// Each constructor sets just one payload property matching Content; the others stay null.
    /// </summary>
    public DataPacket(Guid stream, SpikePacket spikePacket)
    {
      Stream = stream;
      Content = enContent.Spikes;
      Spikes = spikePacket;
    }
    public DataPacket(Guid stream, DataEvent<uint> evt)
    {
      Stream = stream;
      Content = enContent.Events;
      Event = evt;
    }
    public DataPacket(Guid stream, Dictionary<int, DataBlock<short>> frameBlocks)
    {
      Stream = stream;
      Content = enContent.Frames;
      FrameBlocks = frameBlocks;
    }
    public DataPacket(Guid stream, RawDataPacket<int> analogChannel)
    {
      Stream = stream;
      Content = enContent.AnalogChannels;
      AnalogChannel = analogChannel;
    }
    /// <summary>
    /// The uint overload makes the packet digital and the int overload makes it analog, so the
    /// payload's element type picks the content.
    /// </summary>
    public DataPacket(Guid stream, RawDataPacket<uint> digitalChannels)
    {
      Stream = stream;
      Content = enContent.DigitalChannels;
      DigitalChannel = digitalChannels;
    }


  }
}
