/*
 * Turns a target object by a fixed extra local rotation over time, one turn at a time. Calls to
 * Rotate while a turn is running are ignored, and onRotate fires only for turns that actually
 * start.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

public class AdditiveRotator : MonoBehaviour
{
    [SerializeField] GameObject targetObject;
    [SerializeField] Quaternion addedRotation;
    [SerializeField] float speed;
    [Header("Sound")]
    [SerializeField] UnityEvent onRotate;

    Quaternion currentRot;
    bool isRotating;

    public void Rotate()
    {
        if (isRotating) return;

        onRotate.Invoke();
        StartCoroutine(Rotating());
    }

    IEnumerator Rotating()
    {
        isRotating = true;
        var progress = 0.0f;
        currentRot = targetObject.transform.localRotation;
        var finalRot = currentRot * addedRotation;

        while (progress < 1)
        {
            targetObject.transform.localRotation = Quaternion.Lerp(currentRot, finalRot, progress);
            // Progress grows by speed per second, so a turn lasts about 1/speed seconds; for
            // example, speed 2 gives roughly 0.5 s.
            progress += speed * Time.deltaTime;
            yield return null;
        }

        // Snaps to the exact end rotation, because the last lerp inside the loop used a progress
        // value below 1.
        targetObject.transform.localRotation = finalRot;
        isRotating = false;
    }
}
