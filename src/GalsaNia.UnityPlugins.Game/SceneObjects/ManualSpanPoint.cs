/*
 * Spawn point with a fixed position and rotation, given directly or parsed from space-separated
 * text such as an XML element's position and rotation attributes; it never has a target.
 */
using System;
using System.Globalization;
using System.Xml;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.SceneObjects
{
    public class ManualSpanPoint: ISpawnPoint
    {
        private Vector3 _position;
        private Quaternion _rotation;

        public ManualSpanPoint(Vector3 position, Quaternion rotation){
            _position = position;
            _rotation = rotation;
        }

        public ManualSpanPoint(XmlElement positionNode) {
            Parse(positionNode.GetAttribute("position"), positionNode.GetAttribute("rotation"));
        }

        public ManualSpanPoint(string position, string rotation) {
            Parse(position, rotation);
        }

        /// <summary>
        /// Numbers use the invariant culture, so "1.5 0 -2" always reads as (1.5, 0, -2); fewer
        /// parts than expected throw IndexOutOfRangeException and non-numeric parts throw
        /// FormatException, while extra parts are ignored.
        /// </summary>
        protected void Parse(string position, string rotation) {

            // format is always: "x y z"
            var pos = position.Split(' ');
            _position = new Vector3();
            _position.x = float.Parse(pos[0], CultureInfo.InvariantCulture);
            _position.y = float.Parse(pos[1], CultureInfo.InvariantCulture);
            _position.z = float.Parse(pos[2], CultureInfo.InvariantCulture);

            // format is always: "x y z w"
            var rot = rotation.Split(' ');
            // The four values are stored as given, without normalising the quaternion.
            _rotation = new Quaternion();
            _rotation.x = float.Parse(rot[0], CultureInfo.InvariantCulture);
            _rotation.y = float.Parse(rot[1], CultureInfo.InvariantCulture);
            _rotation.z = float.Parse(rot[2], CultureInfo.InvariantCulture);
            _rotation.w = float.Parse(rot[3], CultureInfo.InvariantCulture);
        }

        public Vector3 Position
        {
            get { return _position; }
        }


        public Quaternion Rotation
        {
            get { return _rotation; }
        }

        public Vector3? Target
        {
            get { return null; }
        }

    }
}
