/*
 * Keeps a swarm of prefab instances under this object, each driven by a private Boid that chases a
 * target point through a ZoneChase, hovers briefly on arrival, then asks this owner for a new
 * target through IBoidOwner.RequestTarget. Awake spawns the starting Count. Each Update first
 * reconciles the boid list with Count, then faces every boid along the current camera's forward
 * direction, or world forward without one, and advances it by deltaTime times Speed. Count and
 * Radius are loaded from PersistenceState and saved back when the population changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalsaNia.Game.Core.Game;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.Util;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours
{
    [AddComponentMenu( "GalsaNia/FX/Bees" )]
    public class InsectsBehaviour : MonoBehaviour, IBoidOwner, IApplicationComponentBehaviour<CameraManager>,IPersistenceBehaviour
    {
        // Behaviour Settings
        public GameObject Prefab;

        public float DeadZone = 0.2f;
        /// <summary>
        /// Compared with the integer list size: a fractional value such as 10.5 makes each
        /// VerifyPopulation call spawn an 11th boid and then destroy it again.
        /// </summary>
        public float Count = 10;
        public float Radius;

        public float Speed = 1.0f;

        // Private Data
        private CameraManager _camMgr = null;
        private List<Boid> _boids = new List<Boid>();
	    
        // persisted properties
	    private PersistenceState _state;
	    private static readonly string PERSISTENT_COUNT = "beeCount";
	    private static readonly string PERSISTENT_RADIUS = "beeRadius";

        public void Awake()
        {
            for (int i = 0; i < Count; i++)
                _boids.Add(Spawn());
        }

	    public void SetComponent(CameraManager component)
	    {
		    _camMgr = component;
	    }

        private Boid Spawn()
        {
            var go = Instantiate(Prefab) as GameObject;
            Transform t = go.transform;
            t.parent = gameObject.transform;
            t.localPosition = Vector3.zero;

            var bee = new Boid(go, DeadZone);
            return bee;
        }

        #region IBoidOwner

        /// <summary>
        /// Picks a random direction scaled to Radius around this object, then steps from currentPos
        /// toward that point by DeadZone plus 20 to 40 percent of Radius; with Radius 0.8 and
        /// DeadZone 0.2 the step is 0.36 to 0.52.
        /// </summary>
        public Vector3 RequestTarget(Vector3 currentPos)
        {
            Vector3 direction = new Vector3(UnityEngine.Random.Range(-1f,1f), UnityEngine.Random.Range(-1f,1f), UnityEngine.Random.Range(-1f,1f));
            direction.Normalize();
            direction *= Radius;
            Vector3 target = transform.position + direction - currentPos;
            float offset = DeadZone + UnityEngine.Random.Range(0.2f*Radius, 0.4f*Radius);
            return currentPos + target.normalized*offset;
        }

        #endregion

		public void Update()
        {
            VerifyPopulation();
            var alignment = Vector3.forward;
            if (_camMgr != null && _camMgr.CurrentCamera != null)
            {
                alignment = _camMgr.CurrentCamera.Camera.transform.rotation * Vector3.forward;
            }
            float timedelta = UnityEngine.Time.deltaTime * Speed;
            foreach (var boid in _boids)
                boid.Update(alignment, timedelta, this);
        }

        private void VerifyPopulation()
        {
	        Count = Math.Max(Count, 0.0f);

            if (_boids.Count == Count)
                return;

	        // Saving happens only when Count differs from the list size, so changing Radius alone
	        // is not written back.
	        if (_state != null)
	        {
                _state.SetData(PERSISTENT_COUNT, "value", Count);
                _state.SetData(PERSISTENT_RADIUS, "value", Radius);    
	        }
            
            while (_boids.Count < Count)
                _boids.Add(Spawn()); 
            
            while (_boids.Count > Count)
            {
                Destroy(_boids.Last().GO);
                _boids.RemoveAt(_boids.Count - 1);
            }
        }

		public void SetPersistence(PersistenceState state)
		{
			_state = state;
			// Defaults of 60 and 0.8 apply when nothing is stored; the new Count is applied by
			// VerifyPopulation on the next Update.
			Count = state.GetData<float>(PERSISTENT_COUNT, "value", 60f);
			Radius = state.GetData<float>(PERSISTENT_RADIUS, "value", 0.8f);
		}

		private class Boid
        {
            private ZoneChase _chase = new ZoneChase();
            private Vector3 _target;
            private float _hover;
            public GameObject GO;

            /// <summary>
            /// The target starts at the spawn position, so the first Update finds the boid inside
            /// its dead zone and begins a hover.
            /// </summary>
            public Boid(GameObject go, float deadZone)
            {
                GO = go;
                _target = GO.transform.position;
                _chase.Value = _target;
                _chase.Agility = 3.0f;
                _chase.CapSpeed = 2.5f;
                _chase.CapZone = 3.0f*deadZone;
                _chase.DeadZone = deadZone;
            }

            public void Update(Vector3 alignment, float dt, IBoidOwner owner)
            {
                GO.transform.rotation = Quaternion.LookRotation(alignment);
                // A hover counts down by dt and requests a new target once it drops below zero.
                // Arrival within DeadZone plus 0.1 starts a hover drawn from -2 to 0.3 and clamped
                // to at least 0.01, so about seven in eight draws give the 0.01 minimum.
                if (_hover > 0) { 
                    _hover -= dt;
                    if (_hover < 0)
                        _target = owner.RequestTarget( GO.transform.position );
                }
                else if ( Vector3.Distance( _target, GO.transform.position ) < _chase.DeadZone + 0.1f )
                {
                    _hover = Math.Max( 0.01f, UnityEngine.Random.Range( -2, 0.3f ) );
                }
                _chase.Chase(_target, dt);
                GO.transform.position = _chase.Value;
            }
        }
    }
}
