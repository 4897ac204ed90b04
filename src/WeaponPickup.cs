/*
 * Base for pooled weapons that lie in the level as pickups and fire when held. A holder calls
 * Pickup to parent it, UpdateTransform each step to aim and flip it, Fire to shoot and
 * ReleaseTrigger to stop. Fire gates shots by fireRate and ammo and hands spawning to the
 * subclass's CreateProjectile. Drop unparents the weapon and despawns it at once when it is out of
 * ammo, or after droppedDestroyTimer otherwise. A static list collects spawned pickups through the
 * spawn, despawn and destroy callbacks.
 */
using UnityEngine;
using System.Collections.Generic;

public abstract class WeaponPickup : PoolSpawned 
{
	//CONSTANTS
	public static List<WeaponPickup> ALL_WEAPONPICKUPS = new List<WeaponPickup>();

	//EXPORTS
	public int ammoCount;
	public GameObject bulletPrefab;

	public bool isSwiping = false;
	public float fireRate = 1.0f;
	public bool dropped = true;
	public string uiWeaponName = "Unnamed Weapon";
	public float muzzleOffset = 0.2f;
	public float droppedDestroyTimer = 10.0f;
	public float myKickbackForce = 0;
	public float myWeaponPlayerDrag = 1;
	public bool weaponCanSlow;
	public bool slowDown;
	public bool triggerDown;
	public bool turnImpeded;
	public float turnRate;
	public Sprite[] myExtraSprites;
	
	//FIELDS FIELDS FIELDS FIELDS FIELDS FIELDS FIELDS FIELDS FIELDS FIELDS FIELDS FIELDS FIELDS FIELDS FIELDS FIELDS FIELDS FIELDS FIELDS 
	
	protected float FireRateTimer = 0;
	protected Vector3 OriginScale;
	private Vector2 _targetDirection = Vector2.zero;
	private SpriteRenderer _spriteRenderer;
	protected GameObject Instigator;
	protected CamShake CamShake;
	protected Vector2 HolderPosition;
	protected Vector2 HolderAngle;
	public int currentAmmo;
	private Transform _shadow;

	protected PlayMakerFSM _weaponFSM;
	[SerializeField] protected bool _playmakerOverride = false;
	
	//METHODS METHODS METHODS METHODS METHODS METHODS METHODS METHODS METHODS METHODS METHODS METHODS METHODS METHODS METHODS METHODS 
	public void Awake()
	{
		CamShake = GetComponent<CamShake>();
		_spriteRenderer = GetComponent<SpriteRenderer>();	
		_weaponFSM = GetComponent<PlayMakerFSM>();
		_shadow = transform.Find("shadow");
		
		OriginScale = transform.localScale;
		
		// Ammo for the first life; OnSpawned refills it on each reuse.
		currentAmmo = ammoCount;
	}

	protected virtual void OnSpawned()
	{
		base.OnSpawned();
		dropped = true;

		// Picks a random sprite variant per spawn; integer Random.Range excludes its max.
		if(myExtraSprites.Length > 0)
		{
			int extraSpriteChoice = Random.Range(0, myExtraSprites.Length);
			if(extraSpriteChoice < myExtraSprites.Length)
			{
				_spriteRenderer.sprite = myExtraSprites[extraSpriteChoice];
			}
		}
		
		currentAmmo = ammoCount;
		
		ALL_WEAPONPICKUPS.Add(this);
	}
	
	protected virtual void OnDespawned()
	{
		base.OnDespawned();
		ALL_WEAPONPICKUPS.Remove(this);
	}

	void OnDestroy()
	{
		if(ALL_WEAPONPICKUPS.Contains(this))
		{
			ALL_WEAPONPICKUPS.Remove(this);
		}
	}
	
	void DoDespawn()
	{
		EZ_Pooling.EZ_PoolManager.Despawn(transform);
	}
	
	public void Update()
	{
		FireRateTimer += Time.deltaTime;
	}
	
