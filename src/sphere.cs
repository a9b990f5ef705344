/*
 * A MonoBehaviour whose Start and Update bodies contain no statements.
 */
using UnityEngine;

public class sphere : MonoBehaviour
{

    void Start()
    {

    }

    void Update()
    {

    }
}
