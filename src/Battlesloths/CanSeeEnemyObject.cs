/*
 * Behavior-tree condition that picks a visible enemy sloth for this agent and writes it to
 * returnedObject, succeeding when one is found. Each update it walks every player spawner's
 * spawned entity, keeps only spawned sloths of another team, and tests line of sight with a 2D
 * linecast against layerMask. Among visible enemies it prefers the closest, but the target found
 * on the previous update is kept as soon as it turns up after another visible enemy. The agent's
 * own team is read once in OnStart and reused by every update.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

namespace Battlesloths
{
    [TaskCategory("Battlesloths")]
	[TaskDescription("Sets the closest enemy to the player and returns Success. If can't see one, then returns Failure.")]
    [TaskIcon("Assets/Behavior Designer Movement/Editor/Icons/{SkinColor}CanSeeObjectIcon.png")]
	public class CanSeeEnemyObject : Conditional
	{
		[Tooltip("The distance that the agent can see")]
		public SharedFloat viewDistance = 1000f;
		[Tooltip("The LayerMask of the objects to ignore when performing the line of sight check")]
		public LayerMask layerMask = 1 << LayerMask.NameToLayer("ObstacleLayer");
		[Tooltip("The object that is within sight")]
		public SharedGameObject returnedObject;

		// Returns success if an object is within sight of the agent
		// returns failure if the object is not within sight
		// returns the object within sight in owner
		
		private Transform playerXform;
		private BSTeam playerTeam;

		public override void OnStart ()
		{
			base.OnStart();
			playerTeam = GetComponent<SlothController>().mySpawner.myTeam;
		}

		/// <summary>
		/// Casts a line from source to target and returns false if any hit collider is not tagged
		/// "Player". Only the first 20 hits fit in the buffer. Zero hits means a clear line.
		/// </summary>
		public static bool CanSee(Transform source, Transform target, LayerMask mask) {
			var raycastHits = new RaycastHit2D[20];
			int numHits = Physics2D.LinecastNonAlloc(source.position, target.position, raycastHits, mask.value);
			if (numHits > 0) {
				for (int i=0; i<numHits; i++) {
					var go = raycastHits[i].collider.gameObject;
					if (go.tag != "Player") {
						return false;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Null, the agent itself, objects without a SlothController, unspawned sloths and
		/// teammates all give false before any raycast is made.
		/// </summary>
		private bool CanSeeObject (GameObject go) {
			if (go != null && go != gameObject) {
				var sc = go.GetComponent<SlothController>();
				if (sc != null && sc.spawned) {
					var team = sc.mySpawner.myTeam;
					if (playerTeam != team) {
						return CanSee(transform, go.transform, layerMask);
					}
				}
			}
			return false;
		}

		// The conditional
		public override TaskStatus OnUpdate ()
		{
			// The previous target is read before the reset so that it can still be preferred
			// below.
			GameObject lastFoundObject = returnedObject.Value;
			// Reset the object to null
			returnedObject.Value = null;
			playerXform = transform;

			// Example with visible enemies A, B and C in spawner order. If the last target was B,
			// A is picked first, then B is found and returned at once. If the last target was A, A
			// is picked first and a closer B can still replace it.
			foreach (PlayerSpawner ps in BattleSlothsMain.Instance.myPlayerSpawners) {
				var go = ps.MySpawnedEntity;
				if (CanSeeObject(go)) {
					if (returnedObject.Value == null) {
						returnedObject.Value = go;
					}
					else {
						// If this is the object we found last time, keep it and return
						if (go == lastFoundObject) {
							returnedObject.Value = go;
							return TaskStatus.Success;
						}

						float dist1 = Vector3.Distance(go.transform.position, playerXform.position);
						float dist2 = Vector3.Distance(returnedObject.Value.transform.position, playerXform.position);
						if (dist1 < dist2) {
							returnedObject.Value = go;
						}
					}
				}
			}

			if (returnedObject.Value != null) {
				return TaskStatus.Success;
			}
			return TaskStatus.Failure;
		}
	}
}
