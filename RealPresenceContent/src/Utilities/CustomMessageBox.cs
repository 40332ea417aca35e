using System.Windows;

namespace RealPresenceContent.Utilities
{
    /// <summary>
    /// A message box titled with the program's name.
    /// </summary>
    public static class CustomMessageBox
    {
        public static MessageBoxResult Show(string message, MessageBoxButton button)
        {
            return MessageBox.Show(message, "LorleNix", button);
        }
    }
}
