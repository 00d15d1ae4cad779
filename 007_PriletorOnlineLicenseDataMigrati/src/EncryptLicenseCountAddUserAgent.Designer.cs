using System.CodeDom.Compiler;
using System.Data.Entity.Migrations.Infrastructure;
using System.Resources;

namespace Priletor.Online.License.Data.Migrations
{
    [GeneratedCode("EntityFramework.Migrations", "6.2.0-61023")]
    public sealed partial class EncryptLicenseCountAddUserAgent : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(EncryptLicenseCountAddUserAgent));
        
        string IMigrationMetadata.Id
        {
            get { return "201711101200549_EncryptLicenseCountAddUserAgent"; }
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
