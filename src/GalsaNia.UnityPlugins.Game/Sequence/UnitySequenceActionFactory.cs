/*
 * Builds sequence actions. Type names are looked up first among the action types found in this
 * assembly's sequence namespace, and the base factory handles everything else. Initialize must run
 * before building, since it fills that lookup.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using GalsaNia.Game.Core.Assets.Sequence;
using GalsaNia.Game.Core.Assets.Sequence.Actions;
using GalsaNia.StateChart.Engine;

namespace GalsaNia.UnityPlugins.Game.Sequence
{
	public class UnitySequenceActionFactory : BaseActionFactory
	{
		#region Member Variables

		private AbstractGameApplication _application;
		
		#endregion

		protected Dictionary<string, Type> knownUnityActions;

		public UnitySequenceActionFactory (AbstractGameApplication application)
		{
			_application = application;
		}

		public override void Initialize (IDataBindingFactory bindingFactory)
		{
			base.Initialize (bindingFactory);

			knownUnityActions = base.GetActionsByNamespace (Assembly.GetExecutingAssembly (),
			                                               "GalsaNia.UnityPlugins.Game.Sequence");
		}

		public override SeqAction BuildActionByTypeName (string type)
		{
			// Actions implementing IUnityAction get the application passed in before they are
			// returned.
			if (!String.IsNullOrEmpty (type) && knownUnityActions.ContainsKey (type))
			{
				SeqAction action = base.BuildActionByType (knownUnityActions [type]);

				if( action is IUnityAction )
					(action as IUnityAction).SetApplication (_application);

				return action;
			} 

			return base.BuildActionByTypeName (type);
		}

	}
}
