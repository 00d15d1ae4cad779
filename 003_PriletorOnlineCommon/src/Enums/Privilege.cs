/*
 * Privilege codes run 0 to 13 in the order written. The explicit 5 on ASSIGN_DUEDATE equals its
 * position.
 */
namespace Priletor.Online.Common.Enums
{
	public enum Privilege
	{
		POST_REPL_VIOL,
		NULL_REPL_VALUE,
		METHODREFEDIT,
		ASSIGN_INST,
		ASSIGN_ANALYST,
		ASSIGN_DUEDATE = 5,
		PSREORDER,
		PSPRELABDELETE,
		SAMPDELETE,
		PSLABRECEIPT,
		SAMPLOGIN,
		PSPRELABMODIFY,
		ANALVALIDATE,
		SAMPVALIDATE
	}
}
