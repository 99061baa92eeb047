namespace RalsaTo.Classes
{
    /// <summary>
    /// The state of one component, as the registry scan in MainWindow finds it.
    /// </summary>
    public enum _Software_Status
    {
        not_installed,
        installed,
        installed_different_version,
        install_not_allowed
    }
}
