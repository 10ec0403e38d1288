namespace BrivaTec.MisaRia.Simulator.Equipments
{
    public enum InternalEquipmentType
    {
        None = -1,
        PicnicTable,
        Watchtower,
        Fence
    }

    /// <summary>
    /// Encode a rectangle or circle.
    /// </summary>
    public enum AreaType
    {
        None = -1,
        Rectangle,
        Circle
    }
}
