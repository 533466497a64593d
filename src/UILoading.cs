/*
 * Drives the loading screen through static calls on one instance made by CreateLoadingUI, which
 * must run first because most of these members reach through m_Instance. The labels are plain
 * child objects whose text is set directly. Confirmation works through a static sure flag.
 * EnableSurePanel(true) adds a SureButton object whose click sets the flag, and setting the flag
 * removes the button again. Downloader coroutines poll IsSureDownload before fetching a pack.
 * While m_ShowProgress is set, Update writes MyAssetBundle's current and total pack counts into
 * the progress label every frame.
 */
using UnityEngine;

public class UILoading : MonoBehaviour
{
    static UILoading m_Instance = null;
    static bool m_SureDownload = false;

    public UILabel m_Tip;
    public UILabel m_Progress;
    public UILabel m_SureText;
    public GameObject m_SureButton;
    public bool m_ShowProgress = false;

    public static void CreateLoadingUI()
    {
        GameObject go = new GameObject("UILoading");
        m_Instance = go.AddComponent<UILoading>();
        m_Instance.m_Tip = AddLabel(go, "Tip", "正在加载...");
        m_Instance.m_Progress = AddLabel(go, "Progress", string.Empty);
        m_Instance.m_SureText = AddLabel(go, "SureText", "发现新的资源，是否下载？");
        // The flag is static and would outlive a destroyed screen; creating a new screen clears
        // it, so a new download asks again.
        m_SureDownload = false;
    }

    static UILabel AddLabel(GameObject parent, string sName, string sText)
    {
        GameObject go = new GameObject(sName);
        go.transform.parent = parent.transform;
        UILabel label = go.AddComponent<UILabel>();
        label.text = sText;
        return label;
    }

    public static void SetCheckResource(bool bCheck)
    {
        SetDownloadTip(bCheck ? "正在检查资源..." : string.Empty);
    }

    public static void SetDownloadTip(string sTip)
    {
        m_Instance.m_Tip.text = sTip;
    }

    public static void SetSureText(string sText)
    {
        m_Instance.m_SureText.text = sText;
    }

    public static void EnableSurePanel(bool bEnable)
    {
        // At most one button exists: enabling twice keeps the first one, and disabling when there
        // is none does nothing.
        if (bEnable && m_Instance.m_SureButton == null)
        {
            m_Instance.m_SureButton = new GameObject("SureButton");
            m_Instance.m_SureButton.transform.parent = m_Instance.transform;
            UIEventListener.Get(m_Instance.m_SureButton).onClick = delegate(GameObject go)
            {
                SetSureDownload(true);
            };
        }
        else if (!bEnable && m_Instance.m_SureButton != null)
        {
            Destroy(m_Instance.m_SureButton);
            m_Instance.m_SureButton = null;
        }
    }

    public static bool IsSureDownload()
    {
        return m_SureDownload;
    }

    public static void SetSureDownload(bool bSure)
    {
        m_SureDownload = bSure;
        if (bSure)
        {
            EnableSurePanel(false);
        }
    }

    public static void ShowDownloadProgress()
    {
        m_Instance.m_ShowProgress = true;
    }

    public static void HideDownloadProgress()
    {
        m_Instance.m_ShowProgress = false;
        m_Instance.m_Progress.text = string.Empty;
    }

    public static void SetDownloadOK(bool bOK)
    {
        SetDownloadTip(bOK ? "资源更新完成" : string.Empty);
    }

    public static void DestroyUILoading()
    {
        Destroy(m_Instance.gameObject);
        m_Instance = null;
    }

    void Update()
    {
        if (m_ShowProgress)
        {
            MyAssetBundle mgr = MyAssetBundle.GetInstance();
            // The text is the two counts joined by a slash, for example 2/5.
            m_Progress.text = mgr.GetCurDownloadPack() + "/" + mgr.GetTolDownloadPack();
        }
    }
}
