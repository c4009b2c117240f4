/*
 * Checks four rules against a started chapter: restoring saved state drops state ids its chart
 * does not define, the pool-cleared event fires after the pool's assets are gone, logic states
 * keep histories and conditioned interactions, and quest hints unlock one at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using GalsaNia.Game.Core.Assets;
using GalsaNia.Game.Core.Assets.Pools;
using GalsaNia.Game.Core.Game;
using Xunit;

namespace Tests.Core
{
	/// <summary>Rules the chapter jobs rest on.</summary>
	public class CoreRuleTests
	{
		[Fact]
		public void ASavedStateTheChartNoLongerHasIsSkipped()
		{
			XmlDocument saved;
			using (Chapter chapter = new Chapter().Start())
				saved = chapter.Context.CopyGameState();
			// The saved key gets only an unknown state, and the door gets an unknown one beside
			// "open". On restore the key is expected back in "lying" and the door is expected to
			// keep "open".
			XmlElement key = (XmlElement)saved.SelectSingleNode("//logic[@idref='items_key']");
			key.InnerXml = "<active id='gone'/>";
			XmlElement door = (XmlElement)saved.SelectSingleNode("//logic[@idref='items_door']");
			door.InnerXml = "<active id='open'/><active id='gone'/>";

			using (Chapter chapter = new Chapter().Start(saved))
			{
				Assert.True(Chapter.Get<ItemAsset>("items_key").Logic.InState("lying"));
				Assert.True(Chapter.Get<ItemAsset>("items_door").Logic.InState("open"));
			}
		}

		[Fact]
		public void TheManagerReportsAClearedPoolOnceItsAssetsAreGone()
		{
			using (new Chapter())
			{
				PoolManager pools = PoolManager.Instance;
				Asset[] seen = null;
				// Captures the asset list at the moment the event fires, so the assertion checks
				// what the manager holds during the notification rather than afterwards.
				EventHandler record = (sender, e) => seen = pools.GetAssets();
				pools.PoolCleared += record;
				pools.GetPool<ItemPool>().Clear();
				pools.PoolCleared -= record;
				Assert.DoesNotContain(seen, a => a.Id == "items_key");
			}
		}

		[Fact]
		public void LogicStateKeepsHistoriesAndConditionedInteractions()
		{
			using (Chapter chapter = new Chapter().Start())
			{
				GameState state = chapter.Context.GameState;
				ItemAsset key = Chapter.Get<ItemAsset>("items_key");
				LogicState bob = state.GetLogicState("characters_bob");
				bob.SetActiveStates(new List<string> { "talking" });
				bob.SetHistories(new Dictionary<string, List<string>> { { "h", new List<string> { "waiting", "talking" } } });
				Assert.Equal(new[] { "waiting", "talking" }, state.GetLogicState("characters_bob").GetHistories()["h"]);

				// The entry conditioned on "taken" should only count once the key is in that
				// state, so CanInteractWith is expected false until "take" is sent. After that
				// entry is removed, the unconditioned entry under "characters_bob" is expected not
				// to allow interaction.
				bob.AddItemToInteractionList(key, "taken", "characters_hero");
				bob.AddItemToInteractionList(key, null, "characters_bob");
				Assert.False(bob.CanInteractWith(key));
				key.Logic.Send("take", null);
				Assert.True(bob.CanInteractWith(key));
				bob.RemoveItemFromInteractionList(key, "taken", "characters_hero");
				Assert.False(bob.CanInteractWith(key));
				bob.Reset();
				Assert.Empty(bob.GetActiveStateIds());
				Assert.Empty(bob.GetHistories());
			}
		}

		[Fact]
		public void QuestHintsAreOfferedWhenEnabledAndShownOneByOne()
		{
			using (Chapter chapter = new Chapter().Start())
			{
				QuestSystem quests = chapter.Context.QuestSystem;
				quests.ActivateQuest("quest_door");
				// Enabling hints for slot 0 adds hint markup whose id "find" is what GetNextHint
				// takes. The first call reveals a hint and returns true, and the second finds none
				// left.
				quests.SetQuestSlotHintsActive("quest_door", 0, true);
				Assert.Equal(new[] { "<p>texts_key</p>", "<p id=\"find\">notebook_hint</p>" }, quests.GetQuestSlots(0));

				Assert.True(quests.GetNextHint(0, "find"));
				Assert.False(quests.GetNextHint(0, "find"));
				Assert.Equal(new[] { "<p>texts_key</p>", "<p size=\"9\">texts_door</p>" }, quests.GetQuestSlots(0));
				quests.ShowQuestSlot("quest_door", "open");
				Assert.Equal("<p>texts_door</p>", quests.GetQuestSlots(0).Last());
			}
		}
	}
}
