/*
 * Lets a sloth carry cola bombs and deliver them to another team's pizza goal. Touching a bomb
 * picks up its parent object and makes its collider a trigger. Entering or leaving any goal other
 * than the sloth's own sets or clears myActiveGoal, which Deliver uses as the target. OnDeath
 * drops all carried bombs back into physics.
 */
using DarkTonic.MasterAudio;
using UnityEngine;

public class ColaCollector : ObjectCollector {

    public override void Deliver()
    {
        // Stops at the first bomb that is not primed. Primed bombs sent before it stay sent and
        // scored and leave the carried list. The pop-up, clearing and sound are skipped, and the
        // rest stay carried. An empty list still shows the pop-up and plays the sound.
        foreach (GameObject obj in myFollowingObjects)
        {
            ColaBombComponent bomb = obj.GetComponent<ColaBombComponent>();
            if (bomb != null && bomb.CurrentState == ColaBombComponent.ColaBombState.PRIMED)
            {
                // Requires myActiveGoal to have been set by OnTriggerEnter2D and to hold a
                // PizzaGoal; it is dereferenced here and again for the pop-up.
                bomb.UpdateParentPosition(myActiveGoal.transform.position);
                bomb.SetState(FollowingObjectComponent.FollowingObjectState.FlyingToGoal);
                bomb.SetGoalGameObject(myActiveGoal);
                // Each primed bomb adds one bomb point through the spawner.
                mySlothController.mySpawner.AddBombPoint();
            }
            else
            {
                while (myFollowingObjects.Peek() != obj) myFollowingObjects.Dequeue();
                return;
            }
        }
        myActiveGoal.GetComponent<PizzaGoal>().ShowBombHit();
        myFollowingObjects.Clear();
        MasterAudio.PlaySound3DAtTransformAndForget(DeliverySound, transform);
    }

    public void OnDeath()
    {
        foreach (GameObject obj in myFollowingObjects)
        {
            ColaBombComponent bomb = obj.GetComponent<ColaBombComponent>();
            if (bomb != null)
            {
                // Dropped bombs lose their owner, land at the sloth's position and get a solid
                // collider again, undoing the trigger set on pickup.
                bomb.currentOwner = null;
                bomb.SetState(FollowingObjectComponent.FollowingObjectState.OnGround);
                bomb.UpdateParentPosition(gameObject.transform.position);
                var col = bomb.GetComponentInChildren<BoxCollider2D>();
                if (col)
                    col.isTrigger = false;
                var rb = bomb.GetComponentInChildren<Rigidbody2D>();
                if (rb)
                {
                    // The impulse is applied in the bomb's local frame, with each axis random in
                    // [-1, 1] times myForceOnSpawn; for example (0.5, -1) with a force of 4 gives
                    // (2, -4).
                    rb.AddRelativeForce(new Vector2(Random.Range(-1f, 1f), Random.Range(-1f, 1f)) * bomb.myForceOnSpawn, ForceMode2D.Impulse);
                }
            }
        }
        myFollowingObjects.Clear();
    }
    void OnCollisionEnter2D(Collision2D coll) {
        if (coll.gameObject.tag == "ColaBomb" && mySlothController.IsAlive()) {
            GameObject otherGO = coll.gameObject;
            // The tagged collider sits on a child, so its parent is the object picked up.
            PickUpObject(otherGO.transform.parent.gameObject);
            coll.collider.isTrigger = true;
        }
    }

    void OnTriggerEnter2D(Collider2D coll) {
        if (coll.CompareTag("PizzaGoal")) {
            if (mySlothController.IsAlive() && coll.gameObject != mySlothController.mySpawner.myPizzaGoal) {
                myActiveGoal = coll.gameObject;
            }
        }
    }

    void OnTriggerExit2D(Collider2D coll) {
        if (coll.CompareTag("PizzaGoal")) {
            // Leaving any non-own goal clears the target, even if it is not the goal currently
            // stored.
            if (mySlothController.IsAlive() && coll.gameObject != mySlothController.mySpawner.myPizzaGoal) {
                myActiveGoal = null;
            }
        }
    }
}
