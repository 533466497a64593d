/*
 * Drives startup patching: after platform SDK setup it picks the fastest patch host, downloads a
 * tab-separated version file, and fetches changed packs one at a time before loading the server
 * list and GongGao data into Lua. Control moves through callbacks: Downloader subclasses call back
 * into the singleton (OnCheckVersion, SetDownloadOK, OnDownloadServerList, OnDownloadGongGao), and
 * each pack completion re-enters DownloadAllResource to start the next pack. When no pack remains,
 * m_InitFrame schedules Init from Update 30 frames later. All of this shares the dictionaries and
 * flags below, so InitData must run before any of them is used.
 */
using System;
using System.Collections.Generic;
using System.Collections;

using UnityEngine;

public class MyAssetBundle : MonoBehaviour
{
    /// <summary>
    /// Singleton set in Awake; the downloader classes reach the manager through GetInstance.
    /// </summary>
    static public MyAssetBundle m_Instance = null;
    public string m_ServerUrl = "http://patch.example:8080";
    public string m_GameName = string.Empty;
    public bool m_LocalResource = false;
    public string m_UpdateUrl;
    public string m_LocalUrl = string.Empty;
    public string m_JsonAssetBundle = "json_pack";
    public string m_ScriptAssetBundle = "script_pack";

    /// <summary>
    /// Server version map; keys containing _pack are packs, and StartDownload parses their values
    /// as unsigned CRCs.
    /// </summary>
    public Dictionary<string, string> m_VersionInfo;
    /// <summary>
    /// Versions from the bundled Version text asset; a pack whose server value differs, or which is
    /// absent here, counts as changed.
    /// </summary>
    public Dictionary<string, string> m_LocalVersion;
    /// <summary>
    /// Packs finished this session; only key presence is checked, and SetDownloadOK stores "true".
    /// </summary>
    public Dictionary<string, string> m_ResourceDownloaded;
    
    /// <summary>
    /// JSON text by name, pushed into Lua by LoadJson.
    /// </summary>
    public Dictionary<string, string> m_JsonData;

    /// <summary>
    /// Packs flagged true are held back from the first pass of DownloadAllResource and fetched in
    /// its second pass.
    /// </summary>
    public Dictionary<string, bool> m_NeedDownload;

    /// <summary>
    /// Bundle names from the AlwaysInMemory version key; an entry of "All" matches every bundle.
    /// </summary>
    public List<string> m_AlwaysInMemory;
    /// <summary>
    /// Progress counters; OnCheckVersion zeroes both and counts changed packs into m_TolPack, and
    /// SetDownloadOK advances m_CurPack.
    /// </summary>
    public int m_TolPack = 1;
    public int m_CurPack = 1;
    /// <summary>
    /// Set by the server-list and GongGao callbacks; Init polls them to run the two downloads in
    /// order.
    /// </summary>
    private bool m_LoadedServerList = false;
    private bool m_LoadedGongGao = false;

    /// <summary>
    /// Defaults only; InitData inserts the version, e.g. version 1.2.3 gives Version.1.2.3.txt.
    /// </summary>
    public string m_VersionFile = "Version.txt";
    public string m_ServerListFile = "ServerList.json";
    public string m_GongGaoFile = "updategonggao.json";

    /// <summary>
    /// Frame at which Update starts Init; -1 means nothing is scheduled.
    /// </summary>
    public int m_InitFrame = -1;

    public bool m_NeedDoStart = false;

    public string m_Version = "1.0.0";

    /// <summary>
    /// When true, platform SDK setup and the platform-specific NewVersion check are skipped;
    /// InitData resets it to false.
    /// </summary>
    public bool m_CloundTest = false;

    static public MyAssetBundle GetInstance()
    {
        return m_Instance;
    }

    /// <summary>
    /// Sets a 30 fps target and registers this instance as the singleton, replacing any earlier
    /// one.
    /// </summary>
    public void Awake()
    {
        Application.targetFrameRate = 30;
        m_Instance = this;
    }

