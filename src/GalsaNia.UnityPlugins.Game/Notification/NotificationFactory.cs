/*
 * Builds INotificationData objects from localisation keys, priorities and options. Each helper
 * wraps a BaseNotificatonData, which stores the priority, the content key and the options, and
 * hands the NotificationManager on to every option in SetContext. Create makes a two-choice
 * notification, CreateInfo a single close option labelled with the "notification_ok" key, and
 * CreateOptions any number of options.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Linq;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using System.Collections.Generic;


namespace GalsaNia.UnityPlugins.Game.Notification
{
    public static class NotificationFactory
    {

        /// <summary>
        /// Choice A is stored first, so it comes first from GetOptions.
        /// </summary>
        public static INotificationData Create(string contentLocaKey, string choiceALocaKey, string choiceBLocaKey, EventHandler chooseA, EventHandler chooseB, BaseNotificatonData.Priority priority = BaseNotificatonData.Priority.Info)
        {
            return 
                new BaseNotificatonData((int)priority, contentLocaKey, new NotificationOption(choiceALocaKey, chooseA), new NotificationOption(choiceBLocaKey, chooseB));
        }

        public static INotificationData CreateInfo(string contentKey, BaseNotificatonData.Priority priority = BaseNotificatonData.Priority.Info)
        {
            return new BaseNotificatonData((int)priority, contentKey, new NotificationCloseOption("notification_ok"));
        }

        public static INotificationData CreateInfo(string contentKey, EventHandler selected, BaseNotificatonData.Priority priority = BaseNotificatonData.Priority.Info)
        {
            return new BaseNotificatonData((int)priority, contentKey, new NotificationCloseOption("notification_ok", selected));
        }

		public static INotificationData CreateOptions(BaseNotificatonData.Priority priority, string contentKey, params NotificationOption[] options)
		{
			return new BaseNotificatonData ((int)priority, contentKey, options);
		}

		/// <summary>
		/// The int overload accepts priorities between the named values, e.g. 100 between Warning
		/// (50) and Info (200).
		/// </summary>
		public static INotificationData CreateOptions(int priority, string contentKey, params NotificationOption[] options)
		{
			return new BaseNotificatonData (priority, contentKey, options);
		}

        // example implementation to fullfill the contract 
        // you should construct a notification in scene components by your own to override all default texts
        public class BaseNotificatonData : INotificationData
        { 
            /// <summary>
            /// Priorities are stored as plain ints, so the enum only names common values.
            /// </summary>
            public enum Priority { CriticalError = 0, Error = 10, Warning = 50, Info = 200 };

            private int _priority = 200;
            private string _content = null;
            private NotificationOption[] _options = null;

            private NotificationManager _context;
            public NotificationManager Context { get { return _context; } }

            public BaseNotificatonData(int priority, string content, params NotificationOption[] options)
            {
                this._priority = priority;
                this._content = content;
                this._options = options;
            }

            public string GetContentLocaKey()
            {
                return _content;
            }

            public IEnumerable<NotificationOption> GetOptions()
            {
                // A non-empty array is returned as is; an empty one yields Enumerable.Empty.
                if (_options.Length > 0)
                    return _options;
                return Enumerable.Empty<NotificationOption>();
            }

            public int GetPriority()
            {
                return _priority;
            }

            public void SetContext(NotificationManager context)
            {
                _context = context;
                // Each option receives both this notification and the manager.
                foreach (NotificationOption option in _options)
                {
                    option.SetContext(this, context);
                }
            }
        }
    }
}
