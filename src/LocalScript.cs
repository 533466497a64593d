/*
 * Returns stored script source for a full path, calling Init before the lookup.
 */
using System.Collections.Generic;
using UnityEngine;


public partial class LocalScript
{
    public static Dictionary<string, string> m_Scripts;
    public static string GetCode(string sFullPath)
    {
        Init();
        return m_Scripts[sFullPath];
    }

}
