/*
 * Shows the name panel only while the stored username is empty; confirming passes the typed name
 * to Rename, whose result either hides the panel and tip or shows the tip.
 */
using UnityEngine.UI;
using UnityEngine;

public class NewName : MonoBehaviour {
	[SerializeField]
	InputField Peoplename;
	[SerializeField]
	GameObject tipsText;
	[SerializeField]
	GameObject NewNamePanel;

	public void Names() {
		string text = GameUserData.instance.username;
		if (string.IsNullOrEmpty(text)) {
			NewNamePanel.SetActive(true);
			return;
		}
		NewNamePanel.SetActive(false);

	}
	public void OnClick_Confirm() {
		StartCoroutine(GameUserData.instance.Rename(Peoplename.text, WriteName));
	}

	void WriteName(bool success) {
		if(success) {
			tipsText.SetActive(false);
			NewNamePanel.SetActive(false);
		} else {
			tipsText.SetActive(true);

		}
	}
}
