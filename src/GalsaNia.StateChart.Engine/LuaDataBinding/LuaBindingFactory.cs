/*
 * Builds Lua conditions and script actions, either directly from a string or by gathering the
 * script children of a statechart xml node into a single ScriptAction.
 */
using System;
using System.Text;
using System.Xml;

namespace GalsaNia.StateChart.Engine.LuaDataBinding
{
    /// <summary>
    /// 创建Lua条件和动作. 状态图中的动作写作 &lt;script&gt;lua&lt;/script&gt; 子节点
    /// </summary>
    public class LuaBindingFactory : IDataBindingFactory
    {
        public ICondition createCondition(string condition)
        {
            return new Condition(condition);
        }

        public IAction createActionFromScript(string script)
        {
            return new ScriptAction(script);
        }

        public IAction createActionFromXml(XmlNode parentNode)
        {
            StringBuilder script = null;
            // Only direct children whose local name is "script" count, so a namespace prefix is
            // ignored. Several of them are joined with newlines in document order, e.g. "a()" and
            // "b()" become "a()\nb()".
            foreach (XmlNode node in parentNode.ChildNodes)
            {
                if (node.LocalName == "script")
                {
                    if (script == null)
                        script = new StringBuilder(node.InnerText);
                    else
                        script.Append("\n").Append(node.InnerText);
                }
            }
            // A node without any script child yields null rather than an empty action, so callers
            // must check the result.
            return script != null ? new ScriptAction(script.ToString()) : null;
        }
    }
}
