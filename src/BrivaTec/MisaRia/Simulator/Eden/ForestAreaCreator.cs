/*
 * Creates and deletes selection areas on the current parcel's selection map. Creating an area
 * gives it a new id, converts world coordinates to grid cells through
 * EdenParcelManager.PositionLocation, and stamps the shape into the selection map with that id. It
 * then marks parcel content in that channel according to AreaSelectParameters. When sub-vegetation
 * removal or compaction is requested, a parallel job runs over the cells and is completed before
 * the method returns; compaction also triggers a forest update. The returned AreaData holds
 * everything DeleteArea needs to unset the id and rerun the same kind of job with decompaction
 * values.
 */
using BrivaTec.Framework.Core;
using Unity.Jobs;
using UnityEngine;

namespace BrivaTec.MisaRia.Simulator.Eden
{
    public class ForestAreaCreator : IAreaCreator
    {
        /// <summary>
        /// Incremented before each use, so the first area gets 1 and ids only grow for this
        /// instance. The same value serves as the selection-map value and as the marking channel.
        /// </summary>
        private uint _currentId;

        public Unity.Collections.NativeArray<Vector3> SelectedCells;

        /// <summary>
        /// The rotation is in degrees about the Y axis (Quaternion.Euler). Corners are computed
        /// around the origin and then shifted by x and z.
        /// </summary>
        public AreaData CreateRectangleArea(float x, float z, float width, float height, float rotation, AreaSelectParameters areaSelectParameters, bool shouldCompact)
        {
            _currentId++;
            var yRotation = Quaternion.Euler(0, rotation, 0);
            // With width 4, height 2 and rotation 0, the four corners are (2,1), (2,-1), (-2,-1)
            // and (-2,1).
            var point1 = yRotation * new Vector3(width / 2, 0, height / 2);
            var point2 = yRotation * new Vector3(width / 2, 0, -height / 2);
            var point3 = yRotation * new Vector3(-width / 2, 0, -height / 2);
            var point4 = yRotation * new Vector3(-width / 2, 0, height / 2);

            EdenParcelManager.PositionLocation(x + point1.x, z + point1.z, out var point1U, out var point1V);
            EdenParcelManager.PositionLocation(x + point2.x, z + point2.z, out var point2U, out var point2V);
            EdenParcelManager.PositionLocation(x + point3.x, z + point3.z, out var point3U, out var point3V);
            EdenParcelManager.PositionLocation(x + point4.x, z + point4.z, out var point4U, out var point4V);
            // Writes the id into the quad's cells. MarkEntities relies on this, because it selects
            // content by that id, so the two steps must stay in this order.
            EdenInterface.MapPokeQuad(EdenParcelManager.SelectionMap(), _currentId, point1U, point1V, point2U, point2V, point3U, point3V, point4U, point4V);

            MarkEntities(areaSelectParameters, _currentId);

            // Cell counts are the size times two, rounded, so a 3.2 by 1.7 area gives 6 by 3
            // cells.
            var widthInCells = (uint)Mathf.Round(width * 2);
            var heightInCells = (uint)Mathf.Round(height * 2);
            if (areaSelectParameters.SelectSubVegetation || shouldCompact)
            {
                // The job starts from point3, the (-width/2, -height/2) corner, and receives the
                // rotation negated and converted to radians. The height is not passed to the job;
                // it only sets the index count.
                var job = new MapRectangleRegionSelectionJob()
                {
                    RemoveSubVegetation = areaSelectParameters.SelectSubVegetation,
                    StartU = point3U,
                    StartV = point3V,
                    Width = widthInCells,
                    Rotation = -rotation * Mathf.Deg2Rad,
                    CompactValue = shouldCompact ? 1f : -1f,
                    DeCompactValue = shouldCompact ? 0f : -1f
                };
                // One job index per cell, so 6 by 3 cells gives 18 indices in batches of 256.
                // Complete blocks until the job finishes, so the map is updated before the method
                // returns.
                var count = widthInCells * heightInCells;
                var batchCount = 256;
                var handle = new JobHandle();
                handle = job.Schedule((int)count, batchCount, handle);
                handle.Complete();
            }

            // Only compaction triggers UpdateForest(0); removing sub-vegetation alone does not.
            if (shouldCompact)
            {
                DependencyService.GetService<IForestUpdater>().UpdateForest(0);
            }

            // CenterX and CenterY hold point3, the job's start corner, not the rectangle's centre.
            // Rotation is stored already negated and in radians, so DeleteArea can pass it
            // straight to the job.
            return new AreaData
            {
                Id = _currentId,
                CenterX = point3U,
                CenterY = point3V,
                Dimension1 = widthInCells,
                Dimension2 = heightInCells,
                IsRectangle = true,
                DecompactOnDelete = shouldCompact,
                Rotation = -rotation * Mathf.Deg2Rad
            };
        }

