/*
 * Benchmarks every scene of one chapter. The chapter's scenes.xml supplies the scene ids. The
 * chapter is started at the first of those scenes, and then a SceneBenchmark runs for each scene
 * in turn. Chapter and SceneBenchmarks are filled only while the RunChapterBenchmark enumerator is
 * being driven.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;

using GalsaNia.UnityPlugins.Game;
using GalsaNia.UnityPlugins.Game.DebugView.Benchmark;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.Util;

namespace GalsaNia.UnityPlugins.Game.DebugView.Benchmark
{
    public class ChapterBenchmark
    {
        private ChapterInfo _chapter;
        private List<SceneBenchmark> _sceneBenchmarks;

        public ChapterBenchmark()
        {
            _sceneBenchmarks = new List<SceneBenchmark>();
        }

        public ChapterInfo Chapter
        {
            get { return _chapter; }
        }

        public List<SceneBenchmark> SceneBenchmarks
        {
            get { return _sceneBenchmarks; }
        }

        /// <summary>
        /// Collects the id attribute of every assetpool/asset element, leaving out "scenes_start"
        /// and any id in settings.SkipList. Returns an empty array when the chapter has no
        /// scenes.xml.
        /// </summary>
        private string[] GetAvailableScenes(String episode, String chapter, BenchmarkSettings settings)
        {
            String chapterPath = PathUtil.GetLogicChapterPath(episode, chapter);
            String scenesXml = Path.Combine(chapterPath, "scenes.xml");

            if (File.Exists(scenesXml))
            {
                XmlDocument xml = new XmlDocument();
                // With no resolver, external DTDs and entities named in the XML are not fetched
                // while loading.
                xml.XmlResolver = null;
                using (FileStream stream = File.OpenRead(scenesXml))
                {
                    xml.Load(stream);
                    stream.Close();
                }

                List<string> result = new List<string>();
                foreach (XmlElement node in xml.SelectNodes("assetpool/asset"))
                {
                    string sceneId = node.GetAttribute("id");
                    if (sceneId == "scenes_start")
                    {
                        continue;
                    }
                    if (settings.SkipList.Contains(sceneId))
                    {
                        continue;
                    }
                    result.Add(sceneId);
                }
                // The ids are sorted by string comparison, so scenes[0] is the alphabetically
                // first id, not the first one listed in the file.
                result.Sort();

                return result.ToArray();
            }

            return new string[0];
        }

        /// <summary>
        /// This is a coroutine and does nothing until a runner iterates it. Results show up in
        /// SceneBenchmarks only as each scene finishes.
        /// </summary>
        internal IEnumerator RunChapterBenchmark(String episodeId, ChapterInfo chapter, DebugView view, String path, BenchmarkSettings settings)
        {
            Debug.Log("Running Benchmark on " + episodeId + ", " + chapter + ", " + view + ", " + path);

            _chapter = chapter;
            string[] scenes = GetAvailableScenes(episodeId, chapter.ChapterName, settings);
            // When no scenes are found, _chapter is already set but no benchmarks are added.
            if (scenes.Length == 0)
            {
                yield break;
            }

            Debug.Log(episodeId + ", " + chapter.ChapterName + ", " + scenes[0]);

            // The start enumerator is stepped by hand here, and each value it yields is passed on,
            // so the outer runner handles its waits.
            IEnumerator startChapter = view.Application.StartChapterAsync(episodeId, chapter.ChapterName, null, scenes[0], null);
            while (startChapter.MoveNext())
            {
                yield return startChapter.Current;
            }

            SceneBenchmark benchmark = null;
            // Scene 0 is loaded by StartChapterAsync and is then also benchmarked when i = 0.
            for (int i = 0; i < scenes.Length; i++)
            {
                benchmark = new SceneBenchmark();
                yield return view.Application.RunAsync(benchmark.RunSceneBenchmark(scenes[i], view, path, settings));
                // A benchmark is added only after the runner resumes past the yield, so a run that
                // stops partway leaves earlier scenes recorded.
                _sceneBenchmarks.Add(benchmark);
            }
        }
    }
}
