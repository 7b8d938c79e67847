// Stand-in for Unity's GameObject: components, the active flag with the hierarchy, layer and tag,
// Find and SendMessage.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public enum SendMessageOptions
    {
        DontRequireReceiver
    }

    public sealed class GameObject : Object
    {
        internal List<Component> m_components = new List<Component>();
        internal bool m_activeSelf = true;
        internal bool m_isAsset;
        internal bool m_dontDestroy;
        Transform m_transform;

        /// <summary>
        /// Any int is kept here; Unity logs an error for a layer outside 0 to 31.
        /// </summary>
        public int layer;
        /// <summary>
        /// Any string is kept here, whereas Unity throws when the tag is not defined in the
        /// project.
        /// </summary>
        public string tag = "Untagged";

        public GameObject(string name)
        {
            this.name = name;
            m_isAsset = EngineLoop.s_assetMode;
            if (!m_isAsset)
            {
                EngineLoop.s_gameObjects.Add(this);
            }
            m_transform = (Transform)Attach(new Transform());
        }

        public Transform transform { get { return m_transform; } }

        public bool activeSelf { get { return m_activeSelf; } }

        public bool activeInHierarchy
        {
            get { return !m_destroyed && m_activeSelf && (m_transform.m_parent == null || m_transform.m_parent.gameObject.activeInHierarchy); }
        }

        // Active in the running scene: prefabs handed out by Resources never get the loop's calls.
        internal bool live { get { return !m_isAsset && activeInHierarchy; } }

        public void SetActive(bool value)
        {
            if (m_activeSelf != value)
            {
                EngineLoop.ChangeActivity(this, () => m_activeSelf = value);
            }
        }

        public void SetActiveRecursively(bool state)
        {
            EngineLoop.ChangeActivity(this, () =>
            {
                foreach (GameObject g in EngineLoop.Subtree(this))
                {
                    g.m_activeSelf = state;
                }
            });
        }

        public T GetComponent<T>()
        {
            foreach (Component c in m_components)
            {
                if (c is T t)
                {
                    return t;
                }
            }
            return default(T);
        }

        public T GetComponentInChildren<T>()
        {
            T[] all = GetComponentsInChildren<T>();
            return all.Length > 0 ? all[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            foreach (GameObject g in EngineLoop.Subtree(this))
            {
                if (includeInactive || g.activeInHierarchy)
                {
                    foreach (Component c in g.m_components)
                    {
                        if (c is T t)
                        {
                            list.Add(t);
                        }
                    }
                }
            }
            return list.ToArray();
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        // Resolves the class name as Unity's AddComponent(string) did: engine types first, then
        // global types of any loaded assembly.
        public Component AddComponent(string className)
        {
            Type type = typeof(GameObject).Assembly.GetType("UnityEngine." + className);
            foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                type = type ?? asm.GetType(className);
            }
            if (type == null || !typeof(Component).IsAssignableFrom(type))
            {
                Debug.LogError("AddComponent: no component class named " + className);
                return null;
            }
            return AddComponent(type);
        }

        Component AddComponent(Type type)
        {
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (!m_components.Exists(c => r.m_Type0.IsInstanceOfType(c)))
                {
                    AddComponent(r.m_Type0);
                }
            }
            Component added = Attach((Component)Activator.CreateInstance(type, true));
            if (added is MonoBehaviour mb)
            {
                EngineLoop.Activate(mb);
            }
            return added;
        }

        internal Component Attach(Component c)
        {
            c.m_gameObject = this;
            m_components.Add(c);
            if (c is MonoBehaviour mb && !m_isAsset)
            {
                EngineLoop.s_behaviours.Add(mb);
            }
            return c;
        }

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            // Messages reach the components of an inactive object here too, whereas Unity sends no
            // messages to inactive objects.
            foreach (Component c in m_components.ToArray())
            {
                MethodInfo m = c is MonoBehaviour ? EngineLoop.FindMethod(c.GetType(), methodName, 1) : null;
                if (m != null)
                {
                    EngineLoop.Call((MonoBehaviour)c, m, value);
                }
            }
        }

        // Only active objects are found; a name with '/' is a path from an object of the first name.
        public static GameObject Find(string name)
        {
            string[] parts = name.Split(new[] { '/' }, 2);
            foreach (GameObject g in EngineLoop.s_gameObjects)
            {
                if (g.name == parts[0] && g.activeInHierarchy)
                {
                    Transform found = parts.Length > 1 ? g.transform.Find(parts[1]) : g.transform;
                    if (found != null && found.gameObject.activeInHierarchy)
                    {
                        return found.gameObject;
                    }
                }
            }
            return null;
        }
    }
}
