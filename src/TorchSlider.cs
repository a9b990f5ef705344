/*
 * Draws an on-screen label and slider that set the Torchelight intensity on TorcheObj, from 0 up
 * to its MaxLightIntensity.
 */
using UnityEngine;

public class TorchSlider : MonoBehaviour
{
    public GameObject TorcheObj;
    public GUISkin SkinSlider;
    void OnGUI()
    {
        GUI.Label(new Rect(25, 25, 150, 30), "Light Intensity", SkinSlider.label);
        // The slider reads the current intensity and writes the dragged value straight back.
        TorcheObj.GetComponent<Torchelight>().IntensityLight = GUI.HorizontalSlider(new Rect(25, 50, 150, 30), TorcheObj.GetComponent<Torchelight>().IntensityLight, 0, TorcheObj.GetComponent<Torchelight>().MaxLightIntensity, SkinSlider.horizontalSlider, SkinSlider.horizontalSliderThumb);
    }
}
