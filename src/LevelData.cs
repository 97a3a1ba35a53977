/*
 * Holds no data or behaviour; both methods are empty.
 */
using UnityEngine;

public class LevelData {
	
	void Start () {
	
	}
	
	void Update () {
	
	}
}
