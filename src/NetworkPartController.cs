using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class NetworkPartController : NetworkBehaviour
{
    public PlaneController planeController;

    // Start is called before the first frame update
    void Start()
    {
        StartCoroutine(CollisionWait());
    }

    // Update is called once per frame
    void Update()
    {
    }

    /// <summary>
    /// For waitForCollisions seconds its own plane passes through this part; after a further 300
    /// seconds it is removed regardless.
    /// </summary>
    private IEnumerator CollisionWait()
    {
        yield return new WaitForSeconds(waitForCollisions);
        selfColliding = true;
        yield return new WaitForSeconds(300);
        planeController.DestroyObject(gameObject);
    }

    public NetworkInstanceId parentNetID;
    public float waitForCollisions;
    public bool selfColliding;
}
