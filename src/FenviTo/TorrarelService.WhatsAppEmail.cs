/*
 * Queues WhatsApp and email campaign messages and reads email and voice balances, all through SQL
 * Server. Each send operation first creates a campaign through a stored procedure to get a
 * campaign ID. It then collects recipients from one of three sources, chosen by `type`: contact
 * categories, an uploaded .xlsx sheet, or a comma-separated list. It adds one pending row per
 * recipient and returns a text summary holding the number of inserts that reported success. The
 * balance operations call a procedure and turn its output parameter and return value into a flag
 * and an integer, using "N" and 0 when the database gives null.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.ServiceModel;
using System.Data.SqlClient;
using System.Web;
using System.Web.Mail;
using Spire.Xls;
using System.IO;
using System.Net.Mail;

namespace FenviTo
{
    [ServiceContract(Namespace = "")]
    [SilverlightFaultBehavior]
    [System.ServiceModel.Activation.AspNetCompatibilityRequirements(RequirementsMode = System.ServiceModel.Activation.AspNetCompatibilityRequirementsMode.Allowed)]
    public partial class TorrarelService
    {
        /// <summary>
        /// Builds a WhatsApp campaign and one queued record per recipient. `file` carries category
        /// IDs, an uploaded sheet name or a list of numbers, depending on `type`. The result is an
        /// error text, or "Transaction Successful " followed by the count of `InsertWhatsAppRec`
        /// calls that returned 1.
        /// </summary>
        [OperationContract]
        public string SendWhatsAppNew(string type, string message, string pathh, DateTime scdt, DateTime sctime, string file, int Emp_ID, string MobileCol)
        {
            getLog().Debug("WhatsApp_Insert_11: entered");
            // The date is formatted and parsed back to drop its time of day. Then only the hour
            // and minute of `sctime` are added. For example, an `sctime` of 14:35:50 schedules at
            // 14:35 on `scdt`'s day, and the seconds are lost.
            DateTime dt = Convert.ToDateTime(scdt.ToString("yyyy-MM-dd"));
            dt = dt.AddHours(sctime.Hour).AddMinutes(sctime.Minute);
            int CampaignID;
            short flag;
            // A null column name becomes empty here. So the excel branch's later null check never
            // fires, and only its empty check applies the "Mobile" default.
            if (MobileCol == null)
                MobileCol = "";
            bool isFilter = false;
            List<string> selectedMobiles = new List<string>();
            string selectedMobileNos = "";
            // The campaign row is created before any input is checked. The early returns in the
            // "cb" branch remove it again with `OutBox_Delete`.
            CampaignID = GetWhatsAppCampaign_Insert(1, Emp_ID, DateTime.Now, dt, "NS");
            if (CampaignID <= 0)
            {
                return "Campaign ID not generated";
            }
            int count = 0;
            // "cbds" does nothing and falls through to the success text with a count of 0.
            if (type == "cbds")
            {
            }
            else if (type == "cb")
            {
                getLog().Debug("WhatsApp_Insert_type: " + type + "CatID before" + file);
                // `file` is expected to end in one separator character, which is cut off. For
                // example, "3,7," becomes "3,7". An empty `file` throws
                // `ArgumentOutOfRangeException`, because the length passed is -1.
                string cat_ids = file.Substring(0, file.Length - 1);
                getLog().Debug("WhatsApp_Insert_catIDs: " + cat_ids);
                DataTable dt_contacts = getContacts_Table(Emp_ID);
                DataRow[] dr;
                string mobileColumnName = "";
                getLog().Debug("WhatsApp_Insert_blankmessage1: " + mobileColumnName);
                // The returned text becomes the per-contact template. The ref argument names the
                // column that phone numbers are read from, and an empty name aborts the campaign
                // below.
                string message_final = SMScolumnsReplacement(Emp_ID, message, ref mobileColumnName);
                if (mobileColumnName == "")
                {
                    getLog().Debug("WhatsApp_Insert_blankmessage2: " + mobileColumnName);
                    OutBox_Delete(CampaignID, "WhatsApp");
                    return "Mobile Number's column not found";
                }
                // An empty template is accepted only when `pathh` holds a non-empty path, so that
                // each record still carries something to send.
                if (message_final == "")
                {
                    if (pathh == null || pathh == "" || pathh.Length == 0)
                    {
                        OutBox_Delete(CampaignID, "WhatsApp");
                        return "Blank Message Not valid";
                    }
                }
                foreach (string cat_id in cat_ids.Split(','))
                {
                    getLog().Debug("WhatsApp_Insert_blankmessage3: " + mobileColumnName);
                    string message_modified = message_final;
                    // Each category ID goes through `Convert.ToInt32` before it is put into the
                    // filter. A non-numeric entry such as "a" throws `FormatException` instead of
                    // altering the expression.
                    dr = dt_contacts.Select("Category_ID=" + Convert.ToInt32(cat_id), "");
                    foreach (DataRow row in dr)
                    {
                        // The template is reset for every contact, so one contact's substituted
                        // values never carry over to the next.
                        message_modified = message_final;
                        if (message_final != null && message_final != "")
                        {
                            // The twelve placeholders <<Label1>> to <<Label12>> are filled from
                            // the columns of the same names, and DBNull becomes an empty string.
                            // The contacts table must contain all twelve columns, or the indexer
                            // throws.
                            message_modified = message_modified.Replace("<<Label1>>", (row["Label1"] is DBNull ? "" : row["Label1"].ToString()));
                            message_modified = message_modified.Replace("<<Label2>>", (row["Label2"] is DBNull ? "" : row["Label2"].ToString()));
                            message_modified = message_modified.Replace("<<Label3>>", (row["Label3"] is DBNull ? "" : row["Label3"].ToString()));
                            message_modified = message_modified.Replace("<<Label4>>", (row["Label4"] is DBNull ? "" : row["Label4"].ToString()));
                            message_modified = message_modified.Replace("<<Label5>>", (row["Label5"] is DBNull ? "" : row["Label5"].ToString()));
                            message_modified = message_modified.Replace("<<Label6>>", (row["Label6"] is DBNull ? "" : row["Label6"].ToString()));
                            message_modified = message_modified.Replace("<<Label7>>", (row["Label7"] is DBNull ? "" : row["Label7"].ToString()));
                            message_modified = message_modified.Replace("<<Label8>>", (row["Label8"] is DBNull ? "" : row["Label8"].ToString()));
                            message_modified = message_modified.Replace("<<Label9>>", (row["Label9"] is DBNull ? "" : row["Label9"].ToString()));
                            message_modified = message_modified.Replace("<<Label10>>", (row["Label10"] is DBNull ? "" : row["Label10"].ToString()));
                            message_modified = message_modified.Replace("<<Label11>>", (row["Label11"] is DBNull ? "" : row["Label11"].ToString()));
                            message_modified = message_modified.Replace("<<Label12>>", (row["Label12"] is DBNull ? "" : row["Label12"].ToString()));
                        }
                        getLog().Debug("WhatsApp_Insert_2: " + row[mobileColumnName].ToString() + "path" + pathh + "ContactMessage" + message_modified);
                        // A DBNull number turns into an empty string and is still passed to the
                        // insert.
                        flag = InsertWhatsAppRec(CampaignID, row[mobileColumnName].ToString(), pathh, message_modified);
                        if (flag == 1)
                            count++;
                    }
                }
            }
            else if (type == "excel")
            {
                // A file value shaped "Mobiles~name~n1,n2" turns on filtering. Part 1 is the sheet
                // name and part 2 the numbers to keep. Numbers are matched as exact strings with
                // no trimming, so " n2" would not match "n2".
                if (file.StartsWith("Mobiles~"))
                {
                    isFilter = true;
                    string[] arr = file.Split('~');
                    file = arr[1];
                    selectedMobileNos = arr[2];
                    selectedMobiles = selectedMobileNos.Split(',').ToList();
                }
                if (MobileCol == null)
                    MobileCol = "Mobile";
                if (MobileCol == "")
                    MobileCol = "Mobile";
                // `Path.GetFileName` removes any directory part. Only a file directly inside the
                // application's excelUploads folder can be loaded.
                file = System.Web.HttpRuntime.AppDomainAppPath + "excelUploads" + "/" + Path.GetFileName(file);
                Workbook book = new Workbook();

                // The suffix check is case-sensitive, so ".XLS" reaches the loader as if it were
                // .xlsx.
                if (file.EndsWith("xls"))
                    throw new Exception("Excel 97 and 2003 format not supported. Select .xlsx file");
                book.LoadFromFile(file, ExcelVersion.Version2007);
                Spire.Xls.Worksheet sheet = book.Worksheets[0];

                // Only the first worksheet is read. Any other sheets in the workbook are ignored.
                DataTable dt_excel = sheet.ExportDataTable();

                // Removes every column whose cells are all null or empty. The scan restarts after
                // each removal, because changing `Columns` during a `foreach` would break the
                // enumeration. With zero rows, 0 + 0 equals the row count of 0, so every column is
                // removed.
                bool removed = true;
                while (removed)
                {
                    removed = false;
                    foreach (DataColumn dc in dt_excel.Columns)
                    {
                        // The column name is bracketed, with backslashes and closing brackets
                        // escaped. This lets names containing spaces or "]" work inside
                        // `DataTable.Select` expressions.
                        string colExpr = "[" + dc.ColumnName.Replace("\\", "\\\\").Replace("]", "\\]") + "]";
                        // A cell of only whitespace is neither null nor '' here. So it keeps its
                        // column alive.
                        if (dt_excel.Select(colExpr + " is null").Length + dt_excel.Select(colExpr + " =''").Length == dt_excel.Rows.Count)
                        {
                            dt_excel.Columns.Remove(dc);
                            removed = true;
                            break;
                        }
                    }
                }
                foreach (DataRow dr in dt_excel.Rows)
                {
                    bool check = true;
                    if (isFilter)
                    {
                        // When filtering is on, only rows whose mobile cell text is in the
                        // selected list go on to be queued.
                        if (selectedMobiles.Contains(dr[MobileCol].ToString()))
                            check = true;
                        else
                            check = false;
                    }
                    
                        if (check)
                        {
                            string message_richtext = message;
                            string mobileNo = "";
                            foreach (DataColumn dc in dt_excel.Columns)
                            {
                                // Every surviving column can act as a placeholder. For example, a
                                // column "Name" replaces "<<Name>>" with that row's value.
                                message_richtext = message_richtext.Replace("<<" + dc.ColumnName.ToString() + ">>", dr[dc.ColumnName].ToString());
                                mobileNo = dr[MobileCol].ToString();
                            }
                            // Numbers under 10 characters after trimming are skipped, so "98765"
                            // is dropped. The untrimmed value is what gets inserted.
                            if (mobileNo.Trim().Length < 10)
                                continue;
                            flag = InsertWhatsAppRec(CampaignID, mobileNo, pathh, message_richtext);
                            if (flag == 1)
                                count++;
                        }
                  
                }

            }
            else
            {
                getLog().Debug("WhatsTying_Send_4: " + file);

                // Any other `type` treats `file` as comma-separated numbers. Each entry is trimmed
                // and inserted with the message unchanged, with no length check.
                foreach (string mob in file.Split(','))
                {
                    flag = InsertWhatsAppRec(CampaignID, mob.Trim(), pathh, message);
                    if (flag == 1)
                        count++;
                }

            }
            
            return "Transaction Successful " + count.ToString();
        }
        
        /// <summary>
        /// Reads an agency's email balance through Get_Email_Balance. The procedure's return value
        /// becomes the result and its one-character output becomes `IsNegative`.
        /// </summary>
        [OperationContract]
        public int GetEmailBalance(int Agency_ID, out string IsNegative)
        {
            try
            {
                using (SqlConnection cnn = Database.ConnectionClass.GetRemoteSqlConnection())
                {
                    cnn.Open();
                    SqlCommand Cmd = new SqlCommand("Get_Email_Balance", cnn);
                    Cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    // `CommandTimeout` is in seconds, so this allows up to 10000 seconds.
                    Cmd.CommandTimeout = 10000;
                    Cmd.Parameters.AddWithValue("@Agency_ID", Agency_ID);

                    Cmd.Parameters.Add("@IsNegative", SqlDbType.NChar, 1).Direction = ParameterDirection.Output;
                    Cmd.Parameters.Add("@ReturnValue", SqlDbType.Int).Direction = ParameterDirection.ReturnValue;
                    Cmd.ExecuteNonQuery();
                    object ot = Cmd.Parameters["@IsNegative"].Value;
                    // A null or DBNull flag is reported as "N".
                    if (ot is DBNull)
                        IsNegative = "N";
                    else if (ot == null)
                        IsNegative = "N";
                    else
                        IsNegative = ot.ToString();

                    object ot1 = Cmd.Parameters["@ReturnValue"].Value;
                    if (ot1 is DBNull)
                        return 0;
                    else if (ot1 == null)
                        return 0;
                    else
                        return Convert.ToInt32(ot1);
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and rethrown as a new `Exception` with only the message.
                // The original type and stack trace do not reach the caller.
                getLog().Error("bal_error: " + ex.Message);
                throw new Exception(ex.Message);
            }
        }
        /// <summary>
        /// Email counterpart of `SendWhatsAppNew`. The message, template ID, sender and subject are
        /// stored once on the campaign row. Each recipient row holds only an address.
        /// </summary>
        [OperationContract]
        public string SendEmailNew(string type, string message, int TemplateID, DateTime scdt, DateTime sctime, string file, int Emp_ID,

            string MobileCol, string From_Email, string From_Name, string Subject)
        {
            DateTime dt = Convert.ToDateTime(scdt.ToString("yyyy-MM-dd"));
            dt = dt.AddHours(sctime.Hour).AddMinutes(sctime.Minute);
            int CampaignID;
           
            List<string> selectedMobiles = new List<string>();

            CampaignID = GetEmailCampaign_Insert(1, TemplateID, Emp_ID, DateTime.Now, dt, "NS", message, From_Email, From_Name, Subject);
            if (CampaignID <= 0)
            {
                return "Campaign ID not generated";
            }
            int count = 0;

            if (type == "cbds")
            {
            }
            else if (type == "cb")
            {
                getLog().Debug("enterCB:  email column ");
                string cat_ids = file.Substring(0, file.Length - 1);
                DataTable dt_contacts = getContacts_Table(Emp_ID);
                DataRow[] dr;


                string emailColumnName = "";

                // Here the returned text is used only to reject an empty message. The substituted
                // text is not stored per recipient, and `emailColumnName` picks the address
                // column.
                string message_final = EmailcolumnsReplacement(Emp_ID, message, ref emailColumnName);
                getLog().Debug("SMS_Insert_cb2: email column " + emailColumnName);
                if (emailColumnName == "")
                {
                    OutBox_Delete(CampaignID, "Email");
                    return "Email Address column not found";

                }
                if (message_final == "")
                {
                    OutBox_Delete(CampaignID, "Email");
                    return "Blank Message Not valid";
                }
                foreach (string cat_id in cat_ids.Split(','))
                {
                    dr = dt_contacts.Select("Category_ID=" + Convert.ToInt32(cat_id), "");
                    foreach (DataRow row in dr)
                    {
                        short flag = 0;
                        getLog().Debug("SMS_Insert_mo2:  email address " + row[emailColumnName].ToString());
                        // Only non-empty addresses are inserted. A DBNull cell yields an empty
                        // string, so the row is skipped and not counted.
                        if (row[emailColumnName].ToString() != "" & row[emailColumnName].ToString() != null)
                        {
                            if (row[emailColumnName].ToString().Length > 0)
                                flag = InsertEmailRec(CampaignID, row[emailColumnName].ToString());
                        }
                        if (flag == 1)
                            count++;
                    }
                }
            }
            else if (type == "excel")
            {
                // The `MobileCol` argument is overwritten, so the sheet must have a column named
                // "Email" or the indexer throws. Unlike the WhatsApp path, there is no row filter,
                // blank-column removal or placeholder substitution.
                MobileCol = "Email";
                file = System.Web.HttpRuntime.AppDomainAppPath + "excelUploads" + "/" + Path.GetFileName(file);
                Workbook book = new Workbook();

                if (file.EndsWith("xls"))
                    throw new Exception("Excel 97 and 2003 format not supported. Select .xlsx file");
                book.LoadFromFile(file, ExcelVersion.Version2007);
                Spire.Xls.Worksheet sheet = book.Worksheets[0];

                DataTable dt_excel = sheet.ExportDataTable();

                foreach (DataRow dr in dt_excel.Rows)
                {
                    string email = dr[MobileCol].ToString();
                    short flag = 0;
                    if (email.ToString() != "" & email.ToString() != null)
                    {
                        if (email.Length > 0)
                            flag = InsertEmailRec(CampaignID, email);
                    }
                    if (flag == 1)
                        count++;
                }
            }
            else
            {

                // Any other `type` treats `file` as comma-separated addresses. Each non-empty
                // entry is trimmed before insertion.
                foreach (string email in file.Split(','))
                {
                    short flag = 0;
                    if (email.ToString() != "" & email.ToString() != null)
                        flag = InsertEmailRec(CampaignID, email.Trim());
                    if (flag == 1)
                        count++;
                }
            }
            return "Transaction Successful " + count.ToString();
        }

        



        

        private int GetEmailCampaign_Insert(int sp, int TemplateID, int Emp_ID, DateTime TdateTime, DateTime ScheduleDateTime
            , string Campaign_Status,string message,string From_Email,string From_Name,string Subject)
        {
            try
            {
                using (SqlConnection cnn = Database.ConnectionClass.GetRemoteSqlConnection())
                {
                    cnn.Open();
                    SqlCommand Cmd = new SqlCommand("Email_Campaign_Insert_New", cnn);
                    Cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    Cmd.Parameters.Add("@CampaignID", SqlDbType.Int).Direction = ParameterDirection.Output;
                    Cmd.Parameters.AddWithValue("@ServiceProviderID", sp);
                    Cmd.Parameters.AddWithValue("@TemplateID", TemplateID);
                    Cmd.Parameters.AddWithValue("@Emp_ID", Emp_ID);
                    Cmd.Parameters.AddWithValue("@TdateTime", TdateTime);
                    Cmd.Parameters.AddWithValue("@ScheduleDateTime", ScheduleDateTime);
                    Cmd.Parameters.AddWithValue("@Campaign_Status", Campaign_Status);
                    Cmd.Parameters.AddWithValue("@message", message);
                    Cmd.Parameters.AddWithValue("@From_Email", From_Email);
                    Cmd.Parameters.AddWithValue("@From_Name", From_Name);
                    Cmd.Parameters.AddWithValue("@Subject", Subject);
                    Cmd.Parameters.Add("@Return", SqlDbType.Int).Direction = ParameterDirection.ReturnValue;
                    Cmd.ExecuteNonQuery();
                    int retVal = (int)Cmd.Parameters["@Return"].Value;
                    if (retVal > 0)
                        retVal = (int)Cmd.Parameters["@CampaignID"].Value;
                    return retVal;
                }
            }
            catch (Exception ex)
            {
                getLog().Error("SMS_Insert_1: " + ex.Message);
                return 0;
            }

        }
        /// <summary>
        /// Adds one pending ("NS") address row costing 1 credit, with the address passed as a
        /// parameter and not spliced into the SQL. It returns 1 only when exactly one row was
        /// affected. Exceptions are not caught, so a failure stops the calling send loop, and rows
        /// already inserted remain.
        /// </summary>
        private short InsertEmailRec(int CampaignID, string emailID)
        {
            decimal No_Credits = 1;
            using (SqlConnection cnn = Database.ConnectionClass.GetRemoteSqlConnection())
            {
                cnn.Open();


                SqlCommand Cmd = new SqlCommand("insert into Email_Campaign_Trans(CampaignID,DeliveryStatus" +
                    ",emailID,No_Credits) values(@CampaignID,@DeliveryStatus,@emailID,@No_Credits)", cnn);
                Cmd.Parameters.AddWithValue("@CampaignID", CampaignID);
                Cmd.Parameters.AddWithValue("@DeliveryStatus", "NS");
                Cmd.Parameters.AddWithValue("@emailID", emailID);
                Cmd.Parameters.AddWithValue("@No_Credits", No_Credits);
                int i = Cmd.ExecuteNonQuery();
                if (i == 1)
                    return 1;
                else
                    return 0;
            }



        }

        /// <summary>
        /// Same flow as `GetEmailBalance`, but it reads the voice balance through
        /// Get_Voice_Balance, with the same null defaults and rethrow.
        /// </summary>
        [OperationContract]
        public int GetVoiceBalance(int Agency_ID, out string IsNegative)
        {
            try
            {
                using (SqlConnection cnn = Database.ConnectionClass.GetRemoteSqlConnection())
                {
                    cnn.Open();
                    SqlCommand Cmd = new SqlCommand("Get_Voice_Balance", cnn);
                    Cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    Cmd.CommandTimeout = 10000;
                    Cmd.Parameters.AddWithValue("@Agency_ID", Agency_ID);

                    Cmd.Parameters.Add("@IsNegative", SqlDbType.NChar, 1).Direction = ParameterDirection.Output;
                    Cmd.Parameters.Add("@ReturnValue", SqlDbType.Int).Direction = ParameterDirection.ReturnValue;
                    Cmd.ExecuteNonQuery();
                    object ot = Cmd.Parameters["@IsNegative"].Value;
                    if (ot is DBNull)
                        IsNegative = "N";
                    else if (ot == null)
                        IsNegative = "N";
                    else
                        IsNegative = ot.ToString();

                    object ot1 = Cmd.Parameters["@ReturnValue"].Value;
                    if (ot1 is DBNull)
                        return 0;
                    else if (ot1 == null)
                        return 0;
                    else
                        return Convert.ToInt32(ot1);
                }
            }
            catch (Exception ex)
            {
                getLog().Error("bal_error: " + ex.Message);
                throw new Exception(ex.Message);
            }
        }
    }
}
