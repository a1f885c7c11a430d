using System.Reflection;
using System.IO;

namespace CallaDex
{
    public static class CommonDataAccesser
    {
        public static Stream OpenFile(string parFileName)
        {
            // GetTypeInfo is used because Profile 44 lacks Type.Assembly.
            var Assembly = typeof(CommonDataAccesser).GetTypeInfo().Assembly;
            // Resource names are prefixed "CallaDex."; returns null when no resource matches the
            // name.
            return Assembly.GetManifestResourceStream("CallaDex." + parFileName);
        }
    }
}
