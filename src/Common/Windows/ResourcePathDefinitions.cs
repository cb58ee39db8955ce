/*
 * Returns the assembly that contains this code, looked up on each access.
 */
using System.Runtime.InteropServices;
using System.Reflection;

namespace PellaLor.Common.Windows
{
    [ComVisibleAttribute(false)]
    public static class ResourcePathDefinitions
    {
        public static Assembly ResourceAssembly => Assembly.GetExecutingAssembly();
    }
}
