/*
 * Draws highlight copies of selected objects' meshes with keyed materials, using a fixed pool of
 * hidden child renderers built in Awake, and separately shows or hides UI Images while remembering
 * their colors. SetObjectSelect binds pool slots to the meshes found under an object, optionally
 * posed at another transform, and frees them again. A slot whose targetTransform is non-null
 * counts as in use. Update then moves every bound slot each frame to follow its target, using the
 * offsets stored when the slot was bound. The Image path and the mesh path share no state.
 */
using System;
using System.Collections.Generic;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using BrivaTec.Framework.Core.ClassExtension;
using UnityEngine;
using UnityEngine.UI;

public class MeshHighlighter : SerializedMonoBehaviour
{
    /// <summary>
    /// Set in Awake to this component; if several instances wake, the last one to do so is kept.
    /// </summary>
    public static MeshHighlighter Instance { get; private set; }
    
    /// <summary>
    /// Number of pooled highlight renderers; once all are bound, further meshes get no highlight
    /// until a slot is freed.
    /// </summary>
    [SerializeField] private int _meshPoolSize = 30;
    
    /// <summary>
    /// Maps the key passed to SetObjectSelect to the highlight materials drawn over each mesh;
    /// SerializedMonoBehaviour lets this dictionary be serialized.
    /// </summary>
    [SerializeField] private Dictionary<string, List<Material>> _materialDictionary;
    /// <summary>
    /// A mesh is skipped when ContainsLayer reports either its own layer or the pose transform's
    /// layer in this mask.
    /// </summary>
    [SerializeField] private LayerMask _highlightIgnoreLayer;
    
    /// <summary>
    /// Holds each Image's color as it was when first shown, so hiding it or EndHighlight can put it
    /// back.
    /// </summary>
    private Dictionary<Image, Color> _targetImageColorDictionary;

    /// <summary>
    /// One pool slot: a pooled renderer plus the transform it follows; a null targetTransform marks
    /// the slot free.
    /// </summary>
    private class HighlightedMeshData
    {
        public MeshFilter meshFilter;
        public Transform targetTransform;

        /// <summary>
        /// World offset from the pose to the mesh, measured while the object stood at the pose;
        /// zero when no pose is used.
        /// </summary>
        public Vector3 positionDiff;
        /// <summary>
        /// Mesh rotation relative to the pose rotation; identity without a pose.
        /// </summary>
        public Quaternion rotationDiff;

        /// <summary>
        /// Inverse pose rotation at binding time, which Update uses to turn positionDiff by however
        /// far the pose has rotated since; it is not reset for a pose-less slot, where positionDiff
        /// is zero so it has no effect.
        /// </summary>
        public Quaternion originalTargetTransformInverseRotation;

        public HighlightedMeshData(MeshFilter meshFilter, Transform targetTransform, Vector3 positionDiff, Quaternion rotationDiff)
        {
            this.meshFilter = meshFilter;
            this.targetTransform = targetTransform;
            this.positionDiff = positionDiff;
            this.rotationDiff = rotationDiff;
        }
    }
    
    /// <summary>
    /// A mesh found under the selected object, paired with the transform it came from.
    /// </summary>
    private class MeshToHighlight
    {
        public Mesh mesh;
        public Transform transform;

        public MeshToHighlight(Mesh mesh, Transform transform)
        {
            this.mesh = mesh;
            this.transform = transform;
        }
    }
    
    /// <summary>
    /// Filled once in Awake; later calls bind and free entries but never add or remove them.
    /// </summary>
    private List<HighlightedMeshData> _highlightedMeshDatas;

    
    
    private void Awake()
    {
        Instance = GetComponent<MeshHighlighter>();
        
        _targetImageColorDictionary = new Dictionary<Image, Color>();
        _highlightedMeshDatas = new List<HighlightedMeshData>();

        // Each slot is an inactive child of this object holding a MeshFilter and MeshRenderer,
        // hidden until a selection binds it.
        for (var i = 0; i < _meshPoolSize; i++)
        {
            var meshObject = new GameObject("Mesh");
            
            meshObject.transform.parent = transform;
            
            meshObject.AddComponent<MeshFilter>();
            meshObject.AddComponent<MeshRenderer>();
            
            meshObject.SetActive(false);

            _highlightedMeshDatas.Add(new HighlightedMeshData(meshObject.GetComponent<MeshFilter>(), null, Vector3.zero, Quaternion.identity));
        }
    }

    private void Update()
    {
        UpdateOutlineAndHighlight();
    }

