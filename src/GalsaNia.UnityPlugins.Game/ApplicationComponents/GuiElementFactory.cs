/*
 * Creates GUI elements by type and name, attaches each to a parent under the GUI system, and can
 * bind it to a GuiProperties object cached by the path "GUI/"+name. Elements that implement
 * ILocalizable are tracked, so a change of text or speech language can relocalize them all.
 * Destruction is deferred: Destroy hides and queues elements, and each OnUpdate tears down the
 * queued ones whose own blocking check and top-level ancestor allow it. Teardown also drops the
 * element's localizable entry and its cached properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalsaNia.Game.Core.Util;
using GalsaNia.UnityPlugins.Game.GUI;
using GalsaNia.UnityPlugins.Game.GUI.Properties;
using GalsaNia.UnityPlugins.Game.Image;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.ApplicationComponents {
	/// <summary>
	/// Allows singularized creation and allocation/release of gui elements.
	/// </summary>
	public class GuiElementFactory : AbstractApplicationComponent 
	{
		/// <summary>
		/// Prefix for both the resource lookup and the properties cache key; an element named
		/// "Menu" maps to "GUI/Menu".
		/// </summary>
		private static string BASE_PATH = "GUI/";


		// Constructor

		public GuiElementFactory( AbstractGameApplication application ) : base( application ) { }

		
		// Overridables ( mostly for Tablets )

		protected virtual Type GetPropertiesType( Type type ) {
			// The properties class is found by naming convention from the element type's name, not
			// from any attribute.
			string name = type.Name;
			// For example, a generic type named Panel`1 becomes Panel, which resolves to
			// GalsaNia.UnityPlugins.Game.GUI.Properties.PanelProperties.
			if( type.IsGenericType ) name = name.Substring( 0, name.IndexOf( '`' ) ); // Remove the `1 or what have you
			name = string.Format( "GalsaNia.UnityPlugins.Game.GUI.Properties.{0}Properties", name );
			// With no assembly name, Type.GetType searches only the calling assembly and mscorlib,
			// and returns null when the class is not found there.
			Type propertiesType = Type.GetType( name );
			return propertiesType;
		}
		protected virtual T Create<T>( string name, AbstractGuiElement parent, bool includeProps ) where T : AbstractGuiElement 
		{
			Type realType = typeof( T );
			// Activator needs a public constructor taking one string. The element is added to its
			// parent before properties are bound, and Init runs last, so Init sees both the parent
			// and any bound properties.
			T instance = Activator.CreateInstance( realType, name ) as T;
			instance.Owner = Application.GuiSystem;
			parent.AddChild( instance );
			if( instance is ILocalizable ) {
				_localizables.Add( instance as ILocalizable );
			}
			if( includeProps ) {
				// A failure to resolve or create properties is only logged; the element is still
				// initialized and returned.
				try {
					Type propType = GetPropertiesType( typeof( T ) );
					CreateOrLoadProperties( name, propType, instance );
				} catch( Exception e ){
					UnityEngine.Debug.LogError( e );
				}

			}
			instance.Init();
			return instance;
		}
		
		// Methods
		
		/// <summary>
		/// Create the specified name and parent.
		/// </summary>
		/// <param name='name'>
		/// The Name of the new AbstractGuiElement
		/// </param>
		/// <param name='parent'>
		/// The parent container for the new AbstractGuiElement
		/// </param>
		/// <typeparam name='T'>
		/// A Type that conforms to AbstractGuiElement with a constructor of signature ( string )
		/// </typeparam>
		internal T Create<T>( string name, AbstractGuiElement parent ) where T : AbstractGuiElement 
		{
			return Create<T>( name, parent, false );
		}


		/// <summary>
		/// Creates the named element under the given parent and binds its properties.
		/// </summary>
		internal T CreatePropertyBound<T>( string name, AbstractGuiElement parent ) where T : AbstractGuiElement 
		{
			return Create<T>( name, parent, true );	
		}
		public T CreateOrLoadProperties<T>( Container drawable ) where T : GuiProperties, new() {
			return CreateOrLoadProperties( drawable.Name, typeof(T), drawable ) as T;
		}

		public GlyphChunkProvider CreateChunkProviderForLabel( Label label ) {
			// The input atlas is fetched once, on first use, and shared by every later provider.
			if( _inputAtlas == null ) _inputAtlas = Application.ResourceManager.GetInputAtlas();
			return new GlyphChunkProvider( this, _inputAtlas, label );
		}

	
		/// <summary>
		/// Returns the properties for GUI/name from the first source that has them: the cache, a
		/// resource loaded through the ResourceManager, or a new ScriptableObject of type t. A new
		/// instance calls Pull with subject as Target, while a loaded or cached one calls Push.
		/// Elements that share a name share one cached object, whose Target becomes the most
		/// recently bound element.
		/// </summary>
		public GuiProperties CreateOrLoadProperties( string name, Type t, AbstractGuiElement subject )
		{
			string toDesiredFilepath = BASE_PATH+name;
			GuiProperties properties = null;
			if( !_properties.ContainsKey( toDesiredFilepath ) ) {
				properties = Application.ResourceManager.GetResource( toDesiredFilepath, t ) as GuiProperties;
				if(properties == null ) { // Does Not Exist
					properties = ScriptableObject.CreateInstance( t ) as GuiProperties;
					properties.Target = subject;
					properties.Pull();

				} else { // Loaded. Good!
					properties.Target = subject;
					properties.Push();
				}
				_properties.Add( toDesiredFilepath, properties );
			} else { // Loaded. Good!
				properties = _properties[ toDesiredFilepath ];
				properties.Target = subject;
				properties.Push();
			}
			return properties;
		}




		public void ValidatePropertyAssets( IGuiPropertiesFactory factory ) {
			// Each cached properties object with a live Target is passed to the factory with its
			// GUI/ path; entries without a Target are skipped.
			foreach( GuiProperties @property in _properties.Values ) {
				if( @property == null || @property.Target == null ) continue;
				string path = BASE_PATH+@property.Target.Name;
				Type t = @property.GetType();
				factory.CreateSettingsAsset( @property, path );
				UnityEngine.Debug.Log( "Ensuring existance of " + @property.Target.Name + " of Type " + @property.GetType() );
			}
		}

		/// <summary>
		/// With recursive set, children are queued before their parent. Drawables become invisible
		/// and non-substantial at once, while the real teardown waits for UpdateDestroyDrawables.
		/// </summary>
		public void Destroy( AbstractGuiElement element, bool recursive=false )
		{
			if( recursive ) {
				foreach( AbstractGuiElement e in element.Children ) Destroy( e, recursive );
			}
			if( element is Drawable ) {
				( element as Drawable ).Substantial = false;
				( element as Drawable ).Visible = false;
			}
			_toBeDestroyed.Add( element );
		}
		public AbstractGuiElement[] ToBeDestroyed { 
			// Returns a copy, so callers cannot change the pending list.
			get { return _toBeDestroyed.ToArray(); }
		}

		// AbstractApplicationComponent
		public override void OnUpdate ()
		{
			base.OnUpdate ();
			// Properties are handled before deferred destruction in each update.
			UpdateProperties();
			UpdateDestroyDrawables();
		}


		private void UpdateProperties() 
		{
		}

		/// <summary>
		/// Walks up until it reaches an element whose parent has no parent (a direct child of the
		/// root, or the root itself) and returns that element's IsBlocking. For Root &gt; A &gt; B,
		/// a call on B checks A.
		/// </summary>
		private bool _ParentIsBlockting( AbstractGuiElement element ) {
			if( element.Parent != null && element.Parent.Parent != null ) {
				return _ParentIsBlockting( element.Parent );
			}
			return element.IsBlocking();
		}
		private void UpdateDestroyDrawables() {
			// The snapshot array lets entries be removed from _toBeDestroyed inside the loop.
			// Entries still blocking, on their own or through that ancestor, stay queued and are
			// retried on a later update.
			AbstractGuiElement[] deleting = _toBeDestroyed.Where( entry => !entry.IsBlocking() ).ToArray();
			for( int i = 0; i < deleting.Length; i++ ) {
				AbstractGuiElement entry = deleting[ i ];
				if( entry == null ) continue;
				if(  !_ParentIsBlockting( entry ) ) {
					entry.Destroy( Application.ResourceManager );
					if( entry is ILocalizable ) _localizables.Remove( entry as ILocalizable );
					_toBeDestroyed.Remove( entry );
					// Dropping the cache entry means a later element with the same name loads its
					// properties again.
					string toDesiredFilepath = BASE_PATH+entry.Name;
					if( _properties.ContainsKey( toDesiredFilepath ) ) _properties.Remove( toDesiredFilepath );
				}
			}

		}

		private void UpdateLocalizables( Config.ConfigData oldConfig, Config.ConfigData newConfig ) {
			// Relocalizes when the text language changes, or when text is set to OFF_VALUE and the
			// speech language changes.
			if( oldConfig.TextLang != newConfig.TextLang || 
				( newConfig.TextLang == Config.OFF_VALUE && oldConfig.SpeachLang != newConfig.SpeachLang ) ) 
			{
				foreach( ILocalizable l in _localizables ) l.Localize();
			}
		}

		// Overrides
		public override void OnConfigChanged ( GalsaNia.UnityPlugins.Game.ApplicationComponents.Config.ConfigData oldConfig, GalsaNia.UnityPlugins.Game.ApplicationComponents.Config.ConfigData newConfig )
		{
			base.OnConfigChanged (oldConfig, newConfig);
			UpdateLocalizables( oldConfig, newConfig );
		}

		/// <summary>
		/// Keyed by GUI/ path; filled by CreateOrLoadProperties and pruned when an element is
		/// destroyed.
		/// </summary>
		private Dictionary<string, GuiProperties> _properties = new Dictionary<string, GuiProperties>();
		private List<ILocalizable> _localizables = new List<ILocalizable>();
		private List<AbstractGuiElement> _toBeDestroyed = new List<AbstractGuiElement>();
		private ImageAtlas _inputAtlas = null;
	}
}
