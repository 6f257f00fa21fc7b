/*
 * Tests the game by building a fresh Scene in each test and moving it forward, either with
 * Scene.Play lines or with Host.Frame and Host.Run, then reading state straight from the planes,
 * HUD texts and Host.Find. Hit and Touch put a bullet or a debris piece on one part of the local
 * plane, so the contact and its handling fall within the single frame they run. Attached and
 * Scene.Entry turn which parts remain into short strings, such as BEPWR for a whole plane, so
 * whole outcomes can be compared at once.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Xunit;

// The stand-in's scene is one per process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GameTests
{
    /// <summary>
    /// The flags eA, pA and rA are always true, bA follows alive and wA follows wing, so Entry(p,
    /// false, false) reads [E-P-R] in Scene.Entry's brackets.
    /// </summary>
    static ServerController.PlayerStatList Entry(PlaneController p, bool alive, bool wing) =>
        new ServerController.PlayerStatList { playerID = p.netId, isAlive = alive, eA = true, bA = alive, pA = true, wA = wing, rA = true };

    /// <summary>
    /// Samples the ground height under a point from the terrain tile that the camera controller
    /// picks for it, so heights are checked against the real tile rather than zero.
    /// </summary>
    static float Ground(PlaneController p, Vector3 at) => p.cameraController.GetClosestCurrentTerrain(at).SampleHeight(at);

    // Puts an object on a part of the local plane, moving with it, for one frame.
    static void Touch(Scene s, GameObject thing, Transform part)
    {
        thing.transform.position = part.position;
        thing.GetComponent<Rigidbody>().velocity = s.local.rb.velocity;
        // One frame runs FixedUpdate, the physics step and Update, so the contact is made and
        // handled within this call.
        Host.Frame();
    }

    static void Hit(Scene s, Transform part)
    {
        // The bullet is copied from the plane's own netBullet template and spawned so it has a
        // netId, and its planeController is set to the local plane before it touches the part.
        GameObject bullet = Object.Instantiate(s.local.netBullet);
        NetworkServer.Spawn(bullet);
        bullet.GetComponent<BulletController>().planeController = s.local;
        Touch(s, bullet, part);
    }

    /// <summary>
    /// One character per PlaneCollisionController in child order: the first letter of its name
    /// while attached, '-' once it comes off, so a wing hit turns BEPWR into BEP-R.
    /// </summary>
    static string Attached(PlaneController p) =>
        string.Concat(p.gameObject.GetComponentsInChildren<PlaneCollisionController>().Select(c => c.isAttached ? c.name[0] : '-'));

    [Fact]
    public void LocalPlaneSpawnsAboveItsTileHeadingForTheCentreAlive()
    {
        Scene s = new Scene();
        Vector3 p = s.local.transform.position;
        Vector3 v = s.local.rb.velocity;
        // Ranges rather than exact values: 19 to 101 above the ground, x and z between -1001 and
        // 2001, speed near 30.
        Assert.InRange(p.y - Ground(s.local, p), 19, 101);
        Assert.InRange(p.x, -1001, 2001);
        Assert.InRange(p.z, -1001, 2001);
        Assert.InRange(v.magnitude, 29, 31);
        // A dot product above 0.99 between the horizontal direction to the origin and the
        // horizontal velocity puts the heading within about 8 degrees of it.
        Assert.True(Vector3.Dot(new Vector3(-p.x, 0, -p.z).normalized, new Vector3(v.x, 0, v.z).normalized) > 0.99f);
        Assert.Equal("1:alive[EBPWR]", Scene.Entry(s.local));
    }

    [Fact]
    public void KeysStepTheThrottleSetTheSurfacesAndFly()
    {
        Scene s = new Scene();
        PlaneController p = s.local;
        Quaternion propellor = p.propellorTR.localRotation;
        float height = p.transform.position.y;
        s.Play("UpArrow W A Q");
        // Throttle moves 10 for a line held: 60 after UpArrow here, 50 after DownArrow below.
        Assert.Equal("60", p.throttleText.text);
        // W, A and Q give the elDown, wLeft and rLeft meshes; S, D and E give the opposite ones,
        // and an empty line returns all three to neutral.
        Assert.Equal(new[] { p.elDown, p.wLeft, p.rLeft }, new[] { p.eL.mesh, p.wing.mesh, p.rudder.mesh });
        // Angular velocity is read in the plane's own axes so the signs do not depend on its
        // heading.
        Vector3 turn = p.transform.InverseTransformDirection(p.rb.angularVelocity);
        Assert.True(turn.x > 0 && turn.y < 0 && turn.z < 0);
        Assert.NotEqual(propellor, p.propellorTR.localRotation);
        Assert.True(int.Parse(p.speedText.text) > 30 && p.transform.position.y != height);
        s.Play("DownArrow S D E");
        Assert.Equal("50", p.throttleText.text);
        Assert.Equal(new[] { p.elUp, p.wRight, p.rRight }, new[] { p.eL.mesh, p.wing.mesh, p.rudder.mesh });
        turn = p.transform.InverseTransformDirection(p.rb.angularVelocity);
        Assert.True(turn.x < 0 && turn.y > 0 && turn.z > 0);
        s.Play("");
        Assert.Equal(new[] { p.elNeutral, p.wNeutral, p.rNeutral }, new[] { p.eL.mesh, p.wing.mesh, p.rudder.mesh });
        // Throttle holds at its ends: an UpArrow line at 100 and a DownArrow line at 0 leave it
        // unchanged.
        p.throttle = 100;
        s.Play("UpArrow");
        Assert.Equal(100, p.throttle);
        p.throttle = 0;
        s.Play("DownArrow");
        Assert.Equal(0, p.throttle);
    }

    [Fact]
    public void HudTextsFollowThePlaneInTheirColours()
    {
        Scene s = new Scene();
        PlaneController p = s.local;
        (string, Color, Color) Hud(float height, float speed)
        {
            // Sets height and a speed along transform.right, the plane's forward axis, runs one
            // frame and returns both texts with their colours.
            p.transform.position = new Vector3(p.transform.position.x, height, p.transform.position.z);
            p.rb.velocity = p.transform.right * speed;
            Host.Frame();
            return (p.speedText.text + " " + p.altitudeText.text, p.speedText.color, p.altitudeText.color);
        }
        // The pairs chart the colour bands: speed 40 white, 10 red, 20 and 70 yellow; altitude 290
        // and 200 white, 310 yellow, 380 red.
        Assert.Equal(("40 290", Color.white, Color.white), Hud(290, 40));
        Assert.Equal(("10 310", Color.red, Color.yellow), Hud(310, 10));
        Assert.Equal(("20 380", Color.yellow, Color.red), Hud(380, 20));
        Assert.Equal(("70 200", Color.yellow, Color.white), Hud(200, 70));
    }

    [Fact]
    public void GunsFireFourBulletsEveryFiveFramesThatGoOnBouncesOrTime()
    {
        Scene s = new Scene();
        s.joined.transform.position += Vector3.up * 1000;
        s.Play("Space");
        // Four bullets every five frames gives 40 in one line only if a line is 50 frames, the
        // rate that 50 * 301 assumes below.
        Assert.Equal(40, Host.Find<BulletController>().Length);
        s.Play("");
        int left = Host.Find<BulletController>().Length;
        Assert.InRange(left, 1, 40);
        s.Play("Mouse1");
        Assert.True(Host.Find<BulletController>().Length > left);

        BulletController bullet = Host.Find<BulletController>().Last();
        // Each pass puts the newest bullet 1 below the ground and runs two frames: it bounces off
        // the first contact and is gone after the second.
        for (int contact = 0; contact <= 1; contact++)
        {
            Assert.True(bullet);
            Vector3 at = bullet.transform.position;
            bullet.transform.position = new Vector3(at.x, Ground(s.local, at) - 1, at.z);
            Host.Run(2);
        }
        Assert.False(bullet);
        // Ten more empty lines let every remaining bullet run out of time.
        for (int second = 0; second < 10; second++)
        {
            s.Play("");
        }
        Assert.Empty(Host.Find<BulletController>());
    }

    [Fact]
    public void AHitPartComesOffWithItsEffectAndOneDebrisPiece()
    {
        Scene s = new Scene();
        PlaneController p = s.local;
        float lift = p.liftMultiplier;
        // The hits stack: the elevator sets pitchOffset 2 and halves lift, the propeller zeroes
        // throttleMultiplier, and the wing divides the halved lift by 1000 and zeroes rollMult.
        Hit(s, p.eL.transform);
        Assert.Equal(2, p.pitchOffset);
        Assert.Equal(lift / 2, p.liftMultiplier);
        Hit(s, p.propellorTR);
        Assert.Equal(0, p.throttleMultiplier);
        Hit(s, p.wing.transform);
        Assert.True(p.wingGone);
        Assert.Equal(lift / 2 / 1000, p.liftMultiplier);
        Assert.Equal(0, p.rollMult);
        Hit(s, p.rudder.transform);
        Assert.True(p.rudderGone);
        // Only the body stays on, so Entry has only bA set, and each of the four lost parts leaves
        // one debris piece carrying this plane's netId.
        Assert.Equal("B----", Attached(p));
        Assert.Equal("1:alive[-B---]", Scene.Entry(p));
        Assert.Equal(4, Host.Find<NetworkPartController>().Count(d => d.parentNetID == p.netId));
    }

    [Fact]
    public void OwnDebrisHurtsOnlyAfterItsWait()
    {
        Scene s = new Scene();
        PlaneController p = s.local;
        p.transform.position += Vector3.up * 300;
        Hit(s, p.wing.transform);
        NetworkPartController debris = Host.Find<NetworkPartController>().Single();
        // Touched at once, the plane's own fresh debris leaves the elevator on.
        Touch(s, debris.gameObject, p.eL.transform);
        Assert.Equal("BEP-R", Attached(p));
        // The debris is moved 100 away during the wait; after 110 frames selfColliding is set and
        // the same touch knocks the elevator off.
        debris.transform.position += Vector3.up * 100;
        Host.Run(110);
        Assert.True(debris.selfColliding);
        Touch(s, debris.gameObject, p.eL.transform);
        Assert.Equal("B-P-R", Attached(p));
    }

    [Fact]
    public void AHitOnTheBodyCrashesThePlane()
    {
        Scene s = new Scene();
        PlaneController p = s.local;
        Hit(s, p.body.transform);
        Vector3 stopped = p.transform.position;
        // In the frame after a body hit every part is off, the plane stays where it stopped, the
        // camera shows a crash, and there are five debris pieces, one per part.
        Host.Frame();
        Assert.Equal("-----", Attached(p));
        Assert.Equal(stopped, p.transform.position);
        Assert.True(p.cameraController.isCrashed);
        Assert.Equal("1:dead[-----]", Scene.Entry(p));
        Assert.Equal(5, Host.Find<NetworkPartController>().Length);
    }

    [Fact]
    public void DebrisGoesAfter300Seconds()
    {
        Scene s = new Scene();
        Hit(s, s.local.propellorTR);
        NetworkPartController debris = Host.Find<NetworkPartController>().Single();
        // At 50 frames a second this is 301 seconds with the debris still there; it must be gone
        // within 100 more frames.
        Host.Run(50 * 301);
        Assert.True(debris);
        Host.Run(100);
        Assert.False(debris);
    }

    [Fact]
    public void ResetAfterACrashRespawnsThePlaneWhole()
    {
        Scene s = new Scene();
        PlaneController p = s.local;
        Hit(s, p.wing.transform);
        Hit(s, p.body.transform);
        Vector3 crashed = p.transform.position;
        // The reset line restores the parts, flags, entry and a throttleMultiplier of 0.075 at a
        // new place, and the camera keeps the same plane object.
        s.Play("reset");
        Assert.False(p.rb.isKinematic || p.cameraController.isCrashed || p.wingGone);
        Assert.Equal("BEPWR", Attached(p));
        Assert.Equal("1:alive[EBPWR]", Scene.Entry(p));
        Assert.Equal(0.075f, p.throttleMultiplier);
        Assert.NotEqual(crashed, p.transform.position);
        Assert.Same(p.gameObject, p.cameraController.plane);
    }

    [Fact]
    public void CameraFollowsAboveTheGroundAndKeepsItsDistanceAfterACrash()
    {
        Scene s = new Scene();
        PlaneController p = s.local;
        Transform cam = p.cameraController.transform;
        s.Play("");
        // Following, the camera sits 20 behind along the plane's right axis and 5 above along its
        // up axis, to within 0.01.
        Vector3 behind = p.transform.position + p.transform.right * -20 + p.transform.up * 5;
        Assert.True((cam.position - behind).magnitude < 0.01f);

        float distance = (p.transform.position - cam.position).magnitude;
        Hit(s, p.body.transform);
        Host.Frame();
        // After the crash the camera keeps the distance it had before, to two decimals.
        Assert.Equal(distance, (p.cameraController.plane.transform.position - cam.position).magnitude, 2);

        s.Play("reset");
        Vector3 middle = new Vector3(500, 0, 500);
        // Set 10 above the middle of the first tile and rolled 45 degrees, the camera is expected
        // exactly 5 above the ground there.
        p.transform.position = middle + Vector3.up * (Ground(p, middle) + 10);
        p.transform.eulerAngles = new Vector3(0, 0, 45);
        Host.Run(2);
        Assert.Equal(Ground(p, middle) + 5, cam.position.y, 2);

        // Tiles are 1000 wide and named by their lowest corner: x 1500, z -1 falls in the tile at
        // (1000, -1000), and x -0.5, z 1999 falls in the one at (-1000, 1000).
        Assert.Equal("Terrain", p.cameraController.GetClosestCurrentTerrain(new Vector3(500, 0, 0)).name);
        Assert.Equal("Terrain_(1000.0, 0.0, -1000.0)", p.cameraController.GetClosestCurrentTerrain(new Vector3(1500, 0, -1)).name);
        Assert.Equal("Terrain_(-1000.0, 0.0, 1000.0)", p.cameraController.GetClosestCurrentTerrain(new Vector3(-0.5f, 0, 1999)).name);
    }

    [Fact]
    public void AListEntryComesBackWholeThroughTheWire()
    {
        ServerController.SyncListPlayerStatList list = new ServerController.SyncListPlayerStatList();
        ServerController.PlayerStatList entry = new ServerController.PlayerStatList { playerID = new NetworkInstanceId(7), isAlive = true, bA = true, wA = true };
        // Add writes the entry with SerializeItem and reads it back with DeserializeItem, so
        // equality shows the fields survive that round trip.
        list.Add(entry);
        Assert.Equal(entry, list[0]);
    }

    [Fact]
    public void ReportedEntriesReachTheirOwnPlaneOnly()
    {
        Scene s = new Scene();
        Assert.Contains(s.local.sC._syncPlayerStats, e => e.playerID == s.joined.netId);
        s.joined.sC.UpdatePlayerSettings(Entry(s.joined, false, false));
        Assert.False(s.joined.isAlive);
        Assert.Equal("2:dead[E-P-R]", Scene.Entry(s.joined));
        Assert.False(s.joined.wing.GetComponent<PlaneCollisionController>().isAttached);
        // A report for the joined plane sent through the local plane's sC changes nothing; only
        // the plane's own sC applies its entry.
        s.local.sC.UpdatePlayerSettings(Entry(s.joined, true, true));
        Assert.False(s.joined.isAlive);
        Assert.DoesNotContain(s.local.sC._syncPlayerStats, e => e.playerID == s.joined.netId && e.isAlive);
        Assert.True(s.local.isAlive);
        s.joined.sC.UpdatePlayerSettings(Entry(s.joined, true, true));
        Assert.True(s.joined.isAlive);
    }

    [Fact]
    public void MarkersShowTheJoinedPlaneInViewAndAlive()
    {
        Scene s = new Scene();
        int Markers()
        {
            Host.Frame();
            return s.local.parentPanel.GetComponentsInChildren<Image>().Count(i => i.sprite);
        }
        Assert.Equal(2, Markers());
        Assert.True(s.local.cursor.localPosition.y > 0);
        s.joined.sC.UpdatePlayerSettings(Entry(s.joined, false, true));
        Assert.Equal(0, Markers());
        s.joined.sC.UpdatePlayerSettings(Entry(s.joined, true, true));
        Assert.Equal(2, Markers());
        s.joined.transform.position = s.local.transform.position - s.local.transform.right * 150;
        Assert.Equal(0, Markers());
    }

    [Fact]
    public void PortTakesNumbersOnly()
    {
        Scene s = new Scene();
        // A number sets networkPort; a line that is not a number leaves the last value.
        s.Play("port 7778");
        Assert.Equal(7778, s.manager.networkPort);
        s.Play("port abc");
        Assert.Equal(7778, s.manager.networkPort);
    }

    [Fact]
    public void WaitingRoomSpinsAndCloseQuits()
    {
        Scene s = new Scene();
        float angle = s.spinner.localEulerAngles.z;
        s.Play("");
        // One empty line turns the spinner by -20 degrees about z, checked to two decimals.
        Assert.Equal(angle - 20, s.spinner.localEulerAngles.z, 2);
        s.Play("close");
        Assert.True(Host.quit);
    }
}
