/*
 * Models a scene asset. It holds script logic, a reference to a parent scene, a runtime state that
 * is fetched when first needed, and a set of named shots. Each shot has a visualisation and
 * rectangular borders that name a target shot. The constructor subscribes to game-state changes in
 * PoolManager and creates the "default" shot. RemovingFromPool undoes that subscription and drops
 * the logic. The save, backup and delete hooks pass straight on to the logic. SceneShot and
 * SceneShotBorder write themselves as "shot" and "border" elements and read back the same
 * attributes.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using GalsaNia.Game.Core.Game;
using GalsaNia.Game.Core.Util;
using System.Drawing;

using Pixelpracht.Geometry2D;
using GalsaNia.Game.Core.Assets.Pools;

namespace GalsaNia.Game.Core.Assets
{
    public class Scene : Asset
    {
	    private AssetLogic	logic;
        private AssetRef parentScene;
        private SceneState state;
        /// <summary>
        /// Shots are keyed by their Name. CurrentShot relies on an entry called "default" being
        /// present.
        /// </summary>
        private Dictionary<string, SceneShot> shots;
        private string currentShotName;        

        public override AssetLogic GetLogic() {
            return logic;
        }

        public Scene() {
            // The handler re-reads this scene's state whenever the game state changes.
            // RemovingFromPool unsubscribes with a new delegate for the same method, and delegate
            // equality makes that removal match.
            PoolManager.Instance.GameStateChanged += new EventHandler(Scene_GameStateChanged);
            parentScene = new AssetRef(PoolManager.Instance.GetPool<ScenePool>());
            logic = new AssetLogic();
            // Script edits are forwarded as AssetLogicChanged through Pool. Pool is only set once
            // AddAsset has run.
            logic.ScriptChanged += new EventHandler(logic_ScriptChanged);

            currentShotName = "default";
            shots = new Dictionary<string, SceneShot>();
            // A default shot with no visualisation exists from the start, so CurrentShot always
            // has a fallback while "default" remains.
            AddShot("default", null);
        }

        private void logic_ScriptChanged(object sender, EventArgs e) {
            Pool.FireAssetLogicChanged(this);
        }

        /// <summary>
        /// ControlledAsset is cleared while logic still exists. After this, Logic returns null,
        /// which is why Stop checks it.
        /// </summary>
        public override void RemovingFromPool() {
            this.Logic.ControlledAsset = null;
            logic = null;
            state = null;
            base.RemovingFromPool();
            PoolManager.Instance.GameStateChanged -= new EventHandler(Scene_GameStateChanged);
        }

        private void Scene_GameStateChanged(object sender, EventArgs e) {
            state = PoolManager.Instance.CurrentGameState.GetSceneState(Id);
        }

        public AssetRef ParentScene {
            get { return parentScene; }
            set { parentScene = value; }
        }
        public AssetLogic Logic {
            get { return logic;  }
        }
        /// <summary>
        /// The state is looked up by Id in PoolManager's current game state on first read and then
        /// cached until it is replaced.
        /// </summary>
        public SceneState CurrentState {
            get {
                if (state == null) {
                    state = PoolManager.Instance.CurrentGameState.GetSceneState(Id);
                }
                return state;
            }
            set { state = value; }
        }

        public Dictionary<string, SceneShot> Shots {
            get { return shots; }
            set { shots = value; }
        }

        /// <summary>
        /// The name is not checked against Shots. An unknown name makes CurrentShot fall back to
        /// "default". AssetChanged fires only while the scene is in a pool.
        /// </summary>
        public string CurrentShotName {
            get { return currentShotName; }
            set { 
                currentShotName = value;
                if (Pool != null) {
                    Pool.FireAssetChanged(this);
                }
            }
        }

        public SceneShot CurrentShot {
            get {
                // For example, with CurrentShotName "night" and no "night" entry, the "default"
                // shot is returned. If "default" is also gone, the indexer throws
                // KeyNotFoundException.
                if (shots.ContainsKey(currentShotName)) {
                    return shots[currentShotName];
                } else {
                    return shots["default"];
                }
            }
        }

        public void AddShot(string name, Visualisation vis) {
            // For an existing name, only the visualisation is replaced and the shot's borders are
            // kept.
            if (Shots.ContainsKey(name)) {
                Shots[name].Visualisation = vis;
                return;
            }

            SceneShot newShot = new SceneShot();
            newShot.Name = name;
            newShot.Visualisation = vis;
            Shots.Add(name, newShot);
        }

        public void AddShot(SceneShot shot) {
            // Unlike the name-based overload, this replaces the whole shot object, borders
            // included.
            if (shots.ContainsKey(shot.Name)) {
                shots[shot.Name] = shot;
            } else {
                shots.Add(shot.Name, shot);
            }
        }

        public override void OnSave(AbstractAssetLoader loader) {
            Logic.OnSave(loader);
        }

        public override void OnSaveBackup(AbstractAssetLoader loader) {
            Logic.OnSaveBackup(loader);
        }

        public override void OnDeleteAssetFiles(AbstractAssetLoader loader) {
            Logic.OnDeleteAssetFiles(loader);
        }

        public void Start(GameContext gameContext) {
            // State comes from the passed context rather than from PoolManager, and it is set
            // before the logic starts.
            CurrentState = gameContext.GameState.GetSceneState(Id);
            Logic.Start(gameContext);
        }

        public void Stop() {
            if (Logic != null)
                Logic.Stop();

            // After stopping, the state goes back to the one held by PoolManager's current game
            // state.
            this.state = PoolManager.Instance.CurrentGameState.GetSceneState(Id);
        }

        /// <summary>
        /// Items and characters count as used when the current state holds an object or puppet
        /// bound to their id. A location counts when any item or puppet has that LocationId. Every
        /// other case, and every miss, falls through to the logic's own check.
        /// </summary>
        public override bool UsesAsset(Asset a) {
            if (a is ItemAsset) {
                if (CurrentState.GetSceneObjectByItemId(a.Id, false) != null) {
                    return true;
                }
            } else if (a is Character) {
                if (CurrentState.GetPuppetByItemId(a.Id, false) != null) {
                    return true;
                }
            } else if (a is Location) {
                foreach (SceneObject so in CurrentState.GetItems()) {
                    if (so.LocationId == a.Id) return true;
                }
                foreach (Puppet so in CurrentState.GetPuppets()) {
                    if (so.LocationId == a.Id) return true;
                }
            }
            return Logic.UsesAsset(a);
        }

        public void Reset() {
        }
    }

    public class SceneShot {
        public string Name { get; set; }
        public Visualisation Visualisation { get; set; }
        public List<SceneShotBorder> Borders { get; set; }

        public SceneShot() {
            Borders = new List<SceneShotBorder>();
        }

        /// <summary>
        /// A new border sits at (0,0) with size 50x50 and no target shot.
        /// </summary>
        public void AddBorder() {
            SceneShotBorder e = new SceneShotBorder();
            e.Position = new Vector2D(0, 0);
            e.Size = new Vector2D(50, 50);
            Borders.Add(e);
        }

        public void RemoveBorder(SceneShotBorder border) {
            Borders.Remove(border);
        }

        /// <summary>
        /// The visualisation is built by the factory from this same node. Borders are appended to
        /// the existing list, not put in its place.
        /// </summary>
        public void FromXml(XmlElement node, VisualisationFactory visFactory) {
            Name = node.GetAttribute("name");

            Visualisation = visFactory(node);

            foreach (XmlElement bnode in node.SelectNodes("border")) {
                SceneShotBorder border = new SceneShotBorder();
                border.FromXml(bnode);
                Borders.Add(border);
            }
        }

        public void ToXml(XmlElement node, VisualisationSerializer visSerializer) {
            XmlElement shotnode = node.OwnerDocument.CreateElement("shot");
            shotnode.SetAttribute("name", Name);

            visSerializer(Visualisation, shotnode);

            foreach (SceneShotBorder border in Borders) {
                border.ToXml(shotnode);
            }

            node.AppendChild(shotnode);
        }

        public override string ToString() {
            return Name;
        }
    }

    public class SceneShotBorder {
        public String TargetShot { get; set; }
        public Vector2D Position { get; set; }
        public Vector2D Size { get; set; }

        public void FromXml(XmlElement node) {
            TargetShot = node.GetAttribute("target");

            // GetAttribute returns an empty string for a missing attribute, so int.Parse throws
            // FormatException when any of the four values is absent.
            int posX = int.Parse(node.GetAttribute("posX"));
            int posY = int.Parse(node.GetAttribute("posY"));
            Position = new Vector2D(posX, posY);

            int width = int.Parse(node.GetAttribute("width"));
            int height = int.Parse(node.GetAttribute("height"));
            Size = new Vector2D(width, height);
        }

        public void ToXml(XmlElement node) {
            XmlElement bnode = node.OwnerDocument.CreateElement("border");
            bnode.SetAttribute("target", TargetShot);
            bnode.SetAttribute("posX", "" + Position.X);
            bnode.SetAttribute("posY", "" + Position.Y);
            // Width and height are taken from Size.X and Size.Y, which matches how FromXml builds
            // Size.
            bnode.SetAttribute("width", "" + Size.X);
            bnode.SetAttribute("height", "" + Size.Y);

            node.AppendChild(bnode);
        }
    }
}
