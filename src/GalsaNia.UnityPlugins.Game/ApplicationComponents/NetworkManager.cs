/*
 * Holds an optional network provider and forwards message registration and outgoing responses to
 * it; both calls do nothing while no provider is set. SetNetworkSource stores the provider and
 * replaces the sequence controller. When the game context changes to a non-null context, that
 * context's sequence player gets a logger built around the current provider. If the provider is
 * still unset at that point, the logger is given null.
 */
using GalsaNia.Network;
using GalsaNia.Network.Messages;
using GalsaNia.Game.Core.Game;
using GalsaNia.UnityPlugins.Game.Network;

namespace GalsaNia.UnityPlugins.Game.ApplicationComponents
{
    /// <summary>
    /// Manages the network object, providing access to game engine network objects.
    /// </summary>
    public class NetworkManager : AbstractApplicationComponent
    {
        public delegate void NetworkMessageHandler(ProtoMessage msg);

        INetworkProvider _networkProvider;

		public NetworkSequenceController SequenceController {get; private set;}

		public NetworkManager(AbstractGameApplication application) : base(application) 
        {
			SequenceController = new NetworkSequenceController (this);
		}
		
		/// <summary>
		/// Sets the network provider and creates a new sequence controller.
		/// </summary>
		/// <param name="networkProvider">The network provider to use.</param>
		public void SetNetworkSource(INetworkProvider networkProvider)
		{
			_networkProvider = networkProvider;
			// Code that kept a reference to the previous controller still points at the old
			// instance after this swap.
			SequenceController = new NetworkSequenceController (this);
		}

		public void RegisterMessage<T>(MessageHandler<T> handler) where T : ProtoMessage
		{
			if (_networkProvider != null)
				_networkProvider.RegisterMessage (handler);
		}

		public void Send(ResponseMessage response)
		{
			if (_networkProvider != null)
				_networkProvider.Send (response);
		}

        public override void OnGameContextChanged(GameContext oldContext, GameContext newContext, UnityGameControl oldControl, UnityGameControl newControl)
        {
            base.OnGameContextChanged(oldContext, newContext, oldControl, newControl);

            if (newContext != null)
                newContext.SequencePlayer.SetLogger(new NetworkSequencePlayerLogger(_networkProvider));
        }
    }
}
