// Stand-in for the Unity engine: the frame loop the host drives (EngineLoop), Time and message dispatch.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public static class EngineLoop
    {
        const float Eps = 1e-4f;
        public static bool QuitRequested;
        // Exceptions thrown by scripts; logged and swallowed as Unity does.
        public static readonly List<Exception> Exceptions = new List<Exception>();

        internal static readonly List<GameObject> sRoots = new List<GameObject>();
        static readonly List<MonoBehaviour> sBehaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> sCoroutines = new List<Coroutine>();
        static readonly List<(MonoBehaviour b, string name, float at)> sInvokes = new List<(MonoBehaviour, string, float)>();
        static readonly List<(Object o, float at)> sDestroys = new List<(Object, float)>();
        static readonly Dictionary<(Type, string), MethodInfo> sMethods = new Dictionary<(Type, string), MethodInfo>();
        internal static string sPendingScene;

        // Runs one frame: Start, Update, Invokes, coroutines, Start of new scripts, LateUpdate,
        // end-of-frame coroutines, destroys, then a pending scene load.
        public static void Step(float dt)
        {
            Time.deltaTime = dt;
            Time.time += dt;
            Time.frameCount++;
            Input.beginFrame();
            sBehaviours.RemoveAll(b => b.mDestroyed);
            MonoBehaviour[] list = sBehaviours.ToArray();
            foreach (MonoBehaviour b in list)
                if (live(b) && !b.mStarted) { b.mStarted = true; send(b, "Start"); }
            foreach (MonoBehaviour b in list)
                if (live(b) && b.mStarted) send(b, "Update");
            foreach (var inv in sInvokes.ToArray())
                if (Time.time + Eps >= inv.at) { sInvokes.Remove(inv); if (!inv.b.mDestroyed) send(inv.b, inv.name); }
            runCoroutines(false);
            // Scripts made during Update or coroutines start before the frame ends, as in Unity.
            foreach (MonoBehaviour b in sBehaviours.ToArray())
                if (live(b) && !b.mStarted) { b.mStarted = true; send(b, "Start"); }
            foreach (MonoBehaviour b in list)
                if (live(b) && b.mStarted) send(b, "LateUpdate");
            runCoroutines(true);
            foreach (var d in sDestroys.ToArray())
                if (Time.time + Eps >= d.at) { sDestroys.Remove(d); destroyNow(d.o); }
            if (sPendingScene != null)
            {
                string scene = sPendingScene;
                sPendingScene = null;
                foreach (GameObject go in sRoots.ToArray())
                    if (!go.mDontDestroy) destroyNow(go);
                SceneManager.activated(scene);
            }
        }

        // Destroys everything and clears all engine state, for starting the game again in one process.
        public static void Reset()
        {
            foreach (GameObject go in sRoots.ToArray()) destroyNow(go);
            sRoots.Clear(); sBehaviours.Clear(); sCoroutines.Clear(); sInvokes.Clear(); sDestroys.Clear();
            sPendingScene = null;
            Time.deltaTime = 0f; Time.time = 0f; Time.frameCount = 0;
            Input.reset();
            QuitRequested = false;
            Exceptions.Clear();
            SceneManager.reset();
            Resources.reset();
            Application.OpenedUrls.Clear();
            PlayerPrefs.reset();
        }

        static bool live(MonoBehaviour b) { return !b.mDestroyed && b.enabled && b.gameObject.activeInHierarchy; }

        // Every scene object, depth first; only active ones when activeOnly.
        internal static IEnumerable<GameObject> sceneObjects(bool activeOnly)
        {
            var stack = new Stack<Transform>();
            for (int i = sRoots.Count - 1; i >= 0; i--) stack.Push(sRoots[i].transform);
            while (stack.Count > 0)
            {
                Transform t = stack.Pop();
                if (t.mDestroyed || (activeOnly && !t.gameObject.mActive)) continue;
                yield return t.gameObject;
                for (int i = t.mChildren.Count - 1; i >= 0; i--) stack.Push(t.mChildren[i]);
            }
        }

        // A component added to a scene object: a script is registered and gets Awake when active.
        internal static void added(Component c)
        {
            var b = c as MonoBehaviour;
            if (b == null) return;
            sBehaviours.Add(b);
            if (c.gameObject.activeInHierarchy) { b.mAwoken = true; send(b, "Awake"); }
        }

        // A cloned tree entered the scene.
        internal static void register(GameObject root)
        {
            var all = new List<Component>();
            collect(root.transform, all);
            foreach (Component c in all) added(c);
        }

        static void collect(Transform t, List<Component> all)
        {
            all.AddRange(t.gameObject.mComponents);
            foreach (Transform c in t.mChildren) collect(c, all);
        }

        internal static void awakeTree(GameObject go)
        {
            var all = new List<Component>();
            collect(go.transform, all);
            foreach (Component c in all)
            {
                var b = c as MonoBehaviour;
                if (b != null && !b.mAwoken && b.gameObject.activeInHierarchy) { b.mAwoken = true; send(b, "Awake"); }
            }
        }

        internal static void scheduleDestroy(Object o, float delay) { sDestroys.Add((o, Time.time + delay)); }

        internal static void destroyNow(Object o)
        {
            if (o.mDestroyed) return;
            var go = o as GameObject;
            if (go != null)
            {
                foreach (Component c in go.mComponents.ToArray()) destroyComponent(c);
                foreach (Transform child in go.transform.mChildren.ToArray()) destroyNow(child.gameObject);
                Transform t = go.transform;
                if (t.mParent != null) t.mParent.mChildren.Remove(t); else sRoots.Remove(go);
                t.mDestroyed = true;
                go.mDestroyed = true;
                return;
            }
            var comp = o as Component;
            // A Transform is left in place without a message; Unity also refuses to destroy it but
            // logs an error.
            if (comp != null) { if (!(comp is Transform)) { destroyComponent(comp); comp.gameObject.mComponents.Remove(comp); } return; }
            o.mDestroyed = true;
        }

        static void destroyComponent(Component c)
        {
            if (c is Transform || c.mDestroyed) return;
            c.mDestroyed = true;
            var b = c as MonoBehaviour;
            // Only OnDestroy is sent; Unity sends OnDisable first to a script that is enabled.
            if ((object)b != null && b.mAwoken) send(b, "OnDestroy");
        }

        // Calls a message method by name (private ones too, base classes walked); false when it has none.
        internal static bool send(MonoBehaviour b, string name, params object[] args)
        {
            MethodInfo m;
            var key = (b.GetType(), name);
            if (!sMethods.TryGetValue(key, out m))
            {
                for (Type t = b.GetType(); m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                    foreach (MethodInfo mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (mi.Name == name && mi.GetParameters().Length == args.Length) { m = mi; break; }
                sMethods[key] = m;
            }
            if (m == null) return false;
            try { m.Invoke(b, args); }
            catch (TargetInvocationException e) { logException(e.InnerException); }
            return true;
        }

        internal static void logException(Exception e)
        {
            Exceptions.Add(e);
            Debug.LogError(e.ToString());
        }

        // Messages to every live script (OnApplicationQuit and the like).
        internal static void broadcast(string name, params object[] args)
        {
            foreach (MonoBehaviour b in sBehaviours.ToArray())
                if (live(b)) send(b, name, args);
        }

        internal static void invoke(MonoBehaviour b, string name, float delay) { sInvokes.Add((b, name, Time.time + delay)); }

        internal static Coroutine startCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { mOwner = owner, mRoutine = routine };
            co.mStack.Push(routine);
            sCoroutines.Add(co);
            advance(co);
            return co;
        }

        internal static void stopCoroutines(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (Coroutine co in sCoroutines)
                if (co.mOwner == owner && (routine == null || co.mRoutine == routine)) co.mDone = true;
        }

        // Runs a coroutine up to its next yield; a yielded IEnumerator is run first (a stack).
        static void advance(Coroutine co)
        {
            while (!co.mDone)
            {
                IEnumerator top = co.mStack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { logException(e); co.mDone = true; break; }
                if (co.mDone) break;
                if (!more)
                {
                    co.mStack.Pop();
                    if (co.mStack.Count == 0) co.mDone = true;
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator) { co.mStack.Push((IEnumerator)y); continue; }
                co.mWait = y;
                co.mYieldFrame = Time.frameCount;
                if (y is WaitForSeconds) co.mResumeAt = Time.time + ((WaitForSeconds)y).mSeconds;
                break;
            }
        }

        static void runCoroutines(bool endOfFrame)
        {
            // Only a destroyed owner ends its coroutines here; in Unity, deactivating the owner's
            // GameObject stops them too.
            foreach (Coroutine c in sCoroutines) c.mDone |= c.mOwner.mDestroyed;
            sCoroutines.RemoveAll(c => c.mDone);
            foreach (Coroutine co in sCoroutines.ToArray())
            {
                if (co.mDone || co.mOwner.mDestroyed) continue;
                object w = co.mWait;
                bool ready;
                if (w is WaitForEndOfFrame) ready = endOfFrame;
                else if (endOfFrame || co.mYieldFrame >= Time.frameCount) ready = false;
                else if (w is WaitForSeconds) ready = Time.time + Eps >= co.mResumeAt;
                else if (w is Coroutine) ready = ((Coroutine)w).mDone;
                else ready = true;
                if (ready) advance(co);
            }
        }
    }
}