    /// <summary>
    /// Resets all per-run state. It runs in Start and again in DoStart, so anything gathered in
    /// between is discarded; StartInit reloads the local version map afterwards.
    /// </summary>
    public void InitData()
    {
        m_GameName = "mhgj";
        m_Version = Version.m_Version;

        m_VersionFile = "Version." + m_Version + ".txt";
        m_ServerListFile = "ServerList." + m_Version + ".json";
        m_GongGaoFile = "updategonggao." + m_Version + ".json";

        m_VersionInfo = new Dictionary<string, string>();
        m_LocalVersion = new Dictionary<string, string>();
        m_ResourceDownloaded = new Dictionary<string, string>();
        m_JsonData = new Dictionary<string, string>();
        m_NeedDownload = new Dictionary<string, bool>();
        m_AlwaysInMemory = new List<string>();
        m_LoadedServerList = false;
        m_LoadedGongGao = false;

        m_CloundTest = false;
    }

    /// <summary>
    /// Waits out any level load. Unless m_CloundTest is set, it then starts the platform SDK when
    /// its config asks for it, polls every 0.5 s until it reports ready and pauses 0.5 s more
    /// before DoStart.
    /// </summary>
    public IEnumerator Start()
    {
        InitData();

        while (Application.isLoadingLevel)
            yield return new WaitForSeconds(0.5f);

        PlatformInterface pInterface = null;
        if (!m_CloundTest)
        {
            pInterface = PlatformInterface.InitSharedInstanceByConfigFile();
            if (pInterface.NeedInitWhenGameStart())
            {
                Debug.Log("init when game start");
                pInterface.InitSDK();
                while (!pInterface.IsInited())
                {
                    yield return new WaitForSeconds(0.5f);
                }

                yield return new WaitForSeconds(0.5f);
            }
        }

        DoStart();
    }

    public void DoStart()
    {
        InitData();
        StartCoroutine(StartInit());
    }

    public void SetNeedDownload(string sName, bool bNeed)
    {
        m_NeedDownload[sName] = bNeed;
    }

    /// <summary>
    /// Each wait below polls: for the UIStart screen to end, for the cache to be ready (only when
    /// caching is enabled), and for any network to be reachable. The network wait has no timeout.
    /// </summary>
    public IEnumerator StartInit()
    {
        if (gameObject.GetComponent("UIStart") == null)
        {
            gameObject.AddComponent("UIStart");
        }

        UIStart s = UIStart.GetInstance();
        while (s != null && !s.IsStartEnd())
        {
            yield return new WaitForSeconds(0.1f);
        }
		
        UILoading.CreateLoadingUI();

        while (Caching.enabled && !Caching.ready)
        {
            yield return new WaitForSeconds(1.0f);
        }

        while (Application.internetReachability == NetworkReachability.NotReachable)
        {
            yield return new WaitForSeconds(1.0f);
        }

        // 500*1024*1024 = 524,288,000 bytes; SetCachingSize only lowers the cache limit, never
        // raises it.
        SetCachingSize(500*1024*1024);

        // The bundled Version asset uses the server file's tab-separated format; if it is missing,
        // m_LocalVersion stays empty and every pack counts as changed.
        TextAsset t = Resources.Load("Version") as TextAsset;
        if (t != null)
        {
            string sVersion = t.text;
            Resources.UnloadAsset(t);
            m_LocalVersion = PraseVersionInfo(sVersion);
        }

        // Local-resource mode skips host selection and the version check and goes straight to
        // Init.
        if (m_LocalResource)
        {
            StartCoroutine(Init());
        }
        else
        {
            // Hosts are separated by ';'; DownloadVersionFile runs once a host is chosen and
            // m_UpdateUrl is set.
            m_Instance.StartCoroutine(CreateUpdateUrl(m_ServerUrl.Split(';'), DownloadVersionFile));
        }
    }

    /// <summary>
    /// Lowers Caching.maximumAvailableDiskSpace to the request when the current limit is larger;
    /// otherwise the limit stays and is logged as the effective size. E.g. a 1 GB limit with a 500
    /// MB request becomes 500 MB, while a 200 MB limit stays 200 MB.
    /// </summary>
    public void SetCachingSize(long iCachingSize)
    {
        long size = iCachingSize;
        long maxSize = Caching.maximumAvailableDiskSpace;
        long occSize = Caching.spaceOccupied;
        long freeSize = Caching.spaceFree;
        if (maxSize > iCachingSize)
        {
            Caching.maximumAvailableDiskSpace = iCachingSize;
        }
        else
        {
            size = maxSize;
        }
        DebugView.Log(string.Format("预期缓存大小：{0}\n最大可用缓存空间：{1}\n实际缓存大小：{2}\n已用空间：{3}\n剩余空间：{4}\n", iCachingSize, maxSize, size, occSize, freeSize));
    }


