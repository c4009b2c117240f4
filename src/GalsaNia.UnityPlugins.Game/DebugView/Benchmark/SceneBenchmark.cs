/*
 * Benchmarks one scene as a coroutine and keeps the results for later reading. RunSceneBenchmark
 * collects errors and warnings through a log callback, loads the scene and stores its load time.
 * For each shot identifier found, or under one fallback name, it then walks the configured quality
 * levels, taking screenshots and sampling frame rate in BenchmarkQualities. Afterwards it can
 * write memory data and a CSV row, count mesh vertices and renderer materials, and record Mono
 * memory sizes, with the settings flags deciding which of these steps run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.Behaviours.Identifiers;
using GalsaNia.UnityPlugins.Game.SceneChange;
using UnityEngine;
using Object = UnityEngine.Object;

namespace GalsaNia.UnityPlugins.Game.DebugView.Benchmark
{
    public class SceneBenchmark
    {
        /// <summary>
        /// Filled by HandleLog only while the log callback is registered during a run.
        /// </summary>
        private readonly List<string> _errorList;
        private readonly List<string> _warningList;
        private readonly List<ScreenshotMetadata> _screenshots;
        private readonly MemoryData _data;
        private readonly List<RendererMetadata> _renderers;
        private readonly IDictionary<string, MaterialMetadata> _materials;
        /// <summary>
        /// Stays null until a run with CountPolys reaches CountPolygons.
        /// </summary>
        private List<MeshMetadata> _meshes;
        private string _sceneName;
        private TimeSpan _loadingTime;
        private long _monoUsedSize;
        private long _monoHeapSize;

        public SceneBenchmark()
        {
            _data = new MemoryData();
            _errorList = new List<string>();
            _warningList = new List<string>();
            _screenshots = new List<ScreenshotMetadata>();
            _renderers = new List<RendererMetadata>();
            _materials = new Dictionary<string, MaterialMetadata>();
        }

        public List<string> Errors
        {
            get { return _errorList; }
        }

        public List<string> Warnings
        {
            get { return _warningList; }
        }

        public List<MeshMetadata> Meshes
        {
            get { return _meshes; }
        }

        public String SceneName
        {
            get { return _sceneName; }
        }

        internal MemoryData MemoryData
        {
            get { return _data; }
        }

        public List<RendererMetadata> Renderers
        {
            get { return _renderers; }
        }

        public List<ScreenshotMetadata> Screenshots
        {
            get { return _screenshots; }
        }

        public TimeSpan LoadingTime
        {
            get { return _loadingTime; }
        }

        public long MonoUsedSize
        {
            get { return _monoUsedSize; }
        }

        public long MonoHeapSize
        {
            get { return _monoHeapSize; }
        }

        internal IEnumerator RunSceneBenchmark(string sceneName, DebugView view, string path, BenchmarkSettings settings)
        {
            // The callback is cleared only at the end, so stopping the coroutine early leaves it
            // registered.
            Application.RegisterLogCallback(HandleLog);
            _sceneName = sceneName;

            _errorList.Clear();
            _warningList.Clear();

            var request = SceneChangeFactory.BuildBenchmarkSceneChange(sceneName);
            IEnumerator sceneChangeCoroutine = view.Application.SceneManager.ChangeSceneAsync(request);
            // Stepping the scene change by hand and yielding each of its values passes its waits
            // on, so the benchmark resumes only after the scene has loaded.
            while (sceneChangeCoroutine.MoveNext())
            {
                yield return sceneChangeCoroutine.Current;
            }

            _loadingTime = view.Application.SceneManager.LastLoadTime.Elapsed;

            var screenshotPath = path;

            if (settings.CreateNewDirectory)
            {
                // For example, a scene named Arena puts its screenshots in a subfolder Arena under
                // path.
                screenshotPath = Path.Combine(path, sceneName);
                if (!Directory.Exists(screenshotPath))
                    Directory.CreateDirectory(screenshotPath);
            }

            var shotIdentifiers = Object.FindObjectsOfType<ShotIdentifier>();

            if (shotIdentifiers.Length > 0)
            {
                // Each shot is switched to and measured across the quality levels, and its shot
                // name goes into the screenshot file names; otherwise a single pass runs under a
                // fixed label.
                if (settings.ChangeShots)
                {
                    var shotIds = Object.FindObjectsOfType<ShotIdentifier>();
                    foreach (var identifier in shotIds)
                    {
                        view.Application.CameraManager.SwitchShot(identifier.shotName, false, null, false);
                        yield return view.Application.RunAsync(BenchmarkQualities(view, identifier.shotName, screenshotPath, settings));
                    }
                }
                else
                {
                    yield return
                        view.Application.RunAsync(BenchmarkQualities(view, "default", screenshotPath, settings));
                }
            }
            else
            {
                yield return
                    view.Application.RunAsync(BenchmarkQualities(view, "No Shot Defined", screenshotPath, settings));
            }
            yield return null;

            _data.Clear();
            if (settings.DumpMemoryData)
                _data.DumpData(sceneName, screenshotPath);
            if (settings.CreateCsv)
            {
                // When no memory dump ran, scene data is collected here so the CSV row has
                // something to write.
                if (!settings.DumpMemoryData)
                {
                    _data.CollectSceneData();
                }
                _data.DumpDataCsv(sceneName, view.Application.SceneManager.LastLoadTime.Elapsed.ToString(), settings.CsvTargetFile);
            }
            yield return null;

            if (settings.CountPolys)
                CountPolygons(view);

            // Read last, after screenshots, dumps and counting.
            _monoUsedSize = Profiler.GetMonoUsedSize();
            _monoHeapSize = Profiler.GetMonoHeapSize();

            Application.RegisterLogCallback(null);
        }

        private IEnumerator BenchmarkQualities(DebugView view, string shotName, string screenshotPath,
            BenchmarkSettings settings)
        {
            QualityManager.QualityLevel[] levels = view.Application.Config.Values.QualityLevels;

            for (int i = 0; i < levels.Length; i++)
            {
                QualityManager.QualityLevel quality = levels[i];
                

                if (settings.SetQuality)
                {
                    view.Application.Config.Data.Quality = quality;
                    view.Application.Config.ApplyChanges(true);
                }

                // Wait until quality is switched
                yield return null;
                yield return null;

                // take screenshot
                ScreenshotMetadata screenshot = new ScreenshotMetadata()
                {
                    FileName = shotName + "_" + Screen.width + "x" + Screen.height + "_" + quality + ".png",
                    FilePath = Path.Combine(screenshotPath, shotName + "_" + Screen.width + "x" + Screen.height + "_" + quality + ".png"),
                    Width = Screen.width,
                    Height = Screen.height,
                    ShotName = shotName,
                    QualityLevel = quality
                };
                // For shot default at 1280x720 and level Low the file is default_1280x720_Low.png
                // in screenshotPath; the metadata is recorded even when no screenshot is taken.
                if (settings.CreateScreenshots)
                {
                    string filePath = screenshot.FilePath;
                    // On iPhone and Android, CaptureScreenshot writes relative to
                    // persistentDataPath, so that prefix is removed from the full path.
                    if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android)
                        filePath = filePath.Replace(Path.Combine(Application.persistentDataPath, ""), "");
                    // A supersize factor of 1 captures at screen resolution.
                    Application.CaptureScreenshot(filePath, 1);
                }

                yield return null; // TakeScreenshot() is returning after the view is captured, we need it to wait for the file beeing written.

                // The entry is added before its FPS is measured; the sampling below turns vSync
                // off so the frame rate isn't capped at the display refresh rate.
                _screenshots.Add(screenshot);

                // timeframe sampling
                QualitySettings.vSyncCount = 0;
                yield return null;
                // Runs three seconds before taking the view's last frame rate for this shot and
                // level.
                yield return new WaitForSeconds(3F);
                screenshot.FPS = view.LastFps;

                // Without SetQuality the level never changes, so only the first pass is measured.
                if (!settings.SetQuality)
                    break;
            }
        }

        /// <summary>
        /// Gathers the mesh of each MeshFilter and SkinnedMeshRenderer in the scene as its own
        /// entry, plus a Total entry that sums vertices and submeshes; the list is then sorted by
        /// MeshMetadata's own ordering.
        /// </summary>
        private void CountPolygons(DebugView view)
        {
            var appTransform = view.Application.ApplicationScript.transform.root;

            _meshes = new List<MeshMetadata>();

            MeshMetadata totalData = new MeshMetadata();
            totalData.ObjectName = "Total";

            var meshFilters = Object.FindObjectsOfType<MeshFilter>();
            foreach (MeshFilter meshFilter in meshFilters)
            {
                CountPolygonsOfObject(meshFilter.sharedMesh, meshFilter.gameObject, _meshes, totalData);
            }
            SkinnedMeshRenderer[] smrs = Object.FindObjectsOfType<SkinnedMeshRenderer>();
            foreach (var renderer in smrs)
            {
                CountPolygonsOfObject(renderer.sharedMesh, renderer.gameObject, _meshes, totalData);
            }

            _meshes.Add(totalData);

            _meshes.Sort();
        }

        /// <summary>
        /// Attaches renderer metadata to the mesh entry and classifies it as having no renderer, no
        /// materials, one material or several, passing each material slot through AddMaterial.
        /// </summary>
        private void ListMaterials(GameObject gameObject, MeshMetadata totalData)
        {
            RendererMetadata rendererMetadata = new RendererMetadata();
            totalData.RendererMetadata = rendererMetadata;
            if (gameObject.renderer == null)
            {
                rendererMetadata.Status = RendererMetadata.RendererStatus.NO_RENDERER;
                return;
            }
            Material[] materials = gameObject.renderer.sharedMaterials;
            if (materials.Length == 0)
            {
                rendererMetadata.Status = RendererMetadata.RendererStatus.NO_MATERIAL;
                Debug.LogWarning(gameObject.name + " has no material assigned.");
            }
            else
            {
                if (materials.Length > 1)
                {
                    rendererMetadata.Status = RendererMetadata.RendererStatus.MULTIPLE_MATERIALS;
                }
                else
                {
                    rendererMetadata.Status = RendererMetadata.RendererStatus.SINGLE_MATERIAL;
                }

                foreach (Material material in materials)
                {
                    // Empty material slots give null from AddMaterial and are passed on as null.
                    rendererMetadata.AddMaterialReference(AddMaterial(material));
                }
            }
        }

        /// <summary>
        /// Returns the entry stored under the material's name when there is one, otherwise a new
        /// entry carrying that name; a null material gives null.
        /// </summary>
        public MaterialMetadata AddMaterial(Material material)
        {
            if (material == null)
                return null;

            MaterialMetadata materialMetadata;
            string matName = material.name;

            if (_materials.ContainsKey(matName))
            {
                materialMetadata = _materials[matName];
            }
            else
            {
                materialMetadata = new MaterialMetadata();
                materialMetadata.Name = material.name;
            }

            return materialMetadata;
        }

        private void CountPolygonsOfObject(Mesh mesh, GameObject gameObject, List<MeshMetadata> meshes, MeshMetadata totalData)
        {
            if (mesh == null)
                return;

            MeshMetadata md = new MeshMetadata();
            md.MeshName = mesh.name;
            md.ObjectName = gameObject.name;
            
            // The chained assignment stores the mesh's count and adds it to the total, so meshes
            // of 300 and 500 vertices leave Total at 800.
            totalData.Vertices += md.Vertices = mesh.vertexCount;
            totalData.Submeshes += md.Submeshes = mesh.subMeshCount;

            md.IsReadable = mesh.isReadable;

            ListMaterials(gameObject, md);

            meshes.Add(md);
        }

        /// <summary>
        /// Errors and exceptions both count as errors; other log types such as Log and Assert are
        /// ignored.
        /// </summary>
        private void HandleLog(string logString, string stackTrace, LogType type)
        {
            switch (type)
            {
                case LogType.Error:
                case LogType.Exception:
                    _errorList.Add(logString);
                    break;
                case LogType.Warning:
                    _warningList.Add(logString);
                    break;
            }
        }
    }
}
