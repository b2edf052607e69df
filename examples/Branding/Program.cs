using System;
using RENVATIX;

namespace Examples
{
    /// <summary>
    /// Branding.exe key... version...: the application folder and the common application folder
    /// of each program key, and the full display version of each version (such as 24.1.2.1107).
    /// </summary>
    static class Program
    {
        static void Main(string[] args)
        {
            foreach (string arg in args)
            {
                Version version;
                if (Version.TryParse(arg, out version))
                {
                    Console.WriteLine(arg + ": " + GlobalVersion.FormatFullDisplayVersion(version, GlobalVersion.Suffix));
                    continue;
                }
                try
                {
                    Console.WriteLine(arg + ": " + Branding.GetApplicationFolder(arg));
                    Console.WriteLine(arg + " (common): " + Branding.GetCommonApplicationFolder(arg));
                }
                catch (Exception ex)
                {
                    Console.WriteLine(arg + ": " + ex.GetType().Name + ": " + ex.Message);
                }
            }
        }
    }
}
