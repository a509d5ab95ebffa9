using System;
using Xamarin.Forms;

namespace QuabeVik
{
    /// <summary>
    /// This is a good technique for getting at MVVM logic from within behaviour events
    /// </summary>
    /// <typeparam name="T">The Xamarin.Forms control this behaviour works on</typeparam>
    public class BehaviorBase<T> : Behavior<T> where T : BindableObject
    {
        public T AssociatedObject { get; private set; }

        protected override void OnAttachedTo(T bindable)
        {
            base.OnAttachedTo(bindable);

            AssociatedObject = bindable;

            // A context set before attaching raises no change event, so it is copied here.
            if (bindable.BindingContext != null)
                BindingContext = bindable.BindingContext;

            bindable.BindingContextChanged += OnBindingContextChanged;
        }

        protected override void OnDetachingFrom(T bindable)
        {
            base.OnDetachingFrom(bindable);

            // Unsubscribing stops the control from keeping this behaviour alive after detach.
            bindable.BindingContextChanged -= OnBindingContextChanged;

            AssociatedObject = null;
        }

        void OnBindingContextChanged(object sender, EventArgs e)
        {
            OnBindingContextChanged();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // This relies on AssociatedObject, which is only valid between attach and detach.
            BindingContext = AssociatedObject.BindingContext;
        }
    }
}
