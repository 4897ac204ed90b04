/*
 * Conditional task that rebuilds, on every update, the shared list of pizza slices in play from
 * FollowingObjectComponent.ALL_FOLLOWINGOBJECTS and records which of them this agent owns. It
 * succeeds when at least one slice is listed.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using Tooltip = BehaviorDesigner.Runtime.Tasks.TooltipAttribute;

namespace Battlesloths
{
    [TaskCategory("Battlesloths")]
    [TaskDescription("Updates the list of active Pizza slices")]
    public class UpdatePizzaSliceOwner : Conditional
    {
        [RequiredField]
        [Tooltip("List of known active slices")]
        public SharedGameObjectList activeSlices;

        [Tooltip("Update the slice I'm holding")]
        public SharedGameObject myCurrentSlice;

        public override void OnStart()
        {
            base.OnStart();
            // activeSlices must already hold a list; the list is also emptied at the start of
            // every update.
            activeSlices.Value.Clear();
        }

        public override TaskStatus OnUpdate()
        {
            // Cleared first so an agent that no longer owns a slice reads null. If several listed
            // slices name this agent as owner, the last one in iteration order wins.
            if (myCurrentSlice != null)
            {
                myCurrentSlice.Value = null;
            }
            activeSlices.Value.Clear();
            
            foreach (FollowingObjectComponent it in FollowingObjectComponent.ALL_FOLLOWINGOBJECTS)
            {
                Collider2D collider2d = it.GetComponent<Collider2D>();
                // A slice counts only while spawned and not flying to a goal, and only if it has
                // no Collider2D or its Collider2D is enabled.
                if (it.spawned && !it.IsFlyingToGoal())
                {
                    if (collider2d == null || collider2d.enabled)
                    {
                        activeSlices.Value.Add(it.gameObject);
                        if (it.currentOwner != null && it.currentOwner.gameObject == gameObject)
                        {
                            if (myCurrentSlice != null)
                            {
                                myCurrentSlice.Value = it.gameObject;
                                if (myCurrentSlice.Value == gameObject)
                                {
                                    Debug.Break();
                                }
                            }

                        }
                    }
                }
            }
            return activeSlices.Value.Count > 0 ? TaskStatus.Success : TaskStatus.Failure;
        }
    }

}
