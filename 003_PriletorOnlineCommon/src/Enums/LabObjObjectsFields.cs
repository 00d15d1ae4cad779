/*
 * Lists the fields of lab objects. Each member's title is its own name in capitals, and the values
 * run from 0 in the order written.
 */
using Priletor.Online.Common.Utils;

namespace Priletor.Online.Common.Enums
{
	public enum LabObjObjectsFields
	{
		[Title("OBJID")]
		ObjId,
		[Title("OBJTYPE")]
		ObjType,
		[Title("OBJNUMB")]
		ObjNumb,
		[Title("OBJDESCR")]
		ObjDescr,
		[Title("OBJSPEC")]
		ObjSpec,
		[Title("MODDATE")]
		ModDate,
		[Title("MODUSER")]
		ModUser,
		[Title("OBJDATA")]
		ObjData,
		[Title("HSEC")]
		Hsec,
		[Title("DATASCALED")]
		DataScaled
	}
}
