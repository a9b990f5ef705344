// Stand-in for the torch asset's Torchelight script, which is not in the project: each frame it
// sets the intensity of the Light on its object to IntensityLight.
using UnityEngine;

public class Torchelight : MonoBehaviour
{
    public float IntensityLight = 1f;
    public float MaxLightIntensity = 2f;

    void Update()
    {
        GetComponent<Light>().intensity = IntensityLight;
    }
}
