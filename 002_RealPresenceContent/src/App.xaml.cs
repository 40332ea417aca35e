using System.Windows;

namespace RealPresenceContent
{
    /// <summary>
    /// The program's start.
    /// </summary>
    public partial class App : Application
    {
    }
}
