/*
 * Runs the boot and hot update end to end and checks the state it leaves behind. Each test first
 * shapes the patch folder or the data folder through Write, then builds the scene with
 * Program.BuildScene pointed at m_Server. Program.RunUntil steps frames until a condition holds or
 * it gives up, and returns which happened. The tests then read MyAssetBundle, LuaProxy,
 * ResourceManager, Caching, Application and the captured Log, which holds request lines and logged
 * errors.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

// The boot and hot update, as the host runs it against the patch server stand-in.
public class BootTests : Scene
{
    /// <summary>
    /// Reads a text Lua holds under sName by calling jsondata.Get and taking its first return
    /// value.
    /// </summary>
    static string Lua(string sName) => (string)Proxy.CallFunction("jsondata.Get", sName)[0];

    /// <summary>
    /// The confirm panel counts as shown while a SureButton object exists; bClickSure: false keeps
    /// it open so a test can look at it before the player agrees.
    /// </summary>
    static bool SurePanelShown() => GameObject.Find("SureButton") != null;

    [Fact]
    public void Boot_HandsServerListNoticeAndJsonToLuaThenStartsGame()
    {
        using PatchServer other = new PatchServer(m_Root);
        string sServerUrl = other.Url;
        // Each line is a tab-separated key and value; AlwaysInMemory lists packs split by ';', and
        // CacheSize 209715200 is 200 × 1024 × 1024 bytes.
        Write(VersionFile, Packs + "AlwaysInMemory\tui_main_pack;json_pack\nCleanCache\t1\nCacheSize\t209715200\nServerUrl\t" + sServerUrl + "\n");
        string sUpdateUrl = sServerUrl + "/patch/mhgj/Windows/";
        // Each pack is cached at exactly the version the file lists, so only the CleanCache
        // setting can make the boot ask to download them again.
        WWW.LoadFromCacheOrDownload(sUpdateUrl + "script_pack", 1001, 1001);
        WWW.LoadFromCacheOrDownload(sUpdateUrl + "json_pack", 1002, 1002);
        WWW.LoadFromCacheOrDownload(sUpdateUrl + "ui_main_pack", 1003, 1003);

        Program.BuildScene(m_Server.Url);
        Assert.True(Program.RunUntil(SurePanelShown, bClickSure: false)); // the cache was cleaned: asked again
        Assert.True(Program.RunUntil(Program.StartGameRan));

        // The server list and the notice reach Lua exactly as the served files hold them.
        Assert.Equal(File.ReadAllText(Path.Combine(m_Patch, "ServerList.1.0.0.json")), Lua("ServerList"));
        Assert.Equal(File.ReadAllText(Path.Combine(m_Patch, "updategonggao.1.0.0.json")), Lua("updategonggao"));
        Assert.Contains("木剑", Lua("item"));
        Assert.True(ResourceManager.m_AssetBundles.ContainsKey("ui/main/pack"));
        Assert.Null(GameObject.Find("UILoading"));
        Assert.Null(GameObject.Find("downloader"));
        // Only packs named in AlwaysInMemory report true.
        Assert.True(Client.IsAlwaysInMemory("json_pack"));
        Assert.False(Client.IsAlwaysInMemory("script_pack"));
        Assert.Equal(209715200, Caching.maximumAvailableDiskSpace);
        Assert.Equal(sUpdateUrl, Client.m_UpdateUrl);
    }

    [Theory]
    [InlineData("NewVersion", "1.0.1")]
    [InlineData("NewVersion_standalone", "1.0.1")]
    [InlineData("NewVersion", "1.0.0.1")]
    public void NewerClient_IsOpenedAfterTheConfirmAndTheGameQuits(string sKey, string sNewVersion)
    {
        // Guards the theory: its NewVersion_standalone case only matches when the configured
        // platform name, lowercased, is standalone.
        Assert.Equal("NewVersion_standalone", "NewVersion_" + PlatformInterface.InitSharedInstanceByConfigFile().GetPlatformName().ToLower());
        Write(VersionFile, Packs + sKey + "\t" + sNewVersion + ";https://update.invalid/client\n");
        Program.BuildScene(m_Server.Url);

        Assert.True(Program.RunUntil(SurePanelShown, bClickSure: false));
        Assert.Equal("准备更新新版本，建议连接WIFI网络", Label("SureText"));
        Assert.Null(Application.openedUrl);

        // Once the confirm is clicked the game never starts: it opens the address, quits and
        // caches no pack.
        Assert.False(Program.RunUntil(Program.StartGameRan));
        Assert.True(Application.quitted);
        Assert.Equal("https://update.invalid/client", Application.openedUrl);
        Assert.Equal(0, Caching.spaceOccupied);
    }

    [Fact]
    public void ClientNotOlderThanNewVersion_GoesOn()
    {
        // An equal version is not newer, so the boot goes on to StartGame.
        Write(VersionFile, Packs + "NewVersion\t1.0.0;https://update.invalid/client\n");
        Boot();
        Assert.False(Application.quitted);
    }

    [Fact]
    public void Packs_WaitForThePlayersConsent_ThenCountProgress()
    {
        Program.BuildScene(m_Server.Url);
        Assert.True(Program.RunUntil(SurePanelShown, bClickSure: false));
        // Sixty frames without consent: nothing is cached or counted, and progress stays at 0 of
        // the three packs.
        Assert.False(Program.RunUntil(() => false, 60, bClickSure: false));
        Assert.Equal(0, Caching.spaceOccupied);
        Assert.Empty(Client.m_ResourceDownloaded);
        Assert.Equal("0/3", Label("Progress"));

        Assert.True(Program.RunUntil(() => Label("Progress") == "3/3"));
        Assert.True(Program.RunUntil(Program.StartGameRan));
    }

    [Fact]
    public void LocalCopies_AreUsedAndEqualVersionsAreNotFetched()
    {
        // script_pack now exists only in StreamingAssets, because it is removed from the server
        // folder on the next line.
        Write("data/StreamingAssets/patch/Windows/script_pack", File.ReadAllText(Path.Combine(m_Patch, "script_pack")));
        File.Delete(Path.Combine(m_Patch, "script_pack"));
        // Resources/Version.txt gives ui_main_pack the same version the server lists, 1003, so it
        // is neither requested nor loaded.
        Write("data/Resources/Version.txt", "ui_main_pack\t1003\n");

        Boot();
        Assert.Equal(1, Client.GetCurDownloadPack()); // the json pack alone came over the network
        Assert.Equal(2, Client.GetTolDownloadPack());
        Assert.Empty(ResourceManager.m_AssetBundles);
        Assert.DoesNotContain("ui_main_pack", Log);
    }

    [Theory]
    [InlineData("ServerList.1.0.0.json")]
    [InlineData("updategonggao.1.0.0.json")]
    public void EmptyServerListOrNotice_IsAskedForAgain(string sFile)
    {
        string sText = File.ReadAllText(Path.Combine(m_Patch, sFile));
        // The file holds only a byte order mark, so it is served but has no text.
        Write(sFile, "\uFEFF");
        Program.BuildScene(m_Server.Url);

        Assert.False(Program.RunUntil(Program.StartGameRan, 300));
        // The boot requests the empty file again, more than once, instead of going on.
        Assert.True(Regex.Matches(Log, "GET /patch/mhgj/Windows/" + sFile).Count > 1);
        // Restoring the text lets the same running boot finish.
        Write(sFile, sText);
        Assert.True(Program.RunUntil(Program.StartGameRan));
    }

    [Fact]
    public void VersionLinesWithoutATab_AreSkipped()
    {
        Program.BuildScene(m_Server.Url);
        // The line without a tab and the blank line give no entry, a trailing \r is tolerated, and
        // keys keep file order.
        var info = Client.PraseVersionInfo("script_pack\t1001\r\nno tab here\n\njson_pack\t1002");
        Assert.Equal(new[] { "script_pack", "json_pack" }, info.Keys.ToArray());
    }

    [Fact]
    public void FileMissingOnTheServer_IsLoggedWithItsUrl()
    {
        File.Delete(Path.Combine(m_Patch, "ui_main_pack"));
        Boot();
        // The error holds the full file address on one line and the status code on the next.
        Assert.Contains("[Error] 下载失败 " + m_Server.Url + "/patch/mhgj/Windows/ui_main_pack\n404", Log);
    }
}
