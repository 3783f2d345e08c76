/*
 * Turns the camera with the mouse and walks the player with WASD each frame, on the ground plane
 * along the camera's heading; teleport moves the object and can also set the camera's world
 * rotation.
 */
using UnityEngine;

public class FirstPersonController : MonoBehaviour
{
    public Transform characterCamera;
    public float mouseSensitivity = 2f;
    public float walkSpeed = 4f;

    public void teleport(Vector3 position)
    {
        transform.position = position;
    }

    public void teleport(Vector3 position, Vector3 rotation)
    {
        teleport(position);
        characterCamera.rotation = Quaternion.Euler(rotation);
    }

    // looking goes on from the camera's rotation, whoever set it last (a teleport, a loaded save)
    void Update()
    {
        Vector3 look = characterCamera.rotation.eulerAngles;
        // Euler x lies in [0, 360), so 350 becomes -10 before clamping to ±90; moving the mouse up
        // lowers pitch, which tilts the view up.
        float pitch = Mathf.Clamp((look.x > 180 ? look.x - 360 : look.x) - Input.GetAxis("Mouse Y") * mouseSensitivity, -90, 90);
        float yaw = look.y + Input.GetAxis("Mouse X") * mouseSensitivity;
        characterCamera.rotation = Quaternion.Euler(pitch, yaw, 0);
        Vector3 walk = new Vector3(key(KeyCode.D) - key(KeyCode.A), 0, key(KeyCode.W) - key(KeyCode.S));
        transform.position += Quaternion.Euler(0, yaw, 0) * walk.normalized * walkSpeed * Time.deltaTime;
    }

    static float key(KeyCode key) => Input.GetKey(key) ? 1 : 0;
}
