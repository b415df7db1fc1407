/*
 * Serializable holder that groups a RedirectOnTriggerEnter reference with an array of colliders so
 * both can be set in the Inspector.
 */
using UnityEngine;

[System.Serializable]
public class InteractionDetector
{
	public RedirectOnTriggerEnter redirector;
	public Collider[] colliders;
}
