using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace GalsaNia.Game.Core.Assets
{
    /// <summary>
    /// Binds an asset to a statechart instance in StateChartPool, along with its parameters,
    /// properties and listeners. It keeps the active states in the game state.
    /// </summary>
    public class AssetLogic
    {
        private GalsaNia.StateChart.Engine.StateChartTemplate template = null;
        private GalsaNia.StateChart.Engine.StateChartInterpreter interpreter = null;
        private Asset controlledObject = null;
        private GalsaNia.StateChart.Engine.InstanceId instanceId = null;

        private string statechartId = null;
        private bool isTemplate = false;

        /// <summary>
        /// Available parameters for this object, e.g. asset references.
        ///  The statechart can interact with them to visit other objects.
        /// </summary>
        private AssetLogicParametersCollection parameters;

        public AssetLogicParametersCollection Parameters
        {
            get { return parameters; }
        }

        /// <summary>
        /// What properties does the object have? which ones can be changed
        ///  from inside the statechart?
        /// </summary>
        private AssetLogicPropertiesCollection properties;

        public AssetLogicPropertiesCollection Properties
        {
            get { return properties; }
        }

        public GalsaNia.Game.Core.Util.EventUtil<AssetPropertyChangedEventHandler> AssetPropertyChanged = new GalsaNia.Game.Core.Util.EventUtil<AssetPropertyChangedEventHandler>();

        private AssetLogicListenersCollection listeners;

        public AssetLogicListenersCollection Listeners
        {
            get { return listeners; }
        }

        #region IO functions

        public string StatechartId
        {
            set { statechartId = value; }
        }

        public bool IsTemplate
        {
            set { isTemplate = value; }
        }

        /// <summary>
        /// If the pool already holds an instance for this id, its template and interpreter are
        /// reused and the document is not loaded again.
        /// </summary>
        public void LoadStatchart(AbstractAssetLoader loader)
        {
            if (!GalsaNia.StateChart.Engine.StateChartPool.HasInstance(instanceId))
            {
                XmlDocument doc = ResolveStatechartDoc(loader);
                // Without a document, template and interpreter stay null, and Start, Send and
                // InState do nothing.
                if (doc != null)
                {
                    // if we don't have an id yet, take assets' id. Since all IDs are globally different, this should be fine.
                    if (statechartId == null)
                    {
                        statechartId = controlledObject.Id;
                    }
                    // try loading it
                    template = GalsaNia.StateChart.Engine.StateChartPool.CreateStateChartFromDoc(statechartId, doc, loader.GetFilePath());
                    interpreter = GalsaNia.StateChart.Engine.StateChartPool.GetInterpreterByStateChartTemplate(template);

                    // The instance is registered only when an asset is set, because instanceId
                    // comes from ControlledAsset.
                    if (instanceId != null)
                    {
                       GalsaNia.StateChart.Engine.StateChartPool.AddInstance(instanceId, template);
                    }
                }
            }
            else
            {
                // In this branch statechartId is always overwritten with the asset id, even for a
                // template.
                statechartId = ControlledAsset.Id;
                template = GalsaNia.StateChart.Engine.StateChartPool.GetTemplateByInstanceId(instanceId);
                interpreter = GalsaNia.StateChart.Engine.StateChartPool.GetInterpreterByInstanceId(instanceId);
            }
        }

        /// <summary>
        /// Resolves the location of the statechart of the controlled asset (assets, template or other paths).
        /// </summary>
        /// <param name="loader">The loader.</param>
        /// <returns></returns>
        private XmlDocument ResolveStatechartDoc(AbstractAssetLoader loader)
        {
            if (isTemplate)
            {
                // Template statecharts are keyed by statechartId. Asset statecharts are keyed by
                // "statechart_" plus the asset id.
                return loader.GetAsset(@"templates\templatestatechart", statechartId, @"xml", null);
            }

            return loader.GetAsset("statecharts", "statechart_" + controlledObject.Id, "xml", null);
        }

        /// <summary>
        /// Saves the statechar document to the specific location (assets, templates, etc).
        /// </summary>
        /// <param name="loader">The loader.</param>
        /// <param name="doc">The document.</param>
        private void SaveStatechartDoc(AbstractAssetLoader loader, XmlDocument doc)
        {
            if (isTemplate)
            {
                loader.SaveAsset(doc, @"templates\templatestatechart", statechartId, @"xml");
            }
            else
            {
                loader.SaveAsset(doc, "statecharts", "statechart_" + controlledObject.Id, "xml");
            }
        }

        private void SaveStatechartBackupDoc(AbstractAssetLoader loader, XmlDocument doc)
        {
            if (isTemplate)
            {
                loader.SaveBackupAsset(doc, @"templates\templatestatechart", statechartId);
            }
            else
            {
                loader.SaveBackupAsset(doc, "statecharts", "statechart_" + controlledObject.Id);
            }
        }

        private void DeleteStatechart(AbstractAssetLoader loader)
        {
            if (isTemplate)
            {
                loader.DeleteAsset(@"templates\templatestatechart", statechartId, "xml");
                // The xml and usc files are both deleted.
                loader.DeleteAsset(@"templates\templatestatechart", statechartId, "usc");
            }
            else
            {
                loader.DeleteAsset("statecharts", "statechart_" + controlledObject.Id, "xml");
                loader.DeleteAsset("statecharts", "statechart_" + controlledObject.Id, "usc");
            }
        }

        /// <summary>
        /// Gets or sets the asset whose statechart we're controlling.
        /// </summary>
        /// <value>The asset.</value>
        public Asset ControlledAsset
        {
            get { return controlledObject; }
            set
            {
                if (controlledObject != value)
                {
                    // The old pool instance is removed only when both the id and a template exist.
                    // Template is then null, so the new asset's instance is not registered below
                    // until LoadStatchart runs again.
                    if (instanceId != null && template != null)
                    {
                        GalsaNia.StateChart.Engine.StateChartPool.RemoveInstance(instanceId);
                        interpreter = null;
                        template = null;
                       
                        instanceId = null;
                    }

                    controlledObject = value;

                    // did we exchange the asset? then also exchange instanceId
                    if (controlledObject != null)
                    {
                        // The asset id is the pool key for this logic's instance.
                        instanceId = new GalsaNia.StateChart.Engine.DataInstanceId<string>(controlledObject.Id);

                        // do we already have a statechart? then register new instance
                        if (template != null)
                        {
                            GalsaNia.StateChart.Engine.StateChartPool.AddInstance(instanceId, template);
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Gets the instanceId used for the StateChartPool.
        /// </summary>
        /// <value>The instance id.</value>
        public GalsaNia.StateChart.Engine.InstanceId InstanceId
        {
            get { return instanceId; }
        }

        /// <summary>
        /// Gets the state chart.
        /// </summary>
        /// <value>The state chart.</value>
        public GalsaNia.StateChart.Engine.StateChartTemplate StateChart
        {
            get { return template; }
        }

        /// <summary>
        /// Event Listeners for a change of the logic script.
        /// </summary>
        public GalsaNia.Game.Core.Util.EventUtil<EventHandler> ScriptChanged = new GalsaNia.Game.Core.Util.EventUtil<EventHandler>();
        #endregion
        public AssetLogic()
        {
            parameters = new AssetLogicParametersCollection();
            properties = new AssetLogicPropertiesCollection(this);
            listeners = new AssetLogicListenersCollection();
        }

        private Game.GameContext context;
        private Game.LogicState currentState;

        /// <summary>
        /// Initializes and starts the statechart engine, if any.
        /// </summary>
        public void Start(Game.GameContext gameContext)
        {
            // Start needs both a loaded statechart and a controlled asset; otherwise it does
            // nothing.
            if (interpreter != null && instanceId != null)
            {
                this.context = gameContext;
                this.currentState = context.GameState.GetLogicState(instanceId.ToString());
                // Every game state save snapshots the statechart. Stop unsubscribes.
                context.GameState.Saving += CurrentGameState_Saving;

                List<string> activeStateIds = currentState.GetActiveStateIds();
                Dictionary<string, List<string>> histories = currentState.GetHistories();
                Dictionary<string, string> properties = currentState.GetProperties();

                foreach (var kvp in properties)
                {
                    AssetPropertyItem property = this.properties.GetProperty(kvp.Key);
                    // Saved values are strings and are parsed back with the property's declared
                    // datatype.
                    this.properties.SetPropertyValue(kvp.Key, AssetPropertyItem.Parse(property.Datatype, kvp.Value));
                }

                // One notification with null key and value covers all restored properties, and is
                // raised only if any were restored.
                if (properties.Count > 0)
                {
                    AssetPropertyChanged.Invoke(new object[] { this, null, null });
                }

                // On Skip, the lists the handler was given are written back to the game state and
                // the start is retried. On Restart the saved states are dropped and the next pass
                // starts fresh. Any other answer except ThrowException leaves the loop without
                // starting the instance.
                bool retryStart;
                do
                {
                    retryStart = false;

                    if (activeStateIds.Count > 0)
                    {
                        try
                        {
                            // don't enter states if their local state was saved
                            GalsaNia.StateChart.Engine.StateChartPool.StartInstance(instanceId, activeStateIds, histories);
                        }
                        catch (GalsaNia.StateChart.Engine.StateUnknownException exception)
                        {
                            ExceptionHandler.StateUnknownExceptionHandling handling 
                                = ExceptionHandler.QueryStateUnknownExceptionHandling(exception, activeStateIds, histories);

                            if (handling == ExceptionHandler.StateUnknownExceptionHandling.Skip)
                            {
                                retryStart = true;
                                currentState.SetActiveStates(activeStateIds);
                                currentState.SetHistories(histories);
                            }
                            else if (handling == ExceptionHandler.StateUnknownExceptionHandling.Restart)
                            {
                                activeStateIds.Clear();
                                retryStart = true;
                            }
                            else if (handling == ExceptionHandler.StateUnknownExceptionHandling.ThrowException)
                            {
                                throw exception;
                            }
                        }
                    }
                    else
                    {
                        // With no saved states, the instance starts from its initial
                        // configuration.
                        GalsaNia.StateChart.Engine.StateChartPool.StartInstance(instanceId);
                    }
                }
                while (retryStart == true);
            }
        }

        private void CurrentGameState_Saving(object sender, EventArgs e)
        {
            SaveCurrentStateToGameState();
        }

        public void SaveCurrentStateToGameState()
        {
            if (interpreter != null && instanceId != null)
            {
                // Only states and histories are snapshotted here; properties are written to the
                // game state as they change in SetProperty.
                List<string> activeStateIds = interpreter.SnapStateIds();
                currentState.SetHistories(this.interpreter.SnapHistoryIds());
                currentState.SetActiveStates(activeStateIds);
            }
        }

        /// <summary>
        /// Deallocates the statechart.
        /// </summary>
        public void Stop()
        {
            if (interpreter != null && instanceId != null)
            {
                if (this.context != null)
                {
                    // The handler is unsubscribed before context is dropped, so later saves no
                    // longer reach this logic.
                    this.context.GameState.Saving -= CurrentGameState_Saving;
                }
                this.context = null;
                this.currentState = null;

                GalsaNia.StateChart.Engine.StateChartPool.Stop(instanceId);
            }

            ClearInteractionList();
            properties.Reset();

            // A null key and value mean that all properties may have changed.
            AssetPropertyChanged.Invoke(new object[] { this, null, null });
        }

        /// <summary>
        /// Sends an event to the statechart.
        /// </summary>
        /// <param name="eventstring">The eventstring.</param>
        /// <param name="data">The data.</param>
        public void Send(string eventstring, object data)
        {
            if (interpreter != null && instanceId != null)
            {
                interpreter.SendEvent(eventstring, data);
            }
        }

        public void ResetHistory()
        {
            interpreter.ResetHistory();
        }

        /// <summary>
        /// Resolves a parameter as AssetRef.
        /// </summary>
        /// <param name="key">The parameter key.</param>
        /// <returns></returns>
        public AssetRef ResolveParameterToAssetRef(string key)
        {
            // A value that is not an AssetRef gives null.
            object res = parameters[key];
            if (res is AssetRef)
                return (res as AssetRef);
            else
                return null;
        }

        /// <summary>
        /// Resolves the parameter and returns its contained ID.
        /// </summary>
        /// <param name="key">The parameter key.</param>
        /// <returns></returns>
        public string ResolveParameter(string key)
        {
            object res = parameters[key];

            if (res is AssetRef)
                return (res as AssetRef).AssetId;
            else
                return null;
        }

        /// <summary>
        /// Resolves the parameter values of the given asset. Returns a list of parameter keys.
        /// </summary>
        /// <param name="a">The asset whose parameter value we are interested.</param>
        /// <param name="results">The results.</param>
        public void ResolveParameterValue(Asset a, List<String> results)
        {
            foreach (string key in parameters.GetKeys())
            {
                if (parameters[key].ReferencedAsset == a)
                {
                    results.Add(key);
                }
            }
        }

        /// <summary>
        /// Determines if any of the logic's parameters point to the given asset.
        /// </summary>
        /// <param name="a">The asset.</param>
        /// <returns></returns>
        /// <remarks>
        ///  This can help determine that an asset isn't deletable because it
        ///  is used as parameter in other logics.
        /// </remarks>
        public Boolean UsesAsset(Asset a)
        {
            foreach (AssetRef param in parameters.Values)
            {
                if (param.ReferencedAsset == a)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Replaces the id references.
        /// </summary>
        /// <param name="oldId">The old id.</param>
        /// <param name="newId">The new id.</param>
        public void ReplaceId(string oldId, string newId)
        {
            // go thru all parameters, if they point to oldId, rewrite
            foreach (AssetRef aref in parameters.Values)
            {
                if (aref.AssetId == oldId)
                {
                    aref.AssetId = newId;
                }
            }
        }

        /// <summary>
        /// Exports the logic contributions to XML.
        /// </summary>
        /// <param name="logicnode">The XML element that can receive logic settings.</param>
        public void ToXml(XmlElement logicnode)
        {
            parameters.ToXml(logicnode);
            properties.ToXml(logicnode);
            listeners.ToXml(logicnode);
        }

        /// <summary>
        /// Imports the logic contributions from the given XML element which holds logic settings.
        /// </summary>
        /// <param name="logicnode">The logic node.</param>
        public void FromXml(XmlElement logicnode, AbstractAssetLoader loader, bool importAsGlobal)
        {
            parameters.FromXml(logicnode);
            properties.FromXml(logicnode);
            listeners.FromXml(logicnode, this);
            // The statechart is loaded after parameters, properties and listeners are read from
            // XML.
            LoadStatchart(loader);
        }

        /// <summary>
        /// Determines if the logic has a propery of the given name.
        /// </summary>
        /// <param name="key">The property name.</param>
        /// <returns></returns>
        public bool HasProperty(string key)
        {
            return !(properties.HasProperty(key) == false);
        }

        /// <summary>
        /// Gets the value of the given property. Could be null if no matching item found.
        /// </summary>
        /// <param name="key">The property name.</param>
        /// <returns></returns>
        public object GetProperty(string key)
        {
            return properties.GetPropertyValue(key);
        }

        /// <summary>
        /// Sets the value of the given property.
        /// </summary>
        /// <param name="key">The property name.</param>
        /// <param name="value">The value to asssign.</param>
        public void SetProperty(string key, object value)
        {
            // Don't change if value is the same.
            if (GetProperty(key).Equals(value))
            {
                return;
            }

            // The steps run in order: set the value, notify listeners, store its string form in
            // the game state, then tell the pool. Start later parses that string back.
            properties.SetPropertyValue(key, value);
            AssetPropertyChanged.Invoke(new object[] { this, key, value });

            if (currentState != null)
            {
                currentState.SetProperty(key, value.ToString());
            }

            Assets.Pools.PoolManager.Instance.AssetPropertyChanged(instanceId.ToString(), key, value);
        }

        /// <summary>
        /// Clears the interaction list.
        /// </summary>
        public void ClearInteractionList()
        {
            if (currentState != null)
            {
                currentState.CleatInteractionList();
            }
        }

        /// <summary>
        /// Adds the item to interaction list.
        /// </summary>
        /// <param name="item">The item.</param>
        public void AddItemToInteractionList(ItemAsset item,  string characterId)
        {
            // A null item is ignored. Before Start or after Stop, currentState is null and nothing
            // is recorded.
            if (item == null)
                return;
            
            if (currentState != null)
            {
                currentState.AddItemToInteractionList(item, null, characterId);
            }
        }

        /// <summary>
        /// Adds the item to interaction list.
        /// </summary>
        /// <param name="item">The item.</param>
        public void AddItemToInteractionList(ItemAsset item, string condition, string characterId)
        {
            if (item == null)
                return;

            if (currentState != null)
            {
                currentState.AddItemToInteractionList(item, condition, characterId);
            }
        }

        /// <summary>
        /// Removes the item from interaction list.
        /// </summary>
        /// <param name="item">The item.</param>
        public void RemoveItemFromInteractionList(ItemAsset item, string characterId)
        {
            if (item == null)
            {
                return;
            }

            if (currentState != null)
            {
                currentState.RemoveItemFromInteractionList(item, null, characterId);
            }
        }

        /// <summary>
        /// Removes the item from interaction list.
        /// </summary>
        /// <param name="item">The item.</param>
        public void RemoveItemFromInteractionList(ItemAsset item, string condition, string characterId)
        {
            if (item == null)
            {
                return;
            }

            if (currentState != null)
            {
                currentState.RemoveItemFromInteractionList(item, condition, characterId);
            }
        }

    /// <summary>
    /// Determines whether this instance can interact with the handItem.
    /// </summary>
    /// <param name="handItem">The hand item.</param>
    /// <returns>
    ///   <c>true</c> if this instance can interact with the specified hand item; otherwise, <c>false</c>.
    /// </returns>
        public bool CanInteractWith(ItemAsset handItem)
        {
            if (handItem == null)
            {
                return false;
            }

            // Before Start or after Stop, nothing can interact.
            if (currentState == null)
            {
                return false;
            }

            return currentState.CanInteractWith(handItem);
        }

        /// <summary>
        /// Called before the object is saved to disk. Gives the logic engine a chance to save additional data.
        /// </summary>
        public void OnSave(AbstractAssetLoader loader)
        {
            // The pool's current version of the template is written, and only when a statechart
            // was loaded.
            if (template != null)
            {
                // save templates
                XmlDocument doc = GalsaNia.StateChart.Engine.StateChartPool.SaveStatechartToDoc(template);
                SaveStatechartDoc(loader, doc);
            }
        }

        public void OnSaveBackup(AbstractAssetLoader loader)
        {
            if (template != null)
            {
                // save templates
                XmlDocument doc = GalsaNia.StateChart.Engine.StateChartPool.SaveStatechartToDoc(template);
                SaveStatechartBackupDoc(loader, doc);
            }
        }

        /// <summary>
        /// Called before one or its files are deleted via loader.DeleteAssetFiles. Gives the logic engine a chance to delete its own additional data.
        /// </summary>
        public void OnDeleteAssetFiles(AbstractAssetLoader loader)
        {
            // Files are deleted only when a statechart was loaded.
            if (template != null)
            {
                // delete statecharts
                DeleteStatechart(loader);
            }
        }

        /// <summary>
        /// Determines if the object is currently on the given statechart state.
        /// </summary>
        /// <param name="statename">The statename to check.</param>
        /// <returns></returns>
        public bool InState(string statename)
        {
            if (interpreter != null && instanceId != null)
            {
                return interpreter.IsInState(statename);
            }
            return false;
        }

        public void Reset()
        {
            if(currentState != null)
            {
                // The saved logic state is reset first, then the interaction list is cleared.
                currentState.Reset();
            }
            
            ClearInteractionList();
        }

        public void SetScriptChanged()
        {
            RaiseScriptChanged();
        }

        protected void RaiseScriptChanged()
        {
            ScriptChanged.Invoke(new object[] { this, EventArgs.Empty });
        }
    }
}
