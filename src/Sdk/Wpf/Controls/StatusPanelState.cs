/*
 * The three states a status panel shows: unchecked, passed or failed.
 */
namespace Plugin.Sdk.Wpf.Controls
{
    public enum StatusPanelState
    {
        NotVerified,
        Ok,
        Fail
    }
}
