/*
 * Stone items' idle state declares no members and relies wholly on StateBehaviour.
 */
using UnityEngine;

public class StateStoneItemIdle : StateBehaviour {
}
