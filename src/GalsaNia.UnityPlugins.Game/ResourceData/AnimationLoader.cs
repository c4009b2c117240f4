/*
 * Episode, chapter and scene setters with empty bodies; calling them changes nothing.
 */
namespace GalsaNia.UnityPlugins.Game.ResourceData
{
public class AnimationLoader
{
	public void SetEpisode(string episode)
	{
	}

	public void SetChapter(string chapter)
	{
	}

	public void SetScene(string sceneId)
	{
	}
}
}
