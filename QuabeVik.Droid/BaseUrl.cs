using System.IO;
using QuabeVik.Core.Helpers;

[assembly: Xamarin.Forms.Dependency(typeof(QuabeVik.Droid.BaseUrl))]

namespace QuabeVik.Droid
{
    /// <summary>
    /// Web pages of the app live in its Assets folder.
    /// </summary>
    public class BaseUrl : IBaseUrl
    {
        public string Get() => "file:///android_asset/";

        public string GetContent(string name)
        {
            using (var reader = new StreamReader(Android.App.Application.Context.Assets.Open(name)))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
