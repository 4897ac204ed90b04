/*
 * Checks the loaded scene for required setup when it starts. Each Validate method returns an empty
 * string when its check passes, or newline-terminated error lines when it fails, and Start joins
 * them all. With no errors the validator object destroys itself; otherwise it logs an error and
 * shows every message in its child Text.
 */
using UnityEngine;
using UnityEngine.UI;

public class LevelValidator : MonoBehaviour
{
	private Text myText;
	/// <summary>
	/// Minimum total count of PizzaGoal-tagged objects; the per-player loop below separately
	/// demands exactly one goal per player.
	/// </summary>
	private int pizzaGoalsNeeded = 2;
	
	void Start ()
	{
		// Fetched before validation because the failure branch writes to it.
		myText = GetComponentInChildren<Text>();
		
		//search for level problems
		string errorText = string.Empty;
		
		errorText += ValidateBSMain();
		errorText += ValidatePizzaGoals();
		errorText += ValidateWeaponSpawners();
		errorText += ValidateGoldenSliceSpawns();
		errorText += ValidateColaBombSpawns();
		errorText += ValidateCamera();
		errorText += ValidateAI();
		
		// An empty result means every check passed, so no validator UI remains in the scene.
		if (errorText.Length == 0)
		{
			Debug.Log ("No level errors found.  :-)");
			Destroy(gameObject);
		}
		else
		{
			Debug.LogError("Level Validation Failed :-(");
			
			myText.text = "Level Validator Errors!!!\n" + errorText;
		}
	}
	
	string ValidateBSMain()
	{
		string errorText = string.Empty;
		
		if (BattleSlothsMain.Instance == null)
		{
			errorText += "Please add BattleslothsMain Prefab \n";
		}
		
		return errorText;
	}
	
	string ValidatePizzaGoals()
	{
		string errorText = string.Empty;
		
		// Tag lookups like this one see only active objects, so disabled goals count as missing.
		GameObject[] pizzaGoals = GameObject.FindGameObjectsWithTag("PizzaGoal");
		if (pizzaGoals.Length == 0)
		{
			errorText += "No Pizza Goals Found!\n";
		}
		else
		{
			if (pizzaGoals.Length < pizzaGoalsNeeded)
			{
				errorText += "Only " + pizzaGoals.Length + " PizzaGoals, you need at least " + pizzaGoalsNeeded + "\n";
			}
			
			
			// Walks player indices from 0 up to the integer value of BSPlayer.Four, taken from the
			// enum's hash code, and counts the goals whose player field matches; exactly one match
			// per player passes.
			for (int i = 0; i <= BSPlayer.Four.GetHashCode(); i++)
			{
				int numPlayerPizzaGoals = 0;
				foreach(GameObject pizzaGoal in pizzaGoals)
				{
					if ((int)pizzaGoal.GetComponent<PizzaGoal>().player == i)
					{
						numPlayerPizzaGoals++;
					}
				}
				
				if (numPlayerPizzaGoals < 1)
				{
					errorText += "Did not find pizza goal for Player " + ((BSPlayer)i).ToString() + "\n";
				}
				else if (numPlayerPizzaGoals > 1)
				{
					errorText += "found more than one pizza goal for Player " + ((BSPlayer)i).ToString() + "\n";
				}
			}
		}

		return errorText;
	}
	
	string ValidateWeaponSpawners()
	{
		string errorText = string.Empty;

		WeaponSpawner[] spawners = FindObjectsOfType<WeaponSpawner> ();
		if (spawners.Length == 0)
		{
			errorText += "No Weapon Spawners Found!\n";
		}
		
		return errorText;
	}

	string ValidateCamera()
	{
		string errorText = string.Empty;

		
		SlothCameraScript camera = FindObjectOfType<SlothCameraScript>();
		if (camera == null)
		{
			errorText += "SlothCameraScript camera not Found!\n";
		}


		Camera[] cameras = FindObjectsOfType<Camera>();
		// A second Camera of any kind in the scene is reported as an error.
		if (cameras.Length > 1)
		{
			errorText += "there are too many cameras!\n";
		}

		
		return errorText;
	}
	
	string ValidateGoldenSliceSpawns()
	{
		string errorText = string.Empty;
		
		GameObject[] spawns = GameObject.FindGameObjectsWithTag("GoldenSlice");
		if (spawns.Length == 0)
		{
			errorText += "No Golden Slice Spawners Found!\n";
		}
		
		return errorText;
	}
	
	string ValidateColaBombSpawns()
	{
		string errorText = string.Empty;
		
		GameObject[] spawns = GameObject.FindGameObjectsWithTag("ColaBombSpawn");
		if (spawns.Length == 0)
		{
			errorText += "No cola bomb Spawners Found!\n";
		}
		
		return errorText;
	}
	
	string ValidateAI()
	{
		string errorText = string.Empty;

		// Only the presence of an AstarPath component is checked, not its contents.
		AstarPath astarPath = FindObjectOfType<AstarPath>();
		if (astarPath == null)
		{
			errorText += "No AStarPath Found!!\n";
		}
		
		return errorText;
	}

}
