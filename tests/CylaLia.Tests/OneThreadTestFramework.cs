using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Xunit.Abstractions;
using Xunit.Sdk;

[assembly: Xunit.TestFramework("CylaLia.Tests.OneThreadTestFramework", "CylaLia.Tests")]

namespace CylaLia.Tests
{
    /// <summary>
    /// Runs every test on one thread, as the program runs on its one UI thread: under Mono, Windows
    /// Forms hands what is posted to its synchronization context to the thread that first used it,
    /// so a test on another thread would wait for its posted calls in vain.
    /// </summary>
    public class OneThreadTestFramework : XunitTestFramework
    {
        public OneThreadTestFramework(IMessageSink messageSink) : base(messageSink) { }

        protected override ITestFrameworkExecutor CreateExecutor(AssemblyName assemblyName)
        {
            return new Executor(assemblyName, SourceInformationProvider, DiagnosticMessageSink);
        }

        class Executor : XunitTestFrameworkExecutor
        {
            public Executor(AssemblyName assemblyName, ISourceInformationProvider sourceInformationProvider, IMessageSink diagnosticMessageSink)
                : base(assemblyName, sourceInformationProvider, diagnosticMessageSink) { }

            protected override void RunTestCases(IEnumerable<IXunitTestCase> testCases, IMessageSink executionMessageSink, ITestFrameworkExecutionOptions executionOptions)
            {
                var thread = new Thread(() =>
                {
                    var queue = new BlockingCollection<KeyValuePair<SendOrPostCallback, object>>();
                    SynchronizationContext.SetSynchronizationContext(new QueueContext(queue));
                    var runner = new XunitTestAssemblyRunner(TestAssembly, testCases, DiagnosticMessageSink, executionMessageSink, executionOptions);
                    runner.RunAsync().ContinueWith(_ => queue.CompleteAdding(), TaskScheduler.Default);
                    foreach (var work in queue.GetConsumingEnumerable())
                        work.Key(work.Value);
                    runner.Dispose();
                });
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
            }
        }

        /// <summary>Runs what is posted to it, in order, on the thread that reads the queue.</summary>
        class QueueContext : SynchronizationContext
        {
            readonly BlockingCollection<KeyValuePair<SendOrPostCallback, object>> _queue;

            public QueueContext(BlockingCollection<KeyValuePair<SendOrPostCallback, object>> queue)
            {
                _queue = queue;
            }

            public override void Post(SendOrPostCallback d, object state)
            {
                _queue.Add(new KeyValuePair<SendOrPostCallback, object>(d, state));
            }

            public override SynchronizationContext CreateCopy()
            {
                return this;
            }
        }
    }
}
