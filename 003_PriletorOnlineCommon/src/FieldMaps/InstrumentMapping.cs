using System.Collections.Generic;

namespace Priletor.Online.Common.FieldMaps
{
    /// <summary>
    /// Static table that gives each instrument field its web, mobile, query-alias and column names.
    /// It is used as the map argument of FieldMapping to translate between any two of these naming
    /// schemes.
    /// </summary>
    public static class InstrumentMapping
    {
        /// <summary>
        /// The FieldMapRecord constructors run during static field initialization, so an empty
        /// required name here would throw the first time the class is accessed. Hsec is the one
        /// entry whose column name "hSec" is not upper case, so it differs from its mobile name
        /// "HSEC".
        /// </summary>
        public static IDictionary<Enums.InstrumentFields, FieldMapRecord> Map = new Dictionary<Enums.InstrumentFields, FieldMapRecord>()
        {
            { Enums.InstrumentFields.Code, new FieldMapRecord("code", "INSTCODE", "Code", "INSTCODE")},
            { Enums.InstrumentFields.Name, new FieldMapRecord("name", "INSTNAME", "Name", "INSTNAME")},
            { Enums.InstrumentFields.Status, new FieldMapRecord("status", "INSTSTATUS", "Status", "INSTSTATUS")},
            { Enums.InstrumentFields.Manufactor, new FieldMapRecord("manufactor", "MANUFACTOR", "Manufactor", "MANUFACTOR")},
            { Enums.InstrumentFields.Installed, new FieldMapRecord("installed", "INSTALLED", "Installed", "INSTALLED")},
            { Enums.InstrumentFields.SerialNumber, new FieldMapRecord("serialNumber", "SERIAL_NO", "SerialNumber", "SERIAL_NO")},
            { Enums.InstrumentFields.Hsec, new FieldMapRecord("hSec", "HSEC", "Hsec", "hSec")},
            { Enums.InstrumentFields.Location, new FieldMapRecord("location", "INSTLOCATION", "Location", "INSTLOCATION")},
            { Enums.InstrumentFields.Program, new FieldMapRecord("program", "INST_PROGRAM", "Program", "INST_PROGRAM")},
            { Enums.InstrumentFields.Type, new FieldMapRecord("type", "INSTTYPE", "Type", "INSTTYPE")},
            { Enums.InstrumentFields.SoftwareVersion, new FieldMapRecord("softwareVersion", "SOFTWARE_VERSION", "SoftwareVersion", "SOFTWARE_VERSION")},
            { Enums.InstrumentFields.UseSchumaker, new FieldMapRecord("useSchumaker", "USE_SCHUMAKER", "UseSchumaker", "USE_SCHUMAKER")}
        };
    }
}
