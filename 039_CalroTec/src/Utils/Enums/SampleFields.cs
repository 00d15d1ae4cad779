/*
 * Names sample record fields, numbered implicitly from zero in declaration order (ModDate is 0,
 * LocCode is 31), so inserting or reordering members shifts every later value.
 */
namespace CalroTec.Utils.Enums
{
    enum SampleFields
    {
        ModDate,
        ModUser,
        ColOkTime,
        OkToCollect,
        ShipTime,
        SignDate,
        SignReason,
        SignUser,
        SubDate,
        SampCol,
        ProductOkTime,
        LabReleaseTime,
        CreateDate,
        CompleteDate,
        ColDate,
        ValDate,
        ValUser,
        SStatus,
        PSStatus,
        DueDate,
        RDueDate,
        IsReviewed,
        InvDate,
        InvName,
        HSec,
        RepDate,
        RepName,
        CurrentState,
        LogBatch,
        PONumber,
        Project,
        LocCode
    }
}
