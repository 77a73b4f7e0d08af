using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The private rooms list: one element per room, copied from the element template under the content.
/// </summary>
public class DynamicScrollView : MonoBehaviour
{
    public GameObject ElementTemplate;
    public Transform Content;
    public ToggleGroup Group;

    public GameObject AddNewElementRoom(string roomName)
    {
        var element = Instantiate(ElementTemplate, Content);
        element.name = roomName;
        element.GetComponentInChildren<Text>(true).text = roomName;
        element.GetComponent<Toggle>().group = Group;
        element.SetActive(true);
        return element;
    }
}
