/*
 * Defines the protobuf-net message contracts exchanged by MessageQueue, all rooted in
 * ProtoMessage, so a single DeserializeWithLengthPrefix<ProtoMessage> call can rebuild any
 * concrete message. Each ProtoInclude attribute gives a subclass a field number on its parent. The
 * wire carries that number, not the class name, so the number decides which type the receiver
 * builds. Requests and responses add a second level: RequestMessage and ResponseMessage have their
 * own ProtoInclude lists, and each request numbered 300N pairs with the response numbered 400N.
 * AnimationDetails and AnimationEventInfo are not messages and travel only nested inside animation
 * responses.
 */
using System;
using ProtoBuf;
using GalsaNia.Network;

namespace GalsaNia.Network.Messages
{
	// MESSAGE TAG IDs
	// Sequence   1000 -  1999
	// Commands   2000 -  2999
	// Requests   3000 -  3999
	// Responses  4000 -  4999
	// Data Types 5000 -  5999

	// GENERIC MESSAGES 1000-1999
	[ProtoContract]
	[ProtoInclude(1001, typeof(TextMessage))]
	[ProtoInclude(1002, typeof(NumberMessage))]
	[ProtoInclude(1010, typeof(SequenceStartedMessage))]
	[ProtoInclude(1011, typeof(SequenceDoneMessage))]
	[ProtoInclude(1012, typeof(ActionActivatedMessage))]
	[ProtoInclude(1013, typeof(ActionDeactivatedMessage))]
	[ProtoInclude(2010, typeof(PlaySequenceCommand))]
	[ProtoInclude(2011, typeof(RefreshSequenceCommand))]
	[ProtoInclude(2012, typeof(StopSequenceCommand))]
	[ProtoInclude(3000, typeof(RequestMessage))]
	[ProtoInclude(4000, typeof(ResponseMessage))]
	public class ProtoMessage
	{
	}

	/// <summary>
	/// Every derived type needs its own ProtoContract and an entry in a parent ProtoInclude list;
	/// protobuf-net refuses to serialize a subtype that is missing from the list.
	/// </summary>
	[ProtoContract]
	public class SequenceStartedMessage : ProtoMessage
	{
		/// <summary>
		/// protobuf-net builds instances through the parameterless constructor when it decodes, so
		/// each message keeps one next to its convenience constructor.
		/// </summary>
		public SequenceStartedMessage() { }
		public SequenceStartedMessage(string sequenceId) {
			SequenceId = sequenceId;
		}

		/// <summary>
		/// Field numbers identify the data on the wire. Renaming a property has no effect on the
		/// wire, but renumbering or reusing a number breaks decoding with peers that still use the
		/// previous numbers.
		/// </summary>
		[ProtoMember(1)]
		public string SequenceId { get; set; }
	}

	[ProtoContract]
	public class SequenceDoneMessage : ProtoMessage
	{
		public SequenceDoneMessage() { }
		public SequenceDoneMessage(string sequenceId) {
			SequenceId = sequenceId;
		}
		/// <summary>
		/// SequenceStartedMessage has the same shape and field number; only the subtype tag under
		/// ProtoMessage tells the two apart on the wire.
		/// </summary>
		[ProtoMember(1)]
		public string SequenceId { get; set; }
	}

	[ProtoContract]
	public class ActionActivatedMessage : ProtoMessage
	{
		public ActionActivatedMessage() { }
		public ActionActivatedMessage(string sequenceId, string actionId) {
			SequenceId = sequenceId;
			ActionId = actionId;
		}

		/// <summary>
		/// Field numbers belong to each class, so ActionDeactivatedMessage reuses 1 and 2 for the
		/// same meanings without any conflict.
		/// </summary>
		[ProtoMember(1)]
		public string SequenceId { get; set; }

		[ProtoMember(2)]
		public string ActionId { get; set; }
	}

	[ProtoContract]
	public class ActionDeactivatedMessage : ProtoMessage
	{
		public ActionDeactivatedMessage() { }
		public ActionDeactivatedMessage(string sequenceId, string actionId) {
			SequenceId = sequenceId;
			ActionId = actionId;
		}

