using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

namespace Battlesloths
{
	[TaskCategory("Battlesloths")]
	[TaskDescription("Attempt to disarm the nuke")]
	public class DisarmNuke : BehaviorDesigner.Runtime.Tasks.Action {
		// Return true if nuke is disarmed, false if it's not ready to disarm
		public override TaskStatus OnUpdate() {
			// Success only when a NukeDisarmer is on this object and ResetNuke returns true. The
			// component is looked up every tick.
			NukeDisarmer nukeDisarmer = GetComponent<NukeDisarmer>();
			if (nukeDisarmer != null && nukeDisarmer.ResetNuke()) {
				return TaskStatus.Success;
			}
			return TaskStatus.Failure;
		}

	}
}
