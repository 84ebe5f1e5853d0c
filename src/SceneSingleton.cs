/*
 * Finds the one T in the loaded scenes on first use and caches it until that object is destroyed.
 * It never creates an object.
 */
using UnityEngine;

public class SceneSingleton<T> : MonoBehaviour where T : MonoBehaviour{
	
	private static object _lock = new object();
	private static T _instance;
	private static bool applicationIsQuitting = false;
	
	public static T PrepareInstance(){
		
		lock(_lock)
		{
			if (_instance == null)
			{
				T[] monos = (T[])FindObjectsOfType(typeof(T));
				
				if(monos.Length >= 1)
					_instance = monos[0];
				
				if (monos.Length > 1)
				{
					Debug.LogError("[SceneSingleton] Something went really wrong " +
					               " - there should never be more than 1 singleton!" +
					               " Reopening the scene might fix it.");
				}

				if (_instance == null)
				{
					// Falls back to Resources.FindObjectsOfTypeAll, which also sees inactive
					// objects. The loop keeps the last match that has a GameObject.
					T[] datas = (T[])Resources.FindObjectsOfTypeAll(typeof(T));
					
					foreach(var data in datas)
					{
						if(data.gameObject != null)
						{
							_instance = data;
						}
					}
				}
				
				if (_instance == null)
				{
					Debug.LogError("[SceneSingleton] Cannot found Object : " + typeof(T).Name);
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
	
	/// <summary>
	/// Clearing the cache lets the next Instance call search again, for example after a scene
	/// change.
	/// </summary>
	public void OnDestroy () {
		_instance = null;
		
		if(applicationIsQuitting == false)
			applicationIsQuitting = true;
	}
}
