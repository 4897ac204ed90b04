// Stand-in for the Unity engine: GameObject, Component, Behaviour and MonoBehaviour.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal bool m_ActiveSelf = true;
        internal bool m_IsPrefab;
        internal bool m_Persistent;
        public int layer;
        public string tag = "Untagged";
        public Transform transform { get; private set; }
        public GameObject gameObject { get { return this; } }

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform();
            Attach(transform);
            World.Register(this);
        }

        internal void Attach(Component c)
        {
            c.m_GameObject = this;
            m_Components.Add(c);
        }

        /// <summary>An asset (prefab) is a tree whose root was made with Engine.CreatePrefab.</summary>
        internal bool IsAsset { get { return transform.root.gameObject.m_IsPrefab; } }

        public bool activeSelf { get { return m_ActiveSelf; } }

        public bool activeInHierarchy
        {
            get { return m_ActiveSelf && (transform.m_Parent == null || transform.m_Parent.gameObject.activeInHierarchy); }
        }

        public bool active { get { return activeInHierarchy; } set { SetActive(value); } }

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value) return;
            m_ActiveSelf = value;
            World.UpdateActivation(this);
        }

        public bool CompareTag(string t) { return tag == t; }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            World.UpdateActivation(this);
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (var c in m_Components)
                if (!c.m_Destroyed && c is T t) return t;
            return default(T);
        }

        public Component GetComponent(Type type)
        {
            foreach (var c in m_Components)
                if (!c.m_Destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }

        /// <summary>
        /// Unity returns a component only from an active GameObject unless inactive ones are asked
        /// for. This stub returns the object's own component even when the object is inactive, and
        /// skips only inactive children.
        /// </summary>
        public T GetComponentInChildren<T>()
        {
            T own = GetComponent<T>();
            if (own != null) return own;
            foreach (var child in transform.m_Children)
            {
                if (!child.gameObject.activeInHierarchy) continue;
                T found = child.gameObject.GetComponentInChildren<T>();
                if (found != null) return found;
            }
            return default(T);
        }

        public void SendMessage(string methodName) { World.SendToObject(this, methodName, null, false); }

        public void SendMessage(string methodName, object value) { World.SendToObject(this, methodName, value, true); }

        public void BroadcastMessage(string methodName) { Broadcast(methodName, null, false); }

        public void BroadcastMessage(string methodName, object value) { Broadcast(methodName, value, true); }

        void Broadcast(string methodName, object value, bool hasArg)
        {
            World.SendToObject(this, methodName, value, hasArg);
            foreach (var child in transform.m_Children.ToArray())
                child.gameObject.Broadcast(methodName, value, hasArg);
        }

        /// <summary>
        /// Unity treats a name that contains '/' as a path through the hierarchy. This stub only
        /// compares whole names.
        /// </summary>
        public static GameObject Find(string name)
        {
            foreach (var go in World.SceneObjects())
                if (go.name == name) return go;
            return null;
        }

        /// <summary>
        /// Unity throws for a tag that is not defined in the project. Here tags are plain strings,
        /// so an unknown tag gives an empty array.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            var list = new List<GameObject>();
            foreach (var go in World.SceneObjects())
                if (go.tag == tag) list.Add(go);
            return list.ToArray();
        }

        /// <summary>
        /// An undefined tag gives null in this stub, unlike Unity, which throws.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag)
        {
            foreach (var go in World.SceneObjects())
                if (go.tag == tag) return go;
            return null;
        }

        public static GameObject FindWithTag(string tag) { return FindGameObjectWithTag(tag); }
    }

    public class Component : Object
    {
        internal GameObject m_GameObject;
        internal bool m_Awoken;

        public GameObject gameObject { get { return m_GameObject; } }
        public Transform transform { get { return m_GameObject.transform; } }
        public string tag { get { return m_GameObject.tag; } set { m_GameObject.tag = value; } }
        public override string name { get { return m_GameObject != null ? m_GameObject.name : base.name; } set { if (m_GameObject != null) m_GameObject.name = value; else base.name = value; } }

        public T GetComponent<T>() { return m_GameObject.GetComponent<T>(); }
        public Component GetComponent(Type type) { return m_GameObject.GetComponent(type); }
        public T GetComponentInChildren<T>() { return m_GameObject.GetComponentInChildren<T>(); }
        public bool CompareTag(string t) { return m_GameObject.CompareTag(t); }
        public void SendMessage(string methodName) { m_GameObject.SendMessage(methodName); }
        public void SendMessage(string methodName, object value) { m_GameObject.SendMessage(methodName, value); }
        public void BroadcastMessage(string methodName) { m_GameObject.BroadcastMessage(methodName); }
        public void BroadcastMessage(string methodName, object value) { m_GameObject.BroadcastMessage(methodName, value); }
    }

    public class Behaviour : Component
    {
        [SerializeField] internal bool m_Enabled = true;
        internal bool m_Live;
        internal bool m_Started;

        public bool enabled
        {
            get { return m_Enabled; }
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                if (m_GameObject != null) World.UpdateActivation(m_GameObject);
            }
        }

        public bool isActiveAndEnabled { get { return m_Enabled && m_GameObject.activeInHierarchy && m_Awoken; } }
    }

    public class Coroutine
    {
        internal IEnumerator m_Routine;
        internal object m_Wait;
        internal MonoBehaviour m_Owner;
        internal bool m_Done;
    }

    public class YieldInstruction { }

    public class MonoBehaviour : Behaviour
    {
        public void Invoke(string methodName, float time) { World.AddInvoke(this, methodName, time, -1f); }

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            World.AddInvoke(this, methodName, time, repeatRate);
        }

        public void CancelInvoke() { World.CancelInvoke(this, null); }

        public void CancelInvoke(string methodName) { World.CancelInvoke(this, methodName); }

        public Coroutine StartCoroutine(IEnumerator routine) { return World.StartCoroutine(this, routine); }
    }
}
