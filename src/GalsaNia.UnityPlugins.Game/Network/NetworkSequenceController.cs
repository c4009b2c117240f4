/*
 * Wires a remote editor's messages to the running game: the constructor registers one handler per
 * message type with the NetworkManager, three commands that play, reload or stop a sequence and
 * nine requests that query the loaded scene. Command handlers send nothing and log a warning when
 * they cannot act. Every request handler sends exactly one response, falling back to empty arrays
 * or unset fields when the context or scene object is missing. Application is read through the
 * manager on every call, never cached.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using GalsaNia.Network.Messages;
using GalsaNia.Game.Core.Assets;
using GalsaNia.Game.Core.Assets.Pools;
using GalsaNia.Game.Core.Game;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.Behaviours;
using GalsaNia.UnityPlugins.Game.Behaviours.Identifiers;
using GalsaNia.UnityPlugins.Game.SceneObjects;

namespace GalsaNia.UnityPlugins.Game.Network
{
	/// <summary>
	/// Lets a remote editor play, reload and stop sequences in the running game
	/// and answers its questions about the current scene.
	/// </summary>
	public class NetworkSequenceController
	{
		private NetworkManager _manager;

		private AbstractGameApplication Application
		{
			get { return _manager.Application; }
		}

		public NetworkSequenceController(NetworkManager manager)
		{
			_manager = manager;

			_manager.RegisterMessage<PlaySequenceCommand>(OnPlaySequence);
			_manager.RegisterMessage<RefreshSequenceCommand>(OnRefreshSequence);
			_manager.RegisterMessage<StopSequenceCommand>(OnStopSequence);

			_manager.RegisterMessage<GetLocationsRequest>(OnGetLocations);
			_manager.RegisterMessage<GetAnimationRequest>(OnGetAnimation);
			_manager.RegisterMessage<GetAnimationsRequest>(OnGetAnimations);
			_manager.RegisterMessage<GetShotsRequest>(OnGetShots);
			_manager.RegisterMessage<GetEmotionsRequest>(OnGetEmotions);
			_manager.RegisterMessage<GetSceneObjectsRequest>(OnGetSceneObjects);
			_manager.RegisterMessage<GetAttachmentPositionsRequest>(OnGetAttachmentPositions);
			_manager.RegisterMessage<GetVisualStatesRequest>(OnGetVisualStates);
			_manager.RegisterMessage<GetTaggedPositionsRequest>(OnGetTaggedPositions);
		}

		#region Commands

		private void OnPlaySequence(PlaySequenceCommand msg)
		{
			ActionSequence sequence = GetSequence(msg.SequenceId);
			// Playing needs both a loaded chapter, checked in GetSequence, and a game context; the
			// sequence takes the main channel.
			if (sequence == null || Application.GameContext == null)
			{
				Debug.LogWarning("[Network] unable to play sequence '" + msg.SequenceId + "'");
				return;
			}
			Application.GameContext.SequencePlayer.PlaySequence(sequence, ActionSequencePlayer.MAIN_CHANNEL);
		}

		private void OnRefreshSequence(RefreshSequenceCommand msg)
		{
			ActionSequence sequence = GetSequence(msg.SequenceId);
			if (sequence == null)
			{
				Debug.LogWarning("[Network] unable to refresh sequence '" + msg.SequenceId + "'");
				return;
			}
			// Needs no game context: the one sequence asset is reloaded through the file loader
			// chosen by its Global flag.
			PoolManager.Instance.GetPool<ActionSequencePool>().RefreshSingleAsset(sequence, Application.GetFileLoader(sequence.Global), sequence.Global);
		}

		private void OnStopSequence(StopSequenceCommand msg)
		{
			if (Application.GameContext != null)
				Application.GameContext.SequencePlayer.Stop();
		}

		private ActionSequence GetSequence(string sequenceId)
		{
			// Without a loaded chapter no sequence is looked up; otherwise the pool's answer is
			// returned as is, and callers treat null as not found.
			if (Application.ChapterLoader.LoadedChapter == null)
				return null;
			return PoolManager.Instance.GetPool<ActionSequencePool>().GetTypedAssetById(sequenceId);
		}

		#endregion

		#region Requests

		private void OnGetLocations(GetLocationsRequest msg)
		{
			string[] locations = new string[0];
			if (Application.GameContext != null)
			{
				string scene = Application.GameContext.GameState.GetCurrentSceneId();
				// Keeps location assets with at least one entry for the current scene id and sends
				// their ids; with no game context the list stays empty.
				locations = PoolManager.Instance.GetPool<LocationPool>().GetTypedAssets()
					.Where(location => location.Locations.Exists(info => info.SceneId == scene))
					.Select(location => location.Id).ToArray();
			}
			_manager.Send(new GetLocationsResponse(locations));
		}

		private void OnGetAnimation(GetAnimationRequest msg)
		{
			var response = new GetAnimationResponse();
			// The request's asset id and animation name are echoed back; AnimationInfo stays unset
			// when the object, its provider or the animation is missing.
			response.AssetId = msg.AssetId;
			response.AnimationName = msg.AnimationName;

			AbstractAnimationProvider provider = GetAnimationProvider(msg.AssetId);
			if (provider != null && provider.HasAnimation(msg.AnimationName))
				response.AnimationInfo = GetAnimationDetails(provider, msg.AnimationName);

			_manager.Send(response);
		}

		private void OnGetAnimations(GetAnimationsRequest msg)
		{
			var details = new List<AnimationDetails>();
			AbstractAnimationProvider provider = GetAnimationProvider(msg.AssetId);
			if (provider != null)
			{
				foreach (string animation in provider.GetAnimations())
					details.Add(GetAnimationDetails(provider, animation));
			}
			_manager.Send(new GetAnimationsResponse(msg.AssetId, details.ToArray()));
		}

		private void OnGetShots(GetShotsRequest msg)
		{
			_manager.Send(new GetShotsResponse(Application.CameraManager.Shots));
		}

		private void OnGetEmotions(GetEmotionsRequest msg)
		{
			var response = new GetEmotionsResponse(msg.AssetId);
			response.Emotions = new string[0];

			SceneObjectBase sceneObject = Application.SceneManager.GetObject(msg.AssetId);
			if (sceneObject != null)
			{
				// Unity's GetComponentInChildren also checks the object itself, so the controller
				// may sit on the object or below it; without one the emotions stay empty.
				var controller = sceneObject.GameObject.GetComponentInChildren<FacialExpressionController>();
				if (controller != null)
					response.Emotions = controller.Emotions.Select(emotion => emotion.Name).ToArray();
			}
			_manager.Send(response);
		}

		private void OnGetSceneObjects(GetSceneObjectsRequest msg)
		{
			string[] ids = Application.SceneManager.GetAllObjects().Select(sceneObject => sceneObject.Identifier.AssetId).ToArray();
			_manager.Send(new GetSceneObjectsResponse(ids));
		}

		private void OnGetAttachmentPositions(GetAttachmentPositionsRequest msg)
		{
			// Searches every loaded object through FindObjectsOfType, not one scene object.
			string[] ids = UnityEngine.Object.FindObjectsOfType<AttachmentTargetIdentifier>().Select(target => target.Identifier).ToArray();
			_manager.Send(new GetAttachmentPositionsResponse(ids));
		}

		private void OnGetVisualStates(GetVisualStatesRequest msg)
		{
			var response = new GetVisualStatesResponse();
			response.AssetId = msg.AssetId;

			AbstractAnimationProvider provider = GetAnimationProvider(msg.AssetId);
			// An object without a provider gets an empty array rather than null.
			response.VisualStates = provider != null ? provider.GetVisualStatesInfo() : new string[0];

			_manager.Send(response);
		}

		private void OnGetTaggedPositions(GetTaggedPositionsRequest msg)
		{
			var response = new GetTaggedPositionsResponse(msg.AssetId, msg.Tag);
			response.Positions = new string[0];

			SceneObjectBase sceneObject = Application.SceneManager.GetObject(msg.AssetId);
			// Positions are the names of the children GetChildrenWithTag returns for the tag.
			if (sceneObject != null)
				response.Positions = sceneObject.GetChildrenWithTag(msg.Tag).Select(child => child.name).ToArray();

			_manager.Send(response);
		}

		private AbstractAnimationProvider GetAnimationProvider(string assetId)
		{
			SceneObjectBase sceneObject = Application.SceneManager.GetObject(assetId);
			if (sceneObject == null || sceneObject.GameObject == null)
				return null;
			// Looks only on the scene object's own GameObject, unlike the emotion search, which
			// also covers children.
			return sceneObject.GameObject.GetComponent(typeof(AbstractAnimationProvider)) as AbstractAnimationProvider;
		}

		private static AnimationDetails GetAnimationDetails(AbstractAnimationProvider provider, string animation)
		{
			var details = new AnimationDetails();
			details.Name = animation;
			details.IsLocal = provider.IsLocalAnimation(animation);

			AnimationClip clip;
			AnimationReference reference;
			// Length keeps its default when GetAnimation fails or gives no clip; a 2.5 second clip
			// gives Length 2.5.
			if (provider.GetAnimation(animation, out clip, out reference) && clip != null)
				details.Length = clip.length;

			return details;
		}

		#endregion
	}
}
