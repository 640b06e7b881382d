/*
 * Command codes for Win32 GetWindow, choosing which related window handle it returns.
 */
namespace Prinotix.WinApi.Window
{
    enum GetWindow_Cmd : int
    {
        GW_HWNDFIRST = 0,
        GW_HWNDLAST = 1,
        GW_HWNDNEXT = 2,
        GW_HWNDPREV = 3,
        GW_OWNER = 4,
        GW_CHILD = 5,
        GW_ENABLEDPOPUP = 6
    }

}
