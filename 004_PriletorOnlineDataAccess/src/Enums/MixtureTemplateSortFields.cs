/*
 * One mixture-template sort choice, Name, value 0, with a matching Title.
 */
using Priletor.Online.Common.Utils;

namespace Priletor.Online.DataAccess.Enums
{
    public enum MixtureTemplateSortFields
    {
        [Title("Name")]
        Name = 0,
    }
}
