// Stand-in for uLua's LuaInterface.LuaState: hands on to NLua's Lua (the real Lua 5.4 VM). As in uLua,
// strings are UTF-8, Lua's print goes to Debug.Log, and a dotted name that is not there gives null.
using System.Collections.Generic;
using System.Collections.Specialized;
using NLua;

namespace LuaInterface
{
    public class LuaState : Lua
    {
        public LuaState()
        {
            State.Encoding = System.Text.Encoding.UTF8;
            RegisterFunction("print", null, typeof(LuaState).GetMethod(nameof(Print)));
        }

        public static void Print(params object[] args) => UnityEngine.Debug.Log(string.Join("\t", args));

        // The game passes no environment table: the chunk runs in the globals.
        public object[] DoString(string chunk, string chunkName, LuaTable env) => DoString(chunk, chunkName);

        public new LuaFunction GetFunction(string fullPath) => Find(fullPath) as LuaFunction;

        public new LuaTable GetTable(string fullPath) => Find(fullPath) as LuaTable;

        // NLua's own lookup of a dotted path stops the process when a part of it is nil.
        object Find(string fullPath)
        {
            string[] parts = fullPath.Split('.');
            object obj = this[parts[0]];
            for (int i = 1; i < parts.Length; i++)
                obj = (obj as LuaTable)?[parts[i]];
            return obj;
        }

        public new ListDictionary GetTableDict(LuaTable table)
        {
            ListDictionary dict = new ListDictionary();
            foreach (KeyValuePair<object, object> pair in base.GetTableDict(table))
                dict.Add(pair.Key, pair.Value);
            return dict;
        }
    }
}
