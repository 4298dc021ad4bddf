using System;
using System.Collections.Generic;

namespace Branelor.DataTypes
{
    /// <summary>
    /// SpikePacket
    /// </summary>
    public class SpikePacket
    {
        /// <summary>
        /// Gets the GUID.
        /// </summary>
        /// <value>
        /// The GUID.
        /// </value>
        public Guid Stream { get; private set; }
        /// <summary>
        /// Gets from.
        /// </summary>
        /// <value>
        /// From.
        /// </value>
        public long From { get; private set; }
        /// <summary>
        /// Gets to.
        /// </summary>
        /// <value>
        /// To.
        /// </value>
        public long To { get; private set; }
        /// <summary>
        /// Gets the spikes.
        /// </summary>
        /// <value>
        /// The spikes.
        /// </value>
        public Dictionary<int,List<Spike>> Spikes { get; private set; }
        /// <summary>
        /// Initializes a new instance of the <see cref="SpikePacket"/> class.
        /// </summary>
        /// <param name="stream">The stream.</param>
        /// <param name="from">From.</param>
        /// <param name="to">To.</param>
        /// <param name="spikes">The spikes.</param>
        public SpikePacket( Guid stream, long from, long to, Dictionary<int, List<Spike>> spikes ) {
            // The dictionary is kept as given, not copied.
            Stream = stream;
            From = from;
            To = to;
            Spikes = spikes;
        }
    }
}
