/*
 * Fields of an analysis list entry, numbered implicitly from Acode at 0 to Workunit at 31. Member
 * names keep mixed spellings such as hsec and Current_state, and inserting a member renumbers the
 * ones after it.
 */
namespace Priletor.Online.Common.Enums
{
    public enum AnlListField
    {
        Acode = 0,
        Addcomps,
        Adept,
        Amdl,
        Aname,
        Anlowner,
        Anlreadowner,
        Anlrltowner,
        Aowner,
        Aprice,
        Aref,
        Aunit,
        Choldmins,
        Compfile,
        Current_state,
        Defaultresult,
        hsec,
        Moddate,
        Moduser,
        Noninv,
        Nonrep,
        Noofreplicates,
        Qual_type,
        Repall,
        Replicatemethod,
        Repselection,
        Rholdmins,
        Rlt_type,
        Rlt2_type,
        Siform,
        Sigfigs,
        Workunit
    }
}
