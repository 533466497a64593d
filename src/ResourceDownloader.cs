/*
 * Hands a downloaded pack to ResourceManager, underscores made slashes (ui_pack becomes ui/pack),
 * then reports completion, which starts the next pack.
 */
using System;

using UnityEngine;

using System.Timers;


public class ResourceDownloader : Downloader
{
    public override void OnDownload(AssetBundle assetbundle, byte[] bytes)
    {
        MyAssetBundle mgr = MyAssetBundle.GetInstance();
        if (assetbundle != null)
        {
            ResourceManager.OnDownloadAssetbundle(m_MyName.Replace("_", "/"), assetbundle);
        }

        mgr.SetDownloadOK(m_MyName, IsLocal());
    }
}
