using UnityEngine;

public class FirstPersonController : MonoBehaviour
{
    public Transform characterCamera;

    public void teleport(Vector3 position)
    {
        transform.position = position;
    }

    public void teleport(Vector3 position, Vector3 rotation)
    {
        teleport(position);
        characterCamera.rotation = Quaternion.Euler(rotation);
    }
}
