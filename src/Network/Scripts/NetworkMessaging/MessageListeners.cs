/*
 * Routes received network messages to callbacks grouped by message type and, optionally, by the
 * sending connection's id. A type gets its single handler, OnMessageReceived, through the injected
 * register delegate when its first listener arrives and loses it when its last listener leaves,
 * but only while getIsConnected reports true; RegisterHandlers and UnregisterHandlers apply or
 * drop handlers for every type that currently has listeners. A reader kept per type deserializes
 * the raw message into the listener-facing class before delivery.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

namespace Network.Scripts.NetworkMessaging
{
    public class MessageListeners
    {
        /// <summary>
        /// Lets one dictionary hold readers for different message classes behind a non-generic
        /// type.
        /// </summary>
        private interface IMessageReader
        {
            NetworkMessage Read(UnityEngine.Networking.NetworkMessage message);
        }

        /// <summary>
        /// Besides deserializing, the generic argument records which class owns a message type
        /// number, which TryAddListener compares against.
        /// </summary>
        private class Reader<TMessage> : IMessageReader
            where TMessage : NetworkMessage, new()
        {
            public NetworkMessage Read(UnityEngine.Networking.NetworkMessage message) => message.ReadMessage<TMessage>();
        }

        /// <summary>
        /// Connection-table key for listeners that receive a type from any connection.
        /// </summary>
        private const int AllConnectionsKey = -1;

        private readonly Action<short, NetworkMessageDelegate> _registerHandler;
        private readonly Action<short> _unregisterHandler;
        private readonly Func<bool> _getIsConnected;

        /// <summary>
        /// Message type, then connection id or AllConnectionsKey, then callbacks. A type is added
        /// to and removed from this map together with its entry in _readers.
        /// </summary>
        private readonly Dictionary<short, Dictionary<int, HashSet<NetworkMessageCallback>>> _listeners = new Dictionary<short, Dictionary<int, HashSet<NetworkMessageCallback>>>();
        private readonly Dictionary<short, IMessageReader> _readers = new Dictionary<short, IMessageReader>();

        public MessageListeners(Action<short, NetworkMessageDelegate> registerHandler, Action<short> unregisterHandler, Func<bool> getIsConnected)
        {
            _registerHandler = registerHandler;
            _unregisterHandler = unregisterHandler;
            _getIsConnected = getIsConnected;
        }

        public bool TryAddListener<TMessage>(NetworkMessageCallback listenerCallback)
            where TMessage : NetworkMessage, new()
        {
            return TryAddListener<TMessage>(AllConnectionsKey, listenerCallback);
        }

        /// <summary>
        /// Returns false when another class already claimed the same MessageType number, or when
        /// the callback is already registered for this type and connection.
        /// </summary>
        public bool TryAddListener<TMessage>(int connectionId, NetworkMessageCallback listenerCallback)
            where TMessage : NetworkMessage, new()
        {
            var messageType = GetMessageType<TMessage>();

            Dictionary<int, HashSet<NetworkMessageCallback>> connectionTable;
            if (!_listeners.TryGetValue(messageType, out connectionTable))
            {
                connectionTable = new Dictionary<int, HashSet<NetworkMessageCallback>>();
                _listeners.Add(messageType, connectionTable);
                _readers.Add(messageType, new Reader<TMessage>());

                // When not connected the handler is left unregistered; RegisterHandlers adds it
                // later for every type with listeners.
                if (_getIsConnected())
                {
                    _registerHandler(messageType, OnMessageReceived);
                }
            }
            else
            {
                // The stored reader's generic argument shows which class first claimed this type
                // number; a different class with the same number is rejected.
                var registeredTypeArgument = _readers[messageType].GetType().GenericTypeArguments[0];
                if (registeredTypeArgument != typeof(TMessage))
                {
                    Debug.LogError($"There appears to be another Network Message type with the same MessageType number: {messageType}. " +
                                   $"\n{registeredTypeArgument.Name} and {typeof(TMessage).Name}.");
                    return false;
                }
            }

            HashSet<NetworkMessageCallback> listeners;
            if (!connectionTable.TryGetValue(connectionId, out listeners))
            {
                listeners = new HashSet<NetworkMessageCallback>();
                connectionTable.Add(connectionId, listeners);
            }

            // HashSet.Add returns false for a duplicate, so adding the same delegate twice keeps
            // one entry.
            return listeners.Add(listenerCallback);
        }

        public bool TryRemoveListener<TMessage>(NetworkMessageCallback listenerCallback)
                    where TMessage : NetworkMessage, new()
        {
            return TryRemoveListener<TMessage>(AllConnectionsKey, listenerCallback);
        }

        /// <summary>
        /// Removes the callback and prunes empty levels: an empty callback set drops its connection
        /// entry, and an empty connection table drops the type, its reader and, if connected, its
        /// handler. Returns false when the type, connection or callback is not found.
        /// </summary>
        public bool TryRemoveListener<TMessage>(int connectionId, NetworkMessageCallback listenerCallback)
            where TMessage : NetworkMessage, new()
        {
            var messageType = GetMessageType<TMessage>();

            var listenersRemoved = false;

            Dictionary<int, HashSet<NetworkMessageCallback>> connectionTable;
            HashSet<NetworkMessageCallback> messageListeners;
            if (_listeners.TryGetValue(messageType, out connectionTable)
                && connectionTable.TryGetValue(connectionId, out messageListeners))
            {
                listenersRemoved = messageListeners.Remove(listenerCallback);
                if (listenersRemoved)
                {
                    //If listeners HashSet is now empty, remove it
                    if (!messageListeners.Any()
                        && connectionTable.Remove(connectionId))
                    {
                        //If no more connection tables exist, remove the connection table from dictionary
                        if (!connectionTable.Any())
                        {
                            _listeners.Remove(messageType);
                            _readers.Remove(messageType);

                            if (_getIsConnected())
                            {
                                _unregisterHandler(messageType);
                            }
                        }
                    }
                }
            }

            return listenersRemoved;
        }

        public void UnregisterHandlers()
        {
            foreach (var messageType in _listeners.Keys)
            {
                _unregisterHandler(messageType);
            }
        }

        public void RegisterHandlers()
        {
            foreach (var messageType in _listeners.Keys)
            {
                _registerHandler(messageType, OnMessageReceived);
            }
        }

        /// <summary>
        /// Reads the message once, stamps it with the sending connection, then delivers it to
        /// all-connection listeners before the sender's own listeners; a callback present in both
        /// sets is called twice.
        /// </summary>
        private void OnMessageReceived(UnityEngine.Networking.NetworkMessage message)
        {
            var didSendMessage = false;

            var reader = _readers[message.msgType];
            var newMessage = reader.Read(message);
            newMessage.Connection = message.conn;

            Dictionary<int, HashSet<NetworkMessageCallback>> connectionTable;
            if (_listeners.TryGetValue(message.msgType, out connectionTable))
            {
                HashSet<NetworkMessageCallback> allConnectionListeners;
                if (connectionTable.TryGetValue(AllConnectionsKey, out allConnectionListeners))
                {
                    didSendMessage = true;
                    SendToListeners(allConnectionListeners, newMessage);
                }

                HashSet<NetworkMessageCallback> connectionListeners;
                if (connectionTable.TryGetValue(message.conn.connectionId, out connectionListeners))
                {
                    didSendMessage = true;
                    SendToListeners(connectionListeners, newMessage);
                }
            }

            if (!didSendMessage)
            {
                Debug.LogWarning($"Ignoring unhandled message type: {message.msgType}");
            }
        }

        /// <summary>
        /// Each listener is called synchronously in set order, with no exception handling here.
        /// </summary>
        private void SendToListeners(HashSet<NetworkMessageCallback> connectionListeners, NetworkMessage message)
        {
            // A copy is enumerated, so a listener may add or remove listeners for the same set.
            foreach (var listener in connectionListeners.ToList())
            {
                listener(message);
            }
        }

        public delegate void NetworkMessageCallback(NetworkMessage message);

        /// <summary>
        /// MessageType is an instance property, so a throwaway TMessage is built on every call to
        /// read it.
        /// </summary>
        private short GetMessageType<TMessage>()
            where TMessage : NetworkMessage, new()
        {
            //Construct a new instance of a message class to obtain a unique type identifier
            return new TMessage().MessageType;
        }
    }
}
