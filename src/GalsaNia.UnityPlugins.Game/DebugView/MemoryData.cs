/*
 * Takes a snapshot of every object that Resources.FindObjectsOfTypeAll reports, sorts each object
 * into a MemoryDataType bucket through GetType, and reports counts and runtime memory sizes for
 * each bucket. RefreshData keeps only counts and builds a text summary with the changes since the
 * previous refresh, and Print shows that text through GUILayout. DumpData writes a full log file
 * with one line per object. CollectSceneData fills the count and memory tables without writing
 * anything, and DumpDataCsv then appends those tables as one semicolon-separated line. The
 * collection methods share TypeCount, TypeMemory, Total and TotalMem, so the CSV and the per-type
 * string getters reflect whichever collection ran last.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using GalsaNia.UnityPlugins.Game.Behaviours;

namespace GalsaNia.UnityPlugins.Game.DebugView
{
    /// <summary>
    /// Buckets that GetType assigns objects to. DumpDataCsv writes one column per value in this
    /// declaration order, so adding or reordering values changes the CSV layout.
    /// </summary>
    enum MemoryDataType
    {
        RenderTexture,
        Texture,
        Audio,
        Animation,
        AnimationReference,
        AnimationTree,
        Materials,
        Shader,
        Script,
        Mesh,
        AssetBundle,
        GameObject,
        ScriptableObject,
        Components,
        Other,
        AudioManager

    }
    class MemoryData
    {
        private string scene;
        private int total;
        private long totalMem;
        /// <summary>
        /// Counts from the previous RefreshData, kept only to print the change in each bucket.
        /// </summary>
        private SortedDictionary<MemoryDataType, int> oldTypeCount;
        private SortedDictionary<MemoryDataType, int> typeCount;
        private SortedDictionary<MemoryDataType, long> typeMemory;

        /// <summary>
        /// Number of objects seen for each full runtime type name. DumpData adds to it and nothing
        /// here clears it, so the counts build up across dumps.
        /// </summary>
        private Dictionary<string, int> usedTypes;
        /// <summary>
        /// Text built by RefreshData and shown by Print; it stays empty until the first refresh.
        /// </summary>
        private string dataString = "";

        public string Scene { get => scene; set => scene = value; }
        public int Total { get => total; set => total = value; }
        public long TotalMem { get => totalMem; set => totalMem = value; }
        public SortedDictionary<MemoryDataType, int> OldTypeCount { get => oldTypeCount; set => oldTypeCount = value; }
        public SortedDictionary<MemoryDataType, int> TypeCount { get => typeCount; set => typeCount = value; }
        public SortedDictionary<MemoryDataType, long> TypeMemory { get => typeMemory; set => typeMemory = value; }
        public Dictionary<string, int> UsedTypes { get => usedTypes; set => usedTypes = value; }

        public MemoryData()
        {
            OldTypeCount = new SortedDictionary<MemoryDataType, int>();
            TypeCount = new SortedDictionary<MemoryDataType, int>();
            TypeMemory = new SortedDictionary<MemoryDataType, long>();
            UsedTypes = new Dictionary<string, int>();
        }

        /// <summary>
        /// Resets the scene name, the totals, the counts and the memory, but leaves OldTypeCount,
        /// UsedTypes and the printed text as they are.
        /// </summary>
        public void Clear()
        {
            Scene = "";
            Total = 0;
            TotalMem = 0;

            TypeCount.Clear();
            TypeMemory.Clear();
        }

        public void RefreshData(string sceneName)
        {
            Debug.Log("refresh!");
            Scene = sceneName;

            var objects = Resources.FindObjectsOfTypeAll(typeof(UnityEngine.Object));
            Total = objects.Length;

            // Keeps the previous dictionary by reference and starts a new one, so the old counts
            // stay intact for the diff below.
            OldTypeCount = TypeCount;
            TypeCount = new SortedDictionary<MemoryDataType, int>();
          
            foreach(var o in objects)
            {
                var t = GetType(o);

                if (!TypeCount.ContainsKey(t))
                    TypeCount.Add(t, 0);

                TypeCount[t]++;
            }
           
            dataString = "";
            
            // Writes one line per bucket in enum order, with the count padded to four digits. A
            // change is appended only when the bucket also existed last time and its count moved,
            // e.g. 120 textures after 118 gives "0120\tTexture\t2". Buckets that vanished since
            // the last refresh are not listed.
            foreach(var d in TypeCount)
            {
                dataString += d.Value.ToString("0000") + "\t" + d.Key;
                if (OldTypeCount.ContainsKey(d.Key) && (d.Value-OldTypeCount[d.Key]) != 0)
                    dataString += "\t" + (d.Value - OldTypeCount[d.Key]);
                dataString += "\n";
            }
        }

        /// <summary>
        /// Rebuilds the count and memory tables from scratch using per-object sizes. It then writes
        /// sceneName plus ".log" into path, replacing any existing file, with these parts: a header
        /// with totals, one line per bucket, Profiler heap figures, type-name counts, and one
        /// section per bucket that lists every object.
        /// </summary>
        public void DumpData(string sceneName, string path)
        {
            Scene = sceneName;
            
            TypeCount.Clear();
            TypeMemory.Clear();

            var objects = Resources.FindObjectsOfTypeAll(typeof(UnityEngine.Object));

            SortedDictionary<MemoryDataType, List<MemoryDataSet>> dataSets 
                = new SortedDictionary<MemoryDataType, List<MemoryDataSet>>();

            Total = 0;
            TotalMem = 0;

            foreach (var o in objects)
            {
                MemoryDataSet ds = new MemoryDataSet();

                ds.Type = GetType(o);
                ds.Name = o.name;
                ds.Id = o.GetInstanceID();
                ds.TypeName = o.GetType().FullName;
                ds.Size = UnityEngine.Profiler.GetRuntimeMemorySize(o);

                // The three per-bucket tables are created together the first time a bucket is
                // seen, so afterwards they always share the same keys.
                if (!dataSets.ContainsKey(ds.Type))
                {
                    dataSets.Add(ds.Type, new List<MemoryDataSet>());
                    TypeMemory.Add(ds.Type, 0);
                    TypeCount.Add(ds.Type, 0);
                }

                dataSets[ds.Type].Add(ds);
                TypeMemory[ds.Type] += ds.Size;
                TypeCount[ds.Type] += 1;

                if (!UsedTypes.ContainsKey(ds.TypeName))
                    UsedTypes.Add(ds.TypeName, 1);
                else
                    UsedTypes[ds.TypeName]++;

                Total++;
                TotalMem += ds.Size;

               
            }

            StreamWriter stream = File.CreateText(Path.Combine(path,sceneName + ".log"));

            stream.WriteLine(sceneName);
            stream.WriteLine("--");
            stream.WriteLine();
            stream.WriteLine(GetMemString(TotalMem) + "\t" + Total + "\t Total");
            foreach (var t in TypeMemory)
            {
                stream.WriteLine(GetMemString(t.Value) + "\t" + GetPercentString(t.Value, TotalMem) + "\t" + TypeCount[t.Key] + "\t" + t.Key);
            }

            stream.WriteLine();
            stream.WriteLine("MonoUsedSize:\t" + GetMemString(Profiler.GetMonoUsedSize()));
            stream.WriteLine("MonoHeapSize:\t" + GetMemString(Profiler.GetMonoHeapSize()));
            stream.WriteLine("Total Alloc:\t" + GetMemString(Profiler.GetTotalAllocatedMemory()));
            stream.WriteLine("Total Reserved\t" + GetMemString(Profiler.GetTotalReservedMemory()));
            stream.WriteLine("Total Unused R:\t" + GetMemString(Profiler.GetTotalUnusedReservedMemory()));
            
            stream.WriteLine();
            stream.WriteLine("#### TYPES ####");

            var list = UsedTypes.ToList();

            // Negating the comparison sorts by count, highest first.
            list.Sort((firstPair, nextPair) =>
            {
                return firstPair.Value.CompareTo(nextPair.Value) * -1;
            }
            );

            foreach (var pair in list)
            {
                stream.WriteLine(pair.Value.ToString("0000") + "\t" + pair.Key);
            }
            
            stream.WriteLine();

            foreach(var l in dataSets)
            {
                stream.WriteLine("#### " + l.Key + " ####");
                // MemoryDataSet.CompareTo puts the largest objects first.
                l.Value.Sort();

                var totalSize = TypeMemory[l.Key];

                foreach(var o in l.Value)
                {
                    var obj = o as MemoryDataSet;
                    // The percentage is relative to this bucket's memory, not the overall total;
                    // objects with no name print "-".
                    stream.WriteLine(GetMemString(obj.Size) + "\t" + GetPercentString(obj.Size, totalSize) + "\t" + obj.TypeName + "\t" + (string.IsNullOrEmpty(obj.Name) ? "-" : obj.Name));
                }
                
                stream.WriteLine();
            }
            
            stream.Close();

            Debug.Log("Dump created!");
        }

        /// <summary>
        /// Uses the same bucketing as DumpData but keeps only counts and summed sizes and writes
        /// nothing; it fills the tables that DumpDataCsv and the per-type string getters read.
        /// </summary>
        public void CollectSceneData()
        {
            this.TotalMem = 0;
            TypeCount.Clear();
            TypeMemory.Clear();

            var objects = Resources.FindObjectsOfTypeAll(typeof(UnityEngine.Object));

            for (int i = 0; i < objects.Length; i++)
            {
                var o = objects[i];


                int s = UnityEngine.Profiler.GetRuntimeMemorySize(o) ;
                var t = GetType(o);

                if (!TypeCount.ContainsKey(t))
                    TypeCount.Add(t, 1);
                else
                    TypeCount[t]++;

                if (!TypeMemory.ContainsKey(t))
                    TypeMemory.Add(t, s);
                else
                    TypeMemory[t] += s;
              
                TotalMem += s;
                Total++;
                
            }
        } 

        /// <summary>
        /// Appends one semicolon-separated line to filename, creating the file if needed. Outside
        /// debug builds only the scene name and load time are written. In debug builds these
        /// follow: Profiler figures, Total, TotalMem, then one field per MemoryDataType in
        /// declaration order, with an empty field for each bucket TypeCount lacks, so every row has
        /// the same columns.
        /// </summary>
        internal void DumpDataCsv(string sceneName, string loadtime, string filename)
        {
            StreamWriter sw = new StreamWriter(File.Open(filename, FileMode.Append, FileAccess.Write));
            sw.Write(sceneName + ";");
            sw.Write(loadtime + ";");

            if(UnityEngine.Debug.isDebugBuild)
            {
                sw.Write(GetMbMemString(Profiler.GetMonoUsedSize()) + ";");
                sw.Write(GetMbMemString(Profiler.GetMonoHeapSize())+ ";");
                sw.Write(GetMbMemString(Profiler.GetTotalAllocatedMemory())+ ";");
                sw.Write(GetMbMemString(Profiler.GetTotalUnusedReservedMemory())+ ";");
                sw.Write(GetMbMemString(Profiler.GetTotalReservedMemory())+ ";");
                sw.Write(Total + ";");
                sw.Write(GetMbMemString(TotalMem) + ";");

                foreach (MemoryDataType t in Enum.GetValues(typeof(MemoryDataType)))
                {
                    if (TypeCount.ContainsKey(t))
                    {
                        if(UnityEngine.Debug.isDebugBuild)
                        {
                            // Reads TypeMemory for a key found in TypeCount, which works because
                            // CollectSceneData and DumpData fill both tables together.
                            sw.Write(GetMbMemString(TypeMemory[t]) + ";");
                        }
                    }
                    else
                        sw.Write(";");
                }
            }

            sw.WriteLine();
            sw.Close();
        }

        /// <summary>
        /// Checks run in order and the first match wins. The name test comes first. RenderTexture
        /// precedes Texture because it derives from it. MonoBehaviour precedes the broader
        /// Component, so scripts land in Script and only the other components land in Components.
        /// </summary>
        private MemoryDataType GetType(UnityEngine.Object obj)
        {
            if (obj.name == "AudioManager")
                return MemoryDataType.AudioManager;

            if (IsType<Mesh>(obj))
                return MemoryDataType.Mesh;

            if (IsType<RenderTexture>(obj))
                return MemoryDataType.RenderTexture;

            if (IsType<Texture>(obj))
                return MemoryDataType.Texture;

            if (IsType<AudioClip>(obj))
                return MemoryDataType.Audio;

            if (IsType<AnimationClip>(obj))
                return MemoryDataType.Animation;

            if (IsType<AnimationReference>(obj))
                return MemoryDataType.AnimationReference;

            if (IsType<Material>(obj))
                return MemoryDataType.Materials;

            if (IsType<Shader>(obj))
                return MemoryDataType.Shader;

            if (IsType<MonoBehaviour>(obj))
                return MemoryDataType.Script;

            if (IsType<AssetBundle>(obj))
                return MemoryDataType.AssetBundle;

            if (IsType<GameObject>(obj))
                return MemoryDataType.GameObject;

            if (IsType<ScriptableObject>(obj))
                return MemoryDataType.ScriptableObject;

            if (IsType<Component>(obj))
                return MemoryDataType.Components;

            return MemoryDataType.Other;
        }


        /// <summary>
        /// True for T itself and for any subclass of T.
        /// </summary>
        private bool IsType<T>(UnityEngine.Object obj)
        {
            return obj is T || obj.GetType().IsSubclassOf(typeof(T));
        }

        /// <summary>
        /// Uses GUILayout, so it must be called from an OnGUI pass.
        /// </summary>
        internal void Print()
        {
            UnityEngine.GUILayout.Label("Scene: " + Scene);
            UnityEngine.GUILayout.Label("Total: " + Total);
            UnityEngine.GUILayout.Label(dataString);
        }

        /// <summary>
        /// Throws KeyNotFoundException if the bucket has no entry in TypeMemory, e.g. before any
        /// collection has run or when no object fell into that bucket.
        /// </summary>
        public string GetMemString(MemoryDataType type)
        {
            return GetMemString(TypeMemory[type]);
        }

        internal string GetPercentString(MemoryDataType type)
        {
            return GetPercentString(TypeMemory[type], TotalMem);
        }

        /// <summary>
        /// Picks bytes, kilobytes or megabytes using 1024 thresholds, e.g. 500 gives "500 b", 1536
        /// gives "1.500 kb" and 3145728 gives "3.000 mb".
        /// </summary>
        private string GetMemString(long value)
        {
            if (value < 1024)
                return value + " b";
            else if (value < 1024 * 1024)
                return (value / 1024.0).ToString(".000") + " kb";
            else
                return (value / (1024.0 * 1024.0)).ToString(".000") + " mb";
        }
        /// <summary>
        /// Always gives megabytes with three decimals and turns any '.' into ',', e.g. 1572864
        /// gives "1,500", for the CSV columns.
        /// </summary>
        private string GetMbMemString(long value)
        {
            return (value / (1024.0 * 1024.0)).ToString("0.000").Replace(".", ",");
        }

        /// <summary>
        /// Gives a percentage with two decimals and a comma separator, e.g. 256 of 1024 gives
        /// "25,00". A max of zero gives NaN or infinity text rather than an exception, because the
        /// division uses doubles.
        /// </summary>
        private string GetPercentString(double value, double max)
        {
            return (value / max * 100.0).ToString("0.00").Replace(".",",");
        }

        /// <summary>
        /// Builds a timestamped .log path in the dump folder and appends the scene name with its
        /// "scenes_" prefix removed, except on Xbox 360.
        /// </summary>
        private string GetFilename(String scene)
        {
            var c = DateTime.Now;
            String filename = c.Year.ToString("00") + "-" + c.Month.ToString("00") + "-" + c.Day.ToString("00") + "-" + c.Hour.ToString("00") + "-" + c.Minute.ToString("00") + "-" + c.Second.ToString("00") ;
            if (!String.IsNullOrEmpty(scene) && Application.platform != RuntimePlatform.XBOX360)
                filename += " " + scene.Replace("scenes_", "");
            filename += ".log"; 

            return Path.Combine(GetDumpPath(), filename);
        }

        /// <summary>
        /// Returns the data path itself on Xbox 360, and two levels above it on PS3. On other
        /// platforms it returns a fixed subfolder of the user's documents folder, creating it if it
        /// is absent.
        /// </summary>
        public static string GetDumpPath()
        {
            var base_dir = "";

            if(Application.platform == RuntimePlatform.XBOX360)
            {
                base_dir = UnityEngine.Application.dataPath;
            }
            else if (Application.platform == RuntimePlatform.PS3)
            {
                base_dir = UnityEngine.Application.dataPath;
                base_dir = Path.Combine(base_dir, "..");
                base_dir = Path.Combine(base_dir, "..");
            }
            else
            {
                base_dir = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
                base_dir = Path.Combine(base_dir, "BouT2");
                base_dir = Path.Combine(base_dir, "memdump");

                if (!Directory.Exists(base_dir))
                    Directory.CreateDirectory(base_dir);
            }
           
            return base_dir;
        }

        internal string GetTotalMemString()
        {
            return GetMemString(TotalMem);
        }
    }

    /// <summary>
    /// One object's record in a dump, sorted within its bucket section.
    /// </summary>
    class MemoryDataSet : IComparable
    {
        private MemoryDataType type;
        private String name;
        private String typeName;
        private int id;
        private int size;
        public MemoryDataType Type { get => type; set => type = value; }
        public string Name { get => name; set => name = value; }
        public string TypeName { get => typeName; set => typeName = value; }
        public int Id { get => id; set => id = value; }
        public int Size { get => size; set => size = value; }

        /// <summary>
        /// Orders by size, largest first, then by name in reverse order, since each comparison runs
        /// that against this. E.g. sizes 500 and 300 put 500 first. Any other object falls back to
        /// comparing hash codes.
        /// </summary>
        public int CompareTo(object obj)
        {
            MemoryDataSet that = obj as MemoryDataSet;
            if (that != null)
            {
                var delta = that.Size.CompareTo(this.Size);
                if (delta == 0)
                    delta = that.Name.CompareTo(this.Name);
                return delta;
            }
            else
                return obj.GetHashCode().CompareTo(this.GetHashCode());
        }
    }
}
