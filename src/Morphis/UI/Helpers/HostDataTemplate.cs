namespace RalveZo.Morphis.UI.Helpers
{
    /// <summary>
    /// The data template a dialog host (Settings, EditModule) or the bottom drawer
    /// (SelectedPathProperties, NewPath) shows.
    /// </summary>
    public enum HostDataTemplate
    {
        Settings,
        EditModule,
        SelectedPathProperties,
        NewPath
    }
}
