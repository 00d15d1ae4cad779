using System.Collections.Generic;

using System.Data.Common;
using System.Collections;

using Microsoft.Practices.EnterpriseLibrary.Data;

namespace LWPlatform
{
    public class Invoice
    {
        private List<LWAudit> oInvoiceAudit = new List<LWAudit>();
        //Audit object for module: Invoice, it will be used to collect the Old and New value of the changes. 
        private LWAuditFactory oAuditFactory = new LWAuditFactory();

        int m_sInvoiceDescription = int.MaxValue;
        public int InvoiceDescription
        {
            get
            {
                return m_sInvoiceDescription;
            }
            set
            {
                Hashtable htdata = new Hashtable();
                htdata.Add("InvoiceDescription", value);

                //Add the audit property here.
                List<AuditProperty> lstAudits = new List<AuditProperty>();
                // Each changed property is recorded with its name, type and old and new values as
                // strings.
                AuditProperty oAudit = new AuditProperty();
                oAudit.PropertyName = "InvoiceDescription";
                oAudit.DataType = LWAuditFactory.PropertyDataTypeEnum.INT32;
                oAudit.OriginalValue = this.m_sInvoiceDescription.ToString();
                oAudit.NewValue = value.ToString();
                lstAudits.Add(oAudit);

                //Here we are creating Audit collections inside the LWAuditFactory class.
                oAuditFactory.Add(lstAudits, true, "Sample", false, "IDABC", LogonInfo.UserInitials);

                // The field is assigned only after the audit entry has been handed to the factory.
                this.m_sInvoiceDescription = value;
            }
        }
    }
}
