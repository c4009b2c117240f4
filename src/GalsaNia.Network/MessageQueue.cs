/*
 * Runs one TCP connection, as server or client, that exchanges length-prefixed protobuf
 * ProtoMessage objects through two in-memory queues. Listen or Connect starts the socket. The
 * accept or connect callback then opens a NetworkStream and starts two background threads: one
 * decodes messages into the incoming queue and one writes the outgoing queue to the stream.
 * Callers add messages with Send and take them with HasNewMessages, Receive and the optional
 * NewMessageSignal. A failure in either thread or callback ends in Reset, which closes the
 * sockets, stream and threads and can listen again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

using GalsaNia.Network.Messages;

namespace GalsaNia.Network
{
	public class MessageQueue
	{
		public delegate void NewMessageHandler();
		public delegate void LogHandler(string msg);
		public virtual void Log(string logMessage) { if (Logger != null) Logger(logMessage); }

		// Properties
		public bool IsServer {
			// This stays true after a peer has been accepted, because the listener is kept open
			// until Reset clears it.
			get { return listener != null; }
		}

		public bool IsClient {
			get { return connection != null && listener == null; }
		}

		public bool IsConnected {
			get { return connection != null && connection.Connected; }
		}

		// Methods
		public void Listen() {
			Log("Listening at " + IP.ToString() + " at " + Port);
			IPEndPoint endPoint = new IPEndPoint(IP, Port);
			listener = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

			try {
				listener.Bind(endPoint);
				// The backlog is one and there is a single BeginAccept, so one peer is served at a
				// time; another accept is started only when Reset calls Listen again through
				// AutoRelisten.
				listener.Listen(1);
				listener.BeginAccept(new AsyncCallback(AcceptCallback), this);
			} catch (Exception ex) {
				Log(ex.ToString());
				listener.Close();
				listener = null;
			}
		}

		public void Connect() {
			// This closes any existing sockets and threads first. Messages already in either queue
			// are kept, because Reset does not clear the queues.
			Reset();
			Log("Connect at " + IP.ToString() + " at " + Port);

			IPEndPoint endPoint = new IPEndPoint(IP, Port);
			connection = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			connection.BeginConnect(endPoint, new AsyncCallback(ConnectCallback), this);
		}

		public void Kill() {
			// These order matter because of async, both might callback on Close()
			Socket currentConnection = connection;
			Socket currentListener = listener;
			// This only closes the sockets; the fields are cleared when the resulting failures in
			// the worker threads or callbacks call Reset.
			if (currentConnection != null) currentConnection.Close();
			if (currentListener != null) currentListener.Close();
		}

		// Callbacks
		private static void ConnectCallback(IAsyncResult ar) {
			MessageQueue context = (MessageQueue)ar.AsyncState;

			try {
				context.connection.EndConnect(ar);
				context.stream = new NetworkStream(context.connection);
				SpawnThreads(context);
			} catch (Exception ex) {
				context.Log(ex.ToString());
				context.Reset();
			}
		}

		private static void AcceptCallback(IAsyncResult ar) {
			MessageQueue context = (MessageQueue)ar.AsyncState;
			// Returns early when Reset has already cleared the listener before this accept
			// completed.
			if (context.listener == null) return;

			try {
				context.connection = context.listener.EndAccept(ar);
				context.stream = new NetworkStream(context.connection);
				SpawnThreads(context);
			} catch (Exception ex) {
				context.Log(ex.ToString());
				context.Reset();
			}
		}

		/// <summary>
		/// This runs only after the stream has been created. Both workers are background threads,
		/// so they do not keep the process alive; Reset later aborts whichever of the two is not
		/// the calling thread.
		/// </summary>
		private static void SpawnThreads(MessageQueue context) {
			// Spawn the Network thread
			context.writeThread = new Thread(ReadOperation);
			context.writeThread.IsBackground = true;
			context.writeThread.Start(context);

			// Spawn the Network thread
			context.readThread = new Thread(WriteOperation);
			context.readThread.IsBackground = true;
			context.readThread.Start(context);
		}

		// Threads
		private static void ReadOperation(object param) {
			MessageQueue context = (MessageQueue)param;

			try {
				while(true) {
					// Read logic
					ProtoMessage msg;
					// protobuf-net reads a base-128 varint length, then that many bytes, and uses
					// the ProtoInclude tags to build the concrete subclass; the loop treats a null
					// result as the end of the stream.
					msg = ProtoBuf.Serializer.DeserializeWithLengthPrefix<ProtoMessage>(context.stream, ProtoBuf.PrefixStyle.Base128);
					if (msg == null) break;
					context.ProcessIncoming(msg);
				}
			} catch (Exception ex) {
				context.Log(ex.ToString());
			} finally {
				// Runs after end of stream, an error or an abort. If the write thread or a
				// callback is already inside Reset, this call returns early.
				context.Reset();
			}
		}

		private static void WriteOperation(object param) {
			MessageQueue context = (MessageQueue)param;

			try {
				while(true) {
					// This blocks inside ProcessOutgoing until a message is queued, so the loop
					// ends only by an exception, such as a closed stream or an abort from Reset.
					ProtoMessage msg = context.ProcessOutgoing();
					ProtoBuf.Serializer.SerializeWithLengthPrefix<ProtoMessage>(context.stream, msg, ProtoBuf.PrefixStyle.Base128);
				}
			} catch (Exception ex) {
				context.Log(ex.ToString());
			} finally {
				context.Reset();
			}
		}

		// State Processing
		private ProtoMessage ProcessOutgoing() {
			// Process outgoing messages
			// All processing once done should wait the all clear and read from the queue
			// _OutgoingPendingSignal is used to "kick start the thread" and then the queue is processed in order
			
			ProtoMessage item = null;
			// Example: two Sends queue A and B and set the signal. This wait passes and the signal
			// resets itself. A is dequeued with one message left, so the signal is set again. The
			// next pass takes B, finds the queue empty and resets the signal, and the wait after
			// that blocks.
			_OutgoingPendingSignal.WaitOne();
			
			lock(outgoing) {
				item = outgoing.Dequeue();
				// The signal is decided under the same lock that Send uses, so no Send can enqueue
				// between the empty check and Reset and be left without a signal.
				if(outgoing.Count > 0) {
					_OutgoingPendingSignal.Set();
				} else {
					_OutgoingPendingSignal.Reset();
				}
			}
			return item;
		}

		private void ProcessIncoming(ProtoMessage msg) {
			// Process incoming messages
			lock(incoming) {
				incoming.Enqueue(msg);
			}
			
			// This is an AutoResetEvent, so several arrivals before the consumer wakes add up to
			// one set; consumers should keep calling Receive while HasNewMessages is true.
			if(NewMessageSignal != null) {
				NewMessageSignal.Set();
			}
		}

		public bool HasNewMessages() {
			bool hasMessages;

			lock(incoming) {
				hasMessages = incoming.Count > 0;
			}
			return hasMessages;
		}

		/// <summary>
		/// The queue must hold a message, because Queue.Dequeue throws InvalidOperationException
		/// when it is empty; check HasNewMessages first.
		/// </summary>
		public ProtoMessage Receive() {
			ProtoMessage msg;
			lock(incoming) {
				msg = incoming.Dequeue();
			}
			return msg;
		}

		public void Send(ProtoMessage msg) {
			lock(outgoing) {
				outgoing.Enqueue(msg);
				// The signal is set under the lock, matching ProcessOutgoing, so a queued message
				// is never left with the signal cleared.
				_OutgoingPendingSignal.Set();
			}
		}

		// Methods
		public void Reset() {
			// Ensure only one thread has access to this call at a time
			mutex.WaitOne();

			// If this instance is resetting, let it reset and release the mutext
			if (resetting) {
				mutex.ReleaseMutex();
				return;
			}

			// This instance assumes reseting control
			resetting = true;

			// Release the mutex so others can do their thing
			mutex.ReleaseMutex();

			// Close and abort all network related objects
			if (listener != null) {
				lock(listener) {
					// The check is repeated inside the lock because another thread may have
					// cleared the field between the outer check and taking the lock.
					if (listener != null) {
						listener.Close();
						listener = null;
					}
				}
			}

			if (stream != null) {
				lock(stream) {
					if (stream != null) {
						// Only the worker that is not running this Reset is aborted, so a worker
						// that ends its own loop is not aborted inside its finally block;
						// exceptions from Abort are ignored.
						try { if (writeThread != Thread.CurrentThread) writeThread.Abort(); } catch (Exception) { }
						try { if (readThread != Thread.CurrentThread) readThread.Abort(); } catch (Exception) { }
						stream.Close();
						stream = null;

						writeThread = null;
						readThread = null;
					}
				}
			}

			if (connection != null) {
				lock(connection) {
					if (connection != null) {
						connection.Close();
						connection = null;
					}
				}
			}

			// Reset complete, let other threads in
			resetting = false;

			// Should we relisten?
			if(AutoRelisten) {
				// This gets the server ready for the next peer. Messages queued earlier stay
				// pending for that connection.
				Listen();
			}
		}

		// Properties
		public int Port = 11737;
		/// <summary>
		/// When left as IPAddress.Any, Listen binds on every IPv4 interface; set this and Port
		/// before calling Listen or Connect.
		/// </summary>
		public IPAddress IP = IPAddress.Any;
		
		/// <summary>
		/// When true, every completed Reset ends by calling Listen, including the Reset that
		/// Connect runs first.
		/// </summary>
		public bool AutoRelisten = false;
		/// <summary>
		/// Optional. The read thread sets it after each incoming message is queued.
		/// </summary>
		public AutoResetEvent NewMessageSignal;

		// State
		public LogHandler Logger;
		private Queue<ProtoMessage> incoming = new Queue<ProtoMessage>();
		/// <summary>
		/// Stays set while the outgoing queue may hold messages; ProcessOutgoing keeps setting it
		/// until the queue is empty.
		/// </summary>
		private AutoResetEvent _OutgoingPendingSignal = new AutoResetEvent(false);
		private Queue<ProtoMessage> outgoing = new Queue<ProtoMessage>();

		// Variables
		private Socket listener, connection;
		private NetworkStream stream;

		private Thread writeThread, readThread;

		// Resetting
		private Mutex mutex = new Mutex();
		/// <summary>
		/// Guarded by mutex; it is true while one thread is inside Reset, so other calls return
		/// early.
		/// </summary>
		private bool resetting = false;
	}
}
