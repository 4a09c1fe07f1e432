/*
 * Fills the required Text component with the build info once, at Start.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class BuildVersionText : MonoBehaviour
{
    void Start()
    {
        GetComponent<Text>().text = BuildConfig.GetInfo();
    }
}
