/*
 * Takes uploaded files as byte arrays, saves each under a fixed folder below the web application
 * root, and then processes some of them. An Excel upload is read and paired with the employee's
 * contact labels to build column-mapping rows. A voice upload is measured for its length in whole
 * seconds. A profile picture upload is also recorded in the database. getInvitationsOutBox merges
 * an employee's SMS, voice and email campaigns into one list grouped by creation time. The private
 * helpers insert short URLs and email campaigns through stored procedures and build
 * comma-separated recipient lists from contact-book rows plus manual entries.
 */
using log4net;
using NAudio.Wave;
using Spire.Xls;
using FenviTo.Database;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Net.Sockets;
using System.Runtime.Serialization.Json;

using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Channels;

using System.Web;


namespace FenviTo
{
    public partial class TorrarelService
    {
        /// <summary>
        /// Saves the uploaded workbook, reads its first sheet, and returns one mapping entry for
        /// each non-empty contact label of the employee, in order from Label1 to Label12. Each
        /// entry pairs a label with the database column it is stored in and lists every column name
        /// found in the sheet. Each entry is preselected to a sheet column when one has the label's
        /// name.
        /// </summary>
        [OperationContract]
        public List<ExcelColumn_Properties> ExportToExcel(byte[] bt, string ExcelFile, int Emp_ID)
        {
            // Path.GetFileName keeps only the name part of the client-supplied path, so the file
            // always lands directly in the excelUploads folder. For example, "C:\data\list.xlsx"
            // becomes "<app root>excelUploads/list.xlsx".
            ExcelFile = HttpRuntime.AppDomainAppPath + "excelUploads" + "/" + Path.GetFileName(ExcelFile);
            FileStream acFile = null;
            BinaryWriter writer = null;
            // FileMode.Create replaces any earlier upload with the same name, so a second upload
            // of "list.xlsx" overwrites the first.
            acFile = File.Open(ExcelFile, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite);
            writer = new BinaryWriter(acFile);
            try
            {
                writer.Write(bt);
            }
            finally
            {
                // The stream must be closed here, before the workbook is loaded below, so that the
                // bytes are flushed to disk and the file can be read back.
                if (acFile != null)
                    acFile.Close();
                if (writer != null)
                    writer.Close();
            }

            Workbook wb = new Workbook();

            // The format is chosen by the path's ending: "list.xls" loads as 97–2003. "list.xlsx"
            // ends in "x", so it loads as 2010.
            if (ExcelFile.EndsWith("xls"))
                wb.LoadFromFile(ExcelFile, ExcelVersion.Version97to2003);
            else
                wb.LoadFromFile(ExcelFile,ExcelVersion.Version2010);

            // Only the first worksheet is read. Any other sheets in the upload are ignored.
            Worksheet sheet = wb.Worksheets[0];

            // The sheet becomes a DataTable. Its column names are what the caller later matches
            // against contact labels.
            DataTable dt = sheet.ExportDataTable();

            // Returns the employee's twelve label names and their types. A label set to the empty
            // string is skipped below.
            Contact_Labels_Properties labelProp = getContact_Labels(Emp_ID);

            // Holds the sheet's column names in sheet order. The same list instance is attached to
            // every mapping entry built below.
            List<ExcelColName_Properties> Excelcolumnnames = new List<ExcelColName_Properties>();

            foreach (DataColumn col in dt.Columns)
            {
                ExcelColName_Properties excelColumns = new ExcelColName_Properties();

                excelColumns.ExcelColName = col.ColumnName;

                Excelcolumnnames.Add(excelColumns);

            }
            // Collects the result. Its order follows Label1 to Label12, with skipped labels left
            // out. For example, with Label1="Name", Label2="Email" and Label3="", it holds two
            // entries.
            List<ExcelColumn_Properties> clistProp = new List<ExcelColumn_Properties>();

            #region "Sheetblank"
            // Only an exact empty string skips a label. Every other value, including null,
            // produces an entry whose DatabaseCol is the fixed column name "Label1".
            if (labelProp.Label1 != "")
            {
                ExcelColumn_Properties c1Prop = new ExcelColumn_Properties();

                c1Prop.ExcelFileColumns = Excelcolumnnames;

                c1Prop.Dtype = labelProp.Label1_Type;

                c1Prop.ContactColumn = labelProp.Label1;

                c1Prop.DatabaseCol = "Label1";

                // Counts the sheet rows whose Mobile cell is not an empty string. The count is
                // only set when the sheet has a Mobile column, and the same figure is recomputed
                // for every label entry. Email below works the same way.
                if (dt.Columns.Contains("Mobile"))
                    c1Prop.NoofExcelMobileRows = dt.Select("Mobile<>''").Length;

                if (dt.Columns.Contains("Email"))
                    c1Prop.NoofExcelEmailRows = dt.Select("Email<>''").Length;

                // When the sheet has a column named like the label, that column is preselected as
                // the source. Otherwise ExcelColumn and dummyCol are left unassigned for the
                // caller to choose.
                if (dt.Columns.Contains(labelProp.Label1))
                {
                    c1Prop.ExcelColumn = labelProp.Label1;
                    c1Prop.dummyCol = labelProp.Label1;
                }

                clistProp.Add(c1Prop);
            }

            // Same construction as Label1, with DatabaseCol "Label2".
            if (labelProp.Label2 != "")
            {
              
                ExcelColumn_Properties c2Prop = new ExcelColumn_Properties();

                c2Prop.ExcelFileColumns = Excelcolumnnames;
                c2Prop.Dtype = labelProp.Label2_Type;
                c2Prop.ContactColumn = labelProp.Label2;
                c2Prop.DatabaseCol = "Label2";

                if (dt.Columns.Contains("Mobile"))
                    c2Prop.NoofExcelMobileRows = dt.Select("Mobile<>''").Length;

                if (dt.Columns.Contains("Email"))
                    c2Prop.NoofExcelEmailRows = dt.Select("Email<>''").Length;

                if (dt.Columns.Contains(labelProp.Label2))
                {
                    c2Prop.ExcelColumn = labelProp.Label2;
                    c2Prop.dummyCol = labelProp.Label2;
                }
                clistProp.Add(c2Prop);
            }

            // Same construction as Label1, with DatabaseCol "Label3". The empty else branch does
            // nothing.
            if (labelProp.Label3 != "")
            {

                ExcelColumn_Properties c3Prop = new ExcelColumn_Properties();

                c3Prop.ExcelFileColumns = Excelcolumnnames;
                c3Prop.Dtype = labelProp.Label3_Type;
                c3Prop.ContactColumn = labelProp.Label3;
                c3Prop.DatabaseCol = "Label3";

                if (dt.Columns.Contains("Mobile"))
                    c3Prop.NoofExcelMobileRows = dt.Select("Mobile<>''").Length;

                if (dt.Columns.Contains("Email"))
                    c3Prop.NoofExcelEmailRows = dt.Select("Email<>''").Length;

                if (dt.Columns.Contains(labelProp.Label3))
                {
                    c3Prop.ExcelColumn = labelProp.Label3;
                    c3Prop.dummyCol = labelProp.Label3;
                }
                clistProp.Add(c3Prop);
            }
            else
            {
            }

            // Same construction as Label1, with DatabaseCol "Label4".
            if (labelProp.Label4 != "")
            {

                ExcelColumn_Properties c4Prop = new ExcelColumn_Properties();

                c4Prop.ExcelFileColumns = Excelcolumnnames;
                c4Prop.Dtype = labelProp.Label4_Type;
                c4Prop.ContactColumn = labelProp.Label4;
                c4Prop.DatabaseCol = "Label4";

                if (dt.Columns.Contains("Mobile"))
                    c4Prop.NoofExcelMobileRows = dt.Select("Mobile<>''").Length;

                if (dt.Columns.Contains("Email"))
                    c4Prop.NoofExcelEmailRows = dt.Select("Email<>''").Length;

                if (dt.Columns.Contains(labelProp.Label4))
                {
                    c4Prop.ExcelColumn = labelProp.Label4;
                    c4Prop.dummyCol = labelProp.Label4;
                }
                clistProp.Add(c4Prop);
            }

            // Same construction as Label1, with DatabaseCol "Label5".
            if (labelProp.Label5 != "")
            {


                ExcelColumn_Properties c5Prop = new ExcelColumn_Properties();

                c5Prop.ExcelFileColumns = Excelcolumnnames;
                c5Prop.Dtype = labelProp.Label5_Type;
                c5Prop.ContactColumn = labelProp.Label5;
                c5Prop.DatabaseCol = "Label5";

                if (dt.Columns.Contains("Mobile"))
                    c5Prop.NoofExcelMobileRows = dt.Select("Mobile<>''").Length;

                if (dt.Columns.Contains("Email"))
                    c5Prop.NoofExcelEmailRows = dt.Select("Email<>''").Length;

                if (dt.Columns.Contains(labelProp.Label5))
                {
                    c5Prop.ExcelColumn = labelProp.Label5;
                    c5Prop.dummyCol = labelProp.Label5;
                }
                clistProp.Add(c5Prop);
            }
            // Same construction as Label1, with DatabaseCol "Label6".
            if (labelProp.Label6 != "")
            {
                ExcelColumn_Properties c6Prop = new ExcelColumn_Properties();

                c6Prop.ExcelFileColumns = Excelcolumnnames;
                c6Prop.Dtype = labelProp.Label6_Type;
                c6Prop.ContactColumn = labelProp.Label6;
                c6Prop.DatabaseCol = "Label6";

                if (dt.Columns.Contains("Mobile"))
                    c6Prop.NoofExcelMobileRows = dt.Select("Mobile<>''").Length;

                if (dt.Columns.Contains("Email"))
                    c6Prop.NoofExcelEmailRows = dt.Select("Email<>''").Length;

                if (dt.Columns.Contains(labelProp.Label6))
                {
                    c6Prop.ExcelColumn = labelProp.Label6;
                    c6Prop.dummyCol = labelProp.Label6;
                }
                clistProp.Add(c6Prop);
            }

            // Same as the earlier labels, with DatabaseCol "Label7". From here to Label12, a
            // matching sheet column sets only ExcelColumn, and dummyCol is not assigned.
            if (labelProp.Label7 != "")
            {
                ExcelColumn_Properties c7Prop = new ExcelColumn_Properties();

                c7Prop.ExcelFileColumns = Excelcolumnnames;
                c7Prop.Dtype = labelProp.Label7_Type;
                c7Prop.ContactColumn = labelProp.Label7;
                c7Prop.DatabaseCol = "Label7";

                if (dt.Columns.Contains("Mobile"))
                    c7Prop.NoofExcelMobileRows = dt.Select("Mobile<>''").Length;

                if (dt.Columns.Contains("Email"))
                    c7Prop.NoofExcelEmailRows = dt.Select("Email<>''").Length;

                if (dt.Columns.Contains(labelProp.Label7))
                {
                    c7Prop.ExcelColumn = labelProp.Label7;
                }

                clistProp.Add(c7Prop);
            }

            // Same pattern as Label7, with DatabaseCol "Label8".
            if (labelProp.Label8 != "")
            {
                ExcelColumn_Properties c8Prop = new ExcelColumn_Properties();

                c8Prop.ExcelFileColumns = Excelcolumnnames;
                c8Prop.Dtype = labelProp.Label8_Type;
                c8Prop.ContactColumn = labelProp.Label8;
                c8Prop.DatabaseCol = "Label8";

                if (dt.Columns.Contains("Mobile"))
                    c8Prop.NoofExcelMobileRows = dt.Select("Mobile<>''").Length;

                if (dt.Columns.Contains("Email"))
                    c8Prop.NoofExcelEmailRows = dt.Select("Email<>''").Length;

                if (dt.Columns.Contains(labelProp.Label8))
                {
                    c8Prop.ExcelColumn = labelProp.Label8;
                }
                clistProp.Add(c8Prop);
            }
            // Same pattern as Label7, with DatabaseCol "Label9".
            if (labelProp.Label9 != "")
            {
                ExcelColumn_Properties c9Prop = new ExcelColumn_Properties();

                c9Prop.ExcelFileColumns = Excelcolumnnames;
                c9Prop.Dtype = labelProp.Label9_Type;
                c9Prop.ContactColumn = labelProp.Label9;
                c9Prop.DatabaseCol = "Label9";

                if (dt.Columns.Contains("Mobile"))
                    c9Prop.NoofExcelMobileRows = dt.Select("Mobile<>''").Length;

                if (dt.Columns.Contains("Email"))
                    c9Prop.NoofExcelEmailRows = dt.Select("Email<>''").Length;

                if (dt.Columns.Contains(labelProp.Label9))
                {
                    c9Prop.ExcelColumn = labelProp.Label9;
                }

                clistProp.Add(c9Prop);
            }

            // Same pattern as Label7, with DatabaseCol "Label10".
            if (labelProp.Label10 != "")
            {
                ExcelColumn_Properties c10Prop = new ExcelColumn_Properties();

                c10Prop.ExcelFileColumns = Excelcolumnnames;
                c10Prop.Dtype = labelProp.Label10_Type;
                c10Prop.ContactColumn = labelProp.Label10;
                c10Prop.DatabaseCol = "Label10";

                if (dt.Columns.Contains("Mobile"))
                    c10Prop.NoofExcelMobileRows = dt.Select("Mobile<>''").Length;

                if (dt.Columns.Contains("Email"))
                    c10Prop.NoofExcelEmailRows = dt.Select("Email<>''").Length;

                if (dt.Columns.Contains(labelProp.Label10))
                {
                    c10Prop.ExcelColumn = labelProp.Label10;
                }

                clistProp.Add(c10Prop);
            }

            // Same pattern as Label7, with DatabaseCol "Label11".
            if (labelProp.Label11 != "")
            {
                ExcelColumn_Properties c11Prop = new ExcelColumn_Properties();

                c11Prop.ExcelFileColumns = Excelcolumnnames;
                c11Prop.Dtype = labelProp.Label11_Type;
                c11Prop.ContactColumn = labelProp.Label11;
                c11Prop.DatabaseCol = "Label11";

                if (dt.Columns.Contains("Mobile"))
                    c11Prop.NoofExcelMobileRows = dt.Select("Mobile<>''").Length;

                if (dt.Columns.Contains("Email"))
                    c11Prop.NoofExcelEmailRows = dt.Select("Email<>''").Length;

                if (dt.Columns.Contains(labelProp.Label11))
                {
                    c11Prop.ExcelColumn = labelProp.Label11;
                }
                clistProp.Add(c11Prop);
            }

            // Same pattern as Label7, with DatabaseCol "Label12".
            if (labelProp.Label12 != "")
            {
                ExcelColumn_Properties c12Prop = new ExcelColumn_Properties();

                c12Prop.ExcelFileColumns = Excelcolumnnames;
                c12Prop.Dtype = labelProp.Label12_Type;
                c12Prop.ContactColumn = labelProp.Label12;
                c12Prop.DatabaseCol = "Label12";

                if (dt.Columns.Contains("Mobile"))
                    c12Prop.NoofExcelMobileRows = dt.Select("Mobile<>''").Length;

                if (dt.Columns.Contains("Email"))
                    c12Prop.NoofExcelEmailRows = dt.Select("Email<>''").Length;

                if (dt.Columns.Contains(labelProp.Label12))
                {
                    c12Prop.ExcelColumn = labelProp.Label12;
                }
                clistProp.Add(c12Prop);
            }
            #endregion
            // An employee with all twelve labels empty gets an empty list, even when the sheet has
            // columns.
            return clistProp;
        }

