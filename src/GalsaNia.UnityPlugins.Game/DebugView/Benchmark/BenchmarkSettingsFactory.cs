/*
 * Picks a preset BenchmarkSettings object for the Unity platform the game is running on.
 * BuildSettingsForCurrentPlatform switches on Application.platform and hands off to one private
 * builder, and each builder fills in a new settings object. The presets differ in where output is
 * written and whether screenshots, a CSV file, quality switching and memory dumps are produced.
 * Any platform that is not one of the listed cases throws instead of getting a preset.
 */
using GalsaNia.UnityPlugins.Game.DebugView.Benchmark;

namespace GalsaNia.UnityPlugins.Game.DebugView.Benchmark
{
    using System;
    using System.IO;

    using UnityEngine;

    public static class BenchmarkSettingsFactory
    {
        public static BenchmarkSettings BuildSettingsForCurrentPlatform()
        {
            // Editor platforms are not among the cases, so running this inside the editor reaches
            // the default branch and throws.
            switch (UnityEngine.Application.platform)
            {
                case RuntimePlatform.WindowsPlayer:
                case RuntimePlatform.LinuxPlayer:
                    return BuildStandaloneSettings();
                case RuntimePlatform.OSXPlayer:
                    return BuildOsxSettings();
                case RuntimePlatform.XBOX360:
                case RuntimePlatform.PS3:
                    return BuildConsoleSettings();
                case RuntimePlatform.IPhonePlayer:
                    return BuildIOSSettings();
                case RuntimePlatform.Android:
                    return BuildAndroidSettings();
                default:
                    throw new Exception("Unsupported Platform for Benchmark!");
            }
        }

        private static BenchmarkSettings BuildConsoleSettings()
        {
            var settings = new BenchmarkSettings();
            settings.CreateNewDirectory = false;
            settings.CreateScreenshots = false;
            // On consoles all output goes into the data folder itself, with no new directory per
            // run and no screenshots.
            settings.TargetDirectory = UnityEngine.Application.dataPath;
            settings.CreateCsv = true;
            settings.CsvTargetFile = Path.Combine(UnityEngine.Application.dataPath, "benchmark.csv");
            settings.SetQuality = false;
            // Only the console preset turns on DumpMemoryData and adds to SkipList; the other
            // builders leave both at their defaults.
            settings.DumpMemoryData = true;
            settings.ChangeShots = false;
            settings.CountPolys = false;

            // XBox 360 crashes while Benchmark - see DAZEDXML-317
            settings.SkipList.Add("scenes_e01c01_special_book_good");

            return settings;
        }

        private static BenchmarkSettings BuildStandaloneSettings()
        {
            var settings = new BenchmarkSettings();
            settings.CreateNewDirectory = true;
            settings.CreateScreenshots = true;
            // The standalone preset writes two levels above the data folder. For example, a
            // dataPath of C:/Games/X/Game_Data gives C:/Games/X from GetParent, and then C:/Games
            // from Parent.
            settings.TargetDirectory = Directory.GetParent(UnityEngine.Application.dataPath).Parent.FullName;
            settings.CreateCsv = true;
            // The CSV path is built from TargetDirectory after it has been set, so the file sits
            // next to the run output.
            settings.CsvTargetFile = Path.Combine(settings.TargetDirectory, "benchmark.csv");
            settings.SetQuality = true;

            return settings;
        }

        private static BenchmarkSettings BuildOsxSettings()
        {
            var settings = new BenchmarkSettings();
            settings.CreateNewDirectory = true;
            settings.CreateScreenshots = true;
            // CreateCsv and CsvTargetFile are never set in the OSX preset, so they keep the
            // BenchmarkSettings defaults.
            settings.TargetDirectory = UnityEngine.Application.persistentDataPath;
            settings.SetQuality = true;

            return settings;
        }

        private static BenchmarkSettings BuildIOSSettings()
        {
            var settings = new BenchmarkSettings();
            settings.CreateNewDirectory = true;
            settings.CreateScreenshots = true;
            settings.TargetDirectory = UnityEngine.Application.persistentDataPath;
            settings.CreateCsv = true;
            settings.CsvTargetFile = Path.Combine(settings.TargetDirectory, "benchmark.csv");
            settings.SetQuality = true;

            return settings;
        }

        private static BenchmarkSettings BuildAndroidSettings()
        {
            var settings = new BenchmarkSettings();
            settings.CreateNewDirectory = true;
            settings.CreateScreenshots = true;
            settings.TargetDirectory = UnityEngine.Application.persistentDataPath;
            settings.CreateCsv = true;
            settings.CsvTargetFile = Path.Combine(settings.TargetDirectory, "benchmark.csv");
            settings.SetQuality = true;

            return settings;
        }
    }
}
