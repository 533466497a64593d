/*
 * Exercises LuaProxy after a full boot. It covers running code, calling dotted functions, and
 * reading tables and JSON. It also covers loading pack and local scripts through Require,
 * frame-delayed call-outs in LuaFrameCallOut and the delayed LuaReset. Finally it checks that UI
 * events and EasyTouch gestures reach Lua functions. Results are read back with Lua, which
 * evaluates an expression, and Log is searched for errors.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Reflection;
using Lua;
using UnityEngine;
using Xunit;

// The Lua host, on the boot GameObject after the boot has run.
public class LuaHostTests : Scene
{
    // A script as a script pack holds it: an 8-character head, then the LuaDES text reversed.
    static LuaScriptObject PackScript(string sName, string sCode)
    {
        // The head is added after the reversal, so only the DES text is reversed.
        char[] arrChar = LuaDES.EncryptDES(sCode).ToCharArray();
        Array.Reverse(arrChar);
        // The object name is Pack_Script_ followed by the module name that Require and
        // BuildNamespace work with.
        return new LuaScriptObject { name = "Pack_Script_" + sName, m_Data = "LuaPack1" + new string(arrChar) };
    }

    /// <summary>
    /// Evaluates an expression by prefixing return and takes its first value.
    /// </summary>
    static object Lua(string sCode) => Proxy.DoString("return " + sCode)[0];

    [Fact]
    public void LuaCalls_RunCodeDottedFunctionsTablesAndJson()
    {
        LuaProxy proxy = Boot();
        proxy.DoString("calc = { ops = {} } function calc.ops.add(a, b) return a + b end t = { x = 1, y = 'two' }");
        // Lua integers come back as long.
        Assert.Equal(3L, Lua("1 + 2"));
        Assert.Equal(5L, proxy.CallFunction("calc.ops.add", 2, 3)[0]);

        ListDictionary dict = proxy.GetLuaTableDict("t");
        Assert.Equal(1L, dict["x"]);
        Assert.Equal("two", dict["y"]);

        // JSON objects become Dictionary<string, object> and arrays List<object>; the integer 1
        // comes back as long and 2.5 as double.
        var json = (Dictionary<string, object>)proxy.JSONDeserializeObject("{\"name\": \"a\", \"ids\": [1, 2.5]}");
        Assert.Equal("a", json["name"]);
        Assert.Equal(new object[] { 1L, 2.5 }, (List<object>)json["ids"]);

        // BuildNamespace turns each dotted script name into nested tables, keeping case, so
        // ui.main.panel and UI.Login both exist afterwards.
        proxy.OnDownloadScript("script_pack", new UnityEngine.Object[] { PackScript("ui.main.panel", ""), PackScript("UI.Login", "") });
        proxy.BuildNamespace();
        Assert.Equal("table", Lua("type(ui.main.panel)"));
        Assert.Equal("table", Lua("type(UI.Login)"));
    }

    [Fact]
    public void LuaErrorsAndMissingFunctions_GiveNull()
    {
        LuaProxy proxy = Boot();
        // A failing chunk returns null and the log names the chunk.
        Assert.Null(proxy.DoString("error('boom')", "bad"));
        Assert.Contains("[Error] chunk bad", Log);
        proxy.DoString("function fails() error('bang') end");
        Assert.Null(proxy.CallFunction("fails"));
        Assert.Contains("[Error] func fails", Log);
        // Both an unknown path and a missing member of an existing table give null instead of
        // throwing.
        Assert.Null(proxy.CallFunction("no.such.func"));
        Assert.Null(proxy.CallFunction("init.nothing"));
    }

    [Fact]
    public void Require_RunsAPackScriptOnce()
    {
        LuaProxy proxy = Boot();
        proxy.OnDownloadScript("script_pack", new UnityEngine.Object[] { PackScript("counter", "count = (count or 0) + 1") });
        proxy.Require("counter");
        // A second Require of the same name does not rerun the script, so count stays 1.
        proxy.Require("counter");
        Assert.Equal(1L, Lua("count"));
    }

    [Fact]
    public void Require_TakesLocalScriptsWithALocalScriptLine()
    {
        // The LocalScript line makes Require read .lua files under the data folder's Lua
        // directory, with the dots in a name becoming folders. script_pack is deleted so the boot
        // can only use those files.
        Write(VersionFile, Packs + "LocalScript\t1\n");
        File.Delete(Path.Combine(m_Patch, "script_pack"));
        // The boot needs jsondata.Set and init.StartGame to exist.
        Write("data/Lua/jsondata.lua", "jsondata = { Set = function(name, text) end }");
        Write("data/Lua/init.lua", "init = { StartGame = function() init.started = true end }");
        Write("data/Lua/ui/panel.lua", "panel_loaded = 'ui.panel'");

        LuaProxy proxy = Boot();
        proxy.Require("ui.panel");
        Assert.Equal("ui.panel", Lua("panel_loaded"));
    }

    [Fact]
    public void CallOut_CallsAfterItsFramesAndCancels()
    {
        LuaProxy proxy = Boot();
        proxy.DoString("calls = {} function mark(n) return function() calls[#calls + 1] = n end end");
        LuaFrameCallOut callOut = LuaFrameCallOut.GetInstance();
        LuaFunction Mark(string sName) => (LuaFunction)Lua("mark('" + sName + "')");

        // Delays count in frames: this call runs on the second frame, so after one frame nothing
        // has run yet.
        callOut.CallOut(2, Mark("two"));
        var removed = new List<CallOutObject> { callOut.CallOut(3, Mark("removed")), callOut.CallOut(4, Mark("frame")) };
        // Cancelled through the object CallOut returned.
        removed[0].Remove();
        callOut.RemoveFrameCallOut(4);
        Engine.Frame();
        Assert.Equal("", Lua("table.concat(calls, ',')"));
        Engine.Frame();
        Assert.Equal("two", Lua("table.concat(calls, ',')"));

        // RemoveAll drops the pending one-frame call, so three more frames add nothing.
        removed.Add(callOut.CallOut(1, Mark("all")));
        callOut.RemoveAll();
        Engine.Frame();
        Engine.Frame();
        Engine.Frame();
        Assert.Equal("two", Lua("table.concat(calls, ',')"));

        proxy.LuaReset();
        // While a reset is pending, CallOut takes no new calls and returns null.
        Assert.Null(callOut.CallOut(1, Mark("resetting")));
        // Removing call-outs that were already cancelled must not throw.
        removed.ForEach(c => c.Remove());
    }

    [Fact]
    public void LuaReset_After30Frames_StartsAFreshStateAndBootsAgain()
    {
        LuaProxy proxy = Boot();
        proxy.DoString("old = true function later() end");
        CallOutObject pending = LuaFrameCallOut.GetInstance().CallOut(100, proxy.m_L.GetFunction("later"));
        proxy.m_LuaFunctionCache["later"] = proxy.m_L.GetFunction("later");
        EasyTouch.On_SimpleTap += delegate(Gesture g) { };

        // LuaReset waits 30 frames: after 29 the old state still answers, and the 30th replaces
        // it.
        proxy.LuaReset();
        for (int i = 0; i < 29; i++)
        {
            Engine.Frame();
        }
        Assert.Equal(true, Lua("old"));
        Engine.Frame();

        // The fresh state has no call-outs, no cached functions and no EasyTouch handlers. The
        // connection is dropped and the loading screen shows while the boot runs again.
        Assert.Null(Lua("old"));
        Assert.Empty(LuaFrameCallOut.GetInstance().m_LuaFuncList);
        Assert.Empty(proxy.m_LuaFunctionCache);
        Assert.Null(EasyTouch.On_SimpleTap);
        Assert.Contains("Connection: disconnect", Log);
        Assert.NotNull(GameObject.Find("UILoading"));
        Assert.True(Program.RunUntil(Program.StartGameRan));
        // The reset already cleared this call-out, so Remove must cope with an entry that is gone.
        pending.Remove();
    }

    [Fact]
    public void EventDelegates_CallLuaByNameOrFunction()
    {
        LuaProxy proxy = Boot();
        proxy.DoString("h = { got = {} } function h.click(t) h.got[#h.got + 1] = t and t.tag or 'none' end");
        LuaTable tbl = (LuaTable)Lua("{ tag = 'tbl' }");
        var list = new List<EventDelegate>();

        // Add appends: the call without a table passes nil and gives none, the call with tbl gives
        // tbl.
        proxy.AddEventDelegate(list, "h.click");
        proxy.AddEventDelegate(list, "h.click", tbl);
        EventDelegate.Execute(list);
        // Set replaces the list with a single call each time, so each Execute adds one entry.
        proxy.SetEventDelegate(list, "h.click");
        EventDelegate.Execute(list);
        proxy.SetEventDelegate(list, "h.click", tbl);
        EventDelegate.Execute(list);
        proxy.SetEventFunction(list, proxy.m_L.GetFunction("h.click"), tbl);
        EventDelegate.Execute(list);
        // An empty name leaves no call, which is why the final list has five entries and not six.
        proxy.SetEventDelegate(list, "");
        EventDelegate.Execute(list);

        Assert.Equal("none,tbl,none,tbl,tbl", Lua("table.concat(h.got, ',')"));
        Assert.DoesNotContain("[Error]", Log);
    }

    [Fact]
    public void EventListener_PassesTheGameObjectAndTheEventsValue()
    {
        LuaProxy proxy = Boot();
        proxy.DoString("h = {} function h.on(go, v) seen = { go = go, v = v } end");
        GameObject button = new GameObject("button");
        GameObject dragged = new GameObject("dragged");
        UIEventListener listener = UIEventListener.Get(button);
        // Pairs each event with the value Lua should see second. A float scroll arrives as a
        // double, and events that carry only the GameObject give nil.
        var events = new (string sType, Action fire, object value)[]
        {
            ("onSubmit", () => listener.onSubmit(button), null),
            ("onClick", () => listener.onClick(button), null),
            ("onDoubleClick", () => listener.onDoubleClick(button), null),
            ("onHover", () => listener.onHover(button, true), true),
            ("onPress", () => listener.onPress(button, true), true),
            ("onSelect", () => listener.onSelect(button, true), true),
            ("onScroll", () => listener.onScroll(button, 0.5f), 0.5),
            ("onDrag", () => listener.onDrag(button, new Vector2(1, 2)), new Vector2(1, 2)),
            ("onDrop", () => listener.onDrop(button, dragged), dragged),
            ("onKey", () => listener.onKey(button, KeyCode.Return), KeyCode.Return),
        };
        foreach (var e in events)
        {
            // Both the name form and the LuaFunction form are checked for every event.
            proxy.SetEventListener(button, e.sType, "h.on");
            e.fire();
            // Clearing seen after reading it keeps a later check from passing on a stale value.
            Assert.Equal(new object[] { button, e.value }, proxy.DoString("local s = seen seen = nil return s.go, s.v"));
            proxy.SetEventListener2(button, e.sType, proxy.m_L.GetFunction("h.on"));
            e.fire();
            Assert.Equal(new object[] { button, e.value }, proxy.DoString("local s = seen seen = nil return s.go, s.v"));
        }
    }

    [Fact]
    public void EasyTouchGestures_ReachLuaUntilCleared()
    {
        LuaProxy proxy = Boot();
        proxy.DoString("gestures = 0 function touched(g) gestures = gestures + 1 last = g end");
        Gesture gesture = new Gesture();
        // Every public static field of EasyTouch is treated as a GestureHandler event.
        FieldInfo[] handlers = typeof(EasyTouch).GetFields();
        foreach (FieldInfo handler in handlers)
        {
            proxy.SetEasyTouchHandle2(handler.Name, proxy.m_L.GetFunction("touched"));
            ((EasyTouch.GestureHandler)handler.GetValue(null))(gesture);
        }
        // There is one call per field, and the Gesture object reaches Lua as the same reference.
        Assert.Equal((long)handlers.Length, Lua("gestures"));
        Assert.Same(gesture, Lua("last"));

        proxy.ClearEasyTouchHandler();
        // ClearEasyTouchHandler resets every field to null.
        Assert.All(handlers, handler => Assert.Null(handler.GetValue(null)));
    }

    [Fact]
    public void BindScript_InitsOnceAndRemoveScriptRemoves()
    {
        LuaProxy proxy = Boot();
        proxy.OnDownloadScript("script_pack", new UnityEngine.Object[] { PackScript("panel",
            "panel = { calls = {} } function panel.Init(go) table.insert(panel.calls, 'init ' .. go.name) end " +
            "function panel.Remove(go) table.insert(panel.calls, 'remove ' .. go.name) end") });
        GameObject window = new GameObject("window");

        proxy.BindScript(window, "panel");
        // The second bind on the same GameObject does not call Init again.
        proxy.BindScript(window, "panel");
        Assert.NotNull(window.GetComponent<LuaScript>());
        // RemoveScript calls the script's Remove with the GameObject.
        proxy.RemoveScript(window, "panel");
        Assert.Equal("init window,remove window", Lua("table.concat(panel.calls, ',')"));
    }
}
