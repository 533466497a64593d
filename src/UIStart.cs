/*
 * Keeps the last awakened instance for GetInstance. IsStartEnd turns true once m_ShowTime seconds
 * of Time.time have passed since that Awake.
 */
using UnityEngine;

public class UIStart : MonoBehaviour
{
    static UIStart m_Instance = null;

    public float m_ShowTime = 1.0f;
    float m_StartTime;

    public static UIStart GetInstance()
    {
        return m_Instance;
    }

    void Awake()
    {
        m_Instance = this;
        m_StartTime = Time.time;
    }

    public bool IsStartEnd()
    {
        return Time.time - m_StartTime >= m_ShowTime;
    }
}