        /// <summary>
        /// Builds the employee's outbox from three campaign tables. It first copies SMS, voice and
        /// email rows into one table with readable statuses. It then regroups the rows by creation
        /// time and schedule time, so that the date texts appear only on the first row of each
        /// group. The result is sorted newest creation time first.
        /// </summary>
        [OperationContract]
        public List<SMS_Campaign_Properties> getInvitationsOutBox( int Emp_ID)
        {
            // One connection is shared by the three queries below and is opened only once.
            using (SqlConnection conRemote = ConnectionClass.GetRemoteSqlConnection())
            {

                DataTable dt = new DataTable();
                DataTable dtvoice = new DataTable();
                DataTable dtemail = new DataTable();

                DataTable dtUniqueTransDt = new DataTable();

                SqlDataAdapter da = new SqlDataAdapter();

                // Each campaign table is read with the same parameterised Emp_ID filter. The
                // database ordering is not relied on later, because the merged rows are re-sorted
                // at the end.
                SqlCommand command = new SqlCommand("select * from SMS_Campaign_Master where Emp_ID=@Emp_ID order by TdateTime desc");
                command.Parameters.AddWithValue("@Emp_ID", Emp_ID);
                conRemote.Open();

                command.Connection = conRemote;


                da.SelectCommand = command;

                // The adapter is reused. Each Fill runs whichever SelectCommand was assigned just
                // before it.
                da.Fill(dt);

                command = new SqlCommand("select * from Voice_Campaign_Master where Emp_ID=@Emp_ID  order by TdateTime desc");
                command.Parameters.AddWithValue("@Emp_ID", Emp_ID);


                command.Connection = conRemote;

                da.SelectCommand = command;


                da.Fill(dtvoice);

                command = new SqlCommand("select * from Email_Campaign_Master where Emp_ID=@Emp_ID order by TdateTime desc");
                command.Parameters.AddWithValue("@Emp_ID", Emp_ID);


                command.Connection = conRemote;

                da.SelectCommand = command;


                da.Fill(dtemail);



                // The merged table. Service records the source table, and Campaign_Status holds
                // the readable text rather than the stored code. The tdate and tschedule columns
                // stay empty here and are filled only in the grouped table.
                dtUniqueTransDt.Columns.Add("TdateTime", typeof(DateTime));
                dtUniqueTransDt.Columns.Add("ScheduleDateTime", typeof(DateTime));
                dtUniqueTransDt.Columns.Add("Service", typeof(string));
                dtUniqueTransDt.Columns.Add("Campaign_Status", typeof(string));
                dtUniqueTransDt.Columns.Add("CampaignID", typeof(int));
                dtUniqueTransDt.Columns.Add("PayID", typeof(int));
                dtUniqueTransDt.Columns.Add("tdate", typeof(string));
                dtUniqueTransDt.Columns.Add("tschedule", typeof(string));
                getLog().Debug("begining: bbb");

                // SMS rows are copied first, then voice, then email. Every source row must have
                // non-null TdateTime, ScheduleDateTime and CampaignID values, or the conversions
                // below throw.
                foreach (DataRow dr in dt.Rows)
                {
                    DataRow rightRow = dtUniqueTransDt.NewRow();

                    // Formatting to "yyyy-MM-dd HH:mm:ss" drops fractional seconds. This lets the
                    // text-based Select filters below match campaigns created within the same
                    // second as equal.
                    rightRow["TdateTime"] = Convert.ToDateTime(dr["TdateTime"]).ToString("yyyy-MM-dd HH:mm:ss");
                    rightRow["ScheduleDateTime"] = Convert.ToDateTime(dr["ScheduleDateTime"]).ToString("yyyy-MM-dd HH:mm:ss");
                    rightRow["Service"] = "SMS";
                    rightRow["CampaignID"] = dr["CampaignID"];
                    rightRow["PayID"] = dr["PayID"];

                    // Status mapping: "NA" becomes "Not Paid" or "Not Approved" depending on
                    // IsPaid for the row's PayID, which must then be non-null. "NS" becomes
                    // Approved, "ST" Started, "CO" Completed and "RJ" Rejected. Any other code
                    // leaves Campaign_Status null, and the final projection carries that null
                    // through.
                    if (dr["Campaign_Status"].ToString() == "NA")
                    {
                        if(IsPaid(Convert.ToInt32(dr["PayID"])))
                        {
                            getLog().Debug("ISPAid: TRUE");
                            rightRow["Campaign_Status"] = "Not Approved";
                        }
                          else
                        {
                            rightRow["Campaign_Status"] = "Not Paid";
                            getLog().Debug("ISPAid1: false");
                        }
                               
                    }
                    else
                        if (dr["Campaign_Status"].ToString() == "NS")
                            rightRow["Campaign_Status"] = "Approved";
                        else
                            if (dr["Campaign_Status"].ToString() == "ST")
                                rightRow["Campaign_Status"] = "Started";
                            else
                                if (dr["Campaign_Status"].ToString() == "CO")
                                    rightRow["Campaign_Status"] = "Completed";
                                else
                                    if (dr["Campaign_Status"].ToString() == "RJ")
                                        rightRow["Campaign_Status"] = "Rejected";

                    // Logs the stored creation time three ways. The last two use the 12-hour "hh"
                    // format without AM/PM, so morning and afternoon times print alike there.
                    getLog().Debug("uniqueTransDt_INDate: - " + rightRow["TdateTime"].ToString() + "--" +  Convert.ToDateTime(rightRow["TdateTime"]).ToString("yyyy-MM-dd hh:mm:ss") + "--" + Convert.ToDateTime(rightRow["TdateTime"]).ToString("dd-MM-yyyy hh:mm:ss"));

                    dtUniqueTransDt.Rows.Add(rightRow);

                }

                // Voice rows use the same copying and status mapping as SMS, without the debug
                // logging.
                foreach (DataRow dr in dtvoice.Rows)
                {
                    DataRow rightRow = dtUniqueTransDt.NewRow();

                    rightRow["TdateTime"] = Convert.ToDateTime(dr["TdateTime"]).ToString("yyyy-MM-dd HH:mm:ss");
                    rightRow["ScheduleDateTime"] = Convert.ToDateTime(dr["ScheduleDateTime"]).ToString("yyyy-MM-dd HH:mm:ss"); ;
                    rightRow["Service"] = "Voice";
                    rightRow["CampaignID"] = dr["CampaignID"];
                    rightRow["PayID"] = dr["PayID"];

                    if (dr["Campaign_Status"].ToString() == "NA")
                    {
                        if (IsPaid(Convert.ToInt32(dr["PayID"])))
                            rightRow["Campaign_Status"] = "Not Approved";
                        else
                            rightRow["Campaign_Status"] = "Not Paid";

                    }
                    else
                        if (dr["Campaign_Status"].ToString() == "NS")
                            rightRow["Campaign_Status"] = "Approved";
                        else
                            if (dr["Campaign_Status"].ToString() == "ST")
                                rightRow["Campaign_Status"] = "Started";
                            else
                                if (dr["Campaign_Status"].ToString() == "CO")
                                    rightRow["Campaign_Status"] = "Completed";
                                else
                                    if (dr["Campaign_Status"].ToString() == "RJ")
                                        rightRow["Campaign_Status"] = "Rejected";

                    dtUniqueTransDt.Rows.Add(rightRow);
                   
                }

                // Email rows use the same copying and status mapping as voice.
                foreach (DataRow dr in dtemail.Rows)
                {
                    DataRow rightRow = dtUniqueTransDt.NewRow();

                    rightRow["TdateTime"] = Convert.ToDateTime(dr["TdateTime"]).ToString("yyyy-MM-dd HH:mm:ss");
                    rightRow["ScheduleDateTime"] = Convert.ToDateTime(dr["ScheduleDateTime"]).ToString("yyyy-MM-dd HH:mm:ss"); ;
                    rightRow["Service"] = "Email";
                    rightRow["CampaignID"] = dr["CampaignID"];
                    rightRow["PayID"] = dr["PayID"];

                    if (dr["Campaign_Status"].ToString() == "NA")
                    {
                        if (IsPaid(Convert.ToInt32(dr["PayID"])))
                            rightRow["Campaign_Status"] = "Not Approved";
                        else
                            rightRow["Campaign_Status"] = "Not Paid";

                    }
                    else
                        if (dr["Campaign_Status"].ToString() == "NS")
                            rightRow["Campaign_Status"] = "Approved";
                        else
                            if (dr["Campaign_Status"].ToString() == "ST")
                                rightRow["Campaign_Status"] = "Started";
                            else
                                if (dr["Campaign_Status"].ToString() == "CO")
                                    rightRow["Campaign_Status"] = "Completed";
                                else
                                    if (dr["Campaign_Status"].ToString() == "RJ")
                                        rightRow["Campaign_Status"] = "Rejected";



                    dtUniqueTransDt.Rows.Add(rightRow);

                }

                getLog().Debug("TransDt_Rows: " + dtUniqueTransDt.Rows.Count.ToString());

                // The grouped output table. Its uniqueTdate and uniqueSdate columns hold the
                // creation and schedule times. Here tdate and tschedule carry display text only on
                // the first row of their group and are "" on the others.
                DataTable CloneuniqueTransDt = new DataTable();
                CloneuniqueTransDt.Columns.Add("uniqueTdate", typeof(DateTime));
                CloneuniqueTransDt.Columns.Add("uniqueSdate", typeof(DateTime));
                CloneuniqueTransDt.Columns.Add("Service", typeof(string));
                CloneuniqueTransDt.Columns.Add("Campaign_Status", typeof(string));
                CloneuniqueTransDt.Columns.Add("CampaignID", typeof(int));
                CloneuniqueTransDt.Columns.Add("PayID", typeof(int));
                CloneuniqueTransDt.Columns.Add("tdate", typeof(string));
                CloneuniqueTransDt.Columns.Add("tschedule", typeof(string));

               // Each creation time is processed once. The first row seen with a given time adds
               // all rows sharing that time, and later rows with the same time find it already
               // present and fall to the else branch.
               foreach(DataRow dr in dtUniqueTransDt.Select())
                {

                    getLog().Debug("uniqueTransDt_IN1: " + Convert.ToString(Convert.ToDateTime(dr["TdateTime"]).ToString("dd-MM-yyyy hh:mm:ss")) + "In One " + dr["TdateTime"].ToString());

                    // The grouped table is checked for this creation time. A non-empty result
                    // means the whole group was already copied.
                    DataRow[] firstRows = CloneuniqueTransDt.Select("uniqueTdate='" + Convert.ToDateTime(dr["TdateTime"]).ToString("yyyy-MM-dd HH:mm:ss") + "'");
                    bool secondrow = true;

                    if (firstRows.Length == 0)
                    {

                        // Every merged row with this creation time, across all three services. One
                        // grouped block is built from them.
                        DataRow[] rightRows = dtUniqueTransDt.Select("TdateTime='" + Convert.ToDateTime(dr["TdateTime"]).ToString("yyyy-MM-dd HH:mm:ss")+ "'");

                        foreach (DataRow idr in rightRows)
                        {

                            getLog().Debug("uniqueTransDt_IN2: " + rightRows[0][0].ToString() + " irow " + dr["TdateTime"].ToString());

                            // A (creation, schedule) pair is added only once. Later rows of the
                            // group with an already-copied schedule time are skipped here.
                            DataRow[] cdr = CloneuniqueTransDt.Select("uniqueTdate='" + Convert.ToDateTime(dr["TdateTime"]).ToString("yyyy-MM-dd HH:mm:ss")+ "' and uniqueSdate='" + Convert.ToDateTime(idr["ScheduleDateTime"]).ToString("yyyy-MM-dd HH:mm:ss")+ "'");

                            if (cdr.Length == 0)
                            {
                                bool secondTdateTime = true;
                                // All rows sharing both times are copied together. For example,
                                // SMS and Voice at creation T1 with schedule S1, plus Email at T1
                                // with schedule S2, give three rows: SMS gets both texts, Voice
                                // gets neither, and Email gets only the S2 schedule text.
                                DataRow[] drstemp = dtUniqueTransDt.Select("TdateTime='" + Convert.ToDateTime(dr["TdateTime"]).ToString("yyyy-MM-dd HH:mm:ss") + "' and ScheduleDateTime='" + Convert.ToDateTime(idr["ScheduleDateTime"]).ToString("yyyy-MM-dd HH:mm:ss") + "'" );

                                foreach (DataRow odr1 in drstemp)
                                {
                                    DataRow rightRow = CloneuniqueTransDt.NewRow();
                                    rightRow["uniqueTdate"] = Convert.ToDateTime(odr1["TdateTime"]).ToString("yyyy-MM-dd HH:mm:ss");
                                    rightRow["uniqueSdate"] = Convert.ToDateTime(odr1["ScheduleDateTime"]).ToString("yyyy-MM-dd HH:mm:ss");
                                    rightRow["Service"] = odr1["Service"];
                                    rightRow["CampaignID"] = odr1["CampaignID"];
                                    rightRow["PayID"] = odr1["PayID"];
                                    rightRow["Campaign_Status"] = odr1["Campaign_Status"];

                                    // Only the first row of each (creation, schedule) pair shows
                                    // the schedule, in "dd-MM-yyyy hh:mm tt" form, for example
                                    // "05-03-2021 02:30 PM".
                                    if (secondTdateTime)
                                    {
                                        rightRow["tschedule"] = Convert.ToString(Convert.ToDateTime(odr1["ScheduleDateTime"]).ToString("dd-MM-yyyy hh:mm tt"));
                                        secondTdateTime = false;
                                    }
                                    else
                                    {

                                        rightRow["tschedule"] = "";
                                    }
                                    // secondrow is reset once for each outer creation-time group.
                                    // So across every schedule pair under that time, only the
                                    // first copied row shows the creation date.
                                    if (secondrow)
                                    {                                                                                 
                                        rightRow["tdate"] = Convert.ToString(Convert.ToDateTime(odr1["TdateTime"]).ToString("dd-MM-yyyy hh:mm tt"));
                                        secondrow = false;
                                    }
                                    else
                                    {

                                        rightRow["tdate"] = "";
                                    }

                                    CloneuniqueTransDt.Rows.Add(rightRow);
                                }
                            }
                        }
                    }
                    else
                    {
                        // The creation time was already grouped by an earlier row, so this row is
                        // only logged.
                        getLog().Debug("uniqueTransDt_ELSE1: " + firstRows[0][0].ToString());
                    }

                }
                getLog().Debug("uniqueTransDt_Rows: " + CloneuniqueTransDt.Rows.Count.ToString());
                

                // The grouped rows are sorted by creation time, newest first, and projected into
                // result objects. PayID and CampaignID must be non-null here, because Field<int>
                // throws on null, while null strings pass through as null.
                IEnumerable<SMS_Campaign_Properties> querymasterdata = from row in CloneuniqueTransDt.Select("", "uniqueTdate desc").AsEnumerable()
                                 select new SMS_Campaign_Properties
                                 {
                                     CampaignID = row.Field<int>("CampaignID"),
                                     PayID = row.Field<int>("PayID"),
                                     ScheduleDateTime = row.Field<DateTime>("uniqueSdate"),
                                     tdate = row.Field<string>("tdate"),
                                     tschedule = row.Field<string>("tschedule"),
                                     Campaign_Status = row.Field<string>("Campaign_Status"),
                                     Service = row.Field<string>("Service")

                                 };


                // Closing explicitly here is not required, because the using block would dispose
                // the connection anyway. The query is materialised into a list after closing,
                // which works because the rows were already copied into memory.
                conRemote.Close();

                return querymasterdata.ToList();

            }

        }

