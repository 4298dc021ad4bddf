/*
 * Exercises the named-pipe link between PipeServer and PipeClient and the ByteStream packet
 * framing beneath it. Link pairs one server and one client, funnels every state change and event
 * of both into a log and a blocking queue, and lets a test wait for a given entry; disposing it
 * cancels the token and closes both ends. The tests cover connecting and closing, a foreign
 * handshake, short reads, spikes split over packets, event fields and a missing server.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Branelor.CMOS.StreamIO;
using Branelor.DataTypes;
using Xunit;

namespace Branelor.Tests
{
  // The pipe name is fixed (Security.PipeName), so these tests share one class and run one after another;
  // each closes its server and client.
  public class CMOSStreamIOTests
  {
    /// <summary>
    /// Upper bound for every blocking wait in these tests.
    /// </summary>
    static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

    sealed class Link : IDisposable
    {
      public readonly PipeServer Server = new PipeServer();
      public readonly PipeClient Client = new PipeClient();
      /// <summary>
      /// Next consumes entries from here, so each entry can match only once; Log keeps all of them
      /// for order checks and failure messages.
      /// </summary>
      public readonly BlockingCollection<string> States = new BlockingCollection<string>();
      public readonly CancellationTokenSource Cts = new CancellationTokenSource();
      public readonly ConcurrentQueue<string> Log = new ConcurrentQueue<string>();

      public Link()
      {
        // Attached before Connect starts either end, so the first states of both sides are logged.
        Server.EvtState += e => Add("server " + e.State);
        Server.EvtEvent += e => Add("server event " + e.Event + ": " + e.Message);
        Client.EvtState += e => Add("client " + e.State);
        Client.EvtEvent += e => Add("client event " + e.Event + ": " + e.Message);
      }

      void Add(string s)
      {
        Log.Enqueue(s);
        States.Add(s);
      }

      /// <summary>
      /// Succeeds only if ConnectAsync finishes within Wait, the client reports Connected, and the
      /// server's own Connected entry then arrives.
      /// </summary>
      public bool Connect()
      {
        Server.Start();
        Client.Start(".");
        bool ok = Task.Run(() => Client.ConnectAsync(Cts.Token)).Wait(Wait) && Client.State == PipeClient.enState.Connected;
        return ok && Next(s => s == "server Connected");
      }

      /// <summary>
      /// Drops entries that don't match; the timeout restarts with each entry, so it fails only
      /// after Wait passes with nothing new.
      /// </summary>
      public bool Next(Func<string, bool> match)
      {
        string s;
        while (States.TryTake(out s, Wait)) if (match(s)) return true;
        return false;
      }

      /// <summary>
      /// The server is closed only if still open, since the handshake test closes it itself.
      /// </summary>
      public void Dispose()
      {
        Cts.Cancel();
        Client.Close();
        if (Server.State != PipeServer.enState.Closed) Server.Close();
      }
    }

    [Fact]
    public void ServerAndClientCompleteTheHandshake()
    {
      using (var link = new Link())
      {
        Assert.True(link.Connect(), string.Join("; ", link.Log));
        Assert.Equal(new[] { "server WaitForConnection", "server Connected" }, link.Log.Where(s => s.StartsWith("server")));
        Assert.Equal(new[] { "client Connected" }, link.Log.Where(s => s.StartsWith("client")));

        link.Server.Close();
        Assert.Equal(PipeServer.enState.Closed, link.Server.State);
        // Skip(2) passes over the two connect entries.
        Assert.Equal(new[] { "server PrepareClose", "server Closed" }, link.Log.Where(s => s.StartsWith("server")).Skip(2));

        // writing to the closed server reports the failure to the caller's handler
        link.Server.Write(new Event(Event.enSource.Application, 1, 2L, 3, "late"));
        // Skip(4) leaves only what came after Closed; the late write must add exactly one entry.
        Assert.StartsWith("server event UnhandledException", Assert.Single(link.Log.Where(s => s.StartsWith("server")).Skip(4)));
      }
    }

    /// <summary>
    /// A bare pipe server answers the client's handshake with another signature, so ConnectAsync
    /// must fail.
    /// </summary>
    [Fact]
    public async Task ClientDoesNotConnectToAServerWithAnotherSignature()
    {
      using (var pipe = new NamedPipeServerStream(Security.PipeName, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous))
      {
        var server = Task.Run(() =>
        {
          pipe.WaitForConnection();
          var stream = new ByteStream(pipe);
          stream.ReadHandshake();
          stream.WriteHandshake("OtherServer");
        });
        var client = new PipeClient();
        client.Start(".");
        Assert.False(await client.ConnectAsync(CancellationToken.None));
        Assert.Equal(PipeClient.enState.Disconnected, client.State);
        // WhenAny returns the server task only if its exchange finished within Wait.
        Assert.Same(server, await Task.WhenAny(server, Task.Delay(Wait)));
        client.Close();
      }
    }

    // hands out at most five bytes a read, as a pipe or network stream may
    sealed class ShortReads : MemoryStream
    {
      /// <summary>
      /// Capping reads at five bytes makes ByteStream loop until a header or data block is whole.
      /// </summary>
      public ShortReads(byte[] data) : base(data) { }
      public override int Read(byte[] buffer, int offset, int count) { return base.Read(buffer, offset, Math.Min(count, 5)); }
    }

    [Fact]
    public async Task ByteStreamReadsWholePacketsFromShortReadsAndStopsAtTheEnd()
    {
      var memory = new MemoryStream();
      var writer = new ByteStream(memory) { MaxPacketSize = 65536 };
      writer.WriteEvent(new Event(Event.enSource.Timer, 3, 42L, 9, null));
      var spikes = new Dictionary<int, List<Spike>> { { 5, new List<Spike> { new Spike(5, 77L, new[] { 1.0, 2.0, 3.0 }) } } };
      writer.WriteSpikes(spikes);
      writer.WriteSpikes(spikes);
      var bytes = memory.ToArray();

      var reader = new ByteStream(new ShortReads(bytes));
      // Each header's DataBlockSize and ItemSize drive reading and decoding the block after it.
      var hdr = reader.ReadPacketHeader();
      var evt = reader.ExtractEvent(reader.ReadPacketDataBlock(hdr.DataBlockSize), hdr.ItemSize);
      // Boxed values are compared together with their types, so Data must come back as the
      // unsigned 9u.
      Assert.Equal(new object[] { Event.enSource.Timer, 3, 42L, 9u }, new object[] { evt.Source, evt.ID, evt.TimeStamp, evt.Data });
      hdr = reader.ReadPacketHeader();
      var spike = Assert.Single(reader.ExtractSpikes(reader.ReadPacketDataBlock(hdr.DataBlockSize), hdr.ItemSize)[5]);
      Assert.Equal(new[] { 1.0, 2.0, 3.0 }, spike.Waveform);
      hdr = await reader.ReadPacketHeaderAsync(CancellationToken.None);
      spike = Assert.Single(reader.ExtractSpikes(await reader.ReadPacketDataBlockAsync(hdr.DataBlockSize, CancellationToken.None), hdr.ItemSize)[5]);
      Assert.Equal(77L, spike.TimeStamp);

      // After three packets the stream is exhausted; the six-byte stream below is too short for a
      // header and throws as well.
      await Assert.ThrowsAsync<EndOfStreamException>(() => reader.ReadPacketHeaderAsync(CancellationToken.None));
      Assert.Throws<EndOfStreamException>(() => new ByteStream(new MemoryStream(bytes, 0, 6)).ReadPacketHeader());
    }

    /// <summary>
    /// Spike i of sensor key 200 has timestamp 1000·i + 2 and samples 2 + 0.5·i + k, so any mixing
    /// or reordering changes the compared sequences.
    /// </summary>
    [Fact]
    public void SpikesInManyPacketsArriveGroupedBySensor()
    {
      var sent = new Dictionary<int, List<Spike>>();
      for (int sensor = 1; sensor <= 3; sensor++)
        sent[sensor * 100] = Enumerable.Range(0, 300)
          .Select(i => new Spike(sensor * 100, 1000L * i + sensor, Enumerable.Range(0, 40).Select(k => sensor + i * 0.5 + k).ToArray()))
          .ToList();

      using (var link = new Link())
      {
        Assert.True(link.Connect(), string.Join("; ", link.Log));
        var got = new BlockingCollection<Dictionary<int, List<Spike>>>();
        link.Client.EvtDataSpikes += e => got.Add(e.Spikes);
        // Not awaited; listening goes on until Dispose cancels Cts.
        link.Client.ListenAsync(link.Cts.Token);

        int bytes = 0;
        link.Server.EvtTransfer += e => bytes = e.ByteCount;
        link.Server.Write(sent);
        // More than 4 · 65536 = 262144 bytes were reported sent.
        Assert.True(bytes > 4 * 65536);

        var received = new Dictionary<int, List<Spike>>();
        int count = 0, packets = 0;
        Dictionary<int, List<Spike>> part;
        // Stops once all 900 spikes (3 × 300) are in, or when no packet arrives within Wait.
        while (count < 900 && got.TryTake(out part, Wait))
        {
          packets++;
          foreach (var kv in part)
          {
            if (!received.ContainsKey(kv.Key)) received[kv.Key] = new List<Spike>();
            received[kv.Key].AddRange(kv.Value);
            count += kv.Value.Count;
          }
        }
        Assert.True(packets > 1);
        Assert.Equal(sent.Keys.OrderBy(k => k), received.Keys.OrderBy(k => k));
        foreach (var sensor in sent.Keys)
        {
          // Concatenated over packets, each sensor's spikes keep their sent order.
          Assert.Equal(sent[sensor].Select(s => s.TimeStamp), received[sensor].Select(s => s.TimeStamp));
          Assert.All(received[sensor], s => Assert.Equal(sensor, s.SensorID));
          Assert.Equal(sent[sensor].SelectMany(s => s.Waveform), received[sensor].SelectMany(s => s.Waveform));
        }
      }
    }

    [Fact]
    public void EventArrivesWithAllFields()
    {
      using (var link = new Link())
      {
        Assert.True(link.Connect(), string.Join("; ", link.Log));
        var got = new BlockingCollection<Event>();
        link.Client.EvtDataEvent += e => got.Add(e.Event);
        link.Client.ListenAsync(link.Cts.Token);

        link.Server.Write(new Event(Event.enSource.Stimulator, 7, 123456789012L, 0xDEADBEEF, "Stim pulse"));

        Event evt;
        Assert.True(got.TryTake(out evt, Wait));
        Assert.Equal(Event.enSource.Stimulator, evt.Source);
        Assert.Equal(7, evt.ID);
        // 123456789012 exceeds 2^32, so all 64 bits of the timestamp must survive.
        Assert.Equal(123456789012L, evt.TimeStamp);
        Assert.Equal(0xDEADBEEF, evt.Data);
        Assert.Equal("Stim pulse", evt.Label);
      }
    }

    [Fact]
    public async Task ClientWithoutServerReportsItCouldNotConnect()
    {
      var client = new PipeClient();
      var events = new List<PipeClient.enEvent>();
      client.EvtEvent += e => events.Add(e.Event);
      client.Start(".");
      Assert.False(await client.ConnectAsync(CancellationToken.None));
      // Exactly one event, ConnectionTimeOut, is raised.
      Assert.Equal(PipeClient.enEvent.ConnectionTimeOut, Assert.Single(events));
      Assert.Equal(PipeClient.enState.Disconnected, client.State);
    }
  }
}
