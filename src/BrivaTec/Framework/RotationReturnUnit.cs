/*
 * Units for a returned rotation; the singular names alias the same values.
 */
namespace BrivaTec.Framework
{
    public enum RotationReturnUnit
    {
        Degrees,
        Radians,
        Turns,
        Degree = Degrees,
        Radiant = Radians,
        Turn = Turns
    }
}
