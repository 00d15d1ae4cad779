using System;
using Microsoft.Practices.EnterpriseLibrary.Data;
using System.Data;
using System.Data.Common;
using System.Windows.Forms;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Reflection;


namespace LWPlatform
{
   /// <summary>
   /// Each rule answers "true" only when the database positively shows the exemption; any exception
   /// is logged and returns false.
   /// </summary>
   public class SampleRules
   {
      #region SampHasNoPendingTest
      /// <summary>
      /// Rule:     Check whether a sample have any unfinished tests pending for testing
      /// Args:     SampleNo
      /// Return:  TRUE - Sample has NO pending tests
      /// </summary>
      public bool SampHasNoPendingTest(string SampleNo)
      {
         string strSQL;
         int I = 0;

         DataSet ds = new DataSet();

         try
         {
            Database db = LogonInfo.CreateDatabase();
            // BuildParameterName adds the prefix the shared database's provider expects, so the
            // same text works whichever provider LogonInfo returns.
            strSQL = "Select SampNo, AStatus from Analysis Where SampNo = " + db.BuildParameterName("SampNo");
            using (DbCommand cmd = db.GetSqlStringCommand(strSQL))
            {
               // A null SampleNo is sent as an empty string, so the parameter always carries a
               // value.
               db.AddInParameter(cmd, "SampNo", DbType.String, SampleNo ?? string.Empty);
               using (ds = db.ExecuteDataSet(cmd))
               {
                  // With no Analysis rows for the sample, the loop never runs and the method
                  // returns true.
                  for (I = 0; I < ds.Tables[0].Rows.Count; I++)
                  {
                     // An AStatus of zero or below counts as unfinished. For example, statuses 2,
                     // 1, 0 return false on the third row. A NULL AStatus makes Convert.ToInt32
                     // throw, which ends in the catch and returns false.
                     if (Convert.ToInt32(ds.Tables[0].Rows[I]["AStatus"]) <= 0)
                     {
                        // The first unfinished test decides the answer, so the rest of the rows
                        // are not read.
                        return false; //Not all tests are finished
                     }
                  }
               }
            }
            return true; // Yes sample has no pending tests
         }
         catch (Exception exError)
         {
            // Logging here goes through the shared error handler, and the caller sees false, the
            // same as "tests pending".
            LWErrorHandler.LogErrorToDB(exError, Error.SECURITY_LEVEL.SECURITY_HIGH.ToString(), Error.LOG_TYPE.CONFIG_INFO_POINT.ToString());
            return false;
         }
      }

      /// <summary>
      /// Rule:     Check whether a sample have any unfinished tests pending for testing
      /// Args:     Sampleno 
      /// Args:     ConnectionString
      /// Return:   TRUE - Sample has NO pending tests
      /// </summary>
      public bool SampHasNoPendingTest(string SampleNo, string ConnectionString)
      {
         int I = 0;

         DataSet ds = new DataSet();
         OleDbConnection objDBConnection = null;

         try
         {
            //Buillding the SQL
            string strSQL = "Select SampNo, AStatus from Analysis Where SampNo = ?";

            // This overload opens its own connection from the given string. The finally block
            // closes it on every path, including the early returns inside the loop.
            objDBConnection = new OleDbConnection(ConnectionString);
            objDBConnection.Open();

            //Fill DataSet
            OleDbDataAdapter objAdapter = new OleDbDataAdapter(strSQL, objDBConnection);   // create data adapter
            // OleDb binds parameters by position to the "?" markers, not by name. Any new marker
            // must have its parameter added in the same order.
            objAdapter.SelectCommand.Parameters.AddWithValue("SampNo", SampleNo ?? string.Empty);
            objAdapter.Fill(ds);

            // Same rule as the shared-connection overload: no rows gives true, and any AStatus of
            // zero or below gives false.
            for (I = 0; I < ds.Tables[0].Rows.Count; I++)
            {
               if (Convert.ToInt32(ds.Tables[0].Rows[I]["AStatus"]) <= 0)
               {
                  return false; //Not all tests are finished
               }
            }

            return true; // Yes sample has no pending tests
         }
         catch (Exception exError)
         {
            // The message, the method name and the connection string are logged, so the failing
            // rule and its data source can be told apart.
            LWErrorHandler.LogErrorToDB(exError.Message.ToString()
                                       , Error.SECURITY_LEVEL.SECURITY_HIGH.ToString()
                                       , Error.LOG_TYPE.CONFIG_INFO_POINT.ToString()
                                       , System.Windows.Forms.Application.ProductName
                                       , System.Reflection.Assembly.GetExecutingAssembly().FullName
                                       , System.Reflection.Assembly.GetExecutingAssembly().FullName
                                       , this.ToString()
                                       , "SampHasNoPendingTest"
                                       , ConnectionString);
            return false;
         }
         finally
         {
            if (objDBConnection != null)
            {
               objDBConnection.Close();
            }
         }
      }
      #endregion

