/*
 * A debug menu lets the user jump to any chapter by drilling down from episode to chapter to
 * scene, then starting it through the application. Each level clears the shared OptionsCollection
 * and rebuilds it with "Next Chapter" first, and Cancel at the deeper levels goes back to the
 * episode list. _selectedEpisode and _selectedChapter carry the choices down to StartGame. Scene
 * names come from a scenes.xml file in the chapter's logic folder. Input is handled and the menu
 * drawn only while neither the application nor the scene manager is loading, and any scene change
 * drops the menu back to the top.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.Util;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.DebugView
{
    /// <summary>
    /// Debug mode for chapters.
    /// </summary>
    public class ChapterDebugMode : DebugMode
    {
        private OptionsCollection _options;

        public override string Name
        {
            get
            {
                return "Chapter";
            }
        }

        public override string Description
        {
            get
            {
                return "";
            }
        }

        public ChapterDebugMode(DebugView view):base(view)
        {
            _options = new OptionsCollection();
            // Builds the episode list so the menu has content before the first Update.
            Reset();
        }

        public override void OnSceneChanged(SceneChange.SceneChangeRequest request)
        {
            base.OnSceneChanged(request);
            // After a scene change the menu returns to the top level with no selection.
            Reset();
        }

        private EpisodeInfo _selectedEpisode = null;
        private ChapterInfo _selectedChapter = null;

        private void Reset()
        {
            _selectedEpisode = null;
            _selectedChapter = null;

            _options.Clear();
            _options.AddOption("Next Chapter", () =>
            {
                View.Application.ChapterComplete();
            });

            _options.AddHeader("Select Episode");

            EpisodeInfo[] episodes = View.Application.ChapterLoader.Episodes;
            // When there are no episodes, only "Next Chapter" and the header appear.
            if (episodes != null)
            {

                foreach (EpisodeInfo episodeLocal in episodes)
                {
					
                    // Each option's lambda captures the episode of its own iteration.
                    _options.AddOption(episodeLocal.Id, () =>
                    {
                        SelectEpisode(episodeLocal);
                    });


                }
            }
        }

        private void SelectEpisode(EpisodeInfo episode)
        {
            _selectedEpisode = episode;
            _options.Clear();

            _options.AddOption("Next Chapter", () =>
            {
                View.Application.ChapterComplete();
            });

            _options.AddHeader("Select Chapter");

            foreach (ChapterInfo chapterLocal in episode.Chapters)
            {
               
                _options.AddOption(chapterLocal.ChapterName, () =>
                {
                    SelectChapter(chapterLocal);
                });


            }


            // Goes back to the episode list and clears both selections.
            _options.AddOption("Cancel", () =>
            {
                Reset();
            });
        }

        private void SelectChapter(ChapterInfo chapter)
        {
            _selectedChapter = chapter;
            // Below the Development debug level, or while the episode is still installing, there
            // is no scene list and the chapter's start scene is launched directly.
            if ((View.Application.GetDebugLevel() < DebugLevel.Development) || _selectedEpisode.Status == EpisodeStatus.Installing)
            {
                StartGame(chapter.StartScene, true);
            }
            else
            {
                _options.Clear();
                _options.AddOption("Next Chapter", () =>
                {
                    View.Application.ChapterComplete();
                });

                _options.AddHeader("Select Scene");
                // Only this option passes true for startScene; each named scene below passes
                // false.
                _options.AddOption("Start Scene", () =>
                {
                    StartGame(chapter.StartScene, true);
                });

                string[] scenes=GetAvailableScenes(_selectedEpisode.Id,_selectedChapter.ChapterName);
                foreach (string sceneLocal in scenes)
                {
                    _options.AddOption(sceneLocal, () =>
                    {
                        StartGame(sceneLocal, false);
                    });
                }


                _options.AddOption("Cancel", () =>
                {
                    Reset();
                });
            }
        }

        /// <summary>
        /// Sets SendLogicEnter before StartChapter. Both selections are set here because this is
        /// reached only through SelectChapter after SelectEpisode.
        /// </summary>
        private void StartGame(string scene, bool startScene)
        {
            View.Application.SceneManager.SendLogicEnter = startScene;
            View.Application.StartChapter(_selectedEpisode.Id, _selectedChapter.ChapterName, null, scene, null);
        }

        private string[] GetAvailableScenes(string episode, string chapter)
        {
            string chapterContentPath = PathUtil.GetLogicChapterPath(episode, chapter);
            string workflowPath = System.IO.Path.Combine(chapterContentPath, "scenes.xml");

            // With no scenes.xml the list is empty, so only "Next Chapter", "Start Scene" and
            // "Cancel" are shown.
            if (!System.IO.File.Exists(workflowPath))
            {
                return new string[] { };
            }

            XmlDocument workflowFile = new XmlDocument();
            // With no resolver, external DTDs and entities in the file are not fetched.
            workflowFile.XmlResolver = null;
            using (System.IO.FileStream stream = System.IO.File.OpenRead(workflowPath))
            {
                workflowFile.Load(stream);
                stream.Close();
            }

            List<string> scenes = new List<string>();

            // Each asset element under the assetpool root adds its id attribute as a scene name.
            foreach (XmlElement node in workflowFile.SelectNodes("assetpool/asset"))
            {
                scenes.Add(node.GetAttribute("id"));
            }
            // Sorted with the default string comparer so the menu order is stable.
            scenes.Sort();
            return scenes.ToArray();
        }

        public override void Update()
        {
            if (MayChangeChapter())
                _options.Update();
        }

        public override void PrintContent()
        {

            GUILayout.Label("Episode:\n" + View.Application.GetCurrentEpisodeName());
            GUILayout.Label("Chapter:\n" + View.Application.GetCurrentChapterName());
            GUILayout.Label(" ");
            
            if(MayChangeChapter())
                _options.PrintContent();
        }

        /// <summary>
        /// Returns false when there is no application, when the application is loading, or when the
        /// scene manager is loading.
        /// </summary>
        private bool MayChangeChapter()
        {
            if (View.Application == null)
                return false;
            if (View.Application.ApplicationState == ApplicationState.Loading)
                return false;
            if (View.Application.SceneManager.IsLoading)
                return false;
            return true;
        }
    }
}
