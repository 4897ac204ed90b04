// Stand-in for the Behavior Designer add-on: a behaviour tree component that ticks its own copy of
// a task tree each frame while enabled and starts it again when it ends, the task base classes,
// the Sequence and Selector composites, shared variables and the task attributes.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using BehaviorDesigner.Runtime.Tasks;

namespace BehaviorDesigner.Runtime
{
    public abstract class SharedVariable
    {
        public abstract object GetValue();
    }

    public abstract class SharedVariable<T> : SharedVariable
    {
        public T Value { get; set; }
        public override object GetValue() { return Value; }
    }

    [Serializable] public class SharedFloat : SharedVariable<float> { public static implicit operator SharedFloat(float value) { return new SharedFloat { Value = value }; } }
    [Serializable] public class SharedBool : SharedVariable<bool> { public static implicit operator SharedBool(bool value) { return new SharedBool { Value = value }; } }
    [Serializable] public class SharedString : SharedVariable<string> { public static implicit operator SharedString(string value) { return new SharedString { Value = value }; } }
    [Serializable] public class SharedGameObject : SharedVariable<GameObject> { public static implicit operator SharedGameObject(GameObject value) { return new SharedGameObject { Value = value }; } }
    [Serializable] public class SharedVector2 : SharedVariable<Vector2> { public static implicit operator SharedVector2(Vector2 value) { return new SharedVector2 { Value = value }; } }
    [Serializable] public class SharedVector3 : SharedVariable<Vector3> { public static implicit operator SharedVector3(Vector3 value) { return new SharedVector3 { Value = value }; } }

    /// <summary>
    /// The task field tooltip as the task files name it ([Tooltip]); files that also import
    /// UnityEngine alias Tooltip to Tasks.TooltipAttribute instead.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class Tooltip : Attribute { public Tooltip(string tooltip) { } }

    [Serializable]
    public class SharedGameObjectList : SharedVariable<List<GameObject>>
    {
        public SharedGameObjectList() { Value = new List<GameObject>(); }
        public static implicit operator SharedGameObjectList(List<GameObject> value) { return new SharedGameObjectList { Value = value }; }
    }

    /// <summary>
    /// Runs a task tree on its GameObject. The tree is a template shared by every agent made from
    /// the same prefab: each agent builds its own task instances (and shared variables) from it.
    /// </summary>
    public class BehaviorTree : MonoBehaviour
    {
        public Task template;
        Task m_Root;

        /// <summary>This agent's own copy of the tree, once it has started (stand-in only).</summary>
        public Task RootTask { get { return m_Root; } }

        void OnDisable()
        {
            if (m_Root != null) m_Root.Abort();
        }

        void Update()
        {
            if (template == null) return;
            if (m_Root == null)
            {
                m_Root = Clone(template, new Dictionary<object, object>());
                m_Root.Bind(this);
            }
            // This stub ticks the root again every frame, so a finished tree starts over on the
            // next frame. In Behavior Designer, a tree starts again only when its Restart When
            // Complete option is set.
            m_Root.Tick();
        }

        static Task Clone(Task task, Dictionary<object, object> map)
        {
            var copy = (Task)task.MemberwiseCopy();
            for (Type t = task.GetType(); t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    object v = f.GetValue(task);
                    if (typeof(SharedVariable).IsAssignableFrom(f.FieldType))
                    {
                        if (v == null) v = Activator.CreateInstance(f.FieldType);
                        if (!map.TryGetValue(v, out var shared))
                        {
                            shared = Activator.CreateInstance(v.GetType());
                            object value = ((SharedVariable)v).GetValue();
                            if (value is List<GameObject> list) value = new List<GameObject>(list);
                            v.GetType().GetProperty("Value").SetValue(shared, value);
                            map[v] = shared;
                        }
                        f.SetValue(copy, shared);
                    }
                    else if (v is List<Task> children)
                    {
                        var cloned = new List<Task>();
                        foreach (var child in children) cloned.Add(Clone(child, map));
                        f.SetValue(copy, cloned);
                    }
                }
            }
            return copy;
        }
    }
}

namespace BehaviorDesigner.Runtime.Tasks
{
    public enum TaskStatus { Inactive, Failure, Success, Running }

    public abstract class Task
    {
        internal BehaviorTree m_Owner;
        bool m_Running;

        public GameObject gameObject { get { return m_Owner.gameObject; } }
        public Transform transform { get { return m_Owner.transform; } }
        public T GetComponent<T>() { return m_Owner.GetComponent<T>(); }

