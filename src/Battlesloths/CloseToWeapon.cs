using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

namespace Battlesloths
{
	[TaskCategory("Battlesloths")]
	[TaskDescription("Returns Success if agent is within range of a weapon, Failure if not.")]
	[TaskIcon("Assets/Behavior Designer Movement/Editor/Icons/{SkinColor}CanSeeObjectIcon.png")]
	public class CloseToWeapon : Conditional
	{
		[Tooltip("The distance that the agent can see")]
		public SharedFloat range = 100;
		[Tooltip("The LayerMask to find objects on")]
		public LayerMask layerMask = 1 << LayerMask.NameToLayer("WeaponLayer");
		[Tooltip("The LayerMask for things we can't see through")]
		public LayerMask wallMask = 1 << LayerMask.NameToLayer("ObstacleLayer");
		[Tooltip("Place found weapon in this object, if there is one.")]
		public SharedGameObject weaponFound;
		[Tooltip("Only check for 'better' weapons then what agent currently has")]
		public bool betterWeaponOnly = true;
		[Tooltip("Last weapon we had")]
		public SharedWeaponPickup lastWeapon;

		// Returns success if an object is within sight of the agent
		// returns failure if the object is not within sight
		// returns the object within sight in owner

		private Transform playerXform;
		private WeaponUser weaponUser;

		private static string PistolType = typeof(Pistol).Name;
		private static string MeleeType = typeof(MeleeWeapon).Name;
		private static string ShotgunType = typeof(Shotgun).Name;
		private static string AssaultRifleType = typeof(AssaultRifle).Name;
		private static string LaserRifleType = typeof(LaserRifle).Name;


		public override void OnStart ()
		{
			base.OnStart();
			playerXform = transform;
			weaponUser = GetComponent<WeaponUser>();
		}


		
		// The conditional
		public override TaskStatus OnUpdate ()
		{
			weaponFound.Value = null;

			// Check for weapons
			Collider2D[] colliders = Physics2D.OverlapCircleAll(playerXform.position, range.Value, layerMask);
			foreach (var col in colliders) {
				var weapon = col.GetComponent<WeaponPickup>();
				// The held weapon is skipped even when betterWeaponOnly is false.
				if (weapon != null && weapon.spawned && weapon != weaponUser.myWeapon) {
					// Any collider on wallMask between agent and weapon hides the weapon.
					RaycastHit2D obstacleCheck = Physics2D.Linecast(playerXform.position, weapon.transform.position, wallMask);
					if (obstacleCheck.collider == null)
					{
						// We want a better weapon, check if this one is a better weapon
						if (!betterWeaponOnly || IsWeaponBetter(weapon))
						{
							weaponFound.Value = weapon.gameObject;
							return TaskStatus.Success;
						}
					}
				}
			}

			return TaskStatus.Failure;
		}

		/// <summary>
		///  Determines if newWeapon is better than the weapon we currently own (which is this.weaponUser.myWeapon)
		/// </summary>
		private bool IsWeaponBetter(WeaponPickup newWeapon) {
			if (newWeapon == null || weaponUser == null) {
				return false;
			}
			// With no weapon held, any weapon counts as better.
			if (weaponUser.myWeapon == null) {
				return true;
			}
			// The weapon in lastWeapon is never better, whatever its type.
			if (newWeapon == lastWeapon.Value) {
				return false;
			}

			// Comparison is by exact class name. The same type is never better. If the current
			// weapon is a type not listed below, nothing counts as better.
			string newType = newWeapon.GetType().Name;
			string weaponUserType = weaponUser.myWeapon.GetType().Name;

			bool newIsBetter = false;
			if (newType != weaponUserType) 
			{
				// If we don't have a weapon, then just return true.
				// If  current weapon is melee or pistol, then any other weapon is better
				// If curent weapon is shotgun, then anything but melee and pistol is better
				// If current weapon is assault, then anything but melee, pistol, sshotgun and laser is better
				// If current weapon is laser, then anything but melee, pistol, shotgun and assault is better
				if (weaponUserType.Equals(MeleeType) || weaponUserType.Equals(PistolType))
				{
					if (!newType.Equals(MeleeType) && !newType.Equals(PistolType))
					{
						newIsBetter = true;
					}
				}
				else
				if (weaponUserType.Equals(ShotgunType))
				{
					if (!newType.Equals(MeleeType) && !newType.Equals(PistolType))
					{
						newIsBetter = true;
					}
				}
				else
				if (weaponUserType.Equals(AssaultRifleType))
				{
					if (!newType.Equals(MeleeType) && !newType.Equals(PistolType) && !newType.Equals(ShotgunType) && !newType.Equals(LaserRifleType))
					{
						newIsBetter = true;
					}
				}
				else
				if (weaponUserType.Equals(LaserRifleType))
				{
					if (!newType.Equals(MeleeType) && !newType.Equals(PistolType) && !newType.Equals(ShotgunType) && !newType.Equals(AssaultRifleType))
					{
						newIsBetter = true;
					}
				}
			}
			return newIsBetter;
		}
	}
}
