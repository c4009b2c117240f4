/*
 * a timed sequence action that keeps its distortion and falloff in a DreamFXParameters object set
 * to the WAVES texture, with a tween duration stored beside them. The three values round-trip
 * through xml attributes in the invariant culture, so "0.5" reads the same under any locale.
 */
using System;

using System.Xml;
using System.Globalization;

namespace GalsaNia.Game.Core.Assets.Sequence.Actions
{
    [ActionType("DreamFXAction")]
    public class DreamFXAction: DynamicTimeAction
    {
        public float TweenDuration { get; set; }
        /// <summary>
        /// both properties read and write the parameters object directly, so it must exist before
        /// they are used; the constructor creates it first.
        /// </summary>
        public float DistorationValue { get { return _dreamEffectParameters.Distortion; } set { _dreamEffectParameters.Distortion = value; } }
        public float FalloffValue { get { return _dreamEffectParameters.Falloff; } set { _dreamEffectParameters.Falloff = value; } }

		#region constructor

        public override string Type
        {
            get { return "DreamFXAction"; }
        }

        public DreamFXAction():base()
		{
            _dreamEffectParameters = new DreamFXParameters();
            _dreamEffectParameters.Texture = DreamEffectTexture.WAVES;
            TweenDuration = 0;
            DistorationValue = 0;
            FalloffValue = 0;
		}

        public override void FromXml(XmlNode node)
        {
            base.FromXml(node);
            // all three attributes are required and a missing one throws; the texture is not read
            // here, so it stays WAVES.
            TweenDuration = float.Parse(node.Attributes["tweenDuration"].Value, CultureInfo.InvariantCulture);
            DistorationValue = float.Parse(node.Attributes["distortionValue"].Value, CultureInfo.InvariantCulture);
            FalloffValue = float.Parse(node.Attributes["falloffValue"].Value, CultureInfo.InvariantCulture);
        }
        public override void ToXml(XmlElement node)
        {
            base.ToXml(node);
            node.SetAttribute("tweenDuration", TweenDuration.ToString(CultureInfo.InvariantCulture));
            node.SetAttribute("distortionValue", DistorationValue.ToString(CultureInfo.InvariantCulture));
            node.SetAttribute("falloffValue", FalloffValue.ToString(CultureInfo.InvariantCulture));
        }

        protected DreamFXParameters _dreamEffectParameters;

		#endregion constructor
    }
}
