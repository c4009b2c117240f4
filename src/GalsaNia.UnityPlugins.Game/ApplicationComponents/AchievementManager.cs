/*
 * Loads achievement definitions from the "achievements" XML resource and unlocks them in response
 * to the current game context's achievement system. OnGameContextChanged moves the granted and
 * updated callbacks from the old context's achievement system to this manager. Unconditioned
 * achievements are granted by id. Conditioned ones are granted when an update's count and flags
 * meet their requirements. Chapter completion grants "complete_" plus the chapter id. Unlock state
 * is kept only in memory and starts as false at load.
 */
using GalsaNia.Game.Core.Game;
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using Object = UnityEngine.Object;
using GalsaNia.UnityPlugins.Game;

namespace GalsaNia.UnityPlugins.Game.ApplicationComponents
{
    public class AchievementManager : AbstractApplicationComponent
    {
        /// <summary>
        /// Null until Init runs LoadAchievementsXml, so lookups made before Init throw.
        /// </summary>
        protected Dictionary<string, AchievementData> _achievements;
        /// <summary>
        /// Filled only by LoadIndicesCSV, which has to run before LoadAchievementsXml for FromXml
        /// to assign indices.
        /// </summary>
        protected Dictionary<string, int> _indices;                         // Indices for achievements (id to index)

        #region ----- data structs -----

        protected class AchievementData
        {
            public string Id { get; set; }
            /// <summary>
            /// Stays null when the id has no entry in the indices table.
            /// </summary>
            public int? Index { get; set; }
            public float CompletionPercentage;
            public string BonusContet { get; set; }
            public bool IsUnlocked { get; set; }

            private int _requiredCount;
            private HashSet<string> _requiredFlags;

            /// <summary>
            /// True when the XML gave no flags element and no count, or a count of 0; such
            /// achievements can be granted by id alone.
            /// </summary>
            public bool IsUnconditioned
            {
                get { return (_requiredCount == 0 && _requiredFlags == null); }
            }

            public bool HasBonusContent
            {
                get { return (!string.IsNullOrEmpty(BonusContet)); }
            }

            public void FromXml(XmlElement node, AchievementManager mgr)
            {
                Id = node.GetAttribute("id");
                IsUnlocked = false;

                int idx;
                if (mgr.TryGetAchievementIndex(Id, out idx))
                {
                    Index = idx;
                }

                if (node.HasAttribute("unlocks"))
                {
                    BonusContet = node.GetAttribute("unlocks");
                }

                if (node.SelectSingleNode("count") != null)
                    _requiredCount = int.Parse(node.SelectSingleNode("count").InnerText);

                if (node.SelectSingleNode("flags") != null)
                {
                    _requiredFlags = new HashSet<string>();
                    // Only child element names are kept: <flags><a/><b/></flags> gives {a, b}.
                    foreach (XmlElement child in node.SelectSingleNode("flags").ChildNodes)
                        _requiredFlags.Add(child.Name);
                }

                if (node.HasAttribute("completionPercentage"))
                {
                    // A missing or unparseable value leaves CompletionPercentage at 0.
                    float.TryParse(node.GetAttribute("completionPercentage"), out CompletionPercentage);
                }
            }

            public bool IsConditionMet(AchievementState state)
            {
                // The count must reach the requirement, and the flags must equal the required set
                // exactly: with required {a, b}, state flags {a, b, c} fail.
                if (state.GetCount() < _requiredCount)
                    return false;
                if (_requiredFlags != null && !_requiredFlags.SetEquals(state.GetFlags()))
                    return false;

                return true;
            }
        }
        #endregion
        #region ----- xml logic -----

        public AchievementManager(AbstractGameApplication application) : base(application)
        {

        }

        public override void Init()
        {
            LoadAchievementsXml();

            base.Init();
        }

        public IEnumerable<string> GetAchievements()
        {
            foreach (var kvp in _achievements)
                yield return kvp.Key;
        }

        protected void LoadAchievementsXml()
        {
            _achievements = new Dictionary<string, AchievementData>();

            // A missing resource leaves the dictionary empty instead of failing.
            TextAsset xmlSource = Application.ResourceManager.GetResource<TextAsset>("achievements");
            if (xmlSource != null)
            {
                var document = new XmlDocument();
                document.LoadXml(xmlSource.text);

                foreach (XmlElement node in document.SelectNodes("achievements/achievement"))
                {
                    var achievement = new AchievementData();
                    achievement.FromXml(node, this);
                    // Add throws if two achievements share an id.
                    _achievements.Add(achievement.Id, achievement);
                }
            }
        }

