/*
 * Keeps a random pooled WeaponPickup at this position. Start spawns the first one. Once the weapon
 * is gone, unspawned or no longer marked dropped, Update clears the animator's HasWeapon flag and
 * schedules the next spawn after spawnDelay.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

public class WeaponSpawner : MonoBehaviour {
   public GameObject[] weaponPrefabs;

   public float spawnDelay = 1f;

   WeaponPickup _weapon;
   bool _timerOn = false;
   Animator _animator;

	void Start () {
      _animator = GetComponentInChildren<Animator>();
      SpawnRandomWeapon();
   }
	
   void SpawnRandomWeapon()
   {
      if (_weapon)
      {
         _weapon = null;
      }

      // Integer Random.Range excludes its upper bound, so any index from 0 to Length-1 can be
      // picked; weaponPrefabs must not be empty.
      GameObject spawnedWeapon = EZ_Pooling.EZ_PoolManager.Spawn(weaponPrefabs[Random.Range(0, weaponPrefabs.Length)].transform, transform.position, Quaternion.identity).gameObject;
      _weapon = spawnedWeapon.GetComponent<WeaponPickup>();

      _timerOn = false;

      if (_animator)
      {
         _animator.SetBool("HasWeapon", true);
      }
   }

	void Update () {
      if (_weapon == null || !_weapon.spawned || !_weapon.dropped)
      {
         if (!_timerOn)
         {
            if (_animator)
            {
               _animator.SetBool("HasWeapon", false);
            }
            Invoke("SpawnRandomWeapon", spawnDelay);
            // The flag keeps a single Invoke pending until SpawnRandomWeapon clears it.
            _timerOn = true;
         }
      }
   }
}
