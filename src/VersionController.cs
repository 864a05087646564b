using UnityEngine;
using UnityEngine.UI;

public class VersionController : MonoBehaviour
{
  // Start is called before the first frame update
  void Start()
  {
    // Shown as "Alpha ver. " followed by the player version and " demo".
    string text = "Alpha ver. " + Application.version;
    text+= " demo";
    GetComponent<Text>().text = text;
  }
}
