/*
 * Keeps an observable list of output lines and makes every add or clear run on the WPF dispatcher
 * thread when called from another thread, so bound UI sees changes only on its own thread.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;

using ReceivedKeyProcessorApp.Contracts.Services;

namespace ReceivedKeyProcessorApp.Services
{
    public sealed class MainOutputLogService : IMainOutputLogService
    {
        public ObservableCollection<string> Lines { get; } = new ObservableCollection<string>();

        public void Add(string line)
        {
            // System.Windows.Application.Current is null outside a running WPF application, and then the line is
            // added directly on the calling thread.
            var dispatcher = System.Windows.Application.Current?.Dispatcher;
            if (dispatcher != null && !dispatcher.CheckAccess())
            {
                // BeginInvoke queues the add and returns at once, so Lines may not yet hold the
                // line when Add returns.
                dispatcher.BeginInvoke(new Action(() => Lines.Add(line)));
            }
            else
            {
                Lines.Add(line);
            }
        }

        public void Clear()
        {
            var dispatcher = System.Windows.Application.Current?.Dispatcher;
            // Clear uses the same dispatch rule as Add, so a clear queued from a worker thread
            // runs after adds queued before it.
            if (dispatcher != null && !dispatcher.CheckAccess())
            {
                dispatcher.BeginInvoke(new Action(() => Lines.Clear()));
            }
            else
            {
                Lines.Clear();
            }
        }
    }
}
