/*
 * These tests exercise the game core through a Chapter. Each test either builds one bare, which is
 * enough for the asset pools to load, or calls Start, optionally with a saved XmlDocument to
 * restore. The tests drive play the way the program does: Control picks the item under the mouse
 * or in hand, UseCurrentItem acts on it, and Frames advances the game so the queued interaction
 * takes effect. Results are read back through Chapter.Get, the item logics, the GameContext
 * systems and chapter.Errors. The two static helpers let the save test compare Lua globals before
 * and after a restore.
 */
using System;
using System.Linq;
using System.Xml;
using GalsaNia.Game.Core.Assets;
using GalsaNia.Game.Core.Assets.Pools;
using GalsaNia.Game.Core.Game;
using GalsaNia.StateChart.Engine;
using Xunit;

namespace Tests.Core
{
	/// <summary>One test per job of the core, through the chapter as the program joins it.</summary>
	public class ChapterTests
	{
		static string[] Globals(XmlDocument state)
		{
			return state.SelectNodes("//_globals//*[@V!='T']").Cast<XmlNode>().Select(value => string.Join("/",
				value.SelectNodes("ancestor-or-self::*").Cast<XmlElement>().Select(e => e.Name + e.GetAttribute("I") + e.GetAttribute("V"))) + "=" + value.InnerText).OrderBy(v => v).ToArray();
		}

		/// <summary>
		/// Runs "return " plus the expressions in the scope of the items_key instance. Each
		/// returned value is formatted with the invariant culture and lowercased, so a Lua true
		/// reads "true" and 0.5 reads "0.5" under any current culture.
		/// </summary>
		static string Lua(Chapter chapter, string expressions)
		{
			object[] values = chapter.Binding.ExecuteScript("return " + expressions, null, new DataInstanceId<string>("items_key"));
			return string.Join(" ", values.Select(v => Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture).ToLower()));
		}

		[Fact]
		public void AssetsLoadIntoTheirPoolsFromXmlAndTextsFromCsv()
		{
			// No Start call here, because constructing the chapter already fills the singleton
			// PoolManager.
			using (new Chapter())
			{
				PoolManager pools = PoolManager.Instance;
				Assert.Equal(new[] { "items_door", "items_key" }, pools.GetPool<ItemPool>().GetTypedAssets().Select(a => a.Id).OrderBy(id => id));
				Assert.Equal(2, pools.GetPool<CharacterPool>().GetTypedAssets().Length);
				Assert.Equal(2, pools.GetPool<TopicPool>().GetTypedAssets().Length);
				Assert.Equal(2, Chapter.Get<ActionSequence>("sequences_hello").GetActions().Length);
				Assert.Equal(2, Chapter.Get<Scene>("scenes_room").Shots.Count);
				Assert.Equal("Hello; how are you?", pools.GetPool<TextPool>().GetTypedAssetById("texts_hello").Content);
				SpokenTextAsset spoken = Chapter.Get<SpokenTextAsset>("spokentexts_hello");
				Assert.Equal("Hello stranger.", spoken.Content);
				Assert.Same(Chapter.Get<Character>("characters_bob"), spoken.Speaker.ReferencedAsset);
				// Colour channels are stored as 0..1 fractions, so a full channel of 255 compares
				// as 1.0.
				Assert.Equal(255 / 255.0, Chapter.Get<Character>("characters_bob").SpeechColor.Red);
			}
		}

		[Fact]
		public void LogicsStartAndAnInteractionMovesAnItemsChartThroughScriptFunctions()
		{
			using (Chapter chapter = new Chapter().Start())
			{
				ItemAsset key = Chapter.Get<ItemAsset>("items_key"), door = Chapter.Get<ItemAsset>("items_door");
				GameContext context = chapter.Context;
				Assert.True(key.Logic.InState("lying"));
				Assert.True(door.Logic.CanInteractWith(key));
				Assert.Equal(InteractionMode.TAKE, key.InteractionMode);

				// The use is only queued by Control; the state checks below depend on the frames
				// run afterwards.
				chapter.Control.SetMouseOverItem(key);
				chapter.Control.UseCurrentItem();
				chapter.Frames(5);

				Assert.True(key.Logic.InState("taken"));
				Assert.True(context.Inventory.Contains(key));
				Assert.Equal(InteractionMode.NONE, key.InteractionMode);
				// Numeric chart properties come back as float, so the counter is compared with 1f.
				Assert.Equal(1f, key.Logic.GetProperty("Takes"));

				// The key must be in hand for the door to accept it, and using it consumes it: it
				// leaves the inventory and the hand is cleared.
				chapter.Control.SetHandItem(key);
				chapter.Control.SetMouseOverItem(door);
				chapter.Control.UseCurrentItem();
				chapter.Frames(5);

				Assert.True(door.Logic.InState("open"));
				Assert.Equal(true, door.Logic.GetProperty("Opened"));
				Assert.Equal(2f, door.Logic.GetProperty("Knocks"));
				Assert.False(context.Inventory.Contains(key));
				Assert.Null(context.HandItem);
				Assert.Empty(chapter.Errors);
			}
		}

