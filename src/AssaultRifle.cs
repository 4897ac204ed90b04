/*
 * WeaponPickup whose CreateProjectile shakes the camera and then spawns one pooled Bullet at the
 * muzzle. The bullet's aim is a randomly rotated copy of destination, and the bullet is owned by
 * instigator.
 */
using UnityEngine;

public class AssaultRifle : WeaponPickup {
   public float angleRange = 4f;

	void Update () 
	{
      base.Update();
	}

   protected override void CreateProjectile(GameObject instigator, Vector3 origin, Vector3 destination)
   {
      if(CamShake)
         CamShake.Shake();

      if (bulletPrefab)
      {
         // Here destination is used as a direction from origin, not as a world point, and the
         // muzzle offset is taken from it before the spread is applied.
         Vector2 nd = destination;
         Vector2 newOrigin = origin;
         newOrigin += nd.normalized*muzzleOffset;

         // The spread angle is in degrees; with the default of 4 it falls between -4 and 4.
         float randomAngle = Random.Range(-angleRange, angleRange);

         //Rotate the destination so that it has a random angle at the direction of travel
         destination = Quaternion.Euler(0, 0, randomAngle) * destination;


         Vector3 eulerFacingAngle = Vector3.zero;
         // The facing angle comes from the rotated direction; for example, (1,1) gives Atan2 = 45
         // degrees.
         eulerFacingAngle.z = (Mathf.Atan2(destination.y, destination.x))*Mathf.Rad2Deg;
         Quaternion rotation = new Quaternion();
         rotation.eulerAngles = eulerFacingAngle;

         // Make bullet
         GameObject bullet = EZ_Pooling.EZ_PoolManager.Spawn(bulletPrefab.transform, newOrigin, rotation).gameObject;
         if (bullet)
         {
            Bullet _b = bullet.GetComponent<Bullet>();
            if (_b)
            {
               _b.instigator = instigator;
               _b.direction = destination;
            }
         }
      }
      else
      {
         Debug.LogError("CreateProjectile bulletPrefab == null");
      }
   }
}