    /// <summary>
    /// Shows or hides the Image on target; a target without an Image is ignored. The color is
    /// recorded only on the first show, so repeated shows keep the earliest color, and hiding
    /// restores and forgets it. The color itself is not changed here.
    /// </summary>
    public void SetHighlightActive(Transform target, bool value, bool outline = false)
    {
        var image = target.GetComponent<Image>();
        
        if (image)
        {
            image.gameObject.SetActive(value);

            if (value)
            {
                if (!_targetImageColorDictionary.ContainsKey(image))
                {
                    _targetImageColorDictionary.Add(image, image.color);
                }
            }
            else
            {
                if (_targetImageColorDictionary.ContainsKey(image))
                {
                    image.color = _targetImageColorDictionary[image];
                    _targetImageColorDictionary.Remove(image);
                }
            }
        }
    }

    /// <summary>
    /// Restores every recorded color, hides those Images and clears the record; Images already
    /// hidden through SetHighlightActive are no longer in it.
    /// </summary>
    public void EndHighlight()
    {
        foreach (var pair in _targetImageColorDictionary)
        {
            pair.Key.color = pair.Value;
            pair.Key.gameObject.SetActive(false);
        }

        _targetImageColorDictionary.Clear();
    }

    /// <summary>
    /// True when a slot follows this exact transform; slots follow a mesh's own transform or the
    /// pose, so a root that carries no mesh and was not a pose returns false.
    /// </summary>
    public bool IsObjectSelected(Transform targetObject)
    {
        return _highlightedMeshDatas.Exists(x => x.targetTransform == targetObject); 
    }

