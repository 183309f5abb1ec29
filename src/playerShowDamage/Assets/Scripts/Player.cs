/*
 * Pairs a connection id with its avatar and active flag.
 */
using UnityEngine;

public class Player {
	public int connectionId;
	public GameObject avatar;
	public bool isActive;
}
