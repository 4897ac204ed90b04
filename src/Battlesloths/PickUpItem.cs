/*
 * Action that picks up a nearby weapon and records the weapon held before the pickup.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

namespace Battlesloths
{
    [TaskCategory("Battlesloths")]
    [TaskDescription("Picks up any item that is next to the player")]
    public class PickUpItem : BehaviorDesigner.Runtime.Tasks.Action
    {
		[Tooltip("Last weapon we had")]
		public SharedWeaponPickup lastWeapon;

        public override TaskStatus OnUpdate()
        {
            var weaponUser = GetComponent<WeaponUser>();
            if (weaponUser != null && weaponUser.CanPickup())
            {
				// The weapon is read before PickupWeapon runs, so lastWeapon holds the weapon
				// being replaced. CloseToWeapon compares against it so that a weapon just dropped
				// is not rated better again.
				lastWeapon.Value = weaponUser.myWeapon;
                weaponUser.PickupWeapon();
                return TaskStatus.Success;
            }
            return TaskStatus.Failure;
        }
    }
}
