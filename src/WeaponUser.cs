/*
 * Connects a sloth to its held WeaponPickup. Each Update keeps the weapon and reticle placed along
 * the last aim direction. Then, while input is enabled and the sloth is alive, it reads the fire,
 * pickup and drop buttons. A pickup is remembered only while the sloth overlaps a dropped one, and
 * equipping drops the current weapon first. It also applies a weapon's slowdown drag, gives
 * no-ammo feedback, and offers helpers for aiming at a point and reading ammo and bullet speed.
 */
using UnityEngine;
using EZ_Pooling;
using DarkTonic.MasterAudio;

public class WeaponUser : MonoBehaviour {
    public WeaponPickup myWeapon;
    public Animator myNoAmmoAnim;
    public GameObject ReticlePrefab;

    private bool _playedNoAmmoSound;

    private WeaponPickup _weaponPickupInRange;
    private SlothController _slothController;
    private Reticle _reticle;

    private bool _wasSlow;

    [SoundGroupAttribute]
    public string NoAmmoSound;

    public WeaponPickup WeaponInRange {
        // Unity's == treats a destroyed object as null, so this hands out a real null instead of a
        // destroyed reference.
        get { return _weaponPickupInRange != null ? _weaponPickupInRange : null; }
    }

    private void Awake() {
        _slothController = GetComponent<SlothController>();
        _reticle = GetComponentInChildren<Reticle>();
    }

    private void Update() {
        if (_slothController == null) {
            Debug.LogError("WeaponUser Update - _slothController == null");
            return;
        }

        // This block runs before the alive check below, so a dead sloth with input enabled still
        // has its weapon and reticle placed.
        if (myWeapon && _slothController.InputEnabled) {
            if (_reticle != null && !_slothController.isSlowBot) {
                _reticle.SetVisible(true);
            }

            myWeapon.UpdateTransform(this.transform.position, _slothController.previousAimDirection);

            if (_reticle != null) {
                _reticle.SetReticle(new Vector2(_slothController.previousAimDirection.x, _slothController.previousAimDirection.y));
                _reticle.SetColor(_slothController.myTeamInfo.TeamColor);
            }

            Vector3 aimVector = Vector3.zero;
            if (myWeapon.transform.localScale.y < 0) {
                aimVector.y = 180.0f;
            }

            Quaternion weaponAiamRotation = new Quaternion();
            weaponAiamRotation.eulerAngles = aimVector;

            _slothController.spriteRenderer.transform.rotation = weaponAiamRotation;
        } else if (_reticle != null) {
            _reticle.SetVisible(false);
        }

        if (_slothController.GetRewiredPlayer() == null || !_slothController.InputEnabled || !_slothController.IsAlive()) {
            return;
        }

        // weapons that slow the player down while firing
        if (myWeapon != null && myWeapon.weaponCanSlow && myWeapon.slowDown) {
            _wasSlow = true;
            _slothController.SetLinearDrag(myWeapon.myWeaponPlayerDrag);
        } else if (_wasSlow) {
            _wasSlow = false;
            // The first frame after slowing ends calls LerpToOriginalSpeed once with 1; _wasSlow
            // keeps it from repeating every frame.
            _slothController.LerpToOriginalSpeed(1.0f);
        }

        // Firing needs a nonzero aim as well as the held button; otherwise the trigger is released
        // every frame.
        if (_slothController.previousAimDirection.sqrMagnitude > 0.0f
            && _slothController.GetRewiredPlayer().GetButton(BSUI.FireWeapon)) {
            FireWeapon();
        } else if (myWeapon) {
            StopFiring();
        }

        if (_slothController.GetRewiredPlayer().GetButtonDown(BSUI.PickupWeapon)) {
            PickupWeapon();
        }

        if (_slothController.GetRewiredPlayer().GetButtonDown(BSUI.DropWeapon)) {
            DropWeapon();
        }
    }

    public void PickupWeapon() {
        if (CanPickup()) {
            EquipWeapon(_weaponPickupInRange);
            // Clearing the in-range pickup stops a second press from equipping it again.
            _weaponPickupInRange = null;
        }
    }

    public void EquipWeapon(WeaponPickup _weapon) {
        if (_slothController.spriteRenderer == null) {
            Debug.LogError("WeaponUser - PickupWeapon ");
            return;
        }

        // Drops any current weapon so only one is held.
        DropWeapon();

        myWeapon = _weapon;
        myWeapon.Pickup(this.transform);
    }

