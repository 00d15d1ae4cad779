/*
 * How many results there are: none (0), some (1) or all (2).
 */
namespace Priletor.Online.Common.Enums
{
    public enum CollectionDegreeType
    {
        NoResults = 0,
        SomeResults = 1,
        AllResults = 2
    }
}
