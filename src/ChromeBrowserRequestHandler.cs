using CefSharp;

namespace PhotoCollage
{
    /// <summary>
    /// The browser's request handler; it leaves every request to the default handling.
    /// </summary>
    public class ChromeBrowserRequestHandler : IRequestHandler
    {
    }
}
