/*
 * Wraps an OffMeshLink to recognise moves across it and to look up its transition animations.
 * Match compares two points with the link's ends in order, and accepts the reverse order only for
 * bidirectional links. Animation names come from a PortalAimationIdentifier on the link and are
 * chosen by which end the given point equals.
 */
using UnityEngine;
using GalsaNia.UnityPlugins.Game.Behaviours.Identifiers;

namespace GalsaNia.UnityPlugins.Game.SceneObjects
{
	public class ScenePortal
	{
	    private OffMeshLink _link;

	    public ScenePortal(OffMeshLink link)
	    {
	        _link = link;
	    }

	    /// <summary>
        /// Checkes if the points match with the start-end points of the portal or end-start.
	    /// </summary>
	    public bool Match(Vector3 p1, Vector3 p2)
	    {
	        // Unity's Vector3 == treats points within about 1e-5 as equal, so the points must sit
	        // on the link ends.
	        if (p1 == _link.startTransform.position && p2 == _link.endTransform.position)
	            return true;

	        if (_link.biDirectional && p2 == _link.startTransform.position && p1 == _link.endTransform.position)
	            return true;

	        return false;
	    }

	    internal bool HasTransitionAnimation(Vector3 p)
	    {
	        return !string.IsNullOrEmpty(GetTransitionAnimationName(p));
	    }

	    internal string GetTransitionAnimationName(Vector3 p)
	    {
	        var id = _link.GetComponent<PortalAimationIdentifier>();

	        // An empty name is returned when there is no identifier or when p matches neither end,
	        // which makes HasTransitionAnimation false.
	        if ( id == null) return "";

	        if (_link.startTransform.position == p)
	        {
	            return id.FromAnimation;
	        }
	        else if (_link.endTransform.position == p)
	        {
	            return id.ToAnimation;
	        }

	        return "";
	    }
	}
}
