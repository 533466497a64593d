// Stand-in for the effect asset's sound component: there is no audio device here, so Replay says
// what it would play.
using UnityEngine;

public class NcAttachSound : MonoBehaviour
{
    public float m_fVolume = 1f;

    public void Replay()
    {
        Debug.Log("NcAttachSound: replay at volume " + m_fVolume);
    }
}
