/*
 * Internal playback control contract: setup, play, pause, stop and a playing-state query.
 */
namespace GalsaNia.UnityPlugins.Game.Media
{
    internal interface IMedia
    {
        void Init();

        void Play();

        void Pause();

        void Stop();

        bool isPlaying { get; }
    }
}
