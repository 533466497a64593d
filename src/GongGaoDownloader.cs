/*
 * Decodes the downloaded bytes as UTF-8 text and passes them to MyAssetBundle.OnDownloadGongGao.
 */
using UnityEngine;

public class GongGaoDownloader : Downloader
{
    public override void OnDownload(AssetBundle assetbundle, byte[] bytes)
    {
        MyAssetBundle mgr = MyAssetBundle.GetInstance();
        mgr.OnDownloadGongGao(System.Text.Encoding.UTF8.GetString(bytes));
    }
}
