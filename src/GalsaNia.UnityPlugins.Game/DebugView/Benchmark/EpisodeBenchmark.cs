/*
 * Runs the per-chapter benchmarks of one episode in order as a coroutine and keeps their results.
 */
using System.Collections;
using System.Collections.Generic;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.GameApplications;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.DebugView.Benchmark
{
	public class EpisodeBenchmark
	{
		private EpisodeInfo _episode;
		private List<ChapterBenchmark> _chapterBenchmarks;

		public EpisodeBenchmark()
		{
			_chapterBenchmarks = new List<ChapterBenchmark>();
		}

		public EpisodeInfo Episode
	    {
	        get { return _episode; }
	    }

		public List<ChapterBenchmark> ChapterBenchmarks
		{
			get { return _chapterBenchmarks; }
		}

		internal IEnumerator RunEpisodeBenchmark(EpisodeInfo episode, DebugView view, string path, BenchmarkSettings settings)
		{
			Debug.Log("Running Benchmark on " + episode + ", " + view + ", " + path);
			_episode = episode;

			foreach( ChapterInfo chapter in episode.Chapters )
			{
			    // Chapters named in the skip list get no benchmark and no entry in
			    // ChapterBenchmarks.
			    if (settings.SkipList.Contains(chapter.ChapterName))
			    {
			        continue;
			    }

				ChapterBenchmark chapterBenchmark = new ChapterBenchmark();
				// Waits for the chapter run to finish before adding it, so the list holds only
				// finished runs in chapter order.
				yield return view.Application.RunAsync( chapterBenchmark.RunChapterBenchmark( _episode.Id, chapter, view, path, settings ) );
				_chapterBenchmarks.Add(chapterBenchmark);
			}
		}
	}
}
