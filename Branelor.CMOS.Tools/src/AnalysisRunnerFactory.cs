/*
 * Builds runners from analysis settings and runs work strictly one item at a time. Each settings
 * object picks its own runner, and a collection of settings becomes a MultiAnalysisRunner whose
 * runners are awaited in order. ToolRunner wraps a single tool call, forwards its progress and
 * reports a completion percentage tagged with the settings ID.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Branelor.CMOS.Base;

namespace Branelor.CMOS.Tools
{
    public static class AnalysisRunnerFactory
    {        
        public static IAnalysisRunner CreateAnalysisRunner(BaseAnalysisSettings set)
        {
            return set.CreateRunner();
        }

        /// <summary>
        /// Null runners are skipped; an empty input gives a runner that completes at once.
        /// </summary>
        public static IAnalysisRunner CreateAnalysisRunner(IEnumerable<BaseAnalysisSettings> sets)
        {
            Queue<IAnalysisRunner> runners = new Queue<IAnalysisRunner>();
            foreach (BaseAnalysisSettings set in sets)
            {
                IAnalysisRunner runner = CreateAnalysisRunner(set);

                if (runner != null)
                    runners.Enqueue(runner);
            }            
            return new MultiAnalysisRunner(runners);
        }
    }

    public class TaskRunner : IAnalysisRunner
    {
        private readonly Queue<Func<Task>> actions;

        public TaskRunner(Queue<Func<Task>> actions)
        {
            this.actions = actions;
        }
        public async Task RunAsync()
        {
            // Enumerating the queue does not dequeue, so the same runner can run again. Each
            // delegate starts only after the previous task finishes, and an exception stops the
            // rest.
            foreach (var action in actions)
                await action();
        }
    }

    internal class MultiAnalysisRunner : IAnalysisRunner
    {
        private readonly Queue<IAnalysisRunner> runners;

        public MultiAnalysisRunner(Queue<IAnalysisRunner> runners)
        {
            this.runners = runners;
        }
        public async Task RunAsync()
        {
            foreach (var runner in runners)
                await runner.RunAsync();
        }
    }

    public class ToolRunner
    {
        public ToolAnalysisSettings Settings { get; }
        public ToolRunner(ToolAnalysisSettings settings)
        {
            Settings = settings;
        }

        /// <summary>
        /// Cancellation is checked only before the tool starts; a cancelled token skips both the
        /// tool and the completion report, which otherwise sends percentDone after the tool
        /// finishes.
        /// </summary>
        public virtual async Task ProcessAsync(int percentDone)
        {
            if (!Settings.CancellationToken.IsCancellationRequested)
            {
                // Progress<int> posts ReportProgress to the synchronization context captured here,
                // or to the thread pool if there is none.
                IProgress<int> progress = new Progress<int>(ReportProgress);
                await Settings.Tool.ProcessAsync(Settings.CancellationToken, progress);
                if (Settings.ToolProgressHandler != null)
                    Settings.ToolProgressHandler.Report(new Tuple<Guid, int>(Settings.ID, percentDone));
            }
        }
        /// <summary>
        /// Tags the tool's own progress with the settings ID for TaskProgressHandler.
        /// </summary>
        protected void ReportProgress(int progress)
        {
            if(Settings.TaskProgressHandler != null)
                Settings.TaskProgressHandler.Report(new Tuple<Guid, int>(Settings.ID, progress));
        }

    }
    
    public class ToolAnalysisSettings 
    {
        public CMosToolBase Tool { get; }
        public System.Threading.CancellationToken CancellationToken { get; set; }
        public IProgress<Tuple<Guid, int>> TaskProgressHandler { get; set; }
        public IProgress<Tuple<Guid, int>> ToolProgressHandler { get; set; }

        public Guid ID { get; }
        public ToolAnalysisSettings(CMosToolBase tool, Guid id)
        {
            Tool = tool;
            ID = id;
        }
    }
}
