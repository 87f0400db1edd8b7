/// <summary>
/// Loader back end: finds a bundle's info by name and version, and retries with a completion
/// callback.
/// </summary>
public interface ILoaderDriver
{
    AssetBundleInfo GetAssetBundleInfo(string sAssetBundleName, int iAssetBundleVersion);
    bool Retry(System.Action completionCallback);
}
