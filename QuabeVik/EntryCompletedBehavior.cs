/*
 * Runs a bound command whenever a Xamarin.Forms Entry loses focus; pressing the completion key
 * only drops focus, so finishing the entry and moving away from it both reach the command through
 * the same Unfocused handler.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace QuabeVik
{
    /// <summary>
    /// Runs <see cref="Command"/> when the entry is left; completing the entry leaves it.
    /// </summary>
    public class EntryCompletedBehavior : BehaviorBase<Entry>
    {
        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(EntryCompletedBehavior));

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        protected override void OnAttachedTo(Entry bindable)
        {
            base.OnAttachedTo(bindable);
            bindable.Completed += Entry_Completed;
            bindable.Unfocused += Entry_Unfocused;
        }

        protected override void OnDetachingFrom(Entry bindable)
        {
            bindable.Completed -= Entry_Completed;
            bindable.Unfocused -= Entry_Unfocused;
            base.OnDetachingFrom(bindable);
        }

        private void Entry_Completed(object sender, EventArgs e)
        {
            // Completed does not run the command itself; Unfocus raises Unfocused, and that
            // handler runs it.
            AssociatedObject.Unfocus();
        }

        private void Entry_Unfocused(object sender, FocusEventArgs e)
        {
            // With no command, or one that cannot execute, nothing happens; the command always
            // gets a null parameter.
            if (Command?.CanExecute(null) ?? false)
            {
                Command.Execute(null);
            }
        }
    }
}
