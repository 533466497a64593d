/*
 * Runs Lua functions a set number of frames later. CallOut files each one under a frame key
 * counted from this component's own Update counter; Update advances the counter and runs that
 * key's entries once, skipping the calls while LuaProxy is resetting. Each CallOutObject disposes
 * its LuaFunction after its single call, on Remove, on cancellation or when finalized.
 */
using UnityEngine;
using System.Collections.Generic;
using LuaInterface;
using Lua;

/// <summary>
/// Handle returned by CallOut; Remove stops a pending call and frees the function at once.
/// </summary>
public class CallOutObject
{
    public bool m_Removed;
    public LuaFunction m_Func;
    ~CallOutObject()
    {
        Release();
    }
    public void Remove()
    {
        m_Removed = true;
        Release();
    }
    public void Call()
    {
        if(!m_Removed)
        {
            if(m_Func != null)
            {
                m_Func.Call();
                Release();
            }
        }
    }
    public void Release()
    {
        if(m_Func != null)
        {
            m_Func.Dispose();
            m_Func = null;
        }
    }
}

public class LuaFrameCallOut : MonoBehaviour {
    public static LuaFrameCallOut m_Instance;

    public static LuaFrameCallOut GetInstance()
    {
        return m_Instance;
    }
    void Awake () {
        m_Instance = this;
    }
    public int m_FrameCount = 0;
    public Dictionary<int, List<CallOutObject>> m_LuaFuncList = new Dictionary<int, List<CallOutObject>>();
    public void Update()
    {
        // The counter starts at 0, so the first Update handles key 1; CallOut(3) made while the
        // counter is 10 files under key 13, which runs three Updates later.
        m_FrameCount += 1;

        if(m_LuaFuncList.ContainsKey(m_FrameCount))
        {
            // Copying the list and removing its key first means each entry runs once; an entry
            // added for this same key during the loop is never run.
            List<CallOutObject> objs = new List<CallOutObject>(m_LuaFuncList[m_FrameCount]);            
            m_LuaFuncList.Remove(m_FrameCount);
            // After the 1001st callback in one frame the next decrement drops below zero and
            // throws, leaving that frame's remaining entries unrun.
            int iCount = 1000;
            LuaProxy luaProxy = LuaProxy.GetInstance();

            foreach(CallOutObject func in objs)
            {
                try{
                    if(luaProxy != null
                    && !luaProxy.IsReseting())
                    {
                        func.Call();
                    }
                }catch(System.Exception e) {
                    DebugView.LogException(e);
                }
                iCount --;
                if(iCount < 0)
                {
                    throw new System.Exception("ProcessScript too more");
                }
            }
        }
    }
    public CallOutObject CallOut(int iFramePass, LuaFunction func)
    {
        LuaProxy proxy = LuaProxy.GetInstance();
        if(proxy == null || proxy.IsReseting()) 
        {
            return null;
        }
        int iNewFrame = m_FrameCount + iFramePass;
        if(!m_LuaFuncList.ContainsKey(iNewFrame))
        {
            m_LuaFuncList[iNewFrame] = new List<CallOutObject>();
        }
        CallOutObject obj = new CallOutObject();
        obj.m_Removed = false;
        obj.m_Func = func;

        m_LuaFuncList[iNewFrame].Add(obj);
        return obj;
    }
    public void RemoveFrameCallOut(int iFramePass)
    {
        // The offset is relative to the current counter, matching the key CallOut would use for
        // the same value.
        int iNewFrame = m_FrameCount + iFramePass;
        if(m_LuaFuncList.ContainsKey(iNewFrame))
        {
            foreach(CallOutObject obj in m_LuaFuncList[iNewFrame])
            {
                obj.Release();
            }
            m_LuaFuncList.Remove(iNewFrame);
        }
    }
    public void RemoveAll()
    {
        foreach(List<CallOutObject> l in m_LuaFuncList.Values)
        {
            foreach(CallOutObject obj in l)
            {
                obj.Release();
            }
        }
        m_LuaFuncList = new Dictionary<int, List<CallOutObject>>();
    }
}
