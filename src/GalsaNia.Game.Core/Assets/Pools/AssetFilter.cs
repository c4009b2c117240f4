using System;
using GalsaNia.Game.Core.Util;

namespace GalsaNia.Game.Core.Assets.Pools {
    /// <summary>
    /// Filter fuer die Anzeige der Assets eines Pools: nach Name (Id oder Anzeigename) und nach Pfad.
    /// Neue Assets werden unter dem Pfad des Filters angelegt.
    /// </summary>
    public class AssetFilter {
        private string nameFilter = "";
        private string pathFilter = "";
        private bool nameFilterActive;
        private bool pathFilterActive;

        /// <summary>
        /// Event, das geworfen wird, wenn sich der Filter aendert
        /// </summary>
        public EventUtil<EventHandler> FilterChanged = new EventUtil<EventHandler>();

        public string NameFilter {
            get { return nameFilter; }
            // Null is stored as "", which MatchesFilter treats as "no name filter". Every setter
            // fires FilterChanged, even when the value is unchanged.
            set { nameFilter = value ?? ""; FireFilterChanged(); }
        }

        public string PathFilter {
            get { return pathFilter; }
            set { pathFilter = value ?? ""; FireFilterChanged(); }
        }

        public bool NameFilterActive {
            get { return nameFilterActive; }
            set { nameFilterActive = value; FireFilterChanged(); }
        }

        public bool PathFilterActive {
            get { return pathFilterActive; }
            set { pathFilterActive = value; FireFilterChanged(); }
        }

        public bool MatchesFilter(Asset a) {
            // Case-insensitive substring match on Id or Displayname. An empty filter text lets
            // everything pass, even when the filter is active.
            if (nameFilterActive && nameFilter != ""
                && a.Id.IndexOf(nameFilter, StringComparison.OrdinalIgnoreCase) < 0
                && (a.Displayname == null || a.Displayname.IndexOf(nameFilter, StringComparison.OrdinalIgnoreCase) < 0)) {
                return false;
            }
            // Case-insensitive prefix test, so "a\b" also matches "a\bc\d" and "a\bc". Assets
            // without a path fail the test.
            if (pathFilterActive && pathFilter != ""
                && (a.Path == null || !a.Path.StartsWith(pathFilter, StringComparison.OrdinalIgnoreCase))) {
                return false;
            }
            return true;
        }

        private void FireFilterChanged() {
            this.FilterChanged.Invoke(new object[] { this, EventArgs.Empty });
        }
    }
}
