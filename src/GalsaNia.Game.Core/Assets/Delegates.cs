/*
 * Declares the delegate signatures for asset property changes, for reading and writing
 * visualisations as XML, and for asset pool events and asset messages. Also declares the datatypes
 * a property value can have.
 */
using System;
using System.Xml;
using GalsaNia.Game.Core.Assets;

namespace GalsaNia.Game.Core.Assets
{
    public delegate void AssetPropertyChangedEventHandler(AssetLogic sender, string key, object value);
    public enum AssetPropertyDatatype
    {
        String,
        Number,
        Boolean
    }

    public delegate Visualisation VisualisationFactory(XmlNode visualisationNode);
    public delegate void VisualisationSerializer(Visualisation vis, XmlElement visualisationElement);
}

namespace GalsaNia.Game.Core.Assets.Pools
{
    public delegate void AssetEventHandler(object sender, AssetEventArgs e);
}

namespace GalsaNia.Game.Core.Game
{
    public delegate void AssetMessageEventHandler(object sender, AssetMessageEventArgs e);
}
namespace GalsaNia.Game.Core.Assets.Sequence.Actions
{
    /// <summary>
    /// WAVES is the only texture choice defined.
    /// </summary>
    public enum DreamEffectTexture
    {
        WAVES
    }
}
