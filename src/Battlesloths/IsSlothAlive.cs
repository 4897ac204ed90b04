using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

namespace Battlesloths
{
    [TaskCategory("Battlesloths")]
	[TaskDescription("Returns success if the sloth is alive, false if it is current dead/unspawned.")]
	public class IsSlothAlive : Conditional
	{
		private SlothController playerSC;

		public override void OnStart() {
			base.OnStart();
			playerSC = GetComponent<SlothController>();
		}

		public override TaskStatus OnUpdate() {
			// Prevent of occurance of bug where another SlothController was opted before the game drolls towards game over
			if (playerSC != null && playerSC.spawned && playerSC.IsAlive() && !GameMode.Instance.IsGameOver()) {
				return TaskStatus.Success;
			}
			return TaskStatus.Failure;
		}
	}
}
