/*
 * Describes a package by name and doc text and collects descriptors of its functions in the order
 * they are added.
 */
using System;
using System.Collections.Generic;

namespace GalsaNia.StateChart.Engine.LuaDataBinding
{
    /// <summary>
    /// 包装类说明, 包含其下注册的函数
    /// </summary>
    public class LuaPackageDescriptor
    {
        private string _packageName;
        private string _packageDoc;
        /// <summary>
        /// The list is created with the field, so AddFunc works right after construction.
        /// Duplicates are not checked and are kept.
        /// </summary>
        private List<LuaFuncDescriptor> _funcs = new List<LuaFuncDescriptor>();

        public LuaPackageDescriptor(string packageName, string packageDoc)
        {
            _packageName = packageName;
            _packageDoc = packageDoc;
        }

        public void AddFunc(LuaFuncDescriptor func)
        {
            _funcs.Add(func);
        }
    }
}
