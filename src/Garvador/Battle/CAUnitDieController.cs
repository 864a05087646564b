/*
 * Plays a unit's death effect. Each frame it raises the shader's _DieProcess value from 0 toward 1
 * at fDieSpeed per second and writes it through a MaterialPropertyBlock on the MeshRenderer. Once
 * the value reaches 1, the object is destroyed.
 */
using UnityEngine;

namespace Garvador.Battle
{
    public class CAUnitDieController : MonoBehaviour
    {
        float fDieProcess;
        float fDieSpeed = 1f;

        /// <summary>
        /// A property block sets the value for this renderer alone, without changing the shared
        /// material asset.
        /// </summary>
        MaterialPropertyBlock block;
        MeshRenderer meshRenderer;
        int idDieProcess;

        // Use this for initialization
        void Start()
        {
            meshRenderer = GetComponent<MeshRenderer>();
            block = new MaterialPropertyBlock();
            idDieProcess = Shader.PropertyToID("_DieProcess");            
        }

        // Update is called once per frame
        void Update()
        {
            // At the default speed of 1, the effect takes about one second before the object is
            // destroyed.
            fDieProcess += Time.smoothDeltaTime * fDieSpeed;
            if(fDieProcess < 1.0f)
            {
                block.SetFloat(idDieProcess, fDieProcess);
                meshRenderer.SetPropertyBlock(block);
            }
            else // фикс повисание дохлых трупов
            {
                GameObject.Destroy(gameObject);
            }
        }
    }

}
