/*
 * Declares two interaction modes, SINGLE and MULTIPLE, with values 0 and 1.
 */
namespace CYVARO.MisaRia.ParcelEditor
{
    public enum INTERACTION_MODE
    {
        SINGLE,
        MULTIPLE
    }
}
