// Stand-in for Unity's UnityEngine.Networking (not Unity's code): one host process, server and local client at once.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine.Networking
{
    // On the host a command simply runs.
    [AttributeUsage(AttributeTargets.Method)]
    public class CommandAttribute : Attribute
    {
    }

    public struct NetworkInstanceId
    {
        public NetworkInstanceId(uint value)
        {
            Value = value;
        }

        public uint Value { get; }

        public static bool operator ==(NetworkInstanceId a, NetworkInstanceId b) => a.Value == b.Value;
        public static bool operator !=(NetworkInstanceId a, NetworkInstanceId b) => a.Value != b.Value;
        public override string ToString() => Value.ToString();
    }

    public class NetworkIdentity : Component
    {
        public NetworkInstanceId netId;
        public bool isServer;
        public bool isLocalPlayer;
        public bool hasAuthority;
        public NetworkConnection connectionToClient = new NetworkConnection();
    }

    // The host's own connection: server and client share one clock.
    public class NetworkConnection
    {
        public int hostId = -1;
        public int connectionId;
    }

    public static class NetworkTransport
    {
        public static int GetNetworkTimestamp() => (int)(Time.now * 1000);

        public static int GetRemoteDelayTimeMS(int hostId, int connectionId, int remoteTime, out byte error)
        {
            error = 0;
            return GetNetworkTimestamp() - remoteTime;
        }
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        NetworkIdentity identity => GetComponent<NetworkIdentity>();
        public NetworkInstanceId netId => identity.netId;
        public bool isServer => identity.isServer;
        public bool isLocalPlayer => identity.isLocalPlayer;
        public bool hasAuthority => identity.hasAuthority;
        public NetworkConnection connectionToClient => identity.connectionToClient;
    }

    public static class NetworkServer
    {
        internal static uint lastId;

        // The next netId, with the server's authority.
        public static void Spawn(GameObject obj)
        {
            // Spawn here only numbers the identity and sets its server flags; Unity's
            // NetworkServer.Spawn also sends the object to connected clients.
            NetworkIdentity identity = obj.GetComponent<NetworkIdentity>();
            identity.netId = new NetworkInstanceId(++lastId);
            identity.isServer = identity.hasAuthority = true;
        }

        public static void Destroy(GameObject obj) => Object.Destroy(obj);
    }

    public class NetworkManager : MonoBehaviour
    {
        public int networkPort = 7777;
    }

    public class NetworkWriter
    {
        internal readonly BinaryWriter writer = new BinaryWriter(new MemoryStream());

        public void Write(NetworkInstanceId value) => writer.Write(value.Value);
        public void Write(bool value) => writer.Write(value);
    }

    public class NetworkReader
    {
        readonly BinaryReader reader;

        public NetworkReader(NetworkWriter writer)
        {
            reader = new BinaryReader(new MemoryStream(((MemoryStream)writer.writer.BaseStream).ToArray()));
        }

        public NetworkInstanceId ReadNetworkId() => new NetworkInstanceId(reader.ReadUInt32());
        public bool ReadBoolean() => reader.ReadBoolean();
    }

    // Items come back through SerializeItem and DeserializeItem, as on the wire.
    public abstract class SyncListStruct<T> : IEnumerable<T> where T : struct
    {
        public enum Operation
        {
            OP_ADD,
            OP_REMOVEAT
        }

        public delegate void SyncListChanged(Operation op, int itemIndex);

        readonly List<T> items = new List<T>();
        public SyncListChanged Callback;

        public abstract void SerializeItem(NetworkWriter writer, T item);
        public abstract T DeserializeItem(NetworkReader reader);

        public int Count => items.Count;
        public T this[int index] => items[index];
        public int IndexOf(T item) => items.IndexOf(item);

        public void Add(T item)
        {
            NetworkWriter writer = new NetworkWriter();
            SerializeItem(writer, item);
            items.Add(DeserializeItem(new NetworkReader(writer)));
            Callback?.Invoke(Operation.OP_ADD, items.Count - 1);
        }

        public void RemoveAt(int index)
        {
            items.RemoveAt(index);
            Callback?.Invoke(Operation.OP_REMOVEAT, index);
        }

        public IEnumerator<T> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
