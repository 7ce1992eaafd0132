/*
 * Four states; Stopped is listed first, so it is the default value of the enum.
 */
namespace Plugin.App.Enums;

public enum PointStatus
{
    Stopped,
    Boosted,
    Normal,
    Unconfigured,
}
