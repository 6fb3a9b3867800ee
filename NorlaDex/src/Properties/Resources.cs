namespace NorlaDex.Properties
{
    /// <summary>
    /// Names the texts in Resources.resx for a ResourceManager; the resx beside it is embedded
    /// under this class's full name.
    /// </summary>
    internal class Resources
    {
    }
}
