/*
 * Offers the player a gift code of the type chosen by the gift code handler. UpdateView shows the
 * album object for code type 1 or 2 and sets the legal text. Claim shows a please-wait overlay and
 * asks the server for a code tied to the Android device ID. On success it closes the popup, opens
 * the redeem page with that code, logs analytics and marks the type as given. On failure it
 * closes, shows a no-internet error and postpones the dialog. Declining also marks the type as
 * given, while postponing does not.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

//This popup informs the player that he/she found the soundtrack album
public class PopupAlbumGiveaway : PopupBase
{
    [SerializeField] private GameObject m_album1;
    [SerializeField] private GameObject m_album2;
    [SerializeField] private Text m_legalText;

    private string m_redeemCode = "PLACEHOLDER";

    #region Update texts
    protected override void UpdateView()
    {
        base.UpdateView();

        if (SingletonMonoBehaviour<GiftCodeHandler>.Instance.CodeType == 1)
        {
            m_album1.SetActive(true);
        }
        else if (SingletonMonoBehaviour<GiftCodeHandler>.Instance.CodeType == 2)
        {
            m_album2.SetActive(true);
        }

        m_legalText.text = SingletonMonoBehaviour<GiftCodeHandler>.Instance.LegalText;
    }
    #endregion

    /// <summary>
    /// Reads the Android secure setting "android_id" through JNI. It takes the current activity
    /// from the Unity player class, gets that activity's content resolver, and then calls
    /// Settings.Secure.getString.
    /// </summary>
    public string GetUniqueAndroidId()
    {
        var cls_UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        var obj_Activity = cls_UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
        var obj_Resolver = obj_Activity.Call<AndroidJavaObject>("getContentResolver");
        var cls_Secure = new AndroidJavaClass("android.provider.Settings$Secure");
        var android_id = cls_Secure.CallStatic<String>("getString", obj_Resolver, "android_id");

        return android_id;
    }

    public void Claim()
    {
        SingletonMonoBehaviour<PopupManager>.Instance.ShowPleaseWaitOverlay();


        int codeType = SingletonMonoBehaviour<GiftCodeHandler>.Instance.CodeType;
        GameClient.Instance.GetGiftCode(codeType, GetUniqueAndroidId(), (error, resp) =>
          {
              SingletonMonoBehaviour<PopupManager>.Instance.HidePleaseWaitOverlay();
              if (error == GameRequestError.NoError)
              {
                  m_redeemCode = resp.code;
                  // Opening the page inside the close callback delays it until the popup has
                  // finished closing.
                  Close(() =>
                  {
                      Application.OpenURL("http://play.google.com/redeem?code=" + m_redeemCode);
                  });

                  GameAnalytics.GiftCodeRedeemed();
                  MarkAsGiven();
              }
              else
              {
                  Close(() => {
                      SingletonMonoBehaviour<PopupManager>.Instance.GetPopup<PopupGenericError>().UpdateModel(PopupGenericError.Mode.NoInternetConnection, "TID_GENERIC_ERROR_NO_INTERNET", null);
                      SingletonMonoBehaviour<PopupManager>.Instance.GetPopup<PopupGenericError>().Open();
                      SingletonMonoBehaviour<GiftCodeHandler>.Instance.PostponeGiftCodeDialog();
                  });
              }
          });
    }

    public void MarkAsGiven()
    {
        int codeType = SingletonMonoBehaviour<GiftCodeHandler>.Instance.CodeType;
        // The key is the handler's base key with the code type appended, so each type is tracked
        // separately; for type 2, the value 1 is stored under the base key followed by "2".
        PlayerPrefs.SetInt(GiftCodeHandler.KeyCodeGiven + codeType, 1);
    }

    public void CloseAndPostpone()
    {
        SingletonMonoBehaviour<GiftCodeHandler>.Instance.PostponeGiftCodeDialog();
        Close();
    }

    public void CloseAndDecline()
    {
        MarkAsGiven();
        Close();
    }
}
