using System;
using Xamarin.Forms;

namespace Common.Services
{
    public class Dispatcher : Common.ViewModels.IDispatcher
    {
        public void BeginInvokeOnMainThread(Action action)
        {
            Device.BeginInvokeOnMainThread(action);
        }
    }

    public interface IRecurringTimerService
    {
        /// <summary>
        /// Calls back on the main thread every interval until the callback returns false.
        /// </summary>
        void StartTimer(TimeSpan interval, Func<bool> callback);
    }

    public class RecurringTimerService : IRecurringTimerService
    {
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Device.StartTimer(interval, callback);
        }
    }
}
