using UnityEngine;
using UnityEngine.UIElements;

public class PlayerHudController : MonoBehaviour
{
    public VisualElement rootVisualElement;
    
    void Awake()
    {
        
        this.rootVisualElement = FindObjectOfType<ScreenUIHolder>().GetComponent<UIDocument>().rootVisualElement;
    }
}
