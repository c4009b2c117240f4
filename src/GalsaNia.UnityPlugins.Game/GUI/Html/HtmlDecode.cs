/*
 * Parses a small HTML subset into a flat list of nodes. SimpleHtmlDocument.load splits the markup
 * on angle brackets and turns p, h-with-digit and img tags into Paragaph, Headline and Image
 * children of the document. HtmlContainer keeps the child list and HtmlNode keeps the parent link,
 * and AddChild, RemoveChild and the Parent setter keep both sides in step. No nesting is built:
 * recognized tags become direct children of the document.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GalsaNia.UnityPlugins.Game.GUI.Html
{
    class HtmlContainer
    {
        /// <summary>
        /// Null until the first AddChild.
        /// </summary>
        public IEnumerable<HtmlNode> Children {
            get {
                return _children;
            }
        }

        private List<HtmlNode> _children    = null;

        /// <summary>
        /// Ignores a child that is already present. Setting Parent afterwards detaches the child
        /// from any previous container.
        /// </summary>
        public void AddChild(HtmlNode child)
        {
            if (_children == null)
            {
                _children   = new List<HtmlNode>();
            }

            if (!_children.Contains(child))
            {
                _children.Add(child);
                child.Parent    = this;
            }
        }

        /// <summary>
        /// Setting Parent to null makes the setter call RemoveChild on this container again, which
        /// finds the child already gone and does nothing.
        /// </summary>
        public void RemoveChild(HtmlNode child)
        {
            if(_children.Contains(child))
            {
                _children.Remove(child);
                child.Parent    = null;
            }
        }
    }

    class SimpleHtmlDocument : HtmlContainer
    {
        public const string HTML_TAG_PARAGRAPH      = "p";
        public const string HTML_TAG_HEADLINE       = "h";
        public const string HTML_TAG_IMAGE          = "img";

        private static char[] SPLIT_CHARS           = new char[] { '<', '>' };
       
        /// <summary>
        /// Splitting on '&lt;' and '&gt;' gives alternating tag and text tokens, e.g.
        /// "&lt;p&gt;Hi&lt;/p&gt;\n&lt;img src=a/&gt;" yields "p", "Hi", "/p", "\n" and "img
        /// src=a/". Tokens that match no tag, such as the newline or closing tags reached here, are
        /// skipped.
        /// </summary>
        public void load(string doc)
        {
            string[] nodes  = doc.Split(SPLIT_CHARS, System.StringSplitOptions.RemoveEmptyEntries);

            for (int i = 0; i < nodes.Length; i++ )
            {
                string node = nodes[i];

                string type = node.Split(new char[] {' '})[0].ToLower();

                // Any tag name starting with p takes this branch, and its closing tag must match
                // the full lowercased name.
                if (type.StartsWith(HTML_TAG_PARAGRAPH))
                {
                    // The token after an opening tag is its text unless it is already the closing
                    // tag, so "<p></p>" gives empty text.
                    string text = (i + 1 < nodes.Length && !nodes[i + 1].ToLower().Equals("/" + type)) ? nodes[++i] : "";
                    AddChild(new Paragaph( GetAttributes(node), text) );
                    
                    // A missing or mismatched closing tag stops parsing and keeps the children
                    // added so far.
                    if (i + 1 >= nodes.Length || !nodes[++i].ToLower().Equals("/" + type))
                    {
                        //error
                        return;
                    }
                }
                else if (type.StartsWith(HTML_TAG_HEADLINE) && node[1] >= '0' && node[1] <= '9')
                {
                    // The digit check on node[1] keeps tags such as "html" out of this branch. The
                    // level is parsed from the rest of the name, so "h2" gives 2.
                    int size    = -1;
                    
                    if(int.TryParse(type.Substring(1,type.Length-1), out size))
                    {
                        string text = (i + 1 < nodes.Length && !nodes[i + 1].ToLower().Equals("/" + type)) ? nodes[++i] : "";
                        AddChild(new Headline(GetAttributes(node), text, size) );
                    }
                    if (i + 1 >= nodes.Length || !nodes[++i].ToLower().Equals("/" + type))
                    {
                        //error
                        return;
                    }
                }
                else if (type.StartsWith(HTML_TAG_IMAGE) )
                {
                    // Images have no text and no closing tag.
                    AddChild(new Image(GetAttributes(node)) );
                }
            }
        }

        /// <summary>
        /// Drops a trailing '/', splits on spaces and reads each remaining token as key=value with
        /// the quotes removed, e.g. img src="a.png" id="x" / gives src=a.png and id=x. Each token
        /// must contain '='. Returns null when the tag has no attributes, and a repeated key throws
        /// from Dictionary.Add.
        /// </summary>
        private static Dictionary<string, string> GetAttributes(string node)
        {
            string noEnd        = node.TrimEnd('/').TrimEnd();
            string[] type       = noEnd.Split(' ');
            
            Dictionary<string, string> attributes   = null;
            
            if(type.Length > 1)
            {
                attributes  = new Dictionary<string, string>();

                for (int j = 1; j < type.Length; j++)
                {
                    string[] attribute      = type[j].Split(new char[]{'='});
                    
                    attributes.Add(attribute[0], attribute[1].Replace("\"", ""));
                }
                
                return attributes;
            }
            
            return null;
        }
    }

    class HtmlNode : HtmlContainer
    {
        public Dictionary<string, string> Attributes {
            get {
                return _attributes;
            }
        }

        public string Value {
            get {
                return _value;
            }
        }

        /// <summary>
        /// Changing the parent detaches the node from the old container. Setting it alone does not
        /// add the node to the new container's Children; only AddChild does that.
        /// </summary>
        public HtmlContainer Parent {
            get {
                return _parent;
            }

            set {
                if(_parent != value)
                {
                    if(_parent != null) 
                    {
                        _parent.RemoveChild(this);
                    }
                    _parent = value;
                }
            }
        }

        /// <summary>
        /// Null when there are no attributes or no id attribute.
        /// </summary>
        public string Id {
            get {
                if (_attributes != null && _attributes.ContainsKey("id"))
                    return _attributes["id"];
                else
                    return null;
            }
        }

        protected Dictionary<string, string> _attributes    = null;
        protected string _value                             = null;
        private HtmlContainer _parent                       = null;

        public HtmlNode(Dictionary<string, string> attributes, HtmlNode parent)
        {
            this._attributes    = attributes;
            Parent              = parent;
        }
        
        /// <summary>
        /// Prints the runtime type and the value. When attributes exist, it adds them on a second
        /// line as key=value pairs joined by commas.
        /// </summary>
        public override string ToString()
        {
            if (_attributes != null)
            {
                string sAttributes = "";
                bool first = true;
                
                foreach(KeyValuePair<string, string> kv in _attributes)
                {
                    sAttributes     += string.Format("{0}{1}={2}", first ? "" : ",", kv.Key, kv.Value);
                    first           = false;
                }
                
                return string.Format("{0}:{1}\n[{2}]", GetType(), Value, sAttributes);
            }
            else
            {
                return string.Format("{0}:{1}", GetType(), Value);
            }
        }
    }

    class Headline : HtmlNode
    {
        /// <summary>
        /// Headline level parsed from the tag, e.g. 2 for h2.
        /// </summary>
        int _type   = -1;

        public Headline(Dictionary<string, string> attributes, string value, int type, HtmlNode parent = null)
            : base(attributes, parent)
        {
            this._value = value;
            this._type  = type;
        }
    }

    class Paragaph : HtmlNode
    {
        public Paragaph(Dictionary<string, string> attributes, string value, HtmlNode parent = null)
            : base(attributes, parent)
        {
            this._value = value;
        }
    }

    class Image : HtmlNode
    {
        public Image(Dictionary<string, string> attributes, HtmlNode parent = null)
            : base(attributes, parent)
        {
            this._attributes = attributes;
        }
    }
}
