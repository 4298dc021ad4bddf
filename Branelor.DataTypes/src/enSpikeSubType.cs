namespace Branelor.DataTypes
{
    /// <summary>
    /// Kind of a spike stream.
    /// </summary>
    public enum enSpikeSubType
    {
        Spike
    }
}
