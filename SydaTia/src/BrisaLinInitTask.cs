using System.IO;
using System.Reflection;
using System.Windows;
using SydaTia.Service;

namespace SydaTia
{
    /// <summary>
    /// Where the program is installed, and how it ends. Holds nothing of WPF in its statics, so
    /// the services can use AppPath without a running application.
    /// </summary>
    public static class BrisaLinInitTask
    {
        private static readonly string appPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

        /// <summary>
        /// The folder of the program's executable.
        /// </summary>
        public static string AppPath
        {
            get { return appPath; }
        }

        /// <summary>
        /// Releases the meeting engine and ends the program.
        /// </summary>
        public static void ExitApplication()
        {
            Meeting.SharedInstance.ReleaseSDK();
            Application.Current.Shutdown();
        }
    }
}
