/*
 * Loads every asset from a script pack, opening the file at m_LocalPath when no bundle arrived,
 * and passes them to LuaProxy before reporting completion. Unload(false) keeps the loaded objects
 * alive.
 */
using System;

using UnityEngine;

using System.Timers;

public class ScriptDownloader : Downloader
{
    public override void OnDownload(AssetBundle assetbundle, byte[] bytes)
    {
        UnityEngine.Object[] objs = null;
        if (assetbundle == null)
        {
            assetbundle = AssetBundle.CreateFromFile(m_LocalPath);
            objs = assetbundle.LoadAll();
            assetbundle.Unload(false);
            assetbundle = null;
        }
        else
        {
            objs = assetbundle.LoadAll();
        }
        
        LuaProxy.GetInstance().OnDownloadScript(m_MyName, objs);

        Resources.UnloadUnusedAssets();

        MyAssetBundle.GetInstance().SetDownloadOK(m_MyName, IsLocal());
    }
}
