using System.Diagnostics;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;
using Vector2 = UnityEngine.Vector2;

/// <summary>
/// The jobs of shared/JOBS.md, played as a player plays them: the server stand-in and the host
/// program run as their own processes, and each test types into the clients and reads their screens.
/// </summary>
public class JobTests
{
    static readonly float[] spawnXs = { -15, -5, 5, 15 };

    [Fact]
    public void ClientShowsVersionAndConnectsWithGameVersion()
    {
        using var server = new Server();
        var client = server.Client();
        Assert.Contains("text: v.0.14", client.Run("1"));
        Assert.Equal("client connected with game version 0.14", server.Process.Line());

        var closed = new TcpListener(IPAddress.Loopback, 0);
        closed.Start();
        var address = closed.LocalEndpoint.ToString();
        closed.Stop();
        using var alone = new GameProcess("Host.dll", address);
        var screen = alone.Run("5");
        Assert.Contains("Error: No Photon server answers at " + address, screen);
        Assert.Contains("overlay: Disconnected", screen);
    }

    [Fact]
    public void PlayAloneThenQuit()
    {
        using var server = new Server();
        var client = server.Client();
        Assert.Contains("text: Join", client.Run("1"));
        server.Join(client, "alice");
        var screen = client.Run("2");
        Assert.Contains("overlay: players: 1", screen);
        Assert.Matches(@"overlay: PING: \d+", screen);
        Assert.DoesNotContain("text: Join", screen);
        Assert.Contains("text: alice: 0 best: 0", screen);
        var ship = Ship(screen, "alice");
        Assert.Contains(ship.X, spawnXs);
        Assert.Equal(0, ship.Y);
        Assert.Equal("blue", ship.Colour);

        // The model tilts to -5 degrees, rocks up to 10 and comes back.
        var rolls = Enumerable.Range(0, 40).Select(_ => Ship(client.Run("10"), "alice").Roll).ToList();
        Assert.InRange(rolls.Min(), -5.05f, -4.5f);
        Assert.InRange(rolls.Max(), 9f, 10.05f);
        Assert.True(rolls.IndexOf(rolls.Min()) < rolls.IndexOf(rolls.Max()) && rolls.Last() < 9);

        client.Run("1 Escape");
        Assert.True(client.Exited);
    }

    [Fact]
    public void SailTurnFireAndRunAground()
    {
        using var server = new Server();
        var client = server.Client();
        server.Join(client, "alice");

        var shot = client.Run("1 UpArrow");
        Assert.Contains("sound shoot0 from alice", shot);
        Assert.Contains("balls 1", shot);
        Assert.Contains("balls 0", client.Run("90"));

        var left = client.Run("40 inputTurnLeft");
        Assert.Equal(-36, Signed(Ship(left, "alice").Heading), 1.0);
        Assert.Equal(-30, Camera(left));
        var right = client.Run("40 inputTurnRight");
        Assert.Equal(0, Signed(Ship(right, "alice").Heading), 1.0);
        Assert.InRange(Camera(right), 10, 30);
        Assert.InRange(Camera(client.Run("40")), -1, 1);

        // A sail is raised one at a time, blocked while it grows, and lowered last first.
        client.Run("1 inputSetSail");
        var growing = Ship(client.Run("24 inputSetSail"), "alice").Sails;
        Assert.InRange(growing[0], 0.3f, 0.9f);
        Assert.Equal(new[] { 0.2f, 0.2f }, growing.Skip(1));
        var oneSail = Ship(client.Run("40"), "alice");
        Assert.Equal(new[] { 1f, 0.2f, 0.2f }, oneSail.Sails);
        var oneSailSpeed = Ship(client.Run("50"), "alice").Z - oneSail.Z;
        Assert.Equal(5, oneSailSpeed, 0.5);
        client.Run("1 inputSetSail");
        var twoSails = Ship(client.Run("55"), "alice");
        Assert.Equal(new[] { 1f, 1f, 0.2f }, twoSails.Sails);
        Assert.Equal(10, Ship(client.Run("50"), "alice").Z - twoSails.Z, 0.5);
        client.Run("1 inputUnsetSail");
        Assert.Equal(new[] { 1f, 0.2f, 0.2f }, Ship(client.Run("55"), "alice").Sails);

        var aground = client.RunUntil(s => s.Contains("Died!"), "50 inputSetSail");
        Assert.Contains("Died! Killer ID: -1", aground);
        Assert.Contains("sound destroy from alice", aground);
        var sinking = client.Run("40 inputUnsetSail");
        Assert.True(Ship(sinking, "alice").Y < -1);
        Assert.Contains("text: alice: 0 best: 0", sinking);
    }

