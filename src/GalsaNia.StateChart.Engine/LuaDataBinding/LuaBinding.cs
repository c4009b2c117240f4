/*
 * Hosts an NLua virtual machine as a state-chart data binding. It registers attributed .NET
 * methods as Lua functions and runs action and condition scripts with the globals "this" and
 * "eventdata" bound for the owning instance. It saves the "_globals" table to XML and loads it
 * back, and it attaches dynamically emitted handlers to an object's events so that they reach the
 * state chart as events. The constructor registers this object's own functions, Start registers
 * the exported functions, and FromXml creates the "_globals" table that ToXml later reads. The
 * static controlled map is shared by every binding and by the static SendEvent.
 */
using System;
using NLua;
using System.Collections.Generic;
using GalsaNia.StateChart.Engine;
using System.Xml;
using System.Reflection;
using System.Collections;
using System.Reflection.Emit;
using GalsaNia.Game.Core.Scripting;
using GalsaNia.Game.Core.Util;

namespace GalsaNia.StateChart.Engine.LuaDataBinding
{
    public class LuaBinding : IDataBinding
    {
        /// <summary>
        /// Maps each object placed under state-chart control to its instance id. It is static so
        /// that the emitted event handlers, which have no target object, can find the instance
        /// through the static SendEvent.
        /// </summary>
        private static Dictionary<object, InstanceId> controlled = new Dictionary<object, InstanceId>();
        /// <summary>
        /// The VM doubles as the lock object for the indexer and ExecuteScript. Monitor locks are
        /// re-entrant, so nested use on the same thread does not block.
        /// </summary>
        private Lua _luaVM;
        private IExportedFunctions _exportedFunctions;
        private IScriptPreprocessor _preprocessor;

        public IScriptPreprocessor Preprocessor
        {
            get { return _preprocessor; }
            set { _preprocessor = value; }
        }
        /// <summary>
        /// Saved values of globals that ExecuteScript overwrites. Each push is paired with a pop in
        /// a finally block, so the values seen before a call are restored after it, including when
        /// calls nest.
        /// </summary>
        private Stack<Dictionary<string, object>> _globalsStack = new Stack<Dictionary<string, object>>();

        /// <summary>
        /// Error handlers that RaiseBiningError invokes whenever a script, condition or action
        /// fails.
        /// </summary>
        private EventUtil<DataBindingErrorHandler>
            _handlers = new EventUtil<DataBindingErrorHandler>();
            
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="exportedFuntions"></param>
        public LuaBinding(IExportedFunctions exportedFuntions)
        {
            _luaVM = new Lua();
            // Registers this object's LuaFunction-attributed public methods as plain globals with
            // no package. The exported functions are registered later, in Start.
            RegisterLuaFunctions(null, this, null);

            _exportedFunctions = exportedFuntions;
        }