		[ProtoMember(1)]
		public string SequenceId { get; set; }

		[ProtoMember(2)]
		public string ActionId { get; set; }
	}

	[ProtoContract]
	public class PlaySequenceCommand : ProtoMessage
	{
		public PlaySequenceCommand() { }
		public PlaySequenceCommand(string sequenceId) {
			SequenceId = sequenceId;
		}

		/// <summary>
		/// Same single-field layout as RefreshSequenceCommand; only the subtype tag, 2010 versus
		/// 2011, distinguishes them.
		/// </summary>
		[ProtoMember(1)]
		public string SequenceId { get; set; }
	}

	[ProtoContract]
	public class RefreshSequenceCommand : ProtoMessage
	{
		public RefreshSequenceCommand() { }
		public RefreshSequenceCommand(string sequenceId) {
			SequenceId = sequenceId;
		}

		[ProtoMember(1)]
		public string SequenceId { get; set; }
	}

	[ProtoContract]
	public class StopSequenceCommand : ProtoMessage
	{
		/// <summary>
		/// Has no fields, so its encoding is only the subtype tag and it names no sequence.
		/// </summary>
		public StopSequenceCommand() { }
	}

	[ProtoContract]
	public class TextMessage : ProtoMessage
	{
		public TextMessage() { }

		public TextMessage(string text) {
			Text = text;
		}

		[ProtoMember(1)]
		public string Text { get; set; }

		/// <summary>
		/// Returns null when Text was never set.
		/// </summary>
		public override string ToString() {
			return Text;
		}
	}

	[ProtoContract]
	public class NumberMessage : ProtoMessage
	{
		public NumberMessage() { }

		public NumberMessage(int number) {
			Number = number;
		}

		/// <summary>
		/// Written as a varint; negative values take ten bytes because a plain int is not
		/// zigzag-encoded.
		/// </summary>
		[ProtoMember(1)]
		public int Number { get; set; }
	}

	// Requests
	[ProtoContract]
	[ProtoInclude(3001, typeof(GetLocationsRequest))]
	[ProtoInclude(3002, typeof(GetAnimationRequest))]
	[ProtoInclude(3003, typeof(GetAnimationsRequest))]
	[ProtoInclude(3004, typeof(GetShotsRequest))]
	[ProtoInclude(3005, typeof(GetSceneObjectsRequest))]
	[ProtoInclude(3006, typeof(GetVisualStatesRequest))]
	[ProtoInclude(3007, typeof(GetTaggedPositionsRequest))]
	[ProtoInclude(3008, typeof(GetEmotionsRequest))]
	[ProtoInclude(3009, typeof(GetAttachmentPositionsRequest))]
	public class RequestMessage : ProtoMessage {
	}

	/// <summary>
	/// Has no fields; the subtype tag alone makes up the request, which pairs with
	/// GetLocationsResponse.
	/// </summary>
	[ProtoContract]
	public class GetLocationsRequest : RequestMessage {
	}

	[ProtoContract]
	public class GetAnimationRequest : RequestMessage {
		public GetAnimationRequest() { }
		public GetAnimationRequest(string assetId, string animationName) {
			AssetId = assetId;
			AnimationName = animationName;
		}

		[ProtoMember(1)]
		public string AssetId { get; set; }
		[ProtoMember(2)]
		public string AnimationName { get; set; }

	}

	[ProtoContract]
	public class GetAnimationsRequest : RequestMessage {
		public GetAnimationsRequest() { }
		public GetAnimationsRequest(string assetId) {
			AssetId = assetId;
		}

		[ProtoMember(1)]
		public string AssetId { get; set; }
	}

	[ProtoContract]
	public class GetShotsRequest : RequestMessage {
		public GetShotsRequest() { }

		/// <summary>
		/// False is the default, so a request built with the parameterless constructor sends
		/// Animated as false.
		/// </summary>
		public GetShotsRequest(bool animated) {
			Animated = animated;
		}

