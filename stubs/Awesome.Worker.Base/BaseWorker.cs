// Stand-in for Awesome.Worker.Base (not published): a timer that calls Elapsed() every interval.
using System;
using System.Threading;
using Serilog;

namespace Awesome.Worker.Base
{
    public abstract class BaseWorker : IDisposable
    {
        private readonly string _name;
        private readonly TimeSpan _interval;
        private readonly bool _elapseOnStart;
        private Timer _timer;

        protected BaseWorker(string name, TimeSpan interval, bool elapseOnStart, ILogger logger)
        {
            _name = name;
            _interval = interval;
            _elapseOnStart = elapseOnStart;
            Logger = logger;
        }

        protected ILogger Logger { get; }

        public abstract void Elapsed();

        public void Start()
        {
            _timer = new Timer(_ => Tick(), null, _elapseOnStart ? TimeSpan.Zero : _interval, _interval);
            Logger.Information("[{WorkerName}] started, every {Interval}", _name, _interval);
        }

        private void Tick()
        {
            try
            {
                Elapsed();
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "[{WorkerName}] failed: {ErrorMessage}", _name, ex.Message);
            }
        }

        public void Dispose()
        {
            _timer?.Dispose();
        }
    }
}
