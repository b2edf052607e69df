using System.Reflection;
using RENVATIX.Remote;

[assembly: AssemblyTitle(DatabaseVersion.ServiceName)]
[assembly: AssemblyCompany(DatabaseVersion.Company)]
[assembly: AssemblyProduct(DatabaseVersion.Product)]
[assembly: AssemblyCopyright(DatabaseVersion.Copyright)]
[assembly: AssemblyTrademark(DatabaseVersion.Trademark)]
[assembly: AssemblyVersion(DatabaseVersion.AssemblyVersion)]
