/*
 * Declares inspector-set switches for smoothing, welding, baking the transform into the mesh and
 * applying a colour that defaults to white.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace Assets.Mesh_Utilities {
    public class MeshTools : MonoBehaviour {
        [SerializeField] private bool _smooth;
        [SerializeField] private bool _weld;
        [SerializeField] private bool _applyTransformToMesh;
        [SerializeField] private bool _applyColor;
        [SerializeField] private Color _color = Color.white;
    }
}
