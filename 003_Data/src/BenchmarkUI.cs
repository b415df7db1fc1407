/*
 * Keeps one static instance whose method shows or hides the assigned performance display object; a
 * later instance destroys its own component in Awake.
 */
using UnityEngine;

public class BenchmarkUI : MonoBehaviour
{
    public static BenchmarkUI I;

    [Space]
    public GameObject graphy;
    [Space]
    private bool initialized;

    private void Awake()
    {
        if (I)
        {
            Destroy(this);
            return;
        }

        I = this;
    }

    public void TogglePerformanceData(bool toggle)
    {
        if (graphy != null)
        {
            graphy.SetActive(toggle);
        }
    }

    public void Initialize()
    {
        initialized = true;
    }
}
