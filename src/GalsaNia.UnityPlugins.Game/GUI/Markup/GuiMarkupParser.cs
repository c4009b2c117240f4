/*
 * Builds a tree of gui elements from an XML markup string. CreateFromMarkup loads the text, then
 * BuildRecursive creates one element per recognised tag (group, spacer, label, image, button)
 * through the GuiElementFactory. Each element's children are built first, then its attributes are
 * applied through the Apply helpers. Resources, text styles and picked/clicked handlers come from
 * the IGuiMarkupResourceProvider. Each element's name is its parent's name plus "/" plus its own
 * name attribute or tag.
 */
using GalsaNia.UnityPlugins.Game.Util;
using UnityEngine;
using System;
using System.Xml;
using System.Globalization;
using GalsaNia.UnityPlugins.Game.GUI.Effects;
using static GalsaNia.UnityPlugins.Game.Util.EaseUtil;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.Image;

namespace GalsaNia.UnityPlugins.Game.GUI.Markup
{
    /// <summary>
    /// Plain serializable style data; these defaults are what a label gets when its style attribute
    /// is missing or unresolved.
    /// </summary>
    [Serializable]
    public class TextStyle
    {
	    public string Name = "UnnamedStyle";

	    public string FontName = "Undefined";

	    public int FontSize = 10;

	    public int LineSpacing = 15;

	    public Color FontColor = Color.white;

	    public Color GradientColor = Color.white;
    }

    /// <summary>
    /// Parser for gGui markup, needs a group of a system as base as well a textstyle provider to work correctly
    /// 
    /// <group x="0" y="0" halign="left" valign="bottom" layout="vertical">
    ///     <label style="white_profile">TEST 1</label>
    ///     <spacer width="45" height="5" />
    ///     <image x="0" y="0" halign="left" valign="bottom" src="background">
    ///	        <label style="yellow_option">TEST 2</label>
    ///	    </image>
    /// </group>
    /// </summary>
    public class GuiMarkupParser
    {
        private GuiElementFactory _factory = null;

        private GuiSystem _system = null;

        private IGuiMarkupResourceProvider _provider = null;

        
        public GuiMarkupParser(GuiElementFactory factory, GuiSystem system, IGuiMarkupResourceProvider provider)
        {
            this._factory = factory;
            this._system = system;
            this._provider = provider;
        }

        public AbstractGuiElement CreateFromMarkup(string text, AbstractGuiElement parent = null)
        {
            XmlDocument doc = new XmlDocument();
            // A null resolver keeps the loader from fetching external resources, such as DTDs,
            // that the markup refers to.
            doc.XmlResolver = null;
            // Escapes every ampersand so that a bare & in label text still loads; an entity
            // already written in the markup, such as &lt;, therefore ends up as the literal text
            // "&lt;".
            text = text.Replace("&", "&amp;");
            doc.LoadXml(text);

            // Only the document's first child is built; if the text opens with an XML declaration
            // or a comment, that node comes first and the result is null. Without a parent, the
            // tree hangs under the system's SafeFrame.
            return BuildRecursive(doc.FirstChild, (parent != null?parent:_system.SafeFrame));
        }

        /// <summary>
        /// Checks only the trimmed first and last characters: "&lt;b&gt;x&lt;/i&gt;" passes, and
        /// "a&lt;b&gt;" fails.
        /// </summary>
        public bool IsMarkup(string text)
        {
            return text.Trim().StartsWith("<") && text.Trim().EndsWith(">");
        }

