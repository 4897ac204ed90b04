using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

namespace Battlesloths
{
    [TaskCategory("Battlesloths")]
    [TaskDescription("Returns success if the sloth is out of ammo for current weapon")]
    public class IsOutOfAmmo : Conditional
    {
        WeaponUser weaponUser;

        public override void OnStart() {
            base.OnStart();
            weaponUser = GetComponent<WeaponUser>();
        }

        /// <summary>
        /// A missing WeaponUser counts as being out of ammo, and so does an ammo count of zero or
        /// below.
        /// </summary>
        public override TaskStatus OnUpdate() {
            if (weaponUser != null && weaponUser.GetAmmoCount() > 0) {
                return TaskStatus.Failure;
            } else {
                return TaskStatus.Success;
            }
        }
    }
}
