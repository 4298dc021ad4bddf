using System.Collections.Generic;
using Branelor.Hdf5.FileIO;

namespace Branelor.CMOS.Base
{
    public class AnalysisInfo
    {
        private const string dataSetName = "AnalysisInfo";

        /// <summary>
        /// Keyed by tool ID; the description allows one interval per tool.
        /// </summary>
        public Dictionary<int, Interval> Intervals { get; set; }

        public AnalysisInfo()
        {
            Intervals = new Dictionary<int, Interval>();
        }

        /// <summary>
        /// Intervals that should be analyzsed separately. Currently one interval is allowed for one tool (identified by tool's GUID)
        /// </summary>
        public class Interval
        {
            /// <summary>
            /// tools ID; defines with which object an interval is associated. The ID is a GUID coming from the parameter files and 
            /// usually not coded direclty.
            /// </summary>
            public int ID { get; set; }
            /// <summary>
            /// user defined label for analyses in data instance output
            /// </summary>
            public string Label { get; set; }
            /// <summary>
            /// sstarting timestamp in µS
            /// </summary>
            public long From { get; set; }
            /// <summary>
            /// ending timestamp in µS
            /// </summary>
            public long To { get; set; }

            /// <summary>
            /// ID -1 marks an interval not yet assigned to a tool.
            /// </summary>
            public Interval()
            {
                ID = -1;
                Label = "";
            }

            /// <summary>
            /// overwrites member variables of this instance by values of another
            /// </summary>
            /// <param name="otherInterval"></param>
            public void DeepCopy(Interval otherInterval)
            {
                ID = otherInterval.ID;
                Label = otherInterval.Label;
                From = otherInterval.From;
                To = otherInterval.To;
            }

            /// <summary>
            /// Label is ignored, so intervals differing only in label compare equal. GetHashCode is
            /// not overridden, so equal intervals may hash differently in hash-based collections.
            /// </summary>
            public override bool Equals(object other)
            {
                if (other is Interval)
                {
                    var interval = ((Interval)other);
                    if (interval.ID == ID && interval.From == From && interval.To == To)
                        return true;
                }
                return false;
            }
        }


    }
}
