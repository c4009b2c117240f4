using System;
using System.Collections.Generic;
using System.Xml;
using GalsaNia.Game.Core.Game;
using GalsaNia.Game.Core.Util;
using GalsaNia.Game.Core.Assets.Pools;


namespace GalsaNia.Game.Core.Assets.Pools {
    /// <summary>
    /// Gemeinsame Elemente fuer AssetPools
    /// </summary>
    public abstract class BaseAssetPool {
        /// <summary>
        /// Das ausgewaehlte Asset
        /// </summary>
        private Asset selectedAsset;

        /// <summary>
        /// Alle Assets, die im Pool sind
        /// </summary>
        protected Dictionary<string, Asset> allAssets;

        /// <summary>
        /// Name des AssetPools
        /// </summary>
        private string poolName;

        /// <summary>
        /// Der Filter, nach dem die zur Anzeige angezeigten Assets gefiltert werden
        /// </summary>
        private AssetFilter filter;

        /// <summary>
        /// Flag, ob der Filter aktiv ist oder nicht
        /// </summary>
        private bool filterActive;

        /// <summary>
        /// Erzeugt das Asset aus dem XML Node
        /// </summary>
        /// <param name="assetnode">Ein Xml Node</param>
        /// <param name="loader">Der Lader, von dem das Asset geladen wurde</param>
        /// <returns>Einen Asset</returns>
        protected abstract Asset AssetFromXml(XmlNode assetnode, AbstractAssetLoader loader, bool importAsGlobal);

        /// <summary>
        /// Wandelt ein Asset in ein XML Node
        /// </summary>
        /// <param name="node">Node in den das Asset geschrieben werden soll</param>
        /// <param name="loader">Der Lader, in den das Asset geschrieben werden soll</param>
        /// <param name="a">Das Asset</param>
        protected abstract void AssetToXml(XmlElement node, AbstractAssetLoader loader, Asset a);

        /// <summary>
        /// Baut ein neues Asset
        /// </summary>
        protected abstract Asset BuildNewAsset(string suggestedName);

        /// <summary>
        /// Returns or sets the filter object
        /// </summary>
        public AssetFilter Filter {
            get { return this.filter; }
            // The handler is detached from the old filter so that its changes no longer reach this
            // pool.
            set {
                if (this.filter != null) {
                    this.filter.FilterChanged -= new EventHandler(filter_FilterChanged);
                }

                this.filter = value;

                if (this.filter != null) {
                    this.filter.FilterChanged += new EventHandler(filter_FilterChanged);
                }
            }
        }

        /// <summary>
        /// Wird aufgerufen, wenn der Filter geaendert wird (nach aussen weitergeleitet)
        /// </summary>
        private void filter_FilterChanged(object sender, EventArgs e) {
            this.FireFilterChanged();
        }

        /// <summary>
        /// Returns or sets whether the filter is applied or not
        /// </summary>
        public bool FilterActive {
            get { return this.filterActive; }
            set { 
                this.filterActive = value;
                this.FireFilterChanged();
            }
        }
        #region EventHandler
        /// <summary>
        /// Event, das geworfen wird, wenn ein Asset zur Liste hinzugefuegt wird
        /// </summary>
        public EventUtil<AssetEventHandler> AssetAdded = new EventUtil<AssetEventHandler>();

        /// <summary>
        /// Event, das geworfen wird, wenn ein Asset von der Liste entfernt wird
        /// </summary>
        public EventUtil<AssetEventHandler> AssetRemoved = new EventUtil<AssetEventHandler>();

        /// <summary>
        /// Event, das geworfen wird, wenn die Auswahl geaendert wird
        /// </summary>
        public EventUtil<AssetEventHandler> SelectionChanged = new EventUtil<AssetEventHandler>();

        /// <summary>
        /// Event, das geworfen wird, wenn ein Asset geaendert wird, z.B. Name geaendert wird
        /// </summary>
        public EventUtil<AssetEventHandler> AssetChanged = new EventUtil<AssetEventHandler>();

        /// <summary>
        /// Event, das geworfen wird, wenn die Logik geaendert wird: Script neu geschrieben etc.
        /// </summary>
        public EventUtil<AssetEventHandler> AssetLogicChanged = new EventUtil<AssetEventHandler>();

