/*
 * Flies a networked plane. For the local player it reads keyboard and mouse input each frame,
 * applies thrust, drag, lift and torque in FixedUpdate, updates the HUD text, and draws markers
 * and lead markers over other players' planes. Start builds the prefab table and part list. For
 * the local player it also stores the starting multipliers that Respawn later restores, and places
 * the plane through StartPosRot. Update sets throttle and the pitch, roll and yaw inputs that
 * FixedUpdate consumes, while FixedUpdate refreshes speeds, which Update reads back for the HUD
 * and bullet spawning. Part, bullet and destroy work runs on the server through Command methods.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class PlaneController : NetworkBehaviour {

    /// <summary>
    /// Read from other players' instances in MarkPlayers to hide the markers of planes that are not
    /// alive.
    /// </summary>
    public bool isAlive = true;
	public Rigidbody rb;
    /// <summary>
    /// Local-space force added to each bullet in CmdSpawnBullets after conversion by the plane's
    /// transform. At its zero default, bullets get only the plane's velocity plus the dispersion
    /// force.
    /// </summary>
    public Vector3 bulletForce = new Vector3(0f, 0f, 0f);

    //engine stats
    public int throttle = 50;
    public float throttleMultiplier = .075f;
    public float rollMult = 3f;
    public float pitchMult = 2f;
    public float yawMult = 50f;
    public float liftMultiplier = 0.1f;
    /// <summary>
    /// fireBrake counts physics steps up to frameFireBrake and is reset to 0 when a volley fires,
    /// so with 5 a volley can fire at most once every 5 FixedUpdate steps.
    /// </summary>
    public float frameFireBrake = 5f;
    private float fireBrake = 5f;

    //all drags are in relation to local velocity axes
    public float xDrag = 0.001f;
    public float yDrag = 1f;
    public float zDrag = 1f;

    /// <summary>
    /// stallSpeed is subtracted from the lift term and also triggers a nose-down push below that
    /// forward speed. losses is the share of sideways and vertical drag that is added to the
    /// forward force.
    /// </summary>
    public float stallSpeed = 5f;
    public float losses = .1f;

    /// <summary>
    /// These offsets are added to the torque on every physics step and cleared by Respawn. While
    /// rudderGone is set, yawOffset drifts randomly.
    /// </summary>
    public float pitchOffset = 0f;
    public float rollOffset = 0f;
    public bool rudderGone = false;
    private float yawOffset = 0f;
    public bool wingGone = false;

    //values to display
    public Text speedText;
    public Text throttleText;
    public Text altitudeText;

    //For propellor spin
    public Transform propellorTR;

    //singular out the local player and link to camera
    public CameraController cameraController;
    public ServerController sC;
    public Mesh elUp;
    public Mesh elDown;
    public Mesh elNeutral;
    public MeshFilter eL;

    public Mesh wLeft;
    public Mesh wRight;
    public Mesh wNeutral;
    public MeshFilter wing;

    public Mesh rLeft;
    public Mesh rRight;
    public Mesh rNeutral;
    public MeshFilter rudder;
    public MeshFilter body;

    private float pitchForce = 0f;
    private float yawForce = 0f;
    private float rollForce = 0f;

    /// <summary>
    /// Local-frame velocity (index 0 is forward along local x), rebuilt every FixedUpdate. It is
    /// created only for the local player, and only the local player reads it.
    /// </summary>
    private float[] speeds;
    private Vector3 locVel;
    /// <summary>
    /// Copy of forward speed taken in Update; FixedUpdate uses it for SpeedMultiplier, so torque
    /// scaling uses the last Update's speed.
    /// </summary>
    private float x;

    /// <summary>
    /// Captured once in Start so Respawn can undo any later changes to the multipliers.
    /// </summary>
    private float initYaw;
    private float initPitch;
    private float initRoll;
    private float initThrottle;
    private float initLift;

    //networking code

    public Dictionary<string, GameObject> spawnablePrefabs;
    public GameObject netWing;
    public GameObject netBody;
    public GameObject netRudder;
    public GameObject netProp;
    public GameObject netEl;
    public GameObject netBullet;

    /// <summary>
    /// Both maps are keyed by another player's GameObject and are always filled together in
    /// MarkPlayers, so one ContainsKey check covers both.
    /// </summary>
    Dictionary<GameObject, GameObject> playerMarkers;
    Dictionary<GameObject, GameObject> shooterMarkers;

    public Sprite markerImg;
    public Sprite shootMarkerImg;
    public GameObject parentPanel;

    /// <summary>
    /// Set in Start only for the local player; MarkPlayers divides by canvasScale and compares
    /// against the scaled width and height.
    /// </summary>
    float canvasScale;
    float canvasWidth;
    float canvasHeight;

    /// <summary>
    /// The five plane parts that Respawn re-layers and marks as attached again.
    /// </summary>
    public List<GameObject> planeObjects;

    public RectTransform cursor;

    public bool isFiring = false;

    private void Awake()
    {
    }

    // Use this for initialization
    void Start () {
        spawnablePrefabs = new Dictionary<string, GameObject>();
        spawnablePrefabs.Add("Body", netBody);
        spawnablePrefabs.Add("Elevator", netEl);
        spawnablePrefabs.Add("Propellor", netProp);
        spawnablePrefabs.Add("Rudder", netRudder);
        spawnablePrefabs.Add("Wing", netWing);
        spawnablePrefabs.Add("Bullet", netBullet);

        playerMarkers = new Dictionary<GameObject, GameObject>();
        shooterMarkers = new Dictionary<GameObject, GameObject>();

        planeObjects = new List<GameObject>();
        planeObjects.Add(body.gameObject);
        planeObjects.Add(rudder.gameObject);
        planeObjects.Add(wing.gameObject);
        planeObjects.Add(propellorTR.gameObject);
        planeObjects.Add(eL.gameObject);

        sC = gameObject.GetComponent<ServerController>();

        if (isLocalPlayer)
        {
            // Width and height are multiplied by the scale so they are in the same units as
            // projected marker positions before those are divided by the scale.
            RectTransform par = parentPanel.GetComponent<RectTransform>();
            canvasScale = par.localScale.x;
            canvasHeight = par.rect.height * canvasScale;
            canvasWidth = par.rect.width * canvasScale;
            //set default behaviors
            initYaw = yawMult;
            initPitch = pitchMult;
            initRoll = rollMult;
            initThrottle = throttleMultiplier;
            initLift = liftMultiplier;

            rb = GetComponent<Rigidbody>();

            // random start position and rotation
            StartPosRot();

            //initialize local velocities and speeds
            locVel = transform.InverseTransformDirection(rb.velocity);
            speeds = new float[3] { locVel.x, locVel.y, locVel.z };
            x = speeds[0];

            throttleText.text = throttle.ToString();
            // Reports every part as attached at spawn, the same report Respawn sends.
            sC.UpdatePlayerSettings(new ServerController.PlayerStatList
            {
                playerID = sC.netId,
                isAlive = true,
                eA = true,
                rA = true,
                bA = true,
                wA = true,
                pA = true
            });
        }
        else //deactivate camera and audio if it is not local to prevent stealing the localplayer's audio camera
        {
            // Non-local copies keep running Start and FixedUpdate but skip all input and physics.
            // The tag is what MarkPlayers searches for.
            cameraController.gameObject.GetComponent<Camera>().enabled = false;
            cameraController.gameObject.GetComponent<AudioListener>().enabled = false;
            gameObject.tag = "NonLocalPlayer";
        }
	}
	
	// Update is called once per frame
	void Update () {
        //for all client/Local functions


        //local
        if (isLocalPlayer)
        {
            // Keeps x in step with the latest forward speed for the HUD colours below and for
            // torque scaling in FixedUpdate.
            x = speeds[0];
            if (!cameraController.isCrashed)
            {
                if (propellorTR.parent = transform)
                {
                    // Degrees per frame grow with throttle: at 50 the propeller turns 50 × 1.13 +
                    // 20 = 76.5 degrees.
                    propellorTR.Rotate(Vector3.forward * (throttle * 1.13f + 20f), Space.World);
                }

                //essential behaviours locally
                //pitch vars
                pitchForce = 0;
                rollForce = 0;
                yawForce = 0;

                //increment and decrement simple throttle
                if (Input.GetKeyDown(KeyCode.UpArrow) && throttle < 100)
                {
                    throttle += 10;
                    throttleText.text = throttle.ToString();
                }
                else if (Input.GetKeyDown(KeyCode.DownArrow) && throttle > 0)
                {
                    throttle -= 10;
                    throttleText.text = throttle.ToString();
                }

                //set individual axis of rotation speeds, pitch roll and yaw
                //also set appropriate mesh
                if (Input.GetKey(KeyCode.W))
                {
                    // W and S drive the pitch (local z) torque, and the elevator mesh is swapped
                    // to match.
                    pitchForce = -1;
                    eL.mesh = elDown;
                }
                else if (Input.GetKey(KeyCode.S))
                {
                    pitchForce = 1;
                    eL.mesh = elUp;
                }
                else
                {
                    eL.mesh = elNeutral;
                }
                if (Input.GetKey(KeyCode.A))
                {
                    rollForce = 1;
                    wing.mesh = wLeft;
                }
                else if (Input.GetKey(KeyCode.D))
                {
                    rollForce = -1;
                    wing.mesh = wRight;
                }
                else
                {
                    wing.mesh = wNeutral;
                }
                if (Input.GetKey(KeyCode.Q))
                {
                    // Yaw also adds a 0.1 bank in the same direction; holding A with Q gives
                    // rollForce 1 − 0.1 = 0.9.
                    yawForce = -1;
                    rollForce -= .1f;
                    rudder.mesh = rLeft;
                }
                else if (Input.GetKey(KeyCode.E))
                {
                    yawForce = 1;
                    rollForce += .1f;
                    rudder.mesh = rRight;
                }
                else
                {
                    rudder.mesh = rNeutral;
                }

                // Firing is a held state: set when right mouse or Space goes down and cleared when
                // either is released.
                if (Input.GetMouseButtonDown(1) || Input.GetKeyDown(KeyCode.Space))
                {
                    SetFiring(true);
                }
                else if (Input.GetMouseButtonUp(1) || Input.GetKeyUp(KeyCode.Space))
                {
                    SetFiring(false);
                }

                if (isFiring && fireBrake >= frameFireBrake)
                {
                    // Passes forward speed, spin and a network timestamp so the server can offset
                    // bullets by the estimated delay.
                    CmdSpawnBullets(gameObject, speeds[0], rb.angularVelocity, NetworkTransport.GetNetworkTimestamp());
                    fireBrake = 0;
                }
             }
            
            //output text for speed
            speedText.text = Mathf.RoundToInt(speeds[0]).ToString();
            float altitude = transform.position.y;
            altitudeText.text = Mathf.RoundToInt(altitude).ToString();

            // yellow text for altitude over certain height
            if (altitude >= 375)
            {
                altitudeText.color = Color.red;
            }
            else if (altitude >= 300)
            {
                altitudeText.color = Color.yellow;
            }
            else
            {
                altitudeText.color = Color.white;
            }
            // yellow if too fast or too slow
            if (x <= 15)
            {
                speedText.color = Color.red;
            }
            else if (x <= 25)
            {
                speedText.color = Color.yellow;
            }
            else if (x >= 60)
            {
                speedText.color = Color.yellow;
            }
            else
            {
                speedText.color = Color.white;
            }

            MarkPlayers();

        }

	}

    private void FixedUpdate()
    {
        // The fire cooldown counts on every instance, not just the local one.
        if (fireBrake < frameFireBrake)
        {
            fireBrake++;
        }
        //for all client/Local functions
        if (isLocalPlayer)
        {

            // Speeds are recomputed before the forces below so drag and lift use this step's
            // velocity.
            locVel = transform.InverseTransformDirection(rb.velocity);
            speeds = new float[3] { locVel.x, locVel.y, locVel.z };
            if (!cameraController.isCrashed)
            {
                // ElevationLosses(y, 6) scales thrust: about 0.9975 at y = 0, 0.5 at y = 360, and
                // about 0.12 at y = 480.
                float[] forces = new float[3] { throttle * throttleMultiplier * ElevationLosses(transform.position.y, 6f), 0f, 0f };
                float[] localDrags = new float[3] { xDrag, yDrag, zDrag };

                // Forward axis: drag opposes motion and also yields lift = (vx²·xDrag −
                // stallSpeed)·liftMultiplier·altitude factor. At vx = 30 that is (0.9 − 5)·0.1 ≈
                // −0.41, a downward push; it turns upward only above about 70.7. The other axes:
                // drag opposes motion and a losses share adds forward force, e.g. vy = −2 gives 4
                // upward and 0.4 forward.
                for (int i = 0; i <= 2; i++)
                {
                    float force = speeds[i] * speeds[i] * localDrags[i];
                    if (i != 0)
                    {
                        forces[i] += -force * Mathf.Sign(speeds[i]);
                        forces[0] += force * losses;
                    }
                    else
                    {
                        forces[0] += -force * Mathf.Sign(speeds[0]);
                        forces[1] += (Mathf.Sign(speeds[0]) * force - stallSpeed) * liftMultiplier * ElevationLosses(transform.position.y, 6f);
                    }
                }

                //Ydrag and Zdrag are the lift and pushback

                //vector force for x y and z speeds
                Vector3 localDragsForce = new Vector3(forces[0], forces[1], forces[2]);


                if (rudderGone)
                {
                    // Random walk of up to ±2 per step, so the yaw error keeps building.
                    yawOffset += Random.Range(-2f, 2f);
                }
                if (wingGone)
                {
                    // Pushes down a point 10 units along local x, the flight direction set by
                    // StartPosRot, which tips the nose down.
                    rb.AddForceAtPosition(new Vector3(0, -.1f, 0), transform.position + transform.TransformDirection(new Vector3(10, 0, 0)));
                }
                //automatically rotate towards ground
                if (speeds[0] < stallSpeed)
                {
                    rb.AddForceAtPosition(new Vector3(0, -.01f, 0), transform.position + transform.TransformDirection(new Vector3(10, 0, 0)));
                }

                // Torque axes are roll on local x, yaw on y and pitch on z. Holding S at x = 40
                // with a 0.02 step gives z = 2 × 0.02 × SpeedMultiplier(40) ≈ 0.04.
                Vector3 localDragsTorque = new Vector3(rollForce * rollMult + rollOffset, yawForce * yawMult + yawOffset, pitchForce * pitchMult + pitchOffset) * Time.fixedDeltaTime * SpeedMultiplier(x);
                //add torque from pitch, roll, and yaw inputs, and torque from wrongful attachment of elevator
                rb.AddRelativeTorque(localDragsTorque);
                //add drags
                rb.AddRelativeForce(localDragsForce);

            }
        }
    }

    /// <summary>
    /// Logistic falloff from near 1 down toward 0, centred at height num²×10 (360 for 6) with a
    /// width of num×10.
    /// </summary>
    public float ElevationLosses(float height, float num)
    {
        return 1 / (1 + Mathf.Exp(height / (num*10) - num));
    }
    
    /// <summary>
    /// Physics and stats are reset only for the local player; the part reset and the server report
    /// run on every instance.
    /// </summary>
    public void Respawn()
    {
        Debug.Log("new pos");
        if (isLocalPlayer)
        {
            cameraController.plane = gameObject;
            //reset stats
            throttleMultiplier = initThrottle;
            liftMultiplier = initLift;
            pitchMult = initPitch;
            rollMult = initRoll;
            yawMult = initYaw;
            rudderGone = false;
            wingGone = false;
            pitchOffset = 0;
            rollOffset = 0;
            yawOffset = 0;

            //reset rb physics
            rb.mass = 1.5f;
            rb.drag = 0;
            rb.angularDrag = 1;
            rb.useGravity = true;
            rb.isKinematic = false;
            StartPosRot();
        }
            //set up wings
        foreach(GameObject g in planeObjects)
        {
            // Layer 8 and isAttached are restored on each part.
            g.gameObject.layer = 8;
            g.GetComponent<PlaneCollisionController>().isAttached = true;
        }
        sC.UpdatePlayerSettings(new ServerController.PlayerStatList
        {
            playerID = sC.netId,
            isAlive = true,
            eA = true,
            rA = true,
            bA = true,
            wA = true,
            pA = true
        });
    }

    /// <summary>
    /// X and z use the integer Range, so each is drawn from −1000 to 1999. Height is 20 to 100
    /// above the sampled terrain. The yaw aims local x at the world origin in XZ: at x = −100, z =
    /// 100, atan(1) = 45°. When x &gt; 0, 180° is added.
    /// </summary>
    private Vector3[] NewPos()
    {
        //get a start pos and direction
        Vector3 newPos = new Vector3(Random.Range(-1000, 2000), 0, Random.Range(-1000, 2000));
        float aboveGround = cameraController.GetClosestCurrentTerrain(newPos).SampleHeight(newPos);
        newPos.y = Random.Range(aboveGround + 20, aboveGround + 100);
        Vector3 newRot = Vector3.zero;
        float angle = Mathf.Atan(-newPos.z / newPos.x) * Mathf.Rad2Deg;
        if (newPos.x > 0)
        {
            angle += 180;
        }
        newRot.y = angle;
        //return start pos and direction
        Vector3[] final = new Vector3[2];
        final[0] = newPos;
        final[1] = newRot;
        return final;
    }

    /// <summary>
    /// New starts are drawn as many times as needed until a 400-unit ray along the heading hits
    /// nothing. The plane then gets 30 units/s along local x.
    /// </summary>
    private void StartPosRot()
    {
        if (isLocalPlayer)
        {
            Vector3[] startPosRot = NewPos();
            //raycast in direction, if hits, continue searching
            Vector3 direction = Quaternion.Euler(startPosRot[1]) * Vector3.right;
            bool restartPos = Physics.Raycast(startPosRot[0], direction, 400);
            while (restartPos)
            {
                Debug.Log("HIT!");
                startPosRot = NewPos();
                direction = Quaternion.Euler(startPosRot[1]) * Vector3.right;
                restartPos = Physics.Raycast(startPosRot[0], direction, 400);
            }
            //set pos
            transform.position = startPosRot[0];

            //set rotation to be in direction of travel
            transform.eulerAngles = startPosRot[1];
            rb.velocity = transform.right * 30;
            rb.angularVelocity = Vector3.zero;
        }
    }

    /// <summary>
    /// Runs on the server. The spawned part is tied to this plane's netId and controller, then
    /// given the plane's current linear and angular velocity.
    /// </summary>
    [Command]
    public void CmdSpawnObjects(string oSpawn, Vector3 pos, Quaternion rot, bool isBody)
    {
        GameObject newInstance = Instantiate(spawnablePrefabs[oSpawn], pos, rot);
        NetworkPartController partController = newInstance.GetComponent<NetworkPartController>();
        partController.parentNetID = netId;
        partController.planeController = this;
        NetworkServer.Spawn(newInstance);
        Rigidbody rbInst = newInstance.GetComponent<Rigidbody>();
        rbInst.velocity = rb.velocity;
        rbInst.angularVelocity = rb.angularVelocity;

        //for cameracontroller's focus
        if (isBody)
        {
            // A body part becomes the camera's focus in place of the plane.
            cameraController.plane = newInstance;
        }
    }
    /// <summary>
    /// Spawns four bullets ahead of the plane: 20 units forward, ±6 sideways and ±2 vertically,
    /// each with a 5-unit outward force. timeDiff is minus the delay in ms, over 1000, over 10000,
    /// so a 100 ms delay gives −0.00001.
    /// </summary>
    [Command]
    public void CmdSpawnBullets(GameObject plane, float speed, Vector3 rVel, int calledTime)
    {
        float timeDiff = ((-NetworkTransport.GetRemoteDelayTimeMS(connectionToClient.hostId, connectionToClient.connectionId, calledTime, out byte error) / 1000f)/10000);
        Debug.Log(timeDiff);
        Vector3[] offsetPos = new Vector3[4] {new Vector3(20 + speed*timeDiff, 0, 6), new Vector3(20 + speed*timeDiff,0,-6), new Vector3(20+speed*timeDiff, 2, 0), new Vector3(20+speed*timeDiff, -2, 0) };
        Vector3[] dispersionOffsetForces = new Vector3[4] { new Vector3(0, 0, 5), new Vector3(0,0,-5), new Vector3(0,5, 0), new Vector3(0,-5,0)};
        for (int i = 0; i < 4; i++)
        {
            GameObject newProjectile = Instantiate(spawnablePrefabs["Bullet"]);
            NetworkServer.Spawn(newProjectile);
            newProjectile.GetComponent<BulletController>().planeController = this;

            newProjectile.transform.position = plane.transform.position + plane.transform.TransformDirection(offsetPos[i]);
            newProjectile.transform.rotation = plane.transform.rotation;
            // The rotation angle is timeDiff × |rVel|² × 10000, so with 100 ms it is −0.1 ×
            // |rVel|² degrees about the spin axis.
            newProjectile.transform.RotateAround(plane.transform.position, rVel, timeDiff * rVel.sqrMagnitude * 10000);
            Rigidbody bulletProp = newProjectile.GetComponent<Rigidbody>();
            bulletProp.velocity = rb.velocity;
            bulletProp.angularVelocity = rb.angularVelocity;
            bulletProp.AddForce(plane.transform.TransformDirection(bulletForce) + plane.transform.TransformDirection(dispersionOffsetForces[i]), ForceMode.Force);
        }
    }

    public void SetFiring(bool firing)
    {
        isFiring = firing;
    }

    /// <summary>
    /// The aim cursor is placed where a point 200 units ahead projects, scaled by 5.55/200. Other
    /// planes are projected by dividing by |z|, which puts every marker at depth 5.55.
    /// </summary>
    public void MarkPlayers()
    {
        GameObject[] planeSet = GameObject.FindGameObjectsWithTag("NonLocalPlayer");
        Vector3 cursorMap = cameraController.transform.InverseTransformPoint(transform.position + transform.TransformDirection(200, 0, 0));
        cursorMap = cursorMap * 5.55f / 200;
        Vector2 cursorScaledMap = new Vector2(cursorMap.x, cursorMap.y) / canvasScale;
        cursor.localPosition = cursorScaledMap;

        foreach (GameObject g in planeSet)
        {
            PlaneController tempController = g.GetComponent<PlaneController>();
            
            //lead time is distance from self divided by self speed
            Vector3 enemyVel = tempController.rb.velocity;
            // Lead time is distance divided by (1000 + own forward speed).
            float leadTime = Mathf.Abs(Vector3.Magnitude(transform.position - g.transform.position)) / (1000 + speeds[0]);

            Vector3 markerMap = cameraController.transform.InverseTransformPoint(g.transform.position);
            Vector3 markerLeadMap = cameraController.transform.InverseTransformPoint(g.transform.position - enemyVel * leadTime);
            markerMap = markerMap * 5.55f / Mathf.Abs(markerMap.z);
            markerLeadMap = markerLeadMap * 5.55f / Mathf.Abs(markerLeadMap.z);

            // Markers show only for planes in front of the camera (z > 0) whose projection lies
            // within the canvas size.
            if (markerMap.z > 0 && Mathf.Abs(markerMap.x) <= canvasWidth && Mathf.Abs(markerMap.y) <= canvasHeight)
            {
                Vector2 markerScaledMap = new Vector2(markerMap.x / canvasScale, markerMap.y / canvasScale);
                Vector2 markerLeadScaledMap = new Vector2(markerLeadMap.x / canvasScale, markerLeadMap.y / canvasScale);

                // First sighting creates both markers at 0.2 scale under the panel; the lead
                // marker starts at the projected lead point.
                if (!playerMarkers.ContainsKey(g))
                {
                    GameObject marker = new GameObject();
                    marker.AddComponent<Image>().sprite = markerImg;
                    RectTransform rt = marker.GetComponent<RectTransform>();
                    rt.SetParent(parentPanel.transform);
                    rt.localPosition = new Vector3(markerScaledMap.x, markerScaledMap.y, 0);
                    rt.localEulerAngles = Vector3.zero;
                    rt.localScale = new Vector3(.2f, .2f, .2f);
                    marker.SetActive(true);

                    playerMarkers.Add(g, marker);
                    GameObject shootMarker = new GameObject();
                    shootMarker.AddComponent<Image>().sprite = shootMarkerImg;
                    RectTransform st = shootMarker.GetComponent<RectTransform>();
                    st.SetParent(parentPanel.transform);
                    st.localPosition = new Vector3(markerLeadScaledMap.x, markerLeadScaledMap.y, 0);
                    st.localEulerAngles = Vector3.zero;
                    st.localScale = new Vector3(.2f, .2f, .2f);
                    shootMarker.SetActive(true);
                    shooterMarkers.Add(g, shootMarker);
                }
                else
                {
                    playerMarkers[g].SetActive(true);
                    shooterMarkers[g].SetActive(true);

                    RectTransform rT = playerMarkers[g].GetComponent<RectTransform>();
                    rT.localPosition = new Vector3(markerScaledMap.x, markerScaledMap.y, 0);
                    rT.localEulerAngles = Vector3.zero;
                    RectTransform rTS = shooterMarkers[g].GetComponent<RectTransform>();
                    Vector3 oldSM = rTS.localPosition;
                    // After that, the lead marker moves halfway each frame toward the marker
                    // position offset by the enemy's x/y velocity × lead time, which smooths its
                    // motion.
                    rTS.localPosition = (new Vector3(markerScaledMap.x + enemyVel.x * leadTime, markerScaledMap.y + enemyVel.y * leadTime, 0) + oldSM)/2;
                    rTS.localEulerAngles = Vector3.zero;
                }
                // Markers are positioned first and then hidden when that player is not alive.
                if (!tempController.isAlive)
                {
                    playerMarkers[g].SetActive(false);
                    shooterMarkers[g].SetActive(false);
                }
            }
            else
            {
                // Off-screen markers are hidden but kept for reuse.
                if (playerMarkers.ContainsKey(g))
                {
                    playerMarkers[g].SetActive(false);
                    shooterMarkers[g].SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// On the server, destroys directly; on a client, sends the request through CmdDestroyObject.
    /// </summary>
    public void DestroyObjectFunc(GameObject _obj)
    {
        if (isServer)
        {
            DestroyObject(_obj);
        }
        else
        {
            CmdDestroyObject(_obj);
        }
    }

    public void DestroyObject(GameObject _obj)
    {
        NetworkServer.Destroy(_obj);
    }

    [Command]
    private void CmdDestroyObject(GameObject obj)
    {
        DestroyObject(obj);
    }

    /// <summary>
    /// Scales control torque by forward speed. At 0 it is about 0.0001, at 18 it is 0.5, and at 27
    /// about 0.99. It stays near 1 through 70, drops to 0.5 at 120, and for reverse speed reaches
    /// 0.5 at −18.
    /// </summary>
    private float SpeedMultiplier(float speed)
    {
        float output = 0;
        if (speed <= 0)
        {
            output = 1 / (1 + Mathf.Exp((speed + 9*2)/2));
        }
        else if (speed <= 70)
        {
            output = 1 / (1 + Mathf.Exp((-speed + 9*2)/2));
        }
        else if (speed > 70)
        {
            output = 1 / (1 + Mathf.Exp((speed - 60*2) / 2));
        }
    return output;
    }
}