    [Fact]
    public void SecondPlayerSailsIntoTheFirstAndLeaves()
    {
        using var server = new Server();
        var (alice, bob, onAlice, onBob) = server.Meet();
        foreach (var screen in new[] { onBob, onAlice })
        {
            Assert.Contains("overlay: players: 2", screen);
            Assert.Equal("blue", Ship(screen, "alice").Colour);
            Assert.Equal("green", Ship(screen, "bob").Colour);
            Assert.Contains("text: alice: 0 best: 0", screen);
            Assert.Contains("text: bob: 0 best: 0", screen);
        }

        var toAlice = Ship(onBob, "alice").X > Ship(onBob, "bob").X ? 90 : -90;
        bob.Run("100 " + (toAlice > 0 ? "inputTurnRight" : "inputTurnLeft"));
        bob.Run("1 inputSetSail");
        var seen = alice.RunUntil(s => Ship(s, "bob").Sails[0] == 1 && Ship(s, "alice").Hp < 200);
        var bobSeen = Ship(seen, "bob");
        Assert.Equal(toAlice, Signed(bobSeen.Heading), 1.0);
        Assert.NotEqual(Ship(onAlice, "bob").X, bobSeen.X);
        // Bob sails through Alice: four collider pairs touch, each an impact of 15 that each ship takes once.
        var passed = bob.RunUntil(s => (Ship(s, "bob").X - Ship(s, "alice").X) * Math.Sign(toAlice) > 7);
        Assert.Equal((140f, 140f), (Ship(passed, "alice").Hp, Ship(passed, "bob").Hp));
        Assert.True(Ship(alice.Run("10"), "bob").Hp < 200);

        bob.Run("1 Escape");
        Assert.True(bob.Exited);
        alice.RunUntil(s => s.Contains("players: 1"));
        var left = alice.Run("1");
        Assert.DoesNotContain("ship bob", left);
        Assert.DoesNotContain("text: bob", left);
    }

    [Fact]
    public void BroadsidesSinkAndScore()
    {
        using var server = new Server();
        var (alice, bob, _, onBob) = server.Meet();

        // Bob is not the master client: the hits of his balls are found on Alice's.
        var towardAlice = Toward(onBob, "bob", "alice");
        var shot = bob.Run("1 " + towardAlice);
        Assert.Contains("sound shoot0 from bob", shot);
        Assert.Contains("balls 2", shot);
        Assert.DoesNotContain("sound shoot", bob.Run("10 " + towardAlice));
        var hit = alice.RunUntil(s => Ship(s, "alice").Hp == 90);
        Assert.Contains("sound shoot2 from bob", hit);
        Assert.Contains("Damage: 55", hit);
        Assert.Contains("sound hit from alice", hit);
        Assert.Contains("hit effects 2", hit);
        Assert.Contains("hit effects 0", alice.Run("60"));
        bob.RunUntil(s => Ship(s, "alice").Hp == 90);

        bob.Run("100");
        bob.Run("1 " + towardAlice);
        var sunk = alice.RunUntil(s => s.Contains("Died! Killer ID: 2"));
        Assert.Contains("sound destroy from alice", sunk);
        foreach (var client in new[] { alice, bob })
            Assert.Matches("text: bob: 1 best: 1\ntext: alice: 0 best: 0", client.RunUntil(s => s.Contains("bob: 1")));
        var dead = Ship(alice.Run("30 inputSetSail"), "alice");
        Assert.True(dead.Y < -1);
        Assert.Equal(0.2f, dead.Sails[0]);

        var back = alice.RunUntil(s => Ship(s, "alice").Hp == 200);
        var respawned = Ship(alice.Run("10"), "alice");
        Assert.Contains(respawned.X, spawnXs);
        Assert.NotEqual(Ship(back, "bob").X, respawned.X);
        Assert.Equal(0, respawned.Y);
        Assert.Equal(new[] { 0.2f, 0.2f, 0.2f }, respawned.Sails);

        // Alice sinks Bob: his score goes back to 0, his best stays.
        var screen = alice.Run("1");
        alice.Run("1 " + Toward(screen, "alice", "bob"));
        alice.Run("110");
        alice.Run("1 " + Toward(screen, "alice", "bob"));
        var board = bob.RunUntil(s => Ship(s, "bob").Hp == 200 && s.Contains("alice: 1"));
        Assert.Matches("text: alice: 1 best: 1\ntext: bob: 0 best: 1", board);
        Assert.DoesNotContain("Damage: 55", bob.Output);
    }

