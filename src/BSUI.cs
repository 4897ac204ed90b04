/*
 * Holds the Rewired action names used for menus and gameplay, plus helpers that report whether an
 * action's button was released this frame. The helpers check the system player, the entries in
 * ReInput.players.Players, or either.
 */
using Rewired;
using UnityEngine;

public class BSUI
{
    public static string Accept = "UISubmit";
    public static string AcceptCursor = "AcceptCursor";
    public static string Start = "Start UI";
    public static string Cancel = "UICancel";
    public static string Pause = "Pause";
    public static string ChangeGameMode = "Change Game Mode";
    public static string Quit = "Quit";    

    public static string DropWeapon = "Drop Weapon";
    public static string PickupWeapon = "Pickup Weapon";
    public static string FireWeapon = "Fire Weapon";
    public static string Interact = "Interact";
    public static string Hoverboard = "Hover Board";
    public static string MoveHorizontal = "Move Horizontal";
    public static string MoveVertical = "Move Vertical";
    public static string AimHorizontal = "Aim Horizontal";
    public static string AimVertical = "Aim Vertical";
    
    public static string UIHorizontal = "UIHorizontal";
    public static string UIVertical = "UIVertical";
    
    public static string MouseAimHorizontal = "MouseAimHorizontal";
    public static string MouseAimVertical = "MouseAimVertical";
    
    public static string JoinMenu = "JoinMenu";
    public static string JoinActiveMatch = "JoinActiveMatch";
    
	public static string CycleHatPrevious = "Cycle Hat Previous UI";
    public static string CycleHatNext = "Cycle Hat Next UI";

	public static bool SystemButtonUp(string ActionStr)
	{
		return ReInput.players.SystemPlayer.GetButtonUp(ActionStr);
	}
	/// <summary>
	/// Returns true at the first player that released the button, so later players are not queried.
	/// </summary>
	public static bool ActivePlayersButtonUp(string ActionStr)
	{
		foreach(var player in ReInput.players.Players)
		{
			if (player.GetButtonUp(ActionStr))
			{
				return true;
			}
		}
		return false;
	}
	/// <summary>
	/// The player list is checked first, and the || skips the system player when any player has
	/// already released the button.
	/// </summary>
	public static bool MasterAllButtonUp(string ActionStr)
	{
		return (ActivePlayersButtonUp(ActionStr) || SystemButtonUp(ActionStr));
	}
}