    /// <summary>
    /// Reads one key/value pair per line, split on tab. Lines without a tab are skipped, columns
    /// past the second are ignored, and a repeated key keeps its last value; "ui_pack\t12345" maps
    /// ui_pack to 12345.
    /// </summary>
    public Dictionary<string, string> PraseVersionInfo(string sVersionText)
    {
        Dictionary<string, string> versionInfo = new Dictionary<string, string>();
        // Normalizing CRLF keeps a trailing carriage return out of each value.
        sVersionText = sVersionText.Replace("\r\n", "\n");
        string[] lines = sVersionText.Split('\n');
        foreach (string line in lines)
        {
            string[] parts = line.Split('\t');
            if (parts.Length < 2)
                continue;
            versionInfo[parts[0]] = parts[1];
        }

        return versionInfo;
    }

    /// <summary>
    /// Counters read 1 of 1 during this fetch; VersionChecker handles the downloaded text.
    /// </summary>
    public void DownloadVersionFile()
    {
        DebugView.Log("开始下载版本文件");

        m_TolPack = 1;
        m_CurPack = 1;

        Downloader.AddDownloader(m_VersionFile, m_UpdateUrl + m_VersionFile, null, 0, "VersionChecker");
    }

    /// <summary>
    /// Compares dot-separated numeric parts left to right, treating parts missing from v2 as 0, and
    /// returns 1, -1 or 0. "1.2.0" against "1.1.9" returns 1 at the second part; a non-numeric part
    /// makes int.Parse throw.
    /// </summary>
    public int CompareVersion(string v1, string v2)
    {
        string[] t1 = v1.Split('.');
        string[] t2 = v2.Split('.');
        for (int i = 0; i < t1.Length; i++)
        {
            int iPart2 = i < t2.Length ? int.Parse(t2[i]) : 0;
            if (int.Parse(t1[i]) > iPart2)
                return 1;
            else if (int.Parse(t1[i]) < iPart2)
                return -1;
        }

        return 0;
    }

    /// <summary>
    /// Applies the server version file: counts changed packs, may send the player to a new client
    /// build, applies server settings, then starts pack downloads.
    /// </summary>
    public IEnumerator OnCheckVersion(string sVersionText)
    {
        Debug.Log("OnCheckVersion");
        UILoading.SetCheckResource(true);
        yield return new WaitForSeconds(1.0f);

        // A key containing _pack counts toward m_TolPack when its local version is missing or
        // different.
        m_CurPack = 0;
        m_TolPack = 0;
        m_VersionInfo = PraseVersionInfo(sVersionText);
        foreach (string sKey in m_VersionInfo.Keys)
        {
            string sVersion = m_VersionInfo[sKey];
            if (sKey.LastIndexOf("_pack") >= 0)
            {
                if (!m_LocalVersion.ContainsKey(sKey) ||
                    m_LocalVersion[sKey] != sVersion)
                {
                    m_TolPack++;
                }
            }
        }

        if (!m_CloundTest)
        {
            PlatformInterface pInterface = PlatformInterface.InitSharedInstanceByConfigFile();
            string sPlatform = pInterface.GetPlatformName().ToLower();
            // The value has the form "version;url"; when its version is above m_Version the player
            // must confirm, then the url opens and the app quits, so nothing after this runs.
            if (m_VersionInfo.ContainsKey("NewVersion_" + sPlatform))
            {
                string[] items = m_VersionInfo["NewVersion_" + sPlatform].Split(';');
                if (items.Length >= 2 && CompareVersion(items[0], m_Version) > 0)
                {
                    UILoading.SetDownloadTip(string.Empty);
                    UILoading.SetSureText("准备更新新版本，建议连接WIFI网络");
                    UILoading.EnableSurePanel(true);
                    while (!UILoading.IsSureDownload())
                    {
                        yield return new WaitForSeconds(0.5f);
                    }

                    Application.OpenURL(items[1]);
                    Application.Quit();
                    yield break;
                }
            }
        }

        // The platform-neutral NewVersion key is checked the same way, after the platform-specific
        // one.
        if (m_VersionInfo.ContainsKey("NewVersion"))
        {
            string[] items = m_VersionInfo["NewVersion"].Split(';');
            if (items.Length >= 2 && CompareVersion(items[0], m_Version) > 0)
            {
                UILoading.SetDownloadTip(string.Empty);
                UILoading.SetSureText("准备更新新版本，建议连接WIFI网络");
                UILoading.EnableSurePanel(true);
                while (!UILoading.IsSureDownload())
                {
                    yield return new WaitForSeconds(0.5f);
                }

                Application.OpenURL(items[1]);
                Application.Quit();
                yield break;
            }
        }

        // Script replaces the script pack name; DownloadAllResource compares it with lower-cased
        // pack keys, so it matches only when written in lower case.
        if (m_VersionInfo.ContainsKey("Script") )
        {
            m_ScriptAssetBundle = m_VersionInfo["Script"];
        }
        // Only the presence of CleanCache matters; its value is just logged.
        if (m_VersionInfo.ContainsKey("CleanCache"))
        {
            DebugView.Log("清除缓存：" + m_VersionInfo["CleanCache"]);
            Caching.CleanCache();
        }
        if (m_VersionInfo.ContainsKey("CacheSize"))
        {
            // long.Parse throws if CacheSize is not an integer.
            SetCachingSize(long.Parse(m_VersionInfo["CacheSize"]));
        }
        if (m_VersionInfo.ContainsKey("AlwaysInMemory"))
        {
            m_AlwaysInMemory.AddRange(m_VersionInfo["AlwaysInMemory"].Split(';'));
        }

        // A ServerUrl entry replaces the host list and reruns host selection before pack downloads
        // start.
        if (m_VersionInfo.ContainsKey("ServerUrl"))
        {
            m_ServerUrl = m_VersionInfo["ServerUrl"];
            m_Instance.StartCoroutine(CreateUpdateUrl(m_ServerUrl.Split(';'), DownloadAllResource));
        }
        else
        {
            DownloadAllResource();
        }
    }

