/*
 * Android rating: enabled until the base Done flag is set, with a store link picked from the
 * configured speech languages.
 */
using System;
using System.Linq;

namespace GalsaNia.UnityPlugins.Game.ApplicationComponents.Android
{
    public class AndroidAppRater: AppRater
    {
        public AndroidAppRater(AbstractGameApplication application) : base(application)
        {
        }

        public override bool Enabled {
            get {
                return !Done;
            }
        }

        protected override string RateLink {
            get {
                // English wins when both en and de are listed; with neither, a store search link
                // is used.
                if (Application.Config.Values.SpeechLangs.Contains("en"))
                    return "market://details?id=com.example.game_en";
			    else  if (Application.Config.Values.SpeechLangs.Contains("de"))
                    return "market://details?id=com.example.game_de";
				else
				    return "market://search?q=Book of Unwritten Tales 2&c=apps";
            }
        }
    }
}
