/*
 * Turns a pack into text entries: each TextAsset in the bundle goes to
 * MyAssetBundle.OnDownloadJson by name, and then the pack is marked done.
 */
using UnityEngine;

public class JsonDownloader : Downloader
{
    public override void OnDownload(AssetBundle assetbundle, byte[] bytes)
    {
        // A local copy arrives with no bundle, so the bundle is opened from m_LocalPath and
        // unloaded again once LoadAll has run.
        AssetBundle bundle = assetbundle != null ? assetbundle : AssetBundle.CreateFromFile(m_LocalPath);
        UnityEngine.Object[] objs = bundle.LoadAll();
        if (assetbundle == null)
        {
            bundle.Unload(false);
        }

        MyAssetBundle mgr = MyAssetBundle.GetInstance();
        foreach (UnityEngine.Object obj in objs)
        {
            TextAsset text = obj as TextAsset;
            if (text != null)
            {
                mgr.OnDownloadJson(text.name, text.text);
            }
        }

        mgr.SetDownloadOK(m_MyName, IsLocal());
    }
}
