// Stand-in for SharePoint: running code as the system account. While the code runs, site collections opened
// on this thread act as the system account and DoesUserHavePermissions answers true.
namespace Microsoft.SharePoint
{
    using System;

    /// <summary>Security helpers.</summary>
    public static class SPSecurity
    {
        [ThreadStatic]
        private static int elevation;

        /// <summary>Code to run as the system account.</summary>
        public delegate void CodeToRunElevated();

        /// <summary>Whether code is running elevated on this thread.</summary>
        internal static bool IsElevated
        {
            get { return elevation > 0; }
        }

        /// <summary>Runs the code as the system account.</summary>
        public static void RunWithElevatedPrivileges(CodeToRunElevated secureCode)
        {
            if (secureCode == null)
            {
                throw new ArgumentNullException("secureCode");
            }

            elevation++;
            try
            {
                secureCode();
            }
            finally
            {
                elevation--;
            }
        }
    }
}
