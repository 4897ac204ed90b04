/*
 * Base for a sloth that gathers objects which trail behind it in a chain. Picked-up objects join a
 * queue in pickup order. Each Update places the first object's target behind the sloth, opposite
 * its last walk direction, and each later object follows the one before it. Deliver is a hook for
 * subclasses, called every frame while a goal is set and the queue is non-empty. OnDeath scatters
 * all carried objects.
 */
using EZ_Pooling;
using System.Collections.Generic;
using UnityEngine;
using DarkTonic.MasterAudio;

public class ObjectCollector : MonoBehaviour {

    public float myFollowDistance = 0.5f;

    [SoundGroupAttribute]
    public string DeliverySound;

    #region Life Cycle
    protected virtual void Update() {
        UpdateFollowingObjects();
    }

    private void Awake() {
        mySlothController = GetComponent<SlothController>();
        myFollowPoint = new Vector3(transform.position.x, transform.position.y - myFollowDistance, 0.0f);
    }

    private void OnSpawned() {
        myActiveGoal = null;
    }
    #endregion

    public int GetNumObjects() {
        return myFollowingObjects.Count;
    }

    private void UpdateFollowingObjects() {
        if (mySlothController == null) {
            Debug.LogError("ObjectCollector - mySlothController == null");
            return;
        } else {
            // With input disabled, nothing is delivered and the chain's targets are not updated.
            if (!mySlothController.InputEnabled)
                return;
        }

        if (myActiveGoal != null && myFollowingObjects.Count > 0) {
            if(mySlothController.mySpawner == null)
            {
                Debug.LogError("ObjectCollector - mySlothController.mySpawner == null");
                return;
            }
            Deliver();
        }

        // A sloth at (2,3) walking along (1,0) with myFollowDistance 0.5 gives a follow point of
        // (1.5,3).
        myFollowPoint = this.transform.position + ((mySlothController.myPreviousWalkDirection) * -1.0f * myFollowDistance);
        Vector2 followPoint = myFollowPoint;
        foreach (GameObject followingObject in myFollowingObjects) {
            FollowingObjectComponent comp = followingObject.GetComponent<FollowingObjectComponent>();
            if (comp != null) {
                comp.UpdateParentPosition(followPoint);
            }

            // Each object's target becomes the position of the one ahead of it, so the chain
            // trails in pickup order.
            followPoint = followingObject.transform.position;
        }
    }

    public virtual void Deliver() {

    }

    public virtual void OnDeath() {
        foreach (GameObject followingObject in myFollowingObjects) {
            FollowingObjectComponent comp = followingObject.GetComponent<FollowingObjectComponent>();
            if (comp != null) {
                comp.SetState(FollowingObjectComponent.FollowingObjectState.OnGround);
                comp.UpdateParentPosition(gameObject.transform.position);
                var col = comp.GetComponent<BoxCollider2D>();
                comp.transform.position = transform.position;
                if (col)
                {
                    col.isTrigger = false;
                }
                var rigidbody = comp.GetComponent<Rigidbody2D>();
                if (rigidbody)
                {
                    // Each impulse axis is random in -1 to 1, scaled by the object's
                    // myForceOnSpawn, and applied in the rigidbody's local frame.
                    rigidbody.AddRelativeForce(new Vector2(Random.Range(-1.0f, 1.0f), Random.Range(-1.0f, 1.0f)) * comp.myForceOnSpawn, ForceMode2D.Impulse);
                }

                comp.currentOwner = null;
            }
        }
        myFollowingObjects.Clear();
    }

    protected void PickUpObject(GameObject pickupObject) {
        FollowingObjectComponent comp = pickupObject.GetComponent<FollowingObjectComponent>();
        // Objects that are not on the ground are ignored; accepted ones stay owned by this
        // collector until dropped or delivered.
        if (comp != null && comp.IsOnGround()) {
            comp.SetState(FollowingObjectComponent.FollowingObjectState.Following);
            comp.currentOwner = this;
            myFollowingObjects.Enqueue(comp.gameObject);
        }
    }

    protected GameObject myActiveGoal;

    protected Queue<GameObject> myFollowingObjects = new Queue<GameObject>();

    protected SlothController mySlothController;

    protected Vector3 myFollowPoint;
}
