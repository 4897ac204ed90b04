/*
 * Turns a WeaponPickup into a melee weapon. Fire starts a swipe, and FixedUpdate rotates the
 * weapon through an arc over fireRate seconds while it is lethal. The end of a swipe can start a
 * block and a charge shot. While blocking or charging, the weapon is held in a guard pose beside
 * the holder and UpdateTransform stops aiming it. OnTriggerEnter2D spends guard life on Deadly
 * hits and destroys, reflects or returns bullets. ReleaseTrigger ends the block and launches any
 * charged bullet.
 */
using UnityEngine;

public class MeleeWeapon : WeaponPickup 
{
	//EXPORTS
	public override void Fire(GameObject _instigator, Vector3 origin, Vector3 destination)
	{
		triggerDown = true;
		if(_playmakerOverride)
		{
			if(_weaponFSM != null)
			{
				_weaponFSM.SendEvent("FireWeapon");
			}
			return;
		}
		
		if(isBlocking || isCharging )return;
		// The cooldown counts from the start of the last swipe, and FireRateTimer, advanced by the
		// base Update, must also exceed fireRate; with 0.25 and 1.0, the fire rate is the tighter
		// limit.
		if (Time.time - swipeTimeStart >= myCooldown)
		{
			Instigator = _instigator;
			if(FireRateTimer > fireRate) 
			{
				if(_weaponFSM != null)
				{
					_weaponFSM.SendEvent("FireWeapon");
				}
				
				swipeDirection = destination;
				FireRateTimer = 0;
				// Swipe only flags the request; the arc starts on the next FixedUpdate.
				Swipe();
			}
		}
	}
	//METHODS METHODS METHODS METHODS METHODS METHODS METHODS METHODS METHODS METHODS METHODS METHODS METHODS METHODS METHODS METHODS METHODS 
	
	//FUNCTIONS 
	public float swordArcAngle = 30;
	private bool startSwipe;
	private bool isLethal;
	public float myCooldown = .25f;
	private Vector3 swipeDirection;
	
	private bool canDoChargeShot;
	private bool canBlock;
	public bool CanBlock;
	public bool CanDoChargeShot;
	public float guardHeight;
	public float guardDistance;
	public float guardAngle;
	public float chargeShotDelay;
	
	/// <summary>
	/// Blocked Deadly hits the guard absorbs before it breaks.
	/// </summary>
	public int maxGuardLife = 1;
	public float guardCooldownTime = 1.0f;
	private int currentGuardLife;
	
	private Quaternion originalRotation;
	private Quaternion beginningSwordArc;
	private Quaternion endSwordArc;
	
	private bool isBlocking;
	private bool isCharging;
	private float swipeTimeStart;
	
	protected virtual void OnSpawned()
	{
		base.OnSpawned();
		
		// Resets swipe and guard state so a reused pooled weapon starts idle.
		startSwipe = false;
		isLethal = false;
		canDoChargeShot = CanDoChargeShot;
		canBlock = CanBlock;
		currentGuardLife = maxGuardLife;
		isBlocking = false;
		
		
	}
	void Start()
	{
		ammoCount = 1;
		canDoChargeShot = CanDoChargeShot;
		canBlock =  CanBlock;
		currentGuardLife = maxGuardLife;
	}
	
	void Update()
	{
		base.Update();
		
		if(dropped)
		{
			isLethal = false;
		}
	}
	
	void FixedUpdate()
	{
		// The swipe runs first so that a swipe finishing this step can enter its block, which
		// BlockUpdate then positions in the same step.
		SwipeUpdate();
		BlockUpdate();
		UpdateChargeShot();
	}
	
