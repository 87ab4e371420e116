/*
 * Provides stream helpers over IAsyncEnumerable. WhenEach turns an array of tasks into a stream of
 * their results in completion order. It does this with continuations that push each finished task
 * into an unbounded channel and complete the channel once the last one lands. Merge drains several
 * source streams concurrently into one channel and completes it with any collected failures once
 * all sources end. DistinctBy passes on only the first item seen for each key.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using Lorvaren.Util.Threading;
using Lorvaren.Util.Channels;

namespace Lorvaren.Util
{
    /// <summary>
    /// Extension methods for streams (ie. IAsyncEnumerable).
    /// https://devblogs.microsoft.com/pfxteam/processing-tasks-as-they-complete/
    /// </summary>
    public static class AsyncEnumerableExtensions
    {
        /// <summary>
        /// Takes several tasks and returns an AsyncEnumerable that can be enumerated to get the completed tasks as they complete.
        /// </summary>
        public static async IAsyncEnumerable<TResult> WhenEach<TResult>(this Task<TResult>[] tasks,
            [EnumeratorCancellation] CancellationToken cancellationToken = default)
        {
            // With no tasks no continuation would ever complete the channel, so reading it would
            // wait forever; returning early avoids that.
            if (!tasks.Any())
                yield break;

            var channel = Channel.CreateUnbounded<Task<TResult>>();

            using (var cts = new CancellationTokenSource())
            {
                var continuationTasks = new List<Task>(tasks.Length);

                try
                {
                    // Each continuation decrements this counter, and the one that reaches zero
                    // completes the writer, so reading ends after exactly tasks.Length items. With
                    // 3 tasks the counter goes 2, 1, 0, and the third finisher closes the channel.
                    var pendingCount = tasks.Length;
                    foreach (var task in tasks)
                        continuationTasks.Add(task.ContinueWith(t =>
                        {
                            channel.Writer.TryWrite(t);
                            if (Interlocked.Decrement(ref pendingCount) == 0) channel.Writer.Complete();
                        }, cts.Token, TaskContinuationOptions.DenyChildAttach | TaskContinuationOptions.ExecuteSynchronously,
                            TaskScheduler.Default));

                    // Awaiting each completed task yields its result or rethrows its exception,
                    // which ends the stream at the first faulted task.
                    await foreach (var task in channel.Reader.ReadAllAsync(cancellationToken).ConfigureAwait(false))
                        yield return await task.ConfigureAwait(false);
                }
                finally
                {
                    // Cancels continuations that have not run yet, for example when the consumer
                    // stops early or the token fires, so they stay no longer attached to
                    // unfinished tasks.
                    cts.Cancel();

                    try
                    {
                        // Continuations cancelled above end as cancelled tasks, and the resulting
                        // OperationCanceledException is swallowed here.
                        await Task.WhenAll(continuationTasks).ConfigureAwait(false);
                    }
                    catch (OperationCanceledException)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Merges multiple IAsyncEnumerables into a single one by enumerating items as they arrive.
        /// </summary>
        public static IAsyncEnumerable<TResult> Merge<TResult>(this IEnumerable<IAsyncEnumerable<TResult>> asyncEnumerables,
            CancellationToken cancellationToken = default)
        {
            var channel = Channel.CreateUnbounded<TResult>();
            var exceptions = new ConcurrentBag<Exception>();

            // The source loops start at call time, not when the result is enumerated. Items appear
            // in whatever order the sources produce them.
            Task.WhenAll(asyncEnumerables.Select(async asyncEnumerable =>
                {
                    try
                    {
                        cancellationToken.ThrowIfCancellationRequested();

                        await foreach (var item in asyncEnumerable.WithCancellation(cancellationToken).ConfigureAwait(false))
                            channel.Writer.TryWrite(item);
                    }
                    catch (Exception e)
                    {
                        // A failure is recorded instead of rethrown, so one failing source does
                        // not stop the others.
                        exceptions.Add(e);
                    }
                }))
                .ContinueWith(t =>
                    {
                        // All cancellations pass on the first one, several mixed errors become an
                        // AggregateException, and one error passes as is. None gives null, which
                        // completes the channel normally. Two cancellations plus one
                        // InvalidOperationException make three, not all cancellations, so they are
                        // aggregated.
                        var exception = exceptions.Count switch
                        {
                            > 0 when exceptions.All(i => i is OperationCanceledException) => exceptions.First(),
                            > 1 => new AggregateException(exceptions),
                            _ => exceptions.FirstOrDefault()
                        };

                        channel.Writer.Complete(exception);
                    },
                    cancellationToken)
                .FireAndForget();

            return channel.Reader.ReadAllAsync(cancellationToken);
        }

        /// <summary>
        /// Filters the items of the source AsyncEnumerable to those that have unique keys.
        /// Comparing keys are generated using the supplied IEqualityComparer.
        /// </summary>
        public static async IAsyncEnumerable<TSource> DistinctBy<TSource, TKey>(this IAsyncEnumerable<TSource> source,
            Func<TSource, TKey> keySelector,
            IEqualityComparer<TKey> comparer = null,
            [EnumeratorCancellation] CancellationToken cancellationToken = default)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));
            if (keySelector == null)
                throw new ArgumentNullException(nameof(keySelector));

            // A null comparer gives the default equality for TKey. The set is created per
            // enumeration, so each enumeration filters independently.
            var valuesExisting = new HashSet<TKey>(comparer);

            await foreach (var item in source.WithCancellation(cancellationToken).ConfigureAwait(false))
            {
                var key = keySelector(item);
                // Add returns false for a key already seen, so keys a, b, a yield only the first
                // two items.
                if (valuesExisting.Add(key))
                    yield return item;
            }
        }
    }
}
