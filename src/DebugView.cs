/*
 * Static wrappers that pass text and exceptions straight on to Unity's Debug log, error and
 * exception output.
 */
using UnityEngine;

public class DebugView
{
    public static void Log(string sText)
    {
        Debug.Log(sText);
    }

    public static void LogError(string sText)
    {
        Debug.LogError(sText);
    }

    public static void LogException(System.Exception e)
    {
        Debug.LogException(e);
    }
}