        /// <summary>
        /// Calls the SMS_ShortURLs_Insert stored procedure and returns its RETURN value unchanged.
        /// Interpreting that value is left to the procedure and the caller.
        /// </summary>
        private int SMS_ShortURLs_Insert(int EmpID, string Description, string ShortURL, string LongURL)
        {
            using (SqlConnection conRemote = ConnectionClass.GetRemoteSqlConnection())
            {
                conRemote.Open();
                SqlCommand cmd = new SqlCommand("SMS_ShortURLs_Insert", conRemote);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@EmpID", EmpID);
                cmd.Parameters.AddWithValue("@Description", Description);
                cmd.Parameters.AddWithValue("@ShortURL", ShortURL);
                cmd.Parameters.AddWithValue("@LongURL", LongURL);
                // The return value parameter is read after ExecuteNonQuery. The cast requires the
                // procedure to return an integer.
                cmd.Parameters.Add("@Return", SqlDbType.Int).Direction = ParameterDirection.ReturnValue;
                cmd.ExecuteNonQuery();
                int rValue = (int)cmd.Parameters["@Return"].Value;

                return rValue;
            }
        }


        /// <summary>
        /// Saves an uploaded profile picture under ProfileUploads and records it against the
        /// employee through Profile_Pic_Update. Returns the full server path of the saved file.
        /// </summary>
        [OperationContract]
        public string ExportToProfile(byte[] bt, string ProfileFile, int Emp_ID)
        {
            // Keeps the caller's original file name. This unmodified name, not the server path, is
            // what gets stored in the database.
            string shortRec = ProfileFile;

            getLog().Info("profile" + shortRec);
            // Only the name part of the supplied path is kept. FileMode.Create below overwrites an
            // earlier upload with the same name.
            ProfileFile = HttpRuntime.AppDomainAppPath + "ProfileUploads" + "/" + Path.GetFileName(ProfileFile);
            FileStream acFile = null;
            BinaryWriter writer = null;
            acFile = File.Open(ProfileFile, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite);
            writer = new BinaryWriter(acFile);
            try
            {
                writer.Write(bt);
            }
            finally
            {
                if (acFile != null)
                    acFile.Close();
                if (writer != null)
                    writer.Close();
            }

            // ProfileFile at this point is the combined server path, which always includes the
            // application root.
            if (ProfileFile.Length > 0)
            {
                using (SqlConnection conRemote = ConnectionClass.GetRemoteSqlConnection())
                {
                    conRemote.Open();
                    SqlCommand cmd = new SqlCommand("Profile_Pic_Update", conRemote);
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@Emp_ID", Emp_ID);
                    // The stored value is the file name as the client sent it. For "me.png" the
                    // database gets "me.png", while the file lives at "<app
                    // root>ProfileUploads/me.png".
                    cmd.Parameters.AddWithValue("@Profile_Pic", shortRec);
                    cmd.Parameters.Add("@Return", SqlDbType.Int).Direction = ParameterDirection.ReturnValue;
                    cmd.ExecuteNonQuery();
                    int rValue = (int)cmd.Parameters["@Return"].Value;
                }
            }
            // The caller receives the full server path, not the name stored in the database.
            return ProfileFile;
        }

