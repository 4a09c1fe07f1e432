/*
 * Tests a key-value storage service with two buttons: Set writes the typed key and value, and Get
 * reads the value for the typed key. The service is fetched on first use, and each call's lambdas
 * report the outcome into m_storageDebug, and for Get into m_storageGetValue. DrawGUI shows these
 * fields on later frames. A write conflict is resolved by keeping the local value.
 */
using System;
using System.Diagnostics;
using UnityEngine;
using Ralriro;
using Debug = Ralriro.Debug;
using Exception = System.Exception;

public class StorageTutorial : TutorialView
{
    private ServiceStorage m_storage;
    private string m_storageSetValue = "TestValue";
    private string m_storageSetKey = "TestKey";
    private string m_storageDebug = string.Empty;
    private string m_storageGetValue = "No request sent";
    private string m_conflictMessage = string.Empty;

    private void SetValue(string key, string value)
    {
        if (m_storage == null)
        {
            m_storage = CytavikServiceManager.GetServiceStorage();
        }
        // The success message uses the value captured from this call, not a value returned by the
        // service.
        m_storage.Set(key, value, (string k) => 
        {
            m_storageDebug = "Successfully set: '" + k + "' to '" + value + "'";
        }, (string k, Ralriro.Storage.ErrorCode errorCode) =>
        {
            m_storageDebug = "Failed to set: '" + k + "': Error code: " + errorCode + "\n";
        }, (string k, string localValue, string remoteValue) =>
        {
            // Returning localValue keeps this device's value and discards the remote one.
            Log("Got a conflict and resolved it by using the local value");
            return localValue;
        });
    }

    private void GetValue(string key)
    {
        if (m_storage == null)
        {
            m_storage = CytavikServiceManager.GetServiceStorage();
        }
        // Set before the request, so this text shows until a callback overwrites it.
        m_storageDebug = "Getting value " + key;

        m_storage.Get(key, (string k, string v) =>
        {
            m_storageDebug = "Got value: '" + k + "' = '" + v + "'";
            m_storageGetValue = v;
        }, (string k, Ralriro.Storage.ErrorCode errorCode) =>
        {
            m_storageDebug = "Error while getting key '" + k + "': ErrorCode: " + errorCode;
            m_storageGetValue = "Error: " + errorCode;
        });
    }

    public override void DrawGUI()
    {
        if (Util.Button("Set"))
        {
            // Cleared on each press; nothing shown here writes it otherwise.
            m_conflictMessage = string.Empty;
            m_storageDebug = "Setting value of '" + m_storageSetKey + "' to '" + m_storageSetValue + "'";
            SetValue(m_storageSetKey, m_storageSetValue);
        }
        Util.Label(10, "Key");
        // Assigning back the returned text keeps the user's edits from frame to frame.
        m_storageSetKey = Util.Textfield(20, m_storageSetKey);
        Util.Label(10, "Value");
        m_storageSetValue = Util.Textfield(20, m_storageSetValue);
        Util.NextRow();

        if (Util.Button("Get"))
        {
            m_conflictMessage = string.Empty;
            GetValue(m_storageSetKey);
        }
        // The return value is discarded, so this field only displays the last result.
        Util.Textfield(m_storageGetValue);
        Util.NextRow();
        Util.Textfield(80, m_storageDebug);
        Util.NextRow();
        Util.Textfield(80, m_conflictMessage);
    }
	
    // Use this for initialization
    private void Awake()
    {
        TutorialName = "Storage";
    }
}
