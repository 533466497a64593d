// Stand-in for the channel's sign-in SDK: no channel and no sign-in here; it is inited once asked.
public class PlatformInterface
{
    static PlatformInterface s_Instance;
    bool m_Inited;

    public static PlatformInterface InitSharedInstanceByConfigFile() => s_Instance ??= new PlatformInterface();

    public bool NeedInitWhenGameStart() => true;

    public void InitSDK()
    {
        m_Inited = true;
    }

    public bool IsInited() => m_Inited;

    public string GetPlatformName() => "Standalone";
}
