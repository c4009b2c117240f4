using System;
using System.Collections.Generic;
using System.Linq;

using GalsaNia.Game.Core.Assets.Pools;
using GalsaNia.Game.Core.Assets;
using GalsaNia.Game.Core.Util;

namespace GalsaNia.Game.Core.Game
{
    /// <summary>
    /// Shows the items of one character at a time. The per-character record lives in the inventory
    /// state set by Start. currentItems mirrors only the entries of currentCharId, and the item
    /// events fire only for changes to that list.
    /// </summary>
    public class Inventory : GameComponent
    {
        // current inventory state
        InventoryState currentState;

        // current inventory list
        List<ItemAsset> currentItems;

        // currently active character on inventory
        String currentCharId;

        bool active;

        /// <summary>
        /// Event that's fired when one item is added to the inventory state
        /// </summary>
        public EventUtil<AssetEventHandler> ItemAdded = new EventUtil<AssetEventHandler>();

        /// <summary>
        /// Event that's fired when one item is removed from the inventory state
        /// </summary>
        public EventUtil<AssetEventHandler> ItemRemoved = new EventUtil<AssetEventHandler>();

        /// <summary>
        /// Event that's fired when the inventory state changes
        /// </summary>
        public EventUtil<EventHandler> StatusChanged = new EventUtil<EventHandler>();

        /// <summary>
        /// Event that's fired when the character that owns the inventory changes
        /// </summary>
        public EventUtil<EventHandler> InventoryCharacterChanged = new EventUtil<EventHandler>();
        

        /// <summary>
        /// Getter for current inventory item list
        /// </summary>
        public IEnumerable<ItemAsset> CurrentItems
        {
            // This returns the live list, not a copy. Enumerating it while AddItem, RemoveItem or
            // a character change runs throws InvalidOperationException.
            get { return currentItems; }
        }

        /// <summary>
        /// Returns the number of items the current inventory has
        /// </summary>
        public int CurrentItemCount
        {
            get { return currentItems.Count; }
        }

