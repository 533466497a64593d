/*
 * Decodes the downloaded version file as UTF-8 and runs MyAssetBundle.OnCheckVersion as a
 * coroutine on the manager.
 */
using UnityEngine;

using System.Timers;

public class VersionChecker : Downloader
{
    public override void OnDownload(AssetBundle assetbundle, byte[] bytes)
    {
        MyAssetBundle mgr = MyAssetBundle.GetInstance();
        mgr.StartCoroutine(mgr.OnCheckVersion(System.Text.Encoding.UTF8.GetString(bytes)));
    }
}
