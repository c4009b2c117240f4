/*
 * An instant sequence action that adds a flag to an achievement through the context's achievement
 * system and marks itself done in the same Start call. Its two strings persist as the XML
 * attributes achievementId and flag.
 */
using System;


using System.Xml;
using GalsaNia.Game.Core.Assets.Pools;
using GalsaNia.Game.Core.Assets;


namespace GalsaNia.Game.Core.Assets.Sequence.Actions
{
    [ActionType("AchievementFlagAction")]
    public class AchievementFlagAction : InstantAction
    {

       
        public String AchievementId { get; set; }

        public String Flag { get; set; }

        public override string Type
        {
            get { return "AchievementFlagAction"; }
        }


        public AchievementFlagAction()
        { }

        protected override void Start()
        {
            base.Start();

            context.AchievementSystem.AddAchievementFlag(AchievementId, Flag);

            Done = true;
        }


        public override void FromXml(XmlNode node)
        {
            base.FromXml(node);
            // Both attributes must be present: the attribute indexer gives null for a missing
            // name, and reading Value on it throws.
            AchievementId = node.Attributes["achievementId"].Value;
            Flag = node.Attributes["flag"].Value;
        }

        public override void ToXml(XmlElement node)
        {
            base.ToXml(node);
            node.SetAttribute("achievementId", AchievementId);
            node.SetAttribute("flag", Flag);
        }
    }
}
