/*
 * Records each animation name the first time LogAnimation reports it, shows the distinct names in
 * a scrolling debug list, and appends them to a log file. For each append, EnsureFile opens the
 * file. EnsureEpisode, EnsureChapter, EnsureScene and EnsureSequence then compare the current game
 * position with the last one written and emit a heading only when it changed, so the file reads as
 * nested sections. The last-written values and the file name live in fields, so headings carry
 * over between logged animations. GetWriter's caller owns the returned writer and closes it after
 * one line.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.DebugView
{
    public class LazyAnimationMode : DebugMode
    {
        /// <summary>
        /// Set by every constructor call, so Instance returns the most recently created mode, or
        /// null before any exists.
        /// </summary>
        private static LazyAnimationMode _instance;
        private string _filename;

        public static LazyAnimationMode Instance
        {
            get { return _instance; }
        }

        private string _episode;
        private string _chapter;
        private string _scene;
        private string _sequence;
        /// <summary>
        /// Distinct names already reported; each name is logged and written only once per instance.
        /// </summary>
        private HashSet<string> _animations;
        private Vector2 _scrollPos;

        public LazyAnimationMode(DebugView view)
            : base(view)
        {
            _instance = this;
            _animations = new HashSet<string>();
        }

        public override string Name
        {
            get { return "Lazy Animations"; }
        }

        public override string Description
        {
            get { return ""; }
        }


        public override void PrintContent()
        {
            // Lists the names in HashSet enumeration order, which need not match the order they
            // were reported.
            _scrollPos = GUILayout.BeginScrollView(_scrollPos, new GUILayoutOption[] {});
            foreach (var anim in _animations)
                GUILayout.Label(anim);
            GUILayout.EndScrollView();
        }

        public override void Update()
        {
        }


        internal void LogAnimation(string animationName, bool randomPlay)
        {
            var anim = animationName;
            if (!_animations.Contains(anim))
            {
                _animations.Add(anim);
                Debug.LogWarning("Lazy Loaded Animation: " + animationName);

                var writer = GetWriter();
                // Writes a line such as " * \tWalk\trandom" when randomPlay is true, or " *
                // \tWalk" otherwise.
                writer.WriteLine(" * \t" + animationName + (randomPlay ? "\trandom" : ""));
                // Closing after each line flushes the entry and releases the file before the next
                // call reopens it for appending.
                writer.Close();
            }
        }

        private StreamWriter GetWriter()
        {
            // The call order sets the heading nesting: episode first, sequence last, all written
            // before the animation line.
            var writer = EnsureFile();
            EnsureEpisode(writer);
            EnsureChapter(writer);
            EnsureScene(writer);
            EnsureSequence(writer);

            return writer;
        }


        private void EnsureEpisode(StreamWriter writer)
        {
            // Compares with the name last written, so the first call, when the field is still
            // null, writes a heading.
            if (_episode != View.Application.GetCurrentEpisodeName())
            {
                _episode = View.Application.GetCurrentEpisodeName();
                writer.WriteLine();
                writer.WriteLine(_episode);
                writer.WriteLine("########");
                writer.WriteLine();
            }
        }

        private void EnsureChapter(StreamWriter writer)
        {
            if (_chapter != View.Application.GetCurrentChapterName())
            {
                _chapter = View.Application.GetCurrentChapterName();
                writer.WriteLine();
                writer.WriteLine("Chapter: " + _chapter);
            }
        }

        private void EnsureScene(StreamWriter writer)
        {
            // Falls back to "unknown scene" when the application, game context or game state is
            // missing.
            var scene = "unknown scene";
            if (View.Application != null &&
                View.Application.GameContext != null &&
                View.Application.GameContext.GameState != null)
                scene = View.Application.GameContext.GameState.GetCurrentSceneId();


            if (_scene != scene)
            {
                _scene = scene;
                writer.WriteLine(_scene);
                writer.WriteLine();
            }
        }

        private void EnsureSequence(StreamWriter writer)
        {
            // Stays empty without a sequence player, becomes "no sequence" when the player is
            // inactive, and otherwise takes the playing main sequence's Id.
            var seq = "";
            if (View.Application != null &&
                View.Application.GameContext != null &&
                View.Application.GameContext.SequencePlayer != null)
            {
                if(View.Application.GameContext.SequencePlayer.IsActive)
                    seq = View.Application.GameContext.SequencePlayer.PlayingMainSequence.Id;
                else
                    seq = "no sequence";
            }

            if (_sequence != seq)
            {
                _sequence = seq;
                writer.WriteLine();
                writer.WriteLine(_sequence);
            }
        }

        private StreamWriter EnsureFile()
        {
            // The name is taken once per instance from GetUniqueLogFile with "anim" and "log", so
            // later calls append to the same file.
            if (string.IsNullOrEmpty(_filename))
                _filename = GetUniqueLogFile("anim", "log");

            // Creates the file on first use; otherwise it opens a stream positioned at its end.
            return !File.Exists(_filename) ? File.CreateText(_filename) : new StreamWriter(new FileStream(_filename, FileMode.Append));
        }
    }
}
