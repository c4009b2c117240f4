/*
 * Text assets hold a content string and a status. Setters of Content and of the spoken text fields
 * tell the owning pool that the asset changed, except SpeechFileId, which raises a logic change
 * instead. A spoken text adds a speaker reference bound to the character pool, plus a direction
 * and a comment. Its text is prefixed with the speaker's current name, the direction in brackets
 * and a colon. Two text assets count as duplicates when their content matches, and spoken texts
 * must also share the speaker id.
 */
using System;
using GalsaNia.Game.Core.Assets.Pools;
using System.ComponentModel;
using GalsaNia.Game.Core.Util;

namespace GalsaNia.Game.Core.Assets
{
    /// <summary>
    /// Represents an abstract TextAsset.
    /// </summary>
    public class TextAsset : Asset
    {
        private string content;
        private string status;

        public string Status
        {
            get { return status; }
            set { status = value; }
        }

        /// <summary>
        /// Descriptive Content of the Text asset.
        /// </summary>
        public string Content
        {
            get { return content; }
            set { content = value;
                  // The notice fires only once the asset belongs to a pool, so setting content
                  // before the asset is added raises nothing.
                  if (Pool != null)
                  {
                      Pool.FireAssetChanged(this);
                  }
                }
        }

        public TextAsset()
        {
        }

        /// <summary>
        /// Returns the string representation
        /// </summary>
        public override string ToString()
        {
            // Content is compared only to the empty string, so null content also goes to
            // TextContentProvider rather than to the base text.
            if (content != "")
            {
                return TextContentProvider.GetContent(this);
            }
            else
            {
                return base.ToString();
            }
        }

        /// <returns>
        /// The information text-representation of this TextAsset.
        /// </returns>
        public override string GetInfotext()
        {
            // Description comes first, then a line break, then the ToString text, which for a
            // spoken text includes the speaker prefix.
            string result = Description;
            result += Environment.NewLine;
            result += this.ToString();
            return result;
        }

        public override bool IsDuplicateOf(Asset otherAsset)
        {
            if (otherAsset is TextAsset)
            {
                // Only the content is compared; description, status and ids play no part.
                return (otherAsset as TextAsset).Content == Content;
            }
            else
            {
                return base.IsDuplicateOf(otherAsset);
            }
        }
    }

    /// <summary>
    /// Spoken Text Asset
    /// </summary>
    public class SpokenTextAsset : TextAsset
    {
        private AssetRef speaker;
        private string direction;
        private string comment;
        private string speechFileId;



        /// <summary>
        /// Text-Direction acoompanying this object. e.g turnheadright.
        /// </summary>
        public string Direction
        {
            get { return direction; }
            set { direction = value;
                    if (Pool != null)
                    {
                        Pool.FireAssetChanged(this);
                    }
                }
        }

        /// <summary>
        /// Comment to this object.
        /// </summary>
        public string Comment
        {
            get { return comment; }
            set { comment = value;
                    if (Pool != null)
                    {
                        Pool.FireAssetChanged(this);
                    }
                }
        }

        /// <summary>
        /// Speaking Character asset
        /// </summary>
        public AssetRef Speaker
        {
            get { return speaker; }
            set { speaker = value;
            if (Pool != null)
            {
                Pool.FireAssetChanged(this);
            }
            }
        }

        /// <summary>
        /// Gets or sets the speech file id.
        /// </summary>
        /// <value>The speech file id.</value>
        public string SpeechFileId
        { 
            get { return speechFileId; }
            set { speechFileId = value;
            if (Pool != null)
            {
                // Unlike the other setters, this one reports a logic change rather than an asset
                // change.
                Pool.FireAssetLogicChanged(this);
            }
            }
        }

        public SpokenTextAsset()
        : base()
        {
            // Bound to the character pool with the id "none", so a new spoken text has no speaker
            // but can be given one by id alone.
            speaker = new AssetRef(PoolManager.Instance.GetPool<CharacterPool>());
        }

        /// <summary>
        /// Returns the descriptive string representation of the SpokenTextAsset.
        /// </summary>
        public override string ToString()
        {
            string result = "";

            if (speaker.ReferencedAsset != null)
            {
                // The cast expects the referenced asset to be a Character. If its current name is
                // missing or has empty content, the display name is used instead.
                TextAsset nameofspeaker = (speaker.ReferencedAsset as Character).GetCurrentName();
                if (nameofspeaker != null && !string.IsNullOrEmpty(nameofspeaker.Content))
                {
                    result += nameofspeaker.Content;
                }
                else
                {
                    result += speaker.ReferencedAsset.Displayname;
                }
            }

            // add direction
            if (direction != null && direction != "")
            {
                result += " [" + direction + "]";
            }

            // add colon
            if (result != "")
            {
                // For example, a speaker named Guard with direction turnheadright and content
                // Hello gives "Guard [turnheadright]: Hello". With neither speaker nor direction,
                // the colon is left out.
                result += ": ";
            }

            result += base.ToString();
            return result;
        }

        public override bool UsesAsset(Asset a)
        {
            return speaker.ReferencedAsset == a
                || base.UsesAsset(a);
        }

        public override bool IsDuplicateOf(Asset otherAsset)
        {
            if (otherAsset is SpokenTextAsset)
            {
                // Requires the same speaker id and, through the TextAsset check, the same content.
                return (otherAsset as SpokenTextAsset).Speaker.AssetId == Speaker.AssetId && base.IsDuplicateOf(otherAsset);
            }
            else
            {
                return base.IsDuplicateOf(otherAsset);
            }
        }
    }
   
}
