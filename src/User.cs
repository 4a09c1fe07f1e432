/*
 * Identity test screen. Show fetches the identity service once and refreshes the profile text.
 * DrawGUI's buttons start a login through the UI, with Facebook, as a guest or automatically, and
 * also run an age and gender query, logout, nickname validation, and test-device registration and
 * unregistration. The callbacks write m_status and m_userInfo, which are drawn at the top each
 * frame. Each successful login calls UpdateUserProfileInformation to rebuild the profile summary.
 */
using UnityEngine;
using Ralriro;

public class User : TutorialView
{
    // Services that we're using in this tutorial
    private ServiceIdentity m_identity;
    private AgeGenderQuery m_ageGenderQuery;

    // Status variables
    private string m_userInfo = string.Empty;
    private string m_status = string.Empty;
    private string m_registeringStatus = string.Empty;
    private string m_nickNameToValidate = string.Empty;
    private string m_unregisteringStatus = string.Empty;

    public User()
    {
    }

    /// <summary>
    /// Rebuilds m_userInfo from scratch as a comma-separated summary, or "&lt;null&gt;" when the
    /// service returns no profile.
    /// </summary>
    private void UpdateUserProfileInformation()
    {
        UserProfile userProfile = m_identity.GetUserProfile();

        m_userInfo = "UserInfo: ";
        if (userProfile != null)
        {
            m_userInfo += "First Name : " + userProfile.GetParameter(UserProfile.ProfileFirstName) + ", ";
            m_userInfo += "Last Name : " + userProfile.GetParameter(UserProfile.ProfileLastName) + ", ";
            m_userInfo += "Birthday : " + userProfile.GetParameter(UserProfile.ProfileBirthday) + ", ";
            m_userInfo += "Account Id : " + userProfile.GetSharedAccountId() + ", ";
            m_userInfo += "Nickname : " + userProfile.GetNickname() + ", ";
            m_userInfo += "E-mail : " + userProfile.GetEmailAddress();
        }
        else
        {
            m_userInfo += "<null>";
        }
    }

    public override void DrawGUI()
    {
        Util.Label(20, "Status: " + m_status);
        // The summary is replaced either by the profile refresh or by the query and validation
        // callbacks, whichever ran last.
        Util.Label(70, m_userInfo);
        Util.NextRow();
		
        if (Util.Button("Login with UI"))
        {
            m_status = "Logging in with UI...";
            Log("Login with UI");
            m_identity.LoginWithUi(Identity.LoginView.ViewSignIn,
                                   () =>
            {
                Log("Login success");
                UpdateUserProfileInformation();
                m_status = "Logged in";
            },
                                   (errorCode, message) =>
            {
                Log("Login failed");
                m_status = "Login error: " + message;
            });
        }
        if (Util.Button("Login with Facebook"))
        {
            Log("Login with Facebook");
            m_identity.Login(Identity.LoginMethod.LoginFacebook,
                             () =>
            {
                Log("Facebook Login success");
                UpdateUserProfileInformation();
                m_status = "Logged in";
            },
                             (errorCode, message) =>
            {
                Log("Facebook Login failed");
                m_status = "Login error: " + message;
            });
            // Unlike the other login buttons, this one writes its status after the Login call
            // rather than before it.
            m_status = "Logging in with Facebook...";
        }
        if (Util.Button("Age Gender Query"))
        {
            // Each press builds a new query object that replaces the previous one.
            m_ageGenderQuery = new AgeGenderQuery(true);

            m_ageGenderQuery.SetTextColor(AgeGenderQuery.Color.Yellow());
            m_ageGenderQuery.SetHighlightColor(AgeGenderQuery.Color.Red());
            m_ageGenderQuery.SetRequiresGender(true);

            m_ageGenderQuery.Show((age, dateOfBirth, gender) =>
            {
                m_status = "Success";
                m_userInfo = "Query successful: age = " + age + ", dob = " + dateOfBirth + ", gender = " + gender;
                Log(m_status);
            }, () =>
            {
                m_status = "Cancelled";
                m_userInfo = "Query cancelled";
                Log(m_status);
            });
        }

        Util.NextRow();

        if (Util.Button("Guest Login"))
        {
            Log("Logging in as guest...");
            m_status = "Logging in as guest...";
            m_identity.Login(Identity.LoginMethod.LoginGuest,
                             () =>
            {
                Log("Login success");
                UpdateUserProfileInformation();
                m_status = "Logged in";
            },
                             (errorCode, message) =>
            {
                Log("Login failed");
                m_status = "Login error: " + message;
            });
        }
        if (Util.Button("Auto Login"))
        {
            Log("Logging in - auto...");
            m_status = "Logging in as previous user...";
            m_identity.Login(Identity.LoginMethod.LoginAuto,
                             () =>
            {
                Log("Login success");
                UpdateUserProfileInformation();
                m_status = "Logged in";
            },
                             (errorCode, message) =>
            {
                Log("Login failed");
                m_status = "Login error: " + message;
            });
        }
        Util.NextRow();
        if (Util.Button("Logout"))
        {
            m_identity.Logout();
            // Refreshing after logout makes the summary show whatever profile the service now
            // returns.
            UpdateUserProfileInformation();
            m_status = "Logged out.";
        }
        if (Util.Button("Validate Nickname"))
        {
            // Validates the text from the field drawn below, as last edited, with true passed as
            // the second argument.
            m_identity.ValidateNickname(m_nickNameToValidate,
                                        true,
                                        (isValid, validationMessage) =>
            {
                m_status = string.Empty;
                m_userInfo = "Nickname validation success callback:  " + "isValid = " + isValid + " \n" + " validationMessage = " + validationMessage;
            },
                                        (message) =>
            {
                m_status = "Nickname validation failed with message: " + message;
            });
        }
        m_nickNameToValidate = Util.Textfield(20, m_nickNameToValidate);
        Util.NextRow();

        if (Util.Button("Register device\n" + TestDevice.GetDeviceName() + m_registeringStatus))
        {
            // The status doubles as a guard: once it is "...", " ok" or " failed", later presses
            // only log. The status is also appended to the button's label.
            if (m_registeringStatus == string.Empty)
            {
                m_registeringStatus = "...";
                CytavikTestDevice.RegisterDevice(TestDevice.GetDeviceName(), (success) =>
                {
                    if (success)
                    {
                        m_registeringStatus = " ok";
                    }
                    else
                    {
                        m_registeringStatus = " failed";
                    }
                });
            }
            else
            {
                Log("Device registration already done. Skipping...");
            }
        }

        if (Util.Button("Ungregister Device\n" + TestDevice.GetDeviceName() + m_unregisteringStatus))
        {
            // Only presses made while no result has arrived send a request, since the status is
            // set only in the callback; after that, presses only log.
            if (m_unregisteringStatus == string.Empty)
            {
                CytavikTestDevice.UnregisterDevice(TestDevice.GetDeviceName(), (success) =>
                {
                    if (success)
                    {
                        m_unregisteringStatus = " ok";
                    }
                    else
                    {
                        m_unregisteringStatus = " false";
                    }
                });
            }
            else
            {
                Log("Device has not been registered. Skipping..");
            }
        }
    }
	
    // Use this for initialization
    private void Awake()
    {
        TutorialName = "User";
    }
	
    private void OnDestroy()
    {
    }
	
    public override void Show()
    {
        if (m_identity == null)
        {
            m_identity = CytavikServiceManager.GetServiceIdentity();
        }
        // Refreshed on every Show, so the summary reflects logins made while the screen was
        // hidden.
        UpdateUserProfileInformation();
    }
}
