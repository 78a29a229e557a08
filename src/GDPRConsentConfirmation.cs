using UnityEngine;

/// <summary>
/// Sits on the consent popup: both of its buttons hand the player's answer to GDPRManager, once
/// for each showing, then close the popup and resume play.
/// </summary>
public class GDPRConsentConfirmation : MonoBehaviour
{
    public bool isClickOnce = false;

    public void OnConsentButtonClick(bool userConsent)
    {
        if (isClickOnce)
        {
            return;
        }

        isClickOnce = true;
        GDPRManager.Instance.SendUserConsentResponse(userConsent);
        gameObject.SetActive(false);
        Time.timeScale = 1;
    }
}
