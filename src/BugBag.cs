/*
 * Empty component: start, update and the buy-bag click handler do nothing.
 */
using UnityEngine;

public class BugBag : MonoBehaviour {

	void Start () {

	}

	void Update () {

	}

	public void OnClick_BuyBag() {

	}
}
