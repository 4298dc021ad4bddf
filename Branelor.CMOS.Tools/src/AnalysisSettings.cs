/*
 * Defines settings objects that choose their own runners, with cancellation and progress reporting
 * held in the shared base class.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Branelor.DataStream;

using Branelor.CMOS.Base;


namespace Branelor.CMOS.Tools
{
    public abstract class BaseAnalysisSettings
    {
        public abstract IAnalysisRunner CreateRunner();
        public System.Threading.CancellationToken CancellationToken { get; set; }
        public IProgress<int> TotalProgressHandler { get; set; }
        public IProgress<Tuple<Guid, int>> TaskProgressHandler { get; set; }
        public IProgress<Tuple<Guid, int>> ToolProgressHandler { get; set; }
    }

    public class TaskAnalysisSettings : BaseAnalysisSettings
    {
        public Queue<Func<Task>> Tasks { get; }        
        public TaskAnalysisSettings()
            : base()
        {            
            // TaskRunner receives this queue itself, so delegates added after CreateRunner are
            // still run.
            Tasks = new Queue<Func<Task>>();
        }

        public override IAnalysisRunner CreateRunner()
        {
            return new TaskRunner(Tasks);
        }
    }

    public abstract class RawDataAnalysisSettings : BaseAnalysisSettings
    {        
        public Frame Frame { get; set; }

        public long From { get; set; }
        public long To { get; set; }
        /// <summary>
        /// NSamples uses integer division: From 0, To 1030 and Tick 50 give 20 samples, and a Tick
        /// of 0 throws DivideByZeroException.
        /// </summary>
        public long Duration { get { return To - From; } }
        public long NSamples { get { return Duration / Tick; } }
        public long Tick { get; set; }               
    }
}
