namespace BrivaTec.Framework
{
    public enum Axe
    {
        None,
        X,
        Y,
        Z,
        W,
        XNegative,
        YNegative,
        ZNegative,
        Right = X,
        Up = Y,
        Forward = Z,
        RightNegative = XNegative,
        UpNegative = YNegative,
        ForwardNegative = ZNegative,
        /// <summary>
        /// The optional axes share their values with the negative axes, so each compares equal to
        /// its negative axis.
        /// </summary>
        OptionalAxe1 = XNegative,
        OptionalAxe2 = YNegative,
        OptionalAxe3 = ZNegative
    }
}
