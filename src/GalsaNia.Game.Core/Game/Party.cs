using System;
using System.Collections.Generic;
using System.Linq;

using GalsaNia.Game.Core.Assets.Pools;
using GalsaNia.Game.Core.Assets;
using GalsaNia.Game.Core.Util;

namespace GalsaNia.Game.Core.Game
{
    /// <summary>
    /// Keeps currentChars and the persisted PartyState in step. Start must run before any add,
    /// remove or Contains call, because currentState is only assigned there.
    /// </summary>
    public class Party : GameComponent
    {
        /// <summary>
        /// Event that's fired when one character is added
        /// </summary>
        public EventUtil<AssetEventHandler> CharacterAdded = new EventUtil<AssetEventHandler>();

        /// <summary>
        /// Event that's fired when one character is removed
        /// </summary>
        public EventUtil<AssetEventHandler> CharacterRemoved = new EventUtil<AssetEventHandler>();

        /// <summary>
        /// Event that's fired when the party changes
        /// </summary>
        public EventUtil<EventHandler> PartyChanged = new EventUtil<EventHandler>();
        
        // current character list
        List<Character> currentChars;

        // current party state
        PartyState currentState;

        /// <summary>
        /// Subset of currentChars whose entries are also flagged hidden in the party state.
        /// Membership uses List.Contains, so it follows Character's equality.
        /// </summary>
        private List<Character> _hiddenChars = new List<Character>();

        /// <summary>
        /// Getter for current character list
        /// </summary>
        public IEnumerable<Character> CurrentChars
        {
            get { return currentChars; }
        }

        /// <summary>
        /// Returns the number of characters currently in the party
        /// </summary>
        public int CurrentCharsCount
        {
            get { return currentChars.Count; }
        }

        /// <summary>
        /// Fires an event that an character has been added to the party
        /// </summary>
        /// <param name="i">The character asset instance added to the party</param>
        private void FireCharacterAdded(Character i)
        {
            CharacterAdded.Invoke(this, new AssetEventArgs(i));
        }

        /// <summary>
        /// Fires an event that an character has been removed from the party
        /// </summary>
        /// <param name="i">The character asset instance removed from the party</param>
        private void FireCharacterRemoved(Character i)
        {
            CharacterRemoved.Invoke(this, new AssetEventArgs(i));
        }