        /// <summary>
        /// Saves an uploaded invitation file under InvitationUploads and returns its full server
        /// path. Emp_ID is not used.
        /// </summary>
        [OperationContract]
        public string ExportToInvitation(byte[] bt, string InvitationFile, int Emp_ID)
        {
            // Only the file name survives, and a file with the same name is overwritten by
            // FileMode.Create.
            InvitationFile = HttpRuntime.AppDomainAppPath + "InvitationUploads" + "/" + Path.GetFileName(InvitationFile);
            FileStream acFile = null;
            BinaryWriter writer = null;
            acFile = File.Open(InvitationFile, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite);
            writer = new BinaryWriter(acFile);
            try
            {
                writer.Write(bt);
            }
            finally
            {
                if (acFile != null)
                    acFile.Close();
                if (writer != null)
                    writer.Close();
            }

            // Any folder part of the client path is dropped from the returned path, because of the
            // GetFileName step.
            return InvitationFile;
        }


        /// <summary>
        /// Saves an uploaded audio file under voiceUploads and returns its length in whole seconds,
        /// rounded down. The file must be in a format NAudio's AudioFileReader can open, or
        /// construction throws.
        /// </summary>
        [OperationContract]
        public int ExportToVoice(byte[] bt, string whatsAppFile, int Emp_ID)
        {
            // Only the name part of whatsAppFile is kept. FileMode.Create below overwrites an
            // earlier upload with the same name.
            whatsAppFile = HttpRuntime.AppDomainAppPath + "voiceUploads" + "/" + Path.GetFileName(whatsAppFile);
            FileStream acFile = null;
            BinaryWriter writer = null;
            acFile = File.Open(whatsAppFile, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite);
            writer = new BinaryWriter(acFile);
            try
            {
                writer.Write(bt);
            }
            finally
            {
                if (acFile != null)
                    acFile.Close();
                if (writer != null)
                    writer.Close();
            }

            // The reader is disposed straight after reading TotalTime so that the saved file is
            // released.
            AudioFileReader afReader = new AudioFileReader(whatsAppFile);
            string totalSeconds= afReader.TotalTime.TotalSeconds.ToString(System.Globalization.CultureInfo.InvariantCulture);
            afReader.Dispose();

            // InvariantCulture guarantees '.' as the decimal separator, so splitting on it keeps
            // the whole-second part. For example, "12.75" becomes "12", and a length of exactly 12
            // seconds, "12", stays "12".
            string[] secondsParts = totalSeconds.Split(new char[] { '.' });
            totalSeconds = secondsParts[0];

            // The result is truncated, never rounded up, so a 59.9-second clip reports 59.
            int  duration = Convert.ToInt32(totalSeconds);

            getLog().Debug("Voice_link_Duration: " + duration.ToString());
            return duration;
        }

