/*
 * Implements an instant sequence action whose behaviour is a script, held as an IAction built by a
 * binding factory. SetBinding must run before FromXml, because parsing the element's text goes
 * through that factory. SetBinding also sets an empty script so that ToXml and GetInfotext have
 * something to export. When started, the script runs against the default data model, using the
 * owning sequence's owner asset id as the instance.
 */
using System;
using System.Xml;
using GalsaNia.Game.Core.Game;
using GalsaNia.StateChart.Engine;

namespace GalsaNia.Game.Core.Assets.Sequence.Actions {
	/// <summary>
	/// ScriptAction executes a scriptaction. It is an action
	///   represented by a script.
	/// </summary>
	[ActionCategory( "Logic" )]
	[ActionType( "ScriptAction" )]
	public class ScriptAction: InstantAction, IScriptableAction {
		private IDataBindingFactory bindingFactory;

		public override string Type { get { return "ScriptAction"; } }
		public IAction Script { get; private set; }

		public ScriptAction() { }

		public void SetBinding( IDataBindingFactory factory ) {
			bindingFactory = factory;
			//HACK: create empty action, so that the xml can export some string later
			Script = bindingFactory.createActionFromScript( "" );
		}
		protected override void Start() {
			IDataBinding db = StateChartPool.GetDefaultDataModel();
			db.ExecuteAction( Script, null, new DataInstanceId<string>( OwnerSequence.Owner.AssetId ) );
		}
		public override void FromXml( XmlNode node ) {
			base.FromXml( node );
			XmlText textnode = node.SelectSingleNode( "text()" ) as XmlText;
			// When the element has no text child, the script set by SetBinding is kept.
			if( textnode != null ) {
				Script = bindingFactory.createActionFromScript( textnode.Value );
			}
		}
		public override void ToXml( XmlElement node ) {
			base.ToXml( node );
			XmlText textnode = node.OwnerDocument.CreateTextNode( Script.ExportToString() );
			node.AppendChild( textnode );
		}
		public override string GetInfotext() {
			return Script.ExportToString();
		}
	}
}
