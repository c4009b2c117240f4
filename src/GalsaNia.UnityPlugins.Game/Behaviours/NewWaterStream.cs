/*
 * Simulates a poured stream as particles drawn through a line. Each frame NewWaterStream checks
 * whether its transform is tipped past pourThreshold while above cutoffHeight. While it pours, it
 * reuses or creates a WaterStreamSection and emits particles at pourFrequency steps until the
 * section's pour clock catches up with fixed time. Each section moves its particles under gravity,
 * holds them at cutoffHeight, draws them, and destroys itself once all have expired. Stopping the
 * pour drops the section, so the next pour starts a new one while the old one drains.
 */
using UnityEngine;
using System.Collections.Generic;

namespace GalsaNia.UnityPlugins.Game.Behaviours
{
	[RequireComponent(typeof(LineRenderer))]
	internal class WaterStreamSection : MonoBehaviour
	{
		public NewWaterStream target;
		
		public float LastPouredAt
		{
			get { return lastPouredAt; }
		}
		
		private float lastPouredAt = 0f;
		private List<WaterMolecule> molecules = new List<WaterMolecule>();

		public WaterStreamSection()
		{
			lastPouredAt = Time.fixedTime;
		}
		
		public void PourWaterMolecule(Vector3 startVelocity)
		{
      WaterMolecule molecule = new WaterMolecule ();
      molecule.velocity = startVelocity;

      // Backdates each particle to its scheduled time: with velocity (0,-1,0) and the clock 0.3 s
      // behind, it starts 0.3 units below the source, without gravity over that gap.
      float catchup = Time.fixedTime - lastPouredAt;      
      molecule.position = target.transform.position + catchup * (startVelocity);
      molecule.birthtime = lastPouredAt;
      molecule.lifetime = target.lifetime;

      // The caller's while loop repeats until the clock passes fixedTime: a 0.6 s gap at 0.25
      // emits three particles.
      lastPouredAt += target.pourFrequency;

      molecules.Add(molecule);
		}
		
		public void Update()
		{
			LineRenderer lR = GetComponent<LineRenderer>();
			lR.SetVertexCount(molecules.Count);
			
      Vector3 acceleration = Vector3.down * target.gravity;

      // Walking backwards lets RemoveAt drop expired particles without skipping the next one.
      for (int i = molecules.Count - 1; i >= 0; i--)
      {
        WaterMolecule molecule = molecules[i];

        if (molecule.birthtime + molecule.lifetime < Time.fixedTime)
        {
          molecules.RemoveAt(i);
        }
        else
        {
          // Constant-acceleration step: position gains v·dt + ½·a·dt² before velocity gains a·dt.
          molecule.position += molecule.velocity * Time.deltaTime + .5f * acceleration * Time.deltaTime * Time.deltaTime;
          molecule.velocity += acceleration * Time.deltaTime;

          // Particles that reach cutoffHeight stay there at rest until their lifetime ends.
          if (molecule.position.y < target.cutoffHeight)
          {
            molecule.position.y = target.cutoffHeight;
            molecule.velocity = Vector3.zero;
          }	

          lR.SetPosition(i, molecule.position);
        }
      }

			if (molecules.Count == 0)
				Destroy(gameObject);
    }

		public void OnDrawGizmos()
		{
		}
	}
	
	public class NewWaterStream : MonoBehaviour, ISetStatusBySceneObject
	{
		public float pourFrequency = .25f;
		public float streamWidth = .1f;
		public Material streamMaterial;
		public float gravity = 1f;
		public float pourPressure = 1f;
		public float lifetime = 2f;
		public float cutoffHeight = 0f;
		public float pourThreshold = 0f;
		
		private WaterStreamSection currentSection = null;
		
		public void Update()
		{
			Vector3 gravityDir = transform.up;
			// Cosine between local up and world up: 1 upright, 0 on its side, -1 upside down; a
			// threshold of 0 pours once tipped past horizontal.
			float upness = Vector3.Dot(gravityDir, Vector3.up);
			
			if (upness < pourThreshold && transform.position.y >= cutoffHeight)
			{
				if(currentSection == null)
				{
					GameObject newWaterStreamSection = new GameObject();
					newWaterStreamSection.name = "Stream Section";
					currentSection = newWaterStreamSection.AddComponent<WaterStreamSection>();
					currentSection.target = this;
					
					currentSection.transform.localPosition = Vector3.zero;
					currentSection.transform.localRotation = Quaternion.identity;
					
					LineRenderer lR = currentSection.GetComponent<LineRenderer>();
					
					lR.material = streamMaterial;
					lR.SetWidth(streamWidth, streamWidth);
				}
				
				while (currentSection.LastPouredAt < Time.fixedTime)
        {
          // Emission speed scales with how far the object is inverted: fully upside down gives 1
          // times pourPressure, on its side gives 0.
          float gravMagnitude = Vector3.Dot(Vector3.down, gravityDir);
          gravMagnitude = gravMagnitude > 0f ? gravMagnitude : -gravMagnitude;

          currentSection.PourWaterMolecule(gravMagnitude * gravityDir * pourPressure);
        }
			}
			else
			{
				// The released section keeps simulating its particles and destroys itself when
				// they have all expired.
				currentSection = null;
			}
		}

		public void SetStatus(bool status)
		{
			enabled = status;
		}
	}
}
