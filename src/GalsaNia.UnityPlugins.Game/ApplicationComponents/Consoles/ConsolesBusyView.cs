/*
 * Busy overlay that adds "saving" and "loading" labels to the base busy view, plus a message
 * label. While a chapter loads, the message label rotates through random localized hints every
 * five seconds. SetTargetedChapter loads the hint texts, ShowLoading starts the rotation, and
 * OnUpdate drives it from the GUI delta time. HideLoading fades the message out and stops the
 * rotation. A separate installing mode shows a fixed message and a progress text set through
 * SetProgress.
 */
using System;
using UnityEngine;

using GalsaNia.UnityPlugins.Game.GUI;
using GalsaNia.UnityPlugins.Game.GUI.Effects;
using GalsaNia.UnityPlugins.Game.InputProvider;
using GalsaNia.UnityPlugins.Game.View;
namespace GalsaNia.UnityPlugins.Game.ApplicationComponents.Consoles {
    [RequireApplicationComponent(typeof(GuiSystem))]
    public class ConsolesBusyView : BusyView {
        const float TIME_TO_NEXT_TEXT = 5f;

        string[] _msgs = null;

        Label _msg = null;

        /// <summary>
        /// Countdown in seconds until the next hint; -1 means rotation is stopped.
        /// </summary>
        float _time = -1;
        /// <summary>
        /// Index into _msgs of the hint on screen; -1 forces the next random pick to count as new.
        /// </summary>
        int _current = -1;

        Label _saving = null;
        Label _loading = null;

        public ConsolesBusyView(AbstractGameApplication application)
            : base(application) {
        }

        public override void Init() {
            InitMessage();
            base.Init();
        }

        protected override void InitSaving(GalsaNia.UnityPlugins.Game.GUI.Drawable parent) {
            base.InitSaving(parent);

            _saving = Application
                .GuiElementFactory
                .CreatePropertyBound<GalsaNia.UnityPlugins.Game.GUI.Label>("BusyView/Saving", parent);
            _saving.ZDepth = parent.ZDepth - 1;
            // The label follows its parent's "hide" effect, so it disappears when the saving panel
            // finishes hiding.
            parent.OnEffectDone += (sender, args) => {
                if (args.Value == "hide")
                    _saving.Hide(false);
            };

        }
        protected override void InitLoading(GalsaNia.UnityPlugins.Game.GUI.Drawable parent) {
            base.InitLoading(parent);

            _loading = Application
                .GuiElementFactory
                .CreatePropertyBound<GalsaNia.UnityPlugins.Game.GUI.Label>("BusyView/Loading", parent);
            _loading.ZDepth = parent.ZDepth - 1;
            // This handler refreshes the scroll position after every effect on the loading panel,
            // not only after the "hide" effect.
            parent.OnEffectDone += (sender, args) => {
                UpdateScrollPosition();
                if (args.Value == "hide")
                    _loading.Hide(false);
            };
        }

        void InitMessage() {
            _msg = Application.GuiElementFactory.CreatePropertyBound<Label>(GetType().Name + "/Message", Application.GuiSystem.SafeFrame);
            _msg.ZDepth = GuiSystem.LayerToZDepth(GuiSystem.Layer.Busy);
            _msg.AddShowEffect(EffectFactory.AlphaFadeIn(0.5f, true, true));
            _msg.AddHideEffect(EffectFactory.AlphaFadeOut(0.5f, true, true));
            _msg.ChunkProvider = Application.GuiElementFactory.CreateChunkProviderForLabel(_msg);
        }

        public override void SetTargetedChapter(string chapter) {
            base.SetTargetedChapter(chapter);
            // The chapter must have at least three characters, because Substring(0,3) throws on
            // shorter strings.
            _msgs = Application.ResourceManager.GetLocalizedStrings(new string[] { 
                "busy_common", 
                "busy_" + chapter.Substring(0,3) 
            });
        }
        public override void OnUpdate() {
            base.OnUpdate();
            if (_time == -1)return;
            // Once the countdown reaches zero or below, UpdateMessage runs on every frame until it
            // sets a new countdown.
            if (_time > 0)
                _time -= Application.GuiSystem.DeltaTime;
            else
                UpdateMessage();
        }

        void UpdateMessage() {
            // While the Installing cause is set, the countdown stays expired and this check
            // repeats on every frame.
            if (_IsSet(Cause.Installing))return;//Installing has an own message
            if (_msgs.Length == 0) return;
            int next = UnityEngine.Random.Range(0, _msgs.Length);
            // If the random pick repeats the current hint, nothing changes and _time stays
            // expired, so another pick is tried on the next frame. A list with one entry therefore
            // keeps that text and retries on every frame.
            if (next != _current) {
                _current = next;
                _msg.Text = _msgs[_current];
                _time = TIME_TO_NEXT_TEXT;
            }
        }

        protected override void ShowSaving(Cause cause) {
            base.ShowSaving(cause);
            _saving.Show(false);
        }
        protected override void ShowLoading(Cause cause) {
            base.ShowLoading(cause);
            _loading.Show(false);
            if (cause == Cause.Installing) {
                _loading.LocaKey = "busy_installing";
                _msg.Text = Application.ResourceManager.GetLocalizedString("busy_installing_msg");
                if (!_msg.Visible)
                    _msg.Show(true);
            }
            else
                _loading.LocaKey = "busy_loading";
            // Resetting _current means the first pick always differs, so a hint appears at once
            // and the five-second timer starts.
            if (cause == Cause.LoadingChapter) {
                _msg.Show(true);
                _current = -1;
                UpdateMessage();
            }
        }
        protected override void HideLoading(Cause cause) {
            base.HideLoading(cause);

            // The message stays up if it is still blocking; in that case rotation also keeps
            // running.
            if (_msg.Visible && !_msg.IsBlocking()) {
                _msg.Hide(true);
                _time = -1f;
            }
        }
        internal void SetProgress(int value, long eta = 0) {
            string text = value.ToString() + " %";
            // The ETA, in seconds, is shown only when it is positive and under one day.
            if (eta > 0 && eta < 24 * 60 * 60) {
                text += " (" + FormatTime((int)eta) + ")";
            }
            _loading.Text = text;
        }

        string FormatTime(int seconds) {
            TimeSpan t = new TimeSpan(0, 0, seconds);
            // Hours are not wrapped at 24. For example, value 42 with eta 3725 gives "42 %
            // (1:02:05)".
            return string.Format("{0:0}:{1:00}:{2:00}", (int)t.TotalHours, t.Minutes.ToString("00"), t.Seconds.ToString("00"));
        }
    }
}
