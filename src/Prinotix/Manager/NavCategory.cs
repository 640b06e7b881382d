// Where an item was found in the navigation: a local folder, the recent files, an external device.

namespace Prinotix.Manager
{
    public enum NavCategory
    {
        Local = 0,
        RecentFiles = 1,
        ExternalDevices = 2,
    }
}