        /// <summary>
        /// Event, das geworfen wird, wenn sich der Filter aendert
        /// </summary>
        public EventUtil<EventHandler> FilterChanged = new EventUtil<EventHandler>();

        /// <summary>
        /// Event, dass geworfen wird, wenn der Pool geleert wird
        /// </summary>
        public EventUtil<EventHandler> PoolCleared = new EventUtil<EventHandler>();

        /// <summary>
        /// Event, das geworfen wird, wenn sich der Fortschritt des aktuellen Ladevorgangs geaendert hat
        /// </summary>
        public EventUtil<EventHandler> ProgressChanged = new EventUtil<EventHandler>();

        #region Invoke-Methods
        protected void FireSelectionChanged(Asset a) {
            this.SelectionChanged.Invoke(new object[] { this, new AssetEventArgs(a) });
        }

        protected void FireAssetAdded(Asset a) {
            this.AssetAdded.Invoke(new object[] { this, new AssetEventArgs(a) });
        }

        protected void FireAssetRemoved(Asset a) {
            this.AssetRemoved.Invoke(new object[] { this, new AssetEventArgs(a) });
        }

        private void FirePoolCleared() {
            this.PoolCleared.Invoke(new object[] { this, EventArgs.Empty });
        }

        /// <summary>
        /// Internal so that assets can report their own changes, as Minigame.Background does.
        /// </summary>
        internal void FireAssetChanged(Asset a) {
            this.AssetChanged.Invoke(new object[] { this, new AssetEventArgs(a) });
        }

        /// <summary>
        /// die methode wird nicht von der pool direkt gefeuert, sondern vom logic controller...
        /// </summary>
        public void FireAssetLogicChanged(Asset a) {
            this.AssetLogicChanged.Invoke(new object[] { this, new AssetEventArgs(a) });
        }

        private void FireFilterChanged() {
            this.FilterChanged.Invoke(new object[] { this, EventArgs.Empty });
        }
        #endregion
        #endregion
        public BaseAssetPool(string name) {
            this.poolName = name;
            this.allAssets = new Dictionary<string, Asset>();
            // Assigned through the property so the handler gets attached. filterActive is set
            // through its field, so no event fires during construction.
            this.Filter = new AssetFilter();
            this.filterActive = true;
        }

        /// <summary>
        /// Das ausgewaehlte Asset
        /// </summary>
        public Asset SelectedAsset {
            get { return this.selectedAsset; }
            set { 
                // Fires even when the same asset is assigned again.
                this.selectedAsset = value;
                this.FireSelectionChanged(selectedAsset);
            }
        }

        /// <summary>
        /// Fuegt ein Asset dem Pool hinzu
        /// </summary>
        /// <param name="a">Das Asset, dass hinzugefuegt werden soll</param>
        public void AddAsset(Asset a) {
            // Pool is set before the insert so that AddedToPool and listeners can see it.
            // Dictionary.Add throws on a duplicate id; Pool is already set by then, and no event
            // fires.
            a.Pool = this;
            this.allAssets.Add(a.Id, a);
            a.AddedToPool();
            this.FireAssetAdded(a);
        }

        /// <summary>
        /// Entfernt ein Asset aus dem Pool and feuert die zugehoerigen Events
        /// </summary>
        /// <param name="a">Das zu entferneende Asset</param>
        public void RemoveAsset(Asset a) {
            // Called while the asset is still in the dictionary.
            a.RemovingFromPool();
            this.allAssets.Remove(a.Id);
            this.FireAssetRemoved(a);
        }

        public void Clear() {
            // Each asset gets RemovingFromPool, but only a single PoolCleared event fires, with no
            // AssetRemoved per asset.
            foreach (Asset a in this.allAssets.Values) {
                a.RemovingFromPool();
            }
            this.allAssets.Clear();
            this.FirePoolCleared();
        }

        /// <summary>
        /// A null id makes TryGetValue throw ArgumentNullException.
        /// </summary>
        public Asset GetAssetById(string id) {
            Asset r;
            if (this.allAssets.TryGetValue(id, out r))
                return r;
            else
                return null;
        }

