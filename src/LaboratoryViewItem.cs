using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One tech card row of the laboratory; TechCardManager fills it.
/// </summary>
public class LaboratoryViewItem : MonoBehaviour
{
    public Image Icon;
    public Text Title;
    public Text Info;
    public Text Level;
    public Text Price;
    public string CardId;
    public Button Button;
}
