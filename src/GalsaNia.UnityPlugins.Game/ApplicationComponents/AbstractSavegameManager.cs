/*
 * Defines the contract for savegame storage: subclasses list, write, delete and load save items
 * and report play time, while the base class decides whether saving is allowed right now. Save and
 * Load report completion through the delegate passed in rather than a return value, so callers
 * must continue their flow in that handler.
 */
using System;
using System.Collections.Generic;
using GalsaNia.Game.Core.Game;
using GalsaNia.UnityPlugins.Game.Savegame;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.ApplicationComponents
{
    public abstract class AbstractSavegameManager : AbstractApplicationComponent
    {
        public AbstractSavegameManager(AbstractGameApplication application)
            : base(application)
        {
        }
        
        public abstract IEnumerable<GalsaNia.UnityPlugins.Game.Savegame.AbstractSavegameItem> GetSavegames();

        public delegate void LoadOperationEventHandler(object sender, SavegameLoadOperationEventArgs e);
        
        public delegate void SaveOperationEventHandler(object sender, SavegameSaveOperationEventArgs e);        
        
        public abstract void Save(string name, SaveOperationEventHandler onComplete);

        public abstract void Save(string name, AbstractSavegameItem item, SaveOperationEventHandler onComplete);

        public abstract void Autosave();

        public abstract void EpisodeAutosave(string targetEpisode);
        
        public abstract void Load(AbstractSavegameItem item, LoadOperationEventHandler onComplete);
        
        public abstract TimeSpan CurrentTimePlayed { get; }

        protected abstract void DeleteSavegame(AbstractSavegameItem item);

        protected abstract void WriteSavegame(AbstractSavegameItem item);

        /// <summary>
        /// Checks in order: a missing game context, blocked player interaction or an active
        /// minigame each make saving unavailable; subclasses may add further conditions.
        /// </summary>
        public virtual bool CanSave()
        {
            if (Context == null)
                return false;

            if (!Control.MayInteract())
                return false;

            if (Context.MinigameSystem.IsActive)
                return false;

            return true;
        }

        /// <summary>
        /// The base class always permits a new save; overrides can restrict it.
        /// </summary>
        public virtual bool CanCreateNewSave()
        {
            return true;
        }
    }
}
