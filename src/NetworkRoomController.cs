using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class NetworkRoomController : NetworkBehaviour
{
    public NetworkManager networkManager;
    public InputField portEntry;
    
    // Start is called before the first frame update
    void Start()
    {
        networkManager = gameObject.GetComponent<NetworkManager>();
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void PortValueChanged()
    {
        int port;
        // Text that does not parse as an int leaves the current port unchanged.
        if (int.TryParse(portEntry.text, out port))
        {
            networkManager.networkPort = port;
        }
    }
}
