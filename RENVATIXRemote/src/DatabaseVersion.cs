/*
 * Collects the service name, the version strings and the product metadata as compile-time
 * constants in one static class.
 */
using System.Reflection;
using System.Runtime.CompilerServices;

namespace RENVATIX.Remote
{
  public static class DatabaseVersion
  {
    public const string ServiceName = "Mobile Obdario Database";
    /// <summary>
    /// Const fields may refer to a constant declared below them, so this becomes "6.2.*". In an
    /// assembly version the trailing wildcard lets the build number be generated.
    /// </summary>
    public const string AssemblyVersion = FullVersion + ".*";
    public const string FullVersion = "6.2";    
    /// <summary>
    /// Product is built from this form of the version, not from FullVersion.
    /// </summary>
    public const string FormattedVersion = "VI.2";
    // Short assembly description
    public const string Description = "Mobile Obdario Database Configurator";
    // Company.
    public const string Company = "Example Software GmbH";
    // Product name.
    public const string Product = "Mobile Obdario Database " + FormattedVersion;
    public const string Copyright = "Copyright © Example Software GmbH 2006-2024";
    public const string Trademark = "Mobile Obdario";
  }
}
