using System;
using GalaSoft.MvvmLight.Ioc;

namespace Common.ViewModels
{
    /// <summary>
    /// A view model told when its page is shown and hidden.
    /// </summary>
    public interface ILifeCycle
    {
        void Shown();
        void Hidden();
    }

    public interface IDispatcher
    {
        void BeginInvokeOnMainThread(Action action);
    }

    public static class Locate
    {
        /// <summary>
        /// The registered instance of a view model (or service).
        /// </summary>
        public static T ViewModel<T>() where T : class
        {
            return SimpleIoc.Default.GetInstance<T>();
        }
    }
}
