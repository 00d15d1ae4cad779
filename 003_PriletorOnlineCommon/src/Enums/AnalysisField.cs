/*
 * Identifies analysis fields by implicit sequential numbers: Acode is 0, Sampno is 33 and
 * EditLevels is 37. Inserting a member renumbers every member after it. These numbers differ from
 * AnalysisEditableField, where Comment is 0 rather than 17.
 */
namespace Priletor.Online.Common.Enums
{
    public enum AnalysisField
    {
        Acode = 0,
        Adept,
        Aduedate,
        Amoddate,
        Amoduser,
        Analyst,
        Anllimit,
        Anum,
        Aowner,
        Apriceset,
        Areadowner,
        AssignAnl,
        AssignInst,
        Astatus,
        Avaldate,
        Avaluser,
        Cacode,
        Comment,
        EndDate,
        Hsec,
        Instrument,
        Noofreplicates,
        Price,
        Prepdate,
        Qbatched,
        QualType,
        Raduedate,
        Replicatemethod,
        Repselection,
        ResultMethod,
        Rlt2Type,
        Rltsource,
        RltType,
        Sampno,
        Sgacode,
        Siform,
        StartDate,
        EditLevels
    }
}
