/*
 * Tracks an episode delivered as a downloadable chunk. The chunk id comes from the episode XML,
 * and status, progress and ETA are polled from the chunk loader rather than from config.
 */
using System.Xml;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.ApplicationComponents
{
	public class StreamingEpisodeInfo : EpisodeInfo
	{
		#region Member Variables

		private AbstractStreamingChapterLoader _loader;
		
		#endregion

		public ushort ChunkId{ get { return _chunkId; } }

		private ushort _chunkId;
		#region Progress / Eta

		public int Progress { get; private set; }

		public long Eta { get; private set; }

		#endregion

		public StreamingEpisodeInfo (string id, AbstractStreamingChapterLoader loader) : base (id)
		{
			_loader = loader;
		}

		public override void FromXml (XmlDocument doc)
		{
			base.FromXml (doc);

			if ( doc.DocumentElement.HasAttribute( "chunk" ) ) {
				// Without a chunk attribute the id stays 0; a value outside 0–65535 makes
				// UInt16.Parse throw.
				this._chunkId = System.UInt16.Parse( doc.DocumentElement.GetAttribute( "chunk" ) );
				
				Debug.Log( "Assigned " + this.Id + " to Chunk " + this._chunkId );
			}
		}
		
		public override void UpdateStatus (AbstractGameApplication application)
		{
			if (_loader.IsChunkInstalled (_chunkId))
			{
				Status = EpisodeStatus.Installed;
			} else 
			{
				Status = EpisodeStatus.Installing;

				if (_loader.IsProgressSupported)
					Progress = (int) (100 * _loader.GetChunkProgress (_chunkId));

				if (_loader.IsEtaSupported)
					Eta = _loader.GetChunkEta (_chunkId);
			}
		}

		public override void UpdateLanguages (AbstractGameApplication Application)
		{
			// Fixed list with no directory scan.
			SpeechLanguages = new string[]{"en","de"};
			TextLanguages = new string[]{"en","de"};
		}
	}
}
