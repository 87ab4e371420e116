using System;
using System.Diagnostics;
using System.Linq;
using Serilog;
using Serilog.Events;

namespace Lorvaren.Util.Logging
{
    /// <summary>
    /// Times operations and logs their completion with an explicit level.
    /// </summary>
    public static class OperationEx
    {
        public static IDisposable Time(string messageTemplate, params object[] args)
            => Time(LogEventLevel.Information, messageTemplate, args);

        public static IDisposable Time(LogEventLevel level, string messageTemplate, params object[] args)
            => new Operation(level, messageTemplate, args, completeOnDispose: true);

        public static Operation Begin(LogEventLevel level, string messageTemplate, params object[] args)
            => new Operation(level, messageTemplate, args, completeOnDispose: false);

        public sealed class Operation : IDisposable
        {
            private readonly LogEventLevel _level;
            private readonly string _messageTemplate;
            private readonly object[] _args;
            private readonly bool _completeOnDispose;
            private readonly Stopwatch _stopwatch = Stopwatch.StartNew();
            private bool _isFinished;

            internal Operation(LogEventLevel level, string messageTemplate, object[] args, bool completeOnDispose)
            {
                _level = level;
                _messageTemplate = messageTemplate;
                _args = args;
                _completeOnDispose = completeOnDispose;
            }

            public void Complete() => Finish(_level, "completed");

            public void Dispose()
            {
                if (_completeOnDispose)
                    Complete();
                else
                    Finish(LogEventLevel.Warning, "abandoned");
            }

            private void Finish(LogEventLevel level, string outcome)
            {
                if (_isFinished)
                    return;

                _isFinished = true;
                Log.Write(level, _messageTemplate + " {Outcome} in {Elapsed:0.0} ms",
                    _args.Concat(new object[] { outcome, _stopwatch.Elapsed.TotalMilliseconds }).ToArray());
            }
        }
    }
}
