// Stand-in for the Unity engine: Object (null semantics, Destroy, Instantiate), Component, Behaviour.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        string mName;
        internal bool mDestroyed;

        public virtual string name { get { return mName; } set { mName = value; } }

        static bool isNull(Object o) { return (object)o == null || o.mDestroyed; }
        public static bool operator ==(Object a, Object b)
        {
            if (isNull(a) || isNull(b)) return isNull(a) && isNull(b);
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public override bool Equals(object o) { return o is Object ? this == (Object)o : o == null && mDestroyed; }
        public override int GetHashCode() { return base.GetHashCode(); }
        public override string ToString() { return name + " (" + GetType().Name + ")"; }

        public static void Destroy(Object obj) { Destroy(obj, 0f); }
        public static void Destroy(Object obj, float t) { if (!isNull(obj)) EngineLoop.scheduleDestroy(obj, t); }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null) return;
            while (go.transform.parent != null) go = go.transform.parent.gameObject;
            go.mDontDestroy = true;
        }

        public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }

        // Clones a GameObject (or a component's GameObject) with children and components into the scene.
        public static Object Instantiate(Object original)
        {
            Component comp = original as Component;
            GameObject src = comp != null ? comp.gameObject : original as GameObject;
            // A shallow MemberwiseClone, so a cloned Material shares its float table with the
            // source; in Unity, Instantiate gives an independent copy.
            if (src == null) return (Object)original.MemberwiseClone();
            var map = new Dictionary<Object, Object>();
            GameObject clone = cloneTree(src, map);
            clone.name = src.name + "(Clone)";
            foreach (var pair in map)
                if (pair.Key is Component) copyFields(pair.Key, pair.Value, map);
            EngineLoop.register(clone);
            return comp != null ? map[comp] : clone;
        }

        static GameObject cloneTree(GameObject src, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name, src.mPlaceholder, true);
            go.mActive = src.mActive;
            Transform st = src.transform, t = go.transform;
            if (st.GetType() != t.GetType())
            {
                go.mComponents[0] = t = (Transform)Activator.CreateInstance(st.GetType(), true);
                t.mGameObject = go;
            }
            t.mLocalPosition = st.mLocalPosition; t.mLocalScale = st.mLocalScale;
            t.mRotation = st.mRotation; t.mEuler = st.mEuler;
            map[src] = go; map[st] = t;
            for (int i = 1; i < src.mComponents.Count; i++)
            {
                Component c = src.mComponents[i];
                var cc = (Component)Activator.CreateInstance(c.GetType(), true);
                cc.mGameObject = go;
                if (c is Behaviour) ((Behaviour)cc).enabled = ((Behaviour)c).enabled;
                go.mComponents.Add(cc);
                map[c] = cc;
            }
            foreach (Transform child in st.mChildren.ToArray())
                cloneTree(child.gameObject, map).transform.SetParent(t, false);
            return go;
        }

        static bool engineBase(Type t)
        {
            return t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(Transform);
        }

        // Shallow copy as Unity's serialisation would: engine types copy all fields, scripts their public ones;
        // only values, strings, engine objects (remapped into the clone) and arrays of them.
        static void copyFields(Object src, Object dst, Dictionary<Object, Object> map)
        {
            for (Type t = src.GetType(); t != null && !engineBase(t); t = t.BaseType)
            {
                bool engine = t.Assembly == typeof(Object).Assembly;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Private script fields are skipped even when marked SerializeField, which
                    // Unity's cloning does copy.
                    if (!engine && !f.IsPublic) continue;
                    object v = f.GetValue(src);
                    if (v is Array && typeof(Object).IsAssignableFrom(v.GetType().GetElementType()))
                    {
                        var a = (Array)((Array)v).Clone();
                        for (int i = 0; i < a.Length; i++) a.SetValue(remap(a.GetValue(i), map), i);
                        v = a;
                    }
                    else if (v != null && !(v is ValueType) && !(v is string) && !(v is Object) && !(v is Array)) continue;
                    f.SetValue(dst, remap(v, map));
                }
            }
        }

        static object remap(object v, Dictionary<Object, Object> map)
        {
            Object o = v as Object, m;
            return o != null && map.TryGetValue(o, out m) ? m : v;
        }
    }

    public class Component : Object
    {
        internal GameObject mGameObject;

        public GameObject gameObject { get { return mGameObject; } }
        public Transform transform { get { return mGameObject.transform; } }
        public override string name { get { return mGameObject.name; } set { mGameObject.name = value; } }
        public T GetComponent<T>() { return mGameObject.GetComponent<T>(); }
        public Component GetComponent(Type type) { return mGameObject.GetComponent(type); }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }
}
