/*
 * Builds a synthetic recording, writes it to the HDF5 file named on the command line, reads it
 * back for analysis, and shows the results in a window. Record writes ten blocks of noise and
 * spike waveforms, and Analyse reads the same blocks back through SensorStream and frame ID 1.
 * Analyse returns spikes per sensor ID and keeps filtered traces for the neuron sensors. Main
 * ranks the sensors by spike count, and Show draws the count map, the traces and the raster. A
 * sensor's ID is (column − 1) × Size + row, so Point(12, 20) gives 11 × 65 + 20 = 735.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Branelor.CMOS.GuiTools;
using Branelor.CMOS.Tools;
using Branelor.DataStream;
using Branelor.DataTypes;
using Branelor.Hdf5.FileIO;
using Branelor.MeaTrace;
using Branelor.TChart.FastLine;
using ZenviLia;
using ZenviLia.TimeFilter;

namespace Branelor.Example
{
    /// <summary>
    /// A caller's use of the suite: records a synthetic 65×65 chip to an HDF5 file, reads it back,
    /// filters it, detects spikes and shows the spike-count map, the traces and the spike raster.
    /// Usage: Example.exe recording.h5
    /// </summary>
    static class Program
    {
        /// <summary>
        /// Record and Analyse both use FramesPerBlock × Tick as a block's time span, 2000 × 100 =
        /// 200000 per block, and the recording lasts Blocks × that span.
        /// </summary>
        const int Size = 65, Tick = 100, FramesPerBlock = 2000, Blocks = 10;   // 10 kHz, 2 s
        static readonly Frame Chip = new Frame(1, 1, Size, Size);
        /// <summary>
        /// A new GUID is made on each run, so the stream written by Record is found again only
        /// within the same run.
        /// </summary>
        static readonly Guid SensorStream = Guid.NewGuid();

        // Sensors (column, row) that fire, and their spikes per second.
        static readonly Dictionary<Point, int> Neurons = new Dictionary<Point, int>
        {
            { new Point(12, 20), 25 }, { new Point(40, 33), 15 }, { new Point(52, 8), 10 }, { new Point(30, 55), 5 },
        };
        /// <summary>
        /// These samples are added to the noise on consecutive frames, starting at a spike's time;
        /// the largest deflection is −150 on the second frame.
        /// </summary>
        static readonly short[] Shape = { -40, -150, -110, -40, 10, 30, 20, 10 };

        /// <summary>
        /// Windows Forms needs the single-threaded apartment that this attribute sets for the main
        /// thread.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.WriteLine("Usage: Example.exe recording.h5");
                return;
            }
            Record(args[0]);
            Dictionary<int, double[]> traces;
            var spikes = Analyse(args[0], out traces);

            var counts = spikes.ToDictionary(s => s.Key, s => s.Value.Count);
            // Only sensors with at least one spike appear in counts, so this list can hold fewer
            // than four IDs, and noise sensors can be among them.
            var busiest = counts.OrderByDescending(c => c.Value).Take(4).Select(c => c.Key).ToList();
            foreach (int id in busiest)
            {
                // Turns the ID back into 1-based column and row; 735 gives 734 / 65 + 1 = 12 and
                // 734 % 65 + 1 = 20.
                Console.WriteLine("sensor {0} ({1},{2}): {3} spikes", id, (id - 1) / Size + 1, (id - 1) % Size + 1, counts[id]);
            }
            Show(counts, busiest, traces, spikes);
        }

        /// <summary>
        /// Noise on every sensor plus spikes at the neurons' sensors, written block by block.
        /// </summary>
        static void Record(string path)
        {
            var writer = new Writer();
            writer.Open(path, new FileMeta(), new LabBook());
            var acquisition = writer.AddAcquisition("Acquisition", new DataSourceMeta());
            var stream = new InfoStreamFrame { Stream = SensorStream, Label = "Sensor Data", DataSubType = enFrameSubType.SensorFrame };
            var frame = new InfoFrame { ID = 1, Frame = Chip, ReferenceFrame = Chip, RawDataType = enRawDataType.Int16, Tick = Tick };
            stream.Entities.Add(frame);
            writer.AddStreamDatasets(writer.AddStream(acquisition, stream), stream);

            // The fixed seed makes the noise and the spike times the same on every run.
            var random = new Random(1);
            // Draws rate × 2 s spike frames for each neuron, for example 25 × 20000 × 100 /
            // 1000000 = 50. The HashSet drops repeated frames, so a neuron can end up with fewer
            // spikes.
            var spikeTimes = Neurons.ToDictionary(n => n.Key, n => new HashSet<int>(
                Enumerable.Range(0, n.Value * FramesPerBlock * Blocks * Tick / 1000000).Select(i => random.Next(10, FramesPerBlock * Blocks - 10))));
            for (int b = 0; b < Blocks; b++)
            {
                var data = new short[FramesPerBlock * Size * Size];
                for (int i = 0; i < data.Length; i++)
                {
                    // The sum of two uniform draws from −12 to 12 gives noise from −24 to 24, most
                    // often near 0.
                    data[i] = (short)(random.Next(-12, 13) + random.Next(-12, 13));
                }
                foreach (var neuron in spikeTimes)
                {
                    int col = neuron.Key.X - 1, row = neuron.Key.Y - 1;
                    // Spike times are global frame numbers, so each block takes only the spikes
                    // whose frame falls inside it.
                    foreach (int t in neuron.Value.Where(t => t / FramesPerBlock == b))
                    {
                        // The waveform is cut off at the block's end, and the rest is not carried
                        // into the next block.
                        for (int k = 0; k < Shape.Length && t % FramesPerBlock + k < FramesPerBlock; k++)
                        {
                            // The block is laid out frame by frame, then by column, then by row,
                            // which matches the dimensions { frames, Size, Size } passed below.
                            data[((t % FramesPerBlock + k) * Size + col) * Size + row] += Shape[k];
                        }
                    }
                }
                long from = (long)b * FramesPerBlock * Tick;
                writer.WriteDataBlock(SensorStream, 1, from, from + FramesPerBlock * Tick, new DataBlock<short>(ref data, new[] { FramesPerBlock, Size, Size }, new DataBlockMeta()));
            }
            writer.UpdateAcquisitionDuration((long)Blocks * FramesPerBlock * Tick);
            writer.Close();
        }

        /// <summary>
        /// Reads the recording back block by block, high-pass filters it (the filter state carries
        /// over the blocks) and detects spikes. The filtered traces of the neurons' sensors are kept.
        /// </summary>
        static Dictionary<int, List<Spike>> Analyse(string path, out Dictionary<int, double[]> traces)
        {
            var reader = new Reader();
            if (!reader.Open(path))
            {
                throw new InvalidOperationException("Cannot open " + path);
            }
            var filters = new FilterPipeline { new ButterHighPass(2, 300) };
            var detector = new SpikeDetector();
            var spikes = new Dictionary<int, List<Spike>>();
            // Trace keys use the same sensor ID formula as the detector's spike keys, so Show can
            // match a trace to its spikes.
            traces = Neurons.Keys.ToDictionary(p => (p.X - 1) * Size + p.Y, p => new double[FramesPerBlock * Blocks]);
            for (int b = 0; b < Blocks; b++)
            {
                long from = (long)b * FramesPerBlock * Tick;
                var raw = reader.ReadSensorDataAsync<short>(SensorStream, 1, 1, Chip, from, from + FramesPerBlock * Tick).Result;
                var data = raw.Data.Select(x => (double)x).ToArray();
                var block = new DataBlock<double>(ref data, raw.Dims, raw.Meta);
                filters.ApplyInplace(block);
                // The key 1 here is the frame ID that Record gave the InfoFrame. Spikes from each
                // block are appended to the lists from earlier blocks.
                foreach (var found in detector.Process(new Dictionary<int, DataBlock<double>> { { 1, block } }, CancellationToken.None, new Progress<int>()))
                {
                    if (!spikes.ContainsKey(found.Key))
                    {
                        spikes[found.Key] = new List<Spike>();
                    }
                    spikes[found.Key].AddRange(found.Value);
                }
                foreach (var trace in traces)
                {
                    // Get takes the 0-based column and row taken from the ID. Each block fills
                    // 2000 samples of the 20000-sample trace, starting at sample b × 2000.
                    Array.Copy(block.Get((trace.Key - 1) / Size, (trace.Key - 1) % Size), 0, trace.Value, b * FramesPerBlock, FramesPerBlock);
                }
            }
            reader.Close();
            return spikes;
        }

        static void Show(Dictionary<int, int> counts, List<int> busiest, Dictionary<int, double[]> traces, Dictionary<int, List<Spike>> spikes)
        {
            var form = new Form { Text = "Branelor example", ClientSize = new System.Drawing.Size(1200, 700) };
            var split = new SplitContainer { Dock = DockStyle.Fill };
            var right = new SplitContainer { Dock = DockStyle.Fill, Orientation = Orientation.Horizontal };
            split.Panel2.Controls.Add(right);
            form.Controls.Add(split);

            // spike-count map: black (none) to red (most)
            var view = new SensorArrayView { Dock = DockStyle.Fill };
            split.Panel1.Controls.Add(view);
            // The Math.Max floor of 1 keeps the colour division from dividing by zero when no
            // spikes were found.
            int max = Math.Max(1, counts.Values.DefaultIfEmpty(0).Max());
            var map = new Bitmap(Size, Size);
            for (int x = 1; x <= Size; x++)
            {
                for (int y = 1; y <= Size; y++)
                {
                    int count;
                    counts.TryGetValue((x - 1) * Size + y, out count);
                    // Red is scaled to the count; with max 50, a count of 25 gives 255 × 25 / 50 =
                    // 127.
                    map.SetPixel(x - 1, y - 1, Color.FromArgb(255 * count / max, 0, 0));
                }
            }
            view.SetChipRegion(new Roi(1, 1, Size, Size));
            view.SetMap(map, true);
            view.SetLegend("0", max + " spikes", new List<Color> { Color.Black, Color.Red });
            view.SetLegendVisible(true);

            // the filtered traces of the busiest sensors
            var panel = new PanelGrid { Dock = DockStyle.Fill };
            right.Panel1.Controls.Add(panel);
            // Traces exist only for the neuron sensors, so busy noise sensors are left out of the
            // trace panel but still appear in the raster.
            var shown = busiest.Where(traces.ContainsKey).ToList();
            panel.SetGridLayout(1, shown.Count, 0, shown.Count - 1);
            for (int i = 0; i < shown.Count; i++)
            {
                var plots = new Plots(shown[i])
                {
                    SignalTick = Tick, AxisXContinuousSpan = FramesPerBlock * Blocks * Tick, AxisYMin = -200, AxisYSpan = 400,
                    ConversionFactor = 1, Label = "Sensor " + shown[i], BackColor = Color.White,
                };
                plots.SetTrace(Color.Blue, 1);
                panel.SetRelativePlotPosition(plots, 0, i);
                panel.Grid.Add(shown[i], plots);
            }
            // Splitter sizes, plot sizing and trace drawing wait until the form is first
            // displayed.
            form.Shown += (s, e) =>
            {
                split.SplitterDistance = 560;
                right.SplitterDistance = 400;
                panel.Grid.SizePlots();
                foreach (int id in shown)
                {
                    panel.Grid[id].ContinuousPlot.ExtractDisplayData(traces[id], 0);
                }
            };

            // their spikes as a raster
            var raster = new FastLine(FastLine.enStyle.Raster) { Dock = DockStyle.Fill };
            ((SettingsRasterTrace)raster.Settings).ShowTraceLabels = true;
            right.Panel2.Controls.Add(raster);
            // Every ID in busiest comes from counts, which was built from spikes, so spikes[id]
            // below always exists.
            foreach (int id in busiest)
            {
                raster.Traces.AddTrace(id);
                raster.Traces.SetTraceLabel(id, "Sensor " + id);
            }
            ((RasterTrace)raster.Traces).AddRasterTimeStamps(busiest.ToDictionary(id => id, id => spikes[id].Select(s => s.TimeStamp).ToList()));

            Application.Run(form);
        }
    }
}
