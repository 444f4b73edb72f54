// Stand-in for Unity's player loop (DrainPlan runs without Unity): object registry, engine messages,
// Instantiate, end-of-frame Destroy and coroutines. The host calls Frame(); tests call Reset().
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    internal static class Engine
    {
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Object> pendingDestroy = new List<Object>();
        static readonly List<Coroutine> running = new List<Coroutine>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        static int loading;

        /// <summary>Whether a coroutine is still running (the updater's player runs until none is).</summary>
        internal static bool HasCoroutines => running.Count > 0;

        internal static void Reset()
        {
            objects.Clear();
            pendingDestroy.Clear();
            running.Clear();
            loading = 0;
        }

        /// <summary>While loading (building the scene or its prefabs) no engine message is sent.</summary>
        internal static void BeginLoad() => loading++;

        internal static void EndLoad()
        {
            if (--loading > 0) return;
            foreach (var go in objects.ToArray())
                if (!go.isAsset && !go.destroyed && go.activeInHierarchy) Wake(go);
        }

        internal static void MarkAsset(GameObject go)
        {
            go.isAsset = true;
            foreach (Transform child in go.transform) MarkAsset(child.gameObject);
        }

        internal static void Register(GameObject go) => objects.Add(go);

        static bool Live(GameObject go) => !go.destroyed && !go.isAsset && go.activeInHierarchy;

        internal static IEnumerable<GameObject> SceneObjects => objects.Where(o => !o.destroyed && !o.isAsset);

        internal static IEnumerable<T> AllComponents<T>()
        {
            foreach (var go in objects.ToArray().Reverse())
                if (Live(go))
                    foreach (var c in go.GetComponents<T>()) yield return c;
        }

        internal static T Find<T>() where T : Object
        {
            T best = null;
            foreach (var go in objects)
            {
                if (!Live(go)) continue;
                var found = typeof(T) == typeof(GameObject) ? go as T : go.GetComponent<T>();
                if (found != null && (best == null || found.id < best.id)) best = found;
            }
            return best;
        }

        // ---- engine messages ----

        static MethodInfo Message(Type type, string name)
        {
            if (messages.TryGetValue((type, name), out var m)) return m;
            for (var t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            return messages[(type, name)] = m;
        }

        internal static void Send(Component c, string name)
        {
            var m = Message(c.GetType(), name);
            if (m == null) return;
            try
            {
                var result = m.Invoke(c, null);
                if (result is IEnumerator routine && c is MonoBehaviour mb) StartCoroutine(mb, routine);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException);
            }
        }

        static void Wake(GameObject root)
        {
            var list = new List<Behaviour>();
            root.CollectInChildren(list, false);
            foreach (var b in list)
            {
                if (b.destroyed || !b.gameObject.activeInHierarchy) continue;
                if (!b.awoken) { b.awoken = true; Send(b, "Awake"); }
                if (b.enabled && !b.onEnabled && b.gameObject.activeInHierarchy) { b.onEnabled = true; Send(b, "OnEnable"); }
            }
        }

        static void Sleep(GameObject root)
        {
            var list = new List<Behaviour>();
            root.CollectInChildren(list, true);
            foreach (var b in list)
            {
                if (!b.onEnabled) continue;
                b.onEnabled = false;
                running.RemoveAll(co => co.owner == b);
                Send(b, "OnDisable");
            }
        }

        internal static void Added(Component c)
        {
            if (loading > 0 || c.go.isAsset || !c.go.activeInHierarchy || !(c is Behaviour b)) return;
            b.awoken = true;
            Send(b, "Awake");
            if (b.enabled && !b.destroyed) { b.onEnabled = true; Send(b, "OnEnable"); }
        }

        internal static void ActiveChanged(GameObject go, bool nowActive)
        {
            if (loading > 0 || go.isAsset) return;
            if (nowActive) Wake(go);
            else Sleep(go);
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (loading > 0 || b.go.isAsset || !b.go.activeInHierarchy) return;
            if (b.enabled && !b.onEnabled)
            {
                if (!b.awoken) { b.awoken = true; Send(b, "Awake"); }
                b.onEnabled = true;
                Send(b, "OnEnable");
            }
            else if (!b.enabled && b.onEnabled)
            {
                b.onEnabled = false;
                Send(b, "OnDisable");
            }
        }

        // ---- the frame ----

        static List<Behaviour> Running() => AllComponents<Behaviour>().Reverse().Where(b => b.enabled).ToList();

        internal static void Frame()
        {
            Time.Advance();
            foreach (var b in Running())
                if (!b.started && Live(b.go) && b.enabled && !b.destroyed) { b.started = true; Send(b, "Start"); }
            foreach (var b in Running())
                if (b.started && Live(b.go) && b.enabled && !b.destroyed) Send(b, "Update");
            foreach (var co in running.ToArray())
                if (!co.done && running.Contains(co) && co.ready()) Step(co);
            foreach (var b in Running())
                if (b.started && Live(b.go) && b.enabled && !b.destroyed) Send(b, "LateUpdate");
            Input.EndFrame();
            DestroyPending();
        }

        internal static void Quit()
        {
            // Only OnApplicationQuit is sent here; Unity, when the player quits, also unloads the
            // scene, which sends OnDisable and OnDestroy.
            foreach (var b in Running()) Send(b, "OnApplicationQuit");
            // Unity writes the preferences to disk when the player quits.
            PlayerPrefs.Save();
        }

        internal static void QueueDestroy(Object obj)
        {
            if (!pendingDestroy.Contains(obj)) pendingDestroy.Add(obj);
        }

        static void DestroyPending()
        {
            while (pendingDestroy.Count > 0)
            {
                var batch = pendingDestroy.ToArray();
                pendingDestroy.Clear();
                foreach (var obj in batch)
                {
                    if (obj.destroyed) continue;
                    if (obj is GameObject go)
                    {
                        if (!go.isAsset) Sleep(go);
                        go.transform.parentT?.children.Remove(go.transform);
                        go.transform.parentT = null;
                        DestroyTree(go);
                    }
                    else if (obj is Component c)
                    {
                        if (c is Behaviour b && b.onEnabled) { b.onEnabled = false; Send(b, "OnDisable"); }
                        if (c is Behaviour b2 && b2.awoken) Send(b2, "OnDestroy");
                        c.destroyed = true;
                        c.go.components.Remove(c);
                        running.RemoveAll(co => co.owner == c);
                    }
                    else obj.destroyed = true;
                }
            }
        }

        static void DestroyTree(GameObject go)
        {
            foreach (Transform child in go.transform) DestroyTree(child.gameObject);
            foreach (var c in go.components.ToArray())
            {
                if (c is Behaviour b && b.awoken) Send(b, "OnDestroy");
                c.destroyed = true;
                running.RemoveAll(co => co.owner == c);
            }
            go.destroyed = true;
            objects.Remove(go);
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { owner = owner };
            co.stack.Push(routine);
            running.Add(co);
            Step(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner) => running.RemoveAll(co => co.owner == owner);

        static void Step(Coroutine co)
        {
            while (true)
            {
                var top = co.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogError(e);
                    Finish(co);
                    return;
                }
                if (!running.Contains(co)) return;
                if (!more)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0) { Finish(co); return; }
                    continue;
                }
                switch (top.Current)
                {
                    case IEnumerator nested:
                        co.stack.Push(nested);
                        continue;
                    case Coroutine other:
                        co.ready = () => other.done;
                        return;
                    case WaitForSeconds wait:
                        float until = Time.time + wait.seconds;
                        co.ready = () => Time.time >= until;
                        return;
                    case WaitUntil waitUntil:
                        co.ready = waitUntil.predicate;
                        return;
                    case AsyncOperation op:
                        co.ready = () => op.isDone;
                        return;
                    default:
                        // A coroutine can start during Start or Update and then yield null or any
                        // other value. Its ready check already passes, so it is stepped again in
                        // the same frame's coroutine pass. Unity resumes it only in the next
                        // frame.
                        co.ready = () => true;
                        return;
                }
            }
        }

        static void Finish(Coroutine co)
        {
            co.done = true;
            running.Remove(co);
        }

        // ---- Instantiate ----

        internal static T Instantiate<T>(T original, Transform parent, bool setWorld, Vector3 position, Quaternion rotation) where T : Object
        {
            if (original is Component comp)
            {
                var map = Clone(comp.gameObject, parent, setWorld, position, rotation);
                return (T)map[comp];
            }
            if (original is GameObject go)
                return (T)(Object)Clone(go, parent, setWorld, position, rotation)[go];
            // Any other object is duplicated with MemberwiseClone, a shallow copy, so list, array
            // and other reference fields are shared with the original. Unity's Instantiate copies
            // the serialized data, which gives the clone its own.
            var copy = (T)typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(original, null);
            copy.id = Object.NextId();
            copy.name = original.name + "(Clone)";
            return copy;
        }

        static Dictionary<Object, Object> Clone(GameObject original, Transform parent, bool setWorld, Vector3 position, Quaternion rotation)
        {
            var map = new Dictionary<Object, Object>();
            loading++;
            var root = CopyTree(original, map);
            foreach (var pair in map)
                if (pair.Key is Component from && !(from is Transform)) CopyFields(from, pair.Value, from.GetType(), map);
            root.name = original.name + "(Clone)";
            if (parent != null)
            {
                root.transform.parentT = parent;
                parent.children.Add(root.transform);
            }
            if (setWorld)
            {
                root.transform.position = position;
                root.transform.rotation = rotation;
            }
            loading--;
            if (loading == 0 && !root.isAsset && root.activeInHierarchy) Wake(root);
            return map;
        }

        static GameObject CopyTree(GameObject original, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(original.name, original.transform is RectTransform);
            map[original] = copy;
            map[original.transform] = copy.transform;
            copy.tag = original.tag;
            if (!original.activeSelf) copy.SetActive(false);
            copy.transform.CopyFrom(original.transform);
            foreach (var c in original.components)
            {
                if (c is Transform || c.destroyed) continue;
                var nc = (Component)Activator.CreateInstance(c.GetType(), true);
                nc.go = copy;
                if (c is Behaviour b) ((Behaviour)nc).enabled = b.enabled;
                copy.components.Add(nc);
                map[c] = nc;
            }
            foreach (Transform child in original.transform)
            {
                var cc = CopyTree(child.gameObject, map);
                cc.transform.parentT = copy.transform;
                copy.transform.children.Add(cc.transform);
            }
            return copy;
        }

        static readonly object NotCopied = new object();

        static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)))
                        yield return f;
        }

        static void CopyFields(object from, object to, Type type, Dictionary<Object, Object> map)
        {
            foreach (var f in SerializedFields(type))
            {
                var v = CopyValue(f.GetValue(from), map);
                if (v != NotCopied) f.SetValue(to, v);
            }
        }

        static object CopyValue(object v, Dictionary<Object, Object> map)
        {
            // A null field stays null in the copy. Unity's serializer instead gives a field of a
            // [Serializable] class type a new default instance.
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
            var t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || t.IsValueType) return v;
            if (v is UnityEventBase e)
            {
                var ne = (UnityEventBase)Activator.CreateInstance(t, true);
                // Targets and fixed object arguments inside the copied hierarchy point at the copies.
                foreach (var call in e.persistentCalls)
                    ne.AddPersistentListener((Object)CopyValue(call.target, map), call.method, CopyValue(call.argument, map));
                return ne;
            }
            if (t.IsArray)
            {
                var a = (Array)v;
                var na = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) na.SetValue(CopyValue(a.GetValue(i), map), i);
                return na;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var nl = (IList)Activator.CreateInstance(t);
                foreach (var item in (IList)v)
                {
                    var ci = CopyValue(item, map);
                    nl.Add(ci == NotCopied ? null : ci);
                }
                return nl;
            }
            if (t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(t) && t.Namespace?.StartsWith("System") != true)
            {
                var n = Activator.CreateInstance(t, true);
                CopyFields(v, n, t, map);
                return n;
            }
            return NotCopied;
        }
    }
}