      #region SampAutoValidated
      public bool SampAutoValidated(string SampleNo)
      {
         return true;
      }
      #endregion

      #region SampDoNotReport
      /// <summary>
      /// Rule:     Check whether a sample needed to be reported
      /// Args:     SampleNo
      /// Return:   TRUE - Sample DONOT need to be reported
      /// </summary>
      public bool SampDoNotReport(string SampleNo)
      {
         string strSQL;
         DataSet ds = new DataSet();

         try
         {
            Database db = LogonInfo.CreateDatabase();
            // Only the first row returned for the sample is read. If the sample is missing,
            // Rows[0] throws, and the catch returns false.
            strSQL = "Select REPCOPIES From SAMPLE Where SampNo = " + db.BuildParameterName("SampNo");

            using (DbCommand cmd = db.GetSqlStringCommand(strSQL))
            {
               db.AddInParameter(cmd, "SampNo", DbType.String, SampleNo ?? string.Empty);
               using (ds = db.ExecuteDataSet(cmd))
               {
                  // REPCOPIES above zero means report copies are wanted. For example, 2 returns
                  // false, while 0 or a negative value returns true. A NULL value throws and
                  // returns false through the catch.
                  if (Convert.ToInt32(ds.Tables[0].Rows[0]["REPCOPIES"]) > 0)
                  {
                     return false; //Sample Need to be reported
                  }
               }
            }

            return true; // Yes sample does not need to be reported
         }
         catch (Exception exError)
         {
            LWErrorHandler.LogErrorToDB(exError, Error.SECURITY_LEVEL.SECURITY_HIGH.ToString(), Error.LOG_TYPE.CONFIG_INFO_POINT.ToString());
            return false;
         }
      }
    
      /// <summary>
      /// Rule:     Check whether a sample needed to be reported
      /// Args:     SampleNo
      /// Args:     ConnectionString
      /// Return:   TRUE - Sample DONOT need to be reported
      /// </summary>
      public bool SampDoNotReport(string SampleNo, string ConnectionString)
      {
         DataSet ds = new DataSet();
         OleDbConnection objDBConnection = null;

         try
         {
            // The connection is created before Open so that the finally block can close it if Open
            // or Fill fails.
            objDBConnection = new OleDbConnection(ConnectionString);

            //Buillding the SQL
            string strSQL = "Select REPCOPIES From SAMPLE Where SampNo = ?";
            
            //Open the Connection
            objDBConnection.Open();

           //Fill DataSet
            OleDbDataAdapter objAdapter = new OleDbDataAdapter(strSQL, objDBConnection);   // create data adapter
            // The value is bound positionally to the single "?" in the query.
            objAdapter.SelectCommand.Parameters.AddWithValue("SampNo", SampleNo ?? string.Empty);
            objAdapter.Fill(ds);

            // A missing sample row throws here and ends as false, the same as "needs reporting".
            if (Convert.ToInt32(ds.Tables[0].Rows[0]["REPCOPIES"]) > 0)
            {
               return false; //Sample Need to be reported
            }

            return true; // Yes sample does not need to be reported
         }
         catch (Exception exError)
         {
            LWErrorHandler.LogErrorToDB(exError.Message.ToString()
                                        , Error.SECURITY_LEVEL.SECURITY_HIGH.ToString()
                                        , Error.LOG_TYPE.CONFIG_INFO_POINT.ToString()
                                        , System.Windows.Forms.Application.ProductName
                                        , System.Reflection.Assembly.GetExecutingAssembly().FullName
                                        , System.Reflection.Assembly.GetExecutingAssembly().FullName
                                        , this.ToString()
                                        , "SampDoNotReport"
                                        , ConnectionString);
            return false;
         }
         finally
         {
            if (objDBConnection != null)
            {
               objDBConnection.Close();
            }
         }
      }

