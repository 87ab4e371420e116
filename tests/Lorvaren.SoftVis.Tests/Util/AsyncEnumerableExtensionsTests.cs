/*
 * Checks that WhenEach yields each task's result in the order the tasks complete and rethrows a
 * faulted task's exception, and that Merge interleaves several async streams as items become ready
 * and rethrows a failing source's exception. The Stream helper holds back its items until a start
 * task completes, which is how each test sets the timing, and Failing throws after one
 * asynchronous step.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Lorvaren.Util;
using Xunit;

namespace Lorvaren.SoftVis.Tests.Util
{
    public class AsyncEnumerableExtensionsTests
    {
        [Fact]
        public async Task WhenEach_YieldsInCompletionOrder_AndRethrowsAFault()
        {
            var slow = new TaskCompletionSource<int>();
            var fast = new TaskCompletionSource<int>();
            var results = new[] { slow.Task, fast.Task }.WhenEach().GetAsyncEnumerator();

            // MoveNextAsync is called before either source completes, so completing fast
            // afterwards must yield 2 ahead of slow, even though slow comes first in the array.
            var first = results.MoveNextAsync();
            fast.SetResult(2);
            Assert.True(await first);
            Assert.Equal(2, results.Current);
            slow.SetResult(1);
            Assert.True(await results.MoveNextAsync());
            Assert.Equal(1, results.Current);
            Assert.False(await results.MoveNextAsync());

            var faulted = Task.FromException<int>(new InvalidOperationException("boom"));
            await Assert.ThrowsAsync<InvalidOperationException>(async () =>
            {
                await foreach (var _ in new[] { faulted }.WhenEach()) { }
            });
        }

        [Fact]
        public async Task Merge_InterleavesStreams_AndReportsAFailingOne()
        {
            var first = new TaskCompletionSource<bool>();
            // The first stream is held until 2 arrives, so the expected order is 2, 1, 3 rather
            // than the array order.
            var merged = new[] { Stream(first.Task, 1, 3), Stream(Task.FromResult(true), 2) }.Merge();
            var items = new List<int>();
            await foreach (var item in merged)
            {
                items.Add(item);
                // Completing first from inside the loop releases the held stream.
                if (item == 2)
                    first.SetResult(true);
            }
            Assert.Equal(new[] { 2, 1, 3 }, items);

            var failing = new[] { Stream(Task.FromResult(true), 1), Failing() }.Merge();
            var error = await Assert.ThrowsAsync<InvalidOperationException>(async () =>
            {
                await foreach (var _ in failing) { }
            });
            Assert.Equal("source failed", error.Message);
        }

        private static async IAsyncEnumerable<int> Stream(Task start, params int[] items)
        {
            await start;
            foreach (var item in items)
                yield return item;
        }

        private static async IAsyncEnumerable<int> Failing()
        {
            await Task.Yield();
            throw new InvalidOperationException("source failed");
#pragma warning disable CS0162
            yield break;
#pragma warning restore CS0162
        }
    }
}