	void SwipeUpdate()
	{
		if(isBlocking || isCharging)
		{
			return;
		}
		
		if(startSwipe && !isSwiping)//start swipping forward to center of screen
		{

			swipeTimeStart = Time.time;
			isSwiping = true;
			startSwipe = false;
			
			originalRotation = transform.localRotation;
			Vector3 tempEuler = originalRotation.eulerAngles;

			// Example: from z 10 with swordArcAngle 30, the arc runs from 40 to 40 - 59 = -19.
			tempEuler.z = tempEuler.z + swordArcAngle;
			beginningSwordArc = Quaternion.Euler(tempEuler);

			tempEuler.z = tempEuler.z - (swordArcAngle*2 -1);
			endSwordArc = Quaternion.Euler(tempEuler);

			//the arc quaternions are created from the euler angles of the current orientation +/- the arc angle
			
			if(transform.localRotation.eulerAngles.z >= 90 && transform.localRotation.eulerAngles.z <= 270)
			{
				// For left-facing angles, where the base class flips scale.y, the arc ends swap so
				// the sweep runs the other way round.
				Quaternion temp = beginningSwordArc;
				beginningSwordArc = endSwordArc;
				endSwordArc = temp;
			}

		}
		if(isSwiping)
		{
			// Progress is elapsed time over fireRate, so a swipe lasts fireRate seconds; Slerp
			// clamps t above 1.
			float arcProgress = (Time.time - swipeTimeStart) / fireRate;
			Quaternion arcRotation = Quaternion.Slerp(beginningSwordArc , endSwordArc, arcProgress);
			transform.localRotation = arcRotation;
			if(arcProgress >= 1)
			{
				transform.localRotation = originalRotation;
				isSwiping = false;
				PostSwipe();

			}
		}
		else
		{
			isLethal = false;
		}

	}

	private Vector2 find_perp(Vector2 v, float desired_length)
	{

		// Rotates v a quarter turn counter-clockwise, scaled by desired_length; for example, v
		// (1,0) and length 0.5 give (0,0.5).
		return new Vector2(-desired_length*v.y, desired_length*v.x);

	}

	void BlockUpdate()
	{
		if(isBlocking || isCharging )
		{
			float guardDirection = (HolderAngle.x > 0) ? guardHeight : -guardHeight;
			// Example: holder at the origin aiming (1,0), guardDistance 1 and guardHeight 0.5 give
			// (1,0) + (0,0.5) = (1,0.5).
			Vector2 guardWorldVector = HolderPosition + (HolderAngle.normalized * guardDistance) + find_perp(HolderAngle, guardDirection);
			
			transform.position = guardWorldVector;
			
			
			Vector3 rotation = Vector3.zero;
			
			Vector2 rwNormalized = HolderAngle;
			
			// Vector2.Angle is unsigned, 0 to 180; a positive cross z means the aim points below
			// the x axis, so the angle becomes 360 minus it.
			rotation.z = Vector2.Angle(rwNormalized, Vector2.right);
			
			Vector3 cross = Vector3.Cross(rwNormalized, Vector2.right);
			
			if (cross.z > 0)
				rotation.z = 360 - rotation.z;
			
			//For some reason the angle is modified in the opposite way to normal between 90 
			//and 270 degrees.  So this code adjusts for that times.
			Debug.Log("melee angle" + rotation.z);
			// Offsets the blade a quarter turn from the aim angle, adding on the right half and
			// subtracting on the left; aiming up (90) becomes 0.
			rotation.z += (rotation.z < 90 || rotation.z > 270) ? 90: -90;

			transform.localRotation = new Quaternion() {eulerAngles = rotation};

			//get the scale to see if its flipped.
			Vector3 scale = OriginScale;
			scale.y = (rotation.z < 90 || rotation.z > 270) ? 1: -1;
			transform.localScale = scale;
		}
	}
	
	public void PostSwipe()
	{
		if(canBlock)
		{
			isBlocking = true;
		}
		
		StartChargeShot();
	}
	
	
	public override void ReleaseTrigger()
	{
		base.ReleaseTrigger();
		isBlocking = false;
		ReleaseChargeShot();
		transform.position = HolderPosition;
	}
	private Bullet chargedShotBullet;
	void UpdateChargeShot()
	{
		if(chargedShotBullet)
		{
			Vector2 point = HolderPosition;
			point += (HolderAngle.normalized * muzzleOffset);
			
			Quaternion angle = Quaternion.FromToRotation(Vector3.back, HolderAngle);
			
			chargedShotBullet.transform.position = point;
			chargedShotBullet.transform.rotation = angle;
			chargedShotBullet.direction = HolderAngle;
		}
	}
	void StartChargeShot()
	{
		if(canDoChargeShot)
		{
			if(!isCharging)
			{
				isCharging = true;
				// The bullet appears only after chargeShotDelay, and releasing earlier cancels its
				// creation.
				Invoke("CreateChargedShot", chargeShotDelay);
			}
			
		}
	}
	
