/*
 * Gives each subclass T one shared instance. The first Awake claims the static slot and later
 * copies destroy their GameObject. Until an instance exists, Instance searches the scene and then
 * creates a hidden, unsaved object.
 */
using UnityEngine;

public class SingeltonClass<T> : MonoBehaviour where T : Component
{

    private static T _instance;
    public static T Instance
    {

        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType(typeof(T)) as T;
                if (_instance == null)
                {
                    GameObject go = new GameObject();
                    go.hideFlags = HideFlags.HideAndDontSave;
                    _instance = go.AddComponent(typeof(T)) as T;
                }
            }
            return _instance;
        }
    }

    public virtual void Awake()
    {

        if (_instance == null)
        {
            _instance = this as T;
        }
        else
        {
            Destroy(gameObject);
        }
    }
}
