using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

namespace Battlesloths
{
    [TaskCategory("Battlesloths")]
	[TaskDescription("Finds a active GameObject by tag. Returns Success when found, Running if not.")]
	public class FindObjectsWithTag : Conditional
	{
		[Tooltip("The tag of the GameObjects to find")]
		public SharedString tag;
		[Tooltip("List of objects found")]
		[RequiredField]
		public SharedGameObjectList objects;
		[Tooltip("IF true, objects must contain a WeaponPickup component")]
		public bool requireWeaponPickupComponent;

		/// <summary>
		/// The list is cleared here, not in OnUpdate, so results gathered during one run are
		/// appended rather than rebuilt.
		/// </summary>
		public override void OnStart ()
		{
			base.OnStart();

			objects.Value.Clear();
		}
		
		// Adds every GameObject with the tag to the list and returns success
		public override TaskStatus OnUpdate()
		{
			// This always returns Success, even when no object matches and the list stays empty.
			// Objects without a WeaponPickup, or not both spawned and dropped, are skipped only
			// when requireWeaponPickupComponent is set.
			var objs = GameObject.FindGameObjectsWithTag(tag.Value);
			foreach (var go in objs) {

				if (requireWeaponPickupComponent) {
					var weapon = go.GetComponent<WeaponPickup>();
					if (weapon == null || !weapon.spawned || !weapon.dropped) {
						continue;
					}
				}

				objects.Value.Add(go);
			}
			return TaskStatus.Success;
		}
	}
}
