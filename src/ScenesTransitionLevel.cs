/*
 * A MonoBehaviour whose constructor, awake and Update methods are all empty.
 */
using UnityEngine;
 
public class ScenesTransitionLevel: MonoBehaviour {

    private ScenesTransitionLevel()
    {
    }

    void awake()
    {
    }

    void Update()
    {
    }
}
