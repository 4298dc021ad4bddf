/*
 * Runs one DspFilterNet filter per spatial position along axis 0. The filters are rebuilt only
 * when the spatial dimensions or the sample rate change, so the same filter objects serve
 * consecutive blocks of one shape.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Branelor.DataStream;
using Branelor.DspFilterNet;

namespace ZenviLia.TimeFilter
{
    public class GenericTimeFilter : IFilter
    {
        private int dim1;
        private int dim2;
        private readonly FamilyType fam;
        private readonly FilterType type;
        private readonly ParamsNet param;

        List<FilterNet> filterList;

        public GenericTimeFilter(FamilyType fam, FilterType type, ParamsNet param)
        {
            this.param = param;
            this.type = type;
            this.fam = fam;
        }

        public void Apply(DataBlock<double> source)
        {
            Apply(source, null);
        }

        public void Apply(DataBlock<double> source, IProgress<int> progress = null)
        {
            // dim1 and dim2 start at 0, so the first nonempty block always builds the list. The
            // sample rate is 1e6 / Tick, so Tick 1000 gives 1000, and any drift above 0.001
            // triggers a rebuild.
            if(dim1 != source.Dims[1] || dim2 != source.Dims[2] || Math.Abs(param.SampleRate - (1e6 / source.Meta.Tick)) > 0.001)
            {
                dim1 = source.Dims[1];
                dim2 = source.Dims[2];
                param.SampleRate = 1e6 / source.Meta.Tick;

                updateFilterList();
            }

            // The filters are indexed row-major: with dim2 = 4, position (2, 3) uses filter 11.
            source.ApplyAlongAxis((x, i1, i2) => filterList[dim2 * i1 + i2].Process(x), 0, progress);
        }

        void updateFilterList()
        {
            filterList = Enumerable.Range(0, dim1 * dim2).Select(x => FilterFactoryNet.CreateFilter(fam, type, param)).ToList();
        }
    }
}
