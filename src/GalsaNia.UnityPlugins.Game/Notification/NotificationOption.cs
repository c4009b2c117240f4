/*
 * A selectable notification option with a localization key and an optional handler. The close
 * variant runs the handler and then asks the NotificationManager to remove its notification. That
 * removal happens only after SetContext has supplied both the owning notification and the manager.
 */
using System;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;

namespace GalsaNia.UnityPlugins.Game.Notification
{
	public class NotificationOption
	{
		public string LocaKey { get; private set; }

		protected INotificationData   _owner;
		protected NotificationManager _context;

		private EventHandler          selectedHandler;

		public NotificationOption(string locaKey, EventHandler selected)
		{
			LocaKey         = locaKey;
			selectedHandler = selected;
		}

		public void SetContext(INotificationData owner, NotificationManager context)
		{
			_owner   = owner;
			_context = context;
		}

		public virtual void RaiseSelected()
		{
			if (selectedHandler != null)
				selectedHandler(this, EventArgs.Empty);
		}
	}

	public class NotificationCloseOption : NotificationOption
	{
		public NotificationCloseOption(string locaKey)
			: base(locaKey, null)
		{
		}

		public NotificationCloseOption(string locaKey, EventHandler selected)
			: base(locaKey, selected)
		{
		}

		public override void RaiseSelected()
		{
			base.RaiseSelected();

			if (_owner != null && _context != null)
				_context.RemoveNotification(_owner);
		}
	}
}
