/*
 * The kinds of alarm region; Rectangle is the only one.
 */
namespace IAlarm.RegionFunction
{
    public enum RegionType
    {
        Rectangle
    }
}
