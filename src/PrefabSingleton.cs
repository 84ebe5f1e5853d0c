/*
 * Gives each type T one shared instance. PrepareInstance reuses an object already in the scene;
 * otherwise it instantiates Resources/Prefabs/<T name> and keeps it across scene loads. The lock,
 * instance and quitting flag are static per closed type T. Once any instance is destroyed, the
 * flag makes every later lookup return null.
 */
using UnityEngine;

public class PrefabSingleton<T> : MonoBehaviour where T : MonoBehaviour {
	
	private static object _lock = new object();
	private static T _instance;
	private static bool applicationIsQuitting = false;
	
	public static T PrepareInstance()
	{
		if (applicationIsQuitting) {
			Debug.LogWarning("[PrefabSingleton] Instance '"+ typeof(T) +
			                 "' already destroyed on application quit." +
			                 " Won't create again - returning null.");
			return null;
		}
		
		lock(_lock)
		{
			if (_instance == null)
			{
				_instance = (T) FindObjectOfType(typeof(T));
				
				// With duplicates in the scene it logs and returns the object FindObjectOfType
				// found, without loading the prefab.
				if (FindObjectsOfType(typeof(T)).Length > 1)
				{
					Debug.LogError("[PrefabSingleton] Something went really wrong " +
					               " - there should never be more than 1 singleton!" +
					               " Reopening the scene might fix it.");
					return _instance;
				}
				
				if (_instance) {
					Debug.Log ("[PrefabSingleton] Using instance already created: " +
					           _instance.gameObject.name);
				}
				
				if (_instance == null)
				{
					GameObject prefab = (GameObject)Resources.Load("Prefabs/" + typeof(T).Name, typeof(GameObject));
					
					GameObject singleton = prefab != null ? GameObject.Instantiate(prefab) : null;
					if(singleton != null)
					{
						DontDestroyOnLoad(singleton);
						// If the prefab has no T component, _instance stays null and the error
						// below is logged.
						_instance = singleton.GetComponent<T>();
						_instance.gameObject.name = "(PrefabSingleton) "+ typeof(T);
					}
				}
				
				if(_instance == null)
				{
					Debug.LogError("[PrefabSingleton] Cannot found Prefabs : " + typeof(T).Name);
				}
			}
			
			return _instance;
		}
	}
	
	public static T Instance
	{
		get
		{
			return PrepareInstance();
		}
	}
	
	public void OnDestroy () {
		_instance = null;
		applicationIsQuitting = true;
	}
}
