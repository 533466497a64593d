/*
 * When a saved GameMusic volume exists, applies it to the NcAttachSound on m_SoundObj, defaulting
 * to "UI Root", and replays it.
 */
using UnityEngine;

[ExecuteInEditMode]
public class BGSoundMgr : MonoBehaviour
{
    public GameObject m_SoundObj;

    void Start()
    {
        if (!PlayerPrefs.HasKey("GameMusic"))
            return;

        if (m_SoundObj == null)
            m_SoundObj = GameObject.Find("UI Root");

        NcAttachSound sound = m_SoundObj.GetComponent<NcAttachSound>();
        float v = PlayerPrefs.GetFloat("GameMusic");
        sound.m_fVolume = v;
        sound.Replay();
    }
}
