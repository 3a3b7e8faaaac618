/*
 * Schedules voice campaigns, reports account balances and checks mobile numbers against registered
 * users as WCF service operations. Recipients come from saved contact categories, from the first
 * sheet of an uploaded .xlsx or .xls workbook, or from a comma-separated list. SendVoiceNew joins
 * all numbers into one string and passes it to a single stored procedure call. SendVoice first
 * creates the campaign row through GetVoiceCampaign_Insert, then adds one transaction row per
 * recipient through InsertVoiceRec, and removes the campaign through OutBox_Delete when category
 * validation fails. Each shown database call opens its own connection from
 * ConnectionClass.GetRemoteSqlConnection.
 */
using log4net;
using FenviTo;
using FenviTo.Database;
using Spire.Xls;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Net.Configuration;
using System.Net.Mail;
using System.Text;
using System.Web;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.IO;
using System.Xml.Serialization;
using NAudio.Wave;
using System.Net.Mime;
using System.Security.Cryptography;

namespace FenviTo
{
    public partial class TorrarelService
    {
        /// <summary>
        /// Collects recipient numbers and queues a voice campaign in one stored procedure call. The
        /// number source depends on type: "cb" reads saved contacts by category, "excel" reads an
        /// uploaded workbook, and any other value except "cbds" treats file as a comma-separated
        /// list. It returns a status string rather than throwing for the no-column and no-number
        /// cases.
        /// </summary>
        [OperationContract]

