/*
 * Runs a device benchmark over every episode the application's chapter loader knows and keeps the
 * results for later reporting. RunBenchmark stores the view and settings, then starts
 * AsyncRunBenchmark as a coroutine on that view. The coroutine prepares the output directory and
 * the CSV header, takes a snapshot of SystemInfo into private fields, and sets up the scene
 * manager. It then runs one EpisodeBenchmark at a time, raises OnBenchmarkFinished and quits the
 * application. The public properties only read the fields the coroutine fills, so before a run
 * they hold defaults. GetMaxPerformanceData reduces the collected episode, chapter, scene and
 * screenshot results to peak values.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Dynamic;
using System.Linq;
using System.IO;
using UnityEngine;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;

namespace GalsaNia.UnityPlugins.Game.DebugView.Benchmark
{
    public class BenchmarkData
    {
        /// <summary>
        /// Raised once per run, with this instance as the argument, after every episode has
        /// finished and TimeStampEnd is set and just before Application.Quit.
        /// </summary>
        public event BenchmarkEventHandler OnBenchmarkFinished;

        public BenchmarkData()
        {
            // Creating the list here lets EpisodeBenchmarks and GetMaxPerformanceData work on an
            // empty result set before any run.
            Init();
        }

        #region Data

        /// <summary>
        /// Null until a run starts; then it is TargetDirectory itself, or its "test" subfolder when
        /// CreateNewDirectory is set.
        /// </summary>
        public string Path
        {
            get
            {
                return _path;
            }
        }

        public BenchmarkSettings Settings
        {
            get
            {
                return _settings;
            }
        }

        /// <summary>
        /// Local time from DateTime.Now; it stays default(DateTime) until a run begins.
        /// </summary>
        public DateTime TimeStampStart
        {
            get
            {
                return _timeStampStart;
            }
        }

        public DateTime TimeStampEnd
        {
            get
            {
                return _timeStampEnd;
            }
        }

        /// <summary>
        /// Returns the live list rather than a copy, and it grows by one entry as each episode run
        /// completes.
        /// </summary>
        public List<EpisodeBenchmark> EpisodeBenchmarks
        {
            get
            {
                return _episodeBenchmarks;
            }
        }
        #endregion
        #region SystemInfo

        /// <summary>
        /// Every SystemInfo property below reads a snapshot taken at the start of
        /// AsyncRunBenchmark; before that, strings are null, numbers zero and flags false.
        /// </summary>
        public string DeviceModel
        {
            get
            {
                return deviceModel;
            }
        }

        public string DeviceName
        {
            get
            {
                return deviceName;
            }
        }

        public DeviceType DeviceType
        {
            get
            {
                return deviceType;
            }
        }

        public string DeviceUniqueIdentifier
        {
            get
            {
                return deviceUniqueIdentifier;
            }
        }

        public int GraphicsDeviceID
        {
            get
            {
                return graphicsDeviceID;
            }
        }

        public string GraphicsDeviceName
        {
            get
            {
                return graphicsDeviceName;
            }
        }

        public string GraphicsDeviceVendor
        {
            get
            {
                return graphicsDeviceVendor;
            }
        }

        public int GraphicsDeviceVendorID
        {
            get
            {
                return graphicsDeviceVendorID;
            }
        }

        public string GraphicsDeviceVersion
        {
            get
            {
                return graphicsDeviceVersion;
            }
        }

        public int GraphicsMemorySize
        {
            get
            {
                return graphicsMemorySize;
            }
        }

        public int GraphicsPixelFillrate
        {
            get
            {
                return graphicsPixelFillrate;
            }
        }

        public int GraphicsShaderLevel
        {
            get
            {
                return graphicsShaderLevel;
            }
        }

        public NPOTSupport NPOTSupport
        {
            get
            {
                return npotSupport;
            }
        }

        public string OperatingSystem
        {
            get
            {
                return operatingSystem;
            }
        }

        public int ProcessorCount
        {
            get
            {
                return processorCount;
            }
        }

        public string ProcessorType
        {
            get
            {
                return processorType;
            }
        }

        public int SupportedRenderTargetCount
        {
            get
            {
                return supportedRenderTargetCount;
            }
        }

        public bool Supports3DTextures
        {
            get
            {
                return supports3DTextures;
            }
        }

        public bool SupportsAccelerometer
        {
            get
            {
                return supportsAccelerometer;
            }
        }

        public bool SupportsComputeShaders
        {
            get
            {
                return supportsComputeShaders;
            }
        }

        public bool SupportsGyroscope
        {
            get
            {
                return supportsGyroscope;
            }
        }

        public bool SupportsImageEffects
        {
            get
            {
                return supportsImageEffects;
            }
        }

        public bool SupportsInstancing
        {
            get
            {
                return supportsInstancing;
            }
        }

        public bool SupportsLocationService
        {
            get
            {
                return supportsLocationService;
            }
        }

        public bool SupportsRenderTextures
        {
            get
            {
                return supportsRenderTextures;
            }
        }

        public bool SupportsRenderToCubemap
        {
            get
            {
                return supportsRenderToCubemap;
            }
        }

        public bool SupportsShadows
        {
            get
            {
                return supportsShadows;
            }
        }

        public bool SupportsVibration
        {
            get
            {
                return supportsVibration;
            }
        }

        public int SystemMemorySize
        {
            get
            {
                return systemMemorySize;
            }
        }

        #endregion
        #region Functions

        /// <summary>
        /// Replaces the results list, so calling it again drops earlier results; references handed
        /// out by EpisodeBenchmarks keep pointing to the old list.
        /// </summary>
        public void Init()
        {
            this._episodeBenchmarks = new List<EpisodeBenchmark>();
        }

        /// <summary>
        /// Returns at once, and the work runs across frames in a coroutine hosted by view, so view
        /// must be active and non-null; a second call during a run would start another coroutine
        /// writing the same fields and list.
        /// </summary>
        public void RunBenchmark(DebugView view, BenchmarkSettings settings)
        {
            _view = view;
            _settings = settings;
            _view.StartCoroutine(AsyncRunBenchmark());
        }

        /// <summary>
        /// Order matters: the directory and CSV are set up before any episode writes output,
        /// SystemInfo is captured before scenes load, and scene manager flags are set before the
        /// first episode runs.
        /// </summary>
        IEnumerator AsyncRunBenchmark()
        {
            _timeStampStart = DateTime.Now;
            Debug.Log("Starting Benchmark");

            this._path = this._settings.TargetDirectory;
            if (this._settings.CreateNewDirectory)
            {
                // When it already exists, the "test" subfolder is deleted recursively with all its
                // contents, so each run starts from an empty directory.
                this._path = System.IO.Path.Combine(_path, "test");
                
                if (Directory.Exists(this._path))
                    Directory.Delete(this._path, true);

                Directory.CreateDirectory(this._path);
            }

            if (this._settings.CreateCsv)
            {
                // File.CreateText overwrites any existing file, so each run starts the CSV with
                // just this semicolon-separated header row.
                var streamWriter = File.CreateText(this._settings.CsvTargetFile);
                streamWriter.Write("scene;");
                streamWriter.Write("loadtime;");
                // The memory columns exist only in debug builds, so the number of header columns
                // depends on Debug.isDebugBuild.
                if (Debug.isDebugBuild)
                {
                    streamWriter.Write("mono used;");
                    streamWriter.Write("mono total;");
                    streamWriter.Write("alloc;");
                    streamWriter.Write("unused;");
                    streamWriter.Write("reserved;");
                    streamWriter.Write("scene total (cnt);");
                    streamWriter.Write("scene total (MB);");

                    // Adds one column per MemoryDataType name, in the order the enum declares
                    // them; these columns end with "; " and include a space.
                    foreach (var memType in Enum.GetNames(typeof(MemoryDataType)))
                    {
                        streamWriter.Write(memType + " (MB); ");    
                    }
                }

                streamWriter.WriteLine();
                // The writer is closed here, so the file is not held open while the episodes run.
                streamWriter.Close();
            }

            // The Uri constructor needs an absolute path; a relative _path throws here and ends
            // the coroutine before any episode runs.
            Uri targetUri = new Uri(this._path);
            deviceModel = SystemInfo.deviceModel;
            deviceName = SystemInfo.deviceName;
            deviceType = SystemInfo.deviceType;
            graphicsDeviceID = SystemInfo.graphicsDeviceID;
            graphicsDeviceName  = SystemInfo.graphicsDeviceName;
            graphicsDeviceVendor = SystemInfo.graphicsDeviceVendor;
            graphicsDeviceVendorID = SystemInfo.graphicsDeviceVendorID;
            graphicsDeviceVersion = SystemInfo.graphicsDeviceVersion;
            graphicsMemorySize = SystemInfo.graphicsMemorySize;
            graphicsPixelFillrate = SystemInfo.graphicsPixelFillrate;
            graphicsShaderLevel = SystemInfo.graphicsShaderLevel;
            npotSupport = SystemInfo.npotSupport;
            operatingSystem = SystemInfo.operatingSystem;
            processorCount = SystemInfo.processorCount;
            processorType = SystemInfo.processorType;
            supportedRenderTargetCount = SystemInfo.supportedRenderTargetCount;
            supports3DTextures = SystemInfo.supports3DTextures;
            supportsAccelerometer = SystemInfo.supportsAccelerometer;
            supportsComputeShaders = SystemInfo.supportsComputeShaders;
            supportsGyroscope = SystemInfo.supportsGyroscope;
            supportsImageEffects = SystemInfo.supportsImageEffects;
            supportsInstancing = SystemInfo.supportsInstancing;
            supportsLocationService = SystemInfo.supportsLocationService;
            supportsRenderTextures = SystemInfo.supportsRenderTextures;
            supportsRenderToCubemap = SystemInfo.supportsRenderToCubemap;
            supportsShadows = SystemInfo.supportsShadows;
            supportsVibration = SystemInfo.supportsVibration;
            systemMemorySize  = SystemInfo.systemMemorySize;

            var app = this._view.Application;
            var sceneManager = this._view.Application.SceneManager;
            // These flags apply to every scene load in the run and are not reset afterwards.
            sceneManager.SendLogicEnter = false;
            sceneManager.ClearScenesBeforeChange = true;
            sceneManager.ShowBusyViewOnLoad = true;

            // run all benchmarks. first: episodes -> chapters -> scenes
            var episodes = this._view.Application.ChapterLoader.Episodes;
            
            // With no episodes the loop is skipped, but the finish event still fires and the
            // application still quits.
            if (episodes != null)
            {
                Debug.Log("Found " + episodes.Count() + " episodes.");
                foreach (var epi in episodes)
                {
                    // Episodes are matched against the skip list by Id; a skipped episode gets no
                    // entry in EpisodeBenchmarks.
                    if (this._settings.SkipList.Contains(epi.Id))
                        continue;

                    var epiBench = new EpisodeBenchmark();
                    // Yielding on RunAsync makes episodes run one after another, and an episode is
                    // added to the results only after its run has finished.
                    yield return app.RunAsync(epiBench.RunEpisodeBenchmark(epi, this._view, this._path, this._settings) );
                    this._episodeBenchmarks.Add(epiBench);
                }
            }

            _timeStampEnd = DateTime.Now;
            Debug.Log("Benchmark Finished");
            if (OnBenchmarkFinished != null)
                OnBenchmarkFinished(this);

            // Application.Quit ends the player build; the Unity editor ignores it, so in the
            // editor the data stays available after the event.
            Application.Quit();
            yield break;
        }

        /// <summary>
        /// Each maximum starts at its type's MinValue, so any real value replaces it; if there are
        /// no scenes the MinValue sentinels are returned unchanged, and FPS stays Int32.MinValue if
        /// no scene has screenshots. For example, load times of 2 s and 5 s give 5 s.
        /// </summary>
        internal MaxPerformanceData GetMaxPerformanceData()
        {
            var maxData = new MaxPerformanceData();
            maxData.LoadingTime = TimeSpan.MinValue;
            maxData.TotalMemory = Int64.MinValue;
            maxData.FPS = Int32.MinValue;

            foreach (var episode in _episodeBenchmarks)
            {
                foreach (var chapter in episode.ChapterBenchmarks)
                {
                    foreach (var scene in chapter.SceneBenchmarks)
                    {
                        if (maxData.LoadingTime < scene.LoadingTime )
                            maxData.LoadingTime = scene.LoadingTime;

                        if (maxData.TotalMemory < scene.MemoryData.TotalMem )
                            maxData.TotalMemory = scene.MemoryData.TotalMem;

                        foreach (var shot in scene.Screenshots)
                        {
                            if (maxData.FPS < shot.FPS)
                                maxData.FPS = shot.FPS;
                        }
                    }
                }
            }

            return maxData;
        }
        #endregion
        #region Private Variables
        // view data
        private DateTime _timeStampStart;
        private DateTime _timeStampEnd;

        // device data
        private string deviceModel;
        private string deviceName;
        private DeviceType deviceType;
        private string deviceUniqueIdentifier;
        private int graphicsDeviceID;
        private string graphicsDeviceName;
        private string graphicsDeviceVendor;
        private int graphicsDeviceVendorID;
        private string graphicsDeviceVersion;
        private int graphicsMemorySize;
        private int graphicsPixelFillrate;
        private int graphicsShaderLevel;
        private NPOTSupport npotSupport;
        private string operatingSystem;
        private int processorCount;
        private string processorType;
        private int supportedRenderTargetCount;
        private bool supports3DTextures;
        private bool supportsAccelerometer;
        private bool supportsComputeShaders;
        private bool supportsGyroscope;
        private bool supportsImageEffects;
        private bool supportsInstancing;
        private bool supportsLocationService;
        private bool supportsRenderTextures;
        private bool supportsRenderToCubemap;
        private bool supportsShadows;
        private bool supportsVibration;
        private int systemMemorySize;

        // results
        private List<EpisodeBenchmark> _episodeBenchmarks;

        // benchmark settings
        private string _path;
        /// <summary>
        /// The coroutine host, also the source of the Application with its SceneManager and
        /// ChapterLoader; it is set by RunBenchmark.
        /// </summary>
        private DebugView _view;
        private BenchmarkSettings _settings;
        #endregion
    }
}