    /// <summary>
    /// Matching is exact and case-sensitive, apart from the catch-all "All" entry.
    /// </summary>
    public bool IsAlwaysInMemory(string sAssetBundle)
    {
        if (m_AlwaysInMemory.IndexOf("All") >= 0)
            return true;
        return m_AlwaysInMemory.IndexOf(sAssetBundle) >= 0;
    }

    /// <summary>
    /// Maps the running platform to its patch folder name; other platforms get an empty string, and
    /// in the editor the result is "iOS", overriding the checks above.
    /// </summary>
    public static string GetPlatformDir()
    {
        string sPath = string.Empty;
        if (Application.isWebPlayer)
        {
            sPath = "WebPlayer";
        }
        else if (Application.platform == RuntimePlatform.WindowsPlayer)
        {
            sPath = "Windows";
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            sPath = "iOS";
        }
        else if (Application.platform == RuntimePlatform.Android)
        {
            sPath = "android";
        }

        // test
        if (Application.isEditor)
        {
            sPath = "iOS";
        }

        return sPath;
    }

    /// <summary>
    /// Invoked once CreateUpdateUrl has set m_UpdateUrl and m_LocalUrl.
    /// </summary>
    public delegate void CreateUpdateUrlCallback();

    /// <summary>
    /// Shuffles the hosts and, outside the editor or in local-resource mode, pings each in turn and
    /// keeps the lowest round trip. When none answers, a random host is used. It then builds
    /// m_UpdateUrl and m_LocalUrl and invokes the callback.
    /// </summary>
    public IEnumerator CreateUpdateUrl(string[] urls, CreateUpdateUrlCallback callback)
    {
        string sUrl = null;

        // Removing a random element from a copy each round gives a random order, so equally fast
        // hosts win in varying order; ties go to the host tried first.
        List<string> tempUrls = new List<string>(urls);
        string[] shuffledUrls = new string[tempUrls.Count];
        int iIdx = 0;
        while (tempUrls.Count > 0)
        {
            int idx = UnityEngine.Random.Range(0, tempUrls.Count);
            shuffledUrls[iIdx++] = tempUrls[idx];
            tempUrls.RemoveAt(idx);
        }

        if (!Application.isEditor || m_LocalResource)
        {
            float fMaxTime = 2;
            float fWaitTime = 0.1f;
            // Starts above any ping that can finish within the 2 s limit, so the first successful
            // ping sets sUrl.
            int iConnectTime = 10000000;
            DebugView.Log("网络测速开始");
            foreach (string url in shuffledUrls)
            {
                string sTestUrl = url.Replace("http://", string.Empty);
                int idx = sTestUrl.IndexOf(':');
                if (idx >= 0)
                {
                    sTestUrl = sTestUrl.Substring(0, idx);
                }

                Ping ping = new Ping(sTestUrl);
                float fTryTime = 0;
                // Polls every 0.1 s for at most 2 s; a ping still running after that counts as a
                // timeout.
                while (!ping.isDone)
                {
                    yield return new WaitForSeconds(fWaitTime);
                    fTryTime += fWaitTime;
                    if (fTryTime >= fMaxTime)
                        break;
                }

                if (ping.isDone)
                {
                    // A negative time means the ping finished without reaching the host.
                    if (ping.time < 0)
                    {
                        DebugView.Log(sTestUrl + " 连接错误");
                        ping.DestroyPing();
                    }
                    else
                    {
                        if (iConnectTime > ping.time)
                        {
                            iConnectTime = ping.time;
                            sUrl = url;
                        }
                        ping.DestroyPing();

                        // A reply under 50 ms is good enough to stop testing the remaining hosts.
                        if (iConnectTime < 50)
                        {
                            break;
                        }
                    }
                }
                else
                {
                    DebugView.Log(sTestUrl + " 连接超时");
                    ping.DestroyPing();
                }
            }
        }

        // Reached when every ping failed or timed out, or when pinging was skipped in the editor.
        if (string.IsNullOrEmpty(sUrl))
        {
            sUrl = shuffledUrls[UnityEngine.Random.Range(0, shuffledUrls.Length)];
        }

        DebugView.Log("网络选择 " + sUrl);
        string sPlatform = GetPlatformDir();
        // On Android this gives <host>/patch/<m_GameName>/android/; StartDownload appends each
        // pack key.
        m_UpdateUrl = sUrl + "/patch/" + m_GameName + "/" + sPlatform + "/";

        if (Application.isEditor || Application.platform == RuntimePlatform.WindowsPlayer)
        {
            m_LocalUrl = "file://" + Application.streamingAssetsPath + "/patch/" + sPlatform + "/";
        }
        else if (Application.platform == RuntimePlatform.Android)
        {
            m_LocalUrl = Application.streamingAssetsPath + "/patch/" + sPlatform + "/";
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            m_LocalUrl = "file://" + Application.streamingAssetsPath + "/patch/" + sPlatform + "/";
        }

        if (callback != null)
        {
            callback();
        }
        yield break;
    }

