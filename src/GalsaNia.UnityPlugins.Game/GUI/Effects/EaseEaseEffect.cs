/*
 * Eases one property through two ranges: the base EaseEffect's from/to/duration and a second
 * from2/to2/duration2 set kept in its own fields.
 */
using static GalsaNia.UnityPlugins.Game.Util.EaseUtil;

namespace GalsaNia.UnityPlugins.Game.GUI.Effects
{
	internal class EaseEaseEffect : EaseEffect
	{
		#region Member
		
		private float _from = 0.0f;
		private float _to = 1.0f;
		private float _duration = 1.0f;
				
		#endregion

		#region Constructor
		
		public EaseEaseEffect(string property, float from = 0.0f, float to = 1.0f, float duration = 1.0f, float from2 = 0.0f, float to2 = 1.0f, float duration2 = 1.0f, bool blocking = true)
			:base(property, from, to, duration, blocking)
		{
			this._from = from2;
			this._to = to2;
			this._duration = duration2;
		}		

		#endregion

		public override void Start()
		{
			// Start issues the base range to the shared _easer and then immediately the second
			// range; how the two calls combine is up to ContinuesEaser.
			base.Start();

			_easer.Ease(_from, _to, _duration);
		}

	}
}
