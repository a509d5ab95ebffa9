// Stand-in for Android.App (Mono.Android): the activity lifecycle, the activity attribute and alert dialogs; run by QuabeVik.Stubs.Host.AndroidHost.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using QuabeVik.Stubs.Host;

namespace Android.App
{
    public class Activity : Context
    {
        public bool IsFinishing { get; private set; }

        protected internal virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected internal virtual void OnStart()
        {
        }

        protected internal virtual void OnResume()
        {
        }

        protected internal virtual void OnPause()
        {
        }

        protected internal virtual void OnStop()
        {
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }

        public bool ShouldShowRequestPermissionRationale(string permission) => AndroidHost.Current.ShouldShowRationale(permission);

        public void Finish()
        {
            // Only marks the activity as finishing here; Android also goes on to destroy the
            // activity.
            IsFinishing = true;
        }
    }

    public static class Application
    {
        public static Context Context => AndroidHost.Current.ApplicationContext;
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public LaunchMode LaunchMode { get; set; }
    }

    public class AlertDialog
    {
        private readonly Builder builder;

        private AlertDialog(Builder builder)
        {
            this.builder = builder;
        }

        public void Show()
        {
            AndroidHost.Current.ShowAlert(builder.Title, builder.Message, builder.Buttons
                .Select(b => (b.Key, (Action)(() => b.Value?.Invoke(this, new DialogClickEventArgs())))).ToArray());
        }

        public class Builder
        {
            internal string Title, Message;
            internal readonly List<KeyValuePair<string, EventHandler<DialogClickEventArgs>>> Buttons = new List<KeyValuePair<string, EventHandler<DialogClickEventArgs>>>();

            public Builder(Context context)
            {
            }

            public Builder SetTitle(string title)
            {
                Title = title;
                return this;
            }

            public Builder SetMessage(string message)
            {
                Message = message;
                return this;
            }

            /// <summary>
            /// Each call adds another button in call order, so setting one twice gives two; Android
            /// keeps one button per role and places it by its role.
            /// </summary>
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) => AddButton(text, handler);

            public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) => AddButton(text, handler);

            private Builder AddButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                Buttons.Add(new KeyValuePair<string, EventHandler<DialogClickEventArgs>>(text, handler));
                return this;
            }

            public AlertDialog Create() => new AlertDialog(this);
        }
    }
}