    /// <summary>
    /// Builds the remote URL and, when bCheckLocal is set and a local root exists, a local URL by
    /// swapping roots: m_UpdateUrl + "json_pack" becomes m_LocalUrl + "json_pack". The pack's
    /// version value is parsed as its CRC, and is 0 when the key is absent; uint.Parse throws on a
    /// non-numeric value.
    /// </summary>
    public void StartDownload(string sPath, string sClassName, bool bCheckLocal)
    {
        string sUrl = m_UpdateUrl + sPath;
        string sLocalUrl = string.Empty;
        if (!string.IsNullOrEmpty(m_LocalUrl) && bCheckLocal)        
        {
            sLocalUrl = sUrl.Replace(m_UpdateUrl, m_LocalUrl);
        }
        uint iCRC = 0;
        if (m_VersionInfo.ContainsKey(sPath))
        {
            iCRC = uint.Parse(m_VersionInfo[sPath]);
        }

        Downloader.AddDownloader(sPath, sUrl, sLocalUrl, iCRC, sClassName);
    }

    /// <summary>
    /// A LocalScript key makes DownloadAllResource skip the script pack.
    /// </summary>
    public bool IsUseLocalScript()
    {
        return m_VersionInfo.ContainsKey("LocalScript");
    }

    public bool IsLocalResource()
    {
        return m_LocalResource;
    }

    /// <summary>
    /// Requires the Lua jsondata module first, then hands it each collected JSON text under its
    /// name.
    /// </summary>
    public void LoadJson()
    {
        LuaProxy proxy = LuaProxy.GetInstance();
        proxy.Require("jsondata");
        foreach (string sName in m_JsonData.Keys)
        {
            proxy.CallFunction("jsondata.Set", sName, m_JsonData[sName]);
        }
    }

