// Small replacement for the Photon PUN client, classic API (not PUN itself), written from the calls
// in src/. It talks to the server stand-in in stubs/PhotonServer over TCP, one tab-separated line a
// message, at the address that PHOTON_SERVER names (host:port; 127.0.0.1:5055 when unset). Incoming
// messages are handled on the main thread, in PhotonHandler.Update.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

/// <summary>
/// Reads server lines on a background thread into a queue that Update drains on the main thread,
/// changing the room, the views and the connection state and sending the scripts' callbacks; the
/// same Update streams owned views' state and pings.
/// </summary>
public enum ClientState
{
    PeerCreated, ConnectingToMasterserver, ConnectedToMaster, Joining, Joined, Disconnected
}

public enum PhotonTargets
{
    All
}

public class RoomOptions
{
    public byte MaxPlayers;
}

public class TypedLobby
{
}

public class Room
{
    internal SortedDictionary<int, PhotonPlayer> players = new SortedDictionary<int, PhotonPlayer>();
    public int PlayerCount => players.Count;
}

public class PhotonPlayer
{
    public int ID { get; internal set; }
    public string NickName { get; internal set; }
}

public struct PhotonMessageInfo
{
    public PhotonPlayer sender;
}

[AttributeUsage(AttributeTargets.Method)]
public class PunRPC : Attribute
{
}

public static class PhotonNetwork
{
    public static bool autoJoinLobby = true, autoCleanUpPlayerObjects = true;
    public static string playerName = "";
    public static ClientState connectionStateDetailed { get; private set; } = ClientState.PeerCreated;
    public static Room room { get; private set; }
    internal static PhotonPlayer player;

    /// <summary>The lowest actor ID in the room is the master client.</summary>
    public static bool isMasterClient => player != null && room.players.Keys.First() == player.ID;

    internal static readonly Dictionary<int, PhotonView> views = new Dictionary<int, PhotonView>();
    static readonly ConcurrentQueue<string> inbox = new ConcurrentQueue<string>();
    static readonly Stopwatch pingClock = new Stopwatch();
    static StreamWriter writer;
    static int lastViewId, ping;
    static float nextSerialize, nextPing;

    public static bool ConnectUsingSettings(string gameVersion)
    {
        var address = (Environment.GetEnvironmentVariable("PHOTON_SERVER") ?? "127.0.0.1:5055").Split(':');
        connectionStateDetailed = ClientState.ConnectingToMasterserver;
        try
        {
            var stream = new TcpClient(address[0], int.Parse(address[1])) { NoDelay = true }.GetStream();
            writer = new StreamWriter(stream) { AutoFlush = true, NewLine = "\n" };
            var reader = new StreamReader(stream);
            new Thread(() => Receive(reader)) { IsBackground = true }.Start();
        }
        catch (SocketException e)
        {
            connectionStateDetailed = ClientState.Disconnected;
            Debug.LogError("No Photon server answers at " + string.Join(":", address) + ": " + e.Message);
            return false;
        }
        new GameObject("PhotonMono").AddComponent<PhotonHandler>();
        Send("hello", gameVersion);
        return true;
    }

    static void Receive(StreamReader reader)
    {
        try
        {
            for (string line; (line = reader.ReadLine()) != null;)
            {
                // The round trip is measured where the answer arrives.
                if (line == "pong") ping = (int)pingClock.ElapsedMilliseconds;
                else inbox.Enqueue(line);
            }
        }
        catch (IOException)
        {
        }
        inbox.Enqueue("closed");
    }

    static void Send(params object[] fields)
    {
        try
        {
            writer?.WriteLine(string.Join("\t", fields));
        }
        catch (IOException)
        {
        }
    }

    public static bool JoinRandomRoom()
    {
        if (connectionStateDetailed != ClientState.ConnectedToMaster)
        {
            Debug.LogError("JoinRandomRoom needs a connection to the master server, not " + connectionStateDetailed);
            return false;
        }
        connectionStateDetailed = ClientState.Joining;
        Send("random", playerName);
        return true;
    }

    /// <summary>
    /// PUN returns false unless the client is on the master server, but this stub sends the request
    /// in any state. It ignores the lobby argument, and it broadcasts no OnCreatedRoom before
    /// OnJoinedRoom.
    /// </summary>
    public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
    {
        connectionStateDetailed = ClientState.Joining;
        Send("create", playerName, roomOptions.MaxPlayers, roomName);
        return true;
    }

    public static int GetPing() => ping;

