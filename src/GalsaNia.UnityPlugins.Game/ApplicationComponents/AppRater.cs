/*
 * Runs a two-step rating prompt through the application's notification list. ShowLikeNotification
 * asks whether the player likes the game. A yes leads to a rate prompt, and a no leads to a
 * feedback prompt. Accepting either second prompt opens RateLink or FeedbackLink. Any answer on
 * the second prompt sets Done, which makes Enabled false. Each handler first removes the
 * notification it belongs to, then adds the next one, so only one of these prompts is queued at a
 * time.
 */
using System;

using UnityEngine;
using GalsaNia.UnityPlugins.Game.Notification;

namespace GalsaNia.UnityPlugins.Game.ApplicationComponents
{
    public class AppRater : AbstractApplicationComponent
    {
        /// <summary>
        /// Only the four second-step handlers set this, whether the player accepts or declines.
        /// Answering only the first prompt leaves it false.
        /// </summary>
        public bool Done;

        /// <summary>
        /// Each field holds the notification its Show method created, so the matching click handler
        /// can remove that same instance. Calling a Show method again overwrites the field.
        /// </summary>
        protected INotificationData _likeNotification;
        protected INotificationData _rateNotification;
        protected INotificationData _feedbackNotification;

        /// <summary>
        /// Subclasses can override this to add their own conditions. The base version depends on
        /// Done alone.
        /// </summary>
        public virtual bool Enabled
        {
            get { return !Done; }
        }

        protected virtual string RateLink
        {
            get { return ""; }
        }

        protected string FeedbackLink
        {
            get { return "https://www.publisher.example/company/contact"; }
        }

        public AppRater(AbstractGameApplication application) : base(application) { }

        public void ShowLikeNotification()
        {
            _likeNotification = NotificationFactory.Create("AppRaterNotification_likeOrNot",
                                                          "AppRaterNotification_like",
                                                          "AppRaterNotification_dontLike",
                                                          OnLikeClickedHandler,
                                                           OnDontLikeClickedHandler,
                                                           NotificationFactory.BaseNotificatonData.Priority.Info);
            // The shared application instance's notification list is used, not a field of this
            // component.
            AbstractGameApplication.Instance.Notifications.AddNotification(_likeNotification);
        }

        protected void ShowRateNotification()
        {
            _rateNotification = NotificationFactory.Create("AppRaterNotification_rateOrNot",
                                                           "AppRaterNotification_rate",
                                                           "AppRaterNotification_dontRate",
                                                           OnRateClickedHandler,
                                                           OnDontRateClickedHandler,
                                                           NotificationFactory.BaseNotificatonData.Priority.Info);
            AbstractGameApplication.Instance.Notifications.AddNotification(_rateNotification);
        }

        protected void ShowFeedbackNotification()
        {
            _feedbackNotification = NotificationFactory.Create("AppRaterNotification_feedbackOrNot",
                                                              "AppRaterNotification_feedback",
                                                              "AppRaterNotification_noFeedback",
                                                              OnFeedbackClickedHandler,
                                                              OnNoFeedbackClickedHandler,
                                                              NotificationFactory.BaseNotificatonData.Priority.Info);
            AbstractGameApplication.Instance.Notifications.AddNotification(_feedbackNotification);
        }

        private void OnLikeClickedHandler(object sender, EventArgs args)
        {
            // The like prompt is removed before the rate prompt is added, so both are never listed
            // together.
            AbstractGameApplication.Instance.Notifications.RemoveNotification(_likeNotification);
            ShowRateNotification();
        }

        private void OnDontLikeClickedHandler(object sender, EventArgs args)
        {
            AbstractGameApplication.Instance.Notifications.RemoveNotification(_likeNotification);
            // A dislike branches to feedback instead of rating, so the rate link is never opened
            // on this path.
            ShowFeedbackNotification();
        }

        private void OnRateClickedHandler(object sender, EventArgs args)
        {
            AbstractGameApplication.Instance.Notifications.RemoveNotification(_rateNotification);
            // RateLink is virtual, so a platform subclass decides which address is opened.
            UnityEngine.Application.OpenURL(RateLink);
            // Done is set only after the URL call returns.
            Done = true;
        }

        private void OnDontRateClickedHandler(object sender, EventArgs args)
        {
            AbstractGameApplication.Instance.Notifications.RemoveNotification(_rateNotification);
            // Declining also completes the flow, so Enabled turns false here too.
            Done = true;
        }

        private void OnFeedbackClickedHandler(object sender, EventArgs args)
        {
            AbstractGameApplication.Instance.Notifications.RemoveNotification(_feedbackNotification);
            UnityEngine.Application.OpenURL(FeedbackLink);
            Done = true;
        }

        private void OnNoFeedbackClickedHandler(object sender, EventArgs args)
        {
            AbstractGameApplication.Instance.Notifications.RemoveNotification(_feedbackNotification);
            Done = true;
        }
    }
}
