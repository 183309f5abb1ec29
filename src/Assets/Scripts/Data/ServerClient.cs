/*
 * Serializable per-connection player record: network ids, name, pose, blood values, skill ids,
 * score and an active flag.
 */
using UnityEngine;

[System.Serializable]
public class ServerClient {
	public int hostId;
	public int connectionId;
	public string playerName;
	public Vector3 position;
	public Quaternion rotation;
	public double max_blood;
	public double blood;
	public int[] skill;
	public int score;
	public bool isActive;

}
