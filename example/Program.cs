// The host program: it does the engine's part for the game and no more. It builds the scene and the
// prefabs that the scripts expect (art is a blank placeholder), runs the frames in real time, 50 a
// second, takes the player's keys from standard input and prints what the screen shows.
//   join NAME      types NAME into the login field and presses Join
//   N [KEY ...]    runs N frames with those keys or buttons held, each pressed down in the first
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

static class Program
{
    static void Main()
    {
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        BuildScene();
        var lines = new BlockingCollection<string>();
        new Thread(() =>
        {
            for (string line; (line = Console.ReadLine()) != null;) lines.Add(line);
            lines.CompleteAdding();
        }) { IsBackground = true }.Start();

        var clock = Stopwatch.StartNew();
        void Frame(string[] keys, bool pressed)
        {
            Input.SetFrame(keys, pressed);
            Engine.RunFrame();
            Thread.Sleep(Math.Max(0, 20 - (int)clock.ElapsedMilliseconds));
            clock.Restart();
        }

        // The scene loads in the first frame, before any input.
        Frame(new string[0], false);
        // Between lines the game goes on with no key held; a frame's time is spent waiting for one.
        while (!Application.quitting)
        {
            if (!lines.TryTake(out var line, 20))
            {
                if (lines.IsCompleted) break;
                Frame(new string[0], false);
                continue;
            }
            var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) continue;
            if (words[0] == "join")
            {
                NetworkManager.Instance.loginField.text = line.Trim().Substring(4).Trim();
                NetworkManager.Instance.JoinRoom();
            }
            else
            {
                for (int i = 0; i < int.Parse(words[0]) && !Application.quitting; i++)
                    Frame(words.Skip(1).ToArray(), i == 0);
            }
            PrintScreen();
        }
    }

    static void PrintScreen()
    {
        GUILayout.labels.ForEach(label => Console.WriteLine("overlay: " + label));
        foreach (var text in Object.FindObjectsOfType<Text>().Where(t => t.text != ""))
            Console.WriteLine("text: " + text.text);
        foreach (var player in Object.FindObjectsOfType<Player>().Where(p => p.GetComponent<PlayerController>().model.activeSelf))
        {
            var sails = player.GetComponentsInChildren<MeshRenderer>();
            var roll = player.GetComponent<PlayerController>().model.transform.localEulerAngles.z;
            Console.WriteLine($"ship {player.name} at {player.transform.position} heading {player.transform.eulerAngles.y:0}"
                + $" sails {string.Join(" ", sails.Select(s => s.transform.localScale.y.ToString("0.0")))} colour {sails[0].material?.name}"
                + $" hp {player.GetComponent<ShipHealthScript>().Health:0} roll {Signed(roll):0.0}");
        }
        Console.WriteLine($"balls {Object.FindObjectsOfType<ProjectileScript>().Length} hit effects {Object.FindObjectsOfType<WoodImpactScript>().Length}");
        Console.WriteLine($"camera {Signed(GameObject.Find("CameraHook").transform.localEulerAngles.y):0}");
        Console.WriteLine("==");
    }

    static float Signed(float angle) => angle > 180 ? angle - 360 : angle;

    static void BuildScene()
    {
        var network = new GameObject("NetworkManager").AddComponent<NetworkManager>();
        network.loginScreen = new GameObject("LoginScreen");
        network.loginField = network.loginScreen.AddComponent<InputField>();
        Child(network.loginScreen, "JoinButton").AddComponent<Text>().text = "Join";
        // The game screen is loaded active, so that the leaderboard is awake when the room's ships
        // arrive; joining shows it again.
        network.gamescreen = new GameObject("GameScreen");
        var leaderboard = Child(network.gamescreen, "Leaderboard");
        leaderboard.AddComponent<LeaderboardScript>();
        for (int i = 0; i < 4; i++) Child(leaderboard, "Score").AddComponent<Text>();
        network.versionInfo = new GameObject("VersionInfo");
        network.versionInfo.AddComponent<Text>();

        new GameObject("PlayerManager").AddComponent<PlayerManager>();
        Set(new GameObject("SoundManager").AddComponent<SoundManager>(),
            "shootClips", new[] { Clip("shoot0"), Clip("shoot1"), Clip("shoot2") }, "hitClip", Clip("hit"), "destroyClip", Clip("destroy"));
        new GameObject("GUI").AddComponent<GUIScript>();
        new GameObject("ScoreManager").AddComponent<ScoreManager>();
        new GameObject("CameraHook");

        // Spawn points in a row, all facing the same way, so that a broadside from one crosses the
        // others; the land lies ahead of them. The row keeps away from the origin, toward which a
        // remote ship drifts until its first pose arrives, so that it crosses no other ship.
        for (int i = 0; i < 4; i++)
        {
            var spawn = new GameObject("SpawnPoint") { tag = "spawnPoint" };
            spawn.transform.position = new Vector3(10 * i - 15, 0.5f, 50);
            spawn.AddComponent<SpawnPoint>();
            Set(spawn.AddComponent<SphereCollider>(), "isTrigger", true, "radius", 2f);
        }
        var land = new GameObject("Land");
        land.transform.position = new Vector3(0, 0, 150);
        land.AddComponent<BoxCollider>().size = new Vector3(40, 4, 40);

        Resources.AddPrefab("playerObj", Ship());
    }

    static GameObject Ship()
    {
        var ball = new GameObject("Ball");
        ball.AddComponent<Rigidbody>();
        Set(ball.AddComponent<SphereCollider>(), "isTrigger", true, "radius", 0.3f);
        Set(ball.AddComponent<ProjectileScript>(), "projectileVelocity", 30f, "baseGravityCooldown", 1f);
        Resources.AddPrefab(null, ball);
        var impact = new GameObject("WoodImpact");
        impact.AddComponent<WoodImpactScript>().despawnTime = 1;
        Resources.AddPrefab(null, impact);

        var ship = new GameObject("playerObj");
        ship.AddComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezePositionY;
        ship.AddComponent<BoxCollider>().size = new Vector3(2, 2, 6);
        Set(ship.AddComponent<CapsuleCollider>(), "radius", 1f, "height", 6f);
        ship.AddComponent<PhotonView>();
        // The model comes hidden until the ship is shown where it is.
        var model = Child(ship, "model");
        model.SetActive(false);
        Set(model.AddComponent<ShipModelAnimation>(), "shipModel", model);
        Set(ship.AddComponent<Player>(), "playerMaterials", new[] { Paint("red", 1, 0, 0), Paint("blue", 0, 0, 1), Paint("green", 0, 1, 0), Paint("yellow", 1, 1, 0) });
        Set(ship.AddComponent<PlayerController>(), "model", model, "positionLimiters", new List<PositionLimiter> { ship.AddComponent<PositionLimiter>() });
        Set(ship.AddComponent<PlayerCannonController>(), "projectilePrefab", ball, "cannonAudioSource", ship.AddComponent<AudioSource>());
        Set(ship.AddComponent<ShipHealthScript>(), "particleEffect", impact, "hitAudioSource", ship.AddComponent<AudioSource>());
        ship.AddComponent<ShipMovementScript>();
        for (int i = 0; i < 3; i++)
        {
            var sail = Child(model, "sail");
            sail.transform.localScale = new Vector3(1, 0.2f, 1);
            sail.AddComponent<MeshRenderer>();
            Set(ship.AddComponent<Sail>(), "sailModel", sail);
        }
        // Each cannon is turned so that its right, along which a ball leaves, points outward.
        foreach (var (side, x, z, yaw) in new[] {
            (CannonScript.CannonSide.Left, -1.5f, -1.5f, 180f), (CannonScript.CannonSide.Left, -1.5f, 1.5f, 180f),
            (CannonScript.CannonSide.Right, 1.5f, -1.5f, 0f), (CannonScript.CannonSide.Right, 1.5f, 1.5f, 0f),
            (CannonScript.CannonSide.Front, 0f, 3.5f, 270f) })
        {
            var cannon = Child(ship, "cannon");
            cannon.transform.localPosition = new Vector3(x, 1, z);
            cannon.transform.localRotation = Quaternion.Euler(0, yaw, 0);
            Set(cannon.AddComponent<CannonScript>(), "side", side, "projectilePrefab", ball);
        }
        return ship;
    }

    static GameObject Child(GameObject parent, string name)
    {
        var child = new GameObject(name);
        child.transform.parent = parent.transform;
        return child;
    }

    static AudioClip Clip(string name) => new AudioClip { name = name };

    static Material Paint(string name, float r, float g, float b) => new Material { name = name, color = new Color(r, g, b) };

    /// <summary>Sets fields by name, private ones too, as the engine loads a scene's serialized values.</summary>
    static T Set<T>(T target, params object[] namesAndValues)
    {
        for (int i = 0; i < namesAndValues.Length; i += 2)
        {
            FieldInfo field = null;
            for (var type = target.GetType(); field == null; type = type.BaseType)
                field = type.GetField((string)namesAndValues[i], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            field.SetValue(target, namesAndValues[i + 1]);
        }
        return target;
    }
}
