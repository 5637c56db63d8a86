/*
 * Declares three enum values; Data, being zero, is the default.
 */
namespace CalraVia.Foundation
{
    public enum EBarChartDataModel
    {
        Data,
        Chart,
        Memo
    }
}