        /// <summary>
        /// Erzeug eine gueltige Id zu einem vorgegebenen Asset-Namen, 
        /// damit kein Konflikt zwischen den Assets bestehen
        /// </summary>
        protected string GetValidId(string suggestedName) {
            // Example: pool "item" with "Red Key." becomes "item_red_key_".
            if (!suggestedName.StartsWith(this.poolName + "_")) {
                suggestedName = this.poolName + "_" + suggestedName;
            }

            suggestedName = suggestedName.Replace(' ', '_');
            suggestedName = suggestedName.Replace('.', '_');
            suggestedName = suggestedName.Replace(':', '_');
            suggestedName = suggestedName.Replace(';', '_');
            suggestedName = suggestedName.Replace(',', '_');
            suggestedName = suggestedName.Replace('/', '_');
            suggestedName = suggestedName.Replace('\\', '_');
            suggestedName = suggestedName.Replace('&', '_');
            suggestedName = suggestedName.Replace('<', '_');
            suggestedName = suggestedName.Replace('>', '_');
            suggestedName = suggestedName.Replace('#', '_');
            suggestedName = suggestedName.Replace('(', '_');
            suggestedName = suggestedName.Replace(')', '_');
            suggestedName = suggestedName.Replace('{', '_');
            suggestedName = suggestedName.Replace('}', '_');
            suggestedName = suggestedName.Replace('[', '_');
            suggestedName = suggestedName.Replace(']', '_');
            suggestedName = suggestedName.Replace('\'', '_');
            suggestedName = suggestedName.Replace('?', '_');
            suggestedName = suggestedName.Replace('!', '_');
            suggestedName = suggestedName.Replace('"', '_');
            suggestedName = suggestedName.Replace('„', '_');
            suggestedName = suggestedName.Replace('“', '_');
            suggestedName = suggestedName.Replace('´', '_');
            suggestedName = suggestedName.Replace('`', '_');
            // Only lowercase umlauts and ß are spelled out. Uppercase ones are lowered afterwards
            // and then fall under the > 'z' rule below, so "Ä" becomes "_".
            suggestedName = suggestedName.Replace("ä", "ae");
            suggestedName = suggestedName.Replace("ö", "oe");
            suggestedName = suggestedName.Replace("ü", "ue");
            suggestedName = suggestedName.Replace("ß", "ss");
            suggestedName = suggestedName.ToLower();

            // Every character above 'z' becomes '_', including '{', '|', '}', '~' and all
            // non-ASCII characters. Characters below 'z' that are not listed above, such as '-',
            // '+', '@', stay as they are.
            foreach (char c in suggestedName) {
                if (c > 'z') {
                    suggestedName = suggestedName.Replace(c, '_');
                }
            }

            if (this.GetAssetById(suggestedName) == null) {
                return suggestedName;
            }

            // A free name is used unchanged. Otherwise a counter starting at 0 is appended:
            // "item_x" becomes "item_x0", then "item_x1", and so on.
            int count = 0;
            string testname = suggestedName + count;
            while (this.GetAssetById(testname) != null) {
                count++;
                testname = suggestedName + count;
            }

            return testname;
        }

        /// <summary>
        /// Maps typographic quotes, dashes and the ellipsis to plain ASCII.
        /// </summary>
        protected static string ReplaceInvalidCharacters(string content) {
            string result = content;

            result = result.Replace("„", "\"");
            result = result.Replace("“", "\"");
            result = result.Replace("‚", "'");
            result = result.Replace("‘", "'");
            result = result.Replace("–", "-");
            result = result.Replace("…", "...");

            return result;
        }

        public Asset[] GetAssets() {
            Asset[] r = new Asset[this.allAssets.Count];
            // A snapshot in dictionary enumeration order, which is not sorted.
            this.allAssets.Values.CopyTo(r, 0);
            return r;
        }

        /// <summary>
        /// Gibt ein Array mit allen Assets zurueck, die den angegebenen Pfad haben
        /// </summary>
        public Asset[] GetAssetsAtPath(string path) {
            List<Asset> r = new List<Asset>();
            foreach (Asset a in this.allAssets.Values) {
                // Exact, case-sensitive path match with no subpaths, unlike the prefix match in
                // AssetFilter.
                if (a.Path == path)
                    r.Add(a);
            }
            return r.ToArray();
        }