        public AreaData CreateCircleArea(float x, float z, float radius, AreaSelectParameters areaSelectParameters, bool shouldCompact)
        {
            _currentId++;
            EdenParcelManager.PositionLocation(x, z, out var centerU, out var centerV);
            // Treats the radius as a position and keeps its u cell index as the radius in cells.
            EdenParcelManager.PositionLocation(radius, radius, out var radiusInCells, out _);
            EdenInterface.MapPokeCircle(EdenParcelManager.SelectionMap(), _currentId, centerU, centerV, radiusInCells);

            MarkEntities(areaSelectParameters, _currentId);

            if (areaSelectParameters.SelectSubVegetation || shouldCompact)
            {
                var job = new MapCircularRegionSelectionJob()
                {
                    RemoveSubVegetation = areaSelectParameters.SelectSubVegetation,
                    CenterX = centerU,
                    CenterY = centerV,
                    Radius = radiusInCells,
                    CompactValue = shouldCompact ? 1f : -1f,
                    DeCompactValue = shouldCompact ? 0f : -1f
                };
                // Always schedules 200 × 200 = 40000 indices, whatever the radius.
                var count = 200 * 200;
                var batchCount = 256;
                var handle = new JobHandle();
                handle = job.Schedule(count, batchCount, handle);
                handle.Complete();
            }

            if (shouldCompact)
            {
                DependencyService.GetService<IForestUpdater>().UpdateForest(0);
            }

            return new AreaData
            {
                Id = _currentId,
                CenterX = centerU,
                CenterY = centerV,
                Dimension1 = radiusInCells,
                IsRectangle = false,
                DecompactOnDelete = shouldCompact
            };
        }

        /// <summary>
        /// Trees get Cut by default. They get Full if stumps are selected, otherwise Log if dead
        /// trees are selected, so stumps take precedence. For example, trees plus dead trees gives
        /// trees Log and ground trunks Full. Shrubs are always Cut, and stumps and ground trunks
        /// get Full.
        /// </summary>
        private void MarkEntities(AreaSelectParameters areaSelectParameters, uint areaId)
        {
            if (areaSelectParameters.SelectTrees)
            {
                var markingType = EdenInterface.MarkTypeCut();
                if(areaSelectParameters.SelectStumps)
                {
                    markingType = EdenInterface.MarkTypeFull();
                }
                else if(areaSelectParameters.SelectDeadTrees)
                {
                    markingType = EdenInterface.MarkTypeLog();
                }
                EdenParcelManager.MarkRegionTrees(areaId, markingType);
            }

            if (areaSelectParameters.SelectShrubs)
            {
                EdenParcelManager.MarkRegionShrubs(areaId, EdenInterface.MarkTypeCut());
            }

            if (areaSelectParameters.SelectStumps)
            {
                EdenParcelManager.MarkRegionStumps(areaId, EdenInterface.MarkTypeFull());
            }

            if (areaSelectParameters.SelectDeadTrees)
            {
                EdenParcelManager.MarkRegionGroundTrunks(areaId, EdenInterface.MarkTypeFull());
            }
        }

        /// <summary>
        /// Removes the id from the selection map, then reruns the matching job shape without
        /// clearing sub-vegetation. With DecompactOnDelete the values are 0 and 0.1; otherwise both
        /// are -1. Unlike creation, no forest update follows.
        /// </summary>
        public void DeleteArea(AreaData areaData)
        {
            EdenInterface.MapUnset(EdenParcelManager.SelectionMap(), areaData.Id);

            JobHandle handle;
            if (areaData.IsRectangle)
            {
                var job = new MapRectangleRegionSelectionJob()
                {
                    RemoveSubVegetation = false,
                    StartU = areaData.CenterX,
                    StartV = areaData.CenterY,
                    Width = areaData.Dimension1,
                    CompactValue = areaData.DecompactOnDelete ? 0f : -1f,
                    DeCompactValue = areaData.DecompactOnDelete ? .1f : -1f,
                    Rotation = areaData.Rotation
                };
                // Reuses the cell counts stored at creation, so the job covers the same number of
                // cells as the original rectangle.
                var count = areaData.Dimension1 * areaData.Dimension2;
                var batchCount = 256;
                handle = new JobHandle();
                handle = job.Schedule((int)count, batchCount, handle);
                handle.Complete();
            }
            else
            {
                var job = new MapCircularRegionSelectionJob()
                {
                    RemoveSubVegetation = false,
                    CenterX = areaData.CenterX,
                    CenterY = areaData.CenterY,
                    Radius = areaData.Dimension1,
                    CompactValue = areaData.DecompactOnDelete ? 0f : -1f,
                    DeCompactValue = areaData.DecompactOnDelete ? .1f : -1f
                };
                var count = 200 * 200;
                var batchCount = 256;
                handle = new JobHandle();
                handle = job.Schedule(count, batchCount, handle);
                handle.Complete();
            }
        }

        public System.Collections.Generic.List<Rect> DefinedAreas { get; } = new System.Collections.Generic.List<Rect>();
        public System.Collections.Generic.List<(Vector2, float)> DefinedCircles { get; } = new System.Collections.Generic.List<(Vector2, float)>();
    }
}
