/*
 * Serializable record pairing a string node identifier with a world-space position.
 */
using UnityEngine;

[System.Serializable]
public class EnergyNode {
    public string nodeID;
	public Vector3 position;
}
