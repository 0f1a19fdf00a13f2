/*
 * Exercises the in-game menus and the keyboard configuration. The first test plays a new game and
 * opens help, the encyclopedia, the quest log, a save and the key rebinding. The other tests write
 * keyboard.xml into a fresh folder, or fill the quest list by hand, and never start the host.
 */
using System.IO;
using UnityEngine;
using Xunit;

[Collection("Host")]
public class MenuTests
{
	[Fact]
	public void TheWorldMapsEncyclopediaQuestLogMessagesAndKeyboardConfigShowAndANewKeyIsKept()
	{
		HostSession.Start();
		HostSession.Do(HostSession.NewGame);
		// Setting the kill counter directly lets the encyclopedia show "3 Defeated" without a
		// fight. Skeleton is still absent from the list.
		WorldDB.SetValue("# Goblin Killed", 3);

		HostSession.Do("click icons:help", "frames 2");
		Assert.Contains("Kingdom", HostSession.Screen());
		HostSession.Do("click icons:monster", "frames 2");
		string monsters = HostSession.Screen();
		Assert.Contains("Goblin", monsters);
		Assert.Contains("3 Defeated", monsters);
		Assert.DoesNotContain("Skeleton", monsters);
		HostSession.Do("click icons:ok", "frames 2");
		Assert.Contains("Day 1", HostSession.Screen());

		HostSession.Do("click icons:map", "frames 2", "click Save the realm", "click Save the realm", "frames 2");
		string quests = HostSession.Screen();
		Assert.Contains("Clear the pillars, wake the forge, climb the crystal towers.", quests);
		// The sub-goal is expected indented by three spaces under the quest's description.
		Assert.Contains("   Clear the four pillars", quests);
		HostSession.Do("click icons:ok", "frames 2", "key F5");
		Assert.Contains("Game Saved", HostSession.Screen());

		HostSession.Do("click icons:settings", "frames 2", "click icons:keyboard", "frames 2",
			"click Show Help", "click Show Help", "key J", "frames 2");
		Assert.Contains("Show Help: \nJ", HostSession.Screen());
		HostSession.Do("click icons:ok", "frames 2", "click icons:ok", "frames 2");
		Assert.Contains("Settings", HostSession.Screen());
		// After the rebind, F1 no longer opens help, and only J does.
		HostSession.Do("click icons:ok", "frames 2", "key F1", "frames 2");
		Assert.DoesNotContain("Kingdom", HostSession.Screen());
		HostSession.Do("key J", "frames 2");
		Assert.Contains("Kingdom", HostSession.Screen());

		GameUI.LoadConfig();
		Assert.Equal(new[] { KeyCode.J }, GameUI.GetKeys(KeyCommand.ShowHelp));
	}

	/// <summary>
	/// LoadConfig reads keyboard.xml by a path relative to the current directory, so each test gets
	/// an empty folder of its own.
	/// </summary>
	static void InTempFolder()
	{
		string folder = Path.Combine(Path.GetTempPath(), "game-test-" + System.Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(folder);
		Directory.SetCurrentDirectory(folder);
	}

	[Fact]
	public void AKeyboardFileRebindsOnlyTheCommandsItNames()
	{
		InTempFolder();
		File.WriteAllText("keyboard.xml", "<KeyboardConfigData><keyboard><KeyboardConfigEntry><Command>QuestLog</Command>"
			+ "<Keys><KeyCode>L</KeyCode></Keys></KeyboardConfigEntry></keyboard></KeyboardConfigData>");
		GameUI.LoadConfig();
		Assert.Equal(new[] { KeyCode.L }, GameUI.GetKeys(KeyCommand.QuestLog));
		// The file names only QuestLog, so ShowHelp keeps its defaults, F1 then H.
		Assert.Equal(new[] { KeyCode.F1, KeyCode.H }, GameUI.GetKeys(KeyCommand.ShowHelp));
	}

	[Fact]
	public void AnUnreadableKeyboardFileLeavesTheDefaultBindings()
	{
		InTempFolder();
		// The XML is cut off, so loading fails and QuestLog keeps its default Q.
		File.WriteAllText("keyboard.xml", "<KeyboardConfigData><keyboard>");
		GameUI.LoadConfig();
		Assert.Equal(new[] { KeyCode.Q }, GameUI.GetKeys(KeyCommand.QuestLog));
	}

	[Fact]
	public void TheQuestLogListsOnlyTheQuestsStillOpenAfterATurn()
	{
		QuestManager.CreateQuestManager();
		var open = new Quest();
		QuestManager.Instance.Quests.Add(open);
		QuestManager.Instance.Quests.Add(new Quest { Completed = true });
		// The assertion checks the whole list, so after NextTurn the completed quest is gone and
		// the open one is the only entry.
		QuestManager.NextTurn();
		Assert.Equal(new[] { open }, QuestManager.Instance.Quests);
	}
}
