using System;
using System.Xml;
using GalsaNia.Game.Core.Assets.Pools;

namespace GalsaNia.Game.Core.Assets.Sequence.Actions
{
    /// <summary>
    /// Base of the actions that move a character. No moving character means the avatar.
    /// </summary>
    public abstract class BaseMoveToAction : DynamicTimeAction
    {
        /// <summary>
        /// The character that moves
        /// </summary>
        public AssetRef MovingCharacterAsset { get; set; }

        public BaseMoveToAction()
        {
            MovingCharacterAsset = new AssetRef(PoolManager.Instance.GetPool<CharacterPool>());
        }

        /// <summary>
        /// Returns the id of the moving character, the current character for the avatar.
        /// </summary>
        public string GetTargetCharacterId()
        {
            // An unresolved reference, including the empty id stored for "avatar", means the
            // current character.
            if (MovingCharacterAsset.ReferencedAsset == null)
            {
                return context.CurrentCharacter.Id;
            }
            return MovingCharacterAsset.AssetId;
        }

        public override void FromXml(XmlNode node)
        {
            base.FromXml(node);

            if (node.Attributes["movingcharacter"] != null)
            {
                string val = node.Attributes["movingcharacter"].Value;
                // "avatar" is kept as an empty id, which stands for the avatar here.
                if (val == "avatar")
                    val = "";
                MovingCharacterAsset.AssetId = val;
            }
        }

        public override void ToXml(XmlElement node)
        {
            base.ToXml(node);

            // Only a resolvable character is written. The avatar case writes nothing and reads
            // back as the default.
            if (MovingCharacterAsset.ReferencedAsset != null)
            {
                node.SetAttribute("movingcharacter", MovingCharacterAsset.AssetId);
            }
        }
    }
}
