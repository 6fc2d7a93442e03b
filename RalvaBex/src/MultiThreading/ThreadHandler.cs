using NLog;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace RalvaBex.MultiThreading
{
    /// <summary>
    /// Runs work once per input on as many worker threads as there are processors. Stop asks the
    /// workers to end (they poll Cancel) and calls onStopping; onFinished runs once all workers are
    /// done, stopped or not.
    /// </summary>
    internal class ThreadHandler
    {
        internal static readonly Logger logger = LogManager.GetCurrentClassLogger();

        private readonly Action<object> work;
        private readonly List<object> inputs;
        private readonly Action onStopping;
        private readonly Action onFinished;
        private volatile bool cancelled;

        public ThreadHandler(Action<object> work, List<object> inputs, Action onStopping, Action onFinished)
        {
            this.work = work;
            this.inputs = inputs;
            this.onStopping = onStopping;
            this.onFinished = onFinished;
        }

        public void Start()
        {
            cancelled = false;
            Task.Run(() =>
            {
                try
                {
                    Parallel.ForEach(inputs, new ParallelOptions { MaxDegreeOfParallelism = Environment.ProcessorCount }, (input, state) =>
                    {
                        if (Cancel())
                        {
                            state.Stop();
                            return;
                        }
                        work(input);
                    });
                }
                catch (AggregateException ex)
                {
                    logger.Error(ex, "Worker failed");
                }
                finally
                {
                    onFinished();
                }
            });
        }

        public void Stop()
        {
            cancelled = true;
            onStopping();
        }

        public bool Cancel()
        {
            return cancelled;
        }
    }
}