		[ProtoMember(1)]
		public bool Animated { get; set; }
	}

	[ProtoContract]
	public class GetEmotionsRequest : RequestMessage {
		public GetEmotionsRequest() { }
		public GetEmotionsRequest(string assetId) {
			AssetId = assetId;
		}

		[ProtoMember(1)]
		public string AssetId { get; set; }
	}

	[ProtoContract]
	public class GetSceneObjectsRequest : RequestMessage {
	}

	/// <summary>
	/// Declared here but numbered 3009 in the list above; declaration order has no effect on the
	/// wire.
	/// </summary>
	[ProtoContract]
	public class GetAttachmentPositionsRequest : RequestMessage {
	}

	[ProtoContract]
	public class GetVisualStatesRequest : RequestMessage {
		public GetVisualStatesRequest() { }
		public GetVisualStatesRequest(string assetId) {
			AssetId = assetId;
		}

		[ProtoMember(1)]
		public string AssetId { get; set; }
	}

	[ProtoContract]
	public class GetTaggedPositionsRequest : RequestMessage {
		public GetTaggedPositionsRequest() { }
		public GetTaggedPositionsRequest(string assetId, string tag) {
			AssetId = assetId;
			Tag = tag;
		}

		/// <summary>
		/// Fields 1 and 2 match those of GetTaggedPositionsResponse, which carries the same two
		/// values back.
		/// </summary>
		[ProtoMember(1)]
		public string AssetId { get; set; }
		[ProtoMember(2)]
		public string Tag { get; set; }
	}



	// Responses
	[ProtoContract]
	[ProtoInclude(4001, typeof(GetLocationsResponse))]
	[ProtoInclude(4002, typeof(GetAnimationResponse))]
	[ProtoInclude(4003, typeof(GetAnimationsResponse))]
	[ProtoInclude(4004, typeof(GetShotsResponse))]
	[ProtoInclude(4005, typeof(GetSceneObjectsResponse))]
	[ProtoInclude(4006, typeof(GetVisualStatesResponse))]
	[ProtoInclude(4007, typeof(GetTaggedPositionsResponse))]
	[ProtoInclude(4008, typeof(GetEmotionsResponse))]
	[ProtoInclude(4009, typeof(GetAttachmentPositionsResponse))]
	public class ResponseMessage : ProtoMessage
	{
	}

	[ProtoContract]
	public class GetLocationsResponse : ResponseMessage {
		public GetLocationsResponse() { }
		public GetLocationsResponse(string[] locations) {
			Locations = locations;
		}

		/// <summary>
		/// protobuf-net does not tell a null array from an empty one, so a receiver may get null
		/// where the sender had zero locations.
		/// </summary>
		[ProtoMember(1)]
		public string[] Locations { get; set; }
	}

	[ProtoContract]
	public class GetAnimationResponse : ResponseMessage {
		/// <summary>
		/// Has only the parameterless constructor, so callers set all three properties themselves;
		/// AnimationInfo is a nested contract, not a message.
		/// </summary>
		public GetAnimationResponse() { }

		[ProtoMember(1)]
		public string AssetId { get; set; }
		[ProtoMember(2)]
		public string AnimationName { get; set; }
		[ProtoMember(3)]
		public AnimationDetails AnimationInfo { get; set; }
	}

	[ProtoContract]
	public class GetAnimationsResponse : ResponseMessage {
		public GetAnimationsResponse() { }
		public GetAnimationsResponse(string assetId, AnimationDetails[] animations) {
			AssetId = assetId;
			Animations = animations;
		}

		[ProtoMember(1)]
		public string AssetId { get; set; }
		/// <summary>
		/// Each element is encoded as a nested AnimationDetails; as with other arrays, an empty
		/// array may arrive as null.
		/// </summary>
		[ProtoMember(2)]
		public AnimationDetails[] Animations { get; set; }
	}

