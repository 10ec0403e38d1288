/*
 * Supplies TreeCount randomly generated trees from InitTreeData, building the list on the first
 * call and returning that same list on later calls. The method has no await, so it runs
 * synchronously and callers get a task that is already finished.
 */
using BrivaTec.MisaRia.Common.Data;
using BrivaTec.MisaRia.Simulator.Trees;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

namespace BrivaTec.MisaRia.Simulator.Eden
{
    public class MockTreeDataProvider : MonoBehaviour, ITreeDataProvider
    {
        [field:SerializeField]
        private uint TreeCount { get; set; }

        [SerializeField]
        private List<TreeData> _treeDatas;


        public async Task<IList<TreeData>> InitTreeData()
        {
            // A non-null list, whether from an earlier call or assigned in the inspector, is
            // returned without generating anything.
            if (_treeDatas != null) return _treeDatas;

            _treeDatas = new List<TreeData>();
            for (var i = 0; i < TreeCount; ++i)
            {
                var data = new TreeData();
                data.Id = i;
                // The int overload of Random.Range excludes its upper bound, so species values 0
                // to 8 are cast here, and the Range(0, 2) coin flips below give 0 or 1.
                data.Species = (TreeSpecies)Random.Range(0, 9);
                data.TrunkHeight = Random.Range(1f, 10f);
                // Total height is the trunk plus 1 to 12 more, so it always exceeds the trunk
                // height.
                data.Height = data.TrunkHeight + Random.Range(1f, 12f);

                data.ForkParams = new TreeData.Fork();
                data.ForkParams.ForkHeight = Random.Range(5f, 10f);
                data.ForkParams.ForkAngle = 15 * Mathf.Deg2Rad;

                data.DiameterAt130 = Random.Range(0.2f, 2f);
                data.TorsionParams = new TreeData.Torsion();

                data.TorsionParams.Coefficient =  Random.Range(0f, 1f);
                data.TorsionParams.Frequency1 = Random.Range(0f, 5f);
                data.TorsionParams.Frequency2 = Random.Range(0f, 5f);
                data.TorsionParams.Step1 = 0.7f;
                data.TorsionParams.Step2 = 1.4f;

                // The horizontal spread grows with the count: 100 trees fall within plus or minus
                // 10 on x and z, with y at 0.
                data.Position = new Vector3(Random.Range(-1f, 1f), 0, Random.Range(-1f, 1f)) * TreeCount / 10;
                data.AzimuthAngle = Random.Range(0, 360);
                data.ZenitalAngle = Random.Range(0, 30);

                data.FlawHeight = Random.Range(0, data.TrunkHeight);
                data.FlawScale = 1;

                data.HasBrogne = Random.Range(0, 2) == 1;
                data.HasLoupe = Random.Range(0, 2) == 1;
                data.HasPolypore = Random.Range(0, 2) == 1;
                data.HasPeakCavity = Random.Range(0, 2) == 1;
                data.HasTrunkCavity = Random.Range(0, 2) == 1;
                data.HasPeeledOffBark = Random.Range(0, 2) == 1;
                data.HasSapLeakage = Random.Range(0, 2) == 1;

                data.Branches = new List<Branch>();
                // Each tree gets ten branches. Branch heights start at 1, which never exceeds the
                // trunk height because the trunk is at least 1.
                for (var j = 0; j < 10; j++)
                {
                    var branch = new Branch();
                    branch.Height = Random.Range(1, data.TrunkHeight);
                    branch.Id = j;
                    branch.Length = Random.Range(1f, 10f);
                    branch.Azimuthal = -Random.Range(0, 60);
                    branch.Zenital = Random.Range(0, 360);
                    data.Branches.Add(branch);
                }
                _treeDatas.Add(data);
            }
            return _treeDatas;
        }

    
        public void UpdateTreeDatas()
        {
        }
    }
}
