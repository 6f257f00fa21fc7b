/*
 * Steers a detached camera after a plane. In flight, its starting local offset is reapplied along
 * the plane's own axes each frame. After a crash, the last world-space offset is held so the
 * camera stops turning with the wreck. Either way the camera stays at least five units above the
 * terrain tile it is over, found on a 1000-unit grid of named terrains.
 */
using UnityEngine;

public class CameraController : MonoBehaviour
{
    public bool isCrashed;
    public Vector3 planeDistance;
    public GameObject plane;
    private Vector3 planePrevRot;

    private Vector3 planeDifference;
    public PlaneController planeController;
    private float minHeight;

    // Start is called before the first frame update
    void Start()
    {
        // The editor offset from the parent plane becomes the follow offset; once unparented, the
        // camera must be placed by hand every frame.
        planeDistance = transform.localPosition;
        planeDifference = planeDistance;
        transform.parent = null;
        planePrevRot = plane.transform.rotation.eulerAngles;
        
        Terrain[] activeTerrain = Terrain.activeTerrains;
        foreach (Terrain terrain in activeTerrain)
        {
            terrain.detailObjectDistance = 500f;
            terrain.detailObjectDensity = 0.075f;
        } 
    }

    // Update is called once per frame
    void Update()
    {
        try
        {
            // GetClosestCurrentTerrain returns null when no tile name matches, so SampleHeight
            // throws and the floor falls back to 5.
            minHeight = GetClosestCurrentTerrain(transform.position).SampleHeight(transform.position) + 5;
        }
        catch (System.NullReferenceException)
        {
            minHeight = 5;
        }
        
        if (plane != null)
        {
            if (isCrashed)
            {
                // planeDifference is plane minus camera as last recorded while following, so
                // subtracting it holds that world offset however the plane now turns.
                Vector3 desiredPos = plane.transform.position - planeDifference;
                if (desiredPos.y < minHeight)
                {
                    desiredPos.y = minHeight;
                }

                transform.position = desiredPos;
                transform.LookAt(plane.transform, Vector3.up);
            }
            else
            {
                //Follow
                Vector3 desiredPos = plane.transform.position + plane.transform.right * planeDistance.x + plane.transform.up * planeDistance.y + plane.transform.forward * planeDistance.z;
                if (desiredPos.y < minHeight)
                {
                    desiredPos.y = minHeight;
                }
                transform.position = desiredPos;
                transform.LookAt(plane.transform, Vector3.up);
                planeDifference = plane.transform.position - transform.position;
            }

            planePrevRot = plane.transform.rotation.eulerAngles;
        }
    }

    public void ResetClicked()
    {
        isCrashed = false;
        planeController.Respawn();
        // This applies the offset along world axes; the next Update moves the camera back along
        // the plane's axes.
        transform.position = plane.transform.position + planeDistance;
    }

    //Given a worldpos, returns whichever terrain the playerpos is currently closest to (that is active)
    public Terrain GetClosestCurrentTerrain(Vector3 playerPos)
    {
        Terrain[] activeTerrains = Terrain.activeTerrains;
        //Just return if there is only 1 terrain, no need to do further processing.
        if (activeTerrains.Length == 1)
        {
            return Terrain.activeTerrain;
        }
        int x = 0;
        int z = 0;
        if (Mathf.Sign(playerPos.x) == 1)
        {
            // Finds the largest multiple of 1000 strictly below x: 2500 gives 2000, exactly 2000
            // gives 1000, and zero (Mathf.Sign(0) is 1) gives 0.
            for (int i = 0; i < playerPos.x; i += 1000)
            {
                x = i;
            }
        }
        else if (Mathf.Sign(playerPos.x) == -1)
        {
            // For negatives the cell start is taken: -2500 runs i through 0, -1000 and -2000,
            // leaving x at -3000; -500 gives -1000.
            for (int i = 0; i >= playerPos.x; i -= 1000)
            {
                x = i - 1000;
            }
        }

        if (Mathf.Sign(playerPos.z) == 1)
        {
            for (int i = 0; i < playerPos.z; i += 1000)
            {
                z = i;
            }
        }
        else if (Mathf.Sign(playerPos.z) == -1)
        {
            for (int i = 0; i >= playerPos.z; i -= 1000)
            {
                z = i - 1000;
            }
        }

        Vector3 pos = new Vector3(x, 0, z);
        string terrainName = string.Format("Terrain_{0}", pos);
        // The origin tile goes by plain Terrain instead of the coordinate pattern used for other
        // tiles.
        if (terrainName == "Terrain_(0.0, 0.0, 0.0)")
        {
            terrainName = "Terrain";
        }
        foreach (Terrain terrain in activeTerrains)
        {
            if (terrain.transform.name == terrainName)
            {
                return terrain;
            }
        }

        return null;
    }
}
