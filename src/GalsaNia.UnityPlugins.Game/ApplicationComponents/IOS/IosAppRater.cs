/*
 * Specialises the rater's store link by the configured speech languages and falls back to a store
 * search link when neither known language is listed.
 */
using System.Linq;

using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.ApplicationComponents.IOS
{
    public class IosAppRater : AppRater
    {
        public IosAppRater(AbstractGameApplication application) : base(application) { }

        public override bool Enabled
        {
            get { return !Done; }
        }

        protected override string RateLink
        {
            get
            {
                // English is checked before German, so a list containing both yields the English
                // link. A list with neither falls through to the search link.
                if (Application.Config.Values.SpeechLangs.Contains("en"))
                    return "itms-apps://itunes.apple.com/app/idAPP_ID_EN";
                else if (Application.Config.Values.SpeechLangs.Contains("de"))
                    return "itms-apps://itunes.apple.com/app/idAPP_ID_DE";

                return "itms-apps://ax.search.itunes.apple.com/WebObjects/MZSearch.woa/wa/search?media=software&term=Book of Unwritten Tales 2";
            }
        }
    }
}
