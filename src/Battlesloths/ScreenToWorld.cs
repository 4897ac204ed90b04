/*
 * Two Behavior Designer actions for the bots. ScreenToWorld maps a screen position to world space
 * through a chosen camera or the main camera, and it always succeeds. Seek2D extends the A* seek
 * task: on start it decides from the spawner's difficulty whether the bot rides its hoverboard,
 * and it counts as arrived within MinDistance of the target. It fails as soon as the target is
 * gone, inactive or not spawned in its pool.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using Tooltip = BehaviorDesigner.Runtime.Tasks.TooltipAttribute;

namespace Battlesloths
{
    /// <summary>
    /// Converts the provided Screen position to World Position
    /// </summary>
    [TaskCategory("Battlesloths")]
    [TaskDescription("Converts the specified Screen position into World position.")]
    public class ScreenToWorld : Action
    {
        [Tooltip("Camera to use for conversion. If null, uses default Main camera")]
        public SharedGameObject camera;

        [Tooltip("Screen position to convert")]
        [RequiredField]
        public SharedVector2 screenPos;

        [Tooltip("Where the World position is stored")]
        [RequiredField]
        public SharedVector3 worldPos;

        public override TaskStatus OnUpdate()
        {
            Camera cam = Camera.main;
            // A supplied camera object must carry a Camera component, because its result replaces
            // Camera.main.
            if (camera.Value != null)
            {
                cam = camera.Value.GetComponent<Camera>();
            }

            // The Vector2 widens with z = 0, and ScreenToWorldPoint reads z as distance from the
            // camera.
            Vector3 pos = screenPos.Value;
            worldPos.Value = cam.ScreenToWorldPoint(pos);
            return TaskStatus.Success;
        }
    }

    [TaskDescription("Seek the target specified using the A* Pathfinding Project, failing if target is no longer active.")]
    [TaskCategory("Battlesloths")]
    [TaskIcon("Assets/Behavior Designer Movement/Editor/Icons/{SkinColor}SeekIcon.png")]
    public class Seek2D : BehaviorDesigner.Runtime.Tasks.Movement.AstarPathfindingProject.AIPath.Seek
    {
        [Tooltip("How close we need to get to say we have arrived.")]
        public SharedFloat MinDistance = 0.5f;

        [Tooltip("Can AI use hoverboard if allowed?")]
        public SharedBool AllowHoverboard = true;

        private SlothController sc;
        private HoverboardUser hoverUser;
        public override void OnStart()
        {
            base.OnStart();

            sc = GetComponent<SlothController>();
            hoverUser = GetComponent<HoverboardUser>();
            
            // Skating is set in both branches, so a choice left over from an earlier run never
            // carries into this one.
            if (AllowHoverboard.Value)
            {
                bool shouldSkate = false;
                // Normal skates on a coin flip, since Random.value > 0.5 holds about half the
                // time; Hard always skates; any other difficulty does not. The bot needs a
                // SlothController with a spawner and a HoverboardUser.
                switch (sc.mySpawner.difficulty)
                {
                    case PlayerSpawner.SlowbotDifficulty.Normal:
                        shouldSkate = Random.value > 0.5f;
                        break;
                    case PlayerSpawner.SlowbotDifficulty.Hard:
                        shouldSkate = true;
                        break;
                    default:
                        break;

                }
                hoverUser.SetIsSkating(shouldSkate);
            }
            else
            {
                // if not, then stop skating in case I was
                hoverUser.SetIsSkating(false);
            }

        }
        protected override bool HasArrived()
        {
            // Distance is measured from the agent's feet. Example: feet 0.3 units from the target,
            // with the default MinDistance of 0.5, count as arrived even when the base check would
            // not.
            float d = Vector3.Distance(aiPathAgent.GetFeetPosition(), aiPathAgent.target.position);
            if (d < MinDistance.Value)
            {
                return true;
            }
            else
            {
                return base.HasArrived();
            }
        }
        public override TaskStatus OnUpdate()
        {
            // A destroyed or deactivated target ends the seek with Failure instead of walking
            // toward a stale position.
            if (target.Value == null || !target.Value.activeSelf)
            {
                return TaskStatus.Failure;
            }

            // Targets with a PoolSpawned component also fail once its spawned flag is false;
            // targets without one skip this check.
            PoolSpawned poolSpawned = target.Value.GetComponent<PoolSpawned>();
            if (poolSpawned && !poolSpawned.spawned)
            {
                return TaskStatus.Failure;
            }

            if (!aiPathAgent.PathCalculated())
            {
                aiPathAgent.target.position = Vector3.zero;
            }

            // We haven't reached the target yet so keep waiting
            return base.OnUpdate();
        }
    }
}
