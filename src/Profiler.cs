using System;
using System.Diagnostics;
using MediaBrowser.Model.Logging;

namespace CoverArt
{
    /// <summary>
    /// Logs how long the work of that name took when it is disposed.
    /// </summary>
    public class Profiler : IDisposable
    {
        private readonly string _name;
        private readonly ILogger _logger;
        private readonly Stopwatch _stopwatch = Stopwatch.StartNew();

        public Profiler(string name, ILogger logger)
        {
            _name = name;
            _logger = logger;
        }

        public void Dispose()
        {
            _logger.Debug("{0} took {1} ms", _name, _stopwatch.ElapsedMilliseconds);
        }
    }
}
