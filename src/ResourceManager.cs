/*
 * Keeps downloaded asset bundles in a static table keyed by path; a later bundle for the same path
 * replaces the earlier one.
 */
using System.Collections.Generic;

using UnityEngine;

public class ResourceManager
{
    public static Dictionary<string, AssetBundle> m_AssetBundles = new Dictionary<string, AssetBundle>();

    public static void OnDownloadAssetbundle(string sPath, AssetBundle assetbundle)
    {
        m_AssetBundles[sPath] = assetbundle;
    }
}
