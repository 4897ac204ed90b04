/*
 * Lets a sloth with input enabled reset a nuke's timer by pressing Interact while inside a
 * collider tagged "Nuke". Only the nuke entered last is held, and leaving any Nuke-tagged trigger
 * clears it.
 */
using UnityEngine;
using EZ_Pooling;

public class NukeDisarmer : MonoBehaviour
{
    private Nuke mNuke;
    private SlothController mySlothController;
    // Life Cycle ------------------------------------------- #region
    private void Awake()
    {
        mySlothController = GetComponent<SlothController>();
    }

    private void Update()
    {
        if (mySlothController == null)
        {
            Debug.LogError("NukeDisarmer.Update() - mySlothController == null");
            return;
        }
        if (mNuke != null)
        {
            if (mySlothController.GetRewiredPlayer() != null && mySlothController.GetRewiredPlayer().GetButtonDown(BSUI.Interact))
            {
                if(mySlothController.InputEnabled)
                    ResetNuke();
            }
        }
    }
    // ------------------------------------------------------ #endregion
    public bool ResetNuke()
    {
        if (mNuke != null)
        {
            mNuke.ResetTimer();
            // Returns true when a nuke was in range and its timer was reset, false otherwise.
            return true;
        }

        return false;
    }

    private void OnTriggerEnter2D(Collider2D coll)
    {
        if (coll.CompareTag("Nuke"))
        {
            mNuke = coll.gameObject.GetComponent<Nuke>();
        }
    }

    private void OnTriggerExit2D(Collider2D coll)
    {
        if (coll.CompareTag("Nuke"))
        {
            mNuke = null;
        }
    }
}
