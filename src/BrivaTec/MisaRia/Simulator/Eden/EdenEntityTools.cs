/*
 * Finds native entity handles in a group by their integer grid location (u, v). The tree and shrub
 * overloads either take u and v directly or derive them from a world position through
 * EdenParcelManager.PositionLocation. They then run the shared linear search over the tree group
 * or the shrub group.
 */
using System;
using BrivaTec.MisaRia.Simulator.Eden;
using UnityEngine;

namespace BrivaTec.MisaRia.Simulator.Eden
{
    public class EdenEntityTools
    {
        /// <summary>
        /// Scans every element in order and returns the first one whose location at index 0 equals
        /// u and at index 1 equals v. An empty group or no match yields IntPtr.Zero, so callers
        /// must check for it.
        /// </summary>
        public static IntPtr getEntity(IntPtr grp, uint u, uint v)
        {
            var groupSize = EdenInterface.GroupSize(grp);
            for (var i = 0; i < groupSize; i++)
            {
                var locationU = EdenInterface.EntityLocation(EdenInterface.GroupElement(grp, i), 0);
                var locationV = EdenInterface.EntityLocation(EdenInterface.GroupElement(grp, i), 1);

                if (locationU != u || locationV != v) continue;
                return EdenInterface.GroupElement(grp, i);
            }

            return IntPtr.Zero;
        }


        public static IntPtr getEdenTree(Vector3 pos)
        {
            // Only x and z reach the location lookup, so the height of pos never affects which
            // entity is found.
            EdenParcelManager.PositionLocation(pos.x, pos.z, out var u, out var v);
            return getEntity(EdenParcelManager.TreeGroup(), u, v);
        }

        public static IntPtr getEdenTree(uint u, uint v)
        {
            return getEntity(EdenParcelManager.TreeGroup(), u, v);
        }

        public static IntPtr getEdenShrub(Vector3 pos)
        {
            EdenParcelManager.PositionLocation(pos.x, pos.z, out var u, out var v);
            return getEntity(EdenParcelManager.ShrubGroup(), u, v);
        }

        public static IntPtr getEdenShrub(uint u, uint v)
        {
            return getEntity(EdenParcelManager.ShrubGroup(), u, v);
        }
    }
    
}
