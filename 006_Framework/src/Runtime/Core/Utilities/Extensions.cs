namespace BrivaTec.Framework
{
    public enum RotationReturnUnit
    {
        Degrees,
        Radians,
        Turns
    }

    public enum Axe
    {
        None,
        X,
        Y,
        Z,
        W,
        XNegative,
        YNegative,
        ZNegative
    }
}