        /// <summary>
        /// Text, comment and unknown nodes fall through to null, so a label's text node creates no
        /// element; the label's text is read from InnerText instead.
        /// </summary>
        private AbstractGuiElement BuildRecursive(XmlNode node, AbstractGuiElement parent)
        {
            if (node.Name == "group")
            {
                // Names chain down the tree: a group named "menu" under a parent named "root"
                // becomes "root/menu", and an unnamed label inside it becomes "root/menu/label".
                // Sibling names are not made unique.
                Group group = _factory.Create<Group>(parent.Name + "/" + GetName(node), parent);

                foreach(XmlNode child in node)
                    BuildRecursive(child, group);

                // The children already exist when the group's effects, layout, size, alignment and
                // position are applied.
                ApplyEffects(group, node);
                ApplyLayout(group, node);
                ApplyFixedSize(group, node);
                ApplyAlignment(group, node);
                ApplyPlacement(group, node);

                return group;
            }
            else if (node.Name == "spacer")
            {
                // For a spacer, only width and height are read from the attributes.
                Container spacer = _factory.Create<Container>(parent.Name + "/" + GetName(node), parent);

                foreach (XmlNode child in node)
                    BuildRecursive(child, spacer);

                ApplyFixedSize(spacer, node);

                return spacer;
            }
            else if (node.Name == "label")
            {
                Label label = _factory.Create<Label>(parent.Name + "/" + GetName(node), parent);
                label.Substantial = false;

                foreach (XmlNode child in node)
                    BuildRecursive(child, label);

                // ApplyStyle sets the font size from the style; ApplyFontSize runs afterwards, so
                // a fontsize attribute overrides it, e.g. a style size of 10 with fontsize="14"
                // gives 14.
                ApplyStyle(label, node);
                ApplyPlacement(label, node);
                // ApplyStyle already set the Text-layer depth through ApplyLayout; ApplyZDepth
                // sets it again and subtracts z.
                ApplyZDepth(label, node);
                ApplyFixedSize(label, node);
                ApplyFontSize(node, label);
                ApplyEffects(label, node);
                // Order matters: ApplyClickHandler ORs Clickable into Pickable, so it has to run
                // after AppyPickedHandler, which assigns Pickable outright and would otherwise
                // clear it.
                AppyPickedHandler(label, node);
                ApplyClickHandler(label, node);

                return label;
            }
            else if (node.Name == "image")
            {
                GuiSpriteScalable image = _factory.Create<GuiSpriteScalable>(parent.Name + "/" + GetName(node), parent);
                image.Substantial = false;

                foreach (XmlNode child in node)
                    BuildRecursive(child, image);

                ApplyPlacement(image, node);
                ApplyZDepth(image, node);
                ApplyAlignment(image, node);

                // Image width and height go to BaseWidth/BaseHeight rather than Width/Height.
                // Fractions are truncated, e.g. "12.9" becomes 12.
                if (HasAttribute(node, "width"))
                    image.BaseWidth = (int)QueryValue(node, "width");
                if (HasAttribute(node,"height"))
                    image.BaseHeight = (int)QueryValue(node, "height");
                // focus_scale sets the initial Scale here and, in ApplyEffects, also adds the
                // focus and unfocus eases.
                if (HasAttribute(node, "focus_scale"))
                    image.Scale = QueryValue(node, "focus_scale");

                if (HasAttribute(node,"color"))
                {
                    // Expects three comma-separated 0–255 channels, e.g. "255,128,0" gives (1,
                    // 0.502, 0); any other count is ignored. These are parsed with the current
                    // culture, unlike QueryValue.
                    string[] values = QueryText(node, "color").Split(',');

                    if (values.Length == 3)
                    {
                        float r = float.Parse(values[0])/255;
                        float g = float.Parse(values[1])/255;
                        float b = float.Parse(values[2])/255;

                        image.Color = new Color(r,g,b);
                    }

                }

                ApplyEffects(image, node);

                ApplyImage(image, node);
                AppyPickedHandler(image, node);
                ApplyClickHandler(image, node);

                return image;
            }
            else if (node.Name == "button")
            {
                Button button = _factory.Create<Button>(parent.Name + "/" + GetName(node), parent);
                button.Substantial = false;

                foreach (XmlNode child in node)
                    BuildRecursive(child, button);

                ApplyPlacement(button, node);
                ApplyZDepth(button, node);
                ApplyAlignment(button, node);
                ApplyFixedSize(button, node);
                ApplyEffects(button, node);

                ApplyImageAtlas(button, node);
                ApplyStateNames(button, node);
                AppyPickedHandler(button, node);
                ApplyClickHandler(button, node);

                return button;
            }

            // Unrecognised tags and non-element nodes produce nothing.
            return null;
        }

	    private void ApplyFontSize(XmlNode node, Label label)
	    {
		    if (HasAttribute(node, "fontsize"))
			    label.FontSize = (int)QueryValue(node, "fontsize");
	    }

