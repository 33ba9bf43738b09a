using UnityEngine;

/// <summary>
/// The one T of the current scene. If there is none yet, it is made on a new object that is kept
/// across scene loads.
/// </summary>
public class Singleton<T> where T : MonoBehaviour
{
    public static T Instance
    {
        get
        {
            T instance = Object.FindObjectOfType<T>();
            if (instance == null)
            {
                GameObject holder = new GameObject(typeof(T).Name);
                instance = holder.AddComponent<T>();
                Object.DontDestroyOnLoad(holder);
            }
            return instance;
        }
    }
}
