/*
 * Appends the InputField's text plus a newline to a file in persistent data, then hides this
 * object and fades in a thanks message.
 */
using UnityEngine;
using System.IO;

public class SaveInputToFile : MonoBehaviour {

    public GameObject thanksText;

    public string filename = "output.txt";

    public void SaveToFile()
    {
        string s = GetComponent<UnityEngine.UI.InputField>().text + "\n";

        string path = Path.Combine(Application.persistentDataPath, filename);

        // append to file
        File.AppendAllText(path, s);

        gameObject.SetActive(false);

        thanksText.SetActive(true);
        thanksText.GetComponent<Animator>().Play("TextFade");
    }
}
