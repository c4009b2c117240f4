/*
 * Carries the new active state of the dialog system to ActiveChanged listeners.
 */
using System;

namespace GalsaNia.Game.Core.Events
{
	public class DialogSystemActiveChangedEventArgs : EventArgs
	{
		public bool Active { get; private set; }

		public DialogSystemActiveChangedEventArgs (object sender, bool newStatus)
		{
			Active = newStatus;
		}
	}
}