        /// <summary>
        /// Reads "name;index" rows. Rows without exactly two fields or with a non-integer index are
        /// skipped, and a repeated name keeps its last index.
        /// </summary>
        protected virtual void LoadIndicesCSV(string indicesResourceName)
        {
            _indices = new Dictionary<string, int>();
            TextAsset resource = Application.ResourceManager.GetResource<TextAsset>(indicesResourceName);
            if (resource == null)
            {
                return;
            }

            // false means the CSV has no header row; ';' is the field delimiter.
            var csv = new LumenWorks.Framework.IO.Csv.CsvReader(new System.IO.StringReader(resource.text), false, ';');

            while (csv.ReadNextRecord())
            {
                if (csv.FieldCount != 2) continue;

                string name = csv[0];
                int index;
                if (!int.TryParse(csv[1], out index)) continue;
                _indices[name] = index;
            }
        }

        protected virtual bool TryGetAchievementIndex(string id, out int index)
        {
            if (_indices != null && _indices.ContainsKey(id))
            {
                index = _indices[id];
                return true;
            }
            index = default(int);
            return false;

        }
        #endregion

        public override void OnGameContextChanged(GameContext oldContext, GameContext newContext, UnityGameControl oldControl, UnityGameControl newControl)
        {
            base.OnGameContextChanged(oldContext, newContext, oldControl, newControl);

            // Clearing the old context's callbacks stops it from granting achievements after the
            // switch.
            if (oldContext != null)
            {
                oldContext.AchievementSystem.OnAchievementGranted = null;
                oldContext.AchievementSystem.OnAchievementUpdated = null;
            }

            if (newContext != null)
            {
                newContext.AchievementSystem.OnAchievementGranted = new AchievementSystem.AchievementGrantedDelegate(OnAchievementGranted);
                newContext.AchievementSystem.OnAchievementUpdated = new AchievementSystem.AchievementUpdatedDelegate(OnAchievementUpdated);
            }
        }

        public void GrantSystemAchievement(string id)
        {
            // Unlike the callback paths, this path does not check IsUnlocked, so an achievement
            // that is already unlocked is granted again.
            if (_achievements.ContainsKey(id) && _achievements[id].IsUnconditioned)
                GrantAchievement(_achievements[id]);
            else Debug.Log("system achievement '" + id + "' not found or not unconditioned!");
        }

        protected virtual void OnAchievementGranted(string id)
        {
            AchievementData achievement;
            // Ignores unknown ids, conditioned achievements and achievements that are already
            // unlocked.
            if (_achievements.TryGetValue(id, out achievement) && achievement.IsUnconditioned && !achievement.IsUnlocked)
                GrantAchievement(achievement);
        }

        protected virtual void OnAchievementUpdated(AchievementState state)
        {
            AchievementData achievement;
            if (_achievements.TryGetValue(state.Id, out achievement) && achievement.IsConditionMet(state) && !achievement.IsUnlocked)
                GrantAchievement(achievement);
        }

        /// <summary>
        /// Sets the in-memory flag and logs. The on-screen message appears only at QA debug level
        /// or above, and only when a debug view exists.
        /// </summary>
        protected virtual void GrantAchievement(AchievementData achievement)
        {
            achievement.IsUnlocked = true;
            Debug.Log("[Achievement] *** Achievement '" + achievement.Id + "' has been unlocked! ***");
            if (Application.GetDebugLevel() >= DebugLevel.QA && Application.DebugView != null)
                Application.DebugView.ShowMessage("*** Unlocked Achievement '" + achievement.Id + "' ***", 3);

        }

        /// <summary>
        /// Unknown ids report false, the same as locked achievements.
        /// </summary>
        public bool GetAchievementState(string id)
        {
            if (_achievements.ContainsKey(id))
                return _achievements[id].IsUnlocked;
            return false;
        }

        public virtual void ChapterComplete(string chapterId)
        {
            AchievementData achievement;
            // For example, chapter id 3 looks up "complete_3".
            if (_achievements.TryGetValue("complete_" + chapterId, out achievement) && !achievement.IsUnlocked)
            {
                GrantAchievement(achievement);
            }
        }
    }
}
