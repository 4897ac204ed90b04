// Stand-in for the Rewired input add-on: the input manager, its players and the devices. A player
// owns controllers and, per controller, maps from action names to elements; buttons and axes are
// read over the player's enabled maps, down and up from the change since the previous frame. The
// input setup (players, and the map each gets per controller type) is data the host gives; the
// devices let a host press buttons and keys, move axes and the mouse, and plug pads in and out.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Rewired
{
    public enum ControllerType { Keyboard = 0, Mouse = 1, Joystick = 2 }

    public class ControllerStatusChangedEventArgs : EventArgs
    {
        public ControllerStatusChangedEventArgs(ControllerType controllerType, int controllerId)
        {
            this.controllerType = controllerType;
            this.controllerId = controllerId;
        }

        public ControllerType controllerType { get; private set; }
        public int controllerId { get; private set; }
    }

    /// <summary>One element of a map template: an action bound to an element id (and key, for keyboards).</summary>
    public class ActionElementMap
    {
        public string actionName;
        public int elementIdentifierId;
        public KeyCode keyCode;
        /// <summary>For an axis on a keyboard: the key that gives -1 (the keyCode gives +1).</summary>
        public KeyCode negativeKeyCode;
        public bool isAxis;
    }

    /// <summary>The host's input setup: the map each controller type gets, and whether it starts enabled.</summary>
    public class InputSetup
    {
        public int playerCount = 4;
        public readonly Dictionary<ControllerType, List<ActionElementMap>> Maps = new Dictionary<ControllerType, List<ActionElementMap>>();
        /// <summary>Controller types whose maps start disabled for players (the system player's are always enabled).</summary>
        public readonly HashSet<ControllerType> StartDisabledForPlayers = new HashSet<ControllerType>();

        public InputSetup Bind(ControllerType type, string action, int elementId, bool isAxis = false, KeyCode key = KeyCode.None, KeyCode negativeKey = KeyCode.None)
        {
            if (!Maps.TryGetValue(type, out var list)) Maps[type] = list = new List<ActionElementMap>();
            list.Add(new ActionElementMap { actionName = action, elementIdentifierId = elementId, isAxis = isAxis, keyCode = key, negativeKeyCode = negativeKey });
            return this;
        }
    }

    public abstract class Controller
    {
        readonly Dictionary<int, float> m_Pending = new Dictionary<int, float>();
        Dictionary<int, float> m_Current = new Dictionary<int, float>();
        Dictionary<int, float> m_Previous = new Dictionary<int, float>();
        int m_Frame = -1;

        public int id { get; internal set; }
        public abstract ControllerType type { get; }

        /// <summary>Sets an element's value as the device reports it (stand-in only).</summary>
        public void SetElement(int elementId, float value) { m_Pending[elementId] = value; }

        /// <summary>
        /// Rewired reads its devices in its own update each frame. This stub instead copies in the
        /// values given to SetElement on the first read of a frame, so a change made after that
        /// read shows only in the next frame. When a frame has no read, down and up are judged
        /// against the last frame that did read.
        /// </summary>
        void Sync()
        {
            if (m_Frame == Time.frameCount) return;
            m_Frame = Time.frameCount;
            m_Previous = m_Current;
            m_Current = new Dictionary<int, float>(m_Pending);
        }

        internal float Value(int elementId) { Sync(); return m_Current.TryGetValue(elementId, out var v) ? v : 0f; }
        internal float PreviousValue(int elementId) { Sync(); return m_Previous.TryGetValue(elementId, out var v) ? v : 0f; }

        internal float Read(ActionElementMap e, bool previous)
        {
            Func<int, float> get = previous ? (Func<int, float>)PreviousValue : Value;
            if (type == ControllerType.Keyboard)
                return get((int)e.keyCode) - (e.negativeKeyCode != KeyCode.None ? get((int)e.negativeKeyCode) : 0f);
            return get(e.elementIdentifierId);
        }

        public bool GetButtonUpById(int elementIdentifierId)
        {
            return PreviousValue(elementIdentifierId) > 0.5f && Value(elementIdentifierId) <= 0.5f;
        }
    }

    public class Joystick : Controller
    {
        public override ControllerType type { get { return ControllerType.Joystick; } }
    }

    public class Keyboard : Controller
    {
        public override ControllerType type { get { return ControllerType.Keyboard; } }

        public void SetKey(KeyCode key, bool pressed) { SetElement((int)key, pressed ? 1f : 0f); }

        public bool GetKeyUp(KeyCode key) { return key != KeyCode.None && GetButtonUpById((int)key); }
    }

    public class Mouse : Controller
    {
        public override ControllerType type { get { return ControllerType.Mouse; } }

        public Vector2 screenPosition { get; set; }
    }

    public class ControllerMap
    {
        readonly List<ActionElementMap> m_Elements;

        internal ControllerMap(Controller controller, List<ActionElementMap> elements, bool enabled)
        {
            Controller = controller;
            m_Elements = elements;
            this.enabled = enabled;
        }

        internal Controller Controller { get; private set; }
        public bool enabled { get; set; }
        public ControllerType controllerType { get { return Controller.type; } }
        public int controllerId { get { return Controller.id; } }
        internal IEnumerable<ActionElementMap> Elements(string action) { return m_Elements.Where(e => e.actionName == action); }

        public ActionElementMap GetFirstButtonMapWithAction(string actionName)
        {
            return m_Elements.FirstOrDefault(e => e.actionName == actionName && !e.isAxis);
        }
    }

    public class Player
    {
        internal Player(int id, bool system)
        {
            this.id = id;
            IsSystem = system;
            controllers = new ControllerHelper(this);
        }

        public int id { get; private set; }
        internal bool IsSystem { get; private set; }
        public ControllerHelper controllers { get; private set; }

        float Read(string action, bool previous)
        {
            float best = 0f;
            foreach (var map in controllers.m_Maps.Values)
            {
                if (!map.enabled || !controllers.m_Owned.Contains(map.Controller)) continue;
                foreach (var e in map.Elements(action))
                {
                    float v = map.Controller.Read(e, previous);
                    if (Math.Abs(v) > Math.Abs(best)) best = v;
                }
            }
            return best;
        }

        public float GetAxis(string actionName) { return Read(actionName, false); }
        public bool GetButton(string actionName) { return Read(actionName, false) > 0.5f; }
        public bool GetButtonDown(string actionName) { return Read(actionName, false) > 0.5f && Read(actionName, true) <= 0.5f; }
        public bool GetButtonUp(string actionName) { return Read(actionName, false) <= 0.5f && Read(actionName, true) > 0.5f; }

        public class ControllerHelper
        {
            readonly Player m_Player;
            internal readonly List<Controller> m_Owned = new List<Controller>();
            internal readonly Dictionary<Controller, ControllerMap> m_Maps = new Dictionary<Controller, ControllerMap>();

            internal ControllerHelper(Player player)
            {
                m_Player = player;
                maps = new MapHelper(this);
            }

            public MapHelper maps { get; private set; }

            public void AddController(Controller controller, bool removeFromOtherPlayers)
            {
                if (controller == null) return;
                if (removeFromOtherPlayers)
                    foreach (var p in ReInput.AllPlayers)
                        if (p != m_Player) p.controllers.m_Owned.Remove(controller);
                if (!m_Owned.Contains(controller)) m_Owned.Add(controller);
                if (!m_Maps.ContainsKey(controller))
                {
                    var setup = ReInput.Setup;
                    setup.Maps.TryGetValue(controller.type, out var elements);
                    bool enabled = m_Player.IsSystem || !setup.StartDisabledForPlayers.Contains(controller.type);
                    m_Maps[controller] = new ControllerMap(controller, elements ?? new List<ActionElementMap>(), enabled);
                }
            }

            public void RemoveController(Controller controller) { m_Owned.Remove(controller); }

            public bool ContainsController(Controller controller) { return m_Owned.Contains(controller); }

            public IEnumerable<Controller> Controllers { get { return m_Owned; } }
            public IList<Joystick> Joysticks { get { return m_Owned.OfType<Joystick>().ToList(); } }
            public Keyboard Keyboard { get { return ReInput.controllers.Keyboard; } }
            public Mouse Mouse { get { return ReInput.controllers.Mouse; } }
            public bool hasMouse { get { return m_Owned.OfType<Mouse>().Any(); } }
            public int joystickCount { get { return m_Owned.OfType<Joystick>().Count(); } }
        }

        public class MapHelper
        {
            readonly ControllerHelper m_Helper;

            internal MapHelper(ControllerHelper helper) { m_Helper = helper; }

            /// <summary>The player's maps for the controllers it owns, keyboard first, then mouse, then pads.</summary>
            public IEnumerable<ControllerMap> GetAllMaps()
            {
                return m_Helper.m_Maps.Values.Where(m => m_Helper.m_Owned.Contains(m.Controller)).OrderBy(m => m.controllerType).ToList();
            }

            public ActionElementMap GetFirstButtonMapWithAction(string actionName, bool skipDisabledMaps)
            {
                foreach (var map in GetAllMaps())
                {
                    if (skipDisabledMaps && !map.enabled) continue;
                    var e = map.GetFirstButtonMapWithAction(actionName);
                    if (e != null) return e;
                }
                return null;
            }
        }
    }

    public static class ReInput
    {
        internal static InputSetup Setup = new InputSetup();
        static List<Player> s_Players = new List<Player>();
        static Player s_System;
        static readonly List<Joystick> s_Joysticks = new List<Joystick>();
        static Keyboard s_Keyboard;
        static Mouse s_Mouse;
        static int s_NextJoystickId;

        public static event Action<ControllerStatusChangedEventArgs> ControllerConnectedEvent;
        public static event Action<ControllerStatusChangedEventArgs> ControllerDisconnectedEvent;

        static ReInput()
        {
            Initialize(Setup);
            Engine.Cleared += () => Initialize(Setup);
        }

        /// <summary>Starts the input manager with the host's setup: no pads, one keyboard and mouse (stand-in only).</summary>
        public static void Initialize(InputSetup setup)
        {
            Setup = setup;
            s_Players = Enumerable.Range(0, setup.playerCount).Select(i => new Player(i, false)).ToList();
            s_System = new Player(9999999, true);
            s_Joysticks.Clear();
            s_Keyboard = new Keyboard { id = 0 };
            s_Mouse = new Mouse { id = 0 };
            s_NextJoystickId = 0;
            ControllerConnectedEvent = null;
            ControllerDisconnectedEvent = null;
        }

        /// <summary>Plugs a pad in, as the device would (stand-in only).</summary>
        public static Joystick ConnectJoystick(Joystick existing = null)
        {
            var j = existing ?? new Joystick { id = s_NextJoystickId++ };
            if (!s_Joysticks.Contains(j)) s_Joysticks.Add(j);
            // Rewired's input manager can give a newly connected pad to a player by itself. This
            // stub only lists the pad and raises the event, so a player gets the pad only through
            // AddController.
            ControllerConnectedEvent?.Invoke(new ControllerStatusChangedEventArgs(ControllerType.Joystick, j.id));
            return j;
        }

        /// <summary>Unplugs a pad (stand-in only). It stays known so it can be plugged back in.</summary>
        public static void DisconnectJoystick(Joystick j)
        {
            ControllerDisconnectedEvent?.Invoke(new ControllerStatusChangedEventArgs(ControllerType.Joystick, j.id));
            s_Joysticks.Remove(j);
            foreach (var p in AllPlayers) p.controllers.RemoveController(j);
        }

        internal static IEnumerable<Player> AllPlayers { get { return s_Players.Concat(new[] { s_System }); } }

        public static class players
        {
            public static IList<Player> Players { get { return s_Players.ToList(); } }
            public static Player SystemPlayer { get { return s_System; } }
            public static Player GetPlayer(int playerId) { return s_Players.FirstOrDefault(p => p.id == playerId); }
        }

        public static class controllers
        {
            public static IList<Joystick> Joysticks { get { return s_Joysticks.ToList(); } }
            public static Keyboard Keyboard { get { return s_Keyboard; } }
            public static Mouse Mouse { get { return s_Mouse; } }
            public static Joystick GetJoystick(int joystickId) { return s_Joysticks.FirstOrDefault(j => j.id == joystickId); }
        }
    }
}
