using System.CodeDom.Compiler;
using System.Data.Entity.Migrations.Infrastructure;
using System.Resources;

namespace Priletor.Online.License.Data.Migrations
{
    [GeneratedCode("EntityFramework.Migrations", "6.2.0-61023")]
    public sealed partial class LicenseTypeDescription : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(LicenseTypeDescription));
        
        string IMigrationMetadata.Id
        {
            get { return "201711091241313_LicenseTypeDescription"; }
        }
        
        string IMigrationMetadata.Source
        {
            get { return null; }
        }
        
        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }
    }
}
