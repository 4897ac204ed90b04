/*
 * Keeps a pooled hat prefab attached to myHatTransform that matches the hat index on the player's
 * PlayerSpawner, or, in credits mode, one random hat chosen once. Update first finds the spawner
 * through a SlothController or SlothUI on the same object. On any later frame where the spawner's
 * index differs from mySlothHatIndex, it despawns the old hat and spawns the new one.
 */
using EZ_Pooling;
using UnityEngine;

public class HatWearer : MonoBehaviour {
  private void OnDespawned() {
    // Clearing the cached spawner makes Update look it up again when this pooled object is reused.
    _playerSpawner = null;
  }

  private void Update() {
    if (_credits) {
      UpdateCredits();
      return;
    }

    if (myHatTransform == null) {
      return;
    }

    if (_playerSpawner == null) {
      var slothController = GetComponent<SlothController>();
      if (slothController != null && slothController.mySpawner != null) {
        _playerSpawner = slothController.mySpawner;
        // Returning right after caching the spawner puts off the hat swap to the next frame.
        return;
      }

      var slothUi = GetComponent<SlothUI>();
      if (slothUi != null && slothUi.mySpawner != null) {
        _playerSpawner = slothUi.mySpawner;
        return;
      }

      return;
    }

    if (_playerSpawner.myHatIndex != mySlothHatIndex) {
      if (myHat != null) {
        EZ_PoolManager.Despawn(myHat.transform);
      }

      mySlothHatIndex = _playerSpawner.myHatIndex;
      // An index outside myHatsArray, such as -1, is still recorded but spawns no hat.
      if (mySlothHatIndex >= 0 && mySlothHatIndex < BattleSlothsMain.Instance.myHatsArray.Length) {
        myHat = EZ_PoolManager.Spawn(BattleSlothsMain.Instance.myHatsArray[mySlothHatIndex].transform, Vector3.zero, Quaternion.identity).gameObject;
        myHat.transform.parent = myHatTransform;
        myHat.transform.localPosition = Vector3.zero;
        myHat.transform.localRotation = Quaternion.identity;
      }
    }
  }

  private void UpdateCredits() {
    if (_creditsUpdated) {
      return;
    }

    _creditsUpdated = true;
    if (myHat != null) {
      EZ_PoolManager.Despawn(myHat.transform);
    }

    // Random.Range with ints excludes the upper bound, so with 4 hats the index is 0 to 3; with an
    // empty array it returns 0 and the check below spawns nothing.
    mySlothHatIndex = Random.Range(0, BattleSlothsMain.Instance.myHatsArray.Length);
    if (mySlothHatIndex >= 0 && mySlothHatIndex < BattleSlothsMain.Instance.myHatsArray.Length) {
      myHat = EZ_PoolManager.Spawn(BattleSlothsMain.Instance.myHatsArray[mySlothHatIndex].transform, Vector3.zero, Quaternion.identity).gameObject;
      myHat.transform.parent = myHatTransform;
      myHat.transform.localPosition = Vector3.zero;
      myHat.transform.localRotation = Quaternion.identity;


      var spriteRenderer = myHat.GetComponent<SpriteRenderer>();
      if (spriteRenderer)
      {
          spriteRenderer.sortingLayerID = SortingLayer.NameToID("UI");
      }
    }
  }

  public Transform myHatTransform;

  [SerializeField]
  private bool _credits = false;

  private GameObject myHat;

  private PlayerSpawner _playerSpawner;

  private bool _creditsUpdated;

  /// <summary>
  /// -1 means no index applied yet, so on the first sync any spawner index other than -1 triggers a
  /// spawn.
  /// </summary>
  public int mySlothHatIndex = -1;
}
