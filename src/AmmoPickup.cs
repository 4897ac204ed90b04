/*
 * Trigger pickup: when a player-layer object that has a WeaponUser enters, it offers ammoPrefab,
 * and only if that is accepted does it play PickupSound and return itself to the EZ pool.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

public class AmmoPickup : MonoBehaviour {
   public GameObject ammoPrefab;

   [SoundGroup]
   public string PickupSound;

	void Update () 
	{
	}

   void OnTriggerEnter2D(Collider2D coll)
   {
      if (ammoPrefab == null)
      {
         return;
      }

      if (coll.gameObject.layer == BSLayers.Player)
      {
         WeaponUser weaponUser = coll.gameObject.GetComponent<WeaponUser>();
         
         if (weaponUser != null)
         {
            // A false result leaves the pickup where it is, so another player can still take it.
            if (weaponUser.PickUpCompatibleAmmo(ammoPrefab))
            {
               MasterAudio.PlaySound3DAtTransformAndForget(PickupSound, null);
               EZ_Pooling.EZ_PoolManager.Despawn(transform);
            }
         }
      }
   }
}
