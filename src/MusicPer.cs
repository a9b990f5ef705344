using UnityEngine;
using UnityEngine.SceneManagement;

public class MusicPer : MonoBehaviour
{
    // The copy kept across scene loads, if one still plays.
    static MusicPer kept;

    void Awake()
    {
        // The object persists across scene loads only when it wakes in Menu or SceneSelect,
        // and only when no copy from an earlier menu still plays.
        if (SceneManager.GetActiveScene().name == "Menu" || SceneManager.GetActiveScene().name == "SceneSelect")
        {
            if (kept)
            {
                Destroy(gameObject);
                return;
            }
            kept = this;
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