    /// <summary>
    /// Starts at most one download per call and returns; SetDownloadOK calls back here, so packs
    /// are fetched one after another until both passes find nothing. The first pass covers packs
    /// not flagged in m_NeedDownload, and the second covers flagged ones with the confirm panel and
    /// progress shown. When neither pass starts a download, Init is scheduled through m_InitFrame.
    /// </summary>
    public void DownloadAllResource()
    {
        foreach (string sPath in m_VersionInfo.Keys)
        {
            if (sPath.LastIndexOf("_pack") < 0)
                continue;

            // Skips packs finished this session and packs left for the second pass.
            if (m_ResourceDownloaded.ContainsKey(sPath) ||
                (m_NeedDownload.ContainsKey(sPath) && m_NeedDownload[sPath]))
                continue;

            string sLocalVersion = string.Empty;
            if (m_LocalVersion.ContainsKey(sPath))
                sLocalVersion = m_LocalVersion[sPath];
            string sVersion = m_VersionInfo[sPath];
            // An unchanged version skips the pack, but never the script or JSON packs; those go
            // out with bCheckLocal set, so a StreamingAssets URL is passed along.
            if ((sLocalVersion == sVersion)
                && sPath.ToLower() != m_ScriptAssetBundle
                && sPath.ToLower() != m_JsonAssetBundle)
                continue;

            // In the editor with m_LocalResource set, nothing is downloaded; the script pack is
            // also skipped when the version file has LocalScript.
            if (sPath.ToLower() == m_ScriptAssetBundle)
            {
                if ((Application.isEditor
                    && m_LocalResource) || IsUseLocalScript())
                    continue;
            }
            else if (sPath.ToLower() == m_JsonAssetBundle)
            {
                if (Application.isEditor
                    && m_LocalResource)
                    continue;
            }
            else
            {
                if (Application.isEditor
                && m_LocalResource)
                    continue;
            }

            if (sPath.ToLower() == m_ScriptAssetBundle)
            {
                StartDownload(sPath, "ScriptDownloader", true);
                return;
            }
            else if (sPath.ToLower() == m_JsonAssetBundle)
            {
                StartDownload(sPath, "JsonDownloader", true);
                return;
            }

            StartDownload(sPath, "ResourceDownloader", false);
            return;
        }

        // Reached only when the first pass started nothing.
        UILoading.SetCheckResource(false);
        foreach (string sPath in m_VersionInfo.Keys)
        {
            if (sPath.LastIndexOf("_pack") < 0)
                continue;

            if (m_ResourceDownloaded.ContainsKey(sPath))
                continue;

            // Second pass: only packs flagged by SetNeedDownload(name, true) and not yet finished.
            if (!m_NeedDownload.ContainsKey(sPath) || !m_NeedDownload[sPath])
                continue;

            if (!UILoading.IsSureDownload())
            {
                UILoading.EnableSurePanel(true);
            }

            UILoading.SetDownloadTip(string.Empty);
            UILoading.ShowDownloadProgress();

            if (sPath.ToLower() == m_ScriptAssetBundle)
            {
                if ((Application.isEditor
                    && m_LocalResource) || IsUseLocalScript())
                    continue;
            }
            else if (sPath.ToLower() == m_JsonAssetBundle)
            {
                if (Application.isEditor
                    && m_LocalResource)
                    continue;
            }
            else
            {
                if (Application.isEditor
                && m_LocalResource)
                    continue;
            }

            // Flagged script and JSON packs go out with bCheckLocal off, so only the remote URL is
            // passed.
            if (sPath.ToLower() == m_ScriptAssetBundle)
            {
                StartDownload(sPath, "ScriptDownloader", false);
                return;
            }
            else if (sPath.ToLower() == m_JsonAssetBundle)
            {
                StartDownload(sPath, "JsonDownloader", false);
                return;
            }

            StartDownload(sPath, "ResourceDownloader", false);
            return;
        }

        // Frame 100 here schedules Init for frame 130.
        m_InitFrame = Time.frameCount + 30;
    }

