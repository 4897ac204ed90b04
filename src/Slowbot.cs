/*
 * Declares a SlothController subtype that adds no behaviour of its own.
 */
using BehaviorDesigner.Runtime.Tasks;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks.Movement;
using UnityEngine.Analytics;
using Pathfinding;
using DarkTonic.MasterAudio;

public class Slowbot : SlothController {
}