	/// <summary>
	/// Not a ProtoMessage and not in any ProtoInclude list, so it travels only inside a response
	/// and can never be passed to Send on its own.
	/// </summary>
	[ProtoContract]
	public class AnimationDetails
	{
		[ProtoMember(1)]
		public string Name { get; set; }
		[ProtoMember(2)]
		public string Category { get; set; }
		[ProtoMember(3)]
		public string Type { get; set; }
		/// <summary>
		/// Written as a fixed 32-bit float.
		/// </summary>
		[ProtoMember(4)]
		public float Length { get; set; }
		/// <summary>
		/// Each entry pairs a Time with an Event name; an animation without events may arrive with
		/// null instead of an empty array.
		/// </summary>
		[ProtoMember(5)]
		public AnimationEventInfo[] Events { get; set; }
		[ProtoMember(6)]
		public bool IsLocal { get; set; }
		[ProtoMember(7)]
		public bool HasVisibilityEvent { get; set; }
		[ProtoMember(8)]
		public bool HasAttachmentEvent { get; set; }
		[ProtoMember(9)]
		public bool HasStagingEvent { get; set; }
	}

	[ProtoContract]
	public class AnimationEventInfo
	{
		/// <summary>
		/// Time is written as a fixed 32-bit float, like Length in AnimationDetails.
		/// </summary>
		[ProtoMember(1)]
		public float Time { get; set; }
		[ProtoMember(2)]
		public string Event { get; set; }
	}

	[ProtoContract]
	public class GetShotsResponse : ResponseMessage {
		public GetShotsResponse() { }
		public GetShotsResponse(string[] shots) {
			Shots = shots;
		}

		[ProtoMember(1)]
		public string[] Shots { get; set; }
	}

	[ProtoContract]
	public class GetEmotionsResponse : ResponseMessage {
		[ProtoMember(1)]
		public string[] Emotions { get; set; }
		[ProtoMember(2)]
		public string AssetId { get; set; }

		public GetEmotionsResponse() { }
		/// <summary>
		/// Sets only AssetId; Emotions must be assigned separately before sending, or the receiver
		/// gets null.
		/// </summary>
		public GetEmotionsResponse(string assetId) {
			AssetId = assetId;
		}
	}

	[ProtoContract]
	public class GetSceneObjectsResponse : ResponseMessage {
		public GetSceneObjectsResponse() { }
		public GetSceneObjectsResponse(string[] sceneObjects) {
			SceneObjects = sceneObjects;
		}

		[ProtoMember(1)]
		public string[] SceneObjects { get; set; }
	}

	[ProtoContract]
	public class GetAttachmentPositionsResponse : ResponseMessage {
		public GetAttachmentPositionsResponse() { }
		public GetAttachmentPositionsResponse(string[] attachmentIds) {
			AttachmentIds = attachmentIds;
		}

		[ProtoMember(1)]
		public string[] AttachmentIds { get; set; }
	}

	[ProtoContract]
	public class GetVisualStatesResponse : ResponseMessage {
		/// <summary>
		/// Has only the parameterless constructor; AssetId and VisualStates must both be assigned
		/// before sending.
		/// </summary>
		public GetVisualStatesResponse() { }

		[ProtoMember(1)]
		public string AssetId { get; set; }

		[ProtoMember(2)]
		public string[] VisualStates { get; set; }
	}

	[ProtoContract]
	public class GetTaggedPositionsResponse : ResponseMessage {
		public GetTaggedPositionsResponse() { }
		/// <summary>
		/// Sets AssetId and Tag to match the request; Positions must be assigned separately.
		/// </summary>
		public GetTaggedPositionsResponse(string assetId, string tag) {
			AssetId = assetId;
			Tag = tag;
		}

		[ProtoMember(1)]
		public string AssetId { get; set; }

		[ProtoMember(2)]
		public string Tag { get; set; }

		/// <summary>
		/// An empty array may arrive as null, as with the other string arrays in these responses.
		/// </summary>
		[ProtoMember(3)]
		public string[] Positions { get; set; }
	}
}
