/*
 * Each frame pins every direct child of this object to the world origin.
 */
using UnityEngine;


public class UIConstraintPos : MonoBehaviour
{
    void Update()
    {
        for (int i = 0, childCount = transform.childCount; i < childCount; i++)
        {
            transform.GetChild(i).position = Vector3.zero;
        }
    }
}
