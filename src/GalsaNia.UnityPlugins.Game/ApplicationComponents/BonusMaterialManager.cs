/*
 * Loads bonus-content definitions from the "bonus" XML text asset during Init and answers which
 * resources each gallery category holds and whether they are unlocked. InitItems groups each
 * resource path by category id and then by the id of the unlock element that contains it. GetItems
 * turns those groups into Item objects, marking each as unlocked when the application's saved
 * unlock list contains its unlock id, and HasUnlockedItems builds on GetItems. Definitions are
 * parsed once, before base.Init runs, and are only read afterwards.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;

namespace GalsaNia.UnityPlugins.Game.ApplicationComponents
{
	public class BonusMaterialManager : AbstractApplicationComponent
	{
		public static string CATEGORY_CONCEPT = "concept_art_gallery";
		public static string CATEGORY_MODEL = "3d_model_gallery";
		public static string CATEGORY_ARTWORK = "artworks";
		public static string CATEGORY_SOUNDTRACK = "soundtrack";
		public static string CATEGORY_INCONCERT = "raven_in_concert";
		
		
		/// <summary>
		/// Immutable result of GetItems: a resource path and whether its unlock id was in the saved
		/// unlock list at the moment of the call.
		/// </summary>
		public class Item
		{
			public string Resource { get; private set; }
			public bool Unlocked { get; private set; }
			
			public Item(string resouce, bool unlocked)
			{
				Resource = resouce;
				Unlocked = unlocked;
			}
		}
		
		/// <summary>
		/// Maps an unlock id to every resource path it releases; one id may list several paths, and
		/// duplicate paths are kept.
		/// </summary>
		private class Category
		{
			public void AddItem(string unlockId, string item)
			{
				if(!_unlockItems.ContainsKey(unlockId))
					_unlockItems.Add(unlockId, new List<string>());
				
				_unlockItems[unlockId].Add(item);
			}
			
			public IEnumerable<KeyValuePair<string, List<string>>> Items { get { return _unlockItems; } }
			
			private Dictionary<string, List<string>> _unlockItems = new Dictionary<string, List<string>>();
		}
		
		private Dictionary<string, Category> _categories = new Dictionary<string, Category>();
		
		public BonusMaterialManager(AbstractGameApplication application)			
			: base(application) { 		
		}
		
		public override void Init()
		{
			InitItems();
			
			base.Init();
		}
		
		private void InitItems()
		{
			var definitionsFile = Application.ResourceManager.GetResource<TextAsset>("bonus");
			if(definitionsFile != null) {
				var doc = new XmlDocument();
				doc.LoadXml(definitionsFile.text);
				
				// Category elements are matched anywhere in the document; the child elements of
				// each unlock element are the items.
				var categories = doc.SelectNodes("//category");
				foreach(XmlElement category in categories) {
					var categoryID = category.GetAttribute("id");
					var unlockeds = category.SelectNodes("unlock");

					foreach(XmlElement unlocked in unlockeds) {
						var elements = unlocked.ChildNodes;
						foreach(XmlElement element in elements) {
							var src = element.GetAttribute("src");

							// Only elements with a non-empty src are stored, and a category is
							// created on its first such item, so a category without any never
							// appears.
							if(!string.IsNullOrEmpty(src)) {
								if(!_categories.ContainsKey(categoryID))
									_categories.Add(categoryID, new Category());

								_categories[categoryID].AddItem(unlocked.GetAttribute("id"), element.GetAttribute("src"));
							}
						}
					}
				}
			}
		}

		public bool HasUnlockedItems(string category)
		{
			if(_categories.ContainsKey(category)) {
				var items = GetItems(category);
				foreach(var item in items)
				{
					if(item.Unlocked == true)
						return true;
				}
			}
			return false;
		}

		public Item[] GetItems(string category)
		{
			// A null or unknown category yields null rather than an empty array, which is why
			// HasUnlockedItems checks the key before calling this.
			if(category != null && _categories.ContainsKey(category)) {                
				var items = new List<Item>();
				foreach(var pair in _categories[category].Items) {
					foreach(var item in pair.Value) {
						if(Application.Config.Data.Unlocks.Contains(pair.Key))
							Debug.Log("content '" + item + "' is unlocked!");
						
						items.Add(new Item(item, Application.Config.Data.Unlocks.Contains(pair.Key)));
					}
				}
				return items.ToArray();
			}
			else
				return null;
		}
	}
}
