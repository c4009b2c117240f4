/*
 * Queues notifications by priority and shows them one at a time through NotificationView. While a
 * notification is up, game interaction is blocked, the application is paused, and Escape/Back are
 * captured. AddNotification sorts the queue and may pre-empt the notification on screen.
 * ShowNextNotification defers itself while the application or scene is loading, and OnUpdate
 * retries it each frame. RemoveNotification and ClearAllNotifications undo the pause, block and
 * input registration once nothing is left to show. Notifications added before Init wait in the
 * queue until Init shows them.
 */
using System.Collections.Generic;
using System.Linq;
using GalsaNia.Game.Core.Util;
using GalsaNia.UnityPlugins.Game.Notification;
using GalsaNia.UnityPlugins.Game.InputProvider;
using GalsaNia.UnityPlugins.Game.View;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.ApplicationComponents {
    [RequireApplicationComponent(typeof(NotificationView))]
	public class NotificationManager : AbstractApplicationComponent {
		protected List<INotificationData> _notificationQueue = null;

		protected INotificationData _currentNotification = null;

		public NotificationManager(AbstractGameApplication application) : base(application) {
			_notificationQueue = new List<INotificationData>();
			if(application.ChapterLoader is AbstractStreamingChapterLoader)
				_streamingChapterLoader = application.ChapterLoader as AbstractStreamingChapterLoader;
		}

		public override void Init() {		
			base.Init();
		
			if (_notificationQueue.Count > 0)
				ShowNextNotification ();

		}


		public void AddNotification (INotificationData notification)
		{	
			if (_notificationQueue.Contains (notification))
				return;
			
			_notificationQueue.Add (notification);

			// OrderBy is ascending and stable, so lower priority values come first and equal
			// priorities keep their insertion order.
			_notificationQueue = _notificationQueue.OrderBy (n => n.GetPriority ()).ToList ();

			if (_currentNotification == null)
				ShowNextNotification();
			else
			if (_currentNotification.GetPriority () > notification.GetPriority ())
			{
				_notificationQueue.Add (_currentNotification);
				_notificationQueue = _notificationQueue.OrderBy (n => n.GetPriority ()).ToList ();
				ShowNextNotification();
			}
		}
		/// <summary>
		/// Set once the Escape/Back handlers are registered, so repeated shows do not register them
		/// twice.
		/// </summary>
		bool _active = false;


		bool _notificationPending = false;

		public override void OnUpdate()
		{
			base.OnUpdate ();
			if (_notificationPending) {
				_notificationPending = false;
				ShowNextNotification ();
			}
		}
		private AbstractStreamingChapterLoader _streamingChapterLoader;
		private void ShowNextNotification ()
		{
			if (!IsInitialized)
				return;
			
			// While loading, a pending chapter install is cancelled and the show is retried from
			// OnUpdate on each frame until loading ends.
			if (Application.ApplicationState == ApplicationState.Loading || Application.SceneManager.IsLoading) {
				if(_streamingChapterLoader != null && _streamingChapterLoader.IsInstalling)
					_streamingChapterLoader.CancelLoadChapterAsync();
				
				_notificationPending = true;
				
				return;
			}
			_notificationPending = false;
			// With an empty queue the view is left unchanged, but the input handlers are still
			// registered below.
			if (_notificationQueue.Count > 0) {
				_currentNotification = _notificationQueue[0];
				_notificationQueue.RemoveAt (0);
				
				_currentNotification.SetContext (this);
				if (Application.GameControl != null)
					Application.GameControl.BlockInteraction(BlockOperations.Notification);
				Application.NotificationView.Show (_currentNotification);
				Application.Pause(PauseOperations.Notification);
				Debug.Log("[Notifications] Show \"" + _currentNotification.GetContentLocaKey() +"\". In Queue: " + _notificationQueue.Count + ": " + string.Join(", ", _notificationQueue.Select(elem => elem.GetContentLocaKey()).ToArray()));
			}
			if (!_active) {
				_active = true;
                Application.InputManager.RegisterAction(InputAction.EscapeAction, OnEscapeActionHandler, 10);
                Application.InputManager.RegisterAction(InputAction.BackAction, OnEscapeActionHandler, 10);
			}
		}

		public void RemoveNotification (INotificationData notification)
		{

			// Removes every copy of the notification, not just the first one.
			while (_notificationQueue.Remove (notification))
			{
			}
			Debug.Log("[Notifications] Remove \"" + notification.GetContentLocaKey() + "\". In Queue: " + _notificationQueue.Count + ": " + string.Join(", ", _notificationQueue.Select(elem => elem.GetContentLocaKey()).ToArray()));
			if (_currentNotification == notification) {
				

				// Removing a notification that is only queued changes nothing on screen; removing
				// the one being shown advances to the next or tears everything down.
				if(_notificationQueue.Count > 0)
					ShowNextNotification();
				else {
					_currentNotification = null;
		
					Application.NotificationView.Hide ();

					if (Application.GameControl != null)
						Application.GameControl.UnblockInteraction(BlockOperations.Notification);

					Application.UnPause(PauseOperations.Notification);
                    Application.InputManager.UnRegisterAction(InputAction.EscapeAction, OnEscapeActionHandler, 10);
                    Application.InputManager.UnRegisterAction(InputAction.BackAction, OnEscapeActionHandler, 10);
					_active = false;
				}
			} 
		}

        /// <summary>
        /// Registered at priority 10 for both Escape and Back. It swallows the input while a
        /// notification is shown and unregisters itself once none is.
        /// </summary>
        protected virtual bool OnEscapeActionHandler(InputAction action, InputManager.InputState inputState, bool handled) {
            if (_currentNotification == null) {
                Application.InputManager.UnRegisterAction(InputAction.EscapeAction, OnEscapeActionHandler, 10);
                Application.InputManager.UnRegisterAction(InputAction.BackAction, OnEscapeActionHandler, 10);
                return false;
            }
            return true;
        }

		/// <summary>
		/// Only the waiting queue is checked, so the notification currently shown is not reported.
		/// </summary>
		internal bool HasNotification(INotificationData notification) {
			return _notificationQueue.Contains(notification);
		}

		public void ClearAllNotifications()
		{
			Debug.Log("[Notifications] Clear all notifications");
			_notificationQueue.Clear();
			if (_currentNotification != null)
			{
				_currentNotification = null;
		
				Application.NotificationView.Hide();

				if (Application.GameControl != null)
					Application.GameControl.UnblockInteraction(BlockOperations.Notification);

				Application.UnPause(PauseOperations.Notification);
                Application.InputManager.UnRegisterAction(InputAction.EscapeAction, OnEscapeActionHandler, 10);
                Application.InputManager.UnRegisterAction(InputAction.BackAction, OnEscapeActionHandler, 10);
				_active = false;
			}
		}
	}
}
