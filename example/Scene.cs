// The host's part: builds in code what the Unity scene and prefabs held, plays typed lines on it and reads the screen.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

/// <summary>
/// Builds in code the world the plane game runs in, then drives it: a three-by-three grid of
/// terrain tiles, a network object with its port field, a waiting room, and two player planes wired
/// field by field. The constructor resets the host first, so each Scene starts empty at time zero.
/// It then runs one frame, so every Start has run before the joined plane is placed and given its
/// stats. Play holds the keys a typed line names, presses the button it names and runs fifty fixed
/// frames. Screen then reads the local plane's HUD, attached parts, bullets, debris, markers, both
/// stat entries and the port.
/// </summary>
public class Scene
{
    public PlaneController local;
    /// <summary>
    /// Kinematic, so the physics step never moves it; the constructor sets its place and its stat
    /// entry by hand.
    /// </summary>
    public PlaneController joined;
    public NetworkManager manager;
    public NetworkRoomController room;
    public WaitingRoomController waitingRoom;
    public Transform spinner;

    public Scene()
    {
        Host.Reset();
        // Nine tiles with corners at -1000, 0 and 1000 on x and z. Integer division sets their
        // heights: x = -1000, z = 1000 gives 10 - 10 + 5 = 5, the centre gives 10, and x = z =
        // 1000 gives 25.
        int[] corners = { -1000, 0, 1000 };
        foreach (int x in corners)
        {
            foreach (int z in corners)
            {
                Vector3 corner = new Vector3(x, 0, z);
                // Only the origin tile is named Terrain; the others carry the corner's text, such
                // as Terrain_(1000.0, 0.0, -1000.0).
                GameObject tile = new GameObject(x == 0 && z == 0 ? "Terrain" : "Terrain_" + corner);
                tile.transform.position = corner;
                tile.AddComponent<Terrain>().height = 10 + x / 100 + z / 200;
            }
        }
        GameObject network = new GameObject("NetworkManager");
        manager = network.AddComponent<NetworkManager>();
        room = network.AddComponent<NetworkRoomController>();
        room.portEntry = network.AddComponent<InputField>();
        GameObject waiting = new GameObject("WaitingRoom");
        waitingRoom = waiting.AddComponent<WaitingRoomController>();
        spinner = Child(waiting, "Spinner", Vector3.zero).AddComponent<WaitingRotater>().transform;

        local = Player();
        joined = Player();
        NetworkServer.Spawn(local.gameObject);
        NetworkServer.Spawn(joined.gameObject);
        // Set before the frame below, so each Start run in that frame sees which plane is local.
        local.GetComponent<NetworkIdentity>().isLocalPlayer = true;
        joined.rb.isKinematic = true;
        // Runs each behaviour's Start, with ServerController's ahead of PlaneController's on each
        // plane, then one full fixed step.
        Host.Frame();

        // The joined player as the host sees it: its own client flew it ahead of ours, and its Start reported it alive.
        joined.transform.position = local.transform.position + local.transform.right * 150;
        joined.transform.rotation = local.transform.rotation;
        // Added after Start, so it follows the plane's own entry in the list; Entry reads the last
        // entry for an id.
        joined.sC.UpdatePlayerSettings(new ServerController.PlayerStatList { playerID = joined.netId, isAlive = true, eA = true, bA = true, pA = true, wA = true, rA = true });
    }

    static GameObject Child(GameObject parent, string name, Vector3 at)
    {
        GameObject child = new GameObject(name);
        child.transform.parent = parent.transform;
        child.transform.localPosition = at;
        return child;
    }

    static GameObject Prefab(string name, float radius)
    {
        GameObject prefab = new GameObject(name);
        prefab.AddComponent<Rigidbody>().mass = 0.1f;
        prefab.AddComponent<NetworkIdentity>();
        prefab.AddComponent<SphereCollider>().radius = radius;
        // Out of the scene, the template never starts, moves or collides; only the copies
        // Instantiate makes take part.
        Host.Prefab(prefab);
        return prefab;
    }

    static GameObject Debris(string name)
    {
        GameObject prefab = Prefab(name, 0.5f);
        prefab.layer = 10;
        prefab.AddComponent<NetworkPartController>().waitForCollisions = 2;
        return prefab;
    }

