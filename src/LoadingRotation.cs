/*
 * Spins its object about local Z at quate degrees per second.
 */
using UnityEngine;

public class LoadingRotation : MonoBehaviour {

	public float quate;
	private void Update()
	{
		transform.Rotate(0,0,-quate * Time.deltaTime,Space.Self);
	}
}
