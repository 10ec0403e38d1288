/*
 * Places one pooled tree in the scene from a TreeData record. ApplyData sets the root transform
 * and trunk scale, sizes two capsule colliders and pushes trunk and torsion values into the trunk
 * materials. It then takes flaw and branch objects from the two factories and places each one on
 * the trunk through InitTransformOnTrunk. That method shifts each object by the same fork and
 * torsion values that the trunk materials receive. The two public dictionaries track each pooled
 * part by the key of the queue it came from, so ReturnElementsToPool can hand it back.
 * UpdateBranches returns old branches itself, but flaws go back only through ReturnElementsToPool,
 * so that call must come before ApplyData runs again on a reused tree.
 */
using System.Collections.Generic;
using BrivaTec.MisaRia.Common.Data;
using BrivaTec.MisaRia.Simulator.ForestEntities;
using UnityEngine;

namespace BrivaTec.MisaRia.Simulator.Trees
{
    public class Tree : MonoBehaviour, IForestEntity
    {
        /// <summary>
        /// Shader property IDs are resolved once per type, so the per-renderer SetFloat calls in
        /// UpdateTrunkMaterials don't look up strings each time.
        /// </summary>
        private static readonly int Height = Shader.PropertyToID("_Height");
        private static readonly int ForkHeight = Shader.PropertyToID("_ForkHeight");
        private static readonly int ForkAngle = Shader.PropertyToID("_ForkAngle");
        private static readonly int Diameter = Shader.PropertyToID("_Diameter");
        private static readonly int TorsionCoefficient = Shader.PropertyToID("_TorsionCoefficient");
        private static readonly int TorsionFrequency1 = Shader.PropertyToID("_TorsionFrequency1");
        private static readonly int TorsionFrequency2 = Shader.PropertyToID("_TorsionFrequency2");
        private static readonly int TorsionStep2 = Shader.PropertyToID("_TorsionStep2");
        private static readonly int TorsionStep1 = Shader.PropertyToID("_TorsionStep1");
        private static readonly int HasBrogne = Shader.PropertyToID("_HasBrogne");

        /// <summary>
        /// Keyed by flaw type; each list holds the first child of every pooled flaw placed on this
        /// tree, and that child's parent is the object handed back to the pool.
        /// </summary>
        public Dictionary<FlawType, List<Transform>> FlawRendererTransforms { get; } = new();
        /// <summary>
        /// Keyed by the branch prefab index reported by TreeBranchFactory; each list holds the
        /// MeshRenderer transform of a branch in use, whose parent is the pooled container.
        /// </summary>
        public Dictionary<int, List<Transform>> BranchLengthTransformsDict { get; } = new();

        /// <summary>
        /// Every flaw and branch is attached here by InitTransformOnTrunk, so disabling it in
        /// DeactivateAllRenderers hides all of them at once.
        /// </summary>
        [SerializeField]
        private Transform _realParent;
        [SerializeField]
        private Transform _simpleParent;
        /// <summary>
        /// Scaled by UpdateTransform; its child MeshRenderers receive the trunk material values.
        /// </summary>
        [SerializeField]
        private Transform _trunkTransform;

        /// <summary>
        /// Both colliders are added together on first use by UpdateColliders, so IsVisible checks
        /// only the trunk collider before touching both.
        /// </summary>
        private CapsuleCollider _trunkCollider;
        private CapsuleCollider _crownCollider;

        public TreeData TreeData { get; set; }
        public TreeFlawFactory FlawFactory { get; set; }
        public TreeBranchFactory BranchFactory { get; set; }
        private List<CapsuleCollider> _capsuleColliders = new(16);

        public bool HasMicroHabitat { get; set; }

        private bool _isVisible;

        /// <summary>
        /// Creates a list for seven flaw types; InstantiateFlaw indexes this dictionary directly,
        /// so a flaw type without an entry here would throw KeyNotFoundException.
        /// </summary>
        private void Awake()
        {
            FlawRendererTransforms.Add(FlawType.Brogne, new List<Transform>());
            FlawRendererTransforms.Add(FlawType.Loupe, new List<Transform>());
            FlawRendererTransforms.Add(FlawType.Polypore, new List<Transform>());
            FlawRendererTransforms.Add(FlawType.PeakCavity, new List<Transform>());
            FlawRendererTransforms.Add(FlawType.TrunkCavity, new List<Transform>());
            FlawRendererTransforms.Add(FlawType.PeeledOffBark, new List<Transform>());
            FlawRendererTransforms.Add(FlawType.SapLeakage, new List<Transform>());
        }