    public void DropWeapon() {
        if (myWeapon) {
            myWeapon.Drop();
            myWeapon = null;
            if (_reticle != null) {
                _reticle.SetVisible(false);
            }
        }
    }

    private void OnTriggerEnter2D(Collider2D coll) {
        if (coll.CompareTag("Pickup")) 
        {
            var pickup = coll.gameObject.GetComponent<WeaponPickup>();

            if(pickup && pickup.dropped)
            {
                // Only pickups lying dropped are remembered; entering a second one replaces the
                // first.
                _weaponPickupInRange = pickup;
            }
        }
    }

    private void OnTriggerExit2D(Collider2D coll) {
        if (coll.CompareTag("Pickup")) {
            // Leaving a different pickup's trigger keeps the remembered one.
            if (_weaponPickupInRange != null && _weaponPickupInRange.gameObject == coll.gameObject) {
                _weaponPickupInRange = null;
            }
        }
    }

    public float GetBulletVelocity() {
        if (myWeapon) {
            GameObject bulletPrefabObj = myWeapon.bulletPrefab;

            if (bulletPrefabObj) {
                Bullet bullet = bulletPrefabObj.GetComponent<Bullet>();

                if (bullet) {
                    return bullet.bulletSpeed;
                }
            }
        }

        // float.MaxValue stands for no known bullet speed when there is no weapon, bullet prefab
        // or Bullet component.
        return float.MaxValue;
    }

    public void FireWeapon() {
        if (myWeapon) {
            // With an empty weapon, the NoAmmo animation fires on every call, but the sound plays
            // only once until a shot with ammo resets the flag; Fire is still called.
            if (myWeapon.currentAmmo <= 0) {
                if (myNoAmmoAnim) {
                    myNoAmmoAnim.SetTrigger("NoAmmo");
                }

                if (!_playedNoAmmoSound) {
                    MasterAudio.PlaySound3DAtTransformAndForget(NoAmmoSound, this.transform);
                    _playedNoAmmoSound = true;
                }
            } else {
                _playedNoAmmoSound = false;
            }

            myWeapon.Fire(gameObject, this.transform.position, _slothController.previousAimDirection.normalized);
        } else {
            // Firing with no weapon gives the same no-ammo feedback.
            if (myNoAmmoAnim) {
                myNoAmmoAnim.SetTrigger("NoAmmo");
            }

            if (!_playedNoAmmoSound) {
                MasterAudio.PlaySound3DAtTransformAndForget(NoAmmoSound, this.transform);
                _playedNoAmmoSound = true;
            }
        }
    }

    public void StopFiring() {
        if (myWeapon) {
            myWeapon.ReleaseTrigger();
        }
    }


    public void AimWeaponAt(Vector2 anAimPoint, float deflectionAngle = 0.0f) {
        if (myWeapon) {
            Vector2 direction = anAimPoint - (Vector2)this.transform.position;
            // With the sloth at (0,0), a point at (3,4) and no deflection, the direction comes out
            // as (0.6,0.8).
            direction = direction.Rotate(deflectionAngle);
            direction.Normalize();
            // Without a weapon, the aim is left unchanged.
            _slothController.Aim(direction);
        }
    }

    public void AddReticle() {
        if (_reticle == null) {
            // Spawns a reticle only if none was found among the children in Awake or added
            // earlier.
            GameObject obj = EZ_PoolManager.Spawn(ReticlePrefab.transform, Vector3.zero, Quaternion.identity).gameObject;
            if (obj != null) {
                obj.transform.parent = this.transform;
                _reticle = obj.GetComponent<Reticle>();
            } else {
                Debug.LogError("PlayerSloth.AddReticle() Could not instantiate reticle prefab");
            }
        }
    }

    public int GetAmmoCount() {
        if (myWeapon) {
            return myWeapon.currentAmmo;
        }
        return 0;
    }

    public bool CanPickup() {
        // The pickup in range must also be spawned and still lying dropped.
        return _weaponPickupInRange != null && _weaponPickupInRange.spawned && _weaponPickupInRange.dropped;
    }

    public bool PickUpCompatibleAmmo(GameObject ammo) {
        // Matches by reference: the ammo object must be the very bullet prefab the weapon fires.
        if (myWeapon != null && myWeapon.bulletPrefab == ammo) {
            myWeapon.PickUpAmmo();
            return true;
        }

        return false;
    }
}