	public virtual void Fire(GameObject _instigator, Vector3 origin, Vector3 destination)
	{
		Instigator = _instigator;
		if(_playmakerOverride)
		{
			if(_weaponFSM != null)
			{
				_weaponFSM.SendEvent("FireWeapon");
			}
			return;
		}
		
		// With fireRate 1.0, a shot needs more than a second of accumulated deltaTime; an empty
		// weapon still resets the timer and sends the FSM event, but fires nothing.
		if(FireRateTimer > fireRate)
		{
			triggerDown = true;
			FireRateTimer = 0;

			if(currentAmmo > 0)
			{
				// Pushes the shooter opposite the aim, with force scaled by the aim vector's
				// length.
				AddKickback(_instigator, destination);
				CreateProjectile(Instigator, origin, destination);
				currentAmmo--;
				Debug.DrawRay(origin, destination, Color.red, 2);

			}
			
			if(_weaponFSM != null)
			{
				_weaponFSM.SendEvent("FireWeapon");
			}
		}
	}
	
	public void AddKickback(GameObject _instigator, Vector3 direction)
	{
		if(myKickbackForce > 0)
		{
			Rigidbody2D rb2d = _instigator.GetComponent<Rigidbody2D>();
			if(rb2d != null)
			{
				rb2d.AddForce(direction*-myKickbackForce);
			}
		}
	}
	
	public void Pickup(Transform parentTransform)
	{
		if(_playmakerOverride)
		{
			return;
		}
		
		if (parentTransform == null)
		{
			Debug.LogError("Null Parent tried to pick up " + gameObject.name);
		}
		
		dropped = false;
		gameObject.layer = BSLayers.Weapon;
		SetSortingLayer("Weapon");
		
		transform.parent = parentTransform;
		transform.localPosition = Vector3.zero;
		transform.localRotation = Quaternion.identity;
		transform.localScale = new Vector3(1, 1, 1);
		
		UpdateShadow();
		// Cancels a despawn timer left by an earlier Drop so a held weapon isn't removed.
		CancelInvoke("DoDespawn");
	}
	
	public virtual void ReleaseTrigger()
	{
		triggerDown = false;
	}

	public void SetSortingLayer(string _sortingLayer)
	{
		_spriteRenderer.sortingLayerName = _sortingLayer;
	}
	
	private void UpdateShadow()
	{
		if(_shadow)
		{
			_shadow.gameObject.SetActive(dropped);
		}
	}
	
	public virtual void UpdateTransform(Vector2 position, Vector3 angle)
	{
		HolderAngle = angle;
		HolderPosition = position;
		
		Vector3 rotation = Vector3.zero;
		
		Vector2 rwNormalized = HolderAngle; //should already be normalized
		
		// Example: aim (0,-1) gives 90, and the positive cross z maps it to 270.
		rotation.z = Vector2.Angle(rwNormalized, Vector2.right);
		Vector3 cross = Vector3.Cross(rwNormalized, Vector2.right);
		
		if (cross.z > 0)
			rotation.z = 360 - rotation.z;
		
		_targetDirection = rotation;
		
		if(turnImpeded && triggerDown)
		{
			// While the trigger is held on a turn-impeded weapon, the angle moves only
			// turnRate*deltaTime of the way toward the target per call.
			rotation.z = Mathf.LerpAngle(transform.localRotation.eulerAngles.z, rotation.z, (turnRate *Time.deltaTime));
		}
		
		transform.localRotation = new Quaternion() {eulerAngles = rotation};
		
		Vector3 scale = OriginScale;
		// Angles from 90 to 270 mirror the sprite's y scale.
		scale.y = (rotation.z < 90 || rotation.z > 270) ? 1: -1;
		transform.localScale = scale;
	}
	
	public void PickUpAmmo()
	{
		currentAmmo++;
	}
	
	public void Drop()
	{
		transform.parent = null;
		dropped = true;
		gameObject.layer = 0;
		SetSortingLayer("Pickup");
		UpdateShadow();
		
		transform.localRotation = Quaternion.identity;
		transform.localScale = new Vector3(1, 1, 1);
		
		// An empty weapon vanishes on drop; otherwise it stays as a pickup for droppedDestroyTimer
		// seconds unless picked up again.
		if(currentAmmo <= 0)
		{
			EZ_Pooling.EZ_PoolManager.Despawn(transform);
		}
		else
		{
			Invoke("DoDespawn", droppedDestroyTimer);
		}
	}
	
	protected abstract void CreateProjectile(GameObject instigator, Vector3 origin, Vector3 destination);
}
