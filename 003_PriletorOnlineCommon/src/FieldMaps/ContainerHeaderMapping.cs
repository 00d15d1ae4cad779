/*
 * Maps each container-header field enum value to a FieldMapRecord of four strings: a "container_"
 * name, the upper-case column, a camelCase name, and the column again. The table is built once, at
 * first use of the class, and is read by key.
 */
using System.Collections.Generic;
using Priletor.Online.Common.Enums;

namespace Priletor.Online.Common.FieldMaps
{
    /// <summary>
    /// Holds only the static Map table.
    /// </summary>
    public static class ContainerHeaderMapping
    {
        /// <summary>
        /// ObjId breaks the naming pattern: its first argument is "container_sampno" rather than a
        /// "container_" form of OBJID. ContDesc takes "description" rather than a "cont" name as
        /// its third argument, and ContMfgSeqnum takes "contMfgSeqNum" with a capital N. The column
        /// MODDATE also appears in AnlListMapping, so a column name alone does not say which table
        /// it belongs to. A duplicate key in this initializer fails class initialization, and a
        /// missing key throws KeyNotFoundException through the indexer.
        /// </summary>
        public static readonly Dictionary<ContainerHeadField, FieldMapRecord> Map = new  Dictionary<ContainerHeadField, FieldMapRecord>
        {
            {
                ContainerHeadField.ObjId,
                new FieldMapRecord(
                    "container_sampno",
                    "OBJID",
                    "objId",
                    "OBJID")
            },
            {
                ContainerHeadField.ContNo,
                new FieldMapRecord(
                    "container_no",
                    "CONT_NO",
                    "contNo",
                    "CONT_NO")
            },
            {
                ContainerHeadField.ContCode,
                new FieldMapRecord(
                    "container_code",
                    "CONT_CODE",
                    "contCode",
                    "CONT_CODE")
            },
            {
                ContainerHeadField.ContDesc,
                new FieldMapRecord(
                    "container_description",
                    "CONT_DESC",
                    "description",
                    "CONT_DESC")
            },
            {
                ContainerHeadField.ContId,
                new FieldMapRecord(
                    "container_id",
                    "CONT_ID",
                    "contId",
                    "CONT_ID")
            },
            {
                ContainerHeadField.ContKit,
                new FieldMapRecord(
                    "container_kit",
                    "CONT_KIT",
                    "contKit",
                    "CONT_KIT")
            },
            {
                ContainerHeadField.ContVolume,
                new FieldMapRecord(
                    "container_volume",
                    "CONT_VOLUME",
                    "contVolume",
                    "CONT_VOLUME")
            },
            {
                ContainerHeadField.ContLocation,
                new FieldMapRecord(
                    "container_location",
                    "CONT_LOCATION",
                    "contLocation",
                    "CONT_LOCATION")
            },
            {
                ContainerHeadField.ContDisposal,
                new FieldMapRecord(
                    "container_disposal",
                    "CONT_DISPOSAL",
                    "contDisposal",
                    "CONT_DISPOSAL")
            },
            {
                ContainerHeadField.ContDisposalDate,
                new FieldMapRecord(
                    "container_disposal_date",
                    "CONT_DISPOSAL_DATE",
                    "contDisposalDate",
                    "CONT_DISPOSAL_DATE")
            },
            {
                ContainerHeadField.ContDisposed,
                new FieldMapRecord(
                    "container_disposed",
                    "CONT_DISPOSED",
                    "contDisposed",
                    "CONT_DISPOSED")
            },
            {
                ContainerHeadField.ContLocked,
                new FieldMapRecord(
                    "container_locked",
                    "CONT_LOCKED",
                    "contLocked",
                    "CONT_LOCKED")
            },
            {
                ContainerHeadField.ContLotNum,
                new FieldMapRecord(
                    "container_lot_num",
                    "CONT_LOT_NUM",
                    "contLotNum",
                    "CONT_LOT_NUM")
            },
            {
                ContainerHeadField.ContMfgSeqnum,
                new FieldMapRecord(
                    "container_mfg_seqnum",
                    "CONT_MFG_SEQNUM",
                    "contMfgSeqNum",
                    "CONT_MFG_SEQNUM")
            },
            {
                ContainerHeadField.ContPreserve,
                new FieldMapRecord(
                    "container_preserve",
                    "CONT_PRESERVE",
                    "contPreserve",
                    "CONT_PRESERVE")
            },
            {
                ContainerHeadField.ContLockedUser,
                new FieldMapRecord(
                    "container_locked_user",
                    "CONT_LOCKED_USER",
                    "contLockedUser",
                    "CONT_LOCKED_USER")
            },
            {
                ContainerHeadField.Moddate,
                new FieldMapRecord(
                    "container_moddate",
                    "MODDATE",
                    "contModDate",
                    "MODDATE")
            }
        };
    }
}
