// Stand-in for Unity's Object: the name, the comparison that makes destroyed objects equal null,
// Destroy, DontDestroyOnLoad, FindObjectsOfType, and Instantiate (a deep clone that copies the fields Unity would
// serialize and points references inside the cloned hierarchy at the clones).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        string m_name = "";
        internal bool m_destroyed;

        public virtual string name { get { return m_name; } set { m_name = value; } }

        public static void Destroy(Object obj)
        {
            EngineLoop.Destroy(obj);
        }

        // The components of type T on the scene's active objects.
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            // Only components are searched, so T = GameObject finds nothing here, whereas Unity
            // returns the active GameObjects.
            var list = new List<T>();
            foreach (GameObject go in EngineLoop.s_gameObjects)
            {
                if (go.activeInHierarchy)
                {
                    list.AddRange(go.m_components.OfType<T>());
                }
            }
            return list.ToArray();
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? ((Component)target).gameObject;
            Transform root = go.transform;
            while (root.m_parent != null)
            {
                root = root.m_parent;
            }
            root.gameObject.m_dontDestroy = true;
        }

        // Callers clone GameObjects only.
        public static Object Instantiate(Object original)
        {
            // A Component passed in fails this cast, whereas Unity clones that component's whole
            // GameObject and returns the copy of the component.
            GameObject go = (GameObject)original;
            var map = new Dictionary<object, Object>();
            GameObject clone = CloneTree(go, null, map);
            clone.name = go.name + "(Clone)";
            foreach (var pair in map)
            {
                if (pair.Key is Component && !(pair.Key is Transform))
                {
                    CopyFields(pair.Key, pair.Value, map);
                }
            }
            foreach (GameObject g in EngineLoop.Subtree(clone))
            {
                EngineLoop.Activate(g);
            }
            return clone;
        }

        static GameObject CloneTree(GameObject src, Transform parent, Dictionary<object, Object> map)
        {
            var dst = new GameObject(src.name);
            dst.m_activeSelf = src.m_activeSelf;
            dst.layer = src.layer;
            dst.tag = src.tag;
            Transform s = src.transform, d = dst.transform;
            d.m_localPosition = s.m_localPosition;
            d.m_localRotation = s.m_localRotation;
            d.m_localScale = s.m_localScale;
            d.m_parent = parent;
            if (parent != null)
            {
                parent.m_children.Add(d);
            }
            map[src] = dst;
            map[s] = d;
            foreach (Component c in src.m_components)
            {
                if (!(c is Transform))
                {
                    map[c] = dst.Attach((Component)Activator.CreateInstance(c.GetType(), true));
                }
            }
            foreach (Transform child in s.m_children)
            {
                CloneTree(child.gameObject, d, map);
            }
            return dst;
        }

        static void CopyFields(object src, object dst, Dictionary<object, Object> map)
        {
            for (Type t = src.GetType(); t != null && t != typeof(Object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && IsSerializable(f.FieldType))
                    {
                        f.SetValue(dst, CloneValue(f.GetValue(src), map));
                    }
                }
            }
        }

        static bool IsSerializable(Type t)
        {
            if (t.IsArray)
            {
                return IsSerializable(t.GetElementType());
            }
            if (t.IsGenericType)
            {
                return t.GetGenericTypeDefinition() == typeof(List<>) && IsSerializable(t.GetGenericArguments()[0]);
            }
            // Any value type counts and arrays recurse, so custom structs without [Serializable],
            // and jagged or multidimensional arrays, are copied here, though Unity's serializer
            // skips them.
            return t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t)
                || (t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(t) && t.Assembly != typeof(object).Assembly);
        }

        static object CloneValue(object v, Dictionary<object, Object> map)
        {
            // A null field of a serializable class stays null in the clone, whereas Unity's
            // serializer fills it with a new instance.
            if (v == null || v is string || v.GetType().IsValueType)
            {
                return v;
            }
            Object o = v as Object;
            if ((object)o != null)
            {
                Object mapped;
                return map.TryGetValue(o, out mapped) ? mapped : o;
            }
            if (v is Array a)
            {
                Array copy = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++)
                {
                    copy.SetValue(CloneValue(a.GetValue(i), map), i);
                }
                return copy;
            }
            if (v is IList list)
            {
                IList copy = (IList)Activator.CreateInstance(v.GetType());
                foreach (object item in list)
                {
                    copy.Add(CloneValue(item, map));
                }
                return copy;
            }
            // The value's runtime type is recreated, so a subclass held in a base-typed field
            // keeps its type here, whereas Unity copies by the declared field type.
            object obj = Activator.CreateInstance(v.GetType(), true);
            CopyFields(v, obj, map);
            return obj;
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = (object)a == null, bNull = (object)b == null;
            if (aNull || bNull)
            {
                return (aNull || a.m_destroyed) && (bNull || b.m_destroyed);
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public static implicit operator bool(Object o)
        {
            return (object)o != null && !o.m_destroyed;
        }

        public override bool Equals(object other)
        {
            return (other == null || other is Object) && this == (Object)other;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }
    }
}
