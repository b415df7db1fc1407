/*
 * Shows the assigned coming-soon UI while any pawn is inside the interaction and hides it when the
 * pawn leaves.
 */
using Interfaces;
using UnityEngine;

public class InteractableComingSoon : MonoBehaviour, IInteractable
{
    [SerializeField]
    private ComingSoonUI comingSoonUI;

    public void OnInteractionEnter(Pawn pawn)
    {
        comingSoonUI.Show();
    }

    public void OnInteractionStay(Pawn pawn)
    {
    }

    public void OnInteractionExit(Pawn pawn)
    {
        comingSoonUI.Hide();
    }
}
