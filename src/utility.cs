using UnityEngine;
using UnityEngine.UI;

public class utility : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public static void managetab(GameObject container)
    {

        if (Input.GetKeyDown(KeyCode.Tab))
        {
            InputField[] ifs = container.GetComponentsInChildren<InputField>();
            for (int i = 0; i < ifs.Length; i++)
            {
                if (ifs[i].isFocused)
                {
                    if (i == ifs.Length - 1)
                        ifs[0].Select();
                    else
                        ifs[i + 1].Select();
                }
            }
        }
    }
}