        public string SendVoiceNew(string type, string pathh,  DateTime scdt, DateTime sctime, string file,  int Emp_ID,string MobileCol)
        {
            getLog().Debug("Voice_link_2: voice");
            string Mobile = "";
            // The schedule is midnight of scdt's day plus sctime's hour and minute, so for an
            // sctime of 14:35:50 it becomes 14:35 on scdt's date and the seconds are dropped.
            DateTime schdTime = System.Convert.ToDateTime(scdt.ToString("yyyy-MM-dd"));
            schdTime = schdTime.AddHours(sctime.Hour).AddMinutes(sctime.Minute);
            if (MobileCol == null) MobileCol = "";
            List<string> mobiles = new List<string>();
            string contactCategory = "",
                   newContacts = "";
            int MobileCount = 0;

            if (type == "cbds")
            {
            }
            // Create DataBase Moile Numbers List
            else if (type == "cb")
            {

                // For "cb", file is a comma-separated category list whose last character is cut
                // off, so "3,7," becomes "3,7". A one-character file leaves an empty string, and
                // Convert.ToInt32 then throws a FormatException.
                string ctlist = file.Substring(0, file.Length - 1);

                DataTable dtc = getContacts_Table(Emp_ID);
                string mCol = "";

                // Only the mCol value that comes back through ref is used here, as the
                // contact-table column that holds phone numbers. The returned text is discarded.
                SMScolumnsReplacement(Emp_ID, "abc", ref mCol);
                if (mCol == "")
                {
                    return "Phone Number's column not found";
                }
                getLog().Debug("Voice_link_mobileCol: " + mCol);

                foreach (string cat in ctlist.Split(','))
                {

                    // Convert.ToInt32 keeps the filter expression numeric, and a category entry
                    // that is not a number throws before any row is selected.
                    DataRow[] drs = dtc.Select("Category_ID=" + Convert.ToInt32(cat) + "", "");
                    foreach (DataRow dr in drs)
                    {
                        // Numbers are appended with a trailing comma, and the final comma is
                        // stripped once all branches finish.
                        Mobile += dr[mCol].ToString() + ",";
                        MobileCount += 1;
                        getLog().Debug("Voice_link_PhoneNumbers: " + Mobile);
                    }
                }

            }
            else if (type == "excel")
            {

                bool isFilter = false;
                string selectedMobileNos = "";
                // A file value of the form "Mobiles~<name>~<n1,n2,...>" turns on filtering. The
                // middle part is the workbook name, and only rows whose mobile cell exactly equals
                // one of the listed numbers are used.
                if (file.StartsWith("Mobiles~"))
                {
                    isFilter = true;
                    string[] files = file.Split('~');
                    file = files[1];
                    selectedMobileNos = files[2];
                    mobiles = selectedMobileNos.Split(',').ToList();
                }
                if (MobileCol == null) MobileCol = "Mobile";
                if (MobileCol == "") MobileCol = "Mobile";
                // Only the file name part is kept, so any directory in the input is dropped and
                // the workbook is always read from the excelUploads folder under the application
                // root.
                file = HttpRuntime.AppDomainAppPath + "excelUploads" + "/" + Path.GetFileName(file);
                Workbook workbook = new Workbook();
                // Only the 2007+ format is loaded here, so a name ending in "xls" throws before
                // any file access. A name ending in ".xlsx" does not match, because it ends in
                // "lsx".
                if (file.EndsWith("xls")) throw new Exception("Excel 97 and 2003 format not supported. Select .xlsx file");
                workbook.LoadFromFile(file, ExcelVersion.Version2007);

                Worksheet sheet = workbook.Worksheets[0];
                DataTable dt = sheet.ExportDataTable();
                bool removed = true;
                // Removes every column whose cells are all null or empty. The break after each
                // removal is required, because changing dt.Columns inside the foreach would
                // invalidate the enumerator. The outer loop restarts the scan until a full pass
                // removes nothing. A sheet with no data rows loses every column, because 0 + 0
                // equals a row count of 0.
                while (removed)
                {
                    removed = false;
                    foreach (DataColumn dc in dt.Columns)
                    {
                        // The column name is wrapped in brackets for a DataTable.Select
                        // expression, with backslash and closing bracket escaped so that names
                        // such as "A]B" still parse.
                        string colExpr = "[" + dc.ColumnName.Replace("\\", "\\\\").Replace("]", "\\]") + "]";
                        if (dt.Select(colExpr + " is null").Length + dt.Select(colExpr + " =''").Length == dt.Rows.Count)
                        {
                            dt.Columns.Remove(dc);
                            removed = true;
                            break;
                        }
                    }
                }

                foreach (DataRow myRo in dt.Rows)
                {
                    bool isSel = true;
                    if (isFilter)
                    {
                        if (mobiles.Contains(myRo[MobileCol].ToString())) isSel = true;
                        else isSel = false;

                    }
                    if (isSel)
                    {
                        string contMobileNumber = "";

                        // contMobileNumber ends up as the row's MobileCol cell. A missing
                        // MobileCol column throws an ArgumentException on the first row that has
                        // at least one column.
                        foreach (DataColumn dc in dt.Columns)
                        {

                            contMobileNumber = myRo[MobileCol].ToString();
                        }
                        // Only values longer than nine characters after trimming are queued, so
                        // "98765" is skipped and "9876543210" is kept. The untrimmed value is what
                        // gets appended.
                        if (contMobileNumber.Trim().Length > 9)
                        {
                            Mobile += contMobileNumber.ToString() + ",";
                            MobileCount += 1;
                        }



                    }
                }
                // When a category is given, a numeric value is used as the category ID. Any other
                // text creates a new category through CC_Insert_DS, and the ID it returns is used.
                // The selected rows are then saved as contacts under that category.
                if (contactCategory != "")
                {
                    int CategoryID;
                    bool isCategoryId = Int32.TryParse(contactCategory, out CategoryID);
                    if (!isCategoryId)
                    {
                        CategoryID = CC_Insert_DS(new EmpType() { Emp_Type = contactCategory, Agency_ID = Emp_ID, OrderNo = 0, Status = "Y" });
                    }

                    // cls holds the employee's configured label names. A spreadsheet column is
                    // copied into the first label slot whose name equals the column name exactly,
                    // and unmatched slots stay empty.
                    Contact_Labels_Properties cls = getContact_Labels(Emp_ID);


                    foreach (DataRow myRo in dt.Rows)
                    {
                        bool isSel = true;
                        if (isFilter)
                        {
                            if (mobiles.Contains(myRo[MobileCol].ToString())) isSel = true;
                            else isSel = false;

                        }
                        if (isSel)
                        {
                            Contact_Labels_Properties cp = new Contact_Labels_Properties();
                            cp.Emp_ID = Emp_ID;
                            cp.Category_Id = CategoryID;

                            cp.Label1 = ""; cp.Label2 = ""; cp.Label3 = ""; cp.Label4 = ""; cp.Label5 = ""; cp.Label6 = ""; cp.Label7 = "";
                            cp.Label8 = ""; cp.Label9 = ""; cp.Label10 = ""; cp.Label11 = ""; cp.Label12 = "";
                            foreach (DataColumn dc in dt.Columns)
                            {
                                if (cls.Label1 == dc.ColumnName) cp.Label1 = myRo[dc.ColumnName].ToString();
                                else if (cls.Label2 == dc.ColumnName) cp.Label2 = myRo[dc.ColumnName].ToString();
                                else if (cls.Label3 == dc.ColumnName) cp.Label3 = myRo[dc.ColumnName].ToString();
                                else if (cls.Label4 == dc.ColumnName) cp.Label4 = myRo[dc.ColumnName].ToString();
                                else if (cls.Label5 == dc.ColumnName) cp.Label5 = myRo[dc.ColumnName].ToString();
                                else if (cls.Label6 == dc.ColumnName) cp.Label6 = myRo[dc.ColumnName].ToString();
                                else if (cls.Label7 == dc.ColumnName) cp.Label7 = myRo[dc.ColumnName].ToString();
                                else if (cls.Label8 == dc.ColumnName) cp.Label8 = myRo[dc.ColumnName].ToString();
                                else if (cls.Label9 == dc.ColumnName) cp.Label9 = myRo[dc.ColumnName].ToString();
                                else if (cls.Label10 == dc.ColumnName) cp.Label10 = myRo[dc.ColumnName].ToString();
                                else if (cls.Label11 == dc.ColumnName) cp.Label11 = myRo[dc.ColumnName].ToString();
                                else if (cls.Label12 == dc.ColumnName) cp.Label12 = myRo[dc.ColumnName].ToString();
                            }

                            // Contacts are saved one row at a time, after the mobile string was
                            // already built, so saving them does not change which numbers are
                            // queued.
                            Contacts_insert(cp);
                        }
                    }
                }
            }
            else
            {
                // Every comma-separated entry is queued and counted as it stands. For example,
                // "a,b," yields three entries, the last one empty, so MobileCount becomes 3.
                foreach (string mobile in file.Split(','))
                {
                    Mobile += mobile + ",";
                    MobileCount += 1;

                }
                // Each "~" entry describes one contact whose fields are separated by a backquote:
                // the first field is a phone number and the later fields are name text.
                mobiles = newContacts.Split('~').ToList();
                if (contactCategory != "")
                {
                    // The category is resolved in the same way as in the spreadsheet branch:
                    // numeric text is used as the ID, and other text creates a new category.
                    int CategoryID;
                    bool isCategoryId = Int32.TryParse(contactCategory, out CategoryID);
                    if (!isCategoryId)
                    {
                        EmpType et = new EmpType();
                        et.Emp_Type = contactCategory;
                        et.Agency_ID = Emp_ID;
                        et.OrderNo = 0;

                        et.Status = "Y";
                        CategoryID = CC_Insert_DS(et);
                    }
                    Contact_Labels_Properties cls = getContact_Labels(Emp_ID);

                    foreach (string myRo in mobiles)
                    {
                        Contact_Labels_Properties cp = new Contact_Labels_Properties();
                        cp.Emp_ID = Emp_ID;
                        cp.Category_Id = CategoryID;

                        cp.Label1 = ""; cp.Label2 = ""; cp.Label3 = ""; cp.Label4 = ""; cp.Label5 = ""; cp.Label6 = ""; cp.Label7 = "";
                        cp.Label8 = ""; cp.Label9 = ""; cp.Label10 = ""; cp.Label11 = ""; cp.Label12 = "";
                        int loopcount = 0;
                        foreach (string collable in myRo.Split('`'))
                        {
                            // The first field goes into the first label slot whose type is
                            // "Mobile".
                            if (loopcount == 0)
                            {
                                if (cls.Label1_Type == "Mobile") cp.Label1 = collable;
                                else if (cls.Label2_Type == "Mobile") cp.Label2 = collable;
                                else if (cls.Label3_Type == "Mobile") cp.Label3 = collable;
                                else if (cls.Label4_Type == "Mobile") cp.Label4 = collable;
                                else if (cls.Label5_Type == "Mobile") cp.Label5 = collable;
                                else if (cls.Label6_Type == "Mobile") cp.Label6 = collable;
                                else if (cls.Label7_Type == "Mobile") cp.Label7 = collable;
                                else if (cls.Label8_Type == "Mobile") cp.Label8 = collable;
                                else if (cls.Label9_Type == "Mobile") cp.Label9 = collable;
                                else if (cls.Label10_Type == "Mobile") cp.Label10 = collable;
                                else if (cls.Label11_Type == "Mobile") cp.Label11 = collable;
                                else if (cls.Label12_Type == "Mobile") cp.Label12 = collable;
                            }
                            else
                            {
                                // Each later field goes into the first label slot whose name
                                // contains "Name". Because every later field targets that same
                                // slot, only the last field is kept.
                                if (cls.Label1.Contains("Name")) cp.Label1 = collable;
                                else if (cls.Label2.Contains("Name")) cp.Label2 = collable;
                                else if (cls.Label3.Contains("Name")) cp.Label3 = collable;
                                else if (cls.Label4.Contains("Name")) cp.Label4 = collable;
                                else if (cls.Label5.Contains("Name")) cp.Label5 = collable;
                                else if (cls.Label6.Contains("Name")) cp.Label6 = collable;
                                else if (cls.Label7.Contains("Name")) cp.Label7 = collable;
                                else if (cls.Label8.Contains("Name")) cp.Label8 = collable;
                                else if (cls.Label9.Contains("Name")) cp.Label9 = collable;
                                else if (cls.Label10.Contains("Name")) cp.Label10 = collable;
                                else if (cls.Label11.Contains("Name")) cp.Label11 = collable;
                                else if (cls.Label12.Contains("Name")) cp.Label12 = collable;
                            }
                            loopcount++;
                        }
                        Contacts_insert(cp);
                    }
                }
            }

            // Each branch adds a trailing comma per number, so an empty string means no number was
            // collected.
            if (Mobile.Length == 0)
            {
                return "Phone Numbers not found";
            }
            else
            {
                // Drops the final trailing comma, so "111,222," is sent as "111,222".
                Mobile = Mobile.Substring(0, Mobile.Length - 1);
                getLog().Debug("Voice_link_PhoneNumbers2: " + Mobile);
                try
                {
                    using (SqlConnection conn = ConnectionClass.GetRemoteSqlConnection())
                    {
                        conn.Open();
                        // The whole recipient list travels in @MobileNos as one comma-separated
                        // string, and the procedure's return value decides success. The campaign
                        // is inserted with status "NS", service provider 1 and one credit.
                        SqlCommand cmd = new SqlCommand("Voice_Campaign_Insert_DS_New", conn);
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.Add("@CampaignID", SqlDbType.Int).Direction = ParameterDirection.Output;
                        cmd.Parameters.AddWithValue("@ServiceProviderID", 1);
                        cmd.Parameters.AddWithValue("@VoiceFile", pathh);
                        cmd.Parameters.AddWithValue("@Agency_ID", Emp_ID);
                        cmd.Parameters.AddWithValue("@TdateTime", DateTime.Now);
                        cmd.Parameters.AddWithValue("@ScheduleDateTime", schdTime);
                        cmd.Parameters.AddWithValue("@Campaign_Status", "NS");
                        cmd.Parameters.AddWithValue("@MobileNos", Mobile);
                        cmd.Parameters.AddWithValue("@No_Credits", 1);
                        cmd.Parameters.Add("@Return", SqlDbType.Int).Direction = ParameterDirection.ReturnValue;
                        cmd.ExecuteNonQuery();
                        int Return = (int)cmd.Parameters["@Return"].Value;
                        getLog().Debug("Voice_link_ReturnValue: " + Return.ToString());
                        // A return value of zero or less is reported as a status string, not as an
                        // exception.
                        if (Return <= 0) return "Campaign ID not generated";

                        Return = (int)cmd.Parameters["@CampaignID"].Value;
                        // The count reflects the numbers collected in this method, not the rows
                        // written by the procedure.
                        return "Transaction Successful " + MobileCount.ToString();
                    }
                }
                catch (Exception ex)
                {
                    // The exception is rewrapped, so callers receive a plain Exception that
                    // carries only the original message and not the original type or stack trace.
                    throw new Exception(ex.Message);
                }
            }
        }

