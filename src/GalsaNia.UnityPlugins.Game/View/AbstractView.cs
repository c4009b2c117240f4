/*
 * Base classes for GUI views built through a GuiElementFactory. AbstractView holds the factory,
 * routes localisation and resource lookups through its application's ResourceManager, and offers
 * empty virtual hooks for per-frame updates, config, game-context and scene-change notifications.
 * AbstractBookView adds a two-page book layout owned by a BookMenuViewManager: Init creates left
 * and right pages named after the view, puts a title label on the right page, then calls the
 * subclass page initialisers. AbstractSubBookView fills the left page with a back button that
 * calls the owner's Back.
 */
using System;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.Game.Core.Game;
using static GalsaNia.UnityPlugins.Game.ApplicationComponents.Config;
using GalsaNia.Game.Core.Assets;
using GalsaNia.UnityPlugins.Game.SceneChange;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.View
{
	public abstract class AbstractView
	{
        /// <summary>
        /// The factory must not be null: Localize and LoadResource dereference it and its
        /// Application.
        /// </summary>
        public AbstractView(GuiElementFactory guiElementFactory)
		{
            GuiElementFactory = guiElementFactory;
		}

		public abstract void Init ();
		public abstract void Show ();
		public abstract void Hide ();

        GuiElementFactory m_GuiElementFactory;
        protected GuiElementFactory GuiElementFactory
        {
            get { return m_GuiElementFactory; }
            private set { m_GuiElementFactory = value; }
        }

        protected string Localize(string key)
        {
            return GuiElementFactory.Application.ResourceManager.GetLocalizedString (key);
        }
		
        protected string Localize (GalsaNia.Game.Core.Assets.TextAsset asset)
        {
			return GuiElementFactory.Application.ResourceManager.GetLocalizedString (asset);
		}
		
        protected T LoadResource<T>(string id) where T : UnityEngine.Object
        {
            return GuiElementFactory.Application.ResourceManager.GetResource<T>(id);
        }
		
		// default name
		protected virtual string Name 
		{
			get 
			{
				// Uses the runtime type name, so each subclass gets its own default; a subclass
				// named MapView gets pages "MapView/Left" and "MapView/Right".
				return this.GetType ().Name;
			}
		}
		
		public virtual void Update(float deltaTime)
		{
			
		}
		
		public virtual void OnConfigChanged(ConfigData oldConfig, ConfigData newConfig)
		{
			
		}
		
		public virtual void OnGameContextChanged(GameContext oldContext, GameContext newContext,UnityGameControl oldControl, UnityGameControl newControl)
		{
			
		}
		
		public virtual void OnSceneChangeRequested(SceneChangeRequest request, SceneChangeActions actions)
		{
			
		}
	}
	

	public abstract class AbstractBookView : AbstractView
	{
        /// <summary>
        /// Bound to "&lt;right page name&gt;/Title"; null until Init runs.
        /// </summary>
        protected GUI.Label _title = null;
        /// <summary>
        /// Book, BookSettings and Init all read through this owner, so it must be set before any of
        /// them are used.
        /// </summary>
        private ApplicationComponents.BookMenuViewManager _owner = null;
        private GUI.Book.Page _left = null;
        private GUI.Book.Page _right = null;

        public AbstractBookView(GuiElementFactory guiElementFactory, ApplicationComponents.BookMenuViewManager owner)
            : base(guiElementFactory)
		{
            _owner = owner;
		}

        public ApplicationComponents.BookMenuViewManager Owner
        {
            get { return _owner; }
            set { _owner = value; }
        }

        public BookMenuView Book
        {
            get { return _owner.Book; }
        }

        public View.Properties.GlobalSpecialMenuBookSettings BookSettings
        {
            get
            {
                return _owner.Book.Settings;
            }
        }

        public GUI.Book.Page PageLeft
        {
            get { return _left; }
        }

        public GUI.Book.Page PageRight
        {
            get { return _right; }
        }
		
		public override void Init ()
        {
            // Pages are created first because the title's binding path uses the right page's name.
            _left = new GUI.Book.Page(Name+"/Left");
            _right = new GUI.Book.Page(Name+"/Right");

            _title = GuiElementFactory.CreatePropertyBound<GUI.Label>(_right.Name + "/Title", _right);
            _title.Color = Owner.Book.Settings.LabelTextColor;
            _title.HighColor = Owner.Book.Settings.LabelTextColor;

            // Subclass initialisers run after the title exists and its colours are set.
            InitPageLeft(_left);
            InitPageRight(_right);
		}

        protected abstract void InitPageLeft(GUI.Book.Page page);

        protected abstract void InitPageRight(GUI.Book.Page page);
		
		public override void Show ()
        {

		}
		
		public override void Hide ()
        {
           
		}

        /// <summary>
        /// No-op by default.
        /// </summary>
        internal virtual void CloseAllNotifications()
        {
        }
	}


    public abstract class AbstractSubBookView : AbstractBookView
    {
        private GUI.LabelButton _back = null;
        
        public AbstractSubBookView(GuiElementFactory guiElementFactory, ApplicationComponents.BookMenuViewManager owner)
            : base(guiElementFactory, owner)
        {
        }

        protected override void InitPageLeft(GUI.Book.Page page)
        {
            // Bound under "<left page>/Back"; a subclass overriding InitPageLeft loses this button
            // unless it calls the base method.
            _back = GuiElementFactory.CreatePropertyBound<GUI.LabelButton>(page.Name + "/Back", page);
            _back.Colors = Owner.Book.Settings.TextColors;
            _back.OnClicked += OnBackClickedHandler;
        }

        private void OnBackClickedHandler(object sender, EventArgs args)
        {
            // Navigation is left to the owner.
            Owner.Back ();
        }
    }
}
