/*
 * Runs the client side of a multiplayer match over Unity's low-level NetworkTransport, exchanging
 * UTF-16 text messages whose fields are split by '|' and sub-fields by '%'. Connect opens the host
 * and the connection. Update then drains incoming events each frame and dispatches each message by
 * its first field to a handler that spawns, moves, hides or alters avatars in the shared players
 * list, while also streaming the local avatar's position. Command methods build outgoing messages
 * and hand them to Send. SpawnPlayer names avatars "<connectionId>|<name>", and several commands
 * recover the id from that name.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using System;
using System.Collections.Generic;


public class Client : MonoBehaviour {
	/// <summary>
	/// Caps the number of connections the host topology accepts.
	/// </summary>
	private const int MAX_CONNECTION = 100;

	private int hostId;
	private int webHostID;
	private int reliableChannel;
	private int unreliableChannel;

	/// <summary>
	/// Our id as assigned by the server in the "Player Connect" message; handlers compare against
	/// it to tell our own avatar from others.
	/// </summary>
	private int ourClientId;
	/// <summary>
	/// Connection handle returned by NetworkTransport.Connect; Send uses it for every outgoing
	/// message.
	/// </summary>
	private int connectionId;

	private byte error;

	public string IP = "127.0.0.1";
	public int port = 3000;

	public Canvas canvas;
	public Canvas reSpawnCanvas;

	public InputField playerNameInput;
	public GameObject playerPrefab;

	public GameObject[] energyNode;

	private string playerName;
	private bool isConnected = false;
	private bool firstClick = true;
	/// <summary>
	/// While true, Update streams our avatar's position; SpawnPlayer and ReSpawn set it and
	/// CommandDisconnect clears it.
	/// </summary>
	private bool localPlayer = false;

	public List<Player> players = new List<Player> ();
	private float lastMovementUpdate;
	/// <summary>
	/// Minimum seconds between position sends, checked against Time.time in Update.
	/// </summary>
	private float movementupdateRate = 0.01f;

	public void Connect ()
	{
		// The flag is cleared for the body and reset at its end, so a later call passes the check
		// again.
		if (firstClick) {

			firstClick = false;

			playerName = playerNameInput.text;

			NetworkTransport.Init ();
			// The invariant culture makes float and double ToString and Parse use '.' as the
			// decimal separator, so numbers in messages parse the same on every machine.
			System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
			ConnectionConfig cc = new ConnectionConfig ();

			// The channel ids returned here are what Send takes: reliable for commands, unreliable
			// for the frequent position updates.
			reliableChannel = cc.AddChannel (QosType.Reliable);
			unreliableChannel = cc.AddChannel (QosType.Unreliable);

			HostTopology topology = new HostTopology (cc, MAX_CONNECTION);

			// Port 0 lets the system choose the local port for this host.
			hostId = NetworkTransport.AddHost (topology, 0);

			connectionId = NetworkTransport.Connect (hostId, IP, port, 0, out error);

			// Update does nothing until this is set.
			isConnected = true;

			canvas.gameObject.SetActive (false);

			firstClick = true;

		}
	}

	public void ReSpawn ()
	{
		if (firstClick) {

			firstClick = false;

			// Re-enables position streaming in Update.
			localPlayer = true;

			// Looks up our own Player and heals it by its full max blood before the server is told
			// about the respawn.
			Player p = players.Find (x => x.connectionId == ourClientId);
			CommandHeal (p.avatar, p.avatar.GetComponent<PlayerBaseValue> ().get_max_blood ());

			string m = "Player ReSpawn";
			Send (m, reliableChannel);

			reSpawnCanvas.gameObject.SetActive (false);

			firstClick = true;

		}
	}


	private void Update ()
	{
		if (!isConnected) {
			return;
		}

		int recHostId;
		// Shadows the connectionId field; Send still uses the field.
		int connectionId;
		int channelId;
		// A fresh 2048-byte buffer each frame; a message longer than this cannot be received.
		byte[] recBuffer = new byte[2048];
		int bufferSize = 2048;
		int dataSize;
		byte error;

		NetworkEventType recData = NetworkEventType.DataEvent;

		// Keeps calling Receive until it reports Nothing, so every event queued since the last
		// frame is handled in this frame.
		do {
			recData = NetworkTransport.Receive (out recHostId, out connectionId, out channelId, recBuffer, bufferSize, out dataSize, out error);
			// Only data events are decoded; other event types fall through to the position send.
			if (recData == NetworkEventType.DataEvent) {
				string msg = System.Text.Encoding.Unicode.GetString (recBuffer, 0, dataSize);
				// Element 0 is the message kind; the remaining elements are its arguments, which
				// each handler parses by position.
				string[] splitData = msg.Split ('|');

				switch (splitData [0]) {
				case "Player Connect":
					OnPlayerConnect (splitData);
					break;
				case "Other Player Connect":
					OnOtherPlayerConnect (splitData [1]);
					break;
				case "Player Disconnect":
					OnPlayerDisconnect (Int32.Parse (splitData [1]));
					break;
				case "Player Dead":
					OnPlayerDead (Int32.Parse (splitData [1]));
					break;
				case "Player ReSpawn":
					OnPlayerReSpawn (Int32.Parse (splitData [1]));
					break;
				case "Players Position Rotation":
					OnPlayersPositionRotation (splitData);
					break;

				case "Player Chenge Health":
					OnPlayerChengeHealth (splitData);
					break;
				case "Player Chenge Score":
					OnPlayerChengeScore (splitData);
					break;
				case "Player Chenge MaxBlood":
					OnPlayerChengeMaxBlood (splitData);
					break;
				case "Player Change Skin":
					OnPlayerChangeSkin (Int32.Parse (splitData [1]), splitData[2]); 
					break;

				case "Player Skill Hook":
					OnPlayerSkillHook (Int32.Parse (splitData [1]), splitData [2]);
					break;
				case "Player Skill Smoke":
					OnPlayerSkillSmoke (Int32.Parse (splitData [1]), splitData [2]);
					break;
				case "Player Skill Bleed":
					OnPlayerSkillBleed (splitData [1]);
					break;
				case "Player Skill Slow":
					OnPlayerSkillSlow (splitData [1]);
					break;
				case "Player Skill Stealth":
					OnPlayerSkillStealth (Int32.Parse(splitData [1]));
					break;
				case "Player Stop Stealth":
					OnPlayerStopStealth (Int32.Parse(splitData [1]));
					break;

				case "Instantiate Energy":
					OnInstantiateEnergy (splitData);
					break;
				case "Energy Destroy":
					OnEnergyDestroy (splitData);
					break;

				case "Game Time":
					OnGameTime (Int32.Parse(splitData [1]));
					break;


				default:
					print ("Invalid message : " + msg);
					break;
				}
			}

			// This runs once per Receive call, but Time.time does not change within a frame, so
			// after the first send the check fails and at most one position goes out per frame.
			if (localPlayer && Time.time - lastMovementUpdate > movementupdateRate) {
				lastMovementUpdate = Time.time;
				string m = "Player Position Rotation|";
				// Sends "x%z%yaw" of our avatar, for example "Player Position
				// Rotation|12.5%-3%90".
				m += players.Find (x => x.connectionId == ourClientId).avatar.transform.position.x.ToString () + '%'
				+ players.Find (x => x.connectionId == ourClientId).avatar.transform.position.z.ToString () + '%'
				+ players.Find (x => x.connectionId == ourClientId).avatar.transform.rotation.eulerAngles.y.ToString ();
				Send (m, unreliableChannel);

			}

		} while (recData != NetworkEventType.Nothing);
	}

	public void CommandDisconnect ()
	{
		string m = "Client Disconnect";
		// Cleared before sending, so no further position updates follow the disconnect message.
		localPlayer = false;
		Send (m, reliableChannel);
	}

	public void CommandHealthChange (GameObject playerFrom, GameObject playerTo, double healthChange)
	{
		string m = "Player Attack|";
		// The target's id is the part of its avatar name before '|', so an avatar named "7|name"
		// gives 7.
		string[] c = playerTo.name.Split ('|');
		var intc = int.Parse (c [0]);

		// playerFrom is not part of the message; only the target id and the amount are sent.
		m += intc.ToString () + '|' + healthChange.ToString ();
		Send (m, reliableChannel);
	}

	public void CommandHeal (GameObject player, double changeBlood)
	{
		string m = "Player Heal|";

		m += changeBlood.ToString ();
		Send (m, reliableChannel);
	}

	public void CommandPlayerScore (GameObject player, int score)
	{
		string m = "Player Score|";

		m += score.ToString ();
		Send (m, reliableChannel);
	}

	public void CommandPlayerLevelUp(GameObject player, double chengeMaxBlood)
	{
		string m = "Change Max Blood|";

		m += chengeMaxBlood.ToString ();
		Send (m, reliableChannel);
	}

	public void CommandLearnSkill(int level,int skill)
	{
		string m = "Learn Skill|";

		m += level.ToString () + '|' + skill.ToString ();
		Send (m, reliableChannel);
	}

	public void CommandSkillHook(Vector3 playerPosition, Quaternion playerRotation)
	{
		string m = "Skill Hook|";

		// Same "x%z%yaw" layout as the position message; OnPlayerSkillHook reads it back in that
		// order.
		m += playerPosition.x.ToString () + '%' + playerPosition.z.ToString () + '%' + playerRotation.eulerAngles.y.ToString ();
		Send (m, reliableChannel);
	}
	public void CommandSkillSmoke(Vector3 playerPosition)
	{
		string m = "Skill Smoke|";

		m += playerPosition.x.ToString () + '%' + playerPosition.z.ToString ();
		Send (m, reliableChannel);
	}
	public void CommandSkillBleed(List<GameObject> p)
	{
		string m = "Skill Bleed|";

		// An empty list sends nothing.
		if (p.Count == 0) {
			return;
		}

		// Collects the id prefix of each avatar name, so avatars "3|a" and "5|b" yield "Skill
		// Bleed|3%5" after the trailing '%' is trimmed.
		foreach (GameObject obj in p) {
			string[] c = obj.name.Split ('|');
			m += c [0] + '%';
		}

		m = m.Trim ('%');

		Send (m, reliableChannel);
	}
	public void CommandSkillSlow(List<GameObject> p)
	{
		string m = "Skill Slow|";

		if (p.Count == 0) {
			return;
		}

		// Same id list format as CommandSkillBleed, for example "Skill Slow|3%5".
		foreach (GameObject obj in p) {
			string[] c = obj.name.Split ('|');
			m += c [0] + '%';
		}

		m = m.Trim ('%');

		Send (m, reliableChannel);

	}
	public void CommandSkillStealth()
	{
		string m = "Skill Stealth";

		Send (m, reliableChannel);
	}
	public void CommandStopStealth()
	{
		string m = "Stop Stealth";

		Send (m, reliableChannel);
	}

	public void CommandDestroyEnergy (GameObject energy)
	{
		string m = "Energy Destroy|";

		// The energy object's name is what OnInstantiateEnergy assigned, so OnEnergyDestroy can
		// find it by name on every client.
		m += energy.name;

		Send (m, reliableChannel);
	}


	/// <summary>
	/// Expects "Player Connect|&lt;ourId&gt;|&lt;player&gt;|&lt;player&gt;..." where each player is
	/// "name%id%x%z%rotY%maxBlood%blood%skill%score%isActive".
	/// </summary>
	private void OnPlayerConnect(string[] data)
	{
		// Must be set before the loop below, which compares entries against it.
		ourClientId = Int32.Parse (data [1]);

		Send ("Client Connect|" + playerName, reliableChannel);//self player connect

		for (int i = 2; i < data.Length; i++) {//self + other connect
			string[] d = data [i].Split ('%');

			// Our own entry is skipped here, so this message spawns only the other players.
			if (Int32.Parse (d [1]) != ourClientId) {
				SpawnPlayer (d [0],Int32.Parse (d [1]),float.Parse(d [2]), float.Parse (d [3]), float.Parse (d [4]), double.Parse(d [5]), double.Parse(d [6]), d[7],Int32.Parse(d [8]), bool.Parse(d [9]));
			}
		}
	}

	private void OnOtherPlayerConnect(string data)//other player connect
	{
		string[] d = data.Split ('%');
		SpawnPlayer (d [0],Int32.Parse (d [1]),float.Parse(d [2]), float.Parse (d [3]), float.Parse (d [4]), double.Parse(d [5]), double.Parse(d [6]), d[7],Int32.Parse(d [8]), bool.Parse(d [9]));
	}

	private void OnPlayerDisconnect(int cnnId)
	{
		// Removes the avatar and its list entry, so later messages for this id find nothing.
		Player p = players.Find(x => x.connectionId == cnnId);
		if (p.avatar != null) {
			Destroy (p.avatar);
		}
		players.Remove (p);
	}

	private void OnPlayerDead(int cnnId)
	{
		Player p = players.Find(x => x.connectionId == cnnId);
		if (p.avatar != null) {
			p.avatar.SetActive (false);
			// With isActive false, OnPlayersPositionRotation hides this avatar instead of showing
			// it again.
			p.isActive = false;
			print (cnnId + "is dead" + p.isActive);
		}
	}

	private void OnPlayerReSpawn(int cnnId)
	{
		Player p = players.Find(x => x.connectionId == cnnId);
		if (p.avatar != null) {
			p.avatar.SetActive (true);
			// Lets OnPlayersPositionRotation show and move this avatar again.
			p.isActive = true;
		}
	}

	/// <summary>
	/// Each entry after the first is "id%x%z%yaw". An entry is applied only when it is not our own,
	/// its player and avatar exist, and our own avatar exists to measure distance from.
	/// </summary>
	private void OnPlayersPositionRotation (string[] data)
	{
		for (int i = 1; i < data.Length; i++) {
			string[] d = data [i].Split ('%');
			if (Int32.Parse (d [0]) != ourClientId && players.Find(x => x.connectionId == Int32.Parse (d [0])) != null
			   && players.Find(x => x.connectionId == Int32.Parse (d [0])).avatar != null
			   && players.Find(x => x.connectionId == ourClientId) != null
				&& players.Find(x => x.connectionId == ourClientId).avatar != null) {

				Vector3 position = new Vector3 (float.Parse (d [1]), 0, float.Parse (d [2]));
				// Players closer than 300 units to our avatar and still active are shown and
				// moved; all others are hidden.
				if (Vector3.Distance(position, players.Find(x => x.connectionId == ourClientId).avatar.transform.position) < 300
					&& players.Find(x => x.connectionId == Int32.Parse (d [0])).isActive) {
				
					// A hidden avatar is placed directly at the new position before it is shown,
					// so it reappears there and not at its old spot.
					if (!players.Find(x => x.connectionId == Int32.Parse (d [0])).avatar.activeSelf) {
						players.Find(x => x.connectionId == Int32.Parse (d [0])).avatar.transform.position = position;
						players.Find (x => x.connectionId == Int32.Parse (d [0])).avatar.SetActive (true);
					}
			
					Quaternion rotation = Quaternion.Euler (0, float.Parse (d [3]), 0);
					players.Find(x => x.connectionId == Int32.Parse (d [0])).avatar.GetComponent<PlayerController> ().changeCurrentPosition (position);
					players.Find(x => x.connectionId == Int32.Parse (d [0])).avatar.transform.rotation = rotation;
				} else {
					players.Find (x => x.connectionId == Int32.Parse (d [0])).avatar.SetActive (false);
				}
			}
		}
	}
	private void OnInstantiateEnergy (string[] data)
	{
		// Each entry is "name%x%z". The first letter of the name selects the energyNode prefab (n,
		// o, g, p, r, b, y, u map to indexes 0 to 7) and the parent object "Energy/<letter>". A
		// name starting with any other letter spawns nothing.
		for (int i = 1; i < data.Length; i++) {

			string[] d = data [i].Split ('%');

			string name = d [0];
			Vector3 position = new Vector3 (float.Parse (d [1]), 0, float.Parse (d [2]));

			switch (name [0]) {
			case 'n':
				GameObject iN = (GameObject)Instantiate (energyNode [0], position, Quaternion.identity);
				iN.name = name;
				iN.transform.parent = GameObject.Find ("Energy/" + name [0]).gameObject.transform;
				break;
			case 'o':
				GameObject iO = (GameObject)Instantiate (energyNode [1], position, Quaternion.identity);
				iO.name = name;
				iO.transform.parent = GameObject.Find ("Energy/" + name [0]).gameObject.transform;
				break;
			case 'g':
				GameObject iG = (GameObject)Instantiate (energyNode [2], position, Quaternion.identity);
				iG.name = name;
				iG.transform.parent = GameObject.Find ("Energy/" + name [0]).gameObject.transform;
				break;
			case 'p':
				GameObject iP = (GameObject)Instantiate (energyNode [3], position, Quaternion.identity);
				iP.name = name;
				iP.transform.parent = GameObject.Find ("Energy/" + name [0]).gameObject.transform;
				break;
			case 'r':
				GameObject iR = (GameObject)Instantiate (energyNode [4], position, Quaternion.identity);
				iR.name = name;
				iR.transform.parent = GameObject.Find ("Energy/" + name [0]).gameObject.transform;
				break;
			case 'b':
				GameObject iB = (GameObject)Instantiate (energyNode [5], position, Quaternion.identity);
				iB.name = name;
				iB.transform.parent = GameObject.Find ("Energy/" + name [0]).gameObject.transform;
				break;
			case 'y':
				GameObject iY = (GameObject)Instantiate (energyNode [6], position, Quaternion.identity);
				iY.name = name;
				iY.transform.parent = GameObject.Find ("Energy/" + name [0]).gameObject.transform;
				break;
			case 'u':
				GameObject iU = (GameObject)Instantiate (energyNode [7], position, Quaternion.identity);
				iU.name = name;
				iU.transform.parent = GameObject.Find ("Energy/" + name [0]).gameObject.transform;
				break;
			}
		}
	}

	private void OnEnergyDestroy(string[] data)
	{
		// Each argument is an object name; names that no longer exist in the scene are skipped.
		for (int i = 1; i < data.Length; i++) {
			string N = data [i];
			if (GameObject.Find (N)) {
				Destroy (GameObject.Find (N));
			}
		}
	}

	private void OnPlayerChengeHealth(string[] data)
	{
		int playerId = Int32.Parse (data [1]);

		// The new blood value is applied to the avatar of the id in field 1, our own included.
		players.Find (x => x.connectionId == playerId).avatar.GetComponent<PlayerBaseValue> ().OnChangeBlood (double.Parse (data [2]));
	}
	private void OnPlayerChengeScore(string[] data)
	{
		int playerId = Int32.Parse (data [1]);

		Transform p = players.Find (x => x.connectionId == playerId).avatar.transform.Find ("Health/Score");
		Text t = p.GetComponent<Text> ();
		t.text = Int32.Parse (data [2]).ToString ();
	}
	private void OnPlayerChengeMaxBlood(string[] data)
	{
		int playerId = Int32.Parse (data [1]);
		// Updates for our own id are ignored here.
		if (playerId != ourClientId) {
			players.Find (x => x.connectionId == playerId).avatar.GetComponent<PlayerBaseValue> ().change_max_blood (double.Parse (data [2]));
		}
	}

	private void OnPlayerChangeSkin (int cnnId, string data)
	{
		// Our own skin change is ignored.
		if (cnnId == ourClientId) {
			return;
		}
		// Character i is the skill picked at level i+1 and '0' means none. For "120", index 0
		// enables Skin/Level01/Skill01 and index 1 enables Skin/Level02/Skill02.
		for (int i = 0; i < data.Length; i++) {
			Transform t = players.Find (x => x.connectionId == cnnId).avatar.transform;
			if (data [i].ToString () != "0") {
				t.Find ("Skin/Level0" + (i + 1) + "/Skill0" + data [i]).gameObject.SetActive(true);

				// A skill at the second position also sets the passive skill to that digit and
				// hides Skin/Level00.
				if (i == 1) {
					string sD = data [i].ToString ();
					t.gameObject.GetComponent<PassiveSkill01> ().change_passive_skill (Int32.Parse(sD));

					t.transform.FindChild ("Skin/Level00").gameObject.SetActive (false);
				}

			}
		}
	}

	private void OnPlayerSkillHook(int cnnId, string data)
	{
		string[] d = data.Split ('%');

		// The caster's avatar is snapped to the sent position and yaw before the hook starts, so
		// the skill runs from the caster's own reported pose.
		GameObject target = players.Find (x => x.connectionId == cnnId).avatar;
		Vector3 position = new Vector3(float.Parse(d[0]),0,float.Parse(d[1]));
		Quaternion rotation = Quaternion.Euler (0, float.Parse (d [2]), 0);

		target.transform.position = position;
		target.transform.rotation = rotation;
		Skill02_Hook s = target.GetComponent<Skill02_Hook> ();
		s.start_skill ();
	}

	private void OnPlayerSkillSmoke(int cnnId, string data)
	{
		string[] d = data.Split ('%');

		GameObject target = players.Find (x => x.connectionId == cnnId).avatar;
		Vector3 position = new Vector3(float.Parse(d[0]),0,float.Parse(d[1]));

		Skill03_Smoke s = target.GetComponent<Skill03_Smoke> ();
		s.instSmoke (position);
	}

	private void OnPlayerSkillBleed(string data)
	{
		string[] d = data.Split ('%');

		for (int i = 0; i < d.Length; i++) {
			// Each listed id is a target hit by the skill, as CommandSkillBleed sends it;
			// Skill07_Bleed's return_target runs on every target's avatar.
			players.Find (x => x.connectionId == Int32.Parse (d [i])).avatar.GetComponent<Skill07_Bleed> ().return_target ();
		}
	}

	private void OnPlayerSkillSlow(string data)
	{
		string[] d = data.Split ('%');

		for (int i = 0; i < d.Length; i++) {
			players.Find (x => x.connectionId == Int32.Parse (d [i])).avatar.GetComponent<Skill08_Slow> ().return_target ();
		}
	}
	private void OnPlayerSkillStealth(int cnnId)
	{
		players.Find (x => x.connectionId == cnnId).avatar.GetComponent<Skill09_Stealth> ().start_skill ();
	}

	private void OnPlayerStopStealth(int cnnId)
	{
		players.Find (x => x.connectionId == cnnId).avatar.GetComponent<Skill09_Stealth> ().isVisible (true);
	}

	/// <summary>
	/// gTime drives the day cycle. The tilt uses integer division: gTime 0 gives 225 - 270/80 = 222
	/// degrees. Intensity is 1.2 - |gTime - 40| / 40 * 1.2, so it is 0 at gTime 0 and 80 and 1.2 at
	/// 40.
	/// </summary>
	private void OnGameTime(int gTime)
	{
		GameObject d = GameObject.Find ("Game Light");
		Light l = d.GetComponent<Light> ();

		d.transform.rotation = Quaternion.Euler (225 - 270 * (gTime + 1) / 80, 90, 0);

		float newI = 1.2f - Mathf.Abs (gTime - 40) / 40f * 1.2f;

		l.intensity = newI;
		// Before 40 the light is grey scaled by intensity; from 40 on, the red channel stays full
		// while green and blue fade.
		if (gTime - 40 < 0) {
			l.color = new Color (newI / 1.2f, newI / 1.2f, newI / 1.2f, 1.0f);
		} else {
			l.color = new Color (1.0f, newI / 1.2f, newI / 1.2f, 1.0f);
		}

		// Campfire intensity ramps up over 65 to 69 (65 gives 2, 69 gives 10) and down over 10 to
		// 14 (10 gives 8, 14 gives 0); at other times it keeps its last value.
		if (gTime < 70 && gTime >= 65) {
			GameObject c = GameObject.Find ("Campfire Light");
			Light ca = c.GetComponent<Light> ();
			ca.intensity = 10f * (gTime - 64) / 5f;
		} else if (gTime >= 10 && gTime < 15) {
			GameObject c = GameObject.Find ("Campfire Light");
			Light ca = c.GetComponent<Light> ();
			ca.intensity = 10f * (14 - gTime) / 5f;
		}

	}

	private void SpawnPlayer (string playerName, int connectId, float positionX, float positionZ, float rotationY, double maxBlood, double blood, string skill, int score, bool isActive)
	{
		GameObject go = (GameObject)Instantiate (playerPrefab);

		go.transform.position = new Vector3 (positionX, 0, positionZ);
		// Sets the controller's target to the spawn point as well, so the avatar does not move
		// back toward an earlier target.
		go.GetComponent<PlayerController> ().changeCurrentPosition (new Vector3 (positionX, 0, positionZ));
		go.transform.rotation = Quaternion.Euler (0, rotationY,0);

		Transform p = go.transform.Find ("Health/Name");
		Text t = p.GetComponent<Text> ();
			t.text = playerName;

		// The "<id>|<name>" name is what the Command methods split to recover the id.
		go.name = connectId.ToString () + '|' + playerName;

		Transform s = go.transform.Find ("Health/Score");
		Text e = s.GetComponent<Text> ();

		e.text = score.ToString ();

		go.GetComponent<PlayerBaseValue> ().OnChangeBlood (blood);
		go.GetComponent<PlayerBaseValue> ().change_max_blood (maxBlood);

		go.SetActive (isActive);

		// Only our own avatar gets local control; the others have their rigidbody position frozen
		// and their skill skins applied from the skill string, decoded as in OnPlayerChangeSkin.
		if (connectId == ourClientId) {
			localPlayer = true;
			go.GetComponent<PlayerController> ().isLocalPlayer = true;

		} else {
			go.GetComponent<Rigidbody> ().constraints = RigidbodyConstraints.FreezePosition;
			for (int i = 0; i < skill.Length; i++) {

				if (skill [i] != '0') {
					go.transform.FindChild ("Skin/Level0" + (i + 1) + "/Skill0" + skill [i]).gameObject.SetActive (true);

					if (i == 1) {
						string sD = skill [i].ToString ();
						go.GetComponent<PassiveSkill01> ().change_passive_skill(Int32.Parse(sD));

						go.transform.FindChild ("Skin/Level00").gameObject.SetActive (false);
					}
				}
			}
		}

		// Every spawned avatar is tracked here, and every handler looks players up by connectionId
		// in this list.
		Player output = new Player();
		output.connectionId = connectId;
		output.avatar = go;
		output.isActive = isActive;
		players.Add (output);
	}

	private void Send (string message, int channelId)
	{
		// Encoding.Unicode is UTF-16, two bytes per char, so message.Length * 2 is the exact byte
		// count of msg.
		byte[] msg = System.Text.Encoding.Unicode.GetBytes (message);
		NetworkTransport.Send (hostId, connectionId, channelId, msg, message.Length * 2, out error);
	}
}