	void CreateChargedShot()
	{
		if (bulletPrefab)
		{
			Vector2 point = HolderPosition;
			point += (HolderAngle.normalized * muzzleOffset);
			
			Quaternion angle = Quaternion.FromToRotation(Vector3.back, HolderAngle);
			
			GameObject projectileGo = EZ_Pooling.EZ_PoolManager.Spawn(bulletPrefab.transform, point, angle).gameObject;
			if (projectileGo)
			{
				Bullet bullet = projectileGo.GetComponent<Bullet>();
				if (bullet)
				{
					bullet.instigator = Instigator;
					bullet.direction = HolderAngle;
					
					chargedShotBullet = bullet;
					// The held bullet stays frozen and harmless until ReleaseChargeShot restores
					// speed and lethality.
					chargedShotBullet.bulletSpeed = 0;
					chargedShotBullet.IsLethal = false;
				}
			}
		}
		else
		{
			Debug.LogError("CreateProjectile bulletPrefab == null");
		}
	}
	
	void ReleaseChargeShot()
	{
		if(isCharging)
		{
			isCharging = false; //this will release the chargeshot
			CancelInvoke("CreateChargedShot");
			if(chargedShotBullet != null)
			{
				// Speed is read from the prefab because the spawned copy's speed was zeroed.
				chargedShotBullet.bulletSpeed = bulletPrefab.GetComponent<Bullet>().bulletSpeed;
				chargedShotBullet.IsLethal = true;
			}
			chargedShotBullet = null;
		}
	}
	
	void Swipe()
	{
		startSwipe = true;
		isLethal = true;
	}
	
	private void ResetBlock()
	{
		canBlock = CanBlock;
		currentGuardLife = maxGuardLife;
	}
	
	protected override void CreateProjectile(GameObject instigator, Vector3 origin, Vector3 destination)
	{
		
	}
	
	void PlayBlockSound()
	{
		
	}
	
	void PlayKillSound()
	{
		
	}
	
	
	public virtual void OnTriggerEnter2D(Collider2D coll) 
	{
		// A lethal swipe kills any player it touches except the holder.
		if(isLethal && coll.gameObject.layer == BSLayers.Player)
		{  
			//player hit by bullet, do same thing as a bullet collision without the projectle direction
			if(Instigator != coll.gameObject)
			{
				SlothController slothController = coll.gameObject.GetComponent<SlothController>();
				if(slothController)
				{
					PlayKillSound();
					slothController.PlayDeathAnimation(Instigator, "RainbowDeath", false);
				}
			}
		}
		else if(isLethal  || isBlocking) // sword important collisions
		{
			if(coll.CompareTag("Deadly"))
			{
				if(isBlocking)
				{
					// Each blocked hit costs one guard life. At zero the guard drops, and blocking
					// returns with full life after guardCooldownTime.
					currentGuardLife--;
					if(currentGuardLife <= 0 )
					{
						isBlocking = false;
						canBlock = false;
						Invoke("ResetBlock", guardCooldownTime);
					}
				}

				Bullet bullet = coll.gameObject.GetComponent<Bullet>();
				if(bullet)
				{
					//check if its bullet, if it is, do something to it; null for everyone else, so it shouldn't be a problem.
					if(bullet.swordCanDestroy)
					{
						EZ_Pooling.EZ_PoolManager.Despawn((bullet).transform);	
					}
					else if(bullet.swordCanReflect)
					{
						// A blocking guard reflects the bullet using the collider; a swipe sends
						// it back with DoReturn.
						if(isBlocking)
						{
							bullet.DoReflect(Instigator, coll);
						}
						else
						{
							
							bullet.DoReturn(Instigator);
						}
						
					}
					
				}
			}
		}
	}
	
	public override void UpdateTransform(Vector2 position, Vector3 angle)
	{
		HolderAngle = angle;
		HolderPosition = position;
		
		// Holder position and angle are still recorded so the guard and the charged bullet track
		// the holder, but the rotation is left to the swipe or guard code.
		if(isSwiping || (canBlock && isBlocking) || (canDoChargeShot && isCharging))
		{
			return;
		}
		
		base.UpdateTransform(position, angle);
	}
}
