/*
 * Pairs a reference to an action sequence with an optional condition. The reference is created
 * against the ActionSequencePool in the constructor. The condition is read and written as text
 * through ConditionString: an existing condition is updated in place, and when none exists one is
 * built with the factory passed to the constructor.
 */
using System;
using GalsaNia.Game.Core.Assets.Pools;
using GalsaNia.StateChart.Engine;

namespace GalsaNia.Game.Core.Assets {
	public class KapeStructureException: Exception {
		public KapeStructureException() { }
		public KapeStructureException( string message ) : base( message ) { }
	}
	public class ConditionedActionSequence {
		private IDataBindingFactory factory;
		public ICondition Condition { get; set; }
		public string ConditionString {
			get {
				if( Condition != null ) {
					return Condition.ExportToString();
				}
				return null;
			}
			set {
				if( Condition != null ) {
					Condition.Update( value );
				}
				else {
					Condition = factory.createCondition( value );
				}
			}
		}
		public AssetRef Sequence { get; set; }

		public ConditionedActionSequence( IDataBindingFactory factory ) {
			Sequence = new AssetRef( PoolManager.Instance.GetPool<ActionSequencePool>() );
			this.factory = factory;
		}
		public override string ToString() {
			string result = Sequence.ToString();
			string condString = Condition != null ? Condition.ExportToString() : null;
			// The condition is appended in parentheses only when its exported text is non-empty,
			// giving a result such as the sequence text followed by " (cond)".
			if( !string.IsNullOrEmpty( condString ) ) {
				result += " (" + condString + ")";
			}
			return result;
		}
	}
}
