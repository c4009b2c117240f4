/*
 * A console save entry that always reports Autosave and an empty name and ignores assignments to
 * either. The episode-complete flag and targeted episode are stored normally and default to false
 * and empty.
 */
using System;
using GalsaNia.Game.Core.Game;

namespace GalsaNia.UnityPlugins.Game.Savegame
{
    public class ConsoleSavegameItem : AbstractSavegameItem
    {
        public override SavegameType Type {
            get { return SavegameType.Autosave; }
            // The setter discards the value, so Type stays Autosave.
            set { }
        }

        public override bool EpisodeCompleteSavegame {
            get { return _episodeCompleteSavegame; }
            set { _episodeCompleteSavegame = value; }
        }

        public override string TargetedEpisode {
            get { return _targetdEpisode; }
            set { _targetdEpisode = value; }
        }

        public override string Name
        {
            get { return ""; }
            set { }
        }
        private bool _episodeCompleteSavegame = false;
        private string _targetdEpisode = "";

        public override Byte[] GetData() {
            throw new NotImplementedException();
        }
    }
}
