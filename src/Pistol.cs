/*
 * Fires one pooled Bullet per shot. It shakes the camera if a CamShake is attached, spawns the
 * bullet muzzleOffset past the origin along the aim, and gives it the instigator and the aim
 * vector as its direction.
 */
using UnityEngine;

public class Pistol : WeaponPickup 
{
	//METHODS METHODS METHODS METHODS METHODS METHODS METHODS METHODS METHODS METHODS METHODS METHODS METHODS METHODS METHODS METHODS 
	void Update()
	{
		base.Update();
	}
	
	//FUNCTIONS 
	
	protected override void CreateProjectile(GameObject instigator, Vector3 origin, Vector3 destination)
	{
		if (CamShake)
		{
			CamShake.Shake();
		}
		
		if (bulletPrefab)
		{
			// Only the x and y of the aim are used for the muzzle offset.
			Vector2 direction = destination;
			Vector2 point = origin;
			point += (direction.normalized * muzzleOffset);
			
			float pelletFanning = 0;
			// With pelletFanning at 0, this rotation leaves destination unchanged.
			destination = Quaternion.Euler(0, 0, pelletFanning) * destination;
			
			Vector3 rotation = Vector3.zero;
			rotation.z = Mathf.Atan(destination.y / destination.x) * Mathf.Rad2Deg;
			Quaternion angle = new Quaternion()
			{
				eulerAngles = rotation
			};
			
			
			GameObject projectileGo = EZ_Pooling.EZ_PoolManager.Spawn(bulletPrefab.transform, point, angle).gameObject;
			if (projectileGo)
			{
				Bullet bullet = projectileGo.GetComponent<Bullet>();
				if (bullet)
				{
					bullet.instigator = instigator;
					bullet.direction = destination;
				}
			}
		}
		else
		{
			Debug.LogError("CreateProjectile bulletPrefab == null");
		}
	}
}
