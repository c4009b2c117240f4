/*
 * Describes one function by its name, doc text and lists of argument names and types. The lists
 * are stored by reference, not copied, so later changes made by the caller show through here.
 */
using System;
using System.Collections;

namespace GalsaNia.StateChart.Engine.LuaDataBinding
{
    /// <summary>
    /// 注册到LuaVM的函数说明
    /// </summary>
    public class LuaFuncDescriptor
    {
        private string _funcName;
        private string _funcDoc;
        private ArrayList _funcArgNames;
        private ArrayList _funcArgTypes;

        public LuaFuncDescriptor(string funcName, string funcDoc, ArrayList funcArgNames, ArrayList funcArgTypes)
        {
            _funcName = funcName;
            _funcDoc = funcDoc;
            _funcArgNames = funcArgNames;
            _funcArgTypes = funcArgTypes;
        }
    }
}
