// Stand-in for the Unity engine: the host's side (stand-in-only API). The example and the tests call
// it to make prefabs, register and load scenes, run frames and clear the world.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        static readonly Dictionary<string, Action> _scenes = new Dictionary<string, Action>();
        static string _pendingScene;
        static AsyncOperation _pendingOperation;
        static float _fixedAccumulator;

        /// <summary>Exceptions thrown by scripts during messages; the engine logs them and goes on.</summary>
        public static readonly List<Exception> Exceptions = new List<Exception>();

        /// <summary>Called when the world is cleared, so other stand-ins can forget their state.</summary>
        public static event Action Cleared;

        internal static void ReportException(Exception ex, Object context, string message)
        {
            Exceptions.Add(ex);
            string where = ex.StackTrace?.Split('\n')[0].Trim();
            Debug.LogError(ex.GetType().Name + " in " + context?.GetType().Name + "." + message + ": " + ex.Message + " " + where);
        }

        /// <summary>Makes an asset: it gets no messages, is never found and survives scene loads.</summary>
        public static GameObject CreatePrefab(string name)
        {
            return new GameObject(name) { m_IsPrefab = true };
        }

        public static void RegisterScene(string name, Action build) { _scenes[name] = build; }

        /// <summary>Builds objects as a scene load does: Awake and OnEnable run once the build is done.</summary>
        public static void Build(Action build)
        {
            int before = World.Objects.Count;
            World.Suspended++;
            try { build(); }
            finally { World.Suspended--; }
            foreach (var go in World.Objects.Skip(before).ToArray())
                if (!go.m_Destroyed && go.transform.m_Parent == null) World.UpdateActivation(go);
        }

        /// <summary>Loads a registered scene at once, destroying what DontDestroyOnLoad did not keep.</summary>
        public static void LoadScene(string name)
        {
            if (!_scenes.TryGetValue(name, out var build)) throw new ArgumentException("Scene '" + name + "' is not registered");
            foreach (var go in World.Objects.ToArray())
                if (!go.m_Destroyed && go.transform.m_Parent == null && !go.m_Persistent && !go.m_IsPrefab) World.DestroyNow(go);
            SceneManager.s_ActiveScene = name;
            Build(build);
        }

        internal static AsyncOperation LoadSceneAsync(string name)
        {
            _pendingScene = name;
            _pendingOperation = new AsyncOperation();
            return _pendingOperation;
        }

        /// <summary>Runs one frame of the given length.</summary>
        public static void Step(float deltaTime = 0.02f)
        {
            Time.frameCount++;
            Time.time += deltaTime;
            Time.deltaTime = deltaTime;
            if (_pendingScene != null)
            {
                string scene = _pendingScene;
                var op = _pendingOperation;
                _pendingScene = null;
                _pendingOperation = null;
                LoadScene(scene);
                op.isDone = true;
            }

            World.RunStarts();
            _fixedAccumulator += deltaTime;
            while (_fixedAccumulator >= Time.fixedDeltaTime - 1e-6f)
            {
                _fixedAccumulator -= Time.fixedDeltaTime;
                Time.deltaTime = Time.fixedDeltaTime;
                World.RunPass("FixedUpdate");
                Physics2D.Simulate(Time.fixedDeltaTime);
            }
            Time.deltaTime = deltaTime;

            World.RunStarts();
            World.RunPass("Update");
            // Objects made during Update start before the invokes they may have scheduled run.
            World.RunStarts();
            World.RunInvokes();
            World.RunCoroutines();
            Animator.UpdateAll(deltaTime);
            World.RunPass("LateUpdate");
            World.FlushDestroys();
        }

        /// <summary>Runs frames for the given number of seconds.</summary>
        public static void Run(float seconds, float deltaTime = 0.02f)
        {
            int frames = (int)Math.Round(seconds / deltaTime);
            for (int i = 0; i < frames; i++) Step(deltaTime);
        }

        /// <summary>Clears the whole world: every object, prefab, scene, timer and clock.</summary>
        public static void Clear()
        {
            World.Clear();
            _scenes.Clear();
            _pendingScene = null;
            _pendingOperation = null;
            _fixedAccumulator = 0;
            Time.time = 0;
            Time.deltaTime = 0.02f;
            Time.frameCount = 0;
            Exceptions.Clear();
            Physics2D.Clear();
            Input.touches.Clear();
            Analytics.Analytics.Events.Clear();
            Cleared?.Invoke();
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; } = 0.02f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static int frameCount { get; internal set; }
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        internal static string s_ActiveScene;

        public static AsyncOperation LoadSceneAsync(string sceneName) { return Engine.LoadSceneAsync(sceneName); }
    }
}
