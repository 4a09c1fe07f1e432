/*
 * Popup type that declares no members of its own and relies entirely on PopupBase.
 */
using UnityEngine;

public class PopupCytavikNews : PopupBase
{
}
