/*
 * Holds the state tree of a state chart. StateChartRoot keeps the top-level states, and each state
 * owns its substates and transitions. StateChartTemplate builds, edits and queries that tree: it
 * gives every added state and transition an id that is unique across both kinds and stamps it with
 * the template's current interpreter. Lookups and collection walk each top-level state in turn and
 * recurse through BasicState. The template creates its root and links it back in the constructor,
 * but the interpreter is assigned from outside, so it should be set before anything is added.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GalsaNia.StateChart.Engine
{
	#region StateChartRoot

	/// <summary>
	/// 状态机的跟节点
	/// </summary>
	public class StateChartRoot
	{
		#region Data
		private BasicState initialstate;
		private List<BasicState> states;
		private StateChartTemplate sc;
		/// <summary>
		/// This value is what ToString returns, and the template's ToString forwards to it.
		/// </summary>
		private string id = "unnamed";
		#endregion

		#region Properties
		/// <summary>
		/// 初始状态
		/// </summary>
		public BasicState InitialState
		{
			get { return initialstate; }
			set { initialstate = value; }
		}

		/// <summary>
		/// 唯一标识
		/// </summary>
		public string Id
		{
			get { return id; }
			set { id = value; }
		}

		internal List<BasicState> States
		{
			get{return states;}
			set{states = value;}
		}

		/// <summary>
		/// 该根节点关联的状态机模板
		/// </summary>
		public StateChartTemplate StateChart
		{
			get { return sc; }
			internal set { sc = value; }
		}
		#endregion

		#region Construction

		public StateChartRoot()
		{
			states = new List<BasicState>();
		}
		#endregion

		/// <summary>
		/// 是否有指定的直接孩子节点
		/// </summary>
		/// <param name="child"></param>
		/// <returns></returns>
		public virtual bool HasSubState(BasicState child)
		{
			if (states.Contains(child))
				return true;
			return false;
		}

		/// <summary>
		/// 获得所有的直接孩子节点
		/// </summary>
		/// <returns></returns>
		public List<BasicState> GetSubStates()
		{
			// Returns a copy, so callers can change the list without changing the tree; the state
			// objects themselves are shared.
			return new List<BasicState>(states);
		}

		internal void AddState(BasicState s)
		{
			// Top-level states carry a null Parent. RemoveSubtree relies on this to decide whether
			// to detach a state from the root or from its parent's SubStates.
			s.Parent = null;
			states.Add(s);
		}

		internal bool RemoveState(BasicState s)
		{
			return states.Remove(s);
		}

		#region ToString
		public override string ToString()
		{
			return Id;
		}
		#endregion

		#region Query
		/// <summary>
		/// Appends to the caller's list instead of returning a new one, so repeated calls
		/// accumulate results; the list must not be null.
		/// </summary>
		internal void CollectAllStates(List<BasicState> collStates)
		{
			foreach(BasicState c in states)
			{
				c.CollectAllStates(collStates);
			}
		}

		internal void CollectAllTransitions(List<Transition> transitions)
		{
			foreach (BasicState c in states)
			{
				c.CollectAllTransitions(transitions); 
			}
		}

		internal BasicState GetStateByName(string name)
		{
			foreach (BasicState c in states)
			{
				// The first non-null result in top-level order wins; null means no state anywhere
				// has that name.
				BasicState temp = c.GetStateByName(name);
                if (temp != null)
                    return temp;
			}
			return null;
		}

		internal Transition GetTransitionByName(string name)
		{
			foreach (BasicState c in states)
			{
				Transition temp = c.GetTransitionByName(name);
                if (temp != null)
                    return temp;
			}
			return null;
		}
		#endregion
	}
	#endregion

	/// <summary>
	/// 状态机模板
	/// </summary>
	public class StateChartTemplate
	{
		#region Data
		private StateChartRoot stateChart;
		private StateChartInterpreter interpreter;
		private string filename;
		#endregion

		#region Properties

		public StateChartRoot StateChartRoot
		{
			get{return stateChart;}
		}

		internal StateChartInterpreter Interpreter
		{
			get{return interpreter;}
			set{interpreter=value;}
		}

		public string Filename
		{
			get{return filename;}
			set{filename=value;}
		}
		#endregion

		#region Construction

		public StateChartTemplate()
		{
			stateChart = new StateChartRoot();
			stateChart.StateChart = this;
		}
		#endregion

		/// <summary>
		/// 向一个状态添加一颗子树
		/// </summary>
		/// <param name="subtree"></param>
		/// <param name="parent"></param>
		public void AddSubtree(BasicState subtree, BasicState parent)
		{
			// The subtree's children are already in subtree.SubStates. For them, AddState skips
			// the renaming and insertion and only sets their interpreter and Parent, so the
			// children keep their original ids.
			AddState(subtree, parent);

			foreach(BasicState c in subtree.SubStates)
			{
				AddSubtree(c, subtree);
			}
		}

		/// <summary>
		/// 向指定父节点添加一个子节点
		/// </summary>
		/// <param name="state"></param>
		/// <param name="parent"></param>
		internal void AddState(BasicState state, BasicState parent)
		{
			// A null parent means the state becomes a top-level state owned by the root.
			if (parent == null)
			{
				if (!stateChart.States.Contains(state))
				{
					// The id is made unique before insertion, so the state's own current name does
					// not count as taken. A state that is already present keeps its id.
					state.Id = GetValidId(state.Id);
					stateChart.AddState(state);
				}
			}
			else
			{
				if (!parent.SubStates.Contains(state))
				{
					state.Id = GetValidId(state.Id);
					parent.SubStates.Add(state);
				}
			}
			// These run even when the state was already present, which refreshes its interpreter
			// and parent link.
			state.StateChart = interpreter;
			state.Parent = parent;
		}

		/// <summary>
		/// 向一个状态添加一条转换
		/// </summary>
		/// <param name="t"></param>
		/// <param name="parent"></param>
		public void AddTransition(Transition t, BasicState parent)
		{
			t.StateChart = interpreter;
			t.StartState = parent;
			// States and transitions share one id namespace, because GetValidId checks both. The
			// parent must not be null, since its Transitions list is used directly.
			t.Id = GetValidId(t.Id);
			parent.Transitions.Add(t);
		}

		/// <summary>
		/// 移除一颗子树
		/// </summary>
		/// <param name="subtree"></param>
		public void RemoveSubtree(BasicState subtree)
		{
			// Detaches the subtree from whichever list holds it: the parent's SubStates, or the
			// root's list when Parent is null.
			if (subtree.Parent != null)
			{
				subtree.Parent.SubStates.Remove(subtree);
			}
			else
			{
				stateChart.RemoveState(subtree);
			}

			InternalRemoveSubtree(subtree);
		}

		internal void InternalRemoveSubtree(BasicState subtree)
		{
			// Only the StateChart reference is cleared, recursively for each state. Parent links
			// and the states' transitions are left as they are.
			subtree.StateChart = null;
			foreach (BasicState c in subtree.SubStates)
			{
				InternalRemoveSubtree(c);
			}
		}

		/// <summary>
		/// 移除一条转换
		/// </summary>
		/// <param name="toRemove"></param>
		public void RemoveTransition(Transition toRemove)
		{
			// Null or already detached transitions return early, so calling this twice on the same
			// transition does nothing the second time.
			if (toRemove == null || toRemove.StartState == null)
				return;

			toRemove.StartState.Transitions.Remove(toRemove);
			toRemove.StartState = null;
			toRemove.StateChart = null;
		}

		/// <summary>
		/// 返回指定名字的状态
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		public BasicState GetStateByName(string name)
		{
			if (name == null)
				return null;

			return StateChartRoot.GetStateByName(name);
		}

		/// <summary>
		/// 返回指定名字的转换
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		public Transition GetTransitionByName(string name)
		{
			if (name == null)
				return null;

			return StateChartRoot.GetTransitionByName(name);
		}

		#region ToString
		public override string ToString()
		{
			return StateChartRoot.ToString();
		}
		#endregion

		/// <summary>
		/// 获得一个有效的可用名字
		/// </summary>
		/// <param name="tempid"></param>
		/// <returns></returns>
		public string GetValidId(string tempid)
		{
			// Null or empty ids become "undefined" and then go through the same check as any other
			// id.
			if (string.IsNullOrEmpty(tempid))
				tempid = "undefined";

			if(GetStateByName(tempid) == null && GetTransitionByName(tempid) == null)
				return tempid;

			// Appends a counter with no separator. For example, if "Run" and "Run1" are both
			// taken, the loop tries "Run1" and then returns "Run2". Each candidate costs two full
			// tree walks, one for states and one for transitions.
			int i = 1;
			string newtempid = tempid + i;

			while(GetStateByName(newtempid) != null || GetTransitionByName(newtempid) != null)
			{
				i++;
				newtempid = tempid + i;
			}

			return newtempid;
		}

		/// <summary>
		/// 收集所有转换
		/// </summary>
		/// <param name="transitions"></param>
		public void CollectAllTransitions(List<Transition> transitions)
		{
			// Appends to the caller's list; results from earlier calls stay in it.
			this.StateChartRoot.CollectAllTransitions(transitions);
		}

		/// <summary>
		/// 收集所有状态
		/// </summary>
		/// <param name="states"></param>
		public void CollectAllState(List<BasicState> states)
		{
			this.StateChartRoot.CollectAllStates(states);
		}
    }
}
