/*
 * Keeps a process-wide registry from instance ids to interpreters, plus shared settings used when
 * building state charts: a default data binding and a binding factory. The Create methods build a
 * StateChartTemplate and run an SCXML or XMI importer on it; all except the string overload first
 * construct a StateChartInterpreter with the current default data model and the template. The Save
 * methods export through SCXMLImporter. AddInstance registers a template's interpreter under an
 * id, and the start, stop, event and query calls then forward to that interpreter while holding a
 * lock on the dictionary.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml;
using System.IO;

namespace GalsaNia.StateChart.Engine
{
	/// <summary>
	/// Holds the instance id, script text and exception of a data binding error, all filled by the
	/// constructor.
	/// </summary>
	public class DataBindingErrorEventArgs
	{
		public string InstanceId{ get; set; }

		public string Script { get; set; }

		public Exception Exception { get; set; }

		public DataBindingErrorEventArgs(string instanceId, string script, Exception exception)
		{
			InstanceId = instanceId;
			Script = script;
			Exception = exception;
		}
	}

	/// <summary>
	/// 状态机的缓存池，管理器状态机的实例
	/// </summary>
	public class StateChartPool
	{
		#region Data
		//状态机实例和解释器的对应关系
		static Dictionary<InstanceId, StateChartInterpreter> statechartinstances = new Dictionary<InstanceId, StateChartInterpreter>();
		/// <summary>
		/// Passed as an argument when each interpreter is constructed, so reassigning it later does
		/// not change what earlier interpreters received.
		/// </summary>
		static IDataBinding defaultDataModel = null;
		#endregion

		#region Accessors

		/// <summary>
		/// 设置默认的DataModel，新创建的状态机，如果没有设定的情况下，会创建一个新的DataModel,好处是一个项目可以共享一些变量和脚本
		/// </summary>
		/// <param name="dm"></param>
		public static void SetDefaultDataModel(IDataBinding dm)
		{
			defaultDataModel = dm;
		}

		/// <summary>
		/// 重置默认的DataModel，每次创建状态机时，都会新创建一个
		/// </summary>
		public static void ResetDefaultDataModel()
		{
			defaultDataModel = null;
		}

		public static IDataBinding GetDefaultDataModel()
		{
			return defaultDataModel;
		}

		/// <summary>
		/// Passed to every import and export call in this class; it stays null until it is
		/// assigned.
		/// </summary>
		public static IDataBindingFactory DataBindingFactory { get; set; }

		#endregion

		#region Create StateChart

		/// <summary>
		/// 从XML文件创建一个状态机
		/// </summary>
		/// <param name="filename"></param>
		/// <returns></returns>
		public static StateChartTemplate CreateStateChartFromFile(string filename)
		{
			StateChartTemplate sc = new StateChartTemplate();
			sc.Filename = filename;
			new StateChartInterpreter(defaultDataModel, sc);
			IStateChartImporter importor = null;
			// The importer is chosen by suffix: "a.xml" uses SCXMLImporter and "a.xmi" uses
			// XMIImporter. The single-argument EndsWith compares using the current culture and is
			// case-sensitive.
			if (filename.EndsWith(".xml"))
			{
				importor = new SCXMLImporter();
			}
			else if (filename.EndsWith(".xmi"))
			{
				importor = new XMIImporter();
			}

			importor.ImportStateChart(filename, sc, DataBindingFactory);

			return sc;
		}

		/// <summary>
		/// 从XML字符串创建一个状态机
		/// </summary>
		/// <param name="id"></param>
		/// <param name="xml"></param>
		/// <returns></returns>
		public static StateChartTemplate CreateStateChartFromString(string id, string xml)
		{
			// Unlike the other Create methods, no interpreter is constructed here and Filename is
			// left unset; the id goes straight to the importer.
			StateChartTemplate sc = new StateChartTemplate();
			SCXMLImporter importor = new SCXMLImporter();
			importor.ImportStateChartFromString(id, xml, sc, DataBindingFactory);

			return sc;
		}

		/// <summary>
		/// 从XML Docment 创建一个状态机
		/// </summary>
		/// <param name="id"></param>
		/// <param name="doc"></param>
		/// <returns></returns>
		public static StateChartTemplate CreateStateChartFromDoc(string id, XmlDocument doc, string projectPath = null)
		{
			StateChartTemplate sc = new StateChartTemplate();

            // For example, project path "proj" with id "intro" gives "proj/statecharts/intro.xml",
            // using the platform's path separator. Without a project path, Filename stays unset.
            if (!string.IsNullOrEmpty(projectPath))
            {
                string filename = Path.Combine(projectPath, "statecharts");
                filename = Path.Combine(filename, id + ".xml");
                sc.Filename = filename;
            }

			new StateChartInterpreter(defaultDataModel, sc);
			SCXMLImporter importor = new SCXMLImporter();
			importor.ImportStateChartFromDoc(id, doc, sc, DataBindingFactory);

			return sc;
		}

		public static void CreatePoolFromDoc(XmlDocument doc)
		{
			if (doc == null)
				return;

			// Reads the layout that PoolToDoc writes: scxml elements under a root "statecharts"
			// element.
			XmlNodeList l = doc.SelectNodes("statecharts/scxml");
			foreach (XmlElement scElement in l)
			{
				string id = scElement.GetAttribute("id");
				// The id attribute becomes a string-valued key. Because AddInstance uses
				// Dictionary.Add, a repeated id throws ArgumentException, and the state charts
				// registered before it stay in the pool.
				DataInstanceId<string> instanceId = new DataInstanceId<string>(id);
				StateChartTemplate t = new StateChartTemplate();
				new StateChartInterpreter(defaultDataModel, t);
				SCXMLImporter importor = new SCXMLImporter();
				importor.ImportStateChartFromNode(id, scElement, t, DataBindingFactory);
				AddInstance(instanceId, t);
			}
		}

		public static void SaveStateChartToFile(StateChartTemplate sc)
		{
			SCXMLImporter importor = new SCXMLImporter();
			importor.ExportStateChart(sc.Filename, sc, DataBindingFactory);
		}

		public static void SaveStateChartToFile(string filename, StateChartTemplate sc)
		{
			// Storing the path first means a later call to the one-argument overload saves to the
			// same file.
			sc.Filename = filename;
			SCXMLImporter importor = new SCXMLImporter();
			importor.ExportStateChart(filename, sc, DataBindingFactory);
		}

		/// <summary>
		/// 将状态机保存为XML Document
		/// </summary>
		/// <param name="sc"></param>
		/// <returns></returns>
		public static XmlDocument SaveStatechartToDoc(StateChartTemplate sc)
		{
			XmlDocument doc;
			SCXMLImporter importor = new SCXMLImporter();
			importor.ExportStataChartToXml(out doc, sc, DataBindingFactory);
			return doc;
		}

		/// <summary>
		/// 将整个池子里的状态机保存为XML Document
		/// </summary>
		/// <returns></returns>
		public static XmlDocument PoolToDoc()
		{
			XmlDocument doc = new XmlDocument();
			XmlElement root = doc.CreateElement("statecharts");
			doc.AppendChild(root);
			SCXMLImporter importor = new SCXMLImporter();
			// Writes one scxml element per registered instance, in dictionary enumeration order.
			// The id comes from the key's ToString, which for DataInstanceId<string> is the
			// original string, so CreatePoolFromDoc can read the document back.
			foreach (KeyValuePair<InstanceId, StateChartInterpreter> kvp in statechartinstances)
			{
				XmlElement node = doc.CreateElement("scxml");
				node.SetAttribute("id", kvp.Key.ToString());
				importor.StateChartToXml(node, kvp.Value.StateChartTemplate);
				root.AppendChild(node);
			}
			return doc;
		}

		/// <summary>
		/// 创建一个空的状态机
		/// </summary>
		/// <returns></returns>
		public static StateChartTemplate CreateEmpty()
		{
			StateChartTemplate sc = new StateChartTemplate();
			new StateChartInterpreter(defaultDataModel, sc);
			return sc;
		}
		#endregion

		#region Create StateChart Instance
		/// <summary>
		/// 获得状态机池子中状态机的数量
		/// </summary>
		/// <returns></returns>
		public static int GetNumInstances()
		{
			return statechartinstances.Count;
		}

		/// <summary>
		/// 开始运行一个状态机
		/// </summary>
		/// <param name="instancename"></param>
		public static void StartInstance(InstanceId instancename)
		{
            lock (statechartinstances)
            {
                // The indexer throws KeyNotFoundException for an unregistered id. The lock is held
                // for the whole interpreter call, so pool operations that lock the dictionary run
                // one at a time.
                statechartinstances[instancename].StartInstance(instancename);
            }
		}

		/// <summary>
		/// 从一个指定状态开始运行一个状态机实例，用于重载游戏
		/// </summary>
		/// <param name="instancename"></param>
		/// <param name="targetIds"></param>
		/// <param name="histories"></param>
		public static void StartInstance(InstanceId instancename, List<string> targetIds, Dictionary<string, List<string>> histories)
		{
            lock (statechartinstances)
            {
                // Used when reloading: the interpreter receives the target state ids and the saved
                // histories, keyed by string, to resume from.
                statechartinstances[instancename].StartInstance(instancename, targetIds, histories);
            }
		}

		/// <summary>
		/// 从指定状态开始运行一个状态机实例，用于重载游戏
		/// </summary>
		/// <param name="instancename"></param>
		/// <param name="targets"></param>
		/// <param name="histories"></param>
		public static void StartInstance(InstanceId instancename, List<BasicState> targets, Dictionary<string, List<string>> histories)
		{
            lock (statechartinstances)
            {
                statechartinstances[instancename].StartInstance(instancename, targets, histories);
            }
		}

		/// <summary>
		/// 停止一个状态机实例
		/// </summary>
		/// <param name="instancename"></param>
		public static void Stop(InstanceId instancename)
		{
            lock (statechartinstances)
            {
                statechartinstances[instancename].Stop();
            }
		}

		/// <summary>
		/// 向状态机池中添加一个状态机实例
		/// </summary>
		/// <param name="instance"></param>
		/// <param name="sc"></param>
		public static void AddInstance(InstanceId instance, StateChartTemplate sc)
		{
            lock (statechartinstances)
            {
                // Throws ArgumentException if the id is already registered. The value stored is
                // whatever sc.Interpreter holds at this moment.
                statechartinstances.Add(instance, sc.Interpreter);
            }
		}

		/// <summary>
		/// 从状态机池中移除一个状态机实例
		/// </summary>
		/// <param name="instance"></param>
		public static void RemoveInstance(InstanceId instance)
		{
			// A null id, or an id that is not registered, is a no-op here, whereas Start, Stop and
			// SendEvent throw for an unknown id. Removal does not call Stop on the interpreter.
			if (instance == null)
				return;
			
            lock (statechartinstances)
            {
                if (statechartinstances.ContainsKey(instance))
                    statechartinstances.Remove(instance);
            }
		}

		/// <summary>
		/// 获取状态机中所有实例
		/// </summary>
		/// <returns></returns>
		public static InstanceId[] GetInstances()
		{
			InstanceId[] insts;
            lock (statechartinstances)
            {
                // The keys are copied while the lock is held, so callers can iterate the array
                // after the lock is released even if the pool changes.
                insts = new InstanceId[statechartinstances.Keys.Count];
                statechartinstances.Keys.CopyTo(insts, 0);
            }

			return insts;
		}

		/// <summary>
		/// 获取状态机实例关联的状态机模板
		/// </summary>
		/// <param name="instance"></param>
		/// <returns></returns>
		public static StateChartTemplate GetTemplateByInstanceId(InstanceId instance)
		{
            lock (statechartinstances)
            {
                // Returns null for an unknown id instead of throwing; a null id still throws
                // ArgumentNullException from ContainsKey.
                if (statechartinstances.ContainsKey(instance))
                    return statechartinstances[instance].StateChartTemplate;
                else
                    return null;
            }
		}

		#region Send Event
		public static void SendEvent(string eventstring, object _eventdata, InstanceId instance)
		{
            lock (statechartinstances)
            {
                // The event string and data go to the interpreter unchanged; an unregistered
                // instance throws KeyNotFoundException.
                statechartinstances[instance].SendEvent(eventstring, _eventdata);
            }
		}
		#endregion

		/// <summary>
		/// 根据状态名字查询状态机实例是否进入到该状态
		/// </summary>
		/// <param name="statename"></param>
		/// <param name="instance"></param>
		/// <returns></returns>
		public static bool IsInState(string statename, InstanceId instance)
		{
            lock (statechartinstances)
            {
                return statechartinstances[instance].IsInState(statename);
            }
		}

		/// <summary>
		/// 根据状态机实例ID获取解释器
		/// </summary>
		/// <param name="instance"></param>
		/// <returns></returns>
		public static StateChartInterpreter GetInterpreterByInstanceId(InstanceId instance)
		{
            lock (statechartinstances)
            {
                if (statechartinstances.ContainsKey(instance))
                    return statechartinstances[instance];
                else
                    return null;
            }
		}

		/// <summary>
		/// 根据状态机实例模板获取解释器
		/// </summary>
		/// <param name="sc"></param>
		/// <returns></returns>
		public static StateChartInterpreter GetInterpreterByStateChartTemplate(StateChartTemplate sc)
		{
			// Does not look at the pool, so it also works for templates that were never
			// registered.
			return sc.Interpreter;
        }

		public static bool HasInstance(InstanceId instanceId)
		{
            lock (statechartinstances)
            {
                // Checking for null first returns false instead of letting ContainsKey throw
                // ArgumentNullException.
                if (instanceId == null)
                    return false;

                return statechartinstances.ContainsKey(instanceId);
            }
		}
		#endregion
	}
}