        /// <summary>
        /// Fires an event that the party state has changed
        /// </summary>
        private void FirePartyChanged()
        {
            PartyChanged.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Initializes the party component
        /// </summary>
        /// <param name="context"></param>
            public Party(GameContext context)
            : base(context)
            {
                // new character list
                this.currentChars = new List<Character>();
            }

        /// <summary>
        /// Destroys the party component and clears all references
        /// </summary>
        public override void Destroy()
        {
            // Events are cleared last so that handlers stop being referenced once the component is
            // gone.
            base.Destroy();

            // clear all references
            this.currentChars.Clear();

            _hiddenChars.Clear();

            // clear all events
            this.CharacterAdded.Clear();
            this.CharacterRemoved.Clear();
            this.PartyChanged.Clear();
        }

        /// <summary>
        /// Removes an item reference from the party
        /// </summary>
        /// <param name="assetRef">Asset reference that will be removed from the party</param>
        public void RemoveCharacter(AssetRef assetRef)
        {
            // The 'as' cast yields null for a non-Character asset, and the overload then ignores
            // it.
            RemoveCharacter(assetRef.ReferencedAsset as Character);
        }

        /// <summary>
        /// Removes an item instance from the party
        /// </summary>
        /// <param name="CharId">Id of an asset that will be removed from the party</param>
        public void RemoveCharacter(string CharId)
        {
            RemoveCharacter(PoolManager.Instance.GetPool<CharacterPool>().GetTypedAssetById(CharId));
        }

        /// <summary>
        /// Removes an character instance from the party
        /// </summary>
        /// <param name="i">Character asset that will be removed from the party</param>
        public void RemoveCharacter(Character i)
        {
            // A null character is ignored and no event fires.
            if (i != null)
            {
                if (_hiddenChars.Contains(i))
                    _hiddenChars.Remove(i);

                // The state is updated by Id before the list. CharacterRemoved fires even when the
                // character was not in currentChars.
                this.currentState.RemoveCharacter(i.Id);
                this.currentChars.Remove(i);

                FireCharacterRemoved(i);
            }
        }

        /// <summary>
        /// Adds an character reference to the party
        /// </summary>
        /// <param name="assetRef">Asset reference that will be added to the party</param>
        public void AddCharacter(AssetRef assetRef)
        {
            AddCharacter(assetRef.ReferencedAsset as Character);
        }

        /// <summary>
        /// Adds an character instance to the party
        /// </summary>
        /// <param name="CharacterId">Id of an asset that will be added to the party</param>
        public void AddCharacter(string CharacterId)
        {
            AddCharacter(PoolManager.Instance.GetPool<CharacterPool>().GetTypedAssetById(CharacterId));
        }

        /// <summary>
        /// Adds an character to the party state
        /// </summary>
        /// <param name="i">Character asset that will be added to the party</param>
        public void AddCharacter(Character i, bool hidden = false)
        {
            if (i != null)
            {
                // Every added character except the avatar's own is moved to the "inactive"
                // location.
                if(i != Context.Avatar.Character)
                    i.CurrentState.CurrentLocation = "inactive";

                if (hidden)
                    _hiddenChars.Add(i);

                // There is no duplicate check here, so adding the same character twice lists it
                // twice.
                this.currentState.AddCharacter(i.Id, hidden);
                this.currentChars.Add(i);

                FireCharacterAdded(i);
            }
        }

        internal void AddCharacterHidden(Character c)
        {
            AddCharacter(c, true);
        }

        /// <summary>
        /// Clears the characters from the party
        /// </summary>
        internal void Clear()
        {
            // Clear contents of current party
            Character[] itemCopy = this.currentChars.ToArray();
            // Iterates over a copy because RemoveCharacter shrinks currentChars. Enumerating the
            // list itself would throw InvalidOperationException.
            foreach (Character item in itemCopy)
            {
                this.RemoveCharacter(item);
            }
        }

        /// <summary>
        /// Checks if the party contains the character specified
        /// </summary>
        /// <param name="charAsset">Character that is checked for in the party</param>
        /// <returns>True if the specified character is contained, false otherwise</returns>
        internal bool Contains(Character charAsset)
        {
            if (charAsset == null) return false;

            // Checks the persisted state by Id, not currentChars. An id whose asset was missing at
            // Start still counts as contained.
            return currentState.Contains(charAsset.Id);
        }
        
        /// <summary>
        /// Initializes and starts the party component restoring all characters 
        /// </summary>
        public void Start()
        {
		    //restore party state
		    this.currentState = this.Context.GameState.GetPartyState();
            // The order of the stored ids gives the order of currentChars.
            List<string> newParty = this.currentState.GetCharacterIds();

		    // clear list
		    this.currentChars.Clear();

		    // add characters
		    CharacterPool infoPool = PoolManager.Instance.GetPool<CharacterPool>();
            foreach (string e in newParty)
		    {
			    Character c = infoPool.GetTypedAssetById(e);

                // Ids with no asset in the pool are skipped here but stay in currentState.
                if (c != null)
                {
			        this.currentChars.Add(c);

                    if (this.currentState.IsHiddenCharacter(e))
                        _hiddenChars.Add(c);
                }
		    }

            // Restoring fires only PartyChanged, not CharacterAdded per character.
            FirePartyChanged();
        }

        /// <summary>
        /// Clears the party instance
        /// </summary>
        public void Stop()
        {
            // Goes through RemoveCharacter, so the ids also leave currentState and
            // CharacterRemoved fires once per character.
            Clear();
        }

        /// <summary>
        /// Check if a given character is in the active party of the game
        /// </summary>
        /// <param name="assetId"></param>
        public bool IsCharacterInParty(string assetId)
        {
            for (int i = 0; i < this.currentChars.Count; i++)
            {
                // Matches by Id using ordinal string equality.
                if (this.currentChars[i].Id == assetId) { return true; }
            }
            return false;
        }

        public bool IsActiveCharacter(Character character)
        {
            // Compares with the avatar's character using ==.
            return Context.Avatar.Character == character;
        }

        public bool IsHiddenCharacter(Character character)
        {
            return _hiddenChars.Contains(character);
        }
    }
}
