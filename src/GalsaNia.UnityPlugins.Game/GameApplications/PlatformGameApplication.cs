/*
 * Abstract layer that AndroidGameApplication derives from; it adds nothing to
 * AbstractGameApplication but a protected constructor.
 */
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.DebugView;
using GalsaNia.UnityPlugins.Game.Media;
using GalsaNia.UnityPlugins.Game.Util;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.GameApplications
{
	public abstract class PlatformGameApplication : AbstractGameApplication
	{
		protected PlatformGameApplication()
		{
		}
	}
}
