/*
 * Runs a sloth's hoverboard battery and visuals. Other code calls SetIsSkating to request
 * hovering. While skating, each Update drains the battery by the elapsed seconds; otherwise it
 * refills at rechargeRate. Update also shows or hides the board sprite and trail, and eases the
 * sloth back to normal speed for myHoverEndTime seconds after hovering stops. Emptying the battery
 * locks recharge until AllowRecharge runs rechargeDelay seconds later.
 */
using EZ_Pooling;
using UnityEngine;

public class HoverboardUser : MonoBehaviour
{
    // Public properties used by other scripts ------------------------------------------------ #region
    public float CurrentBatteryPercentage
    {
        // Fraction of a full battery, e.g. 2.5 of 5 seconds left gives 0.5.
        get { return batteryLife / maxBatteryLife; }
    }

    public bool HoverboardOn {
        get
        {
            // Reflects the sprite state that Update last set from isSkating, so it lags a
            // SetIsSkating request until the next Update.
            var spriteRenderer = myHoverboard.GetComponent<SpriteRenderer>();
            if(spriteRenderer != null)
            {
                return spriteRenderer.enabled;
            }

            return false;
        }
    }
    // --------------------------------------------------------------------------------------- #endregion
    protected bool isSkating { get; set; }

    // Life cycle ----------------------------------------------------------------------------- #region
    private void Awake()
    {
        batteryLife = maxBatteryLife;
        mySlothController = GetComponent<SlothController>();
    }

    private void OnSpawned()
    {
        batteryLife = maxBatteryLife;
    }

    private void OnDespawned()
    {
        if (myTrail)
        {
            // Detaches the trail so it stays where it is while the sloth is gone, and has
            // DestroyMe remove it after twice the trail's time; nulling the field makes Update
            // spawn a fresh trail next time.
            myTrail.transform.parent = null;
            var destroyMe = myTrail.GetComponent<DestroyMe>();
            if (destroyMe)
            {
                destroyMe.StartDespawnTimer(myTrail.time * 2);
            }

            myTrail = null;
        }
    }

    private void Update()
    {
        if(myTrail == null && mySlothController.mySpawner != null)
        {
            myTrail = EZ_PoolManager.Spawn(mySlothController.myTeamInfo.HoverboardTrail.transform, Vector3.zero, Quaternion.identity).gameObject.GetComponent<TrailRenderer>();
            myTrail.transform.parent = transform;
            myTrail.transform.localPosition = Vector3.zero;
        }

        UpdateHoverEndTime();

        if (!mySlothController)
        {
            Debug.LogError("HoverboardUser.Update() mySlothController is null");
            return;
        }


        if(isSkating)
        {
            if(myHoverboard != null)
            {
                SpriteRenderer renderer = myHoverboard.GetComponent<SpriteRenderer>();
                if(renderer != null)
                {
                    renderer.enabled = true;
                }
            }

            if (hoverStatusBar != null)
                hoverStatusBar.Percentage = batteryPercentage();

            // The battery is counted in seconds of hovering: a maxBatteryLife of 5 allows 5
            // seconds before it empties.
            batteryLife -= Time.deltaTime;
            if(batteryLife <= 0.0f) // setting the rechargeDelayed bool to true when battery hits zero stops the player from recharging even if not hovering
            {
                batteryLife = 0;
                rechargeDelayed = true;

                // Invoke calls AllowRecharge by name after rechargeDelay seconds; until then the
                // else branch adds no charge and leaves the status bar unchanged.
                Invoke("AllowRecharge", rechargeDelay);
            }
        }
        else
        {
            if (myHoverboard != null)
            {
                SpriteRenderer renderer = myHoverboard.GetComponent<SpriteRenderer>();
                if (renderer != null)
                {
                    renderer.enabled = false;
                }
            }

            if (myDidHover)
            {
                // On the first frame after hovering stops, the countdown restarts at full length,
                // because myDidHover still holds last frame's state.
                myHoverEndTimeLeft = myHoverEndTime;
            }

            if (!rechargeDelayed)
            {
                batteryLife += Time.deltaTime * rechargeRate;
                batteryLife = Mathf.Min(batteryLife, maxBatteryLife);

                if (hoverStatusBar != null)
                {
                    hoverStatusBar.Percentage = batteryPercentage();

                    if (!mySlothController.IsAlive())
                    {
                        hoverStatusBar.Percentage = 1;
                    }
                }
            }
        }

        if (!isSkating && myHoverEndTimeLeft > 0.0f)
        {
            // lerpT rises from 0 toward 1 as the countdown runs: with myHoverEndTime 1 and 0.25
            // left it is 0.75. A myHoverEndTime of 0 sets the countdown to 0, so this branch and
            // its division are skipped.
            float lerpT = (myHoverEndTime - myHoverEndTimeLeft) / myHoverEndTime;
            mySlothController.LerpToOriginalSpeed(lerpT);
        }
        else if (isSkating)
        {
            mySlothController.SetLinearDrag(myLinearDrag);
        }

        // Recording the state after the checks above is what lets the next frame detect the end of
        // a hover.
        myDidHover = isSkating;

        if (myTrail != null)
            myTrail.enabled = isSkating;


        Vector3 scale = defaultScale;
        // Mirrors the status bar's x scale when the sloth is turned about y, e.g. eulerAngles.y of
        // 180 gives x scale -1.
        scale.x = mySlothController.transform.eulerAngles.y > 0.0f ? -defaultScale.x : defaultScale.x;

        if (hoverStatusBar != null)
            hoverStatusBar.transform.localScale = scale;

        Vector3 aimVector = Vector3.zero;
        // The board turns 180 degrees about y whenever the last aim pointed left, whatever the
        // walk direction.
        if (mySlothController.previousAimDirection.x < 0)
        {
            aimVector.y = 180.0f;
        }

        Quaternion hoverboardAiamRotation = new Quaternion();
        hoverboardAiamRotation.eulerAngles = aimVector;

        if (myHoverboard != null)
            myHoverboard.transform.rotation = hoverboardAiamRotation;

    }
    // --------------------------------------------------------------------------------------- #endregion

    public void AllowRecharge()
    {
        rechargeDelayed = false;
    }

    public void SetIsSkating(bool skate)
    {
        // don't allow skating when out of battery
        isSkating = skate && batteryLife > 0.0f;
    }

    public bool GetIsSkating()
    {
        // Returns the hovering state as of the last Update, not the most recent request.
        return myDidHover;
    }

    private void UpdateHoverEndTime()
    {
        if (myHoverEndTimeLeft > 0.0f)
        {
            myHoverEndTimeLeft -= Time.deltaTime;
        }
    }

    public void EquipHoverboard(GameObject _skates)
    {
        if (myHoverboard != null)
        {
            // The previous board goes back to the pool before the new object is taken; the new
            // board is not moved or parented here.
            EZ_PoolManager.Despawn(myHoverboard.transform);
            myHoverboard = null;
        }
        myHoverboard = _skates;
    }

    public float batteryPercentage()
    {
        return batteryLife / maxBatteryLife;
    }

    //-------------------------------------------------------
    public float maxBatteryLife, rechargeRate, rechargeDelay;

    public GameObject myHoverboard;

    public StatusBarUI hoverStatusBar;

    public float myHoverEndTime = 1f;

    public float myLinearDrag = 1f;

    private float batteryLife;
    private bool myDidHover = false;
    private float myHoverEndTimeLeft = 0.0f;
    private SlothController mySlothController;
    private bool rechargeDelayed = false;

    private Vector3 defaultScale = new Vector3(1, 1, 1);
    private TrailRenderer myTrail;
}
