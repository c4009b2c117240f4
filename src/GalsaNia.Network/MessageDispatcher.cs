/*
 * Routes a received ProtoMessage to a typed handler. A MessageDispatcher<T> takes a message only
 * when its runtime type is T or a subclass of T and the optional Condition allows it.
 */
using GalsaNia.Network.Messages;

namespace GalsaNia.Network {
	public interface IMessageDispatcher
	{
		bool Dispatch(ProtoMessage msg);
	}

	public delegate void MessageHandler<T>(T msg) where T : ProtoMessage;
	public delegate bool DispatcherCondition<T>(T msg) where T : ProtoMessage;

	public class MessageDispatcher<T> : IMessageDispatcher where T : ProtoMessage
	{
		public MessageHandler<T> Handler { get; set; }
		public DispatcherCondition<T> Condition { get; set; }
		public MessageDispatcher() : this(null, null) { }
		public MessageDispatcher(MessageHandler<T> handler) : this(handler, null) { }
		public MessageDispatcher(MessageHandler<T> handler, DispatcherCondition<T> condition) {
			Handler = handler;
			Condition = condition;
		}

		public bool Dispatch(ProtoMessage msg){
			// For example, a MessageDispatcher<RequestMessage> also takes a GetShotsRequest. False
			// means the message was not handled, so the caller can offer it to another dispatcher.
			if (msg.GetType() == typeof(T) || msg.GetType().IsSubclassOf(typeof(T))) {
				T func = msg as T;
				if(Condition == null || Condition(func))
				{
					Handler(func);
					return true;
				}
			}
			return false;
		}
	}
}
