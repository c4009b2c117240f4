using System;
using System.Xml;

namespace GalsaNia.Game.Core.Assets.Sequence.Actions
{
    /// <summary>
    /// This action disables an achievement.
    /// </summary>
    [ActionType("AchievementDisableAction")]
    public class AchievementDisableAction : InstantAction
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
                return "AchievementDisableAction";
            }
        }
        
        /// <summary>
        /// Disables an achievement in the user profile.
        /// </summary>
        protected override void Start()
        {
            // The achievement is disabled before base.Start runs. Done is set within the same
            // call, so the action finishes instantly.
            context.AchievementSystem.DisableAchievement(AchievementId);

            base.Start();

            // Finish instantly
            this.Done = true;
        }

        public override void FromXml(System.Xml.XmlNode node)
        {
            base.FromXml(node);
            // achievementId is required. If it is missing, Attributes returns null and this line
            // throws NullReferenceException.
            AchievementId = node.Attributes["achievementId"].Value;
        }
        public override void ToXml(System.Xml.XmlElement node)
        {
            base.ToXml(node);
            node.SetAttribute("achievementId", AchievementId);
        }
    }
}
