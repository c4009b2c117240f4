/*
 * Picks the next GUI drawable to move to from a current origin, either in one of four directions
 * or along any vector. CollectPickables walks a GUI tree and stores each qualifying drawable as a
 * Pickable in both lists, marking the one that equals origin. Left, Right, Up and Down re-sort one
 * list by screen position and scan outward from the origin's index, while BestFit scores every
 * other candidate by direction and distance. Clear must run before collecting again, or entries
 * accumulate.
 */
using System;
using UnityEngine;
using System.Linq;
using GalsaNia.UnityPlugins.Game.GUI;
using static GalsaNia.UnityPlugins.Game.GUI.Container;
using GalsaNia.UnityPlugins.Game.GUI.Interaction;
using System.Collections.Generic;

namespace GalsaNia.UnityPlugins.Game.PickingHelper
{	
	public class DirectionalPicking
	{
		public enum XDirection
		{
			/// <summary>
			/// The values serve as the index step when scanning a sorted list.
			/// </summary>
			Left = -1,
			Right = 1,
		}

		public enum YDirection
		{
			Up = -1,
			Down = 1,
		}

		public class Pickable
		{
			public Drawable Drawable
			{
				get
				{
					return _pickable;
				}
			}

			Drawable _pickable = null;
			Vector2 _offset = Vector2.zero;

			
			public Pickable(Drawable pickable)
			{
				_pickable = pickable;
			}


			public Pickable(Drawable pickable, Vector2 offset)
				: this(pickable)
			{
				_offset = offset;
			}

			/// <summary>
			/// Center or top-left, depending on horizontal alignment, plus the offset; Add only
			/// ever supplies a horizontal offset.
			/// </summary>
			public Vector2 Point
			{
				get 
				{
					return (_pickable.HOrigin == HorizontalAlignment.Center ?
						_pickable.ScreenRect.center : _pickable.ScreenTopLeft) + _offset;
				}
			}
		}

		public const int DOMINACE_COEFFICIENT = 1000;
		
		List<Pickable> _xSorted = new List<Pickable>();
		List<Pickable> _ySorted = new List<Pickable>();
		Pickable _origin = null;
		
		
		public void Clear()
		{
			_origin = null;
			_xSorted.Clear();
			_ySorted.Clear();
		}

		
		public void CollectPickables(AbstractGuiElement root, Drawable origin, float xOffset=0)
		{
			foreach (var pickable in GetPickables(root.Children))
			{
				Add(pickable, origin, xOffset);
			}
		}
		
		
		/// <summary>
		/// Children are always searched, whether or not their parent qualified.
		/// </summary>
		IEnumerable<Drawable> GetPickables(IEnumerable<AbstractGuiElement> elements)
		{			
			foreach (AbstractGuiElement element in elements)
			{
				if (element is Drawable &&     // element is something the player sees and
					(element as Drawable).Visible && // it's visible
				    (element as Drawable).Pickable)
				{
					if ((element as Drawable).Clickable ||    // and is clickable or
					    (element is IInteractable)     // it's a button
					    )
					{	
						yield return element as Drawable;
					}
				}
				
				foreach (Drawable interactable in GetPickables(element.Children))
				{
					yield return interactable;
				}
			}
		}
		
		void Add(Drawable drawable, Drawable origin, float xOffset=0)
		{
			Pickable newPickable = new Pickable(drawable, new Vector2(xOffset, 0));
			// If no collected drawable equals origin, _origin stays null.
			if (drawable == origin)
				_origin = newPickable;
			
			_xSorted.Add(newPickable);
			_ySorted.Add(newPickable);
		}

		public Drawable Left()
		{
			return NextX(XDirection.Left);
		}

		public Drawable Right()
		{
			return NextX(XDirection.Right);
		}

		public Drawable Up()
		{
			return NextY(YDirection.Up);
		}

		public Drawable Down()
		{
			return NextY(YDirection.Down);
		}

		/// <summary>
		/// x dominates and y breaks ties, since CompareTo gives -1, 0 or 1: a(5,9) against b(7,1)
		/// gives 1000*-1+1 = -999, so a comes first. The list is re-sorted on each call using
		/// current Points.
		/// </summary>
		Drawable NextX(XDirection direction)
		{
			// sort x from minor-to-major
			_xSorted.Sort( (a,b) =>
				(DOMINACE_COEFFICIENT * a.Point.x.CompareTo(b.Point.x) + a.Point.y.CompareTo(b.Point.y))
			);
			
			return _NextNear(_xSorted, _origin, (int)direction, true);
		}
		
		Drawable NextY(YDirection direction)
		{
			// sort y from minor-to-major
			_ySorted.Sort( (a,b) =>
				(DOMINACE_COEFFICIENT * a.Point.y.CompareTo(b.Point.y) + a.Point.x.CompareTo(b.Point.x))
			);

			return _NextNear(_ySorted, _origin, (int)direction, false);
		}

		
		Drawable _NextNear(List<Pickable> possibles, Pickable origin, int delta, bool axxis)
		// axxis - {x:true, y:false}
		{
			// With no origin, IndexOf gives -1: Right or Down steps to 0 and returns the first
			// element, while Left or Up steps to -2 and returns null.
			int index = possibles.IndexOf(origin);
			index += delta;
			
			// check boundaries
			if (index >= 0 && index < possibles.Count)
			{
				if (origin == null)
					return possibles[0].Drawable;
				
				// find next point in same axo only in possible direction
				Pickable nextNear = null;
				// Scans to the end in the given direction, skipping interactables that are not
				// pickable and any element on the origin's coordinate along the sort axis, so a
				// horizontal move never picks something straight above. It keeps the nearest by
				// Euclidean distance.
				for (int i = index; i >= 0 && i < possibles.Count; i += delta)
				{	
					// check only active drawables
					if (possibles[i].Drawable as IInteractable == null || (possibles[i].Drawable as IInteractable).IsPickable())
					{
						// check for elements in the same axo
						if ( (axxis ? origin.Point.x == possibles[i].Point.x :
						           origin.Point.y == possibles[i].Point.y)  ?  false : true )
						{
							// check if current element is closer than last found point
							if (nextNear == null || Vector2.Distance(origin.Point, possibles[i].Point) < Vector2.Distance(origin.Point, nextNear.Point))
								nextNear = possibles[i];	
						}
					}
				}

				if (nextNear != null)
					return nextNear.Drawable;
			}			
			
			return null;
		}

		internal Drawable BestFit(Vector2 mainVector)
		{
			// Negated so that a positive y in mainVector points toward smaller Point.y.
			mainVector.y *= -1;
			if (_origin == null)
				return null;

			var bestFitInNVector = from pick in _ySorted where pick != _origin select pick;
			var bestFit = bestFitInNVector.OrderByDescending(pick => RateBestFit(mainVector, pick)).FirstOrDefault();
			if (bestFit != null)
				return bestFit.Drawable;

			return null;
		}

		float RateBestFit(Vector2 mainVector, Pickable candidate)
		{
			Vector2 n_mainVector = mainVector.normalized;
			var subtractResult = candidate.Point - _origin.Point;

			// Alignment cosine damped by distance: offset (4,0) along direction (1,0) scores
			// 1/(1+2)=0.33, offset (16,0) scores 1/5=0.2, and (0,9) scores 0.
			var valueToClamp = Vector3.Dot(n_mainVector, subtractResult.normalized) / (1 + Mathf.Sqrt(subtractResult.magnitude));
			
			return valueToClamp;
		}
	}
}
