/*
 * Routes every dialog through DisplayAlert on one page. Initialize must be called first, or
 * dialogPage is null and every Show method throws. Errors and plain messages look the same, and
 * the callbacks run after the alert is dismissed.
 */
using System;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Views;
using Xamarin.Forms;

namespace Common.Services
{
    /// <summary>
    /// Shows dialogs as alerts of the page given to <see cref="Initialize"/>.
    /// </summary>
    public class DialogService : IDialogService
    {
        private Page dialogPage;

        public void Initialize(Page page)
        {
            dialogPage = page;
        }

        public Task ShowError(string message, string title, string buttonText, Action afterHideCallback)
            => ShowMessage(message, title, buttonText, afterHideCallback);

        /// <summary>
        /// Shows only the exception's Message, so inner exceptions and the stack trace are not
        /// displayed.
        /// </summary>
        public Task ShowError(Exception error, string title, string buttonText, Action afterHideCallback)
            => ShowMessage(error.Message, title, buttonText, afterHideCallback);

        public Task ShowMessage(string message, string title)
            => ShowMessage(message, title, "OK", null);

        public async Task ShowMessage(string message, string title, string buttonText, Action afterHideCallback)
        {
            await dialogPage.DisplayAlert(title, message, buttonText);
            // The awaited alert finishes only when it is dismissed, so the callback runs after the
            // user has closed it.
            afterHideCallback?.Invoke();
        }

        public async Task<bool> ShowMessage(string message, string title, string buttonConfirmText, string buttonCancelText, Action<bool> afterHideCallback)
        {
            // DisplayAlert returns true for the confirm button and false for the cancel button.
            // The same value is passed to the callback and returned.
            var result = await dialogPage.DisplayAlert(title, message, buttonConfirmText, buttonCancelText);
            afterHideCallback?.Invoke(result);
            return result;
        }

        public Task ShowMessageBox(string message, string title)
            => ShowMessage(message, title);
    }
}
