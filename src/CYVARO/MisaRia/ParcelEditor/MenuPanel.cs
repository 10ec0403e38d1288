/*
 * Menu panel and sub-type enums; PARCEL to HELP are 0 to 4, and ACTION is set to 10.
 */
namespace CYVARO.MisaRia.ParcelEditor
{
    public enum MenuPanel
    {
        PARCEL,
        INFOS,
        CHARTS,
        FILTERS,
        HELP,
        ACTION = 10,
    }

    public enum InfoSubType
    {
        PARCEL
    }

    public enum ActionSubType
    {
        SINGULAR
    }
}
