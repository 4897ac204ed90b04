/*
 * Adds a charge state to the carried object: while it is being followed it shakes, and held time
 * builds up until it passes shakeTimeNeeded. At that point the state becomes PRIMED and stays
 * there until the object respawns. Each frame the base follow state sets IDLE or SHAKING, and
 * BattleSlothsMain.ColaBombCheck reads IsPrimed.
 */
using DarkTonic.MasterAudio;
using UnityEngine;

public class ColaBombComponent : FollowingObjectComponent {
    public float shakeTime;
    private Animator animator;
    public float shakeTimeNeeded = 20f;

    public enum ColaBombState
    {
        IDLE = 0,
        SHAKING = 1,
        PRIMED = 2

    }
    public ColaBombState CurrentState;

    void Awake () {
        base.Awake();
        animator = GetComponent<Animator>();
    }

    protected virtual void OnSpawned () {
        shakeTime = 0;
        CurrentState = ColaBombState.IDLE;
        animator.SetTrigger("Idle");
        base.OnSpawned();
    }

    protected new void Update() {
        base.Update();

        // FlyingToGoal matches neither case, so the bomb state is left as it is.
        switch(myState) {
            case FollowingObjectState.OnGround:
                SetBombState(ColaBombState.IDLE);
                break;
            case FollowingObjectState.Following:
                SetBombState(ColaBombState.SHAKING);
                break;
        }

        Shake();
    }

    private void Shake ()
    {
        if(CurrentState == ColaBombState.SHAKING)
        {
            // shakeTime is not reset when the bomb is dropped, so time adds up across separate
            // carries. With the default 20, the totals must pass 20 seconds. Only OnSpawned zeroes
            // it.
            shakeTime += Time.deltaTime;
            if (shakeTime > shakeTimeNeeded)
            {
                SetBombState(ColaBombState.PRIMED);
            }
        }
    }

    private void SetBombState(ColaBombState newState) {
        if (newState == CurrentState)
        {
            return;
        }

        if(CurrentState == ColaBombState.PRIMED)
        {
            return;
        }

        CurrentState = newState;

        switch(CurrentState) {
            case ColaBombState.IDLE:
                animator.SetTrigger("Idle");
                break;
            case ColaBombState.SHAKING:
                animator.SetTrigger("Shake");
                break;
            case ColaBombState.PRIMED:
                animator.SetTrigger("Primed");
                break;
        }
    }

    public bool IsPrimed () {
        if (CurrentState == ColaBombState.PRIMED) {
            return true;
        }
        return false;
    }
}
