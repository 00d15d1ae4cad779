/*
 * Location field names with fixed numbers that are neither sorted nor contiguous. Moving a member
 * changes no value, but a new member without a number takes the previous member's value plus one
 * and can clash.
 */
namespace Priletor.Online.Common.Enums
{
	public enum LocationFields
	{
		/// <summary>
		/// As the first member with no initializer, Address is 0.
		/// </summary>
		Address,
		Billrate = 2,
		CHoldMins = 3,
		Code = 28,
		Comtmask = 7,
		CurrentState = 8,
		DCopy = 9,
		Description = 29,
		DoInv = 10,
		DoSpec = 11,
		DoVal = 12,
		DueOpt = 13,
		Hsec = 17,
		Invadd1 = 18,
		Invadd2 = 19,
		Invadd3 = 20,
		Invadd4 = 21,
		Invadd5 = 22,
		Invname = 24,
		Latitude = 26,
		Longitude = 32,
		Lreadowner = 60,
		Lsampowner = 38,
		Moddate = 36,
		Moduser = 37,
		Owner = 39,
		PriceList = 41,
		Project = 42,
		Repadd1 = 44,
		Repadd2 = 45,
		Repadd3 = 46,
		Repadd4 = 47,
		Repadd5 = 48,
		Repcopies = 49,
		Repname = 51,
		RHoldMins = 53,
		UserProg = 54

	}
}
