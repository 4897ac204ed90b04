using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

namespace Battlesloths
{
    /// <summary>
    /// Action that writes the nearest object in a list to closestObject. Each entry is first
    /// filtered, then compared by 2D distance to the agent. The team and the held weapon are cached
    /// in OnStart and used by every update.
    /// </summary>
    [TaskCategory("Battlesloths")]
    [TaskDescription("Picks the closest object in the passed list to this object.")]
    public class PickClosest2d : BehaviorDesigner.Runtime.Tasks.Action
    {
        [Tooltip("List of objects to test")]
        [RequiredField]
        public SharedGameObjectList objects;
        [Tooltip("The closest object in the list, or null if no objects.")]
        [RequiredField]
        public SharedGameObject closestObject;
        [Tooltip("When true, skips currently owned weapon.")]
        [RequiredField]
        public bool ignoreMyWeapon = true;
        [Tooltip("Pick from unowned slices")]
        public bool includeUnownedSlices = true;
        [Tooltip("Pick from owned slices")]
        public bool includeOwnedSlices = true;
        [Tooltip("Pick Enemy Only")]
        public bool pickEnemyOnly = false;

        private GameObject myWeapon;
        private Transform myXform;

        private BSTeam playerTeam;


        public override void OnStart()
        {
            base.OnStart();
            playerTeam = GetComponent<SlothController>().mySpawner.myTeam;

            myXform = transform;
            if (ignoreMyWeapon)
            {
                WeaponUser wu = GetComponent<WeaponUser>();
                // The held weapon is captured only once at task start and is not refreshed on
                // later updates.
                myWeapon = wu.myWeapon != null ? wu.myWeapon.gameObject : null;
            }
        }

        private bool ShouldInclude(GameObject go)
        {
            if (ignoreMyWeapon && go == myWeapon)
            {
                return false;
            }
            // The owned and unowned slice filters apply only to objects with a spawned
            // FollowingObjectComponent. Objects without one pass these filters.
            var fo = go.GetComponent<FollowingObjectComponent>();
            if (fo && fo.spawned)
            {
                if (fo.currentOwner && !includeOwnedSlices)
                {
                    return false;
                } else 
                if (fo.currentOwner == null && !includeUnownedSlices)
                {
                    return false;
                }
            }

            // This check does not require the component to be spawned. Unowned objects are never
            // rejected here. Only objects owned by a teammate are dropped.
            if (pickEnemyOnly && fo && fo.currentOwner)
            {
                var team = fo.currentOwner.GetComponent<SlothController>().mySpawner.myTeam;
                if (playerTeam == team) {
                    return false;
                }
            }
            return true;
        }

        public override TaskStatus OnUpdate()
        {
            // Positions are reduced to Vector2, so z is ignored in the distance check.
            Vector2 mypos = myXform.position;
            // -1 is only a placeholder and is overwritten by the first object that is included.
            float closestdist = -1.0f;
            closestObject.Value = null;
            foreach (var go in objects.Value)
            {
                if (ShouldInclude(go)) {
					if (closestObject.Value == null)
	                {
	                    closestObject.Value = go;
                        closestdist = Vector2.Distance(go.transform.position, mypos);
                    }
                    else
                    {
                        float dist = Vector2.Distance(go.transform.position, mypos);
                        // Strict less-than keeps the earlier object on a tie. For example,
                        // distances 5, 3 and 3 pick the second object.
                        if (dist < closestdist)
                        {
                            closestdist = dist;
                            closestObject.Value = go;
                        }
                    }
				}
            }
            return (closestObject.Value == null) ? TaskStatus.Failure : TaskStatus.Success;
        }
    }
}