        /// <summary>
        /// Saves an uploaded email file under emailUploads and returns its full server path. Emp_ID
        /// is not used.
        /// </summary>
        [OperationContract]
        public string ExportToEmail(byte[] bt, string EmailFile, int Emp_ID)
        {
            EmailFile = HttpRuntime.AppDomainAppPath + "emailUploads" + "/" + Path.GetFileName(EmailFile);
            FileStream acFile = null;
            BinaryWriter writer = null;
            acFile = File.Open(EmailFile, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite);
            writer = new BinaryWriter(acFile);
            try
            {
                writer.Write(bt);
            }
            finally
            {
                if (acFile != null)
                    acFile.Close();
                if (writer != null)
                    writer.Close();
            }

            // This returned path is what a caller can later pass on, for example as the emailFile
            // argument of InvitationEmailCampaign_Insert.
            return EmailFile;
        }


        /// <summary>
        /// Inserts an email campaign through Email_Campaign_Insert_ALL_New. Returns the new
        /// CampaignID when the procedure's return value is positive, otherwise that return value
        /// itself, and 0 if any exception occurs.
        /// </summary>
        private int InvitationEmailCampaign_Insert(int sp, string emailFile, int Emp_ID, DateTime TdateTime, DateTime ScheduleDateTime,
                                             string Campaign_Status, string message, string From_Email, string From_Name, string Subject,
                                             string emailIDS, short noc, int PayID)
        {

            try
            {
                using (SqlConnection conRemote = ConnectionClass.GetRemoteSqlConnection())
                {


                    conRemote.Open();
                    SqlCommand cmd = new SqlCommand("Email_Campaign_Insert_ALL_New", conRemote);
                    cmd.CommandType = CommandType.StoredProcedure;
                    // The procedure fills this output parameter. It is read only after a positive
                    // return value.
                    cmd.Parameters.Add("@CampaignID", SqlDbType.Int).Direction = ParameterDirection.Output;
                    cmd.Parameters.AddWithValue("@ServiceProviderID", sp);
                    // The emailFile path is passed as @TemplateID.
                    cmd.Parameters.AddWithValue("@TemplateID", emailFile);
                    cmd.Parameters.AddWithValue("@Emp_ID", Emp_ID);
                    cmd.Parameters.AddWithValue("@TdateTime", TdateTime);
                    cmd.Parameters.AddWithValue("@ScheduleDateTime", ScheduleDateTime);
                    // New campaigns are always stored with the status literal "NA".
                    // getInvitationsOutBox later shows this as "Not Paid" or "Not Approved",
                    // depending on PayID.
                    cmd.Parameters.AddWithValue("@Campaign_Status", "NA");
                    // Emp_ID is sent both as the employee and as @Agency_ID.
                    cmd.Parameters.AddWithValue("@Agency_ID", Emp_ID);
                    cmd.Parameters.AddWithValue("@message", message);
                    cmd.Parameters.AddWithValue("@From_Email", From_Email);
                    cmd.Parameters.AddWithValue("@From_Name", From_Name);
                    cmd.Parameters.AddWithValue("@Subject", Subject);
                    cmd.Parameters.AddWithValue("@emialIDs", emailIDS);
                    cmd.Parameters.AddWithValue("@No_Credits", noc);
                    cmd.Parameters.AddWithValue("@DeliveryStatus", "NS");
                    cmd.Parameters.AddWithValue("@PayID", PayID);
                    cmd.Parameters.Add("@Return", SqlDbType.Int).Direction = ParameterDirection.ReturnValue;
                    cmd.ExecuteNonQuery();
                    int rValue = (int)cmd.Parameters["@Return"].Value;
                    // For example, a return of 1 yields the CampaignID output, such as 57, while a
                    // return of 0 or -1 is passed back as is.
                    if (rValue > 0)//if data saved the get the Email Campaign ID.
                        rValue = (int)cmd.Parameters["@CampaignID"].Value;

                    return rValue;

                }
            }
            catch (Exception ex)
            {
                // Only the exception message is logged. The caller receives 0, which it cannot
                // tell apart from a procedure returning 0.
                getLog().Error("While Email Save " + ex.Message);
                return 0;
            }

        }