        public virtual void OnAwake() { }
        public virtual void OnStart() { }
        public virtual TaskStatus OnUpdate() { return TaskStatus.Success; }
        public virtual void OnEnd() { }
        public virtual void OnReset() { }

        internal object MemberwiseCopy() { return MemberwiseClone(); }

        internal virtual void Bind(BehaviorTree owner)
        {
            m_Owner = owner;
            OnAwake();
        }

        /// <summary>Starts the task if it isn't running, updates it, and ends it when it is done.</summary>
        internal TaskStatus Tick()
        {
            if (!m_Running)
            {
                m_Running = true;
                OnStart();
            }
            TaskStatus status = OnUpdate();
            if (status != TaskStatus.Running)
            {
                m_Running = false;
                OnEnd();
            }
            return status;
        }

        internal virtual void Abort()
        {
            if (!m_Running) return;
            m_Running = false;
            OnEnd();
        }
    }

    public abstract class Action : Task { }

    public abstract class Conditional : Task { }

    public abstract class ParentTask : Task
    {
        public List<Task> children = new List<Task>();
        protected int m_Current;

        internal override void Bind(BehaviorTree owner)
        {
            base.Bind(owner);
            foreach (var c in children) c.Bind(owner);
        }

        public override void OnStart() { m_Current = 0; }

        internal override void Abort()
        {
            if (m_Current < children.Count) children[m_Current].Abort();
            base.Abort();
        }
    }

    /// <summary>Runs its children in order until one fails.</summary>
    public class Sequence : ParentTask
    {
        public override TaskStatus OnUpdate()
        {
            while (m_Current < children.Count)
            {
                TaskStatus s = children[m_Current].Tick();
                if (s == TaskStatus.Running) return s;
                if (s == TaskStatus.Failure) return s;
                m_Current++;
            }
            return TaskStatus.Success;
        }
    }

    /// <summary>Runs its children in order until one succeeds.</summary>
    public class Selector : ParentTask
    {
        public override TaskStatus OnUpdate()
        {
            while (m_Current < children.Count)
            {
                TaskStatus s = children[m_Current].Tick();
                if (s == TaskStatus.Running) return s;
                if (s == TaskStatus.Success) return s;
                m_Current++;
            }
            return TaskStatus.Failure;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }

    [AttributeUsage(AttributeTargets.Field)]
    public class RequiredFieldAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public class TaskCategoryAttribute : Attribute { public TaskCategoryAttribute(string category) { } }

    [AttributeUsage(AttributeTargets.Class)]
    public class TaskDescriptionAttribute : Attribute { public TaskDescriptionAttribute(string description) { } }

    [AttributeUsage(AttributeTargets.Class)]
    public class TaskIconAttribute : Attribute { public TaskIconAttribute(string iconPath) { } }
}

namespace BehaviorDesigner.Runtime.Tasks.Movement
{
}

namespace BehaviorDesigner.Runtime.Tasks.Movement.AstarPathfindingProject.AIPath
{
    using Pathfinding;

    /// <summary>Base of the movement tasks: drives the agent's AIPathAgent; ending the task stops it.</summary>
    public abstract class AIPathMovementAgent : Action
    {
        protected AIPathAgent aiPathAgent;

        public override void OnAwake() { aiPathAgent = GetComponent<AIPathAgent>(); }

        protected bool SetDestination(Vector3 target)
        {
            aiPathAgent.canMove = true;
            aiPathAgent.target.position = target;
            aiPathAgent.SearchPath();
            return true;
        }

        protected virtual bool HasArrived() { return aiPathAgent.targetReached; }

        public override void OnEnd() { aiPathAgent.path = null; }
    }

    /// <summary>Moves toward the target: Success on arrival, else Running.</summary>
    public class Seek : AIPathMovementAgent
    {
        public SharedGameObject target;
        public SharedVector3 targetPosition;

        Vector3 Target() { return target.Value != null ? target.Value.transform.position : targetPosition.Value; }

        public override void OnStart()
        {
            base.OnStart();
            SetDestination(Target());
        }

        public override TaskStatus OnUpdate()
        {
            if (HasArrived()) return TaskStatus.Success;
            if ((aiPathAgent.target.position - Target()).sqrMagnitude > 0.01f) SetDestination(Target());
            return TaskStatus.Running;
        }
    }
}
