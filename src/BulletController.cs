/*
 * Counts down a bullet's bounces on each collision and, once none remain, passes the bullet to
 * planeController.DestroyObjectFunc. A ten-second coroutine passes it to
 * planeController.DestroyObject. Both paths run only where this instance has authority.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class BulletController : NetworkBehaviour
{
    public int bouncesAllowed;
    public PlaneController planeController;

    private Rigidbody rigidbody;
    
    // Start is called before the first frame update
    void Start()
    {
        rigidbody = gameObject.GetComponent<Rigidbody>();
        if (hasAuthority)
        {
            StartCoroutine(TimeKill());
        }
    }

    // Update is called once per frame
    void Update()
    {
    }

    void OnCollisionEnter(Collision other)
    {
        if (hasAuthority)
        {
            // With bouncesAllowed at 2, the first two hits only decrement it and the third passes
            // the bullet on.
            if (bouncesAllowed > 0)
            {
                bouncesAllowed--;
            }
            else
            {
                planeController.DestroyObjectFunc(gameObject);
            }
        }
    }

    private IEnumerator TimeKill()
    {
        yield return new WaitForSeconds(10f);
        planeController.DestroyObject(gameObject);
    }
}
