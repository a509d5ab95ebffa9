namespace QuabeVik.Core.Helpers
{
    /// <summary>
    /// Where the platform keeps the app's web content.
    /// </summary>
    public interface IBaseUrl
    {
        string Get();
        string GetContent(string name);
    }
}