    // The player prefab, with every field wired as the editor held it.
    public static PlaneController Player()
    {
        // Unlike the debris and bullet templates, this object stays in the scene and is itself the
        // live player.
        GameObject plane = new GameObject("Plane");
        Rigidbody rb = plane.AddComponent<Rigidbody>();
        rb.mass = 1.5f;
        rb.angularDrag = 1;
        plane.AddComponent<NetworkIdentity>();
        // ServerController starts first: its entry for the plane is in the list before the plane's own report replaces it.
        plane.AddComponent<ServerController>();
        PlaneController pc = plane.AddComponent<PlaneController>();
        pc.rb = rb;
        pc.bulletForce = new Vector3(1000, 0, 0);

        // Made before the parts because Part gives each part's PlaneCollisionController this
        // CameraController.
        GameObject camera = new GameObject("Main Camera");
        CameraController cam = camera.AddComponent<CameraController>();
        MeshFilter Part(string name, Vector3 at, float radius)
        {
            GameObject part = Child(plane, name, at);
            part.layer = 8;
            part.AddComponent<SphereCollider>().radius = radius;
            part.AddComponent<PlaneCollisionController>().cam = cam;
            return part.AddComponent<MeshFilter>();
        }
        pc.body = Part("Body", Vector3.zero, 1.5f);
        pc.eL = Part("Elevator", new Vector3(-3, 0, 0), 0.5f);
        pc.propellorTR = Part("Propellor", new Vector3(2.5f, 0, 0), 0.5f).transform;
        pc.wing = Part("Wing", new Vector3(0, 0, 3), 1);
        pc.rudder = Part("Rudder", new Vector3(-3, 1, 0), 0.5f);
        // Parenting keeps world position, and plane and camera are both at the origin, so the
        // offset comes only from the next line.
        camera.transform.parent = plane.transform;
        camera.transform.localPosition = new Vector3(-20, 5, 0);
        camera.AddComponent<Camera>();
        camera.AddComponent<AudioListener>();
        cam.plane = plane;
        cam.planeController = pc;
        pc.cameraController = cam;
        foreach (string mesh in new[] { "elUp", "elDown", "elNeutral", "wLeft", "wRight", "wNeutral", "rLeft", "rRight", "rNeutral" })
        {
            // Each name must be a public instance field of PlaneController; otherwise GetField
            // returns null and SetValue throws.
            typeof(PlaneController).GetField(mesh).SetValue(pc, new Mesh { name = mesh });
        }

        GameObject canvas = Child(plane, "Canvas", Vector3.zero);
        pc.speedText = Child(canvas, "Speed", Vector3.zero).AddComponent<Text>();
        pc.throttleText = Child(canvas, "Throttle", Vector3.zero).AddComponent<Text>();
        pc.altitudeText = Child(canvas, "Altitude", Vector3.zero).AddComponent<Text>();
        pc.parentPanel = Child(canvas, "Panel", Vector3.zero);
        pc.parentPanel.AddComponent<Image>();
        // Found only because adding the Image put a RectTransform in place of the Transform.
        RectTransform panel = pc.parentPanel.GetComponent<RectTransform>();
        panel.rect = new Rect(0, 0, 1600, 900);
        panel.localScale = new Vector3(0.005f, 0.005f, 0.005f);
        pc.cursor = Child(canvas, "Cursor", Vector3.zero).AddComponent<Image>().GetComponent<RectTransform>();
        pc.markerImg = new Sprite { name = "marker" };
        pc.shootMarkerImg = new Sprite { name = "shootMarker" };

        pc.netBody = Debris("Body");
        pc.netEl = Debris("Elevator");
        pc.netProp = Debris("Propellor");
        pc.netWing = Debris("Wing");
        pc.netRudder = Debris("Rudder");
        pc.netBullet = Prefab("Bullet", 0.2f);
        pc.netBullet.AddComponent<BulletController>().bouncesAllowed = 1;
        return pc;
    }

    // One typed line: KeyCode names held for a second, or a button's word.
    public void Play(string line)
    {
        string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // Words that are not KeyCode names, ignoring case, are dropped, though a numeric word also
        // parses. Keys held before and not named now are released, so an empty line lets go of all
        // of them and presses no button.
        Input.Hold(words.Select(w => Enum.TryParse(w, true, out KeyCode key) ? key : (KeyCode?)null).OfType<KeyCode>().ToArray());
        string button = words.FirstOrDefault()?.ToLowerInvariant();
        if (button == "reset")
        {
            local.cameraController.ResetClicked();
        }
        else if (button == "port")
        {
            // With no number after port, an empty text reaches PortValueChanged.
            room.portEntry.text = words.ElementAtOrDefault(1) ?? "";
            room.PortValueChanged();
        }
        else if (button == "close")
        {
            waitingRoom.OnClosedClicked();
        }
        // Fifty frames of 0.02 seconds make the line's one second; the run stops early once quit
        // is set.
        Host.Run(50);
    }

    public static string Entry(PlaneController player)
    {
        // Last throws if the list holds no entry for this id.
        ServerController.PlayerStatList e = player.sC._syncPlayerStats.Last(x => x.playerID == player.netId);
        // Letters follow eA, bA, pA, wA and rA in order, with a dash for each that is false, e.g.
        // the id then ":alive[EB-WR]".
        return player.netId + (e.isAlive ? ":alive[" : ":dead[") + (e.eA ? "E" : "-") + (e.bA ? "B" : "-") + (e.pA ? "P" : "-") + (e.wA ? "W" : "-") + (e.rA ? "R" : "-") + "]";
    }

    /// <summary>
    /// Colours must match exactly; any other colour reads white.
    /// </summary>
    static string Hud(Text text) => text.text + " " + (text.color.Equals(Color.red) ? "red" : text.color.Equals(Color.yellow) ? "yellow" : "white");

    public string Screen()
    {
        // Names of the parts still attached, such as Body,Wing; parts on inactive objects are left
        // out.
        string attached = string.Join(",", local.gameObject.GetComponentsInChildren<PlaneCollisionController>().Where(p => p.isAttached).Select(p => p.name));
        // Markers counts the panel's images, its own included, whose sprite is set and not
        // destroyed.
        return string.Format("t={0:F0} speed {1} throttle {2} altitude {3} pos {4} crashed {5} attached {6} bullets {7} debris {8} markers {9} players {10} {11} port {12}",
            Time.time, Hud(local.speedText), Hud(local.throttleText), Hud(local.altitudeText), local.transform.position, local.cameraController.isCrashed,
            attached == "" ? "none" : attached, Host.Find<BulletController>().Length, Host.Find<NetworkPartController>().Length,
            local.parentPanel.GetComponentsInChildren<Image>().Count(i => i.sprite), Entry(local), Entry(joined), manager.networkPort);
    }
}