	    private string GetName(XmlNode node)
	    {
		    if (HasAttribute(node, "name"))
			    return node.Attributes["name"].Value;
		    return node.Name;
	    }

	    private void ApplyStateNames(Button button, XmlNode node)
	    {
		    if (HasAttribute(node, "name"))
		    {
			    string baseName = node.Attributes["name"].Value;
			    // Derives three state names from the name attribute, e.g. name="ok" gives "ok_n",
			    // "ok_s" and "ok_a".
			    button.StateNames = new[] { baseName + "_n", baseName + "_s", baseName + "_a" };
		    }
	    }

	    private void ApplyImageAtlas(Button button, XmlNode node)
	    {
            if (HasAttribute(node,"src"))
            {
                // src names two resources, the atlas description with ".txa" appended and the
                // texture itself: src="btn" loads "btn.txa" and "btn".
                TextAsset atlasAsset = _provider.GetResource<TextAsset>(node.Attributes["src"].Value + ".txa");
                Texture2D imageAsset = _provider.GetResource<Texture2D>(node.Attributes["src"].Value);

                button.ImageAtlas = new ImageAtlas(imageAsset,atlasAsset.bytes);
            }
	    }

	    private void ApplyZDepth(Drawable drawable, XmlNode node)
	    {
		    // Every call resets to the Text layer depth, so z is relative to it: z="2" gives that
		    // depth minus 2, and z="1.5" subtracts 1.
		    drawable.ZDepth = GuiSystem.LayerToZDepth(GuiSystem.Layer.Text);

		    if (HasAttribute(node, "z"))
			    drawable.ZDepth -= (int)QueryValue(node, "z");
	    }

	    private void AppyPickedHandler(Drawable drawable, XmlNode node)
	    {
		    // Only the attribute's presence counts, so pickable="false" still makes the element
		    // pickable and attaches the provider's picked handler.
		    drawable.Pickable = HasAttribute(node, "pickable");
		    if (drawable.Pickable)
			    drawable.OnPicked += _provider.GetPickedEventHandeler();
	    }

	    private void ApplyClickHandler(Drawable drawable, XmlNode node)
	    {
		    drawable.Clickable = HasAttribute(node, "clickable");
		    // Clickable elements therefore always end up pickable as well.
		    drawable.Pickable |= drawable.Clickable;
		    if (drawable.Clickable)
			    drawable.OnClicked += _provider.GetClickedEventHandeler();
	    }

	    private void ApplyImage(GuiSprite image, XmlNode node)
	    {
            if (HasAttribute(node,"src"))
            {
                image.TextureAtlas = _provider.GetResource<Texture>(node.Attributes["src"].Value);
            }
	    }

	    /// <summary>
	    /// The attribute numbers are handed to EffectFactory unchanged and registered on the
	    /// container.
	    /// </summary>
	    private void ApplyEffects(Container container, XmlNode node)
	    {
		    if (HasAttribute(node, "fade_in"))
			    container.AddShowEffect(EffectFactory.AlphaFadeIn(QueryValue(node, "fade_in")));

		    if (HasAttribute(node, "fade_out"))
			    container.AddHideEffect(EffectFactory.AlphaFadeOut(QueryValue(node, "fade_out")));

		    if (HasAttribute(node, "focus_scale"))
		    {
			    // With focus_scale="1.2", "focus" eases Scale from 1.2 to 1 and "unfocus" from 1
			    // to 1.2, each over 0.1.
			    container.AddEffect("focus", new EaseEffect("Scale", QueryValue(node, "focus_scale"), 1f, 0.1f));
			    container.AddEffect("unfocus", new EaseEffect("Scale", 1, QueryValue(node, "focus_scale"), 0.1f));
		    }
	    }

	    private void ApplyPlacement(Container group, XmlNode node)
	    {
		    if (HasAttribute(node, "x"))
			    group.X = (int)QueryValue(node, "x");
		    if (HasAttribute(node, "y"))
			    group.Y = (int)QueryValue(node, "y");
	    }

