/*
 * Pooled LineRenderer beam drawn between the two points given to SetPoints. PlayEffect spawns a
 * single pooled hit effect on the first hit and only moves it after that. OnDespawned releases the
 * effect and collapses the line so the beam can be reused.
 */
using UnityEngine;

public class Beam : MonoBehaviour {

   public GameObject instigator;
   public GameObject hitEffect;
   private GameObject effect;
   private Vector2 originPos;
   private Vector2 destinationPos;
   private LineRenderer lr;

	void Awake ()
	{
      lr = GetComponent<LineRenderer>();
      // The beam draws on the Weapon sorting layer, so a LineRenderer must be on the same object.
      lr.sortingLayerName = "Weapon";
	}

   void OnDespawned()
   {
      if (effect)
      {
         EZ_Pooling.EZ_PoolManager.Despawn(effect.transform);
      }
      effect = null;

      // Zeroing both ends keeps a reused beam from showing its previous line until SetPoints runs
      // again.
      lr.SetPosition(0, Vector3.zero);
      lr.SetPosition(1, Vector3.zero);
   }

   void LineUpdate()
   {
      if (lr == null)
      {
         return;
      }
      
      // Both ends are pinned to z = -2 whatever the 2D input.
      Vector3 origin = new Vector3(originPos.x, originPos.y, -2);
      Vector3 destination = new Vector3(destinationPos.x, destinationPos.y, -2);

      lr.SetPosition(0, origin);
      lr.SetPosition(1, destination);
   }

   public void SetPoints(Vector2 origin, Vector2 destination)
   {
      originPos = origin;
      destinationPos = destination;
      LineUpdate();
   }

   public void PlayEffect(RaycastHit2D hit)
   {
      Vector2 hitPos = hit.point;
      // Turns the effect's forward axis onto the surface normal.
      Quaternion rotation = Quaternion.FromToRotation(Vector3.forward, hit.normal);
      if (effect == null && hitEffect != null)
      {
         effect = EZ_Pooling.EZ_PoolManager.Spawn(hitEffect.transform, hitPos, rotation).gameObject;
      }
      else if (effect != null)
      {
         effect.transform.position = hitPos;
         effect.transform.localRotation = rotation;
      }
   }
}