        /// <summary>
        /// TreeData, FlawFactory and BranchFactory must be set first. TorsionParams is read without
        /// null checks and must be set. ForkParams may be null and then counts as a zero fork.
        /// </summary>
        public void ApplyData()
        {
            UpdateTransform();
            UpdateColliders();
            UpdateTrunkMaterials();
            UpdateFlaws();
            UpdateBranches();

            // Re-enables the colliders in case the tree was hidden before it went back to the
            // pool.
            IsVisible = true;
        }

        #region IForestEntity implementation

        public int VariationIndex { get; set; }
        public GameObject GameObject => gameObject;

        /// <summary>
        /// Only the colliders follow this flag; renderers are not touched here.
        /// </summary>
        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                _isVisible = value;
                if (_trunkCollider)
                {
                    _trunkCollider.enabled = value;
                    _crownCollider.enabled = value;
                }
            }
        }

        /// <summary>
        /// Assigning anything that is not a TreeData throws InvalidCastException from the cast.
        /// </summary>
        public IForestEntityData Data { get => TreeData; set => TreeData = (TreeData)value; }

        #endregion

        private void UpdateFlaws()
        {
            // Six of the flags mark a micro habitat; loupe and brogne do not count, so a tree
            // whose only flaw is a loupe gets false.
            HasMicroHabitat = TreeData.HasTrunkCavity || TreeData.HasPeakCavity || TreeData.HasPeeledOffBark || TreeData.HasPolypore || TreeData.HasSapLeakage
                              || TreeData.HasDeadBranchesInCrown;

            // Flaw size follows the trunk diameter on every axis, so a diameter of 0.5 gives a
            // scale of 0.5.
            Vector3 scale = new(TreeData.Diameter, TreeData.Diameter, TreeData.Diameter);

            // Each flag adds at most one flaw of its type. Brogne never gets an object here; it is
            // only a shader flag set in UpdateTrunkMaterials.
            if (TreeData.HasLoupe)
            {
                GameObject loupe = InstantiateFlaw(FlawType.Loupe);
                InitTransformOnTrunk(loupe.transform, 0, TreeData.FlawHeight, 0, 0, 0, scale);
            }

            if (TreeData.HasPeakCavity)
            {
                GameObject peakCavity = InstantiateFlaw(FlawType.PeakCavity);
                // Shifted by minus half the diameter on local z and turned 180 degrees; a diameter
                // of 0.6 puts it at z -0.3 and height 2.
                InitTransformOnTrunk(peakCavity.transform, -TreeData.Diameter / 2, 2, 0, 0, 180, scale);
            }

            if (TreeData.HasTrunkCavity)
            {
                GameObject trunkCavity = InstantiateFlaw(FlawType.TrunkCavity);
                // Here the height is half the diameter, so a wider trunk puts this cavity higher.
                InitTransformOnTrunk(trunkCavity.transform, 0, TreeData.Diameter / 2, 0, 0, 180, scale);
            }

            if (TreeData.HasPeeledOffBark)
            {
                GameObject peeledOffBark = InstantiateFlaw(FlawType.PeeledOffBark);
                InitTransformOnTrunk(peeledOffBark.transform, TreeData.Diameter / 2, 2, 0, 0, 0, scale);
            }

            if (TreeData.HasPolypore)
            {
                GameObject polypore = InstantiateFlaw(FlawType.Polypore);
                // Polypore is drawn 20 percent larger than the diameter-based scale.
                InitTransformOnTrunk(polypore.transform, 0, 1.5f, 0, 0, 0, scale * 1.2f);
            }

            if (TreeData.HasSapLeakage)
            {
                GameObject sapLeakage = InstantiateFlaw(FlawType.SapLeakage);
                // Only the vertical scale is cut to 70 percent.
                InitTransformOnTrunk(sapLeakage.transform, -TreeData.Diameter / 2, 0.7f, 0, 0, 180, new Vector3(scale.x, scale.y * 0.7f, scale.z));
            }
        }

        /// <summary>
        /// Takes an active flaw from the pool and records its first child, which must exist, so
        /// ReturnElementsToPool can reach the pooled root through that child's parent.
        /// </summary>
        private GameObject InstantiateFlaw(FlawType type)
        {
            GameObject flaw = FlawFactory.GetFlawFromPool(type);
            Transform flawRenderer = flaw.transform.GetChild(0);
            FlawRendererTransforms[type].Add(flawRenderer);
            return flaw;
        }

        /// <summary>
        /// Updates Tree transform using _trunkTransform, the parent of every mesh and renderer in this object.
        /// </summary>
        private void UpdateTransform()
        {
            // Spruce trunks stretch over the full tree height, other species only over
            // TrunkHeight; x and z both follow Diameter.
            if (TreeData.Species == TreeSpecies.Spruce)
            {
                _trunkTransform.localScale = new Vector3(TreeData.Diameter, TreeData.Height, TreeData.Diameter);
            }
            else
            {
                _trunkTransform.localScale = new Vector3(TreeData.Diameter, TreeData.TrunkHeight, TreeData.Diameter);
            }

            // Rotation is reset first because Rotate is relative, and a reused tree would
            // otherwise add new angles to its old ones. The zenith turn is about the already
            // turned local forward axis.
            transform.rotation = Quaternion.identity;
            transform.Rotate(Vector3.up, -TreeData.AzimuthAngle);
            transform.Rotate(Vector3.forward, -TreeData.ZenitalAngle);

            transform.position = TreeData.Position;
        }

        private void UpdateColliders()
        {
            // Doubles each radius, so the trunk radius equals DiameterAt130 and the crown radius
            // equals CrownDiameter; a value of 0.4 gives a radius of 0.4.
            float factor = 2.0f;

            // A non-positive diameter skips the rest, so no colliders are created or resized for
            // that data.
            if (TreeData.DiameterAt130 <= 0)
            {
                return;
            }

            if (!_trunkCollider)
            {
                _trunkCollider = gameObject.AddComponent<CapsuleCollider>();
                _crownCollider = gameObject.AddComponent<CapsuleCollider>();
            }

            _trunkCollider.radius = factor * TreeData.DiameterAt130 * 0.5f;
            // The capsule spans the full tree height but is centred at half the trunk height:
            // Height 20 and TrunkHeight 8 give centre y 4, reaching from -6 to 14.
            _trunkCollider.height = TreeData.Height;
            _trunkCollider.center = new Vector3(0, TreeData.TrunkHeight / 2, 0);

            _crownCollider.height = TreeData.CrownHeight;
            // The crown capsule sits on the trunk: TrunkHeight 8 and CrownHeight 12 give centre y
            // 14, spanning 8 to 20.
            _crownCollider.center = new Vector3(0, TreeData.TrunkHeight + TreeData.CrownHeight / 2, 0);
            _crownCollider.radius = factor * TreeData.CrownDiameter / 2;

            // A dead tree keeps its crown collider, but with zero radius.
            if (!TreeData.IsAlive)
            {
                _crownCollider.radius = 0;
            }
        }

        /// <summary>
        /// Applies data and torsion effect to trunk material.
        /// </summary>
        private void UpdateTrunkMaterials()
        {
            // With no fork data, the angle and the height are both zero, so no fork offset is
            // applied.
            float forkAngle = TreeData.ForkParams?.ForkAngle ?? 0;
            float forkHeight = TreeData.ForkParams?.ForkHeight ?? 0;

            // Renderer.material returns a per-renderer instance, so each trunk gets its own values
            // and the shared material asset is left unchanged.
            MeshRenderer[] trunkRenderers = _trunkTransform.GetComponentsInChildren<MeshRenderer>();
            foreach (MeshRenderer m in trunkRenderers)
            {
                // Tiling grows with diameter and trunk height, so a taller trunk repeats the
                // texture more often instead of stretching it.
                m.material.mainTextureScale = new Vector2(TreeData.DiameterAt130, TreeData.TrunkHeight);
                m.material.SetFloat(Height, TreeData.TrunkHeight);
                m.material.SetFloat(ForkHeight, forkHeight);
                m.material.SetFloat(ForkAngle, forkAngle);
                m.material.SetFloat(Diameter, TreeData.DiameterAt130);

                // These are the same torsion values that the offset methods below use to place
                // flaws and branches.
                m.material.SetFloat(TorsionCoefficient, TreeData.TorsionParams.Coefficient);
                m.material.SetFloat(TorsionFrequency1, TreeData.TorsionParams.Frequency1);
                m.material.SetFloat(TorsionFrequency2, TreeData.TorsionParams.Frequency2);
                m.material.SetFloat(TorsionStep1, TreeData.TorsionParams.Step1);
                m.material.SetFloat(TorsionStep2, TreeData.TorsionParams.Step2);
                m.material.SetFloat(HasBrogne, TreeData.HasBrogne ? 1 : 0);
            }
        }

        private void UpdateBranches()
        {
            // Branches from an earlier ApplyData go back to the queue of the index they came from
            // before new ones are taken; the emptied lists stay in the dictionary for reuse.
            foreach (KeyValuePair<int, List<Transform>> pair in BranchLengthTransformsDict)
            {
                foreach (Transform t in pair.Value)
                {
                    // Uses the current TreeData.Species, so the species must be the one the
                    // branches were taken for.
                    BranchFactory.ReturnBranchToPool(TreeData.Species, pair.Key, t.parent.gameObject);
                }

                pair.Value.Clear();
            }

            List<Branch> branches = TreeData.Branches;

            for (int i = 0; i < branches.Count; i++)
            {
                // The factory chooses a prefab index from the branch length and reports it through
                // index, which becomes the dictionary key.
                GameObject branchContainer = BranchFactory.GetBranchFromPool(TreeData.Species, branches[i].Length, out int index);

                if (!BranchLengthTransformsDict.ContainsKey(index))
                {
                    BranchLengthTransformsDict.Add(index, new List<Transform>(32));
                }

                // Stores the renderer transform, as flaws do; its parent is what goes back to the
                // pool.
                BranchLengthTransformsDict[index].Add(branchContainer.GetComponentInChildren<MeshRenderer>().transform);

                Vector3 scale = Vector3.one;
                // Branches get a fixed 90 degree roll, unit scale and no zOffset.
                InitTransformOnTrunk(branchContainer.transform, 0, branches[i].Height, branches[i].Azimuthal, branches[i].Zenital, 90, scale);
            }
        }

        /// <summary>
        /// Rotations are in local space and run in this order: azimuth about Y, then zenith about
        /// Z, then roll about Y. Changing the order changes the final orientation. The position
        /// offset is added afterwards in the parent's space and is not rotated. Its x is the fork
        /// shift plus torsion, its y is the height, and its z is the torsion depth plus zOffset.
        /// </summary>
        private void InitTransformOnTrunk(Transform flawTransform, float zOffset, float height, float azimuth, float zenith, float roll, Vector3 scale)
        {
            float forkAngle = TreeData.ForkParams?.ForkAngle ?? 0;
            float forkHeight = TreeData.ForkParams?.ForkHeight ?? 0;

            // Reparenting first makes the local values below relative to this tree, whatever the
            // pooled object held before.
            flawTransform.parent = _realParent;
            flawTransform.localPosition = Vector3.zero;
            flawTransform.localRotation = Quaternion.identity;
            flawTransform.localScale = Vector3.one;

            float xOffset = ComputeOffsetXFork(forkAngle, height, forkHeight) + ComputeOffsetXTorsionTriangle(height);
            float yOffset = ComputeOffsetYTorsionTriangle(height);

            flawTransform.Rotate(0, -azimuth, 0);
            flawTransform.Rotate(0, 0, -zenith);
            flawTransform.Rotate(0, -roll, 0);

            //flawTransform.localPosition.z correspond à l'epaisseur du tronc
            //yOffset correspond à l'epaisseur du triangle de torsion
            flawTransform.localPosition += new Vector3(xOffset, height, -yOffset + zOffset);
            flawTransform.localScale = scale;
        }

        /// <summary>
        /// Only points above the fork move sideways, in proportion to the height above it: height
        /// 10, fork at 6 and an angle of 0.1 give 4 × tan(0.1) ≈ 0.40. Mathf.Tan works in radians.
        /// </summary>
        private float ComputeOffsetXFork(float angleZ, float heightObj, float heightFork)
        {
            if (heightObj > heightFork)
            {
                return (heightObj - heightFork) * Mathf.Tan(angleZ);
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Samples sin(k × Frequency) at whole multiples k of each Step and interpolates linearly
        /// between them, a piecewise linear sine. With Step1 1 and height 2.5 the floor is 2 and
        /// the fraction 0.5, so result1 = 0.7 × Coefficient × (sin(2f) + 0.5 × (sin(3f) −
        /// sin(2f))). Step1 and Step2 must be nonzero.
        /// </summary>
        private float ComputeOffsetXTorsionTriangle(float heightObj)
        {
            TreeData.Torsion torsion = TreeData.TorsionParams;
            float numerator1 = heightObj / torsion.Step1;
            float denominator1 = Mathf.Floor(numerator1);

            float result1 = 0.7f * torsion.Coefficient * (Mathf.Sin(denominator1 * torsion.Frequency1) +  //sin(floor(numerator1)*frequency1) <-> f(a)
                                                          (numerator1 - denominator1)                    //(x - a)
                                                          * (Mathf.Sin((denominator1 + 1) * torsion.Frequency1) - Mathf.Sin(denominator1 * torsion.Frequency1)) //(f(b) - f(a))
                                                         );

            float numerator2 = heightObj / torsion.Step2;
            float denominator2 = Mathf.Floor(numerator2);

            float result2 = 0.3f * torsion.Coefficient * (Mathf.Sin(denominator2 * torsion.Frequency2) + //Interpolated sin
                                                          (numerator2 - denominator2)
                                                          * (Mathf.Sin((denominator2 + 1) * torsion.Frequency2) - Mathf.Sin(denominator2 * torsion.Frequency2))
                                                         );

            // Dividing by height + 0.5 shrinks the offset as height grows and keeps the divisor
            // positive at the ground; at height 0 the sum is divided by 0.5, which doubles it.
            return (result1 + result2) / (heightObj + 0.5f);
        }

        /// <summary>
        /// Uses the same interpolated sine curves as the x offset, but weighted 0.2 and 0.8, so the
        /// second frequency dominates the depth offset while the first dominates the sideways one.
        /// </summary>
        private float ComputeOffsetYTorsionTriangle(float heightObj)
        {
            TreeData.Torsion torsion = TreeData.TorsionParams;

            float numerator1 = heightObj / torsion.Step1;
            float denominator1 = Mathf.Floor(numerator1);

            float result1 = 0.2f * torsion.Coefficient * (Mathf.Sin(denominator1 * torsion.Frequency1) + //Interpolated sin
                                                          (numerator1 - denominator1)
                                                          * (Mathf.Sin((denominator1 + 1) * torsion.Frequency1) - Mathf.Sin(denominator1 * torsion.Frequency1))
                                                         );

            float numerator2 = heightObj / torsion.Step2;
            float denominator2 = Mathf.Floor(numerator2);

            float result2 = 0.8f * torsion.Coefficient * (Mathf.Sin(denominator2 * torsion.Frequency2) + //Interpolated sin
                                                          (numerator2 - denominator2)
                                                          * (Mathf.Sin((denominator2 + 1) * torsion.Frequency2) - Mathf.Sin(denominator2 * torsion.Frequency2))
                                                         );

            return (result1 + result2) / (heightObj + 0.5f);
        }

        /// <summary>
        /// Called when using BRG. Every candidate shader renderers are disabled so only the BRG is drawn. This method also disable lateral branches.
        /// </summary>
        public void DeactivateAllRenderers()
        {
            // Flaws and branches hang under _realParent and are hidden with it; the colliders sit
            // on the root object and stay as they are.
            _realParent.gameObject.SetActive(false);
        }

        /// <summary>
        /// Must run before the tree is pooled or given new data, because it reads TreeData.Species
        /// to pick the branch queues. Clearing the lists stops a later call from returning the same
        /// objects twice.
        /// </summary>
        public void ReturnElementsToPool()
        {
            foreach (KeyValuePair<FlawType, List<Transform>> pair in FlawRendererTransforms)
            {
                foreach (Transform t in pair.Value)
                {
                    FlawFactory.ReturnToPool(pair.Key, t.parent.gameObject);
                }

                pair.Value.Clear();
            }

            foreach (KeyValuePair<int, List<Transform>> pair in BranchLengthTransformsDict)
            {
                foreach (Transform t in pair.Value)
                {
                    BranchFactory.ReturnBranchToPool(TreeData.Species, pair.Key, t.parent.gameObject);
                }

                pair.Value.Clear();
            }
        }

        public void DebugData()
        {
            Debug.Log(TreeData.ToString());
        }
    }
}
