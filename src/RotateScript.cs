using UnityEngine;

public class RotateScript : MonoBehaviour
{
    // Update is called once per frame
    void Update()
    {
        // Turns 1 degree per frame about z, so the speed depends on frame rate: 60 degrees per
        // second at 60 fps.
        transform.Rotate(new Vector3(0f, 0f, 1f));
    }
}
