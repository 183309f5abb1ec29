/*
 * Serializable group of energy nodes under an integer area number; each instance starts with an
 * empty list.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class EnergyNodeArea {
    public int area;
	public List<EnergyNode> energyNodes = new List<EnergyNode>();
}
