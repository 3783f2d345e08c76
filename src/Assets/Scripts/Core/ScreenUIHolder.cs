/*
 * Empty MonoBehaviour that declares no fields, methods or behaviour.
 */
using UnityEngine;

public class ScreenUIHolder : MonoBehaviour
{
}
