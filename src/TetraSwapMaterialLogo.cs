/*
 * Each frame, in the editor too, writes x into the first component of the Image material's
 * _HSLAAdjust vector, zeroing the other three.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class TetraSwapMaterialLogo : MonoBehaviour
{
    private static readonly int HslaAdjust = Shader.PropertyToID("_HSLAAdjust");
    public float x;
    
    Image image;
    
    void Start()
    {
        image = GetComponent<Image>();
    }

    void Update()
    {
        image.material.SetVector(HslaAdjust, new Vector4(x, 0f, 0f, 0f));
    }
}
