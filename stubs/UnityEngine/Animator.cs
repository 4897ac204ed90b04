// Stand-in for the Unity engine: Animator and the animation data a prefab carries (states with
// their clip length and events). When a state starts, its events are sent as messages to the
// animator's GameObject at their times.
using System.Collections.Generic;

namespace UnityEngine
{
    public class AnimationEvent
    {
        public float time;
        public string functionName;
    }

    public class AnimationState
    {
        public string name;
        public float length;
        public bool loop;
        public List<AnimationEvent> events = new List<AnimationEvent>();
    }

    public class RuntimeAnimatorController : Object
    {
        public readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();
        public string defaultState;

        /// <summary>Adds a state; events are given as pairs of (time, function name).</summary>
        public RuntimeAnimatorController AddState(string stateName, float length, bool loop = false, params (float time, string function)[] events)
        {
            var s = new AnimationState { name = stateName, length = length, loop = loop };
            foreach (var e in events) s.events.Add(new AnimationEvent { time = e.time, functionName = e.function });
            states[stateName] = s;
            return this;
        }
    }

    public class Animator : Behaviour
    {
        public RuntimeAnimatorController runtimeAnimatorController;
        readonly Dictionary<string, bool> m_Bools = new Dictionary<string, bool>();
        readonly List<string> m_Triggers = new List<string>();
        AnimationState m_State;
        float m_StateTime;
        readonly HashSet<AnimationEvent> m_Fired = new HashSet<AnimationEvent>();

        /// <summary>The state playing now, or null (stand-in only).</summary>
        public string currentState { get { return m_State?.name; } }

        /// <summary>Every trigger set so far, oldest first (stand-in only).</summary>
        public IReadOnlyList<string> triggers { get { return m_Triggers; } }

        void OnEnable()
        {
            if (runtimeAnimatorController != null && runtimeAnimatorController.defaultState != null)
                StartState(runtimeAnimatorController.defaultState, 0f);
        }

        /// <summary>
        /// In Unity a trigger only sets a parameter for the controller's transitions to read. This
        /// stub records the name and at once starts the state with that name, if one exists, from
        /// its beginning.
        /// </summary>
        public void SetTrigger(string name)
        {
            m_Triggers.Add(name);
            StartState(name, 0f);
        }

        public void SetBool(string name, bool value) { m_Bools[name] = value; }

        public bool GetBool(string name) { return m_Bools.TryGetValue(name, out var v) && v; }

        public void Play(string stateName, int layer, float normalizedTime)
        {
            if (!StartState(stateName, 0f)) return;
            m_StateTime = normalizedTime * m_State.length;
        }

        bool StartState(string stateName, float time)
        {
            if (runtimeAnimatorController == null || !runtimeAnimatorController.states.TryGetValue(stateName, out var s)) return false;
            m_State = s;
            m_StateTime = time;
            m_Fired.Clear();
            return true;
        }

        internal static void UpdateAll(float deltaTime)
        {
            foreach (var a in World.FindAll<Animator>())
                if (a.enabled && a.m_Awoken && a.m_State != null) a.Advance(deltaTime);
        }

        void Advance(float deltaTime)
        {
            AnimationState state = m_State;
            m_StateTime += deltaTime;
            foreach (var e in state.events.ToArray())
            {
                if (m_State != state || !gameObject.activeInHierarchy) return;
                if (e.time <= m_StateTime && m_Fired.Add(e)) gameObject.SendMessage(e.functionName);
            }
            if (m_State == state && state.loop && m_StateTime >= state.length && state.length > 0f)
            {
                m_StateTime -= state.length;
                m_Fired.Clear();
            }
        }
    }
}
