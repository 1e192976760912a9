// Stand-in for the outside Utils library: ConsumerBulkQueue<T>, a producer/consumer queue handing items over in bulk.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Utils
{
    /// <summary>
    /// Producers Add items; one worker thread takes everything queued so far and hands it to the consumer
    /// as one batch (a copy, so the consumer may keep it), until the queue is disposed.
    /// </summary>
    public class ConsumerBulkQueue<T> : IDisposable
    {
        private readonly object _lock = new object();
        private List<T> _items = new List<T>();
        private readonly CancellationTokenSource _cts = new CancellationTokenSource();
        private Thread _worker;
        private Action<IEnumerable<T>, CancellationToken> _consumer;

        public void Start(Action<IEnumerable<T>, CancellationToken> consumer)
        {
            lock (_lock)
            {
                if (_worker != null)
                    throw new InvalidOperationException("The queue is already started.");
                _consumer = consumer;
                _worker = new Thread(Run) { IsBackground = true, Name = "ConsumerBulkQueue" };
                _worker.Start();
            }
        }

        public void Add(T item)
        {
            lock (_lock)
            {
                _items.Add(item);
                Monitor.Pulse(_lock);
            }
        }

        private void Run()
        {
            var token = _cts.Token;
            while (!token.IsCancellationRequested)
            {
                T[] batch;
                lock (_lock)
                {
                    while (_items.Count == 0 && !token.IsCancellationRequested)
                        Monitor.Wait(_lock);
                    if (token.IsCancellationRequested)
                        break;
                    batch = _items.ToArray();
                    _items = new List<T>();
                }
                _consumer(batch, token);
            }
        }

        public void Dispose()
        {
            Thread worker;
            lock (_lock)
            {
                if (_cts.IsCancellationRequested)
                    return;
                _cts.Cancel();
                Monitor.PulseAll(_lock);
                worker = _worker;
            }
            // The consumer sees the cancelled token; a consumer stuck elsewhere is not waited on for long.
            if (worker != null && worker != Thread.CurrentThread)
                worker.Join(1000);
        }
    }
}
