/*
 * Each title is the member name in capitals. ObjId, ObjType, ModDate and ModUser share their
 * titles with LabObjObjectsFields.
 */
using Priletor.Online.Common.Utils;

namespace Priletor.Online.Common.Enums
{
	public enum LabObjSpecInfoFields
	{
		[Title("OBJID")]
		ObjId,
		[Title("OBJTYPE")]
		ObjType,
		[Title("SIFLDNAME")]
		SiFldName,
		[Title("FORMNO")]
		FormNo,
		[Title("SIFORMNAME")]
		SiFormName,
		[Title("FIELDNUM")]
		FieldNum,
		[Title("FLDVALUE")]
		FldValue,
		[Title("FLDPROMPT")]
		FldPrompt,
		[Title("MODDATE")]
		ModDate,
		[Title("MODUSER")]
		ModUser
	}
}
