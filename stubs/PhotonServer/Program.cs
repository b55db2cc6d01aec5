// Stand-in for the Photon server (not Photon's server): it listens on the loopback address, at the
// port that PHOTON_SERVER names (host:port; 5055 when unset, 0 for a free one), holds rooms, their
// actors and cached instantiations, and passes the clients' messages on to the others in their room.
// The protocol is that of stubs/Photon: one tab-separated line a message.
using System.Net;
using System.Net.Sockets;

var setting = Environment.GetEnvironmentVariable("PHOTON_SERVER") ?? "127.0.0.1:5055";
var listener = new TcpListener(IPAddress.Loopback, int.Parse(setting.Split(':')[1]));
listener.Start();
Console.WriteLine("Photon server stand-in listening on " + listener.LocalEndpoint);
var rooms = new List<Room>();
var gate = new object();
while (true)
{
    var client = listener.AcceptTcpClient();
    new Thread(() => Serve(client)) { IsBackground = true }.Start();
}

void Serve(TcpClient client)
{
    client.NoDelay = true;
    var reader = new StreamReader(client.GetStream());
    var me = new Actor(new StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\n" });
    Room room = null;
    try
    {
        for (string line; (line = reader.ReadLine()) != null;)
        {
            var f = line.Split('\t');
            lock (gate)
            {
                switch (f[0])
                {
                    case "hello":
                        me.Version = f[1];
                        Console.WriteLine("client connected with game version " + me.Version);
                        me.Send("master");
                        break;
                    case "ping":
                        me.Send("pong");
                        break;
                    case "random":
                        room = rooms.FirstOrDefault(r => r.Version == me.Version && r.Actors.Count < r.MaxPlayers);
                        if (room == null) me.Send("failed");
                        else Enter(room, me, f[1]);
                        break;
                    case "create":
                        room = new Room { Name = f[3] != "" ? f[3] : "room" + (rooms.Count + 1), Version = me.Version, MaxPlayers = int.Parse(f[2]) };
                        rooms.Add(room);
                        Enter(room, me, f[1]);
                        break;
                    default:
                        if (room == null) break;
                        // inst, rpc and ser go to the others with the sender's actor ID; inst is cached
                        // for those who join later.
                        var passed = f[0] + "\t" + me.Id + line.Substring(f[0].Length);
                        if (f[0] == "inst") room.Cache.Add((me, passed));
                        room.Actors.Where(a => a != me).ToList().ForEach(a => a.Send(passed));
                        break;
                }
            }
        }
    }
    catch (IOException)
    {
    }
    lock (gate)
    {
        if (room == null) return;
        room.Actors.Remove(me);
        room.Cache.RemoveAll(c => c.Owner == me);
        room.Actors.ForEach(a => a.Send("left\t" + me.Id));
        SendPlayers(room);
        if (room.Actors.Count == 0) rooms.Remove(room);
        Console.WriteLine(me.Name + " left " + room.Name);
    }
}

void Enter(Room room, Actor me, string name)
{
    me.Id = ++room.LastActorId;
    me.Name = name;
    room.Actors.Add(me);
    Console.WriteLine(name + " joined " + room.Name + " as actor " + me.Id);
    SendPlayers(room);
    room.Cache.ForEach(c => me.Send(c.Line));
    me.Send("joined\t" + me.Id);
}

void SendPlayers(Room room) =>
    room.Actors.ForEach(a => a.Send("players" + string.Concat(room.Actors.Select(o => "\t" + o.Id + "\t" + o.Name))));

class Room
{
    public string Name, Version;
    public int MaxPlayers, LastActorId;
    public List<Actor> Actors = new();
    public List<(Actor Owner, string Line)> Cache = new();
}

class Actor(StreamWriter writer)
{
    public string Version, Name;
    public int Id;

    public void Send(string line)
    {
        try
        {
            writer.WriteLine(line);
        }
        catch (IOException)
        {
        }
    }
}
