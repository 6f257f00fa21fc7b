/*
 * Keeps a replicated list of per-player state: an alive flag and five attachment flags for plane
 * parts, held in a UNet SyncListStruct that the server changes and clients receive. On Start the
 * server fills the list from every object tagged NonLocalPlayer plus its own object. Each frame,
 * any tagged player not yet listed is added, either directly on the server or through a Command
 * sent from a client. Every instance copies an added entry onto its own plane parts when the
 * entry's ID matches its netId.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using System.Linq;

public class ServerController : NetworkBehaviour {
	public class SyncListPlayerStatList : SyncListStruct<PlayerStatList> {
		/// <summary>
		/// The write order here must match the read order in DeserializeItem: the network ID first,
		/// then the six flags.
		/// </summary>
		public override void SerializeItem(NetworkWriter writer, PlayerStatList item) {
			writer.Write(item.playerID);
			writer.Write(item.isAlive);
			writer.Write(item.eA);
			writer.Write(item.bA);
			writer.Write(item.pA);
			writer.Write(item.wA);
			writer.Write(item.rA);
		}

		public override PlayerStatList DeserializeItem(NetworkReader reader) {
			PlayerStatList item = new PlayerStatList();
			// Reads the fields in exactly the order SerializeItem wrote them; changing one method
			// without the other misaligns every field.
			item.playerID = reader.ReadNetworkId();
			item.isAlive = reader.ReadBoolean();
			item.eA = reader.ReadBoolean();
			item.bA = reader.ReadBoolean();
			item.pA = reader.ReadBoolean();
			item.wA = reader.ReadBoolean();
			item.rA = reader.ReadBoolean();
			return item;
		}
	};

	/// <summary>
	/// One entry per player, with its flags filled in the order eL, body, propellorTR, wing, rudder
	/// wherever this class builds an entry.
	/// </summary>
	public struct PlayerStatList {
		public NetworkInstanceId playerID;
		public bool isAlive;
		public bool eA;
		public bool bA;
		public bool pA;
		public bool wA;
		public bool rA;
	};

	public NetworkInstanceId thisNetID;

	public SyncListPlayerStatList _syncPlayerStats = new SyncListPlayerStatList();
	public PlaneController planeController;

	// Use this for initialization
	void Start() {
		// The hook is set before the server adds anything below, so this instance also sees those
		// additions.
		_syncPlayerStats.Callback = OnListChanged;
		planeController = gameObject.GetComponent<PlaneController>();
		// OnListChanged compares entries against this ID to pick out the one for this plane.
		thisNetID = planeController.netId;

		if (isServer) {
			List<GameObject> tempList = new List<GameObject>(GameObject.FindGameObjectsWithTag("NonLocalPlayer"));
			// The server's own object is added so that it gets an entry alongside the objects
			// found by tag.
			tempList.Add(this.gameObject);
			foreach (GameObject objIn in tempList) {
				PlaneController pAdd = objIn.GetComponent<PlaneController>();
				AddPlayer(_syncPlayerStats, pAdd.netId, false, 
					pAdd.eL.gameObject.GetComponent<PlaneCollisionController>().isAttached,
					pAdd.body.gameObject.GetComponent<PlaneCollisionController>().isAttached,
					pAdd.propellorTR.gameObject.GetComponent<PlaneCollisionController>().isAttached,
					pAdd.wing.gameObject.GetComponent<PlaneCollisionController>().isAttached,
					pAdd.rudder.gameObject.GetComponent<PlaneCollisionController>().isAttached);
			}
		}
	}

	// Update is called once per frame
	void Update() {
		List<GameObject> playersToUpdate = new List<GameObject>(GameObject.FindGameObjectsWithTag("NonLocalPlayer"));

		foreach (GameObject obj in playersToUpdate) {
			PlaneController pC = obj.GetComponent<PlaneController>();
			// Players are matched by playerID, and those already listed are skipped.
			if (!_syncPlayerStats.ToList().Any(x => x.playerID == pC.netId)) {
				if (isServer) {
					Debug.Log(pC.netId);
					AddPlayer(_syncPlayerStats, pC.netId, false,
					pC.eL.gameObject.GetComponent<PlaneCollisionController>().isAttached,
					pC.body.gameObject.GetComponent<PlaneCollisionController>().isAttached,
					pC.propellorTR.gameObject.GetComponent<PlaneCollisionController>().isAttached,
					pC.wing.gameObject.GetComponent<PlaneCollisionController>().isAttached,
					pC.rudder.gameObject.GetComponent<PlaneCollisionController>().isAttached);
				}
				else {
					Debug.Log(pC.netId);
					// A client cannot change a SyncList, so it asks the server to add the entry
					// through a Command.
					CmdAddPlayer(pC.netId, false,
						pC.eL.gameObject.GetComponent<PlaneCollisionController>().isAttached,
						pC.body.gameObject.GetComponent<PlaneCollisionController>().isAttached,
						pC.propellorTR.gameObject.GetComponent<PlaneCollisionController>().isAttached,
						pC.wing.gameObject.GetComponent<PlaneCollisionController>().isAttached,
						pC.rudder.gameObject.GetComponent<PlaneCollisionController>().isAttached);
				}
			}
		}
	}

	[Command]
	private void CmdAddPlayer(NetworkInstanceId idIn, bool aliveIn, bool eAIN, bool bAIN, bool pAIN, bool wAIN, bool rAIN) {
		AddPlayer(_syncPlayerStats, idIn, aliveIn, eAIN, bAIN, pAIN, wAIN, rAIN);
	}

	private void AddPlayer(SyncListPlayerStatList sL, NetworkInstanceId idIn, bool aliveIn, bool eAIN, bool bAIN, bool pAIN, bool wAIN, bool rAIN) {
		PlayerStatList p = new PlayerStatList {
			playerID = idIn,
			isAlive = aliveIn,
			eA = eAIN,
			bA = bAIN,
			pA = pAIN,
			wA = wAIN,
			rA = rAIN
		};
		sL.Add(p);
	}

	[Command]
	private void CmdUpdatePlayerSettings(PlayerStatList pSL) {
		// The server drops any update whose playerID is not this object's netId.
		if (pSL.playerID != netId) {
			return;
		}
		try {
			// If no entry matches, Find returns a default struct and the lookup or removal falls
			// into the empty catch, so the new entry is simply appended.
			int i = _syncPlayerStats.IndexOf(_syncPlayerStats.ToList().Find(x => x.playerID == pSL.playerID));
			_syncPlayerStats.RemoveAt(i);//dangerous
		}
		catch { }
		// The entry is appended, not replaced in place, because OnListChanged acts only on OP_ADD.
		_syncPlayerStats.Add(pSL);
	}

	public void UpdatePlayerSettings(PlayerStatList _pSL) {
		CmdUpdatePlayerSettings(_pSL);
	}

	private void OnListChanged(SyncListPlayerStatList.Operation op, int index) {
		// Only additions whose ID is this object's netId are applied; removals and other players'
		// entries are ignored.
		if (op == SyncListPlayerStatList.Operation.OP_ADD && _syncPlayerStats[index].playerID == thisNetID) {
			PlayerStatList p = _syncPlayerStats[index];
			planeController.isAlive = p.isAlive;
			planeController.eL.gameObject.GetComponent<PlaneCollisionController>().isAttached = p.eA;
			planeController.body.gameObject.GetComponent<PlaneCollisionController>().isAttached = p.bA;
			planeController.propellorTR.gameObject.GetComponent<PlaneCollisionController>().isAttached = p.pA;
			planeController.wing.gameObject.GetComponent<PlaneCollisionController>().isAttached = p.wA;
			planeController.rudder.gameObject.GetComponent<PlaneCollisionController>().isAttached = p.rA;
		}
	}
}
