/*
 * Pays for the shown gift bundle using the payID that SceneGifs sets. On success it closes the
 * gifts panel through SceneGifs, which quits the level shortly after. A failed payment leaves the
 * panel open.
 */
using UnityEngine;
using UnityEngine.UI;

public class SceneGiftsPay : MonoBehaviour
{
    public int payID;
    [SerializeField]
    private SceneGifs sceneGifts;

    public void Pay_btn()
    {

        StartCoroutine(GameUserData.instance.PayGood(payID, _onComplete));
    }

    private void _onComplete(bool success)
    {
        if (success == true)
        {
            sceneGifts.OnClick_CloseGiftsPanel();
        }
        else {
            return;
        }
    }
}
