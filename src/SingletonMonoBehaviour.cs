using UnityEngine;

/// <summary>
/// What a singleton does with its object at Awake: the base policy leaves it to its scene.
/// </summary>
public class SingletonPolicyBase
{
	public virtual void OnAwake(MonoBehaviour instance)
	{
	}
}

/// <summary>Keeps the singleton's object across scene loads.</summary>
public class SingletonPolicyDontDestroy : SingletonPolicyBase
{
	public override void OnAwake(MonoBehaviour instance)
	{
		Object.DontDestroyOnLoad(instance.gameObject);
	}
}

/// <summary>
/// One instance per class T, whichever generic form a caller names it by: the instance is kept
/// per T, not per closed base type. Instance is null while none exists; before the instance's own
/// Awake it is looked up in the scene, so another singleton's Awake can reach it.
/// </summary>
public class SingletonMonoBehaviour<T, TPolicy> : MonoBehaviour where T : MonoBehaviour where TPolicy : SingletonPolicyBase, new()
{
	public static T Instance
	{
		get
		{
			if (SingletonMonoBehaviour<T>.s_instance == null)
			{
				SingletonMonoBehaviour<T>.s_instance = FindObjectOfType<T>();
			}
			return SingletonMonoBehaviour<T>.s_instance;
		}
	}

	protected virtual void Awake()
	{
		SingletonMonoBehaviour<T>.s_instance = this as T;
		new TPolicy().OnAwake(this);
	}

	protected virtual void OnDestroy()
	{
		if (SingletonMonoBehaviour<T>.s_instance == this)
		{
			SingletonMonoBehaviour<T>.s_instance = null;
		}
	}
}

/// <summary>The one-argument form keeps its object across scene loads.</summary>
public class SingletonMonoBehaviour<T> : SingletonMonoBehaviour<T, SingletonPolicyDontDestroy> where T : MonoBehaviour
{
	internal static T s_instance;
}
