using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A row of points: the transforms of this object's children, in order.
/// </summary>
public class Path_Manager : MonoBehaviour
{
    public List<Transform> path_objs = new List<Transform>();

    void Awake()
    {
        path_objs.Clear();
        foreach (Transform child in transform)
        {
            path_objs.Add(child);
        }
    }
}
