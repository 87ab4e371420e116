// A stand-in for SerilogTimings' Operation (not served by any registry): Time logs, when disposed, how long the
// operation took.
using System;
using System.Diagnostics;
using System.Linq;
using Serilog;

namespace SerilogTimings
{
    public sealed class Operation : IDisposable
    {
        private readonly string _messageTemplate;
        private readonly object[] _args;
        private readonly Stopwatch _stopwatch = Stopwatch.StartNew();

        private Operation(string messageTemplate, object[] args)
        {
            _messageTemplate = messageTemplate;
            _args = args;
        }

        public static IDisposable Time(string messageTemplate, params object[] args) => new Operation(messageTemplate, args);

        public void Dispose()
            => Log.Information(_messageTemplate + " completed in {Elapsed:0.0} ms",
                _args.Concat(new object[] { _stopwatch.Elapsed.TotalMilliseconds }).ToArray());
    }
}
