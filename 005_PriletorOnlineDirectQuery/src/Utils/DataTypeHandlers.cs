/*
 * Dapper type handlers for DateTime and nullable DateTime that hold UTC in the application and a
 * per-database shifted time in storage. The database name comes from the "database" claim of the
 * current thread principal and is looked up in the time-zone store, whose value is an offset in
 * minutes. An unknown database throws. On write, UTC values get the offset added and other kinds
 * are stored unchanged. On read, Unspecified values get it subtracted and are marked UTC. Both
 * handlers take effect only once RegisterHandler has been called.
 */
using System;
using System.Data;
using Dapper;
using Priletor.Online.Common;
using Priletor.Online.Common.DBConnection;
using Priletor.Online.Common.Exceptions;
using System.Linq;
using System.Security.Claims;
using System.Threading;


namespace Priletor.Online.DirectQuery.Utils
{
    public class DateTimeHandler : SqlMapper.TypeHandler<DateTime>
    {
        public static void RegisterHandler()
        {
            SqlMapper.AddTypeHandler(new DateTimeHandler());
        }

        public override void SetValue(IDbDataParameter parameter, DateTime value)
        {   
            // The principal must be a ClaimsPrincipal, or the cast throws InvalidCastException. A
            // null principal makes Claims throw NullReferenceException.
            var database = ((ClaimsPrincipal)Thread.CurrentPrincipal).Claims.FirstOrDefault(x => x.Type == "database")?.Value ?? string.Empty;
            if (!TimeZoneInfoStore.Instance.Databases.ContainsKey(database))
                throw new BaseLabworkException("Timezones failed. Database not found.");

            // Example: with an offset of 120, 10:00 UTC is stored as 12:00. Local and Unspecified
            // values are stored as given.
            if (value.Kind == DateTimeKind.Utc)
            {
                // If adding the offset leaves the DateTime range, AddMinutes throws and the
                // unshifted value is stored instead.
                try { parameter.Value = value.AddMinutes(TimeZoneInfoStore.Instance.Databases[database]); }
                catch {  parameter.Value = value; }
            }
            else
                parameter.Value = value;
        }

        public override DateTime Parse(object value)
        {
            var database = ((ClaimsPrincipal)Thread.CurrentPrincipal).Claims.FirstOrDefault(x => x.Type == "database")?.Value ?? string.Empty;
            if (!TimeZoneInfoStore.Instance.Databases.ContainsKey(database))
                throw new BaseLabworkException("Timezones failed. Database not found.");

            var modified = (DateTime)value;

            // This is the inverse of SetValue: with an offset of 120, a stored 12:00 becomes 10:00
            // UTC. If subtracting overflows, the value is only marked UTC.
            if (modified.Kind == DateTimeKind.Unspecified)
            {
                try { modified = DateTime.SpecifyKind(modified.AddMinutes(-1 * TimeZoneInfoStore.Instance.Databases[database]), DateTimeKind.Utc); }
                catch { modified = DateTime.SpecifyKind(modified, DateTimeKind.Utc); }
            }
            else
                modified = modified.ToUniversalTime();

            return modified;
        }
    }

    public class NullableDateTimeHandler : SqlMapper.TypeHandler<DateTime?>
    {
        public static void RegisterHandler()
        {
            SqlMapper.AddTypeHandler(new NullableDateTimeHandler());
        }

        public override void SetValue(IDbDataParameter parameter, DateTime? value)
        {
            // A null value skips the claim lookup entirely, so writing null needs no known
            // database.
            if (value != null)
            {
                if (value.Value.Kind == DateTimeKind.Utc)
                {
                    var database = ((ClaimsPrincipal)Thread.CurrentPrincipal).Claims.FirstOrDefault(x => x.Type == "database")?.Value ?? string.Empty;
                    if (!TimeZoneInfoStore.Instance.Databases.ContainsKey(database))
                        throw new BaseLabworkException("Timezones failed. Database not found.");

                    try { value = value.Value.AddMinutes(TimeZoneInfoStore.Instance.Databases[database]); }
                    catch { value = value.Value; }
                }
            }
            if (value.HasValue)
            {
                // DbType is set explicitly only for non-null values, and null is sent as DBNull.
                parameter.DbType = DbType.DateTime;
                parameter.Value = value.Value;
            }
            else
                parameter.Value = DBNull.Value;
        }

        public override DateTime? Parse(object value)
        {
            // Unlike the non-nullable handler, null returns before any claim or database check.
            if (value == null)
                return null;

            var database = ((ClaimsPrincipal)Thread.CurrentPrincipal).Claims.FirstOrDefault(x => x.Type == "database")?.Value ?? string.Empty;
            if (!TimeZoneInfoStore.Instance.Databases.ContainsKey(database))
                throw new BaseLabworkException("Timezones failed. Database not found.");

            var modified = (DateTime)value;

            if (modified.Kind == DateTimeKind.Unspecified)
            {
                try { modified = DateTime.SpecifyKind(modified.AddMinutes(-1 * TimeZoneInfoStore.Instance.Databases[database]), DateTimeKind.Utc); }
                catch { modified = DateTime.SpecifyKind(modified, DateTimeKind.Utc); }
            }
            else
                modified = modified.ToUniversalTime();

            return modified;
        }
    }
}
