using UnityEngine;

/// <summary>
/// Un GameObject qui ne s'active pas lors du lancement de Danser !
/// </summary>
public class DebugGameObject : MonoBehaviour
{
    private void Awake()
    {
        // Runs on load, so the object is hidden at start whatever its scene state.
        gameObject.SetActive(false);
    }
}