    [Fact]
    public void InterceptionPoint()
    {
        var met = InterceptionCourse.calculateInterceptionPoint(new Vector2(10, 0), new Vector2(0, 0), new Vector2(0, 0), 2).Value;
        Assert.Equal((10f, 0f), (met.x, met.y));
        var closing = InterceptionCourse.calculateInterceptionPoint(new Vector2(10, 0), new Vector2(-1, 0), new Vector2(0, 0), 1).Value;
        Assert.Equal((5f, 0f), (closing.x, closing.y));
        Assert.Null(InterceptionCourse.calculateInterceptionPoint(new Vector2(10, 0), new Vector2(0, 3), new Vector2(0, 0), 1));
        Assert.Null(InterceptionCourse.calculateInterceptionPoint(new Vector2(10, 0), new Vector2(1, 0), new Vector2(0, 0), 1));
    }

    static string Toward(string screen, string from, string to) => Ship(screen, to).X > Ship(screen, from).X ? "RightArrow" : "LeftArrow";

    static int Camera(string screen) => int.Parse(Regex.Match(screen, @"camera (-?\d+)").Groups[1].Value);

    static float Signed(float angle) => angle > 180 ? angle - 360 : angle;

    record ShipView(float X, float Y, float Z, float Heading, float[] Sails, string Colour, float Hp, float Roll);

    /// <summary>The ship as the last screen in the text shows it.</summary>
    static ShipView Ship(string screen, string name)
    {
        var m = Regex.Matches(screen, $@"ship {name} at \((\S+), (\S+), (\S+)\) heading (\S+) sails (\S+) (\S+) (\S+) colour (\S+) hp (\S+) roll (\S+)").Last();
        float F(int i) => float.Parse(m.Groups[i].Value, CultureInfo.InvariantCulture);
        return new ShipView(F(1), F(2), F(3), F(4), new[] { F(5), F(6), F(7) }, m.Groups[8].Value, F(9), F(10));
    }
}

/// <summary>The server stand-in and the clients started against it, all ended with it.</summary>
sealed class Server : IDisposable
{
    public readonly GameProcess Process = new GameProcess("PhotonServer.dll", "127.0.0.1:0");
    readonly List<GameProcess> clients = new List<GameProcess>();
    readonly string address;

    public Server()
    {
        address = Process.Line().Split(' ').Last();
    }

    public GameProcess Client()
    {
        var client = new GameProcess("Host.dll", address);
        clients.Add(client);
        client.RunUntil(s => s.Contains("overlay: ConnectedToMaster"), "1");
        return client;
    }

    public string Join(GameProcess client, string name)
    {
        client.Run("join " + name);
        return client.RunUntil(s => s.Contains("overlay: Joined") && s.Contains("ship " + name));
    }

    /// <summary>Alice joins, then Bob; returns once each client shows the other's ship.</summary>
    public (GameProcess alice, GameProcess bob, string onAlice, string onBob) Meet()
    {
        var alice = Client();
        Join(alice, "alice");
        var bob = Client();
        Join(bob, "bob");
        var onBob = bob.RunUntil(s => s.Contains("ship alice") && s.Contains("ship bob"));
        return (alice, bob, alice.RunUntil(s => s.Contains("ship bob")), onBob);
    }

    public void Dispose()
    {
        clients.ForEach(c => c.Dispose());
        Process.Dispose();
    }
}

sealed class GameProcess : IDisposable
{
    readonly Process process;
    readonly StringBuilder output = new StringBuilder();

    public GameProcess(string dll, string server)
    {
        var info = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, dll)) { RedirectStandardInput = true, RedirectStandardOutput = true };
        info.Environment["PHOTON_SERVER"] = server;
        process = System.Diagnostics.Process.Start(info);
    }

    public string Output => output.ToString();
    public bool Exited => process.WaitForExit(10000);

    public string Line()
    {
        // Read on the test's own thread: with reads on the thread pool, a starved pool held them back.
        var line = process.StandardOutput.ReadLine();
        output.AppendLine(line);
        return line;
    }

    /// <summary>Types a line and returns what is printed up to the end of the next screen.</summary>
    public string Run(string command)
    {
        process.StandardInput.WriteLine(command);
        var text = new StringBuilder();
        for (var line = Line(); line != null && line != "=="; line = Line()) text.Append(line).Append('\n');
        return text.ToString();
    }

    /// <summary>Runs frames until the screen shows what is asked; returns all that was printed.</summary>
    public string RunUntil(Func<string, bool> shown, string command = "10")
    {
        var text = new StringBuilder();
        for (int i = 0; i < 100; i++)
        {
            var screen = Run(command);
            text.Append(screen);
            if (shown(screen)) return text.ToString();
        }
        throw new Exception("not shown in time:\n" + text);
    }

    public void Dispose()
    {
        if (!process.HasExited) process.Kill();
    }
}
