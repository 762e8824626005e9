namespace LdAddon
{
    /// <summary>
    /// Add-on session of the caller; the reports only pass it along.
    /// </summary>
    public class ldclasslibrary
    {
    }
}
