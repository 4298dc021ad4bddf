/*
 * Declares border handling choices and the contract for filters over a double block, with an
 * optional progress reporter.
 */
using System;
using Branelor.DataStream;

namespace ZenviLia
{
    public enum BorderHandlingMethod
    {
        ConstantZero,
        ConstantMean,
        Nearest,
        Mirror,
        Wrap
    }

    public interface IFilter
    {
        void Apply(DataBlock<double> source);
        void Apply(DataBlock<double> source, IProgress<int> progress);
    }
}
