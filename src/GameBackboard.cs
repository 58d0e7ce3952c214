/*
 * Sets the backboard's material texture by index and caches the current index to skip
 * reassignment. A missing array or an out-of-range index restores defaultTexture and returns
 * false.
 */
using UnityEngine;

public class GameBackboard : MonoBehaviour {
	public Texture defaultTexture;
	public Texture[] textures;
	int __index = -1;

	public bool Set(int index) {
		var renderer = GetComponent<Renderer>();
		var material = renderer == null ? null : renderer.material;
		if (material == null) {
			return false;
		}
		if (textures != null && index >= 0 && index < textures.Length) {
			// Avoids reassigning when unchanged; -1 means no indexed texture is set.
			if (index == __index) {
				return true;
			}
			var texture = textures[index];
			// A null entry returns false and keeps the previous texture and index.
			if (texture == null) {
				return false;
			}
			material.mainTexture = texture;
			__index = index;
			return true;
		}
		else {
			material.mainTexture = defaultTexture;
			__index = -1;
			return false;
		}
	}

	void Awake() {
		__index = -1;
	}
}