    /// <summary>
    /// Binds (active true) or frees slots for every MeshFilter and SkinnedMeshRenderer under
    /// targetObject, its own included. Slots are walked in order while counter indexes the mesh
    /// list, and the walk ends once counter reaches the list's count. With targetPose the copies
    /// are placed as if targetObject stood at that pose and follow the pose; without it each copy
    /// follows its source mesh's transform.
    /// </summary>
    public void SetObjectSelect(Transform targetObject, bool active, string materialKey, Transform targetPose = null)
    {
        var meshToHighlightList = new List<MeshToHighlight>();
        
        var meshFilters = targetObject.GetComponentsInChildren<MeshFilter>();
        var skinnedMeshRenderers = targetObject.GetComponentsInChildren<SkinnedMeshRenderer>();
        
        for (var i = 0; i < meshFilters.Length; i++)
        {
            meshToHighlightList.Add(new MeshToHighlight(meshFilters[i].mesh, meshFilters[i].transform));
        }
        
        // Filters are listed before skinned renderers, so when the pool runs short the skinned
        // meshes are the ones left out.
        for (var i = 0; i < skinnedMeshRenderers.Length; i++)
        {
            meshToHighlightList.Add(new MeshToHighlight(skinnedMeshRenderers[i].sharedMesh, skinnedMeshRenderers[i].transform));
        }
        
        // Both checks run after collection, so a bad key or an object without meshes leaves the
        // pool untouched.
        if (!_materialDictionary.ContainsKey(materialKey))
        {
            Debug.LogError("Material key was not found");
            return;
        }
        
        if (meshToHighlightList.Count == 0)
        {
            Debug.LogWarning($"Couldn't found MeshFilter nor SkinnedMeshRenderer in {targetObject.name}");
            return;
        }

        var counter = 0;
        
        for (var i = 0; i < _highlightedMeshDatas.Count; i++)
        {
            if (counter == meshToHighlightList.Count)
            {
                break;
            }
            
            var highlightedMeshData = _highlightedMeshDatas[i];
            
            // Indexing is in range because the break above fires before counter reaches the count.
            var realTargetTransform = targetPose == null ? meshToHighlightList[counter].transform : targetPose;
            
            if (active)
            {
                // Only free slots are used; occupied slots are passed over without advancing
                // counter.
                if (!highlightedMeshData.targetTransform)
                {
                    // A mesh whose own transform a slot already follows is skipped; a skip also
                    // spends this free slot's iteration, leaving it free for this call.
                    if (_highlightedMeshDatas.Exists(x => x.targetTransform == meshToHighlightList[counter].transform))
                    {
                        counter++;
                    }
                    else if (_highlightIgnoreLayer.ContainsLayer(meshToHighlightList[counter].transform.gameObject.layer) || 
                             _highlightIgnoreLayer.ContainsLayer(realTargetTransform.gameObject.layer))
                    {
                        counter++;
                    }
                    else
                    {
                        highlightedMeshData.meshFilter.mesh = meshToHighlightList[counter].mesh;
                        
                        // One highlight material per source material: with 2 source materials and
                        // key materials [A, B], j / 2 gives 0, 0, 1, 1, so the array is [A, A, B,
                        // B]. A source renderer with no materials yields an empty array and the
                        // loop never divides.
                        var amountOfMaterialToAdd = meshToHighlightList[counter].transform.GetComponent<Renderer>().materials.Length;

                        var materialsCount = _materialDictionary[materialKey].Count;
                        
                        var materials = new Material[amountOfMaterialToAdd * materialsCount];
                        
                        for (var j = 0; j < amountOfMaterialToAdd * materialsCount; j++)
                        {
                            materials[j] = _materialDictionary[materialKey][j / amountOfMaterialToAdd];
                        }

                        highlightedMeshData.meshFilter.GetComponent<MeshRenderer>().materials = materials;
                        highlightedMeshData.targetTransform = realTargetTransform;
                        highlightedMeshData.meshFilter.gameObject.SetActive(true);
                        
                        
                        highlightedMeshData.positionDiff = Vector3.zero;
                        highlightedMeshData.rotationDiff = Quaternion.identity;
                        
                        // targetObject is moved onto the pose only long enough to measure the
                        // mesh's offset and relative rotation there, then put back, so it ends
                        // where it started.
                        if (targetPose)
                        {
                            var targetObjectPosition = targetObject.position;
                            var targetObjectRotation = targetObject.rotation;
                        
                            targetObject.position = targetPose.position;
                            targetObject.rotation = targetPose.rotation;

                            var targetTransform = meshToHighlightList[counter].transform;

                            highlightedMeshData.positionDiff = targetTransform.position - targetPose.position;
                            highlightedMeshData.rotationDiff = Quaternion.Inverse(targetPose.rotation) * targetTransform.rotation;
                            
                            highlightedMeshData.originalTargetTransformInverseRotation = Quaternion.Inverse(targetPose.rotation);
                        
                            targetObject.position = targetObjectPosition;
                            targetObject.rotation = targetObjectRotation;

                            // This first placement matches what Update computes, since the pose
                            // has not rotated since measuring.
                            highlightedMeshData.meshFilter.transform.rotation = targetPose.rotation * highlightedMeshData.rotationDiff;
                            highlightedMeshData.meshFilter.transform.position = highlightedMeshData.targetTransform.position + highlightedMeshData.positionDiff;
                            // Scale is copied once here; Update does not change it.
                            highlightedMeshData.meshFilter.transform.localScale = targetTransform.lossyScale;
                        }
                        else
                        {
                            highlightedMeshData.meshFilter.transform.position = highlightedMeshData.targetTransform.position;
                            highlightedMeshData.meshFilter.transform.rotation = highlightedMeshData.targetTransform.rotation;
                            highlightedMeshData.meshFilter.transform.localScale = highlightedMeshData.targetTransform.lossyScale;
                        }
                        counter++;
                    }
                }
            }
            else
            {
                // With a pose, slots following that pose are freed, each counted toward the list's
                // count, so at most that many are freed.
                if (targetPose)
                {
                    if (highlightedMeshData.targetTransform == realTargetTransform)
                    {
                        highlightedMeshData.targetTransform = null;
                        highlightedMeshData.meshFilter.gameObject.SetActive(false);
                        counter++;
                    }
                }
                else
                {
                    // Without a pose, a slot is freed when it follows one of the collected
                    // transforms; removing the match shrinks the list, and since counter stays 0
                    // the break fires once the list is empty.
                    var meshToRemove = meshToHighlightList.Find(x => x.transform == highlightedMeshData.targetTransform);

                    if (meshToRemove != null)
                    {
                        highlightedMeshData.targetTransform = null;
                        highlightedMeshData.meshFilter.gameObject.SetActive(false);
                        meshToHighlightList.Remove(meshToRemove);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Rotation is target rotation times rotationDiff; position adds positionDiff turned by the
    /// rotation gained since binding. With positionDiff (1,0,0) and the pose turned 90° about Y
    /// since then, the copy sits at the pose position plus (0,0,-1). Without a pose the diffs are
    /// zero and identity, so the copy just matches its target.
    /// </summary>
    private void UpdateOutlineAndHighlight()
    {
        foreach (var highlightedMeshData in _highlightedMeshDatas)
        {
            if (highlightedMeshData.targetTransform)
            {
                highlightedMeshData.meshFilter.transform.rotation = highlightedMeshData.targetTransform.rotation * highlightedMeshData.rotationDiff;
                highlightedMeshData.meshFilter.transform.position = highlightedMeshData.targetTransform.position + highlightedMeshData.targetTransform.rotation * highlightedMeshData.originalTargetTransformInverseRotation * highlightedMeshData.positionDiff;
            }
        }
    }
}
