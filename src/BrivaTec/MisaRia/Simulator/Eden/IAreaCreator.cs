/*
 * Contract for creating rectangle and circle areas from x and z coordinates, exposing the shapes
 * defined so far, and deleting an area through the AreaData that creation returned.
 */
using System.Collections.Generic;
using UnityEngine;

namespace BrivaTec.MisaRia.Simulator.Eden
{
    public interface IAreaCreator
    {
        List<Rect> DefinedAreas { get; }
        List<(Vector2 Position, float Radius)> DefinedCircles { get; }

        AreaData CreateRectangleArea(float x, float z, float width, float height, float rotation, AreaSelectParameters areaSelectParameters, bool shouldCompact);
        AreaData CreateCircleArea(float x, float z, float radius, AreaSelectParameters areaSelectParameters, bool shouldCompact);
        void DeleteArea(AreaData areaData);
    }
}
