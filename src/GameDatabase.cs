/*
 * A ScriptableObject asset holding a keyed collection of Part records, each with integer stats,
 * timings and rates.
 */
using System;
using UnityEngine;

public class GameDatabase : ScriptableObject {
	[Dictionary]
	public Parts parts;

	[Serializable]
	public class Parts : Dictionary<Part> {}

	[Serializable]
	public struct Part {
		public int accuracy;
		public int speed;
		public int luck;
		public int energy;
		public int shootTime;
		public int jumpTime;
		public int catchRate;
		public int holdRate;
	}
}
