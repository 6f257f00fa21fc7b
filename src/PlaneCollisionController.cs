/*
 * Handles damage to one part of the local player's plane. Each part indexes its sibling parts by
 * name at start. When a still-attached part is hit by anything but its own fresh debris, it
 * degrades the plane's flight values and asks the plane controller to spawn a networked copy of
 * the part. It then sends every part's attached state to the server controller. A hit on Body
 * disables the plane and detaches every remaining part first.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlaneCollisionController : MonoBehaviour
{
    public int health = 100;
    public bool isAttached = true;
    public bool acceptCollisions = true;
    public PlaneController pC;
    public ServerController sC;
    public Vector3 rot;
    public CameraController cam;
    public GameObject networkReplace;
    public Dictionary<string, PlaneCollisionController> partControllersDict = new Dictionary<string, PlaneCollisionController>();
    // Start is called before the first frame update
    void Start()
    {
        rot = transform.localEulerAngles;
        pC = GetComponentInParent<PlaneController>();
        sC = GetComponentInParent<ServerController>();
        
        // Every part, this one included, is keyed by object name, so duplicate sibling names make
        // Add throw, and the lookups below need Elevator, Rudder, Body, Wing and Propellor.
        foreach (PlaneCollisionController partController in transform.parent.gameObject.GetComponentsInChildren<PlaneCollisionController>())
        {
            partControllersDict.Add(partController.transform.name, partController);
        } 
    }

    // Update is called once per frame
    void Update()
    {
    }

    private void OnCollisionEnter(Collision other)
    {
        if (pC.isLocalPlayer && isAttached)
        {
            bool collide = true;
            // Layer 10 pieces whose parentNetID equals this plane's netId are ignored until they
            // set selfColliding, so fresh debris cannot hit the plane it came from.
            if (other.gameObject.layer == 10)
            {
                NetworkPartController networkPartController = other.gameObject.GetComponent<NetworkPartController>();
                if (networkPartController.parentNetID != pC.netId)
                {
                    collide = true;
                }
                else if (networkPartController.selfColliding)
                {
                    collide = true;
                }
                else
                {
                    collide = false;
                    Debug.Log("Hit own object");
                }
            }
            if (collide)
            {
                if (transform.name != "Body")
                {
                    DestroyedNotBody();
                    // Cleared before the stat list is built so this part's own dictionary entry
                    // already reports detached.
                    isAttached = false;
                    sC.UpdatePlayerSettings(new ServerController.PlayerStatList
                    {
                        playerID = sC.netId,
                        isAlive = true,
                        eA = partControllersDict["Elevator"].isAttached,
                        rA = partControllersDict["Rudder"].isAttached,
                        bA = partControllersDict["Body"].isAttached,
                        wA = partControllersDict["Wing"].isAttached,
                        pA = partControllersDict["Propellor"].isAttached
                    });
                }
                else
                {
                    DestroyedBody();
                    // With the flag cleared, later hits on the body stop at the isAttached check.
                    isAttached = false;
                    sC.UpdatePlayerSettings(new ServerController.PlayerStatList
                    {
                        playerID = sC.netId,
                        isAlive = false,
                        eA = false,
                        rA = false,
                        bA = false,
                        wA = false,
                        pA = false
                    });
                }
            }
        }
    }

    private void DestroyedBody()
    {
        pC.throttleMultiplier = 0;
        pC.liftMultiplier = 0;
        pC.pitchMult = 0;
        pC.rollMult = 0;
        pC.yawMult = 0;
        pC.rb.isKinematic = true;
        cam.isCrashed = true;
        // Children other than Body, Main Camera and Canvas are treated as parts; the isAttached
        // check keeps parts already lost from being handled and spawned twice.
        foreach (Transform part in transform.parent.transform)
        {
            if (part.name != "Body" && part.name != "Main Camera" && part.name != "Canvas")
            {
                PlaneCollisionController partController = part.GetComponent<PlaneCollisionController>();
                if (partController.isAttached)
                {
                    partController.isAttached = false;
                    partController.DestroyedNotBody();
                }
            }
        }
        pC.CmdSpawnObjects(transform.name, transform.position, transform.rotation, true);
    }

    private void DestroyedNotBody()
    {
        if (transform.name == "Elevator")
        {
            pC.pitchOffset += 2;
            // Each elevator loss halves lift, so 1 becomes 0.5.
            pC.liftMultiplier = pC.liftMultiplier / 2;
        }
        else if (transform.name == "Propellor")
        {
            pC.throttleMultiplier = 0;
        }
        else if (transform.name == "Wing")
        {
            pC.wingGone = true;
            // Wing loss leaves a thousandth of the lift (1 becomes 0.001) and swaps roll control
            // for a fixed random offset between -100 and 100.
            pC.liftMultiplier = pC.liftMultiplier / 1000;
            pC.rollOffset = Random.Range(-100f, 100f);
            pC.rollMult = 0;
        }
        else if (transform.name == "Rudder")
        {
            pC.rudderGone = true;
        }
        // False marks a non-body part here; DestroyedBody passes true for the body.
        pC.CmdSpawnObjects(transform.name, transform.position, transform.rotation, false);
    }
}