	    private void ApplyStyle(Label label, XmlNode node)
	    {
		    TextStyle style = null;

		    if (HasAttribute(node, "style"))
		    {
			    string styleAttribute = QueryText(node, "style");
			    style = _provider.GetTextStyle(styleAttribute);
		    }

		    // A missing style attribute, or a name the provider returns null for, falls back to
		    // the TextStyle defaults.
		    if (style == null)
			    style = new TextStyle();

		    label.FontName = style.FontName;
		    label.FontSize = style.FontSize;
		    label.Color = style.FontColor;
		    label.HighColor = style.GradientColor;
		    label.LineSpacing = style.LineSpacing;

		    ApplyLayout(label, node);
		    ApplyAlignment(label, node);

		    // InnerText joins all descendant text, so the text of nested child elements also lands
		    // in the label's string.
		    label.Text = node.InnerText;	
	    }

	    private void ApplyLayout(Label label, XmlNode node)
	    {
		    // Overloads are chosen by static type: labels reach this version, which only sets the
		    // Text layer depth, while groups reach the Group version below.
		    label.ZDepth = GuiSystem.LayerToZDepth(GuiSystem.Layer.Text);
	    }
	
	    private void ApplyAlignment(Container subject, XmlNode node)
	    {
		    // Values compare case-sensitively, and anchor and origin are set together; a missing
		    // or unmatched valign or halign leaves the current values untouched.
		    if (QueryAttribute(node, "valign", "bottom"))
		    {
			    subject.VAnchor = Container.VerticalAlignment.Bottom;
                subject.VOrigin = Container.VerticalAlignment.Bottom;
            }
		    else if (QueryAttribute(node, "valign", "center"))
		    {
			    subject.VAnchor = Container.VerticalAlignment.Center;
                subject.VOrigin = Container.VerticalAlignment.Center;
            }
		    else if (QueryAttribute(node, "valign", "top"))
		    {
			    subject.VAnchor = Container.VerticalAlignment.Top;
                subject.VOrigin = Container.VerticalAlignment.Top;
            }

		    if (QueryAttribute(node, "halign", "left"))
		    {
			    subject.HAnchor = Container.HorizontalAlignment.Left;
                subject.HOrigin = Container.HorizontalAlignment.Left;
            }
		    else if (QueryAttribute(node, "halign", "center"))
		    {
			    subject.HAnchor = Container.HorizontalAlignment.Center;
                subject.HOrigin = Container.HorizontalAlignment.Center;
            }
		    else if (QueryAttribute(node, "halign", "right"))
		    {
			    subject.HAnchor = Container.HorizontalAlignment.Right;
                subject.HOrigin = Container.HorizontalAlignment.Right;
            }
	    }

	    private bool HasAttribute(XmlNode xmlNode, string attribute)
	    {
		    return xmlNode.Attributes[attribute] != null;
	    }

	    private string QueryText(XmlNode xmlNode, string attribute)
	    {
		    return xmlNode.Attributes[attribute].Value;
	    }

	    /// <summary>
	    /// Invariant culture makes "0.5" parse under any system locale. A missing attribute or
	    /// non-numeric text throws, so callers check HasAttribute first.
	    /// </summary>
	    private float QueryValue(XmlNode xmlNode, string attribute)
	    {
		    return float.Parse(xmlNode.Attributes[attribute].Value, CultureInfo.InvariantCulture);
	    }
	
		/// <summary>
		/// Values are truncated to int, e.g. "40.8" gives 40.
		/// </summary>
		private void ApplyFixedSize(Container item, XmlNode node)
		{
				if (HasAttribute(node,"width"))
					item.Width = (int)QueryValue(node, "width");
			
				if (HasAttribute(node,"height"))
					item.Height = (int)QueryValue(node, "height");
		}
	
	    private void ApplyLayout(Group group, XmlNode node)
	    {
		    // Only the exact values "vertical" or "horizontal" apply a layout; anything else
		    // leaves the group as it is.
		    if (QueryAttribute(node, "layout", "vertical"))
			    group.ApplyLayout(Group.Layout.Vertical);
		    else if (QueryAttribute(node, "layout", "horizontal"))
			    group.ApplyLayout(Group.Layout.Horizontal);
	    }

	    private bool QueryAttribute(XmlNode xmlNode, string attribute, string value)
	    {
		    if (xmlNode.Attributes[attribute] == null)
			    return false;

		    string att = xmlNode.Attributes[attribute].Value;
		    return att == value;
	    }
	
    }
}
