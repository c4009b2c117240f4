/*
 * Animates one named property of Target with a ContinuesEaser. Start, Cancel and Update drive the
 * easer, and each easer callback writes its Current value through the base class's reflection
 * setter. The base receives null as its target, so Target has to be assigned before the effect
 * runs, since the setter reflects on its type. IsActive follows the easer and IsBlocking returns
 * the flag fixed at construction.
 */
using static GalsaNia.UnityPlugins.Game.Util.EaseUtil;

namespace GalsaNia.UnityPlugins.Game.GUI.Effects
{
	public class EaseEffect : AbstractEffect
	{
		#region Member
		
		/// <summary>
		/// Protected so subclasses such as EaseEaseEffect can issue further eases on the same
		/// easer.
		/// </summary>
		protected ContinuesEaser _easer = null;
		
		private float _from = 0.0f;
		private float _to = 1.0f;
		private float _duration = 1.0f;
		
		private bool _blocking = true;
		
		#endregion
		
		#region Constructor
		
		public EaseEffect(string property, float from = 0.0f, float to = 1.0f, float duration = 1.0f, bool blocking = true, object target = null)
			:base(null, property)
		{
			this._from = from;
			this._to = to;
			this._duration = duration;
			this._blocking = blocking;

			this._easer = new ContinuesEaser( OnEaseUpdate );
		}

		#endregion
		
		#region Abstract Implementation

		public override void Start()
		{
			_easer.Ease(_from, _to, _duration);
		}

		public override void Cancel()
		{
			_easer.Cancel();
		}

		public override void Update(float deltaTime)
		{
			_easer.Update(deltaTime);
		}

		/// <summary>
		/// Raises the ease update event.
		/// </summary>
		/// <param name="easer">Easer.</param>
		private void OnEaseUpdate(ContinuesEaser easer)
		{
            // Runs on each easer update; with UpdateChildren set and a gui element as Target, the
            // base setter also writes the value to each of its children.
            SetValue(easer.Current);
		}

		public override bool IsActive()
		{
			return _easer.IsEasing();
		}

		public override bool IsBlocking()
		{
			return _blocking;
		}

		#endregion
		
		#region Public Methods
		
		/// <summary>
		/// Change the target values during easeing.
		/// </summary>
		/// <param name="to">To.</param>
		/// <param name="duration">Duration.</param>
		public virtual void ChangeTarget(float to = 1.0f, float duration = 1.0f)
		{
			// Eases from the current value: an ease from 0 to 1 interrupted at 0.4 by
			// ChangeTarget(0, 0.5) then runs from 0.4 to 0 over 0.5.
			_easer.Ease(_easer.Current, to, duration);
		}
		
		#endregion
	}
}