    /// <summary>
    /// The group argument is ignored, so every object goes to everyone in the room; in PUN it picks
    /// an interest group.
    /// </summary>
    public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group)
    {
        var viewId = player.ID * 1000 + ++lastViewId;
        Send("inst", viewId, prefabName, Encode(position), Encode(rotation));
        return Make(player, viewId, prefabName, position, rotation);
    }

    static GameObject Make(PhotonPlayer owner, int viewId, string prefabName, Vector3 position, Quaternion rotation)
    {
        var go = Object.Instantiate((GameObject)Resources.Load(prefabName), position, rotation);
        var view = go.GetComponent<PhotonView>();
        view.viewID = viewId;
        view.owner = owner;
        views[viewId] = view;
        go.Send("OnPhotonInstantiate", new PhotonMessageInfo { sender = owner });
        return go;
    }

    internal static void SendRpc(int viewId, string methodName, object[] parameters) =>
        Send("rpc", viewId, methodName, string.Join("\t", parameters.Select(Encode)));

    /// <summary>
    /// Handles what has arrived, sends the owned views' state ten times a second and measures the
    /// ping once a second.
    /// </summary>
    internal static void Update()
    {
        bool made = false;
        while (inbox.TryPeek(out var line))
        {
            var f = line.Split('\t');
            // Ships made from the room's cache get a frame to be in place before OnJoinedRoom.
            if (f[0] == "joined" && made) break;
            inbox.TryDequeue(out _);
            switch (f[0])
            {
                // PUN then calls OnJoinedLobby when autoJoinLobby is set and OnConnectedToMaster
                // otherwise. This stub broadcasts neither and never reads autoJoinLobby.
                case "master":
                    connectionStateDetailed = ClientState.ConnectedToMaster;
                    break;
                case "failed":
                    connectionStateDetailed = ClientState.ConnectedToMaster;
                    Engine.Broadcast("OnPhotonRandomJoinFailed");
                    break;
                // PUN calls OnPhotonPlayerConnected for a newcomer, but this stub only rebuilds
                // the player list.
                case "players":
                    var old = room?.players ?? new SortedDictionary<int, PhotonPlayer>();
                    room = room ?? new Room();
                    room.players = new SortedDictionary<int, PhotonPlayer>();
                    for (int i = 1; i < f.Length; i += 2)
                    {
                        var id = int.Parse(f[i]);
                        room.players[id] = old.TryGetValue(id, out var known) ? known : new PhotonPlayer { ID = id, NickName = f[i + 1] };
                    }
                    break;
                case "joined":
                    player = room.players[int.Parse(f[1])];
                    connectionStateDetailed = ClientState.Joined;
                    Engine.Broadcast("OnJoinedRoom");
                    break;
                case "inst":
                    Make(room.players[int.Parse(f[1])], int.Parse(f[2]), f[3], (Vector3)Decode(f[4]), (Quaternion)Decode(f[5]));
                    made = true;
                    break;
                case "rpc":
                    if (views.TryGetValue(int.Parse(f[2]), out var target))
                        target.gameObject.Send(f[3], f.Skip(4).Select(Decode).ToArray());
                    break;
                case "ser":
                    if (views.TryGetValue(int.Parse(f[2]), out var observed))
                        observed.gameObject.Send("OnPhotonSerializeView", new PhotonStream(false, f.Skip(3).Select(Decode).ToList()), new PhotonMessageInfo { sender = observed.owner });
                    break;
                // PUN also calls OnPhotonPlayerDisconnected here, which this stub does not.
                case "left":
                    if (autoCleanUpPlayerObjects)
                        views.Values.Where(v => v.owner.ID == int.Parse(f[1])).ToList().ForEach(v => Object.Destroy(v.gameObject));
                    break;
                // PUN calls OnConnectionFail or OnDisconnectedFromPhoton, but this stub only
                // changes the state.
                case "closed":
                    connectionStateDetailed = ClientState.Disconnected;
                    writer = null;
                    break;
            }
        }
        if (Time.time >= nextSerialize && player != null)
        {
            nextSerialize = Time.time + 0.1f;
            foreach (var view in views.Values.Where(v => v.isMine && v.gameObject).ToList())
            {
                var stream = new PhotonStream(true, new List<object>());
                view.gameObject.Send("OnPhotonSerializeView", stream, new PhotonMessageInfo { sender = player });
                Send("ser", view.viewID, string.Join("\t", stream.data.Select(Encode)));
            }
        }
        if (Time.time >= nextPing)
        {
            nextPing = Time.time + 1;
            pingClock.Restart();
            Send("ping");
        }
    }

    static string Number(float f) => f.ToString("R", CultureInfo.InvariantCulture);

    /// <summary>Each value travels as a type letter and its text: ints and enums, floats, bools,
    /// strings, null, Vector3 and Quaternion.</summary>
    static string Encode(object value)
    {
        switch (value)
        {
            case null: return "n";
            case string s: return "s" + s;
            case bool b: return b ? "b1" : "b0";
            case float f: return "f" + Number(f);
            case Vector3 v: return "v" + Number(v.x) + "," + Number(v.y) + "," + Number(v.z);
            case Quaternion q: return "q" + Number(q.x) + "," + Number(q.y) + "," + Number(q.z) + "," + Number(q.w);
            // Any other value, such as a byte, short or double, becomes an int here and arrives as
            // one; PUN keeps these types.
            default: return "i" + Convert.ToInt32(value);
        }
    }

    static object Decode(string text)
    {
        var body = text.Substring(1);
        switch (text[0])
        {
            case 'n': return null;
            case 's': return body;
            case 'b': return body == "1";
            case 'i': return int.Parse(body);
        }
        var n = body.Split(',').Select(x => float.Parse(x, CultureInfo.InvariantCulture)).ToArray();
        return text[0] == 'f' ? n[0] : text[0] == 'v' ? new Vector3(n[0], n[1], n[2]) : (object)new Quaternion(n[0], n[1], n[2], n[3]);
    }
}

/// <summary>The object that PUN keeps in the scene to run the network on the main thread.</summary>
public class PhotonHandler : MonoBehaviour
{
    private void Update()
    {
        PhotonNetwork.Update();
    }
}
