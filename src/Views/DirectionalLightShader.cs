/*
 * Each frame, edit mode included, sets a global shader vector that points opposite to this
 * transform's forward.
 */
using UnityEngine;

namespace Game.Infrastructure.Core.Views
{
    [ExecuteInEditMode]
    public class DirectionalLightShader : MonoBehaviour
    {
        void Update()
        {
            Shader.SetGlobalVector("_LightDirectionVec", -transform.forward);
        }
    }
}