    /// <summary>
    /// Clears m_InitFrame before starting Init, so each scheduling starts the coroutine once.
    /// </summary>
    public void Update()
    {
        if (m_InitFrame != -1 && Time.frameCount >= m_InitFrame)
        {
            m_InitFrame = -1;
            StartCoroutine(Init());
        }
    }

    /// <summary>
    /// A repeated name overwrites the earlier text.
    /// </summary>
    public void OnDownloadJson(string sJsonName, string sData)
    {
        m_JsonData[sJsonName] = sData;
    }

    public Dictionary<string, string> GetJsonDataList()
    {
        return m_JsonData;
    }

    /// <summary>
    /// Each downloader calls this on completion. It records the pack, counts it toward progress
    /// only when fetched remotely, clears its flag and triggers the next download, so the chain
    /// ends with Init scheduled.
    /// </summary>
    public void SetDownloadOK(string sPath, bool bLocal)
    {
        m_ResourceDownloaded[sPath] = "true";
        if (!bLocal)
        {
            m_CurPack++;
        }
        SetNeedDownload(sPath, false);
        DownloadAllResource();
    }

    public int GetCurDownloadPack()
    {
        return m_CurPack;
    }

    public int GetTolDownloadPack()
    {
        return m_TolPack;
    }

    public void LoadServerList()
    {

        DebugView.Log("开始下载服务器列表");

        Downloader.AddDownloader(m_ServerListFile, m_UpdateUrl + m_ServerListFile, null, 0, "ServerListDownloader");
    }

    /// <summary>
    /// Strips a leading U+FEFF byte-order mark (65279). Empty text requests the file again,
    /// repeating until text arrives; otherwise the text goes into Lua jsondata as ServerList and
    /// the flag releases Init.
    /// </summary>
    public void OnDownloadServerList(string sText)
    {
        char[] cArr = sText.ToCharArray();
        if (cArr.Length > 0 && cArr[0] == 65279)
        {
            sText = new string(cArr, 1, cArr.Length - 1);
        }

        if (string.IsNullOrEmpty(sText))
        {
            LoadServerList();
            return;
        }

        LuaProxy proxy = LuaProxy.GetInstance();
        proxy.Require("jsondata");
        proxy.CallFunction("jsondata.Set", "ServerList", sText);

        m_LoadedServerList = true;
    }

    public void LoadGongGao()
    {

        DebugView.Log("开始下载公告");

        Downloader.AddDownloader(m_GongGaoFile, m_UpdateUrl + m_GongGaoFile, null, 0, "GongGaoDownloader");
    }

    /// <summary>
    /// Same handling as OnDownloadServerList, stored in Lua as updategonggao.
    /// </summary>
    public void OnDownloadGongGao(string sText)
    {
        char[] cArr = sText.ToCharArray();
        if (cArr.Length > 0 && cArr[0] == 65279)
        {
            sText = new string(cArr, 1, cArr.Length - 1);
        }

        if (string.IsNullOrEmpty(sText))
        {
            LoadGongGao();
            return;
        }

        LuaProxy proxy = LuaProxy.GetInstance();
        proxy.Require("jsondata");
        proxy.CallFunction("jsondata.Set", "updategonggao", sText);

        m_LoadedGongGao = true;
    }

    /// <summary>
    /// Fetches the server list, then the GongGao file, in that order, polling their flags every 0.5
    /// s. It then closes the loading UI, destroys any "downloader" object, pushes the collected
    /// JSON into Lua and starts LuaProxy.
    /// </summary>
    public IEnumerator Init()
    {
        LoadServerList();
        while (!m_LoadedServerList)
        {
            yield return new WaitForSeconds(0.5f);
        }

        LoadGongGao();
        while (!m_LoadedGongGao)
        {
            yield return new WaitForSeconds(0.5f);
        }

        UILoading.SetSureDownload(true);
        UILoading.SetDownloadOK(true);
        UILoading.HideDownloadProgress();
        UILoading.SetDownloadTip(string.Empty);

        UILoading.DestroyUILoading();

        GameObject go = GameObject.Find("downloader");
        if (go != null)
        {
            GameObject.Destroy(go);
        }

        LuaProxy proxy = LuaProxy.GetInstance();
        // LoadJson runs before proxy.Init, so the JSON data is set in Lua first.
        LoadJson();
        proxy.Init();

        yield return null;
    }
}
