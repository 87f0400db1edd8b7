/// <summary>
/// Where an asset bundle comes from: a URL and whether it is distant.
/// </summary>
public struct AssetBundleInfo
{
    public string sUrl;
    public bool isDistant;
}