        /// <summary>
        /// Builds a comma-separated list of phone numbers. It first takes mobileColumn values from
        /// contact rows in each listed category, then the section_title of each manual entry.
        /// Duplicates are kept and order follows the inputs.
        /// </summary>
        private string getPhonenumbersforVoice(string mobileColumn, string contactBookIds, DataTable cdata, Mobiles[] mEntries)
        {
            string mobilenos = "";

            // An empty id string skips the contact books. contactBookIds and mEntries must not be
            // null, because Length and foreach would throw.
            if (contactBookIds.Length > 0)
            {
                string[] catBookIds = contactBookIds.Split(new char[] { ',' });

                foreach (string catBookId in catBookIds)
                {
                    // Each id must parse as an integer. An empty piece, as in "3,,5", makes
                    // Convert.ToInt32 throw a FormatException.
                    DataRow[] rows = cdata.Select("Category_ID=" + Convert.ToInt32(catBookId), "");

                    foreach (DataRow dr in rows)
                    {
                        mobilenos = mobilenos + dr[mobileColumn].ToString() + ",";
                    }
                }
            }


            // For example, books "3,5" with numbers 111 and 222 in book 3 and 333 in book 5, plus
            // a manual entry "444", build "111,222,333,444," before trimming.
            foreach (Mobiles mEntry in mEntries)
            {
                mobilenos += mEntry.section_title + ",";
            }

            if (mobilenos.Length > 0)
            {
                // Removes the single trailing comma left by the loops. When nothing was added, the
                // result stays "".
                mobilenos = mobilenos.Substring(0, mobilenos.Length - 1);
            }

            return mobilenos;
        }

        /// <summary>
        /// Builds a comma-separated email list the same way as getPhonenumbersforVoice, with the
        /// same rules on ids, order, duplicates and the trailing comma. The only difference is that
        /// it always reads the contact column "Label2".
        /// </summary>
        private string getEmailIDS(string contactBookIds, DataTable cdata, Emails[] emailEntries)
        {
            string emails = "";

            if (contactBookIds.Length > 0)
            {
                string[] catBookIds = contactBookIds.Split(new char[] { ',' });

                foreach (string catBookId in catBookIds)
                {
                    DataRow[] rows = cdata.Select("Category_ID=" + Convert.ToInt32(catBookId), "");

                    foreach (DataRow dr in rows)
                    {
                        // "Label2" is one of the DatabaseCol names ExportToExcel assigns, so the
                        // email addresses must be stored in that column of cdata.
                        emails = emails + dr["Label2"].ToString() + ",";
                    }
                }
            }

            foreach (Emails emailEntry in emailEntries)
            {
                emails += emailEntry.section_title + ",";
            }

            if (emails.Length > 0)
            {
                emails = emails.Substring(0, emails.Length - 1);
            }

            return emails;
        }
    }
}
