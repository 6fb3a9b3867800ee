using System.Collections.Generic;

namespace NorlaDex.Helpers
{
    /// <summary>
    /// A page shown by ApplicationViewModel; Init is called with the navigation arguments each
    /// time the page becomes current.
    /// </summary>
    public interface IPageViewModel
    {
        string Name { get; }
        void Init(Dictionary<string, object> args);
    }
}
