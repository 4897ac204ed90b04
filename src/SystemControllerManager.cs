/*
 * Routes Rewired controllers between the shared system player and the game's per-seat players. On
 * startup, every joystick plus the keyboard and mouse go to the system player, and connect and
 * disconnect events keep that pool current. CheckForJoin watches the system player for a released
 * action and gives the device that released it to the first free seat. Eject sends a player's
 * devices back to the system player. Seat checks use BattleSlothsMain.Instance.myPlayerSpawners,
 * matched through each spawner's RewiredPlayer.
 */
using Rewired;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SystemControllerManager : MonoBehaviour
{

	public static SystemControllerManager Instance;

	/// <summary>
	/// A second copy destroys its own GameObject and returns before subscribing, so the event
	/// handlers are registered only by the surviving instance.
	/// </summary>
	void Awake()
	{

		//Singleton pattern
		if (Instance != null)
		{
			DestroyImmediate(this.gameObject);
			return;
		}

		Instance = this;
		DontDestroyOnLoad(this);

		ReInput.ControllerConnectedEvent += OnControllerConnected;
		ReInput.ControllerDisconnectedEvent += OnControllerDisconnected;


		foreach (var j in ReInput.controllers.Joysticks)
		{
			AssignJoystickToSystem(j);
		}

		AssignKeyboardMouseToSystem(ReInput.controllers.Keyboard, ReInput.controllers.Mouse);

	}

	private void OnControllerConnected(ControllerStatusChangedEventArgs args)
	{
		if (args.controllerType != ControllerType.Joystick)
			return;

		// A reconnected joystick first goes to a connected seat that holds no joystick and no
		// mouse, so a player whose pad dropped gets it back; only when no such seat exists does it
		// join the system pool.
		Player player = GetDisconnected();

		if (player != null)
		{
			player.controllers.AddController(ReInput.controllers.GetJoystick(args.controllerId), true);
		}
		else
		{
			AssignJoystickToSystem(ReInput.controllers.GetJoystick(args.controllerId));
		}
	}

	private Player GetDisconnected()
	{
		foreach (var spawner in BattleSlothsMain.Instance.myPlayerSpawners)
		{
			if (spawner.Connected && spawner.RewiredPlayer.controllers.joystickCount <= 0 && !spawner.RewiredPlayer.controllers.hasMouse)
			{
				return spawner.RewiredPlayer;
			}
		}

		return null;
	}

	private void OnControllerDisconnected(ControllerStatusChangedEventArgs args)
	{
		if (args.controllerType != ControllerType.Joystick)
			return;

		RemoveJoystick(ReInput.controllers.GetJoystick(args.controllerId));
	}

	private void RemoveJoystick(Joystick j)
	{
		//If Disconnected, remove from any player and from the system
		RemoveJoystickFromPlayer(j);
		// Taking it off every player first, then off the system player, leaves the joystick held
		// by nobody.
		ReInput.players.SystemPlayer.controllers.RemoveController(j);
	}

	private void RemoveJoystickFromPlayer(Joystick j)
	{
		foreach (var player in ReInput.players.Players)
		{
			if (player.controllers.ContainsController(j))
				player.controllers.RemoveController(j);
		}
	}

	private void ReturnJoystickToSystem(Player player)
	{
		// AddController with true also takes the controller away from other players, which changes
		// this player's list during the loop, so the list is copied first.
		foreach (var c in player.controllers.Controllers.ToList())
		{
			ReInput.players.SystemPlayer.controllers.AddController(c, true);
		}
	}

	private void AssignJoystickToSystem(Joystick j)
	{
		ReInput.players.SystemPlayer.controllers.AddController(j, true);
	}

	private void AssignKeyboardMouseToSystem(Keyboard keyboard, Mouse mouse)
	{
		ReInput.players.SystemPlayer.controllers.AddController(keyboard, true);
		ReInput.players.SystemPlayer.controllers.AddController(mouse, true);
	}

	private void AssignJoystickToNextOpenPlayer(Joystick j)
	{
		foreach (Player player in ReInput.players.Players)
		{
			// Seats with no spawner or a playing spawner are skipped, as are seats already holding
			// keyboard and mouse or a joystick, so each seat gets at most one joystick.
			if (!CheckPlayerAvailable(player))
				continue;

			//If player controlling keyboard and mouse
			if (player.controllers.hasMouse)
				continue;

			//If player has joystick already
			if (player.controllers.joystickCount > 0)
				continue;

			PlayerSpawner ps = GetPlayerSpawner(player);

			if (ps)
				ps.Connected = true;

			//Give player joystick
			player.controllers.AddController(j, true);

			return;
		}
	}

	private bool CheckPlayerAvailable(Player player)
	{
		foreach (var spawner in BattleSlothsMain.Instance.myPlayerSpawners)
		{
			if (spawner.RewiredPlayer == player)
				return !spawner.IsPlaying();
		}

		return false;
	}

	private PlayerSpawner GetPlayerSpawner(Player player)
	{
		foreach (var spawner in BattleSlothsMain.Instance.myPlayerSpawners)
		{
			if (spawner.RewiredPlayer == player)
				return spawner;
		}

		return null;
	}

	private void AssignKeyboardMouseToNextOpenPlayer(Keyboard keyboard, Mouse mouse)
	{

		foreach (Player player in ReInput.players.Players)
		{
			if (!CheckPlayerAvailable(player))
				continue;

			//If player has joystick already
			if (player.controllers.joystickCount > 0)
				continue;

			//If player has keyboard and mouse already!
			if (player.controllers.hasMouse)
				return;

			PlayerSpawner ps = GetPlayerSpawner(player);

			if (ps)
				ps.Connected = true;

			player.controllers.AddController(keyboard, true);
			player.controllers.AddController(mouse, true);

			IEnumerable<ControllerMap> maps = player.controllers.maps.GetAllMaps();


			// Keyboard and mouse maps are switched on here because Eject switches them off when
			// these devices go back to the system player.
			foreach (var map in maps)
			{
				if (map.controllerType == ControllerType.Keyboard || map.controllerType == ControllerType.Mouse)
				{
					map.enabled = true;
				}
			}

			return;
		}
	}


	public void CheckForJoin(string action)
	{
		//If player Hits an "action" button subscribe it to that player.
		var map = ReInput.players.SystemPlayer.controllers.maps.GetFirstButtonMapWithAction(action, true);

		IEnumerable<ControllerMap> maps = ReInput.players.SystemPlayer.controllers.maps.GetAllMaps();

		// The system player's button-up only says some device released the action; the loops find
		// which one. Each joystick is paired with its maps by controllerId, and the bound element
		// is tested on that joystick alone. If no joystick released it, the keyboard key from the
		// first button map holding the action is tested.
		if (ReInput.players.SystemPlayer.GetButtonUp(action))
		{
			foreach (var j in ReInput.players.SystemPlayer.controllers.Joysticks)
			{
				foreach (var cm in maps)
				{
					if (j.id == cm.controllerId)
					{
						var actionMap = cm.GetFirstButtonMapWithAction(action);
						if (actionMap != null && j.GetButtonUpById(actionMap.elementIdentifierId))
						{
							AssignJoystickToNextOpenPlayer(j);
							return;
						}
					}
				}
			}

			if (ReInput.players.SystemPlayer.controllers.Keyboard.GetKeyUp(map.keyCode))
			{
				AssignKeyboardMouseToNextOpenPlayer(ReInput.players.SystemPlayer.controllers.Keyboard,
					ReInput.players.SystemPlayer.controllers.Mouse);
				return;
			}
		}

	}

	public void Eject(Player player)
	{
		if (player.controllers.hasMouse)
		{
			//disable keyboard maps
			IEnumerable<ControllerMap> maps = player.controllers.maps.GetAllMaps();


			foreach (var map in maps)
			{
				if (map.controllerType == ControllerType.Keyboard || map.controllerType == ControllerType.Mouse)
				{
					map.enabled = false;
				}
			}

			//Send it to the system
			AssignKeyboardMouseToSystem(player.controllers.Keyboard, player.controllers.Mouse);
		}
		// This runs for every player, after the keyboard and mouse branch, so all controllers the
		// player still holds go back to the system player.
		ReturnJoystickToSystem(player);
	}


}