        /// <summary>
        /// Erstellt ein neues Asset und schreibt alle Informationen, die das Asset beutzt, in die Properties Collection
        /// </summary>
        public virtual Asset CreateNew() {
            // The default name is the pool name, so pool "item" proposes "item_item".
            return CreateNew(this.Name);
        }

        /// <summary>
        /// Erstellt ein neues Asset mit dem anegeben Namen und schreibt 
        /// alle Informationen, die das Asset beutzt, in die Properties Collection
        /// </summary>
        public virtual Asset CreateNew(string suggestedName) {
            Asset r = BuildNewAsset(suggestedName);
            AssetLogic logic = r.GetLogic();
            if (logic != null) {
                // System properties are written only for assets that have logic.
                SetSystemProperties(logic.Properties);
            }
            return r;
        }

        /// <summary>
        /// Hilfsmethode, um systeminterne Properties in die Collection zu schreiben, die der Konstruktor sonst nicht schreibt.
        /// Wird von CreateNew() aufgerufen und dann weitergegeben, um die Properties einem neuen Asset anzulegen
        /// </summary>
        public virtual void SetSystemProperties(AssetLogicPropertiesCollection properties) {
        }

        public void SaveAssetBackup(Asset a, AbstractAssetLoader loader) {
            SaveSingleAsset(a, loader, true);
        }

        public void SaveSingleAsset(Asset a, AbstractAssetLoader loader, bool asBackup) {
            XmlDocument doc = new XmlDocument();
            XmlElement assetnode = doc.CreateElement("asset");
            assetnode.SetAttribute("id", a.Id);
            assetnode.SetAttribute("name", a.Displayname);
            assetnode.SetAttribute("path", a.Path);

            // Hash and tags are written only when non-empty, and the description only when it is
            // not "".
            if (!string.IsNullOrEmpty(a.AssetHash))
                assetnode.SetAttribute("hash", a.AssetHash);

            if (!string.IsNullOrEmpty(a.Tags)) {
                XmlElement tagsnode = doc.CreateElement("tags");
                foreach (string s in a.TagList) {
                    XmlElement node = doc.CreateElement("tag");
                    XmlText text = doc.CreateTextNode(s);
                    node.AppendChild(text);
                    tagsnode.AppendChild(node);
                }
                assetnode.AppendChild(tagsnode);
            }

            if (a.Description != "") {
                XmlElement metanode = doc.CreateElement("meta");
                XmlElement descriptionnode = doc.CreateElement("description");
                XmlText node = doc.CreateTextNode(a.Description);
                descriptionnode.AppendChild(node);
                metanode.AppendChild(descriptionnode);
                assetnode.AppendChild(metanode);
            }

            // The asset's save hook runs before the pool-specific content is written.
            if (asBackup)
                a.OnSaveBackup(loader);
            else
                a.OnSave(loader);

            this.AssetToXml(assetnode, loader, a);

            // The root is appended only after the subclass has filled it in.
            doc.AppendChild(assetnode);

            if (!asBackup)
                loader.SaveAsset(doc, this.poolName, a.Id, "xml");
            else
                loader.SaveBackupAsset(doc, this.poolName, a.Id);
        }