      #endregion

      #region SampDoNotInvoice
      /// <summary>
      /// Rule:     Check whether a sample needed to be invoiced
      /// Args:     SampleNo
      /// Return:   TRUE - Sample DONOT need to be invoiced
      /// </summary>
      public bool SampDoNotInvoice(string SampleNo)
      {
         string strSQL;
         DataSet ds = new DataSet();

         try
         {
            Database db = LogonInfo.CreateDatabase();
            // Only the first SAMPLE row is read. A missing row or a NULL DOINV throws, and the
            // catch returns false.
            strSQL = "Select DOINV From SAMPLE Where SampNo = " + db.BuildParameterName("SampNo");

            using (DbCommand cmd = db.GetSqlStringCommand(strSQL))
            {
               db.AddInParameter(cmd, "SampNo", DbType.String, SampleNo ?? string.Empty);
               using (ds = db.ExecuteDataSet(cmd))
               {
                  // Only a DOINV of -1 or lower means "do not invoice". Zero and every positive
                  // value need invoicing. For example, 0 returns false and -1 returns true.
                  if (Convert.ToInt32(ds.Tables[0].Rows[0]["DOINV"]) > -1)
                  {
                     return false; //Sample Need to be invoiced
                  }
               }
            }

            return true; // Yes sample does not need to be invoiced
         }
         catch (Exception exError)
         {
            LWErrorHandler.LogErrorToDB(exError, Error.SECURITY_LEVEL.SECURITY_HIGH.ToString(), Error.LOG_TYPE.CONFIG_INFO_POINT.ToString());
            return false;
         }
      }

      /// <summary>
      /// Rule:     Check whether a sample needed to be invoiced
      /// Args:     SampleNo
      /// Args:     ConnectionString
      /// Return:   TRUE - Sample DONOT need to be invoiced
      /// </summary>
      public bool SampDoNotInvoice(string SampleNo, string ConnectionString)
      {
         DataSet ds = new DataSet();
         OleDbConnection objDBConnection = null;

         try
         {
            //Buillding the SQL
            string strSQL = "Select DOINV From SAMPLE Where SampNo = ?";

            // The connection is owned by this method and closed in finally, even when the check
            // returns early.
            objDBConnection = new OleDbConnection(ConnectionString);

            objDBConnection.Open();

            //Fill DataSet
            OleDbDataAdapter objAdapter = new OleDbDataAdapter(strSQL, objDBConnection);   // create data adapter
            objAdapter.SelectCommand.Parameters.AddWithValue("SampNo", SampleNo ?? string.Empty);
            objAdapter.Fill(ds);

            // This uses the same -1 threshold as the shared-connection overload: DOINV 0 returns
            // false, and DOINV -1 returns true.
            if (Convert.ToInt32(ds.Tables[0].Rows[0]["DOINV"]) > -1)
            {
               return false; //Sample Need to be invoiced
            }

            return true; // Yes sample does not need to be invoiced
         }
         catch (Exception exError)
         {
            // On failure the answer is false, so a sample whose row cannot be read is treated as
            // needing invoicing.
            LWErrorHandler.LogErrorToDB(exError.Message.ToString()
                                        , Error.SECURITY_LEVEL.SECURITY_HIGH.ToString()
                                        , Error.LOG_TYPE.CONFIG_INFO_POINT.ToString()
                                        , System.Windows.Forms.Application.ProductName
                                        , System.Reflection.Assembly.GetExecutingAssembly().FullName
                                        , System.Reflection.Assembly.GetExecutingAssembly().FullName
                                        , this.ToString()
                                        , "SampDoNotInvoice"
                                        , ConnectionString);
            return false;
         }
         finally
         {
            if (objDBConnection != null)
            {
               objDBConnection.Close();
            }
         }
      }

