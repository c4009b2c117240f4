/*
 * keeps the listeners of one asset logic in a list and mirrors each add and remove into the pool
 * manager's registry of asset property listeners. ListenersChanged is raised after every change.
 * FromXml builds one listener per "listener" child element, owned by the given logic, and passes
 * it through Add, so loaded listeners are registered with the pool manager as well. ToXml writes
 * one "listener" child per listener, in list order.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace GalsaNia.Game.Core.Assets
{
    public class AssetLogicListenersCollection
    {
        #region events

        /// <summary>
        /// raised after each Add or Remove, including once for every listener added while loading
        /// from xml.
        /// </summary>
        public event EventHandler ListenersChanged;

        private void RaiseListenersChanged()
        {
            if (ListenersChanged != null)
                ListenersChanged(this, new EventArgs());
        }

        #endregion events
        #region constructor

        public AssetLogicListenersCollection()
        {
            listeners = new List<AssetLogicListener>();
        }

        #endregion constructor
        #region public methods

        public void Add(AssetLogicListener item)
        {
            listeners.Add(item);
            Pools.PoolManager.Instance.RegisterAssetPropertyListener(item);
            RaiseListenersChanged();
        }

        /// <summary>
        /// yields the listeners lazily in insertion order; adding or removing while a caller is
        /// still enumerating makes the underlying list enumerator throw.
        /// </summary>
        public IEnumerable<AssetLogicListener> Values
        {
            get
            {
                foreach (AssetLogicListener property in this.listeners)
                {
                    yield return property;
                }
            }
        }

        public void Remove(AssetLogicListener item)
        {
            // the pool manager is told to drop the listener and the event is raised even when the
            // item was not in the list.
            this.listeners.Remove(item);
            Pools.PoolManager.Instance.RemoveAssetPropertyListener(item);
            RaiseListenersChanged();
        }

        /// <summary>
        /// appends to the existing listeners rather than replacing them, so loading the same
        /// element twice gives duplicate entries.
        /// </summary>
        public void FromXml(XmlElement element, AssetLogic ownerLogic)
        {
            foreach (XmlElement node in element.SelectNodes("listener"))
            {
                AssetLogicListener listnr = new AssetLogicListener(ownerLogic);
                listnr.FromXml(node);
                Add(listnr);
            }
        }

        public void ToXml(XmlElement element)
        {
            foreach (AssetLogicListener listener in listeners)
            {
                XmlElement listenerNode = element.OwnerDocument.CreateElement("listener");
                listener.ToXml(listenerNode);
                element.AppendChild(listenerNode);
            }
        }

        #endregion public methods
        #region private members

        List<AssetLogicListener> listeners;

        #endregion private members
    }
}
