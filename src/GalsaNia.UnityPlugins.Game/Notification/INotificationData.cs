/*
 * Notification content: a localization key, options, an integer priority, and the
 * NotificationManager set through SetContext.
 */
using GalsaNia.UnityPlugins.Game.ApplicationComponents;

using System.Collections.Generic;

namespace GalsaNia.UnityPlugins.Game.Notification
{
	public interface INotificationData
	{
		string GetContentLocaKey();
		IEnumerable<NotificationOption> GetOptions();
	    int GetPriority();
		void SetContext(NotificationManager notificationManager);
	}
}
