// Stand-in for the Unity engine (UnityEngine.dll): only what the game's scripts call, and the frame
// loop (Engine) that the host drives in Unity's place. It renders nothing and plays no sound.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; }
        internal bool m_Destroyed;

        /// <summary>
        /// Destruction takes effect at once and calls no OnDestroy, whereas Unity destroys at the
        /// end of the current frame and calls OnDestroy.
        /// </summary>
        public static void Destroy(Object obj)
        {
            obj.m_Destroyed = true;
            if (obj is GameObject go)
            {
                foreach (Transform child in go.transform)
                    Destroy(child.gameObject);
                go.transform.parent = null;
                go.m_Components.ForEach(c => c.m_Destroyed = true);
                Engine.s_Objects.Remove(go);
            }
            else if (obj is Component c)
            {
                c.gameObject.m_Components.Remove(c);
            }
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        public Transform transform { get; }

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            Engine.s_Objects.Add(this);
        }

        public static GameObject Find(string name) => Engine.s_Objects.Find(o => o.name == name);

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        /// <summary>
        /// The name is looked up as a full type name in the loaded assemblies, and an unknown one
        /// throws; Unity logs an error and returns null.
        /// </summary>
        public Component AddComponent(string className) => AddComponent(Engine.FindType(className));

        Component AddComponent(Type type)
        {
            Component c = (Component)Activator.CreateInstance(type);
            c.gameObject = this;
            m_Components.Add(c);
            (c as MonoBehaviour)?.Call("Awake");
            return c;
        }

        public T GetComponent<T>() where T : Component => m_Components.OfType<T>().FirstOrDefault();

        public Component GetComponent(string className) => m_Components.Find(c => c.GetType().Name == className);
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
    }

    public class Transform : Component, IEnumerable
    {
        Transform m_Parent;
        readonly List<Transform> m_Children = new List<Transform>();

        public Transform parent
        {
            get => m_Parent;
            set
            {
                m_Parent?.m_Children.Remove(this);
                m_Parent = value;
                m_Parent?.m_Children.Add(this);
            }
        }

        public IEnumerator GetEnumerator() => m_Children.ToList().GetEnumerator();
    }

    public class MonoBehaviour : Component
    {
        class Routine
        {
            public IEnumerator m_Body;
            public object m_Wait;
        }

        readonly List<Routine> m_Routines = new List<Routine>();
        internal bool m_Started;

        // As in Unity: runs the routine up to its first yield now, the rest in later frames.
        public void StartCoroutine(IEnumerator routine)
        {
            Routine r = new Routine { m_Body = routine };
            if (Step(r))
                m_Routines.Add(r);
        }

        bool Step(Routine r)
        {
            try
            {
                if (!r.m_Body.MoveNext())
                    return false;
                r.m_Wait = r.m_Body.Current;
                return true;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return false;
            }
        }

        internal void StepRoutines()
        {
            foreach (Routine r in m_Routines.ToList())
            {
                if (m_Destroyed)
                    return;
                // Only WaitForSeconds delays a routine, and any other yielded value resumes it
                // next frame; Unity also waits on a yielded Coroutine.
                if (r.m_Wait is WaitForSeconds w && Time.time < w.m_Until)
                    continue;
                if (!Step(r))
                    m_Routines.Remove(r);
            }
        }

        // Awake, Start (also as a coroutine), Update and LateUpdate are found by name, as Unity does.
        internal void Call(string method)
        {
            MethodInfo m = GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes);
            if (m == null)
                return;
            try
            {
                if (m.Invoke(this, null) is IEnumerator routine)
                    StartCoroutine(routine);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }
    }

    public class ScriptableObject : Object
    {
    }

    public class TextAsset : Object
    {
        public string text;
    }

    public class WaitForSeconds
    {
        internal readonly float m_Until;

        public WaitForSeconds(float seconds)
        {
            m_Until = Time.time + seconds;
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ExecuteInEditMode : Attribute
    {
    }

    // The host's side of the engine: it runs the frames and, between runs, clears the scene.
    public static class Engine
    {
        internal static readonly List<GameObject> s_Objects = new List<GameObject>();

        public static void Frame()
        {
            Time.frameCount++;
            // Time moves by a fixed step of 1/targetFrameRate (1/30 s when the rate is not
            // positive), not by real elapsed time as in Unity.
            Time.time += 1f / (Application.targetFrameRate > 0 ? Application.targetFrameRate : 30);
            List<MonoBehaviour> all = s_Objects.SelectMany(o => o.m_Components).OfType<MonoBehaviour>().ToList();
            foreach (MonoBehaviour b in all.Where(b => !b.m_Started && !b.m_Destroyed))
            {
                b.m_Started = true;
                b.Call("Start");
            }
            foreach (MonoBehaviour b in all.Where(b => !b.m_Destroyed))
                b.Call("Update");
            foreach (MonoBehaviour b in all.Where(b => !b.m_Destroyed))
                b.StepRoutines();
            foreach (MonoBehaviour b in all.Where(b => !b.m_Destroyed))
                b.Call("LateUpdate");
        }

        public static void Reset()
        {
            s_Objects.ToList().ForEach(Object.Destroy);
            Time.frameCount = 0;
            Time.time = 0;
            Application.isLoadingLevel = false;
            Application.openedUrl = null;
            Application.quitted = false;
            Caching.CleanCache();
            PlayerPrefs.s_Values.Clear();
            EasyTouch.ClearEasyTouchHandler();
        }

        internal static Type FindType(string name) =>
            AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name)).First(t => t != null);
    }

    public static class Time
    {
        public static int frameCount;
        public static float time;
    }

    public enum RuntimePlatform
    {
        WindowsPlayer = 2,
        IPhonePlayer = 8,
        Android = 11,
    }

    public enum NetworkReachability
    {
        NotReachable,
        ReachableViaCarrierDataNetwork,
        ReachableViaLocalAreaNetwork,
    }

    public static class Application
    {
        public static int targetFrameRate = 30;
        public static bool isLoadingLevel;
        public static bool isWebPlayer;
        public static bool isEditor;
        public static NetworkReachability internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static RuntimePlatform platform = RuntimePlatform.WindowsPlayer;
        public static string dataPath = Path.Combine(AppContext.BaseDirectory, "Data");
        public static string streamingAssetsPath => dataPath + "/StreamingAssets";

        // What the client asked of the system, for the host to act on.
        public static string openedUrl;
        public static bool quitted;

        public static void OpenURL(string url)
        {
            openedUrl = url;
            Debug.Log("Application.OpenURL " + url);
        }

        public static void Quit()
        {
            quitted = true;
            Debug.Log("Application.Quit");
        }
    }

    public static class Resources
    {
        public static Object Load(string path)
        {
            // Only text files under the data folder's Resources directory load, each as a
            // TextAsset; anything else gives null.
            string file = Application.dataPath + "/Resources/" + path + ".txt";
            return File.Exists(file) ? new TextAsset { name = path, text = File.ReadAllText(file) } : null;
        }

        // Nothing is held that the garbage collector would not free.
        public static void UnloadAsset(Object asset)
        {
        }

        public static void UnloadUnusedAssets()
        {
        }
    }

    public static class PlayerPrefs
    {
        /// <summary>
        /// Values live only in memory and only floats are kept; Unity's PlayerPrefs writes to disk
        /// and also stores ints and strings.
        /// </summary>
        internal static readonly Dictionary<string, float> s_Values = new Dictionary<string, float>();

        public static bool HasKey(string key) => s_Values.ContainsKey(key);

        public static float GetFloat(string key) => s_Values.TryGetValue(key, out float v) ? v : 0f;

        public static void SetFloat(string key, float value) => s_Values[key] = value;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);

        public static void LogError(object message) => Console.WriteLine("[Error] " + message);

        public static void LogException(Exception e) => Console.WriteLine("[Exception] " + e);
    }

    public static class Random
    {
        static readonly System.Random s_Random = new System.Random();

        public static int Range(int min, int max) => s_Random.Next(min, max);
    }

    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }
    }

    public enum KeyCode
    {
        None = 0,
        Return = 13,
        Escape = 27,
    }
}
