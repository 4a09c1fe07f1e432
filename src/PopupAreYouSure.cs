using UnityEngine;

//This popup asks the player to confirm quitting the game
public class PopupAreYouSure: PopupBase
{
    public void OnYes()
    {
        Application.Quit();
    }

    /// <summary>
    /// The back button closes the popup instead of quitting.
    /// </summary>
    public override void OnBackButtonPress()
    {
        Close();
    }
}
