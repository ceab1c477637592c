// The start: does the engine's part (GameScene builds the scene), then runs frames at 60 per
// simulated second and reads typed commands from standard input, one a line:
//   wait SECONDS | hold [X Y] | release | tap | press NAME METHOD | state | rows | quit
// It prints each game-state change, each popup text and what the game logs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using UnityEngine;

public static class Program
{
	private const float FrameTime = 1f / 60f;

	private static GameController.GameState sm_State;

	/// <summary>
	/// Optional arguments: the file the save is kept in, and "developer" for the game's developer
	/// mode (its inspector switch).
	/// </summary>
	public static int Main(string[] args)
	{
		if (args.Length > 0)
		{
			PlayerPrefs.FilePath = args[0];
		}
		GameController controller = GameScene.Build();
		controller.m_DeveloperMode = Array.IndexOf(args, "developer") > 0;
		sm_State = GameController.CurrentGameState;
		Console.WriteLine("state: " + sm_State);
		// The first frame starts the scene (the store among it), as the engine does before any input.
		Frames(1);
		Run(Console.In);
		PlayerPrefs.Save();
		Console.WriteLine("exceptions: " + Debug.sm_ExceptionCount);
		return Debug.sm_ExceptionCount > 0 ? 1 : 0;
	}

	/// <summary>
	/// Carries out the commands until quit or the end of the input.
	/// </summary>
	public static void Run(TextReader input)
	{
		string line;
		while ((line = input.ReadLine()) != null)
		{
			string[] words = line.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0 || words[0].StartsWith("#"))
			{
				continue;
			}
			Console.WriteLine("> " + line.Trim());
			switch (words[0])
			{
			case "wait":
				Frames(Mathf.RoundToInt(float.Parse(words[1], CultureInfo.InvariantCulture) / FrameTime));
				break;
			case "hold":
				if (words.Length > 2)
				{
					Input.SetMouse(true, new Vector3(float.Parse(words[1], CultureInfo.InvariantCulture), float.Parse(words[2], CultureInfo.InvariantCulture), 0f));
				}
				else
				{
					Touch(true);
				}
				break;
			case "release":
				Touch(false);
				break;
			case "tap":
				Touch(true);
				Frames(3);
				Touch(false);
				Frames(1);
				break;
			case "press":
				Press(words[1], words[2]);
				Frames(1);
				break;
			case "state":
				PrintState();
				break;
			case "rows":
				PrintRows();
				break;
			case "quit":
				return;
			default:
				Console.WriteLine("unknown command: " + words[0]);
				break;
			}
		}
	}

	public static void Frames(int count)
	{
		for (int i = 0; i < count; ++i)
		{
			Scene.Frame(FrameTime);
			if (GameController.CurrentGameState != sm_State)
			{
				sm_State = GameController.CurrentGameState;
				Console.WriteLine("state: " + sm_State);
			}
			PrintPopups();
		}
	}

	private static readonly HashSet<PopupText> sm_ShownPopups = new HashSet<PopupText>();

	/// <summary>
	/// Prints each popup text as it appears.
	/// </summary>
	private static void PrintPopups()
	{
		foreach (PopupText popup in PopupTextManager.sm_PopupTextManager.m_TextObjects)
		{
			if (!popup.gameObject.activeSelf)
			{
				sm_ShownPopups.Remove(popup);
			}
			else if (sm_ShownPopups.Add(popup))
			{
				Console.WriteLine("popup: " + popup.GetComponent<tk2dTextMesh>().text);
			}
		}
	}

	private static void Touch(bool down)
	{
		Input.SetMouse(down, new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0f));
	}

	/// <summary>
	/// What a touch on a button does: the active object NAME, or the list row whose save-game id
	/// is NAME, gets METHOD through its button, or as a message when it has no button for it.
	/// </summary>
	public static void Press(string name, string method)
	{
		GameObject target = GameObject.Find(name);
		if (target == null)
		{
			FieldInfo id = typeof(ShopObject).GetField("m_SaveGameID", BindingFlags.Instance | BindingFlags.NonPublic);
			foreach (ShopObject row in Scene.Components<ShopObject>())
			{
				if (row.gameObject.activeInHierarchy && (string)id.GetValue(row) == name)
				{
					target = row.gameObject;
				}
			}
		}
		if (target == null)
		{
			Console.WriteLine("no active object " + name);
			return;
		}
		tk2dButton button = target.GetComponent<tk2dButton>();
		if (button != null && button.messageName == method)
		{
			if (!button.Press())
			{
				Console.WriteLine("button " + name + " does not respond");
			}
			return;
		}
		target.SendMessage(method);
	}

	private static void PrintState()
	{
		GameController controller = GameController.SharedController;
		Horse horse = controller.PlayerHorse;
		string line = "state: " + GameController.CurrentGameState + (GameController.IsPaused ? " (paused)" : "")
			+ ", coins " + controller.CoinTotal
			+ ", score " + (horse != null ? horse.Score : 0)
			+ ", distance " + controller.DistanceTravelled.ToString("0.0", CultureInfo.InvariantCulture)
			+ ", x " + GameController.CurrentPlayerPosition.x.ToString("0.0", CultureInfo.InvariantCulture)
			+ ", area " + controller.CurrentAreaType + ", difficulty " + controller.CurrentDifficulty
			+ ", horse " + controller.SelectedHorse + (controller.IsCurrentHorseUnlocked() ? "" : " (locked)")
			+ (horse != null ? ", accessory " + horse.SelectedAccessoriesIndex : "")
			+ (horse != null ? ", " + horse.CurrentControlState + ", power-up " + horse.PowerUpState : "");
		MonkeyShip ship = controller.m_MonkeyShip;
		if (ship.gameObject.activeInHierarchy && ship.m_BoatState != MonkeyShip.BoatState.Idle)
		{
			line += ", ship " + ship.m_BoatState + " at x " + ship.transform.position.x.ToString("0.0", CultureInfo.InvariantCulture);
		}
		UIAnchor hints = controller.m_Tutorial.GetComponent<UIAnchor>();
		if ((bool)typeof(UIAnchor).GetField("m_IsActive", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(hints))
		{
			line += ", hint " + controller.m_Tutorial.GetComponentInChildren<tk2dTextMesh>().text;
		}
		if (controller.m_UnlockScreen.IsActive && controller.m_UnlockScreen.gameObject.activeInHierarchy)
		{
			line += ", unlock screen " + controller.m_UnlockScreen.m_PurchasedText.text;
		}
		if (GameController.IsDisplayingMessageBox)
		{
			line += ", message " + controller.m_MessageBox.m_MessageText.text.Replace("\n", " ");
		}
		foreach (string item in new string[] { "rocketBoostItem", "jockeyItem", "coinMultiplierItem", "magnetItem", "extraLifeItem", "bombbounce" })
		{
			line += ", " + item + " " + Soomla.Store.StoreInfo.GetItemByItemId(item).GetBalance();
		}
		Console.WriteLine(line);
	}

	/// <summary>
	/// Prints what the shown list rows show (position, name, cost or value, item count,
	/// description), the shop's coin balance and the game-over stat rows (name, value, multiplier).
	/// </summary>
	private static void PrintRows()
	{
		foreach (ShopScreen shop in Scene.Components<ShopScreen>())
		{
			if (shop.gameObject.activeInHierarchy)
			{
				Console.WriteLine("shop coins: " + shop.m_CoinStashText.text);
			}
		}
		foreach (ShopObject row in Scene.Components<ShopObject>())
		{
			if (row.gameObject.activeInHierarchy)
			{
				Console.WriteLine("row " + Shown(row.m_PositionOrdinal) + " " + Shown(row.m_ObjectName) + " | " + Shown(row.m_ObjectCost)
					+ " | " + Shown(row.m_ItemCount) + " | " + Shown(row.m_ObjectDescription));
			}
		}
		foreach (PostGameStat stat in Scene.Components<PostGameStat>())
		{
			if (stat.gameObject.activeInHierarchy)
			{
				Console.WriteLine("stat " + Shown(stat.m_ObjectName) + " | " + Shown(stat.m_ObjectCost) + " | " + Shown(stat.m_ObjectMultiplier));
			}
		}
	}

	private static string Shown(tk2dTextMesh text)
	{
		return text.gameObject.activeInHierarchy ? text.text : "";
	}
}