        /// <summary>
        /// 给LuaVM添加全局函数
        /// </summary>
        /// <param name="strPackage">包装类名称,添加到此名称下</param>
        /// <param name="pTarget">函数所在的对象</param>
        /// <param name="strPkgDoc">包装类的说明文档</param>
        public void RegisterLuaFunctions(string strPackage, object pTarget, string strPkgDoc)
        {
            if (_luaVM == null)
                return;

            LuaPackageDescriptor pLuaPkg = null;

            //创建包装类名称
            if (strPackage != null)
            {
                // Creates an empty Lua table named after the package; the registered functions
                // become fields of this table.
                _luaVM.DoString(strPackage + " = {}");
                pLuaPkg = new LuaPackageDescriptor(strPackage, strPkgDoc);
            }

            // GetMethods returns only public methods of the runtime type, so non-public methods
            // are never exported even if they carry the attribute.
            System.Type tAttr = pTarget.GetType();
            foreach (MethodInfo mi in tAttr.GetMethods())
            {
                foreach (System.Attribute a in System.Attribute.GetCustomAttributes(mi))
                {
                    // An exact type comparison, so attributes derived from LuaFunctionAttribute
                    // are not matched.
                    if (a.GetType() == typeof(LuaFunctionAttribute))
                    {
                        LuaFunctionAttribute la = (LuaFunctionAttribute)a;
                        ArrayList lsFuncArgNames = new ArrayList();
                        ArrayList lsFuncArgTypes = new ArrayList();
                        string strFuncName = la.getFuncName();
                        string strFuncDoc = la.getFuncDoc();
                        string[] FuncArgTypes = la.getFuncParams();
                        ParameterInfo[] pi = mi.GetParameters();

                        //参数个数，名字是否匹配
                        if (FuncArgTypes != null)
                        {
                            // When the declared types do not match the parameter count, the break
                            // leaves only the attribute loop. This method is not registered, and
                            // scanning goes on with the next method.
                            if (pi.Length != FuncArgTypes.Length)
                            {
                                Console.WriteLine("Function " + mi.Name +
                                    " (exported as " + strFuncName + ") argument number mismatch." +
                                    " Declared " + FuncArgTypes.Length + " but requires " + pi.Length + ".");
                                break;
                            }
                        }

                        //设置参数名称和类型
                        for (int i = 0; i < pi.Length; i++)
                        {
                            lsFuncArgNames.Add(pi[i].Name);
                            // Without declared types, each parameter gets a null type entry, so
                            // the name and type lists stay the same length.
                            lsFuncArgTypes.Add(FuncArgTypes != null ? FuncArgTypes[i] : null);
                        }

                        // 添加到此包装类中
                        LuaFuncDescriptor pLuaFunc = new LuaFuncDescriptor(strFuncName,
                            strFuncDoc, lsFuncArgNames, lsFuncArgTypes);

                        if (pLuaPkg != null)
                        {
                            pLuaPkg.AddFunc(pLuaFunc);

                            // Registers under a joined global name, copies it into the package
                            // table, then clears the global. For package "ui" and function "show",
                            // "uishow" is registered, "ui.show = uishow" runs, then "uishow =
                            // nil", leaving only ui.show.
                            _luaVM.RegisterFunction(strPackage + strFuncName, pTarget, mi);
                            _luaVM.DoString(strPackage + "." + strFuncName + " = " +
                                strPackage + strFuncName);
                            _luaVM.DoString(strPackage + strFuncName + " = nil");
                        }
                        else
                        {
                            // Without a package, the function is a global under its exported name.
                            _luaVM.RegisterFunction(strFuncName, pTarget, mi);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Wraps a name in a DataInstanceId&lt;String&gt;, the same id form that
        /// ControlByStatechart and RemoveControlByStatechart build inline.
        /// </summary>
        private static InstanceId InstanceIdFromString(String instancename)
        {
            return new DataInstanceId<String>(instancename);
        }

        #region LuaBinding members


        /// <summary>
        /// /See IDataBinding
        /// </summary>
        /// <param name="fullpath"></param>
        /// <returns></returns>
        public object this[string fullpath]
        {
            get
            {
                //lock 避免多线程调用run_string崩溃
                lock (_luaVM)
                {
                    // The path goes to NLua's indexer, which resolves dotted paths such as "a.b"
                    // through nested tables.
                    return _luaVM[fullpath];
                }
            }
            set
            {
                // lock 避免多线程调用run_string崩溃
                lock (_luaVM)
                {
                    _luaVM[fullpath] = value;
                }
            }
        }
        #endregion

        /// <summary>
        /// 脚本执行前预处理脚本
        /// </summary>
        /// <param name="instanceId"></param>
        /// <param name="script"></param>
        /// <returns></returns>
        private string _PreProcess(InstanceId instanceId, string script)
        {
            if (_preprocessor != null)
            {
                // The preprocessor is optional and receives the instance id as a string along with
                // the script.
                script = _preprocessor.Process(script, instanceId.ToString());
            }
            return script;
        }

        /// <summary>
        /// IDatabinding.ExecuteScript
        /// </summary>
        /// <param name="script"></param>
        /// <param name="eventdata"></param>
        /// <param name="instanceId"></param>
        /// <returns></returns>
        public object[] ExecuteScript(string script, Object eventdata, InstanceId instanceId)
        {
            // A null or empty script returns null without touching any globals or raising an
            // error.
            if (!string.IsNullOrEmpty(script))
            {
                // Any exception from preprocessing, global handling or DoString is reported
                // through RaiseBiningError with the script text and then swallowed, so the caller
                // gets null. If preprocessing succeeded, the reported text is the processed
                // script.
                try
                {
                    // LuaDoString
                    lock (_luaVM)
                    {
                        script = _PreProcess(instanceId, script);

                        // 解决全局变量冲突问题
                        _PushGlobals("this", "eventdata");

                        // The instance's state lives in a global named by its id string. It is
                        // copied into "this", which holds the controlled object after
                        // ControlByStatechart, or the id string after StartInstance.
                        this["this"] = this[instanceId.ToString()];
                        this["eventdata"] = eventdata;

                        object[] result;
                        try
                        {
                            // DoString returns the values of the script's return statement.
                            result = _luaVM.DoString(script);
                        }
                        finally
                        {
                            // Copies "this" back to the instance global so that a script assigning
                            // to this changes the stored instance value. This must run before
                            // _PopGlobals, which restores the previous "this".
                            this[instanceId.ToString()] = this["this"];

                            _PopGlobals();
                        }

                        return result;

                    }
                }
                catch (Exception e)
                {
                    // 执行脚本出错接口
                    RaiseBiningError(instanceId.ToString(), script, e);
                }

            }
            return null;
        }

        public bool EvaluateCondition(ICondition icondition, Object eventdata,
            InstanceId instanceId)
        {
            try
            {
                if (icondition is Condition)
                {
                    Condition condition = icondition as Condition;
                    // A null id is thrown, caught below, and reported under "missing id", and the
                    // condition yields false.
                    if (instanceId == null)
                        throw new OwnerIdMissingException();

                    // Turns the condition expression into a returning chunk; for example "x > 3"
                    // runs as "return x > 3".
                    object[] result = ExecuteScript("return " + condition.ConditionString, eventdata,
                        instanceId);

                    // 获取第一个bool返回值
                    bool bRt = result != null;
                    if (result != null)
                    {
                        foreach (object retvalue in result)
                        {
                            if (retvalue is bool)
                            {
                                bRt = (bool)retvalue;
                                break;
                            }
                        }
                    }

                    return bRt;

                }
                else
                {
                    // Only Condition is understood. Any other ICondition is reported as an error
                    // and evaluates to false.
                    throw new Exception("Unknown IConditionType found");
                }
            }
            catch (Exception e)
            {
                // Reports the failure with the condition's exported text; the instance label is
                // "missing id" when no id was given.
                if (instanceId == null)
                    RaiseBiningError("missing id", icondition.ExportToString(), e);
                else
                    RaiseBiningError(instanceId.ToString(), icondition.ExportToString(), e);

                return false;
            }
        }

        public void ExecuteAction(IAction action, Object eventdata, InstanceId instanceId)
        {
            try
            {
                // Only ScriptAction with non-null Text runs. Other action types are ignored
                // without error, and the id is checked only when there is text to run.
                if (action is ScriptAction)
                {
                    ScriptAction saction = action as ScriptAction;
                    if (saction.Text != null)
                    {
                        if (instanceId == null)
                            throw new OwnerIdMissingException();
                        ExecuteScript(saction.Text, eventdata, instanceId);
                    }
                }
            }
            catch (Exception e)
            {
                if (instanceId == null)
                    RaiseBiningError("missing id", action.ExportToString(), e);
                else
                    RaiseBiningError(instanceId.ToString(), action.ExportToString(), e);
            }
        }

        /// <summary>
        /// Sets the instance's global to its own id string, so "this" in that instance's scripts is
        /// the id string until something replaces it.
        /// </summary>
        public void StartInstance(InstanceId instanceId)
        {
            // 在虚拟机中加入相应变量
            this[instanceId.ToString()] = instanceId.ToString();
        }

        public void StopInstance(InstanceId instanceId)
        {
        }
        
        /// <summary>
        /// 启动databinding, 加入相关操作
        /// </summary>
        /// <returns></returns>
        public bool Start()
        {
            // Returns false only when there is no VM; otherwise it registers the functions and
            // returns true.
            if (_luaVM != null)
            {
                // lua注册全局函数, 各个函数通过attribute设置名称
                MethodInfo[] methods = _exportedFunctions.GetType().GetMethods();
                foreach (MethodInfo methodInfo in methods)
                {
                    // Inherited attributes count. Only a method with exactly one
                    // ScriptFunctionAttribute is registered, as a global under its .NET method
                    // name.
                    ScriptFunctionAttribute[] attributes = methodInfo.GetCustomAttributes(typeof(ScriptFunctionAttribute), true) as ScriptFunctionAttribute[];
                    if (attributes.Length == 1)
                    {
                        _luaVM.RegisterFunction(methodInfo.Name, _exportedFunctions, methodInfo);
                    }
                }
            }
            else
                return false;
            return true;
        }

        public void Stop()
        {
        }

        public void ControlByStatechart(object o, string id, string StatechartFilename)
        {
            // Loads the template through the pool from the given file, then goes through the
            // template overload.
            ControlByStatechart(o, id, StateChartPool.CreateStateChartFromFile(StatechartFilename));
        }

        public void ControlByStatechart(object o, string id, StateChartTemplate st)
        {
            // The whole setup runs under the controlled lock. The object is stored in the global
            // named by id, so scripts see it as "this". It is then mapped to its id, added to the
            // pool and started, and only after that are its events hooked.
            lock (controlled)
            {
                InstanceId instanceid = new DataInstanceId<String>(id);
                this[id] = o;
                controlled[o] = instanceid;
                StateChartPool.AddInstance(instanceid, st);
                StateChartPool.StartInstance(instanceid);

                AddEventHandlers(o);
            }
        }

        private void AddEventHandlers(object o)
        {
            // Hooks every public event of the object. A failure on one event is swallowed so that
            // the remaining events are still hooked.
            Type oType = o.GetType();
            EventInfo[] events = oType.GetEvents();

            foreach (EventInfo e in events)
            {
                Type t = e.EventHandlerType;
                try
                {
                    string name = e.Name;
                    e.AddEventHandler(o, CreateDelegate(t, name, o));
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Emits a static method whose parameters match the delegate's Invoke and forwards to
        /// SendEvent(eventName, arg1, arg0). It expects a sender as the first parameter and an
        /// EventArgs-compatible second one, as in (object sender, EventArgs e). For a Click event
        /// it builds "LuaBinding_Click", which sends "Click".
        /// </summary>
        private Delegate CreateDelegate(Type EventHandlerType, string eventString, object o)
        {
            EventHandlerType.GetFields();
            MethodInfo invoke = EventHandlerType.GetMethod("Invoke");
            ParameterInfo[] paramInfos = invoke.GetParameters();
            Type[] paramTypes = new Type[paramInfos.Length];

            for (int i = 0; i < paramInfos.Length; i++)
                paramTypes[i] = paramInfos[i].ParameterType;

            // A null return type with the delegate's parameter types; owning the method by
            // LuaBinding lets it call the static SendEvent.
            DynamicMethod handler = new DynamicMethod("LuaBinding_" + eventString, null, paramTypes, typeof(LuaBinding));
            Type[] argTypes = new Type[3] { typeof(string), typeof(EventArgs), typeof(object) };
            MethodInfo SendEvent = GetType().GetMethod("SendEvent", argTypes);
            ILGenerator gen = handler.GetILGenerator(256);

            // Pushes the arguments in SendEvent's order: event name, event args (argument 1), then
            // sender (argument 0).
            gen.Emit(OpCodes.Ldstr, eventString);
            gen.Emit(OpCodes.Ldarg_1);
            gen.Emit(OpCodes.Ldarg_0);

            gen.EmitCall(OpCodes.Call, SendEvent, null);
            gen.Emit(OpCodes.Ret);

            // Binds the dynamic method to the event's delegate type with no target, which is why
            // SendEvent has to be static.
            return handler.CreateDelegate(EventHandlerType);
        }

        /// <summary>
        /// Looks the sender up in controlled and does nothing if it is not there. Otherwise it
        /// forwards the event name and args to the pool for that instance.
        /// </summary>
        public static void SendEvent(string eventstring, EventArgs e, object sender)
        {
            if (!controlled.ContainsKey(sender))
                return;
            InstanceId id = controlled[sender];
            StateChartPool.SendEvent(eventstring, e, id);
        }

        /// <summary>
        /// Stops the instance and removes it from the pool. It then drops the controlled entry,
        /// keyed by the object read from the id global, before clearing that global; clearing first
        /// would lose the key.
        /// </summary>
        public void RemoveControlByStatechart(String id)
        {
            InstanceId instanceid = new DataInstanceId<String>(id);
            StateChartPool.Stop(instanceid);
            StateChartPool.RemoveInstance(instanceid);
            controlled.Remove(this[id]);
            this[id] = null;
        }

        #region IDataBinding
        /// <summary>
        /// 从xml读取DataBinding状态
        /// </summary>
        /// <param name="databinding"></param>
        public void FromXml(XmlNode databinding)
        {
            // Always starts with a fresh, empty "_globals" table, even when the node is null, so
            // earlier contents never survive a load.
            _luaVM.NewTable("_globals");

            if (databinding != null)
            {
                LuaTable lt = _luaVM.GetTable("_globals");

                XmlNode globalsOriginal = databinding.SelectSingleNode("_globals");
                TableFromXml("_globals", lt, globalsOriginal);
            }
        }

        private void TableFromXml(string path, LuaTable lt, XmlNode tableNode)
        {
            if (tableNode != null)
            {
                for (XmlNode node = tableNode.FirstChild; node != null;
                    node = node.NextSibling)
                {
                    if (node.Attributes["I"] != null && node.Attributes["V"] != null)
                    {
                        string I = node.Attributes["I"].Value;
                        string V = node.Attributes["V"].Value;

                        object key = node.Name;

                        if (I == "N")
                        {
                            // A numeric key drops its first character and truncates the rest, so
                            // "n3" becomes key 3, matching the "n" prefix TableToXml writes.
                            key = (int)float.Parse(node.Name.Substring(1));
                        }

                        if (V == "T")
                        {
                            string tpath = path + "." + key;
                            if (key is int || key is float || key is double)
                            {
                                tpath = path + "[" + key.ToString() + "]";
                            }
                            // Each nested table is made through the global "_temp", which is
                            // overwritten every time and ends up holding the last table created.
                            _luaVM.NewTable("_temp");
                            LuaTable tmp = _luaVM["_temp"] as LuaTable;
                            TableFromXml(tpath, tmp, node);
                            lt[key] = tmp;
                        }
                        else if (V == "N")
                        {
                            long integer;
                            // Whole numbers load as long and others as double; "42" becomes 42L
                            // and "2.5" becomes 2.5.
                            lt[key] = long.TryParse(node.FirstChild.Value, out integer) ? (object)integer : double.Parse(node.FirstChild.Value);
                        }
                        else if (V == "B")
                        {
                            // bool.Parse accepts the "True" and "False" text that ToXml writes.
                            lt[key] = bool.Parse(node.FirstChild.Value);
                        }
                        else if (V == "S")
                        {
                            // An element with no text loads as an empty string.
                            if (node.FirstChild == null || node.FirstChild.Value == null)
                                lt[key] = "";
                            else
                                lt[key] = node.FirstChild.Value;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 将DataBinding的状态写入XML
        /// </summary>
        /// <param name="databinding"></param>
        public void ToXml(XmlElement databinding)
        {
            // Reads the table that FromXml created.
            LuaTable lt = _luaVM.GetTable("_globals");

            XmlElement globalsXmlElement =
                databinding.SelectSingleNode("_globals") as XmlElement;
            if (globalsXmlElement == null)
            {
                globalsXmlElement = databinding.OwnerDocument.CreateElement("_globals");
                databinding.AppendChild(globalsXmlElement);
            }
            else
            {
                globalsXmlElement.RemoveAll();
            }

            globalsXmlElement.SetAttribute("I", "S");
            globalsXmlElement.SetAttribute("V", "T");

            TableToXml(lt, globalsXmlElement);
        }
        /// <summary>
        /// 将Lua表写入XML
        /// </summary>
        /// <param name="lt"></param>
        /// <param name="tableNode"></param>
        private void TableToXml(LuaTable lt, XmlElement tableNode)
        {
            // Writes one element per key, which can be reloaded by TableFromXml.
            foreach (object key in lt.Keys)
            {
                object value = lt[key];

                string nodeName = "";

                if (key is int || key is long || key is float || key is double)
                {
                    // Numeric keys are prefixed so they form valid element names; key 3 becomes
                    // "n3".
                    nodeName = "n" + key.ToString();
                }
                else if (key is string)
                {
                    // String keys become element names directly, so they must be valid XML names.
                    nodeName = key as string;
                }

                XmlElement itemNode = tableNode.OwnerDocument.CreateElement(nodeName);

                if (key is int || key is long || key is float || key is double)
                {
                    itemNode.SetAttribute("I", "N");
                }
                else if (key is string)
                {
                    itemNode.SetAttribute("I", "S");
                }

                if (value is LuaTable)
                {
                    itemNode.SetAttribute("V", "T");
                    TableToXml(value as LuaTable, itemNode);
                }
                else
                {
                    // Values that are not numbers, strings or bools get no V attribute, so
                    // TableFromXml skips them on load.
                    if (value is int || value is long || value is float || value is double)
                    {
                        itemNode.SetAttribute("V", "N");
                    }
                    else if (value is string)
                    {
                        itemNode.SetAttribute("V", "S");
                    }
                    else if (value is bool)
                    {
                        itemNode.SetAttribute("V", "B");
                    }
                    // The value is written through ToString; bools give "True" or "False", which
                    // bool.Parse reads back.
                    XmlText valueText = itemNode.OwnerDocument.CreateTextNode(value.ToString());

                    itemNode.AppendChild(valueText);
                }

                tableNode.AppendChild(itemNode);
            }
        }

        /// <summary>
        ///  设置工程，适用于具有工程概念的脚本引擎
        /// </summary>
        /// <param name="basePath"></param>
        /// <param name="projectName"></param>
        public void SetProject(string basePath, string projectName)
        {
        }

        private void _PushGlobals(params string[] globals)
        {
            // Stores the current value of each named global in a new frame on the stack.
            Dictionary<string, object> _globals = new Dictionary<string,object>();
            foreach (string global in globals)
            {
                _globals.Add(global, this[global]);
            }
            _globalsStack.Push(_globals);
        }

        private void _PopGlobals()
        {
            // Writes every saved value back into the VM; with an empty stack it does nothing.
            if (_globalsStack.Count > 0)
            {
                Dictionary<string, object> _globals = _globalsStack.Pop();
                foreach (KeyValuePair<string, object> pair in _globals)
                {
                    this[pair.Key] = pair.Value;
                }
            }
        }

        /// <summary>
        /// 设置全局状态属性
        /// </summary>
        /// <param name="properties"></param>
        public void SetStateProperties(StateProperties properties)
        {
            // Passes the properties straight to the exported functions object.
            _exportedFunctions.SetStateProperties(properties);
        }

        /// <summary>
        /// 取消全局状态属性
        /// </summary>
        public void RemoveStateProperties()
        {
            _exportedFunctions.RemoveStateProperties();
        }

        #endregion

        #region error
        /// <summary>
        /// 注册错误事件
        /// </summary>
        /// <param name="handler"></param>
        public void RegisterBindingErrorEvent(DataBindingErrorHandler handler)
        {
            // Adds the handler to the list invoked for every binding error.
            _handlers += handler;
        }

        private void RaiseBiningError(string instanceId, string script,
            Exception exception)
        {
            // Passes the instance label, the failing script text and the exception to every
            // registered handler.
            _handlers.Invoke(this, new DataBindingErrorEventArgs(
                instanceId, script, exception));
        }

        #endregion error

        /// <summary>
        /// Thrown when a script, condition or action has no owner id; the same method catches it
        /// and reports it.
        /// </summary>
        public class OwnerIdMissingException : Exception
        {
            public OwnerIdMissingException()
                : base("the owner id must have a value.")
            {
            }
        }
    }

    
}
