/*
 * Holds one level's JSON text asset together with start dialog, tutorial and gate settings, and
 * the object survives scene loads. GetStringData returns the JSON to use; outside the editor it
 * may be replaced by a file found through the asset service. LoadData parses that JSON and gives
 * each section, found under each component's data key, to the scene's level manager, grid, turn
 * queue, hatchery, banks and ghost hatchery. Both static helpers find those components with
 * FindObjectOfType and call into every one of them.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using JsonFx.Json;

public class LevelData : MonoBehaviour
{
    public Sprite m_startDialogSprite;
    public TextAsset m_data;

    [Header("Auto updated from json")]
    public LevelType m_type;
    public LevelModifier m_modifier;

    [Header("Gate")]
    public bool m_isGate;

    [Header("Tutorial")]
    public GameObject m_tutorial;
    public bool m_showStartDialog = true;

    public bool IsGate
    {
        get { return m_isGate; }
    }

    public string Name
    {
        // Comes from the text asset's name, so m_data must be assigned. GetStringData also uses it
        // to build the override file name.
        get { return m_data.name; }
    }

    public enum LevelModifier
    {
        None,
        Hero
    }

    public enum LevelType
    {
        Score,
        Mirror,
        Treasurebox
    }

    void Awake()
    {
        DontDestroyOnLoad(gameObject);
    }

    public string GetStringData()
    {
        // Starts from the bundled text, or null when no asset is assigned.
        string content = m_data != null ? m_data.text : null;
        // Outside the editor, on the Milenor network, a served file named after the level and
        // assets tag replaces the bundled JSON when present and non-empty.
        if (!UnityEngine.Application.isEditor && SingletonMonoBehaviour<SocialFriends, SingletonPolicyDontDestroy>.Instance.CurrentSocialNetwork == SocialEnums.Network.Milenor)
        {
            string overrideFilePath = null;

            // The requested name is the level name, an underscore, GameConfig's assets tag, then
            // '.json'. For level 'L1' and tag 'v2' it is 'L1_v2.json'.
            overrideFilePath = Hatch.ServiceAssets.Get(this.Name + "_" + SingletonMonoBehaviour<GameConfig, SingletonPolicyDontDestroy>.Instance.AssetsTag + ".json");
            // A null or empty path, or an empty file, leaves the bundled text in place.
            if (!string.IsNullOrEmpty(overrideFilePath))
            {
                string newContent = File.ReadAllText(overrideFilePath);
                if (!string.IsNullOrEmpty(newContent))
                {
                    content = newContent;
                }
            }
        }
        return content;
    }

    public static void SaveData(string fileName)
    {
        var grid = GameObject.FindObjectOfType<LevelGrid>();
        var queue = GameObject.FindObjectOfType<TurnQueue>();
        var hatchery = GameObject.FindObjectOfType<Hatchery>();
        var manager = GameObject.FindObjectOfType<LevelManager>();
        var banks = GameObject.FindObjectOfType<LevelBanks>();
        var ghostHatchery = GameObject.FindObjectOfType<GhostHatchery>();
        // Collects every section into one dictionary keyed by data key, the same layout LoadData
        // reads.
        var data = new Dictionary<string, object>() {
            { grid.GetDataKey(), grid.GetData() },
            { queue.GetDataKey(), queue.GetData() },
            { hatchery.GetDataKey(), hatchery.GetData() },
            { manager.GetDataKey(), manager.GetData() },
            { banks.GetDataKey(), banks.GetData() },
            { ghostHatchery.GetDataKey(), ghostHatchery.GetData() }
        };
    }

    public static void LoadDataFromFile(string fileName)
    {

    }

    /// <summary>
    /// The level manager, grid, queue and hatchery sections must all be present in the JSON and are
    /// applied in that order. The banks and ghost hatchery sections are optional and receive null
    /// when absent.
    /// </summary>
    public static void LoadData(string content, LevelData self)
    {
        var data = JsonReader.Deserialize<Dictionary<string, object>>(content);
        var grid = GameObject.FindObjectOfType<LevelGrid>();
        var queue = GameObject.FindObjectOfType<TurnQueue>();
        var hatchery = GameObject.FindObjectOfType<Hatchery>();
        var manager = GameObject.FindObjectOfType<LevelManager>();
        var banks = GameObject.FindObjectOfType<LevelBanks>();
        var ghostHatchery = GameObject.FindObjectOfType<GhostHatchery>();

        manager.SetData((Dictionary<string, object>)data[manager.GetDataKey()]);
        grid.SetData((Dictionary<string, object>)data[grid.GetDataKey()]);
        queue.SetData((Dictionary<string, object>)data[queue.GetDataKey()]);
        hatchery.SetData((Dictionary<string, object>)data[hatchery.GetDataKey()]);
        // Banks are set after the grid. On null, LevelBanks.SetData rebuilds the default banks
        // from its grid's width.
        if (data.ContainsKey(banks.GetDataKey()))
            banks.SetData((Dictionary<string, object>)data[banks.GetDataKey()]);
        else
            banks.SetData(null);
        if (data.ContainsKey(ghostHatchery.GetDataKey()))
            ghostHatchery.SetData((Dictionary<string, object>)data[ghostHatchery.GetDataKey()]);
        else
            ghostHatchery.SetData(null);
    }
}
