/*
 * Tracks which Lua module names are attached to a game object and runs their lifecycle through
 * LuaProxy. AddScript records a name once. InitScript requires each name added since its last call
 * and calls that module's Init with the game object. RemoveScript calls Remove only for a name
 * that was present. LuaScriptObject just carries a string.
 */
using System.Collections.Generic;

using UnityEngine;

namespace Lua
{
    public class LuaScript : MonoBehaviour
    {
        public List<string> m_Scripts = new List<string>();
        List<string> m_NewScripts = new List<string>();

        public void AddScript(string sScriptFullname)
        {
            if (!m_Scripts.Contains(sScriptFullname))
            {
                m_Scripts.Add(sScriptFullname);
                m_NewScripts.Add(sScriptFullname);
            }
        }

        public void InitScript()
        {
            // The pending list is swapped out before the loop, so scripts added by an Init run on
            // the next InitScript call, not this one.
            List<string> scripts = m_NewScripts;
            m_NewScripts = new List<string>();
            LuaProxy proxy = LuaProxy.GetInstance();
            foreach (string sScript in scripts)
            {
                proxy.Require(sScript);
                proxy.CallFunction(sScript + ".Init", gameObject);
            }
        }

        public void RemoveScript(string sScriptFullname)
        {
            if (m_Scripts.Remove(sScriptFullname))
            {
                LuaProxy.GetInstance().CallFunction(sScriptFullname + ".Remove", gameObject);
            }
        }
    }

    public class LuaScriptObject : ScriptableObject
    {
        public string m_Data;
    }
}
