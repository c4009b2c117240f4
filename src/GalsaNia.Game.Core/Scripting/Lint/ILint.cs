using System;
using System.Collections.Generic;
using System.Xml.XPath;
using GalsaNia.Game.Core.Assets;
using GalsaNia.Game.Core.Assets.Pools;

namespace GalsaNia.Game.Core.Scripting.Lint
{
    /// <summary>
    /// Check returns true only when no pool had errors; HasErrors reports the same outcome
    /// afterwards, and OnDone delivers the ResultSet and the asset list when the run finishes.
    /// </summary>
    public interface ILint
    {
        /// <summary>
        /// Performs checks consistency checks for all asset pools
        /// </summary>
        /// <returns>true if no pool had errors, false otherwise</returns>
        bool Check(BaseAssetPool[] pools);

        /// <summary>
        /// Indicates if errors were found during the check.
        /// </summary>
        bool HasErrors();

        /// <summary>
        /// Event that will be invoked whenever the lint has finished execution.
        /// </summary>
        event Action<ResultSet, List<Asset>> OnDone;
    }
}
