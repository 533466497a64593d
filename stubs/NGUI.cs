// Stand-in for NGUI's widgets and events: what the game's scripts call, nothing drawn. The host fires
// an event list with EventDelegate.Execute and a UIEventListener through its delegate fields, as NGUI's
// input does.
using System.Collections.Generic;
using UnityEngine;

public class UIAtlas : MonoBehaviour
{
}

public class UILabel : MonoBehaviour
{
    /// <summary>
    /// This is a plain field here, whereas NGUI's UILabel.text is a property whose setter also
    /// marks the label for redrawing.
    /// </summary>
    public string text = string.Empty;
}

public class EventDelegate
{
    public delegate void Callback();

    readonly Callback m_Callback;

    EventDelegate(Callback callback)
    {
        m_Callback = callback;
    }

    public static EventDelegate Add(List<EventDelegate> list, Callback callback)
    {
        EventDelegate d = new EventDelegate(callback);
        list.Add(d);
        return d;
    }

    public static EventDelegate Set(List<EventDelegate> list, Callback callback)
    {
        list.Clear();
        return Add(list, callback);
    }

    public static void Execute(List<EventDelegate> list)
    {
        foreach (EventDelegate d in list.ToArray())
            d.m_Callback();
    }
}

public class UIEventListener : MonoBehaviour
{
    public delegate void VoidDelegate(GameObject go);
    public delegate void BoolDelegate(GameObject go, bool state);
    public delegate void FloatDelegate(GameObject go, float delta);
    public delegate void VectorDelegate(GameObject go, Vector2 delta);
    public delegate void ObjectDelegate(GameObject go, GameObject obj);
    public delegate void KeyCodeDelegate(GameObject go, KeyCode key);

    public VoidDelegate onSubmit;
    public VoidDelegate onClick;
    public VoidDelegate onDoubleClick;
    public BoolDelegate onHover;
    public BoolDelegate onPress;
    public BoolDelegate onSelect;
    public FloatDelegate onScroll;
    public VectorDelegate onDrag;
    public ObjectDelegate onDrop;
    public KeyCodeDelegate onKey;

    public static UIEventListener Get(GameObject go) => go.GetComponent<UIEventListener>() ?? go.AddComponent<UIEventListener>();
}
