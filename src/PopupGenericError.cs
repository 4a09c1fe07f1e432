/*
 * Error popup that takes a mode, an optional error text and an optional close action through
 * UpdateModel. Only debug builds pick the text by mode; all other builds show the generic term.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using i2.Loc;

public class PopupGenericError : PopupBase
{
    public enum Mode
    {
        NoInternetConnection,
        AdsNotAvailable,
        OtherError
    };

    private Mode m_mode;
    private string m_error;

    [SerializeField] private Text m_errorDescription;

    public void UpdateModel(Mode mode, string error = "", Action onClose = null)
    {
        m_mode = mode;
        m_error = error;
        // The action goes into the inherited m_onExitClosing, and the null default replaces any
        // action left from an earlier call.
        m_onExitClosing = onClose;
    }

    protected override void UpdateView()
    {
        base.UpdateView();
        string term = string.Empty;

        if(BuildConfig.BuildType.Equals("debug"))
        {
            switch (m_mode)
            {
                case Mode.NoInternetConnection:
                    term = "TID_GENERIC_ERROR_NO_INTERNET";
                    break;
                case Mode.AdsNotAvailable:
                    term = "TID_ADS_NOT_AVAILABLE_ERROR";
                    break;
                case Mode.OtherError:
                    // A non-empty error string is used directly as the localization term, such as
                    // the err.ToString() that PopupDailyReward passes.
                    term = string.IsNullOrEmpty(m_error) ? "TID_GENERIC_ERROR" : m_error;
                    break;
                default:
                    term = "TID_GENERIC_ERROR";
                    break;
            }
        }
        else
        {
            term = "TID_GENERIC_ERROR";
        }

        m_errorDescription.text = Localizer.Instance.Resolve(term).translation;
    }
}
