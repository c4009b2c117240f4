using System;
using System.Xml;

namespace GalsaNia.Game.Core.Assets.Sequence.Actions
{
    /// <summary>
    /// This achievement increments the visibility count of an achievement. It enables
    /// achievements to be unlocked when shown values are reached.
    /// </summary>
    [ActionType("AchievementIncrementAction")]
    public class AchievementIncrementAction : InstantAction
    {
        /// <summary>
        /// ID of the achievement asset
        /// </summary>
        public string AchievementId
        {
            get;
            set;
        }

        public override string Type
        {
            get
            {
                return "AchievementIncrementAction";
            }
        }

        protected override void Start()
        {
            base.Start();

            // base.Start runs before the increment. Done is set right after, so the action
            // finishes within Start.
            context.AchievementSystem.IncrementAcievement(AchievementId);
            Done = true;
        }

        public override void FromXml(System.Xml.XmlNode node)
        {
            base.FromXml(node);
            // achievementId is required. If it is missing, this line throws
            // NullReferenceException.
            AchievementId = node.Attributes["achievementId"].Value;
        }

        public override void ToXml(System.Xml.XmlElement node)
        {
            base.ToXml(node);
            node.SetAttribute("achievementId", AchievementId);
        }
    }
}
