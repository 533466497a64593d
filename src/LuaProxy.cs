/*
 * Owns the single LuaState and connects it to the engine: it loads named scripts, calls Lua
 * globals by name and binds Lua callbacks to UI events, touch gestures and GameObject script
 * components. Scripts arrive through OnDownloadScript or the local script table and are keyed by
 * dotted names in m_ScriptContainer; Init builds their namespace tables, requires "init" and calls
 * init.StartGame. LuaReset only sets a target frame; LateUpdate later runs RealLuaReset, which
 * releases the C# holds on Lua, replaces the state, clears script bookkeeping and calls
 * MyAssetBundle.DoStart. While a reset is pending, IsReseting is true and LuaFrameCallOut refuses
 * new call outs and skips due ones.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using LuaInterface;
using Lua;
using System.Collections.Specialized;
using Blaze;
using SimpleJson;

public class LuaProxy:MonoBehaviour
{
    /// <summary>
    /// Replaced with a fresh LuaState by RealLuaReset; DoString and CallFunction return null while
    /// it is null.
    /// </summary>
    public LuaState m_L = null;

    /// <summary>
    /// Each cached reference is disposed before removal, singly in RemoveLuaFunctionCache or all
    /// together during reset.
    /// </summary>
    public Dictionary<string, LuaFunction> m_LuaFunctionCache = new Dictionary<string, LuaFunction>();

    /// <summary>
    /// Marks names Require has already run, so a script's chunk runs at most once per LuaState.
    /// </summary>
    public Dictionary<string, bool> m_ScriptsLoaded = new Dictionary<string, bool>();
    /// <summary>
    /// Maps dotted script names to their text: encoded text from downloads, or plain source when
    /// taken from LocalScript.
    /// </summary>
    public Dictionary<string, string> m_ScriptContainer = new Dictionary<string, string>();
    public bool m_LoadAll = false;

    /// <summary>
    /// Frame at which the pending reset runs; -1 means no reset is pending.
    /// </summary>
    public int m_ResetFrame = -1;
    public static LuaProxy m_Instance = null;
    public static LuaProxy GetInstance()
    {
        return m_Instance; 
    }
    /// <summary>
    /// Keeps an existing state if one is already set, and makes this the instance GetInstance
    /// returns.
    /// </summary>
    public void Awake()
    {
        if (m_L == null)
        {
            m_L = new LuaState();
        }
        m_Instance = this;
    }
    public void LateUpdate()
    {
        // The condition would hold on every later frame, so m_ResetFrame is set back to -1 to run
        // the reset once.
        if(UnityEngine.Time.frameCount >= m_ResetFrame && m_ResetFrame != -1)
        {
            m_ResetFrame = -1;
            RealLuaReset();
        }
        // Every 9000th frame, counted by Unity's global frame count.
        if(UnityEngine.Time.frameCount % 9000 == 0)
        {
            LuaCollect();
        }
    }
    /// <summary>
    /// Runs a chunk under a name used in error messages; any exception is logged with that name and
    /// turned into a null result, so callers see failure only as null.
    /// </summary>
    public object[] DoString(string sCode, string sChunkName = "chunk")
    {
        try
        {
            if(m_L == null)
            {
                return null;
            }
            return m_L.DoString(sCode,sChunkName,null);
        }
        catch (System.Exception e)
        {
            DebugView.LogError("chunk " + sChunkName + "\n" + e.ToString());
            return null;
        }
        
    }

    public object[] CallFunction(string sFuncName, params object[] args)
    {
        try
        {
            if(m_L == null)
            {
                return null;
            }
            // The function is looked up by name on every call, so a name keeps working across
            // resets and global reassignment; the reference is disposed in finally even if the
            // call throws.
            LuaFunction func = m_L.GetFunction(sFuncName);
            if (func == null)
            {
                return null;
            }

            try
            {
                return func.Call(args);
            }
            finally
            {
                func.Dispose();
            }
        }
        catch (System.Exception e)
        {
            DebugView.LogError("func " + sFuncName + "\n" + e.ToString());
            return null;
        }
    }
    public void RemoveLuaFunctionCache(string sFullName)
    {
        // Removing a name not in the cache does nothing; otherwise the reference is disposed
        // before its entry goes.
        if(!m_LuaFunctionCache.ContainsKey(sFullName))
        {
            return;
        }
        LuaFunction func = m_LuaFunctionCache[sFullName];
        func.Dispose();
        m_LuaFunctionCache.Remove(sFullName);
    }
    public void RemoveAllLuaFunction()
    {
        // Disposes each cached reference, then swaps in an empty dictionary instead of removing
        // entries while iterating.
        foreach(LuaFunction func in m_LuaFunctionCache.Values)
        {
            func.Dispose();

        }
        m_LuaFunctionCache = new Dictionary<string, LuaFunction>();
    }
    public void Require(string sScriptName)
    {
        // A name counts as loaded only when marked true, which Require does after running it even
        // if the chunk failed, so a failing script is not retried before a reset.
        if(m_ScriptsLoaded.ContainsKey(sScriptName) && m_ScriptsLoaded[sScriptName] == true)
        {
            return;
        }
        string sText = null;

        if(m_ScriptContainer.ContainsKey(sScriptName))
        {
            sText = m_ScriptContainer[sScriptName];

            // Encoded text is eight leading characters followed by the Base64 ciphertext reversed:
            // "ABCDEFGH4321" gives "4321", reversed to "1234", which goes to DecryptDES.
            sText = sText.Substring(8, sText.Length - 8);
            char[] arrChar = sText.ToCharArray();
            System.Array.Reverse(arrChar);
            sText = LuaDES.DecryptDES(new string(arrChar));
        }
        else if(MyAssetBundle.GetInstance().IsUseLocalScript())
        {
            // Plain source from LocalScript is kept in m_ScriptContainer under the same name.
            string sCode = LocalScript.GetCode(sScriptName);
            m_ScriptContainer[sScriptName] = sCode;
            sText = sCode;
        }
        // With no source found, sText stays null and still goes to DoString; the name is marked
        // loaded either way.
        DoString(sText,sScriptName);
        m_ScriptsLoaded[sScriptName] = true;
    }

    public ListDictionary GetLuaTableDict(string sFullName)
    {
        return m_L.GetTableDict(m_L.GetTable(sFullName));
    }
    public void BindScript(GameObject go, string sScriptFullname)
    {
        // Reuses the GameObject's LuaScript component or adds one, then adds the named script and
        // initializes it.
        LuaScript actScript = go.GetComponent<LuaScript>();
        if(actScript == null)
        {
            actScript = go.AddComponent<LuaScript>();
        }
        actScript.AddScript(sScriptFullname);
        actScript.InitScript();
    }
    public void RemoveScript(GameObject go, string sScriptFullname)
    {
        LuaScript actScript = go.GetComponent<LuaScript>();
        // With no LuaScript component there is nothing to remove.
        if(actScript == null)
        {
            return;
        }
        actScript.RemoveScript(sScriptFullname);
    }
    public void OnDownloadScript(string sFile, UnityEngine.Object[] objects)
    {
        foreach(UnityEngine.Object objAsset in objects)
        {
            LuaScriptObject luaObj = objAsset as LuaScriptObject;
            if(luaObj == null)
            {
                continue;
            }
            string sAssetName = objAsset.name;
            // Only LuaScriptObject assets whose names carry the twelve-character "Pack_Script_"
            // prefix are kept; "Pack_Script_ui.main" is stored as "ui.main", replacing any earlier
            // text for that name.
            if(!sAssetName.StartsWith("Pack_Script_"))
            {
                continue;
            }
            string sScript = sAssetName.Substring(12);
            m_ScriptContainer[sScript] = luaObj.m_Data;
        }
        DebugView.Log("下载" + sFile + "成功");

        
    }
    public void BuildNamespace()
    {
        // For every stored name, each dotted prefix gets an empty table if that global is nil:
        // "ui.login.main" runs checks for "ui", "ui.login" and "ui.login.main". Values already set
        // are left alone, so running this again changes nothing that exists.
        foreach(string sScript in m_ScriptContainer.Keys)
        {
            string[] sPathList = sScript.Split('.');
            string sStart = string.Empty;

            foreach(string sString in sPathList)
            {
                if(string.IsNullOrEmpty(sStart))
                {
                    sStart += sString;
                }
                else 
                {
                    sStart += "." + sString;
                }
                // For "ui.login" the chunk is "if ui.login == nil then ui.login = {} end"; the
                // braces come in as an argument so Format does not read them as a placeholder.
                string sCode = string.Format("if {0} == nil then\n\t{0} = {1}\nend",sStart, "{}");
                DoString(sCode, "building namespace " + sStart);
            }
        }
    }

    public void LuaReset()
    {
        // The reset runs 30 frames later in LateUpdate; calling again before then moves the target
        // frame later.
        m_ResetFrame = UnityEngine.Time.frameCount + 30;
    }
    public bool IsReseting()
    {
        return m_ResetFrame != -1;
    }

    public void LuaCollect()
    {

    }
    public void RealLuaReset()
    {
        // Order matters: the connection and every C# holder of Lua callbacks (touch handlers,
        // cached functions, frame call outs) are released before the old LuaState is disposed.
        Connection conn = Connection.GetInstance();
        if(conn != null) 
        { 
            conn.Disconnect();
            conn.ResetData();
        }

        ClearEasyTouchHandler();

        RemoveAllLuaFunction();

        LuaFrameCallOut frameCallOut = LuaFrameCallOut.GetInstance();
		frameCallOut.RemoveAll();
		
        
        LuaCollect();

        if(m_L != null)
        {
            m_L.Dispose();
            m_L = null;
        }

        
        // Fresh state and empty script tables; m_LoadAll stays false until Init runs again.
        m_L = new LuaState();
        m_ScriptsLoaded = new Dictionary<string, bool>();
        m_ScriptContainer = new Dictionary<string, string>();
        m_LoadAll = false;

        MyAssetBundle myAssetBundle = MyAssetBundle.GetInstance();
        myAssetBundle.DoStart();
    }

    public void Init()
    {
        // Namespace tables must exist before "init" and its scripts assign into them, and
        // m_LoadAll is set first so IsLoadAll already reports true while they run.
        BuildNamespace();
        m_LoadAll = true;
        Require("init");
        if(MyAssetBundle.GetInstance().m_CloundTest)
        {
            // Sets a Lua global before init.StartGame so the start-up code can read it.
            m_L["CloundTest"] = true;
        }
        DoString("init.StartGame()", "init");      
    }
    public bool IsLoadAll() 
    {
        return m_LoadAll;
    }

    public object JSONDeserializeObject(string json)
    {
        return SimpleJson.SimpleJson.DeserializeObject(json);
    }

    public void AddEventDelegate(object l, string sFuncName)
    {
        // l must be a List<EventDelegate>; any other type throws InvalidCastException.
        List<EventDelegate> v = (List<EventDelegate>) l;

        // Add appends to the list's existing delegates, while the Set overloads below replace
        // them. The function is resolved by name at each event through CallFunction, and an empty
        // name makes the delegate do nothing.
        EventDelegate.Add(v,delegate()
        {
            if(!string.IsNullOrEmpty(sFuncName))
            {
                CallFunction(sFuncName);
            }

        });
    }
    public void AddEventDelegate(object l, string sFuncName, LuaTable tbl)
    {
        List<EventDelegate> v = (List<EventDelegate>) l;
        EventDelegate.Add(v, delegate()
        {
            if(!string.IsNullOrEmpty(sFuncName))
            {
                // tbl goes in as the first argument, so a Lua method can receive its table as
                // self.
                CallFunction(sFuncName, tbl);
            }

        });
    }
    public void SetEventDelegate(object l, string sFuncName, LuaTable tbl)
    {
        List<EventDelegate> v = (List<EventDelegate>) l;
        
        // Set clears the list's delegates and leaves only this one.
        EventDelegate.Set(v, delegate() 
        {
            if(!string.IsNullOrEmpty(sFuncName))
            {
                CallFunction(sFuncName, tbl);
            }
        });

    }
    public void SetEventDelegate(object l, string sFuncName)
    {
        List<EventDelegate> v = (List<EventDelegate>) l;

        EventDelegate.Set(v, delegate() 
        {
            if(!string.IsNullOrEmpty(sFuncName))
            {
                CallFunction(sFuncName);
            }

        });
    }

    public void SetEventFunction(object l, LuaFunction func, LuaTable tbl)
    {
        List<EventDelegate> list = (List<EventDelegate>) l;

        EventDelegate.Set(list, delegate()
        {
            // Holds func directly and keeps calling that same reference; it is not disposed here.
            if(func != null)
            {
                func.Call(tbl);
            }
            
        });
    }
    
    
    public void SetEventListener(GameObject gobj, string sType, string sFuncName)
    {
        // UIEventListener.Get returns the listener on gobj, adding one if absent. Each branch
        // assigns with =, replacing any earlier handler of that type; an unknown sType changes
        // nothing.
        UIEventListener eventListener = UIEventListener.Get(gobj);

        if(sType == "onDrag")
        {
            eventListener.onDrag = delegate(GameObject go, Vector2 delta) 
            {
                // Lua receives the GameObject first, then the event data, here the drag delta.
                CallFunction(sFuncName,go,delta);
            };
        }
        else if(sType == "onPress")
        {
            eventListener.onPress = delegate(GameObject go, bool state)
            {
                CallFunction(sFuncName,go,state);
            };
        }
        else if(sType == "onSubmit")
        {
            eventListener.onSubmit = delegate(GameObject go)
            {
                CallFunction(sFuncName,go);
            };
        }
        else if(sType == "onClick")
        {
            eventListener.onClick = delegate(GameObject go)
            {
                CallFunction(sFuncName,go);
            };
        }
        else if(sType == "onDoubleClick")
        {
            eventListener.onDoubleClick = delegate(GameObject go)
            {
                CallFunction(sFuncName,go);
            };
        }
        else if(sType == "onHover")
        {
            eventListener.onHover = delegate(GameObject go, bool state)
            {
                CallFunction(sFuncName, go,state);
            };
        }   
        else if(sType == "onSelect")
        {
            eventListener.onSelect = delegate(GameObject go, bool state)
            {
                CallFunction(sFuncName, go,state);
            };
        }
        else if(sType == "onScroll")
        {
            eventListener.onScroll = delegate(GameObject go, float delta)
            {
                CallFunction(sFuncName,go,delta);
            };
        }
        else if(sType == "onDrop")
        {
            // onDrop passes the GameObject dropped on and then the dragged one.
            eventListener.onDrop = delegate(GameObject go, GameObject draggedObject)
            {
                CallFunction(sFuncName,go,draggedObject);
            };
        }
        else if(sType == "onKey")
        {
            eventListener.onKey = delegate(GameObject go, KeyCode key)
            {
                CallFunction(sFuncName,go,key);
            };
        }
    }
    public void SetEventListener2(GameObject gobj, string sType, LuaFunction func)
    {
        // Same event types as SetEventListener, but calls the given LuaFunction instead of looking
        // up a name, and skips the call when func is null.
        UIEventListener eventListener = UIEventListener.Get(gobj);

        if(sType == "onDrag")
        {
            eventListener.onDrag = delegate(GameObject go, Vector2 delta)
            {
                if(func != null)
                {
                    func.Call(go,delta);
                }
            };
        }
        else if(sType == "onPress")
        {
            eventListener.onPress = delegate(GameObject go, bool state)
            {
                if(func != null)
                {
                    func.Call(go,state);
                }
            };
        }
        else if(sType == "onSubmit")
        {
            eventListener.onSubmit = delegate(GameObject go)
            {
                if(func != null)
                {
                    func.Call(go);
                }
            };
        }
        else if(sType == "onClick")
        {
            eventListener.onClick = delegate(GameObject go)
            {
                if(func != null)
                {
                    func.Call(go);
                }
            };
        }
        else if(sType == "onDoubleClick")
        {
            eventListener.onDoubleClick = delegate(GameObject go)
            {
                if(func != null)
                {
                    func.Call(go);
                }
            };
        }
        else if(sType == "onHover")
        {
            eventListener.onHover = delegate(GameObject go, bool state)
            {
                if(func != null)
                {
                    func.Call(go,state);
                }
            };
        }   
        else if(sType == "onSelect")
        {
            eventListener.onSelect = delegate(GameObject go, bool state)
            {
                if(func != null)
                {
                    func.Call(go,state);
                }
            };
        }
        else if(sType == "onScroll")
        {
            eventListener.onScroll = delegate(GameObject go, float delta)
            {
                if(func != null)
                {
                    func.Call(go,delta);
                }
            };
        }
        else if(sType == "onDrop")
        {
            eventListener.onDrop = delegate(GameObject go, GameObject draggedObject)
            {
                 if(func != null)
                {
                    func.Call(go,draggedObject);
                }
            };
        }
        else if(sType == "onKey")
        {
            eventListener.onKey = delegate(GameObject go, KeyCode key)
            {
                 if(func != null)
                {
                    func.Call(go,key);
                }
            };
        }
    }

    public void SetEasyTouchHandle2(string sType, LuaFunction func)
    {
		// Unlike the UI listeners, these handlers are added with +=, so registering one type twice
		// calls func twice per gesture; RealLuaReset clears them through ClearEasyTouchHandler. An
		// unknown sType registers nothing.
		if(sType == "On_PinchIn")
        {
            EasyTouch.On_PinchIn += delegate(Gesture g) {
                if(func != null)
                {
                    // Each gesture handler passes the Gesture object as the only argument.
                    func.Call(g);
                }
            };
        }
        else if(sType == "On_PinchOut")
        {
            EasyTouch.On_PinchOut += delegate(Gesture g) {
                if(func != null)
                {
                    func.Call(g);
                }
            };
        }
        else if(sType == "On_Cancel")
        {
            EasyTouch.On_Cancel += delegate(Gesture g) {
                if(func != null)
                {
                    func.Call(g);
                }
            };
        }
        else if(sType == "On_Cancel2Fingers")
        {
            EasyTouch.On_Cancel2Fingers += delegate(Gesture g) {
                if(func != null)
                {
                    func.Call(g);
                }
            };
        }
        else if(sType == "On_TouchStart")
        {
            EasyTouch.On_TouchStart += delegate(Gesture g) {
                if(func != null)
                {
                    func.Call(g);
                }
            };
        }
        else if(sType == "On_TouchDown")
        {
            EasyTouch.On_TouchDown += delegate(Gesture g) {
                if(func != null)
                {
                    func.Call(g);
                }
            };
        }
        else if(sType == "On_TouchUp")
        {
            EasyTouch.On_TouchUp += delegate(Gesture g) {
                if(func != null)
                {
                    func.Call(g);
                }
            };
        }
        else if(sType == "On_SimpleTap")
        {
            EasyTouch.On_SimpleTap += delegate(Gesture g) {
                if(func != null)
                {
                    func.Call(g);
                }
            };
        }
        else if(sType == "On_DoubleTap")
        {
            EasyTouch.On_DoubleTap += delegate(Gesture g) {
                if(func != null)
                {
                    func.Call(g);
                }
            };
        }
        else if(sType == "On_LongTapStart")
        {
            EasyTouch.On_LongTapStart += delegate(Gesture g) {
                if(func != null)
                {
                    func.Call(g);
                }
            };
        }
        else if(sType == "On_LongTap")
        {
            EasyTouch.On_LongTap += delegate(Gesture g) {
                if(func != null)
                {
                    func.Call(g);
                }
            };
        }
        else if(sType == "On_LongTapEnd")
        {
            EasyTouch.On_LongTapEnd += delegate(Gesture g) {
                if(func != null)
                {
                    func.Call(g);
                }
            };
        }
        else if(sType == "On_DragStart")
        {
            EasyTouch.On_DragStart += delegate(Gesture g) {
                if(func != null)
                {
                    func.Call(g);
                }
            };
        }
        else if(sType == "On_Drag")
        {
            EasyTouch.On_Drag += delegate(Gesture g) {
                if(func != null)
                {
                    func.Call(g);
                }
            };
        }
        else if(sType == "On_DragEnd")
        {
            EasyTouch.On_DragEnd += delegate(Gesture g) {
                if(func != null)
                {
                    func.Call(g);
                }
            };
        }
        else if(sType == "On_SwipeStart")
        {
            EasyTouch.On_SwipeStart += delegate(Gesture g) {
                if(func != null)
                {
                    func.Call(g);
                }
            };
        }
        else if(sType == "On_Swipe")
        {
            EasyTouch.On_Swipe += delegate(Gesture g) {
                if(func != null)
                {
                    func.Call(g);
                }
            };
        }
        else if(sType == "On_SwipeEnd")
        {
            EasyTouch.On_SwipeEnd += delegate(Gesture g) {
                if(func != null)
                {
                    func.Call(g);
                }
            };
        }
        else if(sType == "On_TouchStart2Fingers")
        {
            EasyTouch.On_TouchStart2Fingers += delegate(Gesture g) {
                if(func != null)
                {
                    func.Call(g);
                }
            };
        }
        else if(sType == "On_TouchDown2Fingers")
        {
            EasyTouch.On_TouchDown2Fingers += delegate(Gesture g) {
                if(func != null)
                {
                    func.Call(g);
                }
            };
        }
        else if(sType == "On_TouchUp2Fingers")
        {
            EasyTouch.On_TouchUp2Fingers += delegate(Gesture g) {
                if(func != null)
                {
                    func.Call(g);
                }
            };
        }
        else if(sType == "On_SimpleTap2Fingers")
        {
            EasyTouch.On_SimpleTap2Fingers += delegate(Gesture g) {
                if(func != null)
                {
                    func.Call(g);
                }
            };
        }
        else if(sType == "On_DoubleTap2Fingers")
        {
            EasyTouch.On_DoubleTap2Fingers += delegate(Gesture g) {
                if(func != null)
                {
                    func.Call(g);
                }
            };
        }
        else if(sType == "On_LongTapStart2Fingers")
        {
            EasyTouch.On_LongTapStart2Fingers += delegate(Gesture g) {
                if(func != null)
                {
                    func.Call(g);
                }
            };
        }
        else if(sType == "On_LongTap2Fingers")
        {
            EasyTouch.On_LongTap2Fingers += delegate(Gesture g) {
                if(func != null)
                {
                    func.Call(g);
                }
            };
        }
        else if(sType == "On_LongTapEnd2Fingers")
        {
            EasyTouch.On_LongTapEnd2Fingers += delegate(Gesture g) {
                if(func != null)
                {
                    func.Call(g);
                }
            };
        }
        else if(sType == "On_Twist")
        {
            EasyTouch.On_Twist += delegate(Gesture g) {
                if(func != null)
                {
                    func.Call(g);
                }
            };
        }
        else if(sType == "On_TwistEnd")
        {
            EasyTouch.On_TwistEnd += delegate(Gesture g) {
                if(func != null)
                {
                    func.Call(g);
                }
            };
        }
        else if(sType == "On_PinchEnd")
        {
            EasyTouch.On_PinchEnd += delegate(Gesture g) {
                if(func != null)
                {
                    func.Call(g);
                }
            };
        }
        else if(sType == "On_DragStart2Fingers")
        {
            EasyTouch.On_DragStart2Fingers += delegate(Gesture g) {
                if(func != null)
                {
                    func.Call(g);
                }
            };
        }
        else if(sType == "On_Drag2Fingers")
        {
            EasyTouch.On_Drag2Fingers += delegate(Gesture g) {
                if(func != null)
                {
                    func.Call(g);
                }
            };
        }
        else if(sType == "On_DragEnd2Fingers")
        {
            EasyTouch.On_DragEnd2Fingers += delegate(Gesture g) {
                if(func != null)
                {
                    func.Call(g);
                }
            };
        }
        else if(sType == "On_SwipeStart2Fingers")
        {
            EasyTouch.On_SwipeStart2Fingers += delegate(Gesture g) {
                if(func != null)
                {
                    func.Call(g);
                }
            };
        }
        else if(sType == "On_SwipeEnd2Fingers")
        {
            EasyTouch.On_SwipeEnd2Fingers += delegate(Gesture g) {
                if(func != null)
                {
                    func.Call(g);
                }
            };
        }
    }
    public void ClearEasyTouchHandler()
    {
        // Delegates to EasyTouch.ClearEasyTouchHandler; RealLuaReset calls this during teardown.
        EasyTouch.ClearEasyTouchHandler();
    }
}
