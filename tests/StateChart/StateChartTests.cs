/*
 * Loads state charts from SCXML and XMI files into the static state chart pool under string ids,
 * drives them with events, and checks their active states and the Lua globals their scripts set.
 * Each test builds a fresh binding, and Dispose removes the ids the tests use so the static pool
 * does not carry them over.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GalsaNia.StateChart.Engine;
using GalsaNia.StateChart.Engine.LuaDataBinding;
using Tests.Core;
using Xunit;

namespace Tests.StateChart
{
	public class StateChartTests : IDisposable
	{
		static readonly string Dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "statecharts");
		readonly LuaBinding binding = new LuaBinding(new Chapter.Functions());

		public StateChartTests()
		{
			StateChartPool.SetDefaultDataModel(binding);
			StateChartPool.DataBindingFactory = new LuaBindingFactory();
			binding.FromXml(null);
			binding.Start();
		}

		public void Dispose()
		{
			foreach (string id in new[] { "door", "door_copy", "lamp" })
				StateChartPool.RemoveInstance(new DataInstanceId<string>(id));
		}

		/// <summary>
		/// Removing first lets an id be reused. With no states the chart starts from its initial
		/// configuration; otherwise it resumes the given active states and histories.
		/// </summary>
		static InstanceId Start(StateChartTemplate chart, string id, List<string> states = null, Dictionary<string, List<string>> histories = null)
		{
			StateChartPool.RemoveInstance(new DataInstanceId<string>(id));
			StateChartPool.AddInstance(new DataInstanceId<string>(id), chart);
			if (states == null)
				StateChartPool.StartInstance(new DataInstanceId<string>(id));
			else
				StateChartPool.StartInstance(new DataInstanceId<string>(id), states, histories);
			return new DataInstanceId<string>(id);
		}

		[Fact]
		public void ScxmlChartRunsAndItsSnapshotRestoresIntoANewInstance()
		{
			InstanceId door = Start(StateChartPool.CreateStateChartFromFile(Path.Combine(Dir, "door.xml")), "door");
			Assert.True(StateChartPool.IsInState("closed", door));
			Assert.Equal("closed", binding["_globals.door"]);

			// The test expects "use" with "stick" to leave the door closed and "USE" with "key" to
			// open it, so the event data decides whether the transition is taken.
			StateChartPool.SendEvent("use", "stick", door);
			Assert.True(StateChartPool.IsInState("closed", door));
			StateChartPool.SendEvent("USE", "key", door);
			Assert.True(StateChartPool.IsInState("open", door));
			Assert.False(StateChartPool.IsInState("closed", door));
			Assert.Equal("open", binding["_globals.door"]);

			StateChartInterpreter running = StateChartPool.GetInterpreterByInstanceId(door);
			// A freshly loaded copy of the chart is started from the running door's snapshot of
			// state and history ids, and should then behave as an open door.
			InstanceId copy = Start(StateChartPool.CreateStateChartFromFile(Path.Combine(Dir, "door.xml")), "door_copy",
				running.SnapStateIds(), running.SnapHistoryIds());
			Assert.True(StateChartPool.IsInState("open", copy));
			StateChartPool.SendEvent("close", null, copy);
			Assert.True(StateChartPool.IsInState("closed", copy));
		}

		[Fact]
		public void AConditionThatFailsTakesNoTransitionAndLeavesTheScriptGlobalsAsTheyWere()
		{
			InstanceId door = Start(StateChartPool.CreateStateChartFromFile(Path.Combine(Dir, "door.xml")), "door");
			StateChartPool.SendEvent("knock", "hard", door);
			Assert.True(StateChartPool.IsInState("closed", door));
			// A failed condition must also leave "this" and "eventdata" unset in the binding after
			// the event.
			Assert.Null(binding["this"]);
			Assert.Null(binding["eventdata"]);
		}

		[Fact]
		public void XmiChartRuns()
		{
			InstanceId lamp = Start(StateChartPool.CreateStateChartFromFile(Path.Combine(Dir, "lamp.xmi")), "lamp");
			Assert.True(StateChartPool.IsInState("off", lamp));
			StateChartPool.SendEvent("switch", null, lamp);
			Assert.True(StateChartPool.IsInState("on", lamp));
			Assert.Equal("on", binding["_globals.lamp"]);
		}
	}
}
