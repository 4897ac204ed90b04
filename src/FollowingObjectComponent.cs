/*
 * Makes a pooled pickup trail behind whoever collects it. The owner pushes positions through
 * UpdateParentPosition. While Following or FlyingToGoal, Update takes one queued point per frame
 * and moves 30% of the way toward it, so the object lags behind its owner's path. When flying to a
 * goal, it despawns once close enough. The static ALL_FOLLOWINGOBJECTS list tracks live instances
 * through spawn, despawn and destroy.
 */
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using UnityEngine;

public class FollowingObjectComponent : PoolSpawned {
    /// <summary>
    /// Shared by all instances: it is added to in OnSpawned and removed from in OnDespawned or
    /// OnDestroy.
    /// </summary>
    public static List<FollowingObjectComponent> ALL_FOLLOWINGOBJECTS = new List<FollowingObjectComponent>();
    [SoundGroup]
    public string SpawnSound;
    [SoundGroup]
    public string PickupSound;
    public int myNumQueuedPositions = 5;
    public float myFollowDistance = 0.5f;
    public float myForceOnSpawn = 1.0f;
    public enum FollowingObjectState { OnGround, Following, FlyingToGoal };
    public ObjectCollector currentOwner { get; set; }

    private Queue<Vector2> myParentPositions;
    protected FollowingObjectState myState;
    GameObject myGoalGameObject;

    public GameObject deliveryFXPrefab;

    protected virtual void Awake() {
    }

	protected virtual void OnSpawned () {
        base.OnSpawned();
        myGoalGameObject = null;
        // A fresh queue on each spawn keeps positions from a previous life out of the path.
        myParentPositions = new Queue<Vector2>();
        myState = FollowingObjectState.OnGround;
        MasterAudio.PlaySound3DAtTransformAndForget(SpawnSound, this.transform);
        ALL_FOLLOWINGOBJECTS.Add(this);
    }

    protected virtual void OnDespawned () {
        base.OnDespawned();
        ALL_FOLLOWINGOBJECTS.Remove(this);
    }

    void OnDestroy() {
        if (ALL_FOLLOWINGOBJECTS.Contains(this)) {
            ALL_FOLLOWINGOBJECTS.Remove(this);
        }
    }

    public void SetGoalGameObject(GameObject aGoalObject) {
        myGoalGameObject = aGoalObject;
    }

    public void SetState(FollowingObjectState aNewState) {
        myState = aNewState;
        switch(aNewState) {
            case FollowingObjectState.OnGround:
                // Clear out my parent positions so that when I am put on aground again, I'm dead there
                myParentPositions.Clear();
                break;
            case FollowingObjectState.Following:
                MasterAudio.PlaySound3DAtTransformAndForget(PickupSound, this.transform);
                break;



        }
    }

    public bool IsOnGround() {
        return myState == FollowingObjectState.OnGround;
    }

    public bool IsFlyingToGoal() {
        return myState == FollowingObjectState.FlyingToGoal;
    }

    public void UpdateParentPosition(Vector2 aNewPos) {
        // Before the first OnSpawned the queue is null, and the position is dropped.
        if(myParentPositions != null) {
            myParentPositions.Enqueue(aNewPos);
        }
    }

    // Update is called once per frame
    protected virtual void Update () {
        // Starting the goal at the current position means the OnGround case moves nothing.
        Vector3 goalPosition = gameObject.transform.position;
        switch(myState) {
            case FollowingObjectState.OnGround:
                break;
            case FollowingObjectState.FlyingToGoal:
                // Check if it's close enough to the goal game object to be dispawned
                if(((myGoalGameObject.transform.position - gameObject.transform.position).sqrMagnitude < 0.1f)) {

                    Delivered();

                    EZ_Pooling.EZ_PoolManager.Despawn(gameObject.transform);
                }
                // The path point is still taken and the object moved in the same frame as the
                // despawn.
                goalPosition = GetPathPoint();
                break;
            case FollowingObjectState.Following:
                goalPosition = GetPathPoint();
                break;
        }
        // Moves 30% of the remaining distance each frame, so a point 10 units away is closed by 3
        // units this frame. The rate depends on frame rate.
        gameObject.transform.position = Vector3.Lerp(transform.position, goalPosition, 0.3f);
    }

    private void Delivered()
    {
        if(deliveryFXPrefab)
        {
            GameObject go = EZ_Pooling.EZ_PoolManager.Spawn(deliveryFXPrefab.transform, this.transform.position, this.transform.rotation).gameObject;
            // The effect copies this object's scale.
            go.transform.localScale = this.transform.localScale;
        }
    }

    Vector2 GetPathPoint() {

        // With more than one point queued, the oldest is removed, so the object runs behind by the
        // queue length. For example, [a,b,c] returns a and leaves [b,c]. A single point is only
        // peeked, so the object settles there. An empty queue gives the world origin.
        if(myParentPositions.Count > 1) {
            return myParentPositions.Dequeue();
        } else if(myParentPositions.Count > 0) {
            return myParentPositions.Peek();
        } else {
            return Vector2.zero;
        }
    }
}
