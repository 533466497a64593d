using System;
using System.IO;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

// Each test: a fresh stand-in engine, its own data folder (Application.dataPath) and its own patch
// folder, a copy of stubs/cdn that the test may rewrite, served by the patch server stand-in; the log
// (Debug and the server) is kept for the test to read.
public class Scene : IDisposable
{
    public const string VersionFile = "Version.1.0.0.txt";
    public const string Packs = "script_pack\t1001\njson_pack\t1002\nui_main_pack\t1003\n";

    public readonly string m_DataPath = Directory.CreateTempSubdirectory().FullName;
    public readonly string m_Root = Directory.CreateTempSubdirectory().FullName;
    public readonly string m_Patch;
    public readonly PatchServer m_Server;
    readonly StringWriter m_Log = new StringWriter();
    readonly TextWriter m_Out = Console.Out;

    public Scene()
    {
        Engine.Reset();
        ResourceManager.m_AssetBundles.Clear();
        LocalScript.m_Scripts = null;
        Application.dataPath = m_DataPath;
        foreach (string sFile in Directory.GetFiles(PatchServer.DefaultRoot, "*", SearchOption.AllDirectories))
        {
            string sCopy = Path.Combine(m_Root, Path.GetRelativePath(PatchServer.DefaultRoot, sFile));
            Directory.CreateDirectory(Path.GetDirectoryName(sCopy));
            File.Copy(sFile, sCopy);
        }
        m_Patch = Path.Combine(m_Root, "patch/mhgj/Windows");
        m_Server = new PatchServer(m_Root);
        Console.SetOut(m_Log);
    }

    public string Log => m_Log.ToString();

    public static LuaProxy Proxy => LuaProxy.GetInstance();

    public static MyAssetBundle Client => MyAssetBundle.GetInstance();

    public static string Label(string sName) => GameObject.Find(sName).GetComponent<UILabel>().text;

    // Writes a file into the patch folder, or into the data folder when sPath starts with "data/".
    public void Write(string sPath, string sText)
    {
        string sFile = sPath.StartsWith("data/") ? Path.Combine(m_DataPath, sPath.Substring(5)) : Path.Combine(m_Patch, sPath);
        Directory.CreateDirectory(Path.GetDirectoryName(sFile));
        File.WriteAllText(sFile, sText);
    }

    // The boot scene the example builds, run until Lua's init.StartGame has run.
    public LuaProxy Boot()
    {
        Program.BuildScene(m_Server.Url);
        Xunit.Assert.True(Program.RunUntil(Program.StartGameRan));
        return Proxy;
    }

    public void Dispose()
    {
        Console.SetOut(m_Out);
        m_Server.Dispose();
    }
}
