// Stand-in for the Unity engine: the world that holds the scene, sends messages, runs frames,
// invokes, coroutines, destroys, clones and loads scenes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class World
    {
        internal static readonly List<GameObject> Objects = new List<GameObject>();
        static readonly List<GameObject> _destroyQueue = new List<GameObject>();
        static readonly List<Component> _componentDestroyQueue = new List<Component>();
        static readonly List<InvokeEntry> _invokes = new List<InvokeEntry>();
        static readonly List<Coroutine> _coroutines = new List<Coroutine>();
        static readonly Dictionary<(Type, string), MethodInfo> _methods = new Dictionary<(Type, string), MethodInfo>();
        internal static int Suspended;

        class InvokeEntry
        {
            public MonoBehaviour Target;
            public string Method;
            public float Due;
            public float Repeat;
            public bool Cancelled;
        }

        internal static void Register(GameObject go) { Objects.Add(go); }

        internal static IEnumerable<GameObject> SceneObjects()
        {
            foreach (var go in Objects.ToArray())
                if (!go.m_Destroyed && go.activeInHierarchy && !go.IsAsset) yield return go;
        }

        internal static List<T> FindAll<T>() where T : Object
        {
            var list = new List<T>();
            foreach (var go in SceneObjects())
            {
                if (go is T g) list.Add(g);
                foreach (var c in go.m_Components)
                    if (!c.m_Destroyed && c is T t) list.Add(t);
            }
            return list;
        }

        // ---- messages ----------------------------------------------------------------------

        internal static MethodInfo FindMethod(Type type, string name)
        {
            var key = (type, name);
            if (_methods.TryGetValue(key, out var found)) return found;
            MethodInfo result = null;
            for (Type t = type; t != null && t != typeof(Component) && result == null; t = t.BaseType)
            {
                foreach (var m in t.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition) { result = m; break; }
                }
            }
            _methods[key] = result;
            return result;
        }

        internal static bool Send(Component c, string name, object arg = null, bool hasArg = false)
        {
            if (c.m_Destroyed) return false;
            MethodInfo m = FindMethod(c.GetType(), name);
            if (m == null) return false;
            try
            {
                var ps = m.GetParameters();
                object[] args = ps.Length == 0 ? null : new[] { hasArg ? arg : (ps[0].ParameterType.IsValueType ? Activator.CreateInstance(ps[0].ParameterType) : null) };
                object r = m.Invoke(c, args);
                if (r is IEnumerator e && c is MonoBehaviour mb) StartCoroutine(mb, e);
            }
            catch (TargetInvocationException ex)
            {
                Engine.ReportException(ex.InnerException ?? ex, c, name);
            }
            return true;
        }

        internal static void SendToObject(GameObject go, string name, object arg, bool hasArg)
        {
            if (go.m_Destroyed || !go.activeInHierarchy || go.IsAsset) return;
            foreach (var c in go.m_Components.ToArray())
                if (c is MonoBehaviour) Send(c, name, arg, hasArg);
        }

        // ---- activation ------------------------------------------------------------------------

        internal static void UpdateActivation(GameObject go)
        {
            if (Suspended > 0 || go.m_Destroyed) return;
            bool live = go.activeInHierarchy && !go.IsAsset;
            foreach (var c in go.m_Components.ToArray())
            {
                if (c.m_Destroyed || c.m_GameObject != go) continue;
                if (live)
                {
                    if (!go.activeInHierarchy) break;
                    if (!c.m_Awoken)
                    {
                        c.m_Awoken = true;
                        Send(c, "Awake");
                        if (go.m_Destroyed || !go.activeInHierarchy) return;
                    }
                    if (c is Behaviour b && b.m_Enabled && !b.m_Live && !b.m_Destroyed)
                    {
                        b.m_Live = true;
                        Send(b, "OnEnable");
                    }
                    else if (c is Behaviour b2 && !b2.m_Enabled && b2.m_Live)
                    {
                        b2.m_Live = false;
                        Send(b2, "OnDisable");
                    }
                }
                else if (c is Behaviour b && b.m_Live)
                {
                    b.m_Live = false;
                    Send(b, "OnDisable");
                }
            }
            if (go.m_Destroyed) return;
            foreach (var child in go.transform.m_Children.ToArray()) UpdateActivation(child.gameObject);
        }

        // ---- destroy ---------------------------------------------------------------------------

        internal static void Destroy(Object obj, bool immediate)
        {
            if (obj == null) return;
            if (obj is Transform) throw new InvalidOperationException("Can't destroy Transform component");
            if (immediate)
            {
                if (obj is GameObject go) DestroyNow(go);
                else if (obj is Component c) DestroyComponentNow(c);
                else obj.m_Destroyed = true;
            }
            else
            {
                if (obj is GameObject go) { if (!_destroyQueue.Contains(go)) _destroyQueue.Add(go); }
                else if (obj is Component c) _componentDestroyQueue.Add(c);
                else obj.m_Destroyed = true;
            }
        }

        static void DestroyComponentNow(Component c)
        {
            if (c.m_Destroyed) return;
            if (c is Behaviour b && b.m_Live) { b.m_Live = false; Send(b, "OnDisable"); }
            if (c.m_Awoken) Send(c, "OnDestroy");
            c.m_Destroyed = true;
            c.m_GameObject.m_Components.Remove(c);
        }

        internal static void DestroyNow(GameObject go)
        {
            if (go.m_Destroyed) return;
            foreach (var c in go.m_Components.ToArray())
                if (c is Behaviour b && b.m_Live) { b.m_Live = false; Send(b, "OnDisable"); }
            foreach (var child in go.transform.m_Children.ToArray()) DestroyNow(child.gameObject);
            foreach (var c in go.m_Components.ToArray())
            {
                if (c.m_Awoken && !(c is Transform)) Send(c, "OnDestroy");
                c.m_Destroyed = true;
            }
            go.m_Destroyed = true;
            if (go.transform.m_Parent != null) go.transform.m_Parent.m_Children.Remove(go.transform);
            Objects.Remove(go);
        }

        internal static void FlushDestroys()
        {
            while (_destroyQueue.Count > 0 || _componentDestroyQueue.Count > 0)
            {
                var comps = _componentDestroyQueue.ToArray();
                _componentDestroyQueue.Clear();
                foreach (var c in comps) DestroyComponentNow(c);
                var gos = _destroyQueue.ToArray();
                _destroyQueue.Clear();
                foreach (var go in gos) DestroyNow(go);
            }
        }

        // ---- instantiate -----------------------------------------------------------------------

        internal static Object Instantiate(Object original, Vector3? position, Quaternion? rotation)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            // Only a GameObject or a Component can be cloned here, because any other Object, such
            // as a Material, fails this cast, whereas Unity's Instantiate copies those as well.
            GameObject src = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<Object, Object>();
            var pairs = new List<(Component, Component)>();
            GameObject clone;
            Suspended++;
            try
            {
                clone = CloneTree(src, map, pairs);
                clone.name = src.name + "(Clone)";
                foreach (var (from, to) in pairs) CopyFields(from, to, map);
                if (position.HasValue) clone.transform.position = position.Value;
                if (rotation.HasValue) clone.transform.rotation = rotation.Value;
            }
            finally { Suspended--; }
            UpdateActivation(clone);
            return original is GameObject ? clone : map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            var dst = new GameObject(src.name) { layer = src.layer, tag = src.tag };
            dst.m_ActiveSelf = src.m_ActiveSelf;
            map[src] = dst;
            map[src.transform] = dst.transform;
            pairs.Add((src.transform, dst.transform));
            foreach (var c in src.m_Components)
            {
                if (c is Transform || c.m_Destroyed) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                dst.Attach(copy);
                map[c] = copy;
                pairs.Add((c, copy));
            }
            foreach (var child in src.transform.m_Children)
            {
                var childClone = CloneTree(child.gameObject, map, pairs);
                childClone.transform.m_Parent = dst.transform;
                dst.transform.m_Children.Add(childClone.transform);
            }
            return dst;
        }

        static readonly Dictionary<Type, List<FieldInfo>> _serialized = new Dictionary<Type, List<FieldInfo>>();

        internal static List<FieldInfo> SerializedFields(Type type)
        {
            if (_serialized.TryGetValue(type, out var list)) return list;
            list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(Object); t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                    if (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) list.Add(f);
                }
            }
            _serialized[type] = list;
            return list;
        }

        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            foreach (var f in SerializedFields(from.GetType())) f.SetValue(to, MapValue(f.GetValue(from), map));
        }

        static object MapValue(object v, Dictionary<Object, Object> map)
        {
            switch (v)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var m) ? m : o;
                case string _: return v;
                case Array a:
                    var arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) arr.SetValue(MapValue(a.GetValue(i), map), i);
                    return arr;
                case IList l when v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    var list = (IList)Activator.CreateInstance(v.GetType());
                    foreach (var item in l) list.Add(MapValue(item, map));
                    return list;
                // Any other value, such as an instance of a plain serializable class, goes to the
                // clone as the same reference, whereas Unity gives the clone its own copy of that
                // data.
                default: return v;
            }
        }

        // ---- invokes and coroutines ------------------------------------------------------------

        internal static void AddInvoke(MonoBehaviour target, string method, float delay, float repeat)
        {
            _invokes.Add(new InvokeEntry { Target = target, Method = method, Due = Time.time + delay, Repeat = repeat });
        }

        internal static void CancelInvoke(MonoBehaviour target, string method)
        {
            foreach (var e in _invokes)
                if (ReferenceEquals(e.Target, target) && (method == null || e.Method == method)) e.Cancelled = true;
            _invokes.RemoveAll(e => e.Cancelled);
        }

        internal static void RunInvokes()
        {
            var due = _invokes.Where(e => e.Due <= Time.time + 1e-5f).OrderBy(e => e.Due).ToList();
            foreach (var e in due)
            {
                if (e.Cancelled) continue;
                if (e.Target.m_Destroyed) { e.Cancelled = true; continue; }
                if (e.Repeat > 0f)
                {
                    while (e.Due <= Time.time + 1e-5f && !e.Cancelled && !e.Target.m_Destroyed)
                    {
                        e.Due += e.Repeat;
                        Send(e.Target, e.Method);
                    }
                }
                else
                {
                    e.Cancelled = true;
                    Send(e.Target, e.Method);
                }
            }
            _invokes.RemoveAll(e => e.Cancelled);
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { m_Routine = routine, m_Owner = owner };
            _coroutines.Add(co);
            Advance(co);
            return co;
        }

        static void Advance(Coroutine co)
        {
            try
            {
                if (co.m_Routine.MoveNext())
                {
                    co.m_Wait = co.m_Routine.Current;
                }
                else co.m_Done = true;
            }
            catch (Exception ex)
            {
                co.m_Done = true;
                Engine.ReportException(ex, co.m_Owner, "coroutine");
            }
        }

        internal static void RunCoroutines()
        {
            foreach (var co in _coroutines.ToArray())
            {
                if (co.m_Done) continue;
                if (co.m_Owner.m_Destroyed || !co.m_Owner.gameObject.activeInHierarchy) { co.m_Done = true; continue; }
                // Any yielded value other than an unfinished AsyncOperation resumes the routine on
                // the next pass, unlike Unity. This includes a wait for seconds or a nested
                // routine, which Unity honours by waiting.
                if (!(co.m_Wait is AsyncOperation op) || op.isDone) Advance(co);
            }
            _coroutines.RemoveAll(c => c.m_Done);
        }

        // ---- frame passes ----------------------------------------------------------------------

        internal static List<Behaviour> LiveBehaviours()
        {
            var list = new List<Behaviour>();
            foreach (var go in SceneObjects())
                foreach (var c in go.m_Components)
                    if (c is Behaviour b && b.m_Live && !b.m_Destroyed) list.Add(b);
            return list;
        }

        static bool StillLive(Behaviour b)
        {
            return b.m_Live && !b.m_Destroyed && b.m_Enabled && b.m_GameObject.activeInHierarchy;
        }

        internal static void RunStarts()
        {
            foreach (var b in LiveBehaviours())
            {
                if (b.m_Started || !StillLive(b)) continue;
                b.m_Started = true;
                Send(b, "Start");
            }
        }

        internal static void RunPass(string message)
        {
            foreach (var b in LiveBehaviours())
                if (b.m_Started && StillLive(b)) Send(b, message);
        }

        internal static void Clear()
        {
            foreach (var go in Objects.ToArray())
                if (go.transform.m_Parent == null) DestroyNow(go);
            Objects.Clear();
            _destroyQueue.Clear();
            _componentDestroyQueue.Clear();
            _invokes.Clear();
            _coroutines.Clear();
            Suspended = 0;
        }
    }
}
