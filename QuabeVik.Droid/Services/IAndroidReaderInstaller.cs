using QuabeVik.Core.Services;

namespace QuabeVik.Droid.Services
{
    /// <summary>
    /// Watches for a reader being attached while the activity is resumed.
    /// </summary>
    public interface IAndroidReaderInstaller : IReaderInstaller
    {
        void OnResume();

        void OnPause();
    }
}
