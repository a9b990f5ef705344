/*
 * Spins about the Y axis every frame, and loads build scene index 0 when a Player-tagged collider
 * enters its trigger.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class RotatoPotato : MonoBehaviour
{
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        transform.Rotate(new Vector3(0f, 0.25f, 0f));
    }

    void OnTriggerEnter(Collider col) {
        if (col.tag == "Player") {
            SceneManager.LoadScene(0);
        }
    }
}
