// Stand-in only: plays Unity's player loop for the objects of the running scene, and is the host's
// handle on the engine (advance a frame, start clean, register resources and scenes, set input).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineLoop
    {
        internal class Invocation
        {
            internal MonoBehaviour m_target;
            internal string m_method;
            internal double m_time;
            internal int m_frame;
        }

        internal static List<GameObject> s_gameObjects = new List<GameObject>();
        internal static List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
        internal static List<Invocation> s_invokes = new List<Invocation>();
        internal static bool s_assetMode;
        internal static int s_frame;
        internal static List<Coroutine> s_coroutines = new List<Coroutine>();
        static List<Object> s_pendingDestroy = new List<Object>();
        static string s_pendingScene;
        static bool s_inFrame;
        static Dictionary<string, Object> s_resources = new Dictionary<string, Object>();
        static Dictionary<string, Func<Object>> s_factories = new Dictionary<string, Func<Object>>();
        static Dictionary<string, Action> s_scenes = new Dictionary<string, Action>();
        static Dictionary<string, MethodInfo> s_methods = new Dictionary<string, MethodInfo>();

        // Set by Application.Quit.
        public static bool QuitRequested { get; internal set; }

        // Set by Application.OpenURL.
        public static string OpenedUrl { get; internal set; }

        // Drops every object, coroutine, invoke, resource, scene, input and the time, and puts
        // persistentDataPath, temporaryCachePath, streamingAssetsPath and PlayerPrefs under dataFolder.
        public static void Reset(string dataFolder)
        {
            foreach (GameObject go in s_gameObjects)
            {
                go.m_destroyed = true;
                go.m_components.ForEach(c => c.m_destroyed = true);
            }
            s_gameObjects.Clear();
            s_behaviours.Clear();
            s_invokes.Clear();
            s_coroutines.Clear();
            s_pendingDestroy.Clear();
            s_resources.Clear();
            s_factories.Clear();
            s_scenes.Clear();
            s_pendingScene = null;
            s_inFrame = false;
            s_frame = 0;
            QuitRequested = false;
            OpenedUrl = null;
            Time.Reset();
            Input.Reset();
            Application.s_dataFolder = dataFolder;
            PlayerPrefs.s_values = null;
        }

        // One frame: time, Start of newly enabled scripts, Update, due invokes and coroutines, then
        // the destroys and scene load asked for during the frame.
        public static void Frame(float deltaTime = 1f / 30)
        {
            s_inFrame = true;
            s_frame++;
            Time.Advance(deltaTime);
            for (bool any = true; any; )
            {
                any = false;
                foreach (MonoBehaviour mb in s_behaviours.ToArray())
                {
                    if (mb.m_live && !mb.m_started)
                    {
                        any = mb.m_started = true;
                        Call(mb, "Start");
                    }
                }
            }
            foreach (MonoBehaviour mb in s_behaviours.ToArray())
            {
                if (mb.m_live && mb.m_started)
                {
                    Call(mb, "Update");
                }
            }
            foreach (Invocation inv in s_invokes.ToArray())
            {
                if (Time.s_time >= inv.m_time && s_frame > inv.m_frame && s_invokes.Remove(inv))
                {
                    Call(inv.m_target, inv.m_method);
                }
            }
            foreach (Coroutine c in s_coroutines.ToArray())
            {
                if (!c.m_done && c.ready)
                {
                    c.Step();
                }
            }
            s_coroutines.RemoveAll(c => c.m_done);
            for (int i = 0; i < s_pendingDestroy.Count; i++)
            {
                DestroyNow(s_pendingDestroy[i]);
            }
            s_pendingDestroy.Clear();
            Input.s_keysUp.Clear();
            s_inFrame = false;
            if (s_pendingScene != null)
            {
                string scene = s_pendingScene;
                s_pendingScene = null;
                LoadLevel(scene);
            }
        }

        // Resources.Load(path) calls the factory once and hands out what it made from then on.
        // GameObjects the factory makes are prefabs: they stay out of the scene until instantiated.
        public static void RegisterResource(string path, Func<Object> factory)
        {
            s_factories[path] = factory;
        }

        public static void RegisterScene(string name, Action builder)
        {
            s_scenes[name] = builder;
        }

        // Input.GetKeyUp(key) is true during the next frame.
        public static void KeyUp(KeyCode key)
        {
            Input.s_keysUp.Add(key);
        }

        public static void SetMouseButton(int button, bool down)
        {
            Input.s_mouse[button] = down;
        }

        // Whether Input reports a touch device.
        public static void SetTouchSupported(bool supported)
        {
            Input.s_touchSupported = supported;
        }

        // The touches Input reports until they are set again.
        public static void SetTouches(params Touch[] touches)
        {
            Input.s_touches = touches;
        }

        internal static Object LoadResource(string path)
        {
            Object asset;
            Func<Object> factory;
            if (!s_resources.TryGetValue(path, out asset) && s_factories.TryGetValue(path, out factory))
            {
                s_assetMode = true;
                try
                {
                    asset = s_resources[path] = factory();
                }
                finally
                {
                    s_assetMode = false;
                }
            }
            return asset;
        }

        internal static void LoadLevel(string name)
        {
            Action builder;
            if (!s_scenes.TryGetValue(name, out builder))
            {
                Debug.LogError("Level '" + name + "' couldn't be loaded");
            }
            else if (s_inFrame)
            {
                s_pendingScene = name;
            }
            else
            {
                foreach (GameObject go in s_gameObjects.ToArray())
                {
                    if (go.transform.m_parent == null && !go.m_dontDestroy)
                    {
                        DestroyNow(go);
                    }
                }
                Time.s_levelLoadTime = Time.s_time;
                builder();
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (!owner.gameObject.live)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine(owner, routine);
            s_coroutines.Add(c);
            c.Step();
            return c;
        }

        internal static List<GameObject> Subtree(GameObject go)
        {
            var list = new List<GameObject> { go };
            for (int i = 0; i < list.Count; i++)
            {
                list.InsertRange(i + 1, list[i].transform.m_children.ConvertAll(t => t.gameObject));
            }
            return list;
        }

        // Runs a change of active flags or parents, then gives Awake/OnEnable or OnDisable to the
        // objects whose activity in the scene it changed.
        internal static void ChangeActivity(GameObject go, Action change)
        {
            List<GameObject> tree = Subtree(go);
            bool[] was = tree.ConvertAll(g => g.live).ToArray();
            change();
            var changed = new List<GameObject>();
            for (int i = 0; i < tree.Count; i++)
            {
                if (was[i] != tree[i].live)
                {
                    changed.Add(tree[i]);
                }
            }
            foreach (GameObject g in changed)
            {
                if (g.live)
                {
                    Activate(g);
                }
                else
                {
                    foreach (MonoBehaviour mb in Behaviours(g))
                    {
                        Disable(mb);
                        s_coroutines.ForEach(c => c.m_done |= c.m_owner == mb);
                    }
                }
            }
        }

        internal static void Activate(GameObject go)
        {
            foreach (MonoBehaviour mb in Behaviours(go))
            {
                Activate(mb);
            }
        }

        internal static void Activate(MonoBehaviour mb)
        {
            if (mb.m_destroyed || !mb.gameObject.live)
            {
                return;
            }
            if (!mb.m_awoken)
            {
                mb.m_awoken = true;
                Call(mb, "Awake");
            }
            if (mb.m_enabled && !mb.m_live && !mb.m_destroyed && mb.gameObject.live)
            {
                mb.m_live = true;
                Call(mb, "OnEnable");
            }
        }

        static void Disable(MonoBehaviour mb)
        {
            if (mb.m_live)
            {
                mb.m_live = false;
                Call(mb, "OnDisable");
            }
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (b is MonoBehaviour mb)
            {
                if (mb.m_enabled)
                {
                    Activate(mb);
                }
                else
                {
                    Disable(mb);
                }
            }
        }

        static List<MonoBehaviour> Behaviours(GameObject go)
        {
            return go.m_components.OfType<MonoBehaviour>().ToList();
        }

        internal static void Destroy(Object obj)
        {
            if ((object)obj == null || obj.m_destroyed)
            {
                return;
            }
            // Outside a Frame call the object is destroyed at once here, whereas Unity always
            // defers Destroy until after the current Update loop.
            if (!s_inFrame)
            {
                DestroyNow(obj);
            }
            else if (!s_pendingDestroy.Contains(obj))
            {
                s_pendingDestroy.Add(obj);
            }
        }

        static void DestroyNow(Object obj)
        {
            // Destroying a Transform is ignored without a message here; Unity also refuses it but
            // logs an error asking for the GameObject to be destroyed instead.
            if (obj.m_destroyed || obj is Transform)
            {
                return;
            }
            GameObject go = obj as GameObject;
            if (go == null)
            {
                if (obj is Component c)
                {
                    if (c is MonoBehaviour mb)
                    {
                        Disable(mb);
                        Forget(mb);
                    }
                    c.gameObject.m_components.Remove(c);
                }
                obj.m_destroyed = true;
                return;
            }
            List<GameObject> tree = Subtree(go);
            tree.ForEach(g => Behaviours(g).ForEach(Disable));
            foreach (GameObject g in tree)
            {
                foreach (Component c in g.m_components.ToArray())
                {
                    if (c is MonoBehaviour mb)
                    {
                        Forget(mb);
                    }
                    c.m_destroyed = true;
                }
                g.m_destroyed = true;
                s_gameObjects.Remove(g);
            }
            if (go.transform.m_parent != null)
            {
                go.transform.m_parent.m_children.Remove(go.transform);
            }
        }

        // Ends what the loop still holds for a destroyed script, with its OnDestroy if it woke.
        static void Forget(MonoBehaviour mb)
        {
            s_behaviours.Remove(mb);
            s_invokes.RemoveAll(i => i.m_target == mb);
            s_coroutines.ForEach(c => c.m_done |= c.m_owner == mb);
            if (mb.m_awoken)
            {
                Call(mb, "OnDestroy");
            }
        }

        // A script method by name, in the class or its bases, with up to maxParams parameters.
        internal static MethodInfo FindMethod(Type type, string name, int maxParams)
        {
            string key = type.FullName + ":" + name + maxParams;
            MethodInfo found;
            if (!s_methods.TryGetValue(key, out found))
            {
                for (Type t = type; found == null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    found = Array.Find(t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                        m => m.Name == name && m.GetParameters().Length <= maxParams);
                }
                s_methods[key] = found;
            }
            return found;
        }

        internal static void Call(MonoBehaviour mb, string name)
        {
            MethodInfo m = FindMethod(mb.GetType(), name, 0);
            if (m != null)
            {
                Call(mb, m, null);
            }
        }

        // Calls a script's method as the engine does, logging what it throws; a method that returns
        // an IEnumerator runs as a coroutine.
        internal static void Call(MonoBehaviour mb, MethodInfo m, object arg)
        {
            try
            {
                object result = m.Invoke(mb, m.GetParameters().Length == 0 ? null : new[] { arg });
                if (result is IEnumerator routine)
                {
                    StartCoroutine(mb, routine);
                }
            }
            catch (TargetInvocationException e)
            {
                // The exception is printed as one "Error: " line with its text, whereas Unity
                // reports it as an exception in its console.
                Debug.LogError(e.InnerException);
            }
        }
    }
}
