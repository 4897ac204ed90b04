/*
 * Battery-powered beam weapon. Fire either starts a pooled Beam at a cost of startDrain or extends
 * the live one. UpdateBeam drains the battery and grows currentDistance by travelSpeed per second
 * while charge lasts. FixedUpdate raycasts from the muzzle along the rifle's facing up to
 * currentDistance, kills players in the way and ends the drawn beam at the first hit that is not
 * the holder. ReleaseTrigger, dropping the weapon and an empty battery all end in StopBeam.
 */
using UnityEngine;

public class LaserRifle : WeaponPickup {
   /// <summary>
   /// Starts at 1 and is refilled to 1 on each pool spawn.
   /// </summary>
   public float battery = 1;
   public float startDrain = .25f;
   public float drainRate = .05f;
   public float humDelay;
   public float currentDistance = 0;
   public float myBeamKickbackForce = 1;
   public float travelSpeed = 1;

   private GameObject beam;
   public bool beamIsOn = false;
   private Vector2 direction;

   /// <summary>
   /// When false (set by SetDoesDamage), the beam still grows and draws, but it neither kills,
   /// drains the battery nor pushes the holder.
   /// </summary>
   bool myDoesDamage=true;

   void Start()
   {
      ammoCount = 1;
   }

	void Update () 
	{
      if (dropped)
      {
         // Stopping before base.Update ends the beam as soon as the weapon is dropped.
         StopBeam();
      }
      base.Update();
	}

   protected virtual void OnSpawned()
   {
      base.OnSpawned();
      battery = 1;
      currentDistance = 0;
   }

   void FixedUpdate()
	{
		if (beamIsOn)
		{
         if (beam != null  && Instigator != null)
         {
            UpdateBeam();

            if (beam == null)
            {
               return;
            }

            Beam _beam = beam.GetComponent<Beam>();

            if (_beam == null)
            {
               return;
            }
            
            int _layerMask = (1 << BSLayers.Obstacle | 1 << BSLayers.Player | 1 << BSLayers.SpawnProtector | 1 << BSLayers.Shield);

				Vector2 _origin = transform.position;
				// The ray follows the rifle's own rotation, not the destination passed to Fire.
				Vector2 _direction = transform.localRotation * Vector3.right;

				_origin += _direction.normalized * muzzleOffset;

            RaycastHit2D[] _hits = Physics2D.RaycastAll(_origin, _direction, currentDistance, _layerMask);

            Vector2 endPoint = (_origin + _direction.normalized * currentDistance);

            // Hits are read in array order, and the first one that does not belong to the holder
            // ends the beam. A friendly spawn protector is skipped with continue so the ray
            // carries on past it.
            for (int i = 0; i < _hits.Length; ++i)
            {
               RaycastHit2D _hit = _hits[i];

               //if we aren't colliding with ourselves
               if (_hit.collider.gameObject != Instigator.gameObject)
               {
                  if (_hit.collider.gameObject.layer == BSLayers.SpawnProtector && myDoesDamage)
                  {
                     SpawnProtector _protector = _hit.collider.gameObject.GetComponent<SpawnProtector>();
                     if (_protector != null)
                     {
                        SlothController _s = Instigator.GetComponent<SlothController>();
                        if (_s && _protector.GetTeam() == _s.mySpawner.myTeam)
                        {
                           continue;
                        }
                     }
                  }

                  if (_hit.collider.gameObject.layer == BSLayers.Player && myDoesDamage)
                  {
                     SlothController _slothController = _hit.collider.gameObject.GetComponent<SlothController>();

                     if (_slothController)
                     {
                        _slothController.PlayDeathAnimation(Instigator, "NukeDeath", false);
                     }
                  }

                  endPoint = _hit.point;
                  if (beam == null)
                  {
                     return;
                  }
                  _beam.PlayEffect(_hit);
                  _beam.SetPoints(_origin, endPoint);
                  return;
               }
            }
            // With no blocking hit, the beam is drawn to its full current length.
            _beam.SetPoints(_origin, endPoint);
         }
		}
	}

   public override void Fire(GameObject _instigator, Vector3 origin, Vector3 destination)
   {
		Debug.DrawRay(origin, destination, Color.magenta, 1);
      Instigator = _instigator;
      direction = destination;

		// This check runs on every Fire call, so firing with the battery at or below startDrain
		// (0.25 by default) stops an existing beam as well as refusing a new one.
		if (battery > startDrain)
      {
         triggerDown = true;
         if (beam == null)
         {
            currentDistance = 0;
            // Starting costs startDrain up front (for example, 1 - 0.25 leaves 0.75) and resets
            // the beam's length to zero.
            battery -= startDrain;

            Rigidbody2D _rb = Instigator.GetComponent<Rigidbody2D>();

            if (_rb)
            {
               // A one-off kickback using the base myKickbackForce; a held beam pushes with
               // myBeamKickbackForce in UpdateBeam.
               _rb.AddForce(direction * -myKickbackForce);
            }

            beam = EZ_Pooling.EZ_PoolManager.Spawn(bulletPrefab.transform, origin, Quaternion.identity).gameObject;

            if (beam)
            {
               //Play animation
               if (_weaponFSM != null)
               {
                  _weaponFSM.SendEvent("Fire");
               }
               Beam _beam = beam.GetComponent<Beam>();

               if (_beam)
               {
                  _beam.instigator = Instigator;
               }

               beamIsOn = true;
               slowDown = true;
            }
         }
         else
         {
            direction = destination;
            UpdateBeam();
         }
      }
      else
      {
         //No ammo
         currentAmmo = 0;
         StopBeam();
      }
   }

   public override void ReleaseTrigger()
   {
      base.ReleaseTrigger();
      StopBeam();
   }

   void UpdateBeam()
   {
      if (beam == null)
      {
         return;
      }

      if (battery > 0)
      {
         //Take away battery
         if (myDoesDamage)
         {
            // Drain and growth scale with Time.deltaTime; at the defaults, 0.02 s takes 0.001 off
            // the battery and adds 0.02 to the length. UpdateBeam is called from both FixedUpdate
            // and Fire.
            battery -= drainRate * Time.deltaTime;

            Rigidbody2D _rb = Instigator.GetComponent<Rigidbody2D>();

            if (_rb)
            {
               _rb.AddForce(direction * -myBeamKickbackForce);
            }
         }
         currentDistance += travelSpeed * Time.deltaTime;
      }
      else
      {
         //Force the weapon to be empty
         currentAmmo = 0;
         //Turn off the beam
         StopBeam();
      }
   }

   void StopBeam()
   {
      // Without a beam this method changes nothing, so it can be called repeatedly.
      if (beam)
      {
         EZ_Pooling.EZ_PoolManager.Despawn(beam.transform);
         beam = null;
         beamIsOn = false;
         slowDown = false;
         if (_weaponFSM)
         {
            _weaponFSM.SendEvent("Stop");
         }
         currentDistance = 0;
      }
   }

   protected override void CreateProjectile(GameObject instigator, Vector3 origin, Vector3 destination)
   {
      //Nothing to fire, because the laser beam uses a raycast to do damage
   }

   public void SetDoesDamage(bool aBool)
   {
      myDoesDamage = aBool;
   }
}
