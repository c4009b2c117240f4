/*
 * Holds a Lua script as text and writes it back as a script element, the same form that
 * LuaBindingFactory.createActionFromXml reads through InnerText.
 */
using System.Xml;

namespace GalsaNia.StateChart.Engine.LuaDataBinding
{
    /// <summary>
    /// Lua脚本动作, 在onentry/onexit/transition中写作 &lt;script&gt;
    /// </summary>
    public class ScriptAction : IAction
    {
        public string Text { get; set; }

        public ScriptAction(string text)
        {
            Text = text;
        }

        public void ExportToXml(XmlNode parentNode)
        {
            XmlElement scriptNode = parentNode.OwnerDocument.CreateElement("script");
            // The script goes into a text node, so characters such as < and & are escaped on save
            // and come back unchanged through InnerText.
            scriptNode.AppendChild(parentNode.OwnerDocument.CreateTextNode(Text));
            parentNode.AppendChild(scriptNode);
        }

        public string ExportToString()
        {
            return Text;
        }

        public string GetIdentifierString()
        {
            return "ScriptAction";
        }

        public void Update(string newScript)
        {
            Text = newScript;
        }
    }
}
