/*
 * Specializes the collector for pizza slices: touching a "PizzaSlice" collider picks it up, and
 * standing in the sloth's own "PizzaGoal" trigger delivers the carried slices. Death drops them,
 * plus an extra team slice in the slice hunt modes.
 */
using EZ_Pooling;
using UnityEngine;
using DarkTonic.MasterAudio;

public class PizzaCollector : ObjectCollector {
	public override void Deliver() {
		// Passes the carried count, e.g. 3, to the spawner's AddPizza before the queue is cleared
		// below.
		mySlothController.mySpawner.AddPizza(myFollowingObjects.Count);
        foreach (GameObject followingObject in myFollowingObjects) {
			FollowingObjectComponent comp = followingObject.GetComponent<FollowingObjectComponent>();
			if (comp != null) {
				comp.UpdateParentPosition(myActiveGoal.transform.position);
				comp.SetState(FollowingObjectComponent.FollowingObjectState.FlyingToGoal);
				comp.SetGoalGameObject(mySlothController.mySpawner.myPizzaGoal);
				comp.currentOwner = null;
			}
		}
		myActiveGoal.GetComponent<PizzaGoal>().ShowRecievedPoints(myFollowingObjects.Count);
		myFollowingObjects.Clear();

        MasterAudio.PlaySound3DAtTransformAndForget(DeliverySound, this.transform);
	}

	/// <summary>
	/// This overloads rather than overrides the base OnDeath, so a caller holding an
	/// ObjectCollector reference runs only the base scatter.
	/// </summary>
	public void OnDeath(bool instigatorFriendly) {
		base.OnDeath();
		if (instigatorFriendly) {
			// A friendly kill drops only the carried slices.
			return;
		}

		//drop pizza slice if they killed sloth
		if (MatchSettings.Instance.CurrentGameMode == MatchSettings.GameMode.SliceHunt
		    || MatchSettings.Instance.CurrentGameMode == MatchSettings.GameMode.TimedSliceHunt) {
			var prefab = EZ_PoolManager.Spawn(GetSlicePrefab().transform, gameObject.transform.position, Quaternion.identity).gameObject;
			var comp = prefab.GetComponent<FollowingObjectComponent>();
			if (comp != null) {
				comp.UpdateParentPosition(gameObject.transform.position);
				var col = comp.GetComponent<BoxCollider2D>();
				if (col)
				{
					col.isTrigger = false;
				}
				var rigidbody = prefab.GetComponent<Rigidbody2D>();
				if (rigidbody)
				{
					rigidbody.AddRelativeForce(new Vector2(Random.Range(-1.0f, 1.0f), Random.Range(-1.0f, 1.0f)) * comp.myForceOnSpawn, ForceMode2D.Impulse);
				}

				comp.currentOwner = null;
			}
		}
	}

	public int GetNumFollowingSlices() {
		return myFollowingObjects.Count;
	}

	private GameObject GetSlicePrefab() {
        return mySlothController.myTeamInfo.TeamSliceDropPrefab;
	}

	private void OnCollisionEnter2D(Collision2D coll) {
		if (coll.gameObject.tag == "PizzaSlice" && mySlothController.IsAlive()) {
			// Making the slice's collider a trigger stops it from colliding physically while
			// carried.
			coll.collider.isTrigger = true;
			PickUpObject(coll.gameObject);
		}
	}

	private void OnTriggerEnter2D(Collider2D coll) {
		if (coll.CompareTag("PizzaGoal") && mySlothController.IsAlive()) {
			// Any goal but this sloth's own is ignored, so entering an opponent's goal never
			// delivers.
			if (coll.gameObject == mySlothController.mySpawner.myPizzaGoal) { // Only give pizza to own goal
				myActiveGoal = coll.gameObject;
			}
		}
	}

	private void OnTriggerExit2D(Collider2D coll) {
		if (coll.CompareTag("PizzaGoal") && mySlothController.IsAlive()) {
			if (coll.gameObject == mySlothController.mySpawner.myPizzaGoal) {
				myActiveGoal = null;
			}
		}
	}
}
