/*
 * What an InteractionMode can check, name by a verb and act on.
 */
using UnityEngine;

public interface IInteractable
{
    string GetVerb();
    void Interact(InteractionMode interactionMode);
    bool IsInteractable(InteractionMode interactionMode);
    GameObject GetGameObject();
}
