/*
 * Gives the current user as MachineName\UserName.
 */
using System;

namespace BRIGHT.UpdateChecker.Utility
{
    public static class SystemUtility
    {
        public static string CurrentUser => $"{Environment.MachineName}\\{Environment.UserName}";
    }
}