        /// <summary>
        /// Loads the Asset from the disk, thus creating a new, clean asset without changes since last save and puts it into the pool 
        /// (where the old asset gets removed). The global status is taken from the given flag
        /// </summary>
        public Asset RefreshSingleAsset(Asset a, AbstractAssetLoader loader, bool global) {
            XmlDocument doc = loader.GetAsset(this.poolName, a.Id, "xml", null) as XmlDocument;
            XmlNode assetnode = doc.FirstChild;
            Asset newAsset = this.AssetFromXml(assetnode, loader, global);

            if (newAsset != null) {
                // File attributes override whatever AssetFromXml set.
                if (assetnode.Attributes["id"] != null)
                    newAsset.Id = assetnode.Attributes["id"].Value;
                if (assetnode.Attributes["name"] != null)
                    newAsset.Displayname = assetnode.Attributes["name"].Value;
                if (assetnode.Attributes["path"] != null)
                    newAsset.Path = assetnode.Attributes["path"].Value;
                if (assetnode.Attributes["hash"] != null)
                    newAsset.AssetHash = assetnode.Attributes["hash"].Value;

                XmlNodeList taglist = assetnode.SelectNodes("tags/tag/text()");
                foreach (XmlNode tagnode in taglist) {
                    newAsset.TagList.Add(tagnode.Value);
                }

                XmlNode descriptionnode = assetnode.SelectSingleNode("meta/description/text()");
                if (descriptionnode != null) {
                    newAsset.Description = descriptionnode.Value;
                }

                newAsset.Global = global;
                // The old instance is removed from the dictionary only: it gets neither
                // RemovingFromPool nor AssetRemoved. AddAsset then fires AssetAdded for the new
                // instance.
                this.allAssets.Remove(a.Id);
                this.AddAsset(newAsset);

                AssetLogic newLogic = newAsset.GetLogic();
                if (newLogic != null) {
                    SetSystemProperties(newLogic.Properties);
                }
            }

            return newAsset;
        }

        public virtual void DeleteAssetFiles(Asset a, AbstractAssetLoader baseLoader, AbstractAssetLoader globalLoader) {
            // Files are deleted through the loader that matches the Global flag.
            if(a.Global) {
                a.OnDeleteAssetFiles(globalLoader);
                globalLoader.DeleteAsset(this.poolName, a.Id, "xml");
            } else {
                a.OnDeleteAssetFiles(baseLoader);
                baseLoader.DeleteAsset(this.poolName, a.Id, "xml");
            }
        }

        /// <summary>
        /// Serialisiert alle Assets im Pool in Loader
        /// </summary>
        public void ToXml(AbstractAssetLoader baseLoader, AbstractAssetLoader globalLoader) {
            // A double makes the progress division floating-point: 3 of 4 gives 0.75. An empty
            // pool reports only 0 and 1.
            double numAssets = this.allAssets.Count;
            int progress = 0;
            RaiseProgressChangeEvent(0);
            foreach (Asset a in this.allAssets.Values) {
                if (a.Global) {
                    SaveSingleAsset(a, globalLoader, false);
                } else {
                    SaveSingleAsset(a, baseLoader, false);
                }
                RaiseProgressChangeEvent(++progress / numAssets);
            }
            RaiseProgressChangeEvent(1);
        }

        /// <summary>
        /// Writes only non-global assets, with their id and tags but no name, path or description,
        /// into one document. Global assets are still counted for progress.
        /// </summary>
        public virtual void ToPackedXml(AbstractAssetLoader loader) {
            double numAssets = this.allAssets.Count;
            int progress = 0;
            RaiseProgressChangeEvent(0);

            XmlDocument doc = new XmlDocument();
            XmlElement poolnode = doc.CreateElement("assetpool");

            foreach (Asset a in this.allAssets.Values) {
                if (!a.Global) {
                    XmlElement assetnode = doc.CreateElement("asset");
                    assetnode.SetAttribute("id", a.Id);

                    if (!string.IsNullOrEmpty(a.Tags)) {
                        XmlElement tagsnode = doc.CreateElement("tags");
                        foreach (string s in a.TagList) {
                            XmlElement node = doc.CreateElement("tag");
                            XmlText text = doc.CreateTextNode(s);
                            node.AppendChild(text);
                            tagsnode.AppendChild(node);
                        }
                        assetnode.AppendChild(tagsnode);
                    }

                    a.OnSave(loader);
                    this.AssetToXml(assetnode, loader, a);

                    poolnode.AppendChild(assetnode);
                }

                RaiseProgressChangeEvent(++progress / numAssets);
            }

            doc.AppendChild(poolnode);
            // Saved with an empty pool name and the pool's name as the asset id.
            loader.SaveAsset(doc, "", this.poolName, "xml");
            RaiseProgressChangeEvent(1);
        }

        public void FromXml(XmlNode[] nodes, AbstractAssetLoader loader, bool global) {
            double numnodes = nodes.Length;
            int progress = 0;
            RaiseProgressChangeEvent(0);
            foreach (XmlNode node in nodes) {
                this.FromXml(node, loader, global);
                RaiseProgressChangeEvent(++progress / numnodes);
            }
            RaiseProgressChangeEvent(1);
        }

