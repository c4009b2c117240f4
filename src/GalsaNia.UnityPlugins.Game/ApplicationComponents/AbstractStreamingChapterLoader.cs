/*
 * Extends chapter loading for episodes streamed in chunks. Before a chapter loads, an episode that
 * is still installing is waited on while a busy view is shown and its chunk is prioritized.
 * LoadChapterAsync and CancelLoadChapterAsync share the _cancel flag, and LoadedStreamingEpisode
 * holds the episode being waited on. Subclasses supply the chunk queries for install state, ETA
 * and progress.
 */
using System.Collections;
using GalsaNia.UnityPlugins.Game.Util;
using GalsaNia.UnityPlugins.Game.View;

namespace GalsaNia.UnityPlugins.Game.ApplicationComponents
{
    public abstract class AbstractStreamingChapterLoader : ChapterLoader
    {
        protected const ushort CHUNKS_LENGTH = 5;

        public abstract bool IsChunkInstalled(ushort chunkId);

        public abstract bool IsEtaSupported { get;}

        public abstract long GetChunkEta(ushort chunkId);

        public abstract bool IsProgressSupported { get; }

        public abstract double GetChunkProgress(ushort chunkId);

        public abstract void PrioritizeChunk(ushort chunkId);

        public StreamingEpisodeInfo LoadedStreamingEpisode { get; private set; }

        public bool IsInstalling
        {
            get { return this.LoadedStreamingEpisode != null && this.LoadedStreamingEpisode.Status == EpisodeStatus.Installing; }
        }

        public AbstractStreamingChapterLoader(AbstractGameApplication application)
            : base(application)
        {            
        }

        protected override void LoadEpisodesInfo()
        {
            base.LoadEpisodesInfo();
        }

        /// <summary>
        /// Set by CancelLoadChapterAsync and read by the polling loop; reset at the start of each
        /// load so an earlier cancel never aborts a later one.
        /// </summary>
        private bool _cancel = false;

        /// <summary>
        /// Episodes created here are StreamingEpisodeInfo, which the cast in LoadChapterAsync
        /// relies on; for any other type the cast yields null and the install wait is skipped.
        /// </summary>
        protected override EpisodeInfo InstantiateEpisodeInfo(string episodeId)
        {
            return new StreamingEpisodeInfo(episodeId, this);
        }

        public override IEnumerator LoadChapterAsync(string episode, string chapter)
        {
            LoadedStreamingEpisode = GetEpisodeInfo(episode) as StreamingEpisodeInfo;

            this._cancel = false;
            if (LoadedStreamingEpisode != null && LoadedStreamingEpisode.Status == EpisodeStatus.Installing)
            {
                Application.BusyView.Show(BusyView.Cause.Installing);
                this.PrioritizeChunk(LoadedStreamingEpisode.ChunkId);

                // Status is refreshed about once a second, so a cancel takes effect within roughly
                // a second, followed by the 500 ms pause below.
                while (!_cancel && LoadedStreamingEpisode.Status == EpisodeStatus.Installing)
                {
                    this.LoadedStreamingEpisode.UpdateStatus(this.Application);
                    yield return this.Application.RunAsync(CoroutineHelper.WaitForMiliseconds(1000));
                }
                this.Application.BusyView.Hide(BusyView.Cause.Installing);
                yield return this.Application.RunAsync(CoroutineHelper.WaitForMiliseconds(500));
            }
                        
            // A cancelled wait clears all loaded references and never reaches the base loader.
            if (this._cancel)
            {
                this.LoadedChapter = null;
                this.LoadedEpisode = null;
                this.LoadedStreamingEpisode = null;
                yield break;
            }

            // The base coroutine is stepped by hand and each of its yields passed on, so the
            // caller sees one continuous coroutine.
            IEnumerator baseLoader = base.LoadChapterAsync(episode, chapter);
            while (baseLoader.MoveNext())
            {
                yield return baseLoader.Current;
            }
        }

        public override void UnloadEpisode(EpisodeInfo oldEpisode = null)
        {
            base.UnloadEpisode(oldEpisode);

            // A null argument means unload whatever is loaded, so the streaming reference is
            // cleared as well.
            if (oldEpisode == null || this.LoadedStreamingEpisode == oldEpisode)
                this.LoadedStreamingEpisode = null;
        }

        /// <summary>
        /// Has an effect only during the install wait and returns false otherwise, for example once
        /// the base loader is running.
        /// </summary>
        public bool CancelLoadChapterAsync()
        {
            if (IsInstalling)
            {
                this._cancel = true;
                return true;
            }
            return false;
        }
    }
}
