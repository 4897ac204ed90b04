/*
 * Pooled projectile that Update moves at bulletSpeed along direction, turns to face its travel and
 * despawns once it is bulletRange from where it spawned. OnTriggerEnter2D lets it pass through
 * friendly spawn protectors. It bounces off obstacles, protectors and shields through DoReflect
 * while bounces remain, and otherwise ends in a hit effect and a despawn. When it hits a player it
 * plays the death animation for instigator. GetBulletHit supplies the point and normal used by
 * both the hit effect and the reflection.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

public class Bullet : MonoBehaviour {
   [System.NonSerialized]
   public Vector2 direction = new Vector3(0, 1, 0);
   public float bulletSpeed = 10;
   public float bulletRange = 5000;
   [System.NonSerialized]
   public GameObject instigator;
   public bool swordCanDestroy;
   public bool swordCanReflect;
   public GameObject BulletHitEffect;
   public bool mHitEffectOnKill;

   public int numBounces;
   public bool StickInWall = false;

   public GameObject trailPrefab;
   public bool IsLethal = true;

   [SoundGroup]
   public string RicochetSound;

   [SoundGroup]
   public string KillSound;

   /// <summary>
   /// Bounces left in the current use; OnSpawned refills this from numBounces.
   /// </summary>
   int _currentNumBounces;

   bool _moves = true;
   bool _damages = true;
   
   private GameObject _trail;

   [System.NonSerialized]
   public Rigidbody2D rb;

   Vector3 _originPosition;
   BoxCollider2D _boxCollider;

   [System.NonSerialized]
   public bool KillFriendly;
   /// <summary>
   /// The value KillFriendly returns to on each spawn, since a bounce can switch it on.
   /// </summary>
   [SerializeField]
   bool _originalKillFriendly;
   [SerializeField]
   bool killFriendlyOnBounce = false;

  void Awake ()
  {
	rb = GetComponent<Rigidbody2D>();
	_boxCollider = GetComponent<BoxCollider2D>();
  }

   void OnSpawned()
   {
      KillFriendly = _originalKillFriendly;
      IsLethal = true;
      _currentNumBounces = numBounces;
      // Range is measured from the spawn point, not from the instigator.
      _originPosition = transform.position;
      if (trailPrefab != null)
      {
         _trail = EZ_Pooling.EZ_PoolManager.Spawn(trailPrefab.transform, Vector3.zero, Quaternion.identity).gameObject;
         _trail.transform.parent = transform;
         _trail.transform.localPosition = Vector3.zero;

         ParticleSystem _p = _trail.GetComponent<ParticleSystem>();
         if (_p)
         {
            _p.Play();
         }
      }
   }

   void OnDespawned()
   {
      if (_trail)
      {
         // The trail is detached and left to its own DestroyMe timer, set to twice the trail or
         // particle time, so its tail outlives the bullet.
         _trail.transform.parent = null;
         DestroyMe _destroyMe = _trail.GetComponent<DestroyMe>();
         if (_destroyMe)
         {
            TrailRenderer _t = _trail.GetComponent<TrailRenderer>();
            if (_t)
            {
               _destroyMe.StartDespawnTimer(_t.time * 2);
            }
            ParticleSystem _p = _trail.GetComponent<ParticleSystem>();
            if (_p)
            {
               _p.Stop();
               _destroyMe.StartDespawnTimer(_p.time * 2);
            }
         }

         _trail = null;
      }

   }

	void Update () 
	{
      float _moveSpeed = _moves ? bulletSpeed : 0;
      // With _moves false the velocity is zero, but rotation and the range check still run.
      rb.velocity = direction * _moveSpeed;

      //Sets Rotation
      Vector3 _euler = Vector3.zero;
      // Vector2.Angle is unsigned (0 to 180), so the sign of the cross product's z separates
      // downward directions; for example, (0,-1) gives 90 and z = 1, so the angle becomes 270.
      _euler.z = Vector2.Angle(direction, Vector2.right);

      //Fix based on cross product
      Vector3 inWorldSpace = Vector3.Cross(direction, Vector2.right);
      if (inWorldSpace.z > 0)
        _euler.z = 360 - _euler.z;

      Quaternion _q = new Quaternion();
      _q.eulerAngles = _euler;

      transform.localRotation = _q;

      // Despawn when too far from the origin
      if ((transform.position - _originPosition).sqrMagnitude > bulletRange * bulletRange)
      {
         // The squared comparison avoids a square root; the default range of 5000 is compared
         // against 25,000,000.
         EZ_Pooling.EZ_PoolManager.Despawn(transform);
      }
   }

   public virtual void OnTriggerEnter2D(Collider2D coll)
   {
      if (IsLethal == false)
         return;

      int _collLayer = coll.gameObject.layer;

      if (_collLayer == BSLayers.Obstacle || 
          _collLayer == BSLayers.SpawnProtector ||
          _collLayer == BSLayers.Shield)
      {
         // A bullet passes through a spawn protector that belongs to its instigator's own team.
         if (_collLayer == BSLayers.SpawnProtector)
         {
            SpawnProtector _protector = coll.gameObject.GetComponent<SpawnProtector>();
            if (_protector != null)
            {
               SlothController _s = instigator.GetComponent<SlothController>();
               if (_s && _protector.GetTeam() == _s.mySpawner.myTeam)
               {
                 return;
               }
            }
         }

         // While bounces remain the bullet reflects instead of despawning, and with
         // killFriendlyOnBounce any bounce also turns on KillFriendly, which is passed to
         // PlayDeathAnimation.
         if (_currentNumBounces > 0)
            {
               if(killFriendlyOnBounce)
               {
                  KillFriendly = true;
               }
               _currentNumBounces--;
               DoReflect(instigator, coll);
               return;
            }

         PlayHitEffect();
         //destroy the bullet
         EZ_Pooling.EZ_PoolManager.Despawn(transform);
      }
      else if (coll.gameObject.layer == BSLayers.Player)
      {
         // Once at least one bounce has happened with killFriendlyOnBounce set, the bullet can hit
         // its own instigator; otherwise the instigator is skipped.
         bool _stillFriendlyToInstigator = killFriendlyOnBounce && _currentNumBounces < numBounces;
         if (_stillFriendlyToInstigator || instigator != coll.gameObject)
         {
            if (mHitEffectOnKill)
            {
               PlayHitEffect();
            }
            SlothController _slothController = coll.gameObject.GetComponent<SlothController>();

            if (_slothController && _damages)
            {
               MasterAudio.PlaySound3DAtTransformAndForget(KillSound, transform);
               _slothController.PlayDeathAnimation(instigator, "RainbowDeath", KillFriendly);
            }

            // The bullet despawns on any player it does not skip, even when _damages is false or
            // no SlothController is found.
            EZ_Pooling.EZ_PoolManager.Despawn(transform);
         }
      }
   }

   private void PlayHitEffect()
   {
      if (BulletHitEffect)
      {
         MasterAudio.PlaySound3DAtTransformAndForget(RicochetSound, transform);
         // Unlike the mask in DoReflect, this one includes players, so the effect can land on a
         // player hit.
         int _layerMask = (1 << BSLayers.Obstacle | 1 << BSLayers.Player | 1 << BSLayers.SpawnProtector | 1 << BSLayers.Shield);

         RaycastHit2D _hit = GetBulletHit(_layerMask);
         if (_hit)
         {

            var _rot = transform.rotation;
            // With StickInWall the effect keeps the bullet's rotation; otherwise the effect's
            // right axis is turned onto the surface normal.
            if (!StickInWall)
            {
               _rot = Quaternion.FromToRotation(Vector3.right, _hit.normal);
            }
            GameObject _g = EZ_Pooling.EZ_PoolManager.Spawn(BulletHitEffect.transform, _hit.point, _rot).gameObject;
            Explosion _e = _g.GetComponent<Explosion>();
            if (_e)
            {
               // Explosions spawned by the hit effect pass the same instigator to
               // PlayDeathAnimation.
               _e.Instigator = instigator;
            }
         }
         else
         {
            Debug.LogError(name + " Raycast failed");
         }
      }
   }

   private RaycastHit2D GetBulletHit(int layer)
   {
      int _layerMask = layer;
      float _playerRadius = .1f;
      float _playerHeight = .25f;
      Vector2 _startPos = transform.position;

      if (_boxCollider)
      {
         _playerRadius = _boxCollider.bounds.extents.x;
         _playerHeight = _boxCollider.bounds.extents.y;
         _startPos = _boxCollider.bounds.center;
      }
      else
      {
         Debug.LogError(gameObject.name + " doesn't have a 2dBoxCollider.  Raycast failed.");
      }

      Vector2 _dir = transform.TransformDirection(Vector3.right);
      // The circle cast starts one half-width behind the collider centre, uses the half-height as
      // its radius and reaches three half-widths ahead. For example, extents (0.1, 0.05) give a
      // start 0.1 back, a radius of 0.05 and a distance of 0.3. Without a BoxCollider2D the
      // defaults of 0.1 and 0.25 are used around the transform.
      Vector2 _origin = _startPos + _dir.normalized * (_playerRadius) * -1;

      float lookAheadMultiplier = 3f;

      RaycastHit2D _hit = Physics2D.CircleCast(_origin, _playerHeight, _dir.normalized, (_playerRadius) * lookAheadMultiplier, _layerMask);
      return _hit;
   }

   public void DoReturn(GameObject newInstigator)
   {
      if(newInstigator != null)
      {
         MasterAudio.PlaySound3DAtTransformAndForget(RicochetSound, transform);

         instigator = newInstigator;
       
         // Reverses travel without a raycast; a null newInstigator leaves the bullet unchanged.
         direction = -direction;
      }
   }

   public void DoReflect(GameObject newInstigator, Collider2D coll)
   {
      if (newInstigator != null)
      {
         MasterAudio.PlaySound3DAtTransformAndForget(RicochetSound, transform);

         instigator = newInstigator;

         int _layerMask = (1 << BSLayers.Obstacle | 1 << BSLayers.SpawnProtector | 1 << BSLayers.Shield);

         RaycastHit2D _hit = GetBulletHit(_layerMask);

         if (_hit)
         {
            Vector2 _normFacingDirection = transform.TransformDirection(Vector3.right);
            // Reflects the facing vector as d - 2(d·n)n; for example, facing (1,0) against normal
            // (-1,0) gives (-1,0).
            direction = -2 * (Vector2.Dot(_normFacingDirection, _hit.normal) * _hit.normal) + _normFacingDirection;

            if (_boxCollider)
            {
              Vector2 _offsetTransform = transform.position;
              // Moves the bullet two half-widths along its new direction, off the surface it
              // struck.
              transform.position = _offsetTransform + direction.normalized * (_boxCollider.bounds.extents.x * 2f);
            }
         }
         else
         {
            Debug.LogError(name + " reflect Raycast failed");
         }
      }
   }

   public void SetBulletMovesAndDamages(bool aBool)
   {
      // Passing false freezes the bullet and stops kills, though hitting a player still despawns
      // it.
      _moves = aBool;
      _damages = aBool;
   }
}
