using UnityEngine;

public class load : MonoBehaviour
{
	public string imageFile;
	public Shader CrossSectionShader;

    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