      #endregion

      #region SampDoNotValidate
      /// <summary>
      /// Rule:     Check whether a sample needed to be validated
      /// Args:     SampleNo
      /// Return:   TRUE - Sample DONOT need to be validated
      /// </summary>
      public bool SampDoNotValidate(string SampleNo)
      {
         string strSQL;
         DataSet ds = new DataSet();

         try
         {
            Database db = LogonInfo.CreateDatabase();
            // Only the first SAMPLE row is read. A missing row or a NULL DOVAL throws, and the
            // catch returns false.
            strSQL = "Select DOVAL From SAMPLE Where SampNo = " + db.BuildParameterName("SampNo");

            using (DbCommand cmd = db.GetSqlStringCommand(strSQL))
            {
               db.AddInParameter(cmd, "SampNo", DbType.String, SampleNo ?? string.Empty);
               using (ds = db.ExecuteDataSet(cmd))
               {
                  // Only a DOVAL of -1 or lower exempts the sample from validation. For example, 0
                  // returns false and -1 returns true.
                  if (Convert.ToInt32(ds.Tables[0].Rows[0]["DOVAL"]) > -1)
                  {
                     return false; //Sample Needed to be validated
                  }
               }
            }

            return true; // Yes sample does not need to be validated
         }
         catch (Exception exError)
         {
            LWErrorHandler.LogErrorToDB(exError, Error.SECURITY_LEVEL.SECURITY_HIGH.ToString(), Error.LOG_TYPE.CONFIG_INFO_POINT.ToString());
            return false;
         }
      }

      /// <summary>
      /// Rule:     Check whether a sample DONOT needed to be validated (Validate = "-1")
      /// Args:     SampleNo
      /// Args:     ConnectionString
      /// Return:   TRUE - Sample DONOT need to be validated
      /// </summary>
      public bool SampDoNotValidate(string SampleNo, string ConnectionString)
      {
         DataSet ds = new DataSet();
         OleDbConnection objDBConnection = null;

         try
         {
            //Buillding the SQL
            string strSQL = "Select DOVAL From SAMPLE Where SampNo = ?";

            // The connection is created before Open so the finally block can close it however the
            // method exits.
            objDBConnection = new OleDbConnection(ConnectionString);

            //Open the Connection
            objDBConnection.Open();

            //Fill DataSet
            OleDbDataAdapter objAdapter = new OleDbDataAdapter(strSQL, objDBConnection);   // create data adapter
            objAdapter.SelectCommand.Parameters.AddWithValue("SampNo", SampleNo ?? string.Empty);
            objAdapter.Fill(ds);

            // This applies the same -1 threshold as the shared-connection overload. Any value from
            // 0 upward means validation is needed.
            if (Convert.ToInt32(ds.Tables[0].Rows[0]["DOVAL"]) > -1)
            {
               return false; //Sample Need to be validated
            }

            return true; // Yes sample does not need to be validated
         }
         catch (Exception exError)
         {
            // On failure the answer is false, so a sample whose row cannot be read is treated as
            // needing validation.
            LWErrorHandler.LogErrorToDB(exError.Message.ToString()
                                        , Error.SECURITY_LEVEL.SECURITY_HIGH.ToString()
                                        , Error.LOG_TYPE.CONFIG_INFO_POINT.ToString()
                                        , System.Windows.Forms.Application.ProductName
                                        , System.Reflection.Assembly.GetExecutingAssembly().FullName
                                        , System.Reflection.Assembly.GetExecutingAssembly().FullName
                                        , this.ToString()
                                        , "SampDoNotValidate"
                                        , ConnectionString);
            return false;
         }
         finally
         {
            if (objDBConnection != null)
            {
               objDBConnection.Close();
            }
         }
      }

      #endregion

   }
}
