// The host's part, as Unity plays it for the client: starts the patch server stand-in, builds the boot
// scene in code, runs frames, and clicks the sure button when the client asks, as a player would.
using System;
using UnityEngine;

public static class Program
{
    public static void BuildScene(string sServerUrl)
    {
        GameObject boot = new GameObject("Boot");
        boot.AddComponent<MyAssetBundle>().m_ServerUrl = sServerUrl;
        boot.AddComponent<LuaProxy>();
        boot.AddComponent<LuaFrameCallOut>();
        GameObject root = new GameObject("UI Root");
        root.AddComponent<NcAttachSound>();
        root.AddComponent<BGSoundMgr>();
    }

    public static bool StartGameRan()
    {
        NLua.LuaTable init = LuaProxy.GetInstance().m_L?.GetTable("init");
        return init != null && init["started"] != null;
    }

    // Runs frames until done() holds, the client quits or iMaxFrames have passed.
    public static bool RunUntil(Func<bool> done, int iMaxFrames = 2000, bool bClickSure = true)
    {
        for (int i = 0; i < iMaxFrames && !done() && !Application.quitted; i++)
        {
            GameObject sure = GameObject.Find("SureButton");
            if (bClickSure && sure != null)
            {
                Console.WriteLine("Player: clicks the sure button");
                UIEventListener.Get(sure).onClick(sure);
            }
            Engine.Frame();
        }
        return done();
    }

    public static int Main()
    {
        using (PatchServer server = new PatchServer(PatchServer.DefaultRoot))
        {
            BuildScene(server.Url);
            bool bStarted = RunUntil(StartGameRan);
            Console.WriteLine(bStarted ? "Host: init.StartGame has run" : "Host: the client quit or stopped before init.StartGame");
            return bStarted ? 0 : 1;
        }
    }
}
