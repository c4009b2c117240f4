/*
 * A sequence action that, when started, asks the game context's achievement system to grant the
 * achievement whose id is read from and written to the "achievementId" XML attribute, and finishes
 * at once.
 */
using System;
using GalsaNia.Game.Core.Assets.Sequence;

namespace GalsaNia.Game.Core.Assets.Sequence.Actions
{
    [ActionType("AchievementGrantAction")]
    public class AchievementGrantAction : InstantAction
    {
        public String AchievementId { get; set; }

        public override String Type
        {
            get
            {
                return "AchievementGrantAction";
            }
        }

        public AchievementGrantAction()
        {
        }

        protected override void Start()
        {
            base.Start();
            this.context.AchievementSystem.GrantAchievement(AchievementId);
            this.Done = true;
        }

        public override void FromXml(System.Xml.XmlNode node)
        {
            base.FromXml(node);
            // A missing achievementId attribute makes the indexer return null, so this line throws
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
