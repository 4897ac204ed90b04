/*
 * Shared variable type for a WeaponPickup; assigning a plain WeaponPickup wraps it implicitly.
 */
using BehaviorDesigner.Runtime;


namespace Battlesloths
{
    [System.Serializable] public class SharedWeaponPickup : SharedVariable<WeaponPickup>
    {
        public static implicit operator SharedWeaponPickup(WeaponPickup value) { return new SharedWeaponPickup { Value = value }; }
    }
}