        /// <summary>
        /// The id attribute takes precedence over an id set by AssetFromXml. GetValidId adds the
        /// pool prefix, lowercases and appends a counter if the id is taken, so loading an existing
        /// id again gives it a suffix.
        /// </summary>
        public void FromXml(XmlNode node, AbstractAssetLoader loader, bool global) {
            Asset a = AssetFromXml(node, loader, global);

            if (a != null) {
                string oldId = a.Id;

                if (node.Attributes["id"] != null)
                    oldId = node.Attributes["id"].Value;

                string newId = this.GetValidId(oldId);

                if (node.Attributes["name"] != null)
                    a.Displayname = node.Attributes["name"].Value;
                if (node.Attributes["path"] != null)
                    a.Path = node.Attributes["path"].Value;
                if (node.Attributes["hash"] != null)
                    a.AssetHash = node.Attributes["hash"].Value;

                XmlNodeList taglist = node.SelectNodes("tags/tag/text()");
                foreach (XmlNode tagnode in taglist) {
                    a.TagList.Add(tagnode.Value);
                }

                XmlNode descriptionnode = node.SelectSingleNode("meta/description/text()");
                if (descriptionnode != null) {
                    a.Description = descriptionnode.Value;
                }

                a.Global = global;
                // The asset keeps the old id until the rename below has been applied everywhere.
                a.Id = oldId;

                if (newId != oldId) {
                    // Save and delete failures are ignored; the rename below happens anyway.
                    try {
                        ((XmlElement)node).SetAttribute("id", newId);
                        loader.SaveAsset(node.OwnerDocument, this.poolName, newId, "xml");
                        loader.DeleteAsset(this.poolName, oldId, "xml");
                    } catch (Exception) {

                    }
                    // References in all pools are switched to the new id.
                    PoolManager.Instance.ReplaceId(oldId, newId);
                    a.Id = newId;
                }

                this.AddAsset(a);

                AssetLogic newLogic = a.GetLogic();
                if (newLogic != null) {
                    SetSystemProperties(newLogic.Properties);
                }
            }
        }

        /// <summary>
        /// CSV import is not supported here and returns false; subclasses may override.
        /// </summary>
        public virtual bool FromCsv(System.IO.TextReader file, bool global) {
            return false;
        }

        /// <summary>
        /// Gibt die gefilterten Assets zurück.
        /// </summary>
        public Asset[] GetFilteredAssets() {
            List<Asset> r = new List<Asset>();

            // With the filter inactive or null, all assets are returned.
            if (this.filterActive && this.filter != null) {
                foreach (Asset a in this.allAssets.Values) {
                    if (this.filter.MatchesFilter(a)) {
                        r.Add(a);
                    }
                }

                return r.ToArray();
            } else {
                return GetAssets();
            }
        }

        public Asset[] GetFilteredAssets(AssetFilter filter) {
            // Null falls back to the pool's own filter and its active flag. A given filter is
            // applied regardless of FilterActive.
            if (filter == null)
                return GetFilteredAssets();

            List<Asset> r = new List<Asset>();
            foreach (Asset a in this.allAssets.Values) {
                if (filter.MatchesFilter(a)) {
                    r.Add(a);
                }
            }

            return r.ToArray();
        }

        /// <summary>
        /// Gibt die alphabetische Reihenfolge für die Ids zweier Assets zurück.
        /// </summary>
        /// <param name="a">Asset 1</param>
        /// <param name="b">Asset 2</param>
        /// <returns>Alphabetische Reihenfolge</returns>
        private int Comparison(Asset a, Asset b) {
            return string.Compare(a.Id, b.Id);
        }

