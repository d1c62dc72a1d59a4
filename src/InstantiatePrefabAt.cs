/*
 * Creates one copy of the configured prefab under the configured parent when InstantiatePrefab is
 * called, and logs an error instead if either reference is missing.
 */
using UnityEngine;

public class InstantiatePrefabAt : MonoBehaviour
{
    [SerializeField] private GameObject Prefab;
    [SerializeField] private Transform Parent;

    public void InstantiatePrefab()
    {
        if (Parent == null || Prefab == null)
        {
            Debug.LogError($"{gameObject.name} tried to instantiate prefab:{(Prefab != null ? Prefab.name : "null")} under parent:{transform.name} but failed");
            return;
        }
        Instantiate(Prefab, Parent);
    }
}
