using System;
using System.Linq;
using System.Xml;
using GalsaNia.Game.Core.Assets;
using GalsaNia.Game.Core.Assets.Pools;
using GalsaNia.Game.Core.Game;
using Xunit;

namespace Tests.Core
{
	/// <summary>One test per job of the core, through the chapter as the program joins it.</summary>
	public class ChapterTests
	{
		[Fact]
		public void AssetsLoadIntoTheirPoolsFromXmlAndTextsFromCsv()
		{
			using (new Chapter())
			{
				PoolManager pools = PoolManager.Instance;
				Assert.Equal(new[] { "items_door", "items_key" }, pools.GetPool<ItemPool>().GetTypedAssets().Select(a => a.Id).OrderBy(id => id));
				Assert.Equal(2, pools.GetPool<CharacterPool>().GetTypedAssets().Length);
				Assert.Equal(2, pools.GetPool<TopicPool>().GetTypedAssets().Length);
				Assert.Equal(2, pools.GetPool<ActionSequencePool>().GetTypedAssets().Length);
				Assert.Equal(2, Chapter.Get<Scene>("scenes_room").Shots.Count);
				Assert.Equal("Hello; how are you?", pools.GetPool<TextPool>().GetTypedAssetById("texts_hello").Content);
				SpokenTextAsset spoken = Chapter.Get<SpokenTextAsset>("spokentexts_hello");
				Assert.Equal("Hello stranger.", spoken.Content);
				Assert.Same(Chapter.Get<Character>("characters_bob"), spoken.Speaker.ReferencedAsset);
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

				chapter.Control.SetMouseOverItem(key);
				chapter.Control.UseCurrentItem();
				chapter.Frames(5);

				Assert.True(key.Logic.InState("taken"));
				Assert.True(context.Inventory.Contains(key));
				Assert.Equal(InteractionMode.NONE, key.InteractionMode);
				Assert.Equal(1f, key.Logic.GetProperty("Takes"));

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
	}
}