        /// <summary>
        /// Gets or sets the character that is an owner to the currently set inventory
        /// </summary>
        public String CurrentCharacter
        {
            get { return currentCharId; }
            // The id is stored even before Start, but the list is rebuilt and the event fired only
            // once a state exists. Setting the same id again still reloads and fires. The reload
            // raises no ItemAdded or ItemRemoved, so views must refresh on
            // InventoryCharacterChanged.
            set 
            {
                currentCharId = value;

                if (currentState != null)
                {
                    currentItems.Clear();

                    ItemPool ip = PoolManager.Instance.GetPool<ItemPool>();

                    // Load new item collection
                    List<String> itemIds = currentState.GetItemIds(value);
                    foreach (String id in itemIds)
                    {
                        currentItems.Add(ip.GetTypedAssetById(id));
                    }

                    // Fire character Change event
                    FireInventoryCharacterChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets if the inventory is active or not
        /// </summary>
        public bool Active
        {
            get { return active; }
            set
            {
                // Fires only on an actual change, so repeated sets with the same value raise no
                // event.
                if (this.active != value)
                {
                    active = value;
                    FireStatusChanged();
                }
            }
        }
        
        /// <summary>
        /// Fires an event that an item has been added to the inventory
        /// </summary>
        /// <param name="i">The item instance added to the inventory</param>
        private void FireItemAdded(ItemAsset i)
        {
            ItemAdded.Invoke(this, new AssetEventArgs(i));
        }

        /// <summary>
        /// Fires an event that an item has been removed from the inventory
        /// </summary>
        /// <param name="i">The item instance removed from the inventory</param>
        private void FireItemRemoved(ItemAsset i)
        {
            ItemRemoved.Invoke(this, new AssetEventArgs(i));
        }

        /// <summary>
        /// Fires an event that the status of the inventory has been changed
        /// </summary>
        private void FireStatusChanged()
        {
            StatusChanged.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Fires an event when the inventory character changes
        /// </summary>
        private void FireInventoryCharacterChanged()
        {
            InventoryCharacterChanged.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Initializes the inventory game component
        /// </summary>
        /// <param name="context">GameContext instance for the inventory</param>
        public Inventory(GameContext context) : base(context)
        {
            // new items list
            this.currentItems = new List<ItemAsset>();

            this.currentCharId = "";
        }

        /// <summary>
        /// Destroys the inventory instance and clears all references
        /// </summary>
        public override void Destroy()
        {
            base.Destroy();

            // clear all events
            this.ItemAdded.Clear();
            this.ItemRemoved.Clear();
            this.StatusChanged.Clear();
            this.InventoryCharacterChanged.Clear();
        }

        /// <summary>
        /// Removes an item reference from the inventory
        /// </summary>
        /// <param name="assetRef">Asset reference that will be removed from the inventory</param>
        public void RemoveItem(AssetRef assetRef)
        {
            // The as cast yields null for an asset that is not an ItemAsset, and RemoveItem then
            // ignores that null.
            RemoveItem(assetRef.ReferencedAsset as ItemAsset);
        }

        /// <summary>
        /// Removes an item reference from the inventory
        /// </summary>
        /// <param name="ItemId">Id of an asset that will be removed from the inventory</param>
        public void RemoveItem(string ItemId)
        {
            RemoveItem(PoolManager.Instance.GetPool<ItemPool>().GetTypedAssetById(ItemId));
        }

        /// <summary>
        /// Removes an item instance from the inventory
        /// </summary>
        /// <param name="i">Item asset that will be removed from the inventory</param>
        public void RemoveItem(ItemAsset i)
        {
            // Null is ignored, so a failed lookup by id or reference does nothing. The state is
            // updated before the list and the event, so ItemRemoved handlers see both already
            // changed. List.Remove drops only the first matching entry, so an item added twice
            // needs two removals.
            if (i != null)
            {
                this.currentState.RemoveItem(i.Id, this.currentCharId);
                this.currentItems.Remove(i);

                FireItemRemoved(i);
            }
        }

        /// <summary>
        /// For the current character this goes through RemoveItem, which keeps the visible list and
        /// ItemRemoved in step. For any other character only the state changes and no event fires.
        /// </summary>
        public void RemoveItemFromCharacter(ItemAsset ia, Character character)
        {
            if (character == null || ia == null) return;

            if (character.Id == currentCharId)
            {
                RemoveItem(ia);
                return;
            }

            currentState.RemoveItem(ia.Id, character.Id);
        }

        public void RemoveItemFromCharacter(string itemId, string characterId)
        {
            if (characterId == currentCharId)
            {
                RemoveItem(itemId);
                return;
            }

            currentState.RemoveItem(itemId, characterId);
        }

        /// <summary>
        /// Adds an item reference to the inventory
        /// </summary>
        /// <param name="assetRef">Asset reference that will be added to the inventory</param>
        public void AddItem(AssetRef assetRef)
        {
            AddItem(assetRef.ReferencedAsset as ItemAsset);
        }

        /// <summary>
        /// Adds an item instance to the inventory
        /// </summary>
        /// <param name="ItemId">Id of an asset that will be added to the inventory</param>
        public void AddItem(string ItemId)
        {
            AddItem(PoolManager.Instance.GetPool<ItemPool>().GetTypedAssetById(ItemId));
        }

        /// <summary>
        /// Adds an item to the inventory state
        /// </summary>
        /// <param name="i">Item asset that will be added to the inventory</param>
        public void AddItem(ItemAsset i)
        {
            // Same order as RemoveItem: state, then list, then ItemAdded. Nothing stops the same
            // item being added twice, and the list then holds it twice.
            if (i != null)
            {
                this.currentState.AddItem(i.Id, this.currentCharId);
                this.currentItems.Add(i);

                FireItemAdded(i);
            }
        }
       
        /// <summary>
        /// As in RemoveItemFromCharacter, only additions for the current character reach the list
        /// and raise ItemAdded.
        /// </summary>
        public void AddItemToCharacter(ItemAsset ia, Character character)
        {
            if (ia == null || character == null)
                return;

            if (character.Id == currentCharId)
            {
                AddItem(ia);
                return;
            }

            currentState.AddItem(ia.Id, character.Id);
        }

        /// <summary>
        /// Clears the items from the inventory
        /// </summary>
        public void Clear()
        {
            // Clear contents of current inventory
            ItemAsset[] itemCopy = this.currentItems.ToArray();
            // Iterates a copy because RemoveItem shrinks currentItems, and enumerating the list
            // itself would throw. Each item is also removed from the state and fires ItemRemoved.
            foreach (ItemAsset item in itemCopy)
            {
                this.RemoveItem(item);
            }
        }

         /// <summary>
        /// Clears the items from the character inventory specified by its id
        /// </summary>
        /// <param name="characterId">Id of the character that owns the inventory</param>
        public void Clear(string characterId)
        {
            // Clear current inventory and just return
            if (characterId == currentCharId)
            {
                Clear();
                return;
            }
            
            // Other characters have no loaded list, so their ids come from the state and are
            // removed there without events.
            List<String> itemIds = currentState.GetItemIds(characterId);

            foreach (String id in itemIds)
            {
                RemoveItemFromCharacter(id, characterId);
            }            
        }

        /// <summary>
        /// Checks if the inventory contains the item specified
        /// </summary>
        /// <param name="itemAsset">Item that is checked for in the inventory</param>
        /// <returns>True if the specified item is contained, false otherwise</returns>
        public bool Contains(ItemAsset itemAsset)
        {
            return Contains(itemAsset, currentCharId);
        }

        /// <summary>
        /// Checks if the inventory contains an item that's specified by its id
        /// </summary>
        /// <param name="itemAsset"></param>
        /// <param name="characterid"></param>
        /// <returns></returns>
        public bool Contains(ItemAsset itemAsset, String characterid)
        {
            if (itemAsset == null) return false;

            // Answers from the state, not from currentItems, so any character id can be asked
            // about. A null item always gives false.
            return currentState.Contains(itemAsset.Id, characterid);
        }
        
        /// <summary>
        /// Starts the inventory component and restores its last saved state
        /// </summary>
        public void Start()
        {
            //restore inventory state
            this.currentState = this.Context.GameState.GetInventoryState();
        }

        /// <summary>
        /// Stops the inventory component and clears items from the players view
        /// </summary>
        public void Stop()
        {
            // Clear goes through RemoveItem, so this also empties the current character's entries
            // in the inventory state and fires ItemRemoved for each item.
            Clear();
        }
    }
}
