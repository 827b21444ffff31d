/*
 * Keeps a live set of the colliders now inside this trigger: each is added on enter and removed on
 * exit, and the hash set collapses duplicates.
 */
using System.Collections.Generic;
using UnityEngine;

public class DetectionArea : MonoBehaviour
{
    public HashSet<Collider> CurrentItems => _currentItems;

    private readonly HashSet<Collider> _currentItems = new HashSet<Collider>();

    private void OnTriggerEnter(Collider collider)
    {
        _currentItems.Add(collider);
    }

    private void OnTriggerExit(Collider collider)
    {
        _currentItems.Remove(collider);
    }
}
