/*
 * Fills LocalScript's script table on the first Init only. It reads every .lua file under the data
 * folder's Lua directory and keys each file's text by its dotted path without the extension.
 */
using System.Collections.Generic;
using System.IO;

using UnityEngine;

public partial class LocalScript
{
    // Assets/Lua/ui/main.lua is the script "ui.main"
    public static void Init()
    {
        if (m_Scripts != null)
        {
            return;
        }

        m_Scripts = new Dictionary<string, string>();
        string sRoot = Application.dataPath + "/Lua";
        foreach (string sFile in Directory.GetFiles(sRoot, "*.lua", SearchOption.AllDirectories))
        {
            // Backslashes become slashes first, so Windows paths give the same dotted name.
            string sName = Path.GetRelativePath(sRoot, sFile).Replace('\\', '/');
            m_Scripts[sName.Substring(0, sName.Length - 4).Replace('/', '.')] = File.ReadAllText(sFile);
        }
    }
}
