namespace Branelor.DspFilterNet
{
    public enum FamilyType
    {
        Butterworth,
        Bessel
    }

    public enum FilterType
    {
        Lowpass,
        Highpass,
        Bandpass
    }

    /// <summary>
    /// Design parameters of one filter; all frequencies in Hz.
    /// </summary>
    public class ParamsNet
    {
        /// <summary>
        /// Order of the analog prototype. A band pass gets twice as many poles (2·Order).
        /// </summary>
        public int Order { get; set; }

        /// <summary>
        /// Cut-off frequency of a low or high pass, centre frequency of a band pass.
        /// </summary>
        public double Frequency { get; set; }

        /// <summary>
        /// Width of a band pass: it passes Frequency - BandwidthHz/2 to Frequency + BandwidthHz/2.
        /// </summary>
        public double BandwidthHz { get; set; }

        public double SampleRate { get; set; }
    }
}
