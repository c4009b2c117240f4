/*
 * Depth-of-field settings for a sequence action, held in a serializable parameter object and read
 * from and written to the action's XML node. DepthOfFieldFXAction owns one DepthOfFieldParameters
 * instance, and its properties read and write straight through to it, so the XML methods and any
 * caller see the same values. FromXml fills that object after the base class has read its own
 * attributes. ToXml writes every setting back with invariant culture, so the text reads back the
 * same in any locale.
 */
using System.Globalization;
using System.Xml;

namespace GalsaNia.Game.Core.Assets.Sequence.Actions
{
    /// <summary>
    /// Plain value holder; the field defaults below are what an action keeps for any optional
    /// attribute missing from its XML.
    /// </summary>
    [System.Serializable]
    public class DepthOfFieldParameters
    {
        public bool Visualize;
        public bool UseCamFocus;
        public bool IsEnabled;

        public float FocalLength = 10f;
        public float FocalSize = 0.05f;
        public float Aperture = 11.5f;
        public float MaxBlurSize = 2.0f;

        /// <summary>
        /// Copies all seven fields into a new instance, so changing the clone leaves this object
        /// untouched; every field is a value type, so nothing is shared between them.
        /// </summary>
        public DepthOfFieldParameters Clone()
        {
            var paramClone = new DepthOfFieldParameters();
            paramClone.UseCamFocus = UseCamFocus;
            paramClone.Visualize = Visualize;
            paramClone.IsEnabled = IsEnabled;

            paramClone.FocalLength = FocalLength;
            paramClone.FocalSize = FocalSize;
            paramClone.Aperture = Aperture;
            paramClone.MaxBlurSize = MaxBlurSize;

            return paramClone;
        }
    }

    [ActionType("DepthOfFieldFXAction")]
    public class DepthOfFieldFXAction : DynamicTimeAction
    {
        /// <summary>
        /// The single backing store for every effect property below; the constructor creates it, so
        /// it is not null after construction.
        /// </summary>
        protected DepthOfFieldParameters _depthOfFieldEffectParameters;

        /// <summary>
        /// Stored on the action itself rather than in the parameter object, so cloning the
        /// parameters does not carry it.
        /// </summary>
        public float TweenDuration { get; set; }

        public bool Visualize
        {
            get { return _depthOfFieldEffectParameters.Visualize; }
            set { _depthOfFieldEffectParameters.Visualize = value; }
        }

        public bool UseCamFocus
        {
            get { return _depthOfFieldEffectParameters.UseCamFocus; }
            set { _depthOfFieldEffectParameters.UseCamFocus = value; }
        }

        public bool IsEnabled
        {
            get { return _depthOfFieldEffectParameters.IsEnabled; }
            set { _depthOfFieldEffectParameters.IsEnabled = value; }
        }

        public float FocalLength
        {
            get { return _depthOfFieldEffectParameters.FocalLength; }
            set { _depthOfFieldEffectParameters.FocalLength = value; }
        }

        public float FocalSize
        {
            get { return _depthOfFieldEffectParameters.FocalSize; }
            set { _depthOfFieldEffectParameters.FocalSize = value; }
        }

        public float Aperture
        {
            get { return _depthOfFieldEffectParameters.Aperture; }
            set { _depthOfFieldEffectParameters.Aperture = value; }
        }

        public float MaxBlurSize
        {
            get { return _depthOfFieldEffectParameters.MaxBlurSize; }
            set { _depthOfFieldEffectParameters.MaxBlurSize = value; }
        }


        public DepthOfFieldFXAction()
        {
            _depthOfFieldEffectParameters = new DepthOfFieldParameters();
            TweenDuration = 0f;
        }

        public override string Type
        {
            get { return "DepthOfFieldFXAction"; }
        }
        /// <summary>
        /// Attributes tweenDuration, focalLength, focalSize, aperture and visualize are required,
        /// since .Value is read on a null attribute when one is absent. Attributes maxBlurSize,
        /// isEnabled and useCamFocus are optional and keep their current values; for example,
        /// MaxBlurSize stays 2.0 on a new action.
        /// </summary>
        public override void FromXml(XmlNode node)
        {
            base.FromXml(node);
            // Invariant culture makes "0.05" parse as five hundredths even where the comma is the
            // decimal separator.
            TweenDuration = float.Parse(node.Attributes["tweenDuration"].Value, CultureInfo.InvariantCulture);
            FocalLength = float.Parse(node.Attributes["focalLength"].Value, CultureInfo.InvariantCulture);
            FocalSize = float.Parse(node.Attributes["focalSize"].Value, CultureInfo.InvariantCulture);
            Aperture = float.Parse(node.Attributes["aperture"].Value, CultureInfo.InvariantCulture);
            if (node.Attributes["maxBlurSize"] != null)
            {
                MaxBlurSize = float.Parse(node.Attributes["maxBlurSize"].Value, CultureInfo.InvariantCulture);
            }
            if (node.Attributes["isEnabled"] != null)
            {
                IsEnabled = bool.Parse(node.Attributes["isEnabled"].Value);
            }
            if (node.Attributes["useCamFocus"] != null)
            {
                UseCamFocus = bool.Parse(node.Attributes["useCamFocus"].Value);
            }
            Visualize = bool.Parse(node.Attributes["visualize"].Value);
        }

        /// <summary>
        /// Writes every attribute, the optional ones included, so a saved node reads back through
        /// FromXml; booleans come out as True or False, which bool.Parse accepts.
        /// </summary>
        public override void ToXml(XmlElement node)
        {
            base.ToXml(node);

            node.SetAttribute("tweenDuration", TweenDuration.ToString(CultureInfo.InvariantCulture));
            node.SetAttribute("focalLength", FocalLength.ToString(CultureInfo.InvariantCulture));
            node.SetAttribute("focalSize", FocalSize.ToString(CultureInfo.InvariantCulture));
            node.SetAttribute("aperture", Aperture.ToString(CultureInfo.InvariantCulture));
            node.SetAttribute("maxBlurSize", MaxBlurSize.ToString(CultureInfo.InvariantCulture));
            node.SetAttribute("isEnabled", IsEnabled.ToString());
            node.SetAttribute("visualize", Visualize.ToString());
            node.SetAttribute("useCamFocus", UseCamFocus.ToString());
        }
    }
}
