/*
 * Fetches one named resource per component and hands it to the subclass's OnDownload, with an
 * asset bundle only for names containing "_pack". AddDownloader puts a component of the named
 * subclass on a shared "downloader" object and starts Download. Download uses an existing local
 * file when there is one; otherwise it downloads, and packs go through the version cache. A pack
 * that is not yet cached is first flagged in MyAssetBundle's need-download table and passed back
 * to DownloadAllResource without a download; once it is flagged, a later run waits for UILoading's
 * sure flag before fetching. The component destroys itself when the coroutine ends.
 */
using System.Collections;
using System.IO;

using UnityEngine;

public abstract class Downloader : MonoBehaviour
{
    public string m_MyName;
    public string m_LocalPath;

    public static void AddDownloader(string sName, string sUrl, string sLocalUrl, uint iCRC, string sClassName)
    {
        GameObject go = GameObject.Find("downloader");
        if (go == null)
        {
            go = new GameObject("downloader");
        }

        Downloader downloader = (Downloader)go.AddComponent(sClassName);
        downloader.m_MyName = sName;
        downloader.StartCoroutine(downloader.Download(sUrl, sLocalUrl, iCRC));
    }

    public bool IsLocal()
    {
        return !string.IsNullOrEmpty(m_LocalPath);
    }

    public abstract void OnDownload(AssetBundle assetbundle, byte[] bytes);

    IEnumerator Download(string sUrl, string sLocalUrl, uint iCRC)
    {
        string sLocalFile = string.IsNullOrEmpty(sLocalUrl) ? null : sLocalUrl.Replace("file://", string.Empty);
        bool bPack = m_MyName.LastIndexOf("_pack") >= 0;
        // The CRC doubles as the cache version, so a pack counts as cached only under the same
        // CRC.
        bool bAskPlayer = bPack && !Caching.IsVersionCached(sUrl, (int)iCRC);
        WWW www = null;
        if (sLocalFile != null && File.Exists(sLocalFile))
        {
            m_LocalPath = sLocalFile;
            OnDownload(null, File.ReadAllBytes(sLocalFile));
        }
        else if (bAskPlayer && !IsNeedDownload())
        {
            // the player is asked first: DownloadAllResource's second pass shows the sure panel and starts it again
            MyAssetBundle.GetInstance().SetNeedDownload(m_MyName, true);
            MyAssetBundle.GetInstance().DownloadAllResource();
        }
        else
        {
            while (bAskPlayer && !UILoading.IsSureDownload())
            {
                yield return null;
            }

            www = bPack ? WWW.LoadFromCacheOrDownload(sUrl, (int)iCRC, iCRC) : new WWW(sUrl);
            yield return www;
        }

        if (www != null && !string.IsNullOrEmpty(www.error))
        {
            DebugView.LogError("下载失败 " + sUrl + "\n" + www.error);
            // A failed download still reaches OnDownload, with no bundle and an empty array.
            OnDownload(null, new byte[0]);
        }
        else if (www != null)
        {
            OnDownload(bPack ? www.assetBundle : null, www.bytes);
        }

        Destroy(this);
    }

    bool IsNeedDownload()
    {
        MyAssetBundle mgr = MyAssetBundle.GetInstance();
        return mgr.m_NeedDownload.ContainsKey(m_MyName) && mgr.m_NeedDownload[m_MyName];
    }
}