        internal void SaveWorkspace(XmlElement poolnode) {
            if (poolnode == null) return;
            // bool.ToString writes "True" or "False", which bool.Parse in LoadWorkspace reads
            // back.
            poolnode.SetAttribute("filteractive", this.filterActive.ToString());
            if (this.filter != null) {
                XmlElement filterElement = poolnode.OwnerDocument.CreateElement("filter");
                filterElement.SetAttribute("nameFilterActive", this.filter.NameFilterActive.ToString());
                filterElement.SetAttribute("nameFilter", this.filter.NameFilter);
                filterElement.SetAttribute("pathFilterActive", this.filter.PathFilterActive.ToString());
                filterElement.SetAttribute("pathFilter", this.filter.PathFilter);

                poolnode.AppendChild(filterElement);
            }
        }

        internal void LoadWorkspace(XmlNode poolnode) {
            if (poolnode == null) return;
            if (poolnode.Attributes["filteractive"] != null) {
                // Set through the properties, so FilterChanged fires once per value. Once a filter
                // element is present, each of its four attributes is required; a missing one
                // throws NullReferenceException.
                this.FilterActive = bool.Parse(poolnode.Attributes["filteractive"].Value);
            }

            XmlNode filterElement = poolnode.SelectSingleNode("filter");
            if (filterElement != null) {
                this.filter.NameFilterActive = bool.Parse(filterElement.Attributes["nameFilterActive"].Value);
                this.filter.NameFilter = filterElement.Attributes["nameFilter"].Value;
                this.filter.PathFilterActive = bool.Parse(filterElement.Attributes["pathFilterActive"].Value);
                this.filter.PathFilter = filterElement.Attributes["pathFilter"].Value;
            }
        }

        #region Properties
        /// <summary>
        /// Name des AssetPools
        /// </summary>
        public string Name {
            get { return poolName; }
        }
        public virtual bool HasLogic {
            get { return false; }
        }

        public override string ToString() {
            return poolName;
        }
        #endregion

        #region Globalisation
        public void Globalize(Asset asset) {
            asset.Global = true;
        }

        public void Unglobalize(Asset asset) {
            asset.Global = false;
        }
        #endregion

        #region Progress Event handling
        private void RaiseProgressChangeEvent(double progress) {
            this.ProgressChanged.Invoke(new object[] { this, new ProgressEventArgs(progress) });
        }
        #endregion
    }

    public abstract class GenericAssetPool<AssetType> : BaseAssetPool where AssetType : Asset
    {
	    public GenericAssetPool(string name) : base(name) {}

	    /// <summary>
	    /// Returns the type safe version of the selected asset
	    /// </summary>
	    public AssetType TypedSelectedAsset {
		    // Throws InvalidCastException if the selected asset is not an AssetType; null passes
		    // through.
		    get { return (AssetType) SelectedAsset; }
	    }

	    /// <summary>
	    /// Fuegt ein Asset dem Pool hinzu
	    /// </summary>
	    /// <param name="a">Das Asset, dass hinzugefuegt werden soll</param>
	    public void AddTypedAsset(AssetType a) {
		    AddAsset(a);
	    }

	    /// <summary>
	    /// Null or empty ids, unknown ids and assets of another type all give the default value.
	    /// </summary>
	    public AssetType GetTypedAssetById(string id) {
		    if (string.IsNullOrEmpty(id))
			    return default(AssetType);

		    Asset r;
        
		    if (this.allAssets.TryGetValue(id, out r)) {
			    return r as AssetType;
		    }
		    else {
			    return default(AssetType);
		    }
	    }

	    public AssetType[] GetTypedAssets() {
		    AssetType[] r = new AssetType[this.allAssets.Count];
		    int iter = 0;
		    foreach (Asset a in this.allAssets.Values) {
			    // A hard cast: an asset of another type throws InvalidCastException.
			    AssetType na = (AssetType)a;
			    r[iter] = na;
			    iter++;
		    }
		    return r;
	    }

	    /// <summary>
	    /// Evaluated lazily, so adding or removing assets during enumeration makes the dictionary
	    /// enumerator throw InvalidOperationException.
	    /// </summary>
	    public IEnumerable<AssetType> GetTypedAssetsEnumerable() {
		    foreach (Asset a in this.allAssets.Values) {
			    AssetType na = (AssetType)a;
			    yield return na;
		    }
	    }

	    /// <summary>
	    /// Internal helper function to convert an Asset into an AssetType
	    /// </summary>
	    private AssetType converter(Asset asset) {
		    return (AssetType)asset;
	    }

    }
}
