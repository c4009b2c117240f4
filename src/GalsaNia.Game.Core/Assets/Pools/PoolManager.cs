/*
 * Keeps one process-wide registry of asset pools, indexed both by type and by pool name, and
 * mirrors the pools' assets into a flat list so that lookups, tag searches, filtering and id
 * replacement can scan all assets at once. Each pool passed to AddPool is subscribed to, and its
 * add, remove, change, logic-change, clear and selection events update the flat list or the
 * selection before being raised again on this manager's own event hubs. Per-asset property
 * listeners sit in a nested map keyed by asset id, then property name. At game start a coroutine
 * prepares the assets, starts items, characters, scenes and tasks in that order, and then sends
 * "game.Started" to each asset that has logic; StopAssets stops the same kinds and destroys action
 * sequences. Workspace state is written and read as one "pool" element per pool, matched back by
 * name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using GalsaNia.Game.Core.Game;

namespace GalsaNia.Game.Core.Assets.Pools {
    /// <summary>
    /// Singleton Pattern. Holds a dictionary of asset pools. Additionally this class is responsible
    /// for saving and loading the workspace data of the pools.
    /// </summary>
    public class PoolManager {
        /// <summary>
        /// These hubs raise events again for UI or game code, so subscribers listen here once
        /// instead of attaching to every pool.
        /// </summary>
        public Util.EventUtil<EventHandler> SelectionChanged = new Util.EventUtil<EventHandler>();
        public Util.EventUtil<EventHandler> PoolCleared = new Util.EventUtil<EventHandler>();
        public Util.EventUtil<AssetEventHandler> AssetAdded = new Util.EventUtil<AssetEventHandler>();
        public Util.EventUtil<AssetEventHandler> AssetRemoved = new Util.EventUtil<AssetEventHandler>();
        public Util.EventUtil<AssetEventHandler> AssetChanged = new Util.EventUtil<AssetEventHandler>();
        public Util.EventUtil<AssetEventHandler> AssetLogicChanged = new Util.EventUtil<AssetEventHandler>();
        public Util.EventUtil<EventHandler> GameStateChanged = new Util.EventUtil<EventHandler>();

        /// <summary>
        /// Created eagerly by the static constructor, so Instance is never null.
        /// </summary>
        private static PoolManager instance;
        private Asset selectedAsset;
        /// <summary>
        /// Filled from each pool's current assets in AddPool and then kept in step by the pools'
        /// add and remove events; a pool clear rebuilds it from every registered pool.
        /// </summary>
        private List<Asset> allAssets;

        /// <summary>
        /// Both maps use Dictionary.Add, so registering a second pool under the same type or the
        /// same name throws ArgumentException.
        /// </summary>
        private Dictionary<Type, BaseAssetPool> pools;
        private Dictionary<string, BaseAssetPool> namedPools;

        /// <summary>
        /// Pending suggested-id to valid-id pairs, queued by ReplaceId and applied and emptied by
        /// ReplaceIds.
        /// </summary>
        private Dictionary<string, string> idReplacements;

        /// <summary>
        /// Maps asset id, then property name, to the listeners notified by AssetPropertyChanged.
        /// </summary>
        private Dictionary<string, Dictionary<string, List<AssetLogicListener>>> listener;

        private GameState currentGS;

        static PoolManager() {
            instance = new PoolManager();

        }

        public static PoolManager Instance {
            get {
                return instance;
            }
        }

        private PoolManager() {
            pools = new Dictionary<Type, BaseAssetPool>();
            namedPools = new Dictionary<string, BaseAssetPool>();
            allAssets = new List<Asset>();

            idReplacements = new Dictionary<string, string>();

            listener = new Dictionary<string, Dictionary<string, List<AssetLogicListener>>>();
        }

        /// <summary>
        /// Throws away every registered property listener by swapping in a new empty map; pools and
        /// assets are left untouched.
        /// </summary>
        public void Open() {
            listener = new Dictionary<string, Dictionary<string, List<AssetLogicListener>>>();
        }

        public Asset SelectedAsset {
            get {
                return selectedAsset;
            }
            set {
                // The field is assigned before the pool is told, so if the pool reports the
                // selection back through SelectionChanged, this equality check ends the round
                // trip. A null value is not passed to any pool, but the event still fires.
                if (selectedAsset != value) {
                    selectedAsset = value;
                    if (selectedAsset != null && selectedAsset.Pool != null) {
                        selectedAsset.Pool.SelectedAsset = value;
                    }
                    FireSelectionChanged();
                }
            }
        }

        private void FireSelectionChanged() {
            SelectionChanged.Invoke(this, EventArgs.Empty);
        }
        private void FirePoolCleared() {
            PoolCleared.Invoke(this, EventArgs.Empty);
        }
        private void FireAssetAdded(Asset a) {
            AssetAdded.Invoke(this, new AssetEventArgs(a));
        }
        private void FireAssetRemoved(Asset a) {
            AssetRemoved.Invoke(this, new AssetEventArgs(a));
        }
        private void FireAssetChanged(Asset a) {
            AssetChanged.Invoke(this, new AssetEventArgs(a));
        }
        private void FireAssetLogicChanged(Asset a) {
            AssetLogicChanged.Invoke(this, new AssetEventArgs(a));
        }

        public void AddPool(BaseAssetPool assetPool, Type type = null) {
            // Without an explicit type the pool is keyed by its runtime class, which is the type
            // GetPool<T> and HasPool<T> must then name exactly.
            if (type == null) type = assetPool.GetType();

            pools.Add(type, assetPool);
            namedPools.Add(assetPool.Name, assetPool);

            assetPool.SelectionChanged += new AssetEventHandler(assetPool_SelectionChanged);

            // Assets already in the pool are copied before subscribing; assets added later reach
            // the flat list through assetPool_AssetAdded.
            allAssets.AddRange(assetPool.GetAssets());

            assetPool.AssetAdded += new AssetEventHandler(assetPool_AssetAdded);
            assetPool.AssetRemoved += new AssetEventHandler(assetPool_AssetRemoved);
            assetPool.AssetChanged += new AssetEventHandler(assetPool_AssetChanged);

            assetPool.AssetLogicChanged += new AssetEventHandler(assetPool_AssetLogicChanged);

            assetPool.PoolCleared += new EventHandler(assetPool_PoolCleared);
        }

        /// <summary>
        /// Rebuilds the whole list from all pools rather than removing only the sender's assets,
        /// which keeps the flat list matching the pools whichever pool was cleared.
        /// </summary>
        private void assetPool_PoolCleared(object sender, EventArgs e) {
            allAssets.Clear();
            foreach (BaseAssetPool p in pools.Values) {
                allAssets.AddRange(p.GetAssets());
            }
            FirePoolCleared();
        }

        private void assetPool_AssetChanged(object sender, AssetEventArgs e) {
            FireAssetChanged(e.Asset);
        }

        private void assetPool_AssetLogicChanged(object sender, AssetEventArgs e) {
            AssetScriptChanged(e.Asset);
        }

        private void AssetScriptChanged(Asset a) {
            FireAssetLogicChanged(a);
        }

        private void assetPool_AssetRemoved(object sender, AssetEventArgs e) {
            allAssets.Remove(e.Asset);
            FireAssetRemoved(e.Asset);
        }

        private void assetPool_AssetAdded(object sender, AssetEventArgs e) {
            allAssets.Add(e.Asset);
            FireAssetAdded(e.Asset);
        }

        private void assetPool_SelectionChanged(object sender, AssetEventArgs e) {
            SelectedAsset = e.Asset;
        }

        public void AssetPropertyChanged(string assetId, string key, object value) {
            // Property changes for an asset id or property with no registered listeners are
            // silently ignored.
            if (listener.ContainsKey(assetId) && listener[assetId].ContainsKey(key)) {
                foreach (AssetLogicListener l in listener[assetId][key]) {
                    l.PropertyChanged(value);
                }
            }
        }

        public void RegisterAssetPropertyListener(AssetLogicListener l) {
            if (!listener.ContainsKey(l.Asset.AssetId)) {
                listener.Add(l.Asset.AssetId, new Dictionary<string, List<AssetLogicListener>>());
            }
            if (!listener[l.Asset.AssetId].ContainsKey(l.Property)) {
                listener[l.Asset.AssetId].Add(l.Property, new List<AssetLogicListener>());
            }
            // A listener already registered for the same asset and property is not added twice.
            // Removal below leaves empty inner lists and maps in place.
            if (!listener[l.Asset.AssetId][l.Property].Contains(l)) {
                listener[l.Asset.AssetId][l.Property].Add(l);
            }
        }
        public void RemoveAssetPropertyListener(AssetLogicListener l) {
            if (listener.ContainsKey(l.Asset.AssetId) && listener[l.Asset.AssetId].ContainsKey(l.Property)) {
                listener[l.Asset.AssetId][l.Property].Remove(l);
            }
        }

        public bool HasPool<PoolType>() where PoolType : BaseAssetPool {
            return pools.ContainsKey(typeof(PoolType));
        }
        public PoolType GetPool<PoolType>() where PoolType : BaseAssetPool {
            // Throws KeyNotFoundException when no pool was registered under that exact type; call
            // HasPool first if the pool may be absent.
            return (PoolType)pools[typeof(PoolType)];
        }
        public BaseAssetPool GetPoolByAssetId(string assetId) {
            foreach (BaseAssetPool p in pools.Values) {
                // Matches by prefix, so an asset id belongs to the pool whose name it starts with;
                // if one pool name is a prefix of another, the first match in dictionary order
                // wins.
                if (assetId.StartsWith(p.Name)) return p;
            }
            return null;
        }
        public BaseAssetPool GetPool(string name) {
            BaseAssetPool pool = null;
            // Returns null for an unknown name, unlike GetPool(Type), which throws.
            namedPools.TryGetValue(name, out pool);

            return pool;
        }
        public BaseAssetPool GetPool(Type t) {
            return pools[t];
        }

        public GameState CurrentGameState {
            get {
                return currentGS;
            }
            set {
                // GameStateChanged fires only when a different value is assigned.
                if (value != currentGS) {
                    currentGS = value;
                    FireCurrentGsChanged();
                }
            }
        }

        private void FireCurrentGsChanged() {
            GameStateChanged.Invoke(this, EventArgs.Empty);
        }

        public BaseAssetPool[] GetPools() {
            BaseAssetPool[] oPools = new BaseAssetPool[pools.Count];
            // Returns a new array, so callers may clear or unregister pools while looping over it,
            // as Unload does.
            pools.Values.CopyTo(oPools, 0);
            return oPools;
        }

        public Asset[] GetAssets() {
            return allAssets.ToArray();
        }

        public Asset[] GetLogicAssets() {
            List<Asset> oAssets = new List<Asset>();
            // Reads the pools directly instead of the flat list and keeps only pools whose
            // HasLogic is true.
            foreach (BaseAssetPool p in pools.Values) {
                if (p.HasLogic) {
                    oAssets.AddRange(p.GetAssets());
                }
            }
            return oAssets.ToArray();
        }

        public Asset[] GetFilteredAssets(AssetFilter filter) {
            return allAssets.FindAll(new Predicate<Asset>(filter.MatchesFilter)).ToArray();
        }

        public Asset GetAssetById(string id) {
            // Null, empty and "none" all mean no asset and return null without searching the
            // pools.
            if (id == null || id == "none" || id == "") return null;

            BaseAssetPool pool = GetPoolByAssetId(id);

            if (pool == null) {
                return null;
            }

            return pool.GetAssetById(id);
        }

        /// <summary>
        /// A coroutine: it yields null after each prepared asset, each started asset and each logic
        /// message, so the caller can spread the work over many steps. ItemPool, CharacterPool,
        /// ScenePool and TaskPool must be registered, or GetPool throws when that stage is reached.
        /// </summary>
        public IEnumerator AsyncStartAssets(GameContext context, IAssetPreparator preparator) {

            if (preparator != null) {
                foreach (Asset asset in allAssets) {
                    preparator.PrepareAsset(asset);
                    yield return null;
                }
            }

            //Items
            foreach (ItemAsset asset in GetPool<ItemPool>().GetTypedAssetsEnumerable()) {
                asset.Start(context);
                yield return null;
            }

            //Characters
            foreach (Character asset in GetPool<CharacterPool>().GetTypedAssetsEnumerable()) {
                asset.Start(context);
                yield return null;
            }

            //Scene
            foreach (Scene asset in GetPool<ScenePool>().GetTypedAssetsEnumerable()) {
                asset.Start(context);
                yield return null;
            }

            //Task
            foreach (Task asset in GetPool<TaskPool>().GetTypedAssetsEnumerable()) {
                asset.Start(context);
                yield return null;
            }
            // Sent only after all four kinds have been started, so logic handling "game.Started"
            // sees every item, character, scene and task already running; assets without logic
            // still take one yield.
            foreach (Asset a in allAssets) {
                AssetLogic l = a.GetLogic();
                if (l != null) {
                    l.Send("game.Started", null);
                }
                yield return null;
            }
        }
        /// <summary>
        /// Needs ItemPool, CharacterPool, ScenePool, TaskPool and ActionSequencePool registered;
        /// action sequences are destroyed rather than stopped.
        /// </summary>
        public void StopAssets() {
            ItemAsset[] items = GetPool<ItemPool>().GetTypedAssets();
            foreach (ItemAsset c in items) {
                c.Stop();
            }
            Character[] characters = GetPool<CharacterPool>().GetTypedAssets();
            foreach (Character c in characters) {
                c.Stop();
            }
            Scene[] scenes = GetPool<ScenePool>().GetTypedAssets();
            foreach (Scene s in scenes) {
                s.Stop();
            }
            Task[] tasks = GetPool<TaskPool>().GetTypedAssets();
            foreach (Task t in tasks) {
                t.Stop();
            }

            ActionSequence[] seqs = GetPool<ActionSequencePool>().GetTypedAssets();
            foreach (ActionSequence a in seqs) {
                a.Destroy();
            }
        }

        /// <summary>
        /// Clears each pool through the GetPools snapshot, then drops every registration, listener
        /// and the current game state so pools can be added again.
        /// </summary>
        public void Unload() {
            foreach (BaseAssetPool pool in GetPools()) {
                pool.Clear();
            }
            pools.Clear();
            namedPools.Clear();
            listener.Clear();
            currentGS = null;
        }

        public void FindAssetsByTagList(string tagList, List<Asset> taggedAssets) {
            // Tags are split on commas and spaces with empty entries dropped, so " red, big "
            // becomes "red" and "big". Matches are appended to the caller's list, which is not
            // cleared first.
            string[] _tags = tagList.Trim().Split(new char[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (Asset a in allAssets) {
                if (a.HasTags(_tags)) {
                    taggedAssets.Add(a);
                }
            }
        }

        /// <summary>
        /// Linear scan: true as soon as any asset, possibly a itself, reports that it uses a.
        /// </summary>
        public bool IsAssetUsed(Asset a) {
            foreach (Asset asset in allAssets) {
                if (asset.UsesAsset(a)) return true;
            }
            return false;
        }

        public void SaveWorkspace(XmlElement poolsnode) {
            // A null node means there is nothing to write into, so the method returns without
            // saving.
            if (poolsnode == null) return;

            foreach (BaseAssetPool p in pools.Values) {
                // Each pool gets its own "pool" element carrying its name, which LoadWorkspace
                // uses to find the pool again.
                XmlElement poolnode = poolsnode.OwnerDocument.CreateElement("pool");
                poolnode.SetAttribute("name", p.Name);
                p.SaveWorkspace(poolnode);
                poolsnode.AppendChild(poolnode);
            }
        }

        public void LoadWorkspace(XmlNode poolsnode) {
            if (poolsnode == null) return;

            XmlNodeList poolslist = poolsnode.SelectNodes("pool");
            foreach (XmlNode poolnode in poolslist) {
                // Entries with no name attribute, or naming a pool that is not registered, are
                // skipped, so stale workspace data is ignored.
                if (poolnode.Attributes["name"] != null) {
                    string poolname = poolnode.Attributes["name"].Value;
                    BaseAssetPool pool = GetPool(poolname);
                    if (pool != null) {
                        pool.LoadWorkspace(poolnode);
                    }
                }
            }
        }

        public void ReplaceId(string suggId, string validId) {
            // Queuing the same suggested id twice before ReplaceIds runs throws ArgumentException.
            idReplacements.Add(suggId, validId);
        }
        /// <summary>
        /// Applies every queued pair to every asset, then empties the queue; returns false when
        /// nothing was queued.
        /// </summary>
        public bool ReplaceIds() {
            if (idReplacements.Count == 0) {
                return false;
            }
            foreach (KeyValuePair<string, string> pair in idReplacements) {
                foreach (Asset a in allAssets) {
                    a.ReplaceId(pair.Key, pair.Value);
                }
            }
            idReplacements.Clear();
            return true;
        }

        public ItemAsset GetCharacterOrItem(string assetId) {
            // Items are checked first; returning a Character as ItemAsset compiles only because
            // Character converts to ItemAsset.
            ItemAsset item = GetPool<ItemPool>().GetTypedAssetById(assetId);
            if (item != null) return item;

            Character character = GetPool<CharacterPool>().GetTypedAssetById(assetId);
            if (character != null) return character;

            return null;
        }
    }
}
