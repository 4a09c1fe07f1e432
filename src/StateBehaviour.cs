using UnityEngine;

// Make initialization of some properties in derived classes (for classes with empty script we can't set properties on prefab).
public class StateBehaviour : MonoBehaviour
{
	/// <summary>
	/// Created lazily on first access so the state takes the object's name and the overridable
	/// callbacks.
	/// </summary>
	FSM.State m_state = null;
	public FSM.State State {
		get {
			if (m_state == null)
				m_state = new FSM.State ()
					{ name = name,
						onEnter = OnEnter,
						onExit = OnExit,
						onUpdate = OnUpdate
					};
			return m_state;
		}
	}

	public virtual void OnEnter(FSM.State state){}
	public virtual void OnExit(FSM.State state){}
	public virtual void OnUpdate(FSM.State state){}
}
