using UnityEngine;

namespace Rotorz.Demos.HatGuyDemo
{
	/**
	 *  A touch button class that checks if the user is touching on the right side
	 *  of the screen and then expose this as booleans. The states of the booleans can
	 *  then be exposed in the inspector and used to control other scripts.
	 */
	public class HatGuyTouchButton : MonoBehaviour
	{
		[HideInInspector]
		public bool isButtonDown;
		
		[HideInInspector]
		public bool isPressed;
		
		
		/**
		 *  Updates the button state every frame by checking for input on the right side of the screen.
		 */
		void Update ()
		{
			// Both flags are cleared every frame, so they stay false on any frame without a touch
			// on the right half.
			this.isButtonDown = false;
			this.isPressed = false;
			
			for (int i = 0; (i < Input.touchCount); ++i)
			{
				Touch touch = Input.GetTouch(i);
				
				// Only the first touch past the screen midline counts. isButtonDown is true just
				// on the frame that touch began.
				if (touch.position.x > Screen.width/2f) {
					this.isButtonDown = (touch.phase == TouchPhase.Began);
					this.isPressed = true;
					break;
				}
			}
		}
	}
}
