/*
 * Reads the current user's qualified name and the directory and version of the running assembly.
 */
namespace ValraRen.Obvobex.ScheduleMonitor
{
    using System;
    using System.Reflection;
    using System.IO;

    public static class EnvironmentUtils
    {
        public static String CurrentQualifiedUser
        {
            get
            {
                if (Environment.UserDomainName != null)
                    return Environment.UserDomainName + "\\" + Environment.UserName;
                return Environment.UserName;
            }
        }

        public static String RunningAssemblyDirectory
        {
            // Directory of the assembly holding this class, taken from its file location.
            get { return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location); }
        }

        public static Version RunningAssemblyVersion
        {
            get { return Assembly.GetExecutingAssembly().GetName().Version; }
        }
    }
}
