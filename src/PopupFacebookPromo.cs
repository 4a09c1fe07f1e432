/// <summary>
/// Connecting closes the popup and then starts the SocialFriends connection, while dismissing
/// postpones the promo before closing.
/// </summary>
public class PopupFacebookPromo : PopupBase
{
    public void OnConnect()
    {
        Close(() =>
        {
            SocialFriends.Instance.Connect();
        });
    }

    public void CloseAndPostpone()
    {
        GameProgress.Instance.PostponeFacebookPromoDialog();
        Close();
    }
}
