/*
 * Decodes the downloaded bytes as UTF-8 and passes the text to MyAssetBundle.OnDownloadServerList.
 */
using UnityEngine;

using System.Timers;

public class ServerListDownloader : Downloader
{
    public override void OnDownload(AssetBundle assetbundle, byte[] bytes)
    {
        MyAssetBundle mgr = MyAssetBundle.GetInstance();
        mgr.OnDownloadServerList(System.Text.Encoding.UTF8.GetString(bytes));
    }
}
