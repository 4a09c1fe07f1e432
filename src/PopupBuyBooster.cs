/*
 * Offers one booster for purchase. UpdateModel records the booster and its product id, and
 * UpdateView fills in the price, name, description and icon. Opening pauses the game by setting
 * Time.timeScale to 0. The close button, the not-enough-coins cancel, the error handler and a
 * successful purchase each set it back to 1. A successful purchase closes the popup and then
 * applies the booster.
 */
using UnityEngine;
using UnityEngine.UI;

public class PopupBuyBooster : PopupBase {
    
    private PuzzleData.BoosterId    m_boosterId;
    private string                  m_itemProductId;
    
    [SerializeField]
    private Text                    m_boosterName;
    [SerializeField]
    private Text                    m_boosterDescription;
    [SerializeField]
    private Image                   m_boosterIcon;
    [SerializeField]
    private Text                    m_price;

    public void UpdateModel(PuzzleData.BoosterId boosterId)
    {
        m_boosterId = boosterId;
        m_itemProductId = GameConfig.Instance.GetItemProductInfoByBoosterId(boosterId).itemProductId;
    }

    protected override void OnEnterOpening(FSM.State state)
    {
        base.OnEnterOpening(state);
        // Game time freezes while the popup is up; the handlers below are responsible for
        // restoring it.
        Time.timeScale = 0.0f;
    }

    protected override void UpdateView()
    {
        base.UpdateView();

        m_price.text = GameConfig.Instance.BoosterPrice(m_boosterId).ToString();

        m_boosterName.text = PopupUtils.GetBoosterNameById(m_boosterId);
        m_boosterDescription.text = PopupUtils.GetBoosterDescriptionById(m_boosterId);
        m_boosterIcon.sprite = PopupUtils.GetBoosterSpriteById(m_boosterId);
        m_boosterIcon.SetNativeSize();
    }

    public void OnBuy()
    {   
        int price = GameConfig.Instance.GetItemProductInfo(m_itemProductId).priceHardCoins;
        
        // The callbacks after the product id and 0 handle, in order, too few coins, success and an
        // error.
        Buy(price, 
            m_itemProductId, 
            0, 
            () => { 
                HandleNotEnoughCoins(price, 
                    () => { PopupManager.Instance.GetPopup<PopupBuyBooster>().Open(); },
                    () => { Time.timeScale = 1.0f; } );
            }, 
            () => { Close(() => {
                // This runs in Close's callback, so the booster is used with time already resumed
                // and the popup closed.
                Time.timeScale = 1.0f;
                LevelManager.Instance.UseBooster( m_boosterId, false );
            }); 
            }, 
            ( err ) => { HandleGenericError( err, () => { Time.timeScale = 1.0f; }); } );
    }

    public void OnClose()
    {
        Time.timeScale = 1.0f;
        Close();
    }
}
