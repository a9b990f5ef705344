using UnityEngine;
using UnityEngine.SceneManagement;

public class MusicPer : MonoBehaviour
{

    void Awake()
    {
        // The object persists across scene loads only when it wakes in Menu or SceneSelect.
        if (SceneManager.GetActiveScene().name == "Menu" || SceneManager.GetActiveScene().name == "SceneSelect")
        {
            DontDestroyOnLoad(gameObject);
        }

    }

    void OnLevelWasLoaded()
    {

        // It is destroyed as soon as any other scene loads.
        if (SceneManager.GetActiveScene().name != "Menu" && SceneManager.GetActiveScene().name != "SceneSelect")
        {
            Destroy(gameObject);
        }
    }

}