        /// <summary>
        /// Calls a stored procedure that removes a campaign for the given service name, and passes
        /// its return value through unchanged. SendVoice uses it to undo a campaign it has just
        /// created when the contact data fails validation.
        /// </summary>
        [OperationContract]
        public int OutBox_Delete(int CampaignId,string service)
        {
            using (SqlConnection conn = ConnectionClass.GetRemoteSqlConnection())
            {
                conn.Open();

                SqlCommand cmd = new SqlCommand("Belvara_Campaign_Delete", conn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@CampaignID", CampaignId);
                cmd.Parameters.AddWithValue("@Service", service);
                cmd.Parameters.Add("@Return", SqlDbType.Int).Direction = ParameterDirection.ReturnValue;
                cmd.ExecuteNonQuery();
                int Return = (int)cmd.Parameters["@Return"].Value;

                return Return;
            }
        }

        /// <summary>
        /// Creates a campaign header row and returns its new ID when the procedure's return value
        /// is positive. Otherwise it returns that non-positive return value, so a caller can treat
        /// any value above zero as a valid campaign ID.
        /// </summary>
        private int GetVoiceCampaign_Insert(int sp, string SenderID, int Emp_ID, DateTime TdateTime, DateTime ScheduleDateTime, string Campaign_Status)
        {
            using (SqlConnection conn = ConnectionClass.GetRemoteSqlConnection())
            {
                conn.Open();

                SqlCommand cmd = new SqlCommand("Voice_Campaign_Insert", conn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@CampaignID", SqlDbType.Int).Direction = ParameterDirection.Output;
                cmd.Parameters.AddWithValue("@ServiceProviderID", sp);
                cmd.Parameters.AddWithValue("@SenderID", SenderID);
                cmd.Parameters.AddWithValue("@Emp_ID", Emp_ID);
                cmd.Parameters.AddWithValue("@TdateTime", TdateTime);
                cmd.Parameters.AddWithValue("@ScheduleDateTime", ScheduleDateTime);
                cmd.Parameters.AddWithValue("@Campaign_Status", Campaign_Status);
                cmd.Parameters.Add("@Return", SqlDbType.Int).Direction = ParameterDirection.ReturnValue;


                cmd.ExecuteNonQuery();
                int Return = (int)cmd.Parameters["@Return"].Value;
                if (Return > 0) Return = (int)cmd.Parameters["@CampaignID"].Value;
                return Return;
            }
        }

        /// <summary>
        /// Unlike SendVoiceNew, this creates the campaign row first and then inserts one
        /// transaction row per recipient. It returns "Transaction Successful" followed directly by
        /// the number of rows inserted, with no space, for example "Transaction Successful5".
        /// </summary>
        [OperationContract]
        public string SendVoice(string type, string message, string senderID, DateTime scdt, DateTime sctime, string file, int Emp_ID, string MobileCol)
        {
            // The schedule is scdt's date plus sctime's hour and minute, and the seconds are
            // discarded.
            DateTime schdTime = System.Convert.ToDateTime(scdt.ToString("yyyy-MM-dd"));
            schdTime = schdTime.AddHours(sctime.Hour).AddMinutes(sctime.Minute);

            int CampaignID = GetVoiceCampaign_Insert(1, senderID, Emp_ID, DateTime.Now, schdTime, "NS");

            // Any value of zero or less from GetVoiceCampaign_Insert means no campaign exists, so
            // no recipient rows are written.
            if (CampaignID > 0)
            {
                int successCnt = 0;

                if (type == "cb")
                {
                    // The category list has its last character cut off, as in SendVoiceNew, so
                    // "3,7," becomes "3,7".
                    string ctlist = file.Substring(0, file.Length - 1);

                    DataTable dtc = getContacts_Table(Emp_ID);
                    string mCol = "";

                    // The return value is the message after per-contact column substitution, and
                    // mCol is filled with the phone-number column.
                    string contactMessage = SMScolumnsReplacement(Emp_ID, message, ref mCol);
                    if (mCol == "")
                    {
                        // The campaign row already exists at this point, so it is deleted before
                        // the error string is returned.
                        OutBox_Delete(CampaignID, "Voice");
                        return "Mobile Number's column not found";
                    }
                    if (contactMessage == "")
                    {
                        OutBox_Delete(CampaignID, "Voice");
                        return "Blank Message Not valid";
                    }

                    foreach (string ct in ctlist.Split(','))
                    {
                        string contMessage = contactMessage;
                        DataRow[] drs = dtc.Select("Category_ID=" + Convert.ToInt32(ct) + "", "");
                        foreach (DataRow dr in drs)
                        {
                            // Each contact starts again from the shared template. The closing ">>"
                            // keeps "<<Label1>>" from matching inside "<<Label10>>", and a DBNull
                            // cell becomes an empty string.
                            contMessage = contactMessage;
                            contMessage = contMessage.Replace("<<Label1>>", (dr["Label1"] is DBNull ? "" : dr["Label1"].ToString()));
                            contMessage = contMessage.Replace("<<Label2>>", (dr["Label2"] is DBNull ? "" : dr["Label2"].ToString()));
                            contMessage = contMessage.Replace("<<Label3>>", (dr["Label3"] is DBNull ? "" : dr["Label3"].ToString()));
                            contMessage = contMessage.Replace("<<Label4>>", (dr["Label4"] is DBNull ? "" : dr["Label4"].ToString()));
                            contMessage = contMessage.Replace("<<Label5>>", (dr["Label5"] is DBNull ? "" : dr["Label5"].ToString()));
                            contMessage = contMessage.Replace("<<Label6>>", (dr["Label6"] is DBNull ? "" : dr["Label6"].ToString()));
                            contMessage = contMessage.Replace("<<Label7>>", (dr["Label7"] is DBNull ? "" : dr["Label7"].ToString()));
                            contMessage = contMessage.Replace("<<Label8>>", (dr["Label8"] is DBNull ? "" : dr["Label8"].ToString()));
                            contMessage = contMessage.Replace("<<Label9>>", (dr["Label9"] is DBNull ? "" : dr["Label9"].ToString()));
                            contMessage = contMessage.Replace("<<Label10>>", (dr["Label10"] is DBNull ? "" : dr["Label10"].ToString()));
                            contMessage = contMessage.Replace("<<Label11>>", (dr["Label11"] is DBNull ? "" : dr["Label11"].ToString()));
                            contMessage = contMessage.Replace("<<Label12>>", (dr["Label12"] is DBNull ? "" : dr["Label12"].ToString()));
                            // InsertVoiceRec does not store the personalised message, but its
                            // length sets the credit count. A message of 170 characters therefore
                            // costs 2 credits.
                            short ret = InsertVoiceRec(CampaignID, dr[mCol].ToString(), contMessage);
                            if (ret == 1) successCnt++;

                        }
                    }

                }
                else if (type == "excel")
                {
                    // The path is rebuilt from the file name alone inside excelUploads. Here
                    // ".xls" names are opened in the 97-2003 format, and every other name in the
                    // 2007+ format.
                    file = HttpRuntime.AppDomainAppPath + "excelUploads" + "/" + Path.GetFileName(file);
                    Workbook workbook = new Workbook();
                    if (file.EndsWith("xls")) workbook.LoadFromFile(file, ExcelVersion.Version97to2003);
                    else workbook.LoadFromFile(file, ExcelVersion.Version2007);

                    Worksheet sheet = workbook.Worksheets[0];
                    DataTable dt = sheet.ExportDataTable();
                    bool removed = true;
                    // Removes all-empty columns one at a time until a pass removes nothing,
                    // restarting after each removal so the column collection is never changed
                    // during enumeration.
                    while (removed)
                    {
                        removed = false;
                        foreach (DataColumn dc in dt.Columns)
                        {
                            string colExpr = "[" + dc.ColumnName.Replace("\\", "\\\\").Replace("]", "\\]") + "]";
                            if (dt.Select(colExpr + " is null").Length + dt.Select(colExpr + " =''").Length == dt.Rows.Count)
                            {
                                dt.Columns.Remove(dc);
                                removed = true;
                                break;
                            }
                        }
                    }

                    foreach (DataRow myRo in dt.Rows)
                    {
                        string contactMessage = message;
                        string contMobileNumber = "";

                        foreach (DataColumn dc in dt.Columns)
                        {
                            // Every "<<ColumnName>>" placeholder is replaced with that row's cell.
                            // For a column "Name" holding "Ravi", "Hi <<Name>>" becomes "Hi Ravi".
                            contactMessage = contactMessage.Replace("<<" + dc.ColumnName.ToString() + ">>", myRo[dc.ColumnName].ToString());
                            contMobileNumber = myRo[MobileCol].ToString();
                        }
                        // Rows whose mobile value has nine or fewer characters after trimming are
                        // skipped silently and not counted.
                        if (contMobileNumber.Trim().Length > 9)
                        {
                            short ret = InsertVoiceRec(CampaignID, contMobileNumber, contactMessage);
                            if (ret == 1) successCnt++;
                        }
                    }
                }
                else
                {

                    // Each comma-separated entry is inserted as it stands with the unchanged
                    // message, including an empty entry after a trailing comma.
                    foreach (string mobile in file.Split(','))
                    {
                        short ret = InsertVoiceRec(CampaignID, mobile, message);
                        if (ret == 1) successCnt++;

                    }
                }
                return "Transaction Successful" + successCnt;
            }
            else
            {
                return "Campaign ID not generated";
            }
        }

        /// <summary>
        /// Copies the contact-label setup of the employee returned by getEmpID(AgencyID) to Emp_ID.
        /// It returns 1 when exactly one row was inserted, and 0 when nothing was inserted,
        /// including when the source employee has no label row.
        /// </summary>
        private short AgencyContactLabels(int AgencyID,int Emp_ID)
        {
            int FromEmpID = getEmpID(AgencyID);
            int ret = 0;
            using (SqlConnection conn = ConnectionClass.GetRemoteSqlConnection())
            {
                conn.Open();
                DataTable dt = new DataTable();

                SqlDataAdapter da = new SqlDataAdapter();
                SqlCommand selectCmd = new SqlCommand("select Emp_ID,Label1,Label1_Type,Label2,Label2_Type,Label3,Label3_Type,Label4,Label4_Type,Label5,Label5_Type,Label6,Label6_Type,Label7,Label7_Type,Label8,Label8_Type,Label9,Label9_Type,Label10,Label10_Type,Label11,Label11_Type,Label12,Label12_Type from Contact_Labels where Emp_ID=@Emp_ID");
                selectCmd.Parameters.AddWithValue("@Emp_ID", FromEmpID);
                selectCmd.Connection = conn;
                da.SelectCommand = selectCmd;
                da.Fill(dt);
                // Only the first returned row is copied if several exist.
                DataRow[] drs = dt.Select("", "");
                if (drs.Length > 0)
                {
                    SqlCommand cmd = new SqlCommand("insert into Contact_Labels(Label1,Label1_Type,Label2,Label2_Type,Label3,Label3_Type,Label4,Label4_Type,Label5,Label5_Type,Label6,Label6_Type,Label7,Label7_Type,Label8,Label8_Type,Label9,Label9_Type,Label10,Label10_Type,Label11,Label11_Type,Label12,Label12_Type,Emp_ID) values(@p1,@p2,@p3,@p4,@p5,@p6,@p7,@p8,@p9,@p10,@p11,@p12,@p13,@p14,@p15,@p16,@p17,@p18,@p19,@p20,@p21,@p22,@p23,@p24,@Emp_ID)", conn);
                    // Index 0 of the selected row is Emp_ID, so indexes 1 to 24 line up with the
                    // twelve name and type pairs in the same order as the insert's column list.
                    // DBNull cells become empty strings through ToString.
                    for (int i = 1; i <= 24; i++)
                    {
                        cmd.Parameters.AddWithValue("@p" + i, drs[0][i].ToString());
                    }
                    cmd.Parameters.AddWithValue("@Emp_ID", Emp_ID);
                    ret = cmd.ExecuteNonQuery();
                }
                if (ret == 1) return 1;

                return 0;
            }
        }

        /// <summary>
        /// Writes one SMS transaction row with status "NS" and logs the number and message.
        /// </summary>
        private short InsertSMSRec(int CampaignID, string mobileNo, string msg)
        {
            // Credits are one per started block of 160 characters: 160 gives 1, 161 gives 2, and
            // an empty message gives 0.
            decimal SMScount = Math.Ceiling(Convert.ToDecimal(msg.Length) / 160);
            using (SqlConnection conn = ConnectionClass.GetRemoteSqlConnection())
            {
                conn.Open();

                SqlCommand cmd = new SqlCommand("insert into SMS_Campaign_Trans(CampaignID,DeliveryStatus,MobileNo,Message,No_Credits) values(@CampaignID,@DeliveryStatus,@MobileNo,@Message,@No_Credits)", conn);
                cmd.Parameters.AddWithValue("@CampaignID", CampaignID);
                cmd.Parameters.AddWithValue("@DeliveryStatus", "NS");

                cmd.Parameters.AddWithValue("@MobileNo", mobileNo);
                cmd.Parameters.AddWithValue("@Message", msg);
                cmd.Parameters.AddWithValue("@No_Credits", SMScount);
                int ret = cmd.ExecuteNonQuery();
                getLog().Debug("InsertSMSRec_Inside:  myRo[mobileCol].ToString()" + mobileNo.ToString() + "ContactMessage" + msg);

                if (ret == 1) return 1;

                return 0;
            }
        }

        /// <summary>
        /// Writes one voice transaction row with status "NS". The message text is not stored, and
        /// it is used only to derive the credit count.
        /// </summary>
        private short InsertVoiceRec(int CampaignID, string mobileNo, string msg)
        {
            // Uses the same per-160-character rule as SMS, so a 321-character message gives
            // ceil(2.00625) = 3 credits.
            decimal SMScount = Math.Ceiling(Convert.ToDecimal(msg.Length) / 160);
            using (SqlConnection conn = ConnectionClass.GetRemoteSqlConnection())
            {
                conn.Open();

                SqlCommand cmd = new SqlCommand("insert into Voice_Campaign_Trans(CampaignID,DeliveryStatus,MobileNo,No_Credits) values(@CampaignID,@DeliveryStatus,@MobileNo,@No_Credits)", conn);
                cmd.Parameters.AddWithValue("@CampaignID", CampaignID);
                cmd.Parameters.AddWithValue("@DeliveryStatus", "NS");
                cmd.Parameters.AddWithValue("@MobileNo", mobileNo);
                cmd.Parameters.AddWithValue("@No_Credits", SMScount);
                int ret = cmd.ExecuteNonQuery();
                // Callers count a recipient as successful only when this returns 1, meaning
                // exactly one row was inserted.
                if (ret == 1) return 1;

                return 0;
            }
        }
        

        /// <summary>
        /// Returns the SMS balance from the procedure's return value, or 0 when that value is null.
        /// IsNegative receives the one-character output flag, or "N" when the procedure leaves it
        /// null.
        /// </summary>
        [OperationContract]
        public int GetSMSBalance(int Agency_ID, out string IsNegative)
        {
            try
            {
                using (SqlConnection conn = ConnectionClass.GetRemoteSqlConnection())
                {
                    conn.Open();
                    SqlCommand cmd = new SqlCommand("Get_SMS_Balance", conn);
                    cmd.CommandType = CommandType.StoredProcedure;
                    // CommandTimeout is measured in seconds.
                    cmd.CommandTimeout = 10000;
                    cmd.Parameters.AddWithValue("@Agency_ID", Agency_ID);
                    cmd.Parameters.Add("@IsNegative", SqlDbType.NChar, 1).Direction = ParameterDirection.Output;
                    cmd.Parameters.Add("@ReturnValue", SqlDbType.Int).Direction = ParameterDirection.ReturnValue;
                    cmd.ExecuteNonQuery();
                    Object io = cmd.Parameters["@IsNegative"].Value;
                    if (io is DBNull) IsNegative = "N";
                    else if (io == null) IsNegative = "N";
                    else IsNegative = io.ToString();

                    Object o = cmd.Parameters["@ReturnValue"].Value;

                    if (o is DBNull) return 0;
                    else if (o == null) return 0;
                    else
                        return Convert.ToInt32(o);
                }
            }
            catch (Exception ex)
            {
                // The failure is logged before the rethrow, which keeps only the message.
                getLog().Error("bal_error: " + ex.Message);
                throw new Exception(ex.Message);
            }

        }

        /// <summary>
        /// Runs four balance procedures one after another on one open connection. The SMS balance
        /// is returned, and the voice, WhatsApp and email balances come back through the out
        /// parameters.
        /// </summary>
        [OperationContract]
        public int GetALLBalance(int Agency_ID, out int WhatsAppBal,out int VoiceBal, out int EmailBal)
        {
            try
            {
                using (SqlConnection conn = ConnectionClass.GetRemoteSqlConnection())
                {
                    conn.Open();
                    SqlCommand cmd = new SqlCommand("Get_SMS_Balance", conn);
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandTimeout = 10000;
                    cmd.Parameters.AddWithValue("@Agency_ID", Agency_ID);
                    cmd.Parameters.Add("@IsNegative", SqlDbType.NChar, 1).Direction = ParameterDirection.Output;
                    cmd.Parameters.Add("@ReturnValue", SqlDbType.Int).Direction = ParameterDirection.ReturnValue;
                    cmd.ExecuteNonQuery();
                    // Each procedure's @IsNegative output is set up but never read here, and only
                    // the return values are kept.
                    Object io = cmd.Parameters["@ReturnValue"].Value;

                    cmd = new SqlCommand("Get_Voice_Balance", conn);
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandTimeout = 10000;
                    cmd.Parameters.AddWithValue("@Agency_ID", Agency_ID);
                    cmd.Parameters.Add("@IsNegative", SqlDbType.NChar, 1).Direction = ParameterDirection.Output;
                    cmd.Parameters.Add("@ReturnValue", SqlDbType.Int).Direction = ParameterDirection.ReturnValue;
                    cmd.ExecuteNonQuery();
                    Object v = cmd.Parameters["@ReturnValue"].Value;

                    cmd = new SqlCommand("Get_WhatsApp_Balance", conn);
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandTimeout = 10000;
                    cmd.Parameters.AddWithValue("@Agency_ID", Agency_ID);
                    cmd.Parameters.Add("@IsNegative", SqlDbType.NChar, 1).Direction = ParameterDirection.Output;
                    cmd.Parameters.Add("@ReturnValue", SqlDbType.Int).Direction = ParameterDirection.ReturnValue;
                    cmd.ExecuteNonQuery();
                    Object w = cmd.Parameters["@ReturnValue"].Value;

                    cmd = new SqlCommand("Get_Email_Balance", conn);
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandTimeout = 10000;
                    cmd.Parameters.AddWithValue("@Agency_ID", Agency_ID);
                    cmd.Parameters.Add("@IsNegative", SqlDbType.NChar, 1).Direction = ParameterDirection.Output;
                    cmd.Parameters.Add("@ReturnValue", SqlDbType.Int).Direction = ParameterDirection.ReturnValue;
                    cmd.ExecuteNonQuery();
                    Object em = cmd.Parameters["@ReturnValue"].Value;

                    // Convert.ToInt32 maps null to 0 but throws for DBNull. Only the SMS value
                    // returned below is checked for DBNull first.
                    WhatsAppBal = Convert.ToInt32(w);
                    EmailBal = Convert.ToInt32(em);
                    VoiceBal = Convert.ToInt32(v);
                    if (io is DBNull) return 0;
                    else if (io == null) return 0;
                    else
                        return Convert.ToInt32(io);
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }

        }

        /// <summary>
        /// Adds up the contact counts for each category ID in a comma-separated list. Empty entries
        /// are skipped, so "3,7," counts categories 3 and 7, and an empty string returns 0.
        /// </summary>
        [OperationContract]
        public int GetContactCount(int Emp_ID,string CategoryIds)
        {
            try
            {
                int RetCount = 0;
                using (SqlConnection conn = ConnectionClass.GetRemoteSqlConnection())
                {
                    conn.Open();
                    foreach (string cat in CategoryIds.Split(','))
                    {
                        if (cat != "")
                        {
                            // A new command is built per category on the same open connection. The
                            // category text is sent as a string parameter and compared with
                            // Category_ID by the database.
                            SqlCommand cmd = new SqlCommand("select count(*) from ContactsList where Emp_ID=@Emp_ID and Category_ID=@Category_ID", conn);
                            cmd.Parameters.AddWithValue("@Emp_ID", Emp_ID);
                            cmd.Parameters.AddWithValue("@Category_ID", cat);
                            Object o = cmd.ExecuteScalar();

                            if (o is DBNull) RetCount = RetCount;
                            else if (o == null) RetCount = RetCount;
                            else RetCount += Convert.ToInt32(o);
                        }
                    }


                }

                return RetCount;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }

        }

        /// <summary>
        /// The result encodes three outcomes. A positive or other non-negative value read from
        /// UserMaster is the Emp_ID of the registered user. -1 means an OTP was generated and
        /// stored. 0 means the OTP procedure returned zero or less. With Forgot equal to "Y", the
        /// lookup is skipped and an OTP is always issued.
        /// </summary>
        [OperationContract]
        public int VilidateMobile(string MobileNo,string Forgot)
        {
            try
            {
                if (Forgot == "Y") return -GetOTP(MobileNo);
                using (SqlConnection conn = ConnectionClass.GetRemoteSqlConnection())
                {
                    conn.Open();
                    SqlCommand cmd = new SqlCommand("select Emp_ID from UserMaster where MobileNumber=@MobileNumber", conn);
                    // A null number is sent as DBNull, because a parameter whose value is null
                    // raises an error when the command runs.
                    cmd.Parameters.AddWithValue("@MobileNumber", (object)MobileNo ?? DBNull.Value);
                    Object o = cmd.ExecuteScalar();
                    // An unregistered number gets an OTP, and the negated GetOTP result (1 becomes
                    // -1) keeps this outcome apart from an Emp_ID.
                    if (o is DBNull) return -GetOTP(MobileNo);
                    else if (o == null) return -GetOTP(MobileNo);
                    else
                        return Convert.ToInt32(o);
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
        /// <summary>
        /// Generates a six-digit code, stores it against the mobile number through OPT_Insert, and
        /// returns 1 when the procedure's return value is positive, otherwise 0. The code itself is
        /// never returned to the caller.
        /// </summary>
        private int GetOTP(string MobileNo)
        {

            int rnd;
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                byte[] bytes = new byte[4];
                rng.GetBytes(bytes);
                // The random unsigned value modulo 899999 lies between 0 and 899998, so the code
                // falls between 100000 and 999998 and always has six digits.
                rnd = 100000 + (int)(BitConverter.ToUInt32(bytes, 0) % 899999);
            }
            try
            {
                using (SqlConnection conn = ConnectionClass.GetRemoteSqlConnection())
                {
                    conn.Open();
                    SqlCommand cmd = new SqlCommand("OPT_Insert", conn);
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@Mobile", MobileNo);
                    cmd.Parameters.AddWithValue("@OTP", rnd);
                    cmd.Parameters.Add("@Return", SqlDbType.Int).Direction = ParameterDirection.ReturnValue;
                    cmd.ExecuteNonQuery();

                    int Return = (int)cmd.Parameters["@Return"].Value;
                    if (Return > 0) return 1;
                    return 0;
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
        /// <summary>
        /// Returns true when no UserMaster row has this mobile number, and false when a matching
        /// row has a non-null Emp_ID.
        /// </summary>
        private bool IsNewMobile(string MobileNo)
        {
            try
            {
                using (SqlConnection conn = ConnectionClass.GetRemoteSqlConnection())
                {
                    conn.Open();
                    SqlCommand cmd = new SqlCommand("select Emp_ID from UserMaster where MobileNumber=@MobileNumber", conn);
                    cmd.Parameters.AddWithValue("@MobileNumber", (object)MobileNo ?? DBNull.Value);
                    Object o = cmd.ExecuteScalar();
                    if (o is DBNull) return true;
                    else if (o == null) return true;
                    else
                        return false;
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

    }
}