		[Fact]
		public void DialogQuestFlagAndAchievements()
		{
			using (Chapter chapter = new Chapter().Start())
			{
				GameContext context = chapter.Context;
				Character bob = Chapter.Get<Character>("characters_bob");
				string granted = null;
				AchievementState updated = null;
				// The callbacks keep the last granted id and the last updated state for the
				// assertions after the dialog.
				context.AchievementSystem.OnAchievementGranted = id => granted = id;
				context.AchievementSystem.OnAchievementUpdated = state => updated = state;

				chapter.Control.SetMouseOverItem(bob);
				chapter.Control.UseCurrentItem();
				chapter.Frames(3);
				Assert.True(context.DialogSystem.IsActive);
				Assert.Equal(new[] { "Hello; how are you?", "Goodbye" }, context.DialogSystem.Options.Select(t => t.Content));

				// Option 0 is the "Hello; how are you?" line listed above, and 20 frames let the
				// dialog play out to its end.
				chapter.Control.ChooseDialogSystemOption(0);
				chapter.Frames(20);
				Assert.False(context.DialogSystem.IsActive);
				Assert.True(bob.Logic.InState("waiting"));
				Assert.Equal(1f, Chapter.Get<Topic>("topics_hello").Logic.GetProperty("SpokenCount"));
				Assert.True(context.GlobalSystem.HasFlag("met_bob"));
				Assert.Equal("friendly", granted);
				Assert.Equal("talks", updated.Id);
				Assert.Equal(1, context.GameState.GetAchievementState("talks").GetCount());

				QuestSystem quests = context.QuestSystem;
				Quest quest = quests.Quests.Single();
				Assert.False(quest.Active);
				Assert.True(quests.ActivateQuest("quest_door"));
				Assert.Equal(new[] { "<p>texts_key</p>" }, quests.GetQuestSlots(0));
				// The first solve returns a reward of 10 and the second returns 0, so solving a
				// quest twice pays only once.
				Assert.Equal(10, quests.SolveQuest("quest_door"));
				Assert.Equal(0, quests.SolveQuest("quest_door"));
				Assert.True(quest.Solved);
				Assert.Empty(chapter.Errors);
			}
		}

		[Fact]
		public void AGameSavedToXmlIsRestoredWithItsLogicsPropertiesInventoryAndLuaGlobals()
		{
			XmlDocument saved;
			string[] globals;
			using (Chapter chapter = new Chapter().Start())
			{
				chapter.Control.SetMouseOverItem(Chapter.Get<ItemAsset>("items_key"));
				chapter.Control.UseCurrentItem();
				chapter.Control.SetMouseOverItem(Chapter.Get<Character>("characters_bob"));
				chapter.Control.UseCurrentItem();
				chapter.Frames(10);
				chapter.Control.ChooseDialogSystemOption(0);
				chapter.Frames(20);
				// The snapshot and its flattened globals are taken before the chapter is disposed
				// and its state is lost.
				saved = chapter.Context.CopyGameState();
				globals = Globals(saved);
			}

			using (Chapter chapter = new Chapter().Start(saved))
			{
				ItemAsset key = Chapter.Get<ItemAsset>("items_key"), door = Chapter.Get<ItemAsset>("items_door");
				Assert.True(key.Logic.InState("taken"));
				// The door is still closed because the first chapter only took the key and talked
				// to bob.
				Assert.True(door.Logic.InState("closed"));
				Assert.True(Chapter.Get<Topic>("topics_hello").Logic.InState("spoken"));
				Assert.False(Chapter.Get<Topic>("topics_hello").Active);
				Assert.Equal(1f, key.Logic.GetProperty("Takes"));
				Assert.Equal(1f, Chapter.Get<Topic>("topics_hello").Logic.GetProperty("SpokenCount"));
				Assert.Equal(new[] { key }, chapter.Context.Inventory.CurrentItems);
				Assert.True(chapter.Context.GlobalSystem.HasFlag("met_bob"));
				// math.type tells Lua integers from floats, so this checks that a restore keeps
				// takes and talks as integers and trust as a float.
				Assert.Equal("integer 1 integer 1 first float 0.5 true", Lua(chapter, "math.type(_globals.takes), _globals.takes, math.type(_globals.talks), _globals.talks, "
					+ "_globals.bob[1], math.type(_globals.bob.trust), _globals.bob.trust, _globals.bob.met"));
				Assert.Equal(globals, Globals(chapter.Context.CopyGameState()));

				chapter.Control.SetHandItem(key);
				chapter.Control.SetMouseOverItem(door);
				chapter.Control.UseCurrentItem();
				chapter.Frames(5);
				Assert.True(door.Logic.InState("open"));
				// After the restore the door counter continues from its saved value, reaching 2,
				// and stays an integer.
				Assert.Equal("integer 2 items_key", Lua(chapter, "math.type(_globals.door.tries), _globals.door.tries, _globals.door.by"));
				Assert.Empty(chapter.Errors);
			}
		}
	}
}
