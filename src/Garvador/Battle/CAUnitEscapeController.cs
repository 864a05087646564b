/*
 * Fades a unit out when it escapes. Each frame it lowers the shader's _Alfa value from 1 toward 0
 * at fEscapeSpeed per second through a MaterialPropertyBlock. When the process reaches 1, the
 * object is destroyed.
 */
using UnityEngine;

namespace Garvador.Battle
{
    public class CAUnitEscapeController : MonoBehaviour
    {
        float fEscapeProcess;
        float fEscapeSpeed = 1f;

        MaterialPropertyBlock block;
        MeshRenderer meshRenderer;
        int idAplha;

        // Use this for initialization
        void Start()
        {
            meshRenderer = GetComponent<MeshRenderer>();
            block = new MaterialPropertyBlock();
            // Caches the property ID so Update does not have to look up the string every frame.
            idAplha = Shader.PropertyToID("_Alfa");
        }

        // Update is called once per frame
        void Update()
        {
            fEscapeProcess += Time.smoothDeltaTime * fEscapeSpeed;
            if (fEscapeProcess < 1.0f)
            {
                // For example, after 0.25 seconds at speed 1 the alpha is 0.75.
                block.SetFloat(idAplha, 1.0f - fEscapeProcess);
                meshRenderer.SetPropertyBlock(block);
            }
            else // фикс повисание дохлых трупов
            {
                GameObject.Destroy(gameObject);
            }
        }
    }

}
