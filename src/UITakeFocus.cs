using UnityEngine;
using UnityEngine.EventSystems;

public class UITakeFocus : MonoBehaviour
{

	private void Awake()
	{
		SetObject();
	}

	void OnEnable()
	{
		SetObject();
	}


	void OnBecameVisible()
	{
		SetObject();
	}


	void OnPointerEnter()
	{
		SetObject();
	}


	private void Update()
	{
		// Reclaim selection whenever the current selection is cleared, so keyboard and gamepad
		// navigation keep a target.
		if (EventSystem.current.currentSelectedGameObject == null)
		{
			SetObject();
		}
	}

	private void SetObject()
	{

		EventSystem.current.SetSelectedGameObject(this.gameObject);
		EventSystem.current.firstSelectedGameObject = this.gameObject;

	}


}
