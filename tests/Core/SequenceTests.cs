/*
 * Plays action sequences loaded from a data file through a game context's sequence player in
 * simulated 16 ms frames. It checks the order of script side effects by reading a "trace" string
 * in the Lua binding, which the tests expect the sequences' scripts to append to.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using GalsaNia.Game.Core.Assets;
using GalsaNia.Game.Core.Assets.Pools;
using GalsaNia.Game.Core.Assets.Sequence;
using GalsaNia.Game.Core.Game;
using GalsaNia.Game.Core.Scripting;
using GalsaNia.StateChart.Engine;
using GalsaNia.StateChart.Engine.LuaDataBinding;
using Xunit;

namespace Tests.Core
{
	public class SequenceTests
	{
		class Functions : AbstractExportedFunctions { }

		readonly LuaBinding binding = new LuaBinding(new Functions());
		readonly GameContext context;

		/// <summary>
		/// Each test gets a fresh instance. The shared pool manager is unloaded first, then the Lua
		/// binding, state chart defaults, action factory and pools are set up again before the
		/// sequence assets are read from XML.
		/// </summary>
		public SequenceTests()
		{
			PoolManager.Instance.Unload();
			binding.Start();
			LuaBindingFactory bindingFactory = new LuaBindingFactory();
			StateChartPool.SetDefaultDataModel(binding);
			StateChartPool.DataBindingFactory = bindingFactory;
			BaseActionFactory actions = new BaseActionFactory();
			actions.Initialize(bindingFactory);
			PoolManager.Instance.AddPool(new CharacterPool("characters", null, null, "default"));
			PoolManager.Instance.AddPool(new TextPool("texts", "default"));
			PoolManager.Instance.AddPool(new SpokenTextPool("spokentexts"));
			ActionSequencePool sequences = new ActionSequencePool("sequences", actions, bindingFactory);
			PoolManager.Instance.AddPool(sequences);

			XmlDocument doc = new XmlDocument();
			doc.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data/Sequence/sequences.xml"));
			foreach (XmlNode asset in doc.SelectNodes("//asset"))
				sequences.FromXml(asset, null, false);

			// Starts the trace empty so the expected strings can be compared exactly.
			binding["trace"] = "";
			context = new GameContext();
		}

		ActionSequence Sequence(string id)
		{
			return PoolManager.Instance.GetPool<ActionSequencePool>().GetTypedAssetById(id);
		}

		int Run(int frames)
		{
			// Advances at most the given number of 16 ms updates, stops as soon as the player goes
			// inactive, and returns the simulated time. A player that goes idle after 32 updates
			// returns 512.
			int ms = 0;
			for (int i = 0; i < frames && context.SequencePlayer.IsActive; i++, ms += 16)
				context.SequencePlayer.Update(16);
			return ms;
		}

		[Fact]
		public void PlaysPreSequenceWaitScriptAndBranchesToItsEnd()
		{
			context.SequencePlayer.PlaySequence(Sequence("sequences_main"), ActionSequencePlayer.MAIN_CHANNEL);
			Assert.True(context.SequencePlayer.IsBlocking);

			int ms = Run(1000);

			Assert.False(context.SequencePlayer.IsActive);
			Assert.InRange(ms, 500, 800);
			Assert.Equal("pre;main;taken;end;post;", binding["trace"]);
		}

		[Fact]
		public void ADecimalWaitLastsAsLongOnADeviceWithACommaDecimalSeparator()
		{
			CultureInfo culture = Thread.CurrentThread.CurrentCulture;
			// Runs the whole main-sequence test on a new instance under a culture whose decimal
			// separator is a comma. The finally block restores the thread's culture so it cannot
			// leak into other tests.
			Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
			try {
				new SequenceTests().PlaysPreSequenceWaitScriptAndBranchesToItsEnd();
			} finally {
				Thread.CurrentThread.CurrentCulture = culture;
			}
		}

		[Fact]
		public void ACameraFocusHoldsTheSequenceForItsDuration()
		{
			context.SequencePlayer.PlaySequence(Sequence("sequences_focus"), ActionSequencePlayer.MAIN_CHANNEL);
			// After 160 ms the focus step should still be holding, so the script after it has not
			// yet run. The next Run measures only the remaining time.
			Run(10);
			Assert.Equal("", binding["trace"]);

			int ms = Run(1000);
			Assert.False(context.SequencePlayer.IsActive);
			Assert.InRange(ms, 300, 600);
			Assert.Equal("focused;", binding["trace"]);
		}

		[Fact]
		public void SyncGroupEventDelayedTriggerAndSkip()
		{
			Assert.Equal(new[] { "w", "s1", "p" }, Sequence("sequences_edited").GetInitialActions().Select(a => a.Id));
			context.SequencePlayer.PlaySequence(Sequence("sequences_edited"), ActionSequencePlayer.MAIN_CHANNEL);
			Run(10);
			Assert.Equal("together;", binding["trace"]);

			// The "ping" event is expected to take effect within one frame, while the delayed
			// action needs further frames. Skip must end the rest of the sequence and still let
			// the closing script run.
			context.SequencePlayer.SendSequenceEvent("ping");
			Run(1);
			Assert.Equal("together;ping;", binding["trace"]);

			Run(20);
			Assert.Equal("together;ping;late;", binding["trace"]);
			Assert.True(context.SequencePlayer.IsActive);

			context.SequencePlayer.Skip();
			Run(10);
			Assert.False(context.SequencePlayer.IsActive);
			Assert.Equal("together;ping;late;after;", binding["trace"]);
		}
	}
}
