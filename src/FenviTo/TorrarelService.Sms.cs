/*
 * Queues SMS campaigns and WhatsApp records in the database and reads a WhatsApp balance.
 * SendSMSNew and SendSMS each create a campaign through GetSMSCampaign_Insert. They then expand
 * recipients from stored contact categories, an uploaded Excel sheet or a comma-separated number
 * list, fill message placeholders, and add one record per recipient through InsertSMSRec. The
 * returned text reports how many of those inserts returned 1. SendSMSNew also unpacks extra values
 * from MobileCol and lang, and can save recipients as contacts and the message as a template.
 * GetWhatsAppBalance calls a stored procedure, and the two private WhatsApp helpers insert a
 * campaign row and its per-recipient rows.
 */
using System;
using FenviTo.Database;
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;
using System.Linq;
using System.Data.SqlClient;
using System.Data;
using System.Net.Mail;
using System.Web.Configuration;
using log4net;
using System.Web;
using System.Security.Principal;
using System.ServiceModel.Web;

namespace FenviTo
{
    public partial class TorrarelService
    {
        /// <summary>
        /// Builds the schedule time, unpacks the packed arguments, creates the campaign, and then
        /// branches on type: "cb" for stored contact categories, "excel" for an uploaded sheet, and
        /// any other value for a raw number list. The "cbds" type queues nothing, so it returns
        /// "Transaction Successful 0" while the campaign row stays in place. Only the "cb" checks
        /// remove the new campaign (via OutBox_Delete) before returning an error text.
        /// </summary>
        [OperationContract]
        public string  SendSMSNew( string type, string message, string senderID, DateTime scdt, DateTime sctime, string file, int Emp_ID, string MobileCol,string lang)
        {
            getLog().Debug("cbSMS: file" + file + "type" + type);
            // Formatting to a date string and parsing it back drops the time of day from scdt, and
            // only the hour and minute of sctime are then added. For example, sctime 14:35:50
            // schedules at 14:35:00 on scdt's day.
            DateTime schdTime = Convert.ToDateTime(scdt.ToString("yyyy-MM-dd"));
            schdTime = schdTime.AddHours(sctime.Hour).AddMinutes(sctime.Minute);
            // A null MobileCol is turned into "" so that the Contains and Split calls below cannot
            // throw.
            if (MobileCol == null) MobileCol = "";

            bool isTemplateSave = false;
            string templateSaveName = "";
            // MobileCol can carry "column~templateName". For example, "Phone~Promo" leaves
            // MobileCol as "Phone" and asks for the message to be saved as template "Promo" after
            // queuing; parts after the second are ignored.
            if (MobileCol.Contains("~"))
            {
                templateSaveName = MobileCol.Split('~')[1];
                isTemplateSave = true;
                MobileCol = MobileCol.Split('~')[0];
            }

            List<String> TargetContacts = new List<string>();

            string contactCategory = "";
            string newContacts="";
            // lang can carry "language|category|newContacts", and then it needs at least three
            // parts or the [2] index throws. Without a '|', the category and new contacts stay "",
            // which turns off contact saving further down.
            if (lang.Contains("|"))
            {
                newContacts = lang.Split('|')[2];
                contactCategory = lang.Split('|')[1];
                lang = lang.Split('|')[0];
            }
            


            // The returned id keys every recipient record of this campaign. Any value of 0 or
            // below skips all recipient work and returns "Campaign ID not generated".
            int id = GetSMSCampaign_Insert(1, senderID, Emp_ID, DateTime.Now, schdTime, "NS", lang, 0,"","");

            if (id > 0)
            {
                // Counts only the inserts where InsertSMSRec returned 1, so rejected or failed
                // recipients are left out of the reported number.
                int sentsms = 0;

                if (type == "cbds")
                {
                }
                else if (type == "cb")
                {
                    //insert each recipient
                    string file_str = file.Substring(0, file.Length - 1);
                    // All contacts for Emp_ID are loaded once and then filtered per category in
                    // memory, instead of querying once per category.
                    DataTable dt = getContacts_Table( Emp_ID);

                    string mobilecolmn = "";
                    // SMScolumnsReplacement returns the prepared message text and reports the
                    // mobile-number column through the ref argument. An empty column name or an
                    // empty message aborts the call and deletes the campaign just created.
                    string _message = SMScolumnsReplacement(Emp_ID, message, ref mobilecolmn);
                    if (mobilecolmn == "") { OutBox_Delete(id, "SMS"); return "Mobile Number's column not found"; }
                    if (_message == "") { OutBox_Delete(id, "SMS"); return "Blank Message Not valid"; }



                    // file_str is file minus its last character, so "3,7," yields categories 3 and
                    // 7. Each entry goes through Convert.ToInt32, so a non-numeric entry throws
                    // and leaves the campaign and any earlier inserts in place.
                    foreach (string r in file_str.Split(','))
                    {
                        string msg = _message;
                        // The category id is an integer from Convert.ToInt32, so only a number can
                        // reach the filter expression.
                        DataRow[] dr_a = dt.Select("Category_ID=" + Convert.ToInt32(r) + "");
                        foreach (DataRow drr in dr_a)
                        {
                            // msg is reset to the prepared text for every contact so one contact's
                            // values never carry over to the next. Because each placeholder
                            // includes the closing ">>", replacing <<Label1>> does not touch
                            // <<Label10>> to <<Label12>>. DBNull values become "".
                            msg = _message;
                            msg = msg.Replace("<<Label1>>", (drr["Label1"] is DBNull ? "" : drr["Label1"].ToString()));
                            msg = msg.Replace("<<Label2>>", (drr["Label2"] is DBNull ? "" : drr["Label2"].ToString()));
                            msg = msg.Replace("<<Label3>>", (drr["Label3"] is DBNull ? "" : drr["Label3"].ToString()));
                            msg = msg.Replace("<<Label4>>", (drr["Label4"] is DBNull ? "" : drr["Label4"].ToString()));
                            msg = msg.Replace("<<Label5>>", (drr["Label5"] is DBNull ? "" : drr["Label5"].ToString()));
                            msg = msg.Replace("<<Label6>>", (drr["Label6"] is DBNull ? "" : drr["Label6"].ToString()));
                            msg = msg.Replace("<<Label7>>", (drr["Label7"] is DBNull ? "" : drr["Label7"].ToString()));
                            msg = msg.Replace("<<Label8>>", (drr["Label8"] is DBNull ? "" : drr["Label8"].ToString()));
                            msg = msg.Replace("<<Label9>>", (drr["Label9"] is DBNull ? "" : drr["Label9"].ToString()));
                            msg = msg.Replace("<<Label10>>", (drr["Label10"] is DBNull ? "" : drr["Label10"].ToString()));
                            msg = msg.Replace("<<Label11>>", (drr["Label11"] is DBNull ? "" : drr["Label11"].ToString()));
                            msg = msg.Replace("<<Label12>>", (drr["Label12"] is DBNull ? "" : drr["Label12"].ToString()));
                            getLog().Debug("InsertSMSRec:  myRo[mobileCol].ToString()" + drr[mobilecolmn].ToString() + "ContactMessage" + msg);
                            // The number is read from the column named by SMScolumnsReplacement,
                            // so a contact whose value in that column is empty is still passed on
                            // as is.
                            short ret = InsertSMSRec(id, drr[mobilecolmn].ToString(), msg);
                            if (ret == 1) sentsms++;
                        }
                    }
                }
                else if (type == "excel")
                {
                    // A file of the form "Mobiles~sheet.xlsx~n1,n2" restricts sending to the
                    // listed numbers. Matching is an exact string comparison with the cell text,
                    // so a cell with extra spaces or other formatting is excluded.
                    bool isFilter = false;
                    string selectedMobileNos = "";
                    if (file.StartsWith("Mobiles~"))
                    {
                        isFilter = true;
                        string[] fsplit = file.Split('~');
                        file = fsplit[1];
                        selectedMobileNos = fsplit[2];
                        TargetContacts = selectedMobileNos.Split(',').ToList();
                    }
                    if (MobileCol == null) MobileCol = "Mobile";
                    if (MobileCol == "") MobileCol = "Mobile";

                    // Path.GetFileName keeps only the file name, so any folders in the supplied
                    // value are dropped and the file is always read from excelUploads under the
                    // application root.
                    file = HttpRuntime.AppDomainAppPath + "excelUploads" + "/" + Path.GetFileName(file);

                    Spire.Xls.Workbook workbook = new Spire.Xls.Workbook();
                    // A name ending in "xls" is rejected with an exception after the campaign
                    // already exists. Every other name, ".xlsx" included, is loaded in the 2007
                    // format.
                    if (file.EndsWith("xls")) throw new Exception("Excel 97 and 2003 format not supported. Select .xlsx file");
                    else workbook.LoadFromFile(file, Spire.Xls.ExcelVersion.Version2007);

                    // Only the first worksheet is read. Its exported column names become the
                    // placeholder names and the candidates for MobileCol.
                    Spire.Xls.Worksheet sheet = workbook.Worksheets[0];
                    DataTable dt = sheet.ExportDataTable();

                    
                    

                    // Repeatedly drops every column whose rows are all null or empty. The scan
                    // restarts after each removal because removing from Columns while enumerating
                    // it would throw. With zero rows, 0 + 0 equals the row count, so every column
                    // is removed and nothing is sent.
                    bool removed = true;
                    while (removed)
                    {
                        removed = false;
                        foreach (DataColumn cl in dt.Columns)
                        {
                            // Backslash and ']' are escaped so that any column name fits inside
                            // the bracketed DataTable expression syntax, e.g. a name a]b becomes
                            // [a\]b].
                            string colExpr = "[" + cl.ColumnName.Replace("\\", "\\\\").Replace("]", "\\]") + "]";
                            if (dt.Select(colExpr + " is null").Length + dt.Select(colExpr + " =''").Length == dt.Rows.Count)
                            {
                                dt.Columns.Remove(cl);
                                removed = true;
                                break;
                            }
                        }
                    }


                    // If MobileCol names no remaining column, dr[MobileCol] throws, which includes
                    // the case of a mobile column removed above for being entirely blank.
                    foreach (DataRow dr in dt.Rows)
                    {
                        bool isok = true;
                        if (isFilter)
                        {
                            if (TargetContacts.Contains(dr[MobileCol].ToString()))
                                isok = true;
                            else
                                isok = false;
                        }
                        if (isok)
                        {
                            string _message1 = message;
                            string mobilnum1 = "";
                            // Each remaining column name is used as a <<name>> placeholder. The
                            // mobile number is read inside the loop, so if no columns are left it
                            // stays "" and the row is skipped by the length check.
                            foreach (DataColumn cols in dt.Columns)
                            {
                                _message1 = _message1.Replace("<<" + cols.ColumnName.ToString() + ">>", dr[cols.ColumnName].ToString());
                                mobilnum1 = dr[MobileCol].ToString();
                            }

                            // Rows whose trimmed number is shorter than 10 characters are skipped,
                            // e.g. "12345". The untrimmed value is what gets stored.
                            if (mobilnum1.Trim().Length >= 10)
                            {
                                short ret = InsertSMSRec(id, mobilnum1, _message1);
                                if (ret == 1) sentsms++;
                            }

                        }
                    }

                    // A numeric category is used as an existing id. Any other text, e.g.
                    // "Customers", creates a new category for Emp_ID through CC_Insert_DS, and its
                    // returned id is used.
                    if (contactCategory != "")
                    {
                        int catId;
                        bool isCategoryId = int.TryParse(contactCategory, out catId);
                        if (!isCategoryId)
                        {
                            EmpType ce = new EmpType();
                            ce.Emp_Type = contactCategory;
                            ce.Agency_ID = Emp_ID;
                            ce.OrderNo = 0;
                            ce.Status = "Y";
                            catId = CC_Insert_DS(ce);
                        }

                        // The configured label names are matched to sheet columns by exact,
                        // case-sensitive equality. Columns with no matching label are ignored, and
                        // labels with no matching column stay "".
                        Contact_Labels_Properties cs = getContact_Labels(Emp_ID);

                        // Applies the same number filter as sending, but without the 10-character
                        // check, so rows skipped for a short number are still saved as contacts.
                        foreach (DataRow dr in dt.Rows)
                        {
                            bool isok = true;
                            if (isFilter)
                            {
                                if (TargetContacts.Contains(dr[MobileCol].ToString()))
                                    isok = true;
                                else
                                    isok = false;
                            }
                            if (isok)
                            {
                                Contact_Labels_Properties cp = new Contact_Labels_Properties();
                                cp.Emp_ID = Emp_ID;
                                cp.Category_Id = catId;
                                cp.Label1 = "";
                                cp.Label2 = "";
                                cp.Label3 = "";
                                cp.Label4 = "";
                                cp.Label5 = "";
                                cp.Label6 = "";
                                cp.Label7 = "";
                                cp.Label8 = "";
                                cp.Label9 = "";
                                cp.Label10 = "";
                                cp.Label11 = "";
                                cp.Label12 = "";
                                foreach (DataColumn cols in dt.Columns)
                                {
                                    if (cs.Label1 == cols.ColumnName) cp.Label1 = dr[cols.ColumnName].ToString();
                                    else if (cs.Label2 == cols.ColumnName) cp.Label2 = dr[cols.ColumnName].ToString();
                                    else if (cs.Label3 == cols.ColumnName) cp.Label3 = dr[cols.ColumnName].ToString();
                                    else if (cs.Label4 == cols.ColumnName) cp.Label4 = dr[cols.ColumnName].ToString();
                                    else if (cs.Label5 == cols.ColumnName) cp.Label5 = dr[cols.ColumnName].ToString();
                                    else if (cs.Label6 == cols.ColumnName) cp.Label6 = dr[cols.ColumnName].ToString();
                                    else if (cs.Label7 == cols.ColumnName) cp.Label7 = dr[cols.ColumnName].ToString();
                                    else if (cs.Label8 == cols.ColumnName) cp.Label8 = dr[cols.ColumnName].ToString();
                                    else if (cs.Label9 == cols.ColumnName) cp.Label9 = dr[cols.ColumnName].ToString();
                                    else if (cs.Label10 == cols.ColumnName) cp.Label10 = dr[cols.ColumnName].ToString();
                                    else if (cs.Label11 == cols.ColumnName) cp.Label11 = dr[cols.ColumnName].ToString();
                                    else if (cs.Label12 == cols.ColumnName) cp.Label12 = dr[cols.ColumnName].ToString();
                                }
                                Contacts_insert(cp);
                            }
                        }
                    }
                }
                else 
                {
                    // Entries are trimmed but not length-checked. A trailing comma produces an
                    // empty final entry, which is still passed to InsertSMSRec.
                    foreach (string r in file.Split(','))
                    {
                        short ret = InsertSMSRec(id, r.Trim(), message);
                        if (ret == 1) sentsms++;
                    }

                    // Each '~'-separated entry is "mobile`name". When lang had no '|', this is a
                    // single empty entry, but contactCategory is then also "", so nothing is
                    // saved.
                    TargetContacts = newContacts.Split('~').ToList();
                    if (contactCategory != "")
                    {
                        int catId;
                        bool isCategoryId = int.TryParse(contactCategory, out catId);
                        if (!isCategoryId)
                        {
                            EmpType ce = new EmpType();
                            ce.Emp_Type = contactCategory;
                            ce.Agency_ID = Emp_ID;
                            ce.OrderNo = 0;
                            ce.Status = "Y";
                            catId = CC_Insert_DS(ce);
                        }

                        Contact_Labels_Properties cs = getContact_Labels(Emp_ID);
                        // Each entry becomes one contact in the chosen or newly created category,
                        // even an empty entry.
                        foreach (string r_a in TargetContacts)
                        {
                            Contact_Labels_Properties cp = new Contact_Labels_Properties();

                            cp.Emp_ID = Emp_ID;
                            cp.Category_Id = catId;
                            cp.Label1 = "";
                            cp.Label2 = "";
                            cp.Label3 = "";
                            cp.Label4 = "";
                            cp.Label5 = "";
                            cp.Label6 = "";
                            cp.Label7 = "";
                            cp.Label8 = "";
                            cp.Label9 = "";
                            cp.Label10 = "";
                            cp.Label11 = "";
                            cp.Label12 = "";


                            int loopcount = 0;
                            // The first backtick field goes to the first label whose type is
                            // "Mobile". Every later field goes to the first label whose name
                            // contains "Name", so in "9000000001`A`B" the value B overwrites A.
                            foreach (string r2 in r_a.Split('`'))
                            {

                                if (loopcount == 0)
                                {
                                    if (cs.Label1_Type == "Mobile") cp.Label1 = r2;
                                    else if (cs.Label2_Type == "Mobile") cp.Label2 = r2;
                                    else if (cs.Label3_Type == "Mobile") cp.Label3 = r2;
                                    else if (cs.Label4_Type == "Mobile") cp.Label4 = r2;
                                    else if (cs.Label5_Type == "Mobile") cp.Label5 = r2;
                                    else if (cs.Label6_Type == "Mobile") cp.Label6 = r2;
                                    else if (cs.Label7_Type == "Mobile") cp.Label7 = r2;
                                    else if (cs.Label8_Type == "Mobile") cp.Label8 = r2;
                                    else if (cs.Label9_Type == "Mobile") cp.Label9 = r2;
                                    else if (cs.Label10_Type == "Mobile") cp.Label10 = r2;
                                    else if (cs.Label11_Type == "Mobile") cp.Label11 = r2;
                                    else if (cs.Label12_Type == "Mobile") cp.Label12 = r2;
                                }
                                else
                                {
                                    if (cs.Label1.Contains("Name")) cp.Label1 = r2;
                                    else if (cs.Label2.Contains("Name")) cp.Label2 = r2;
                                    else if (cs.Label3.Contains("Name")) cp.Label3 = r2;
                                    else if (cs.Label4.Contains("Name")) cp.Label4 = r2;
                                    else if (cs.Label5.Contains("Name")) cp.Label5 = r2;
                                    else if (cs.Label6.Contains("Name")) cp.Label6 = r2;
                                    else if (cs.Label7.Contains("Name")) cp.Label7 = r2;
                                    else if (cs.Label8.Contains("Name")) cp.Label8 = r2;
                                    else if (cs.Label9.Contains("Name")) cp.Label9 = r2;
                                    else if (cs.Label10.Contains("Name")) cp.Label10 = r2;
                                    else if (cs.Label11.Contains("Name")) cp.Label11 = r2;
                                    else if (cs.Label12.Contains("Name")) cp.Label12 = r2;
                                }

                                loopcount++;
                            }

                            Contacts_insert(cp);
                        }
                    }
                }
                
                // The template is saved only after the recipients are queued. Any exception is
                // swallowed so that a failed save does not change the returned result.
                if (isTemplateSave)
                {
                    try
                    {
                        SMSTemplate_Insert(templateSaveName, Emp_ID, message);
                    }
                    catch (Exception) { }
                }

                // Returns the count with a separating space, e.g. "Transaction Successful 5".
                return "Transaction Successful " + sentsms.ToString();
            }
            else
            {

                return "Campaign ID not generated";
            }


        }

        /// <summary>
        /// Follows the same campaign and recipient flow as SendSMSNew, but has no packed arguments,
        /// passes "" as the language, applies no number filter, and saves no contacts or templates.
        /// Its "cb" branch behaves the same as in SendSMSNew.
        /// </summary>
        [OperationContract]
        public string SendSMS(string type, string message, string senderID, DateTime scdt, DateTime sctime,string file,int Emp_ID,string MobileCol)
        {
            DateTime schdTime = Convert.ToDateTime(scdt.ToString("yyyy-MM-dd"));
            schdTime = schdTime.AddHours(sctime.Hour).AddMinutes(sctime.Minute);

            // Any id of 0 or below returns "Campaign ID not generated" and queues nothing.
            int id = GetSMSCampaign_Insert(1, senderID, Emp_ID, DateTime.Now, schdTime, "NS", "", 0,"","");

            if (id > 0)
            {

                int sentsms = 0;

                if (type == "cb")
                {
                    //insert each recipient
                    string file_str = file.Substring(0, file.Length - 1);
                    DataTable dt = getContacts_Table( Emp_ID);

                    string mobilecolmn = "";
                    string _message = SMScolumnsReplacement(Emp_ID, message, ref mobilecolmn);
                    if (mobilecolmn == "") { OutBox_Delete(id, "SMS"); return "Mobile Number's column not found"; }
                    if (_message == "") { OutBox_Delete(id, "SMS"); return "Blank Message Not valid"; }

                    foreach (string r in file_str.Split(','))
                    {
                        string msg = _message;
                        DataRow[] dr_a = dt.Select("Category_ID=" + Convert.ToInt32(r) + "");
                        foreach (DataRow drr in dr_a)
                        {
                            msg = _message;
                            msg = msg.Replace("<<Label1>>", (drr["Label1"] is DBNull ? "" : drr["Label1"].ToString()));
                            msg = msg.Replace("<<Label2>>", (drr["Label2"] is DBNull ? "" : drr["Label2"].ToString()));
                            msg = msg.Replace("<<Label3>>", (drr["Label3"] is DBNull ? "" : drr["Label3"].ToString()));
                            msg = msg.Replace("<<Label4>>", (drr["Label4"] is DBNull ? "" : drr["Label4"].ToString()));
                            msg = msg.Replace("<<Label5>>", (drr["Label5"] is DBNull ? "" : drr["Label5"].ToString()));
                            msg = msg.Replace("<<Label6>>", (drr["Label6"] is DBNull ? "" : drr["Label6"].ToString()));
                            msg = msg.Replace("<<Label7>>", (drr["Label7"] is DBNull ? "" : drr["Label7"].ToString()));
                            msg = msg.Replace("<<Label8>>", (drr["Label8"] is DBNull ? "" : drr["Label8"].ToString()));
                            msg = msg.Replace("<<Label9>>", (drr["Label9"] is DBNull ? "" : drr["Label9"].ToString()));
                            msg = msg.Replace("<<Label10>>", (drr["Label10"] is DBNull ? "" : drr["Label10"].ToString()));
                            msg = msg.Replace("<<Label11>>", (drr["Label11"] is DBNull ? "" : drr["Label11"].ToString()));
                            msg = msg.Replace("<<Label12>>", (drr["Label12"] is DBNull ? "" : drr["Label12"].ToString()));
                            short ret = InsertSMSRec(id, drr[mobilecolmn].ToString(), msg);
                            if (ret == 1) sentsms++;
                        }
                    }
                }
                else if (type == "excel")
                {
                    file = HttpRuntime.AppDomainAppPath + "excelUploads" + "/" + Path.GetFileName(file);

                    Spire.Xls.Workbook workbook = new Spire.Xls.Workbook();
                    // Unlike SendSMSNew, a name ending in "xls" is loaded in the 97–2003 format
                    // here.
                    if (file.EndsWith("xls")) workbook.LoadFromFile(file, Spire.Xls.ExcelVersion.Version97to2003);
                    else workbook.LoadFromFile(file, Spire.Xls.ExcelVersion.Version2007);

                    Spire.Xls.Worksheet sheet = workbook.Worksheets[0];
                    DataTable dt = sheet.ExportDataTable();

                    // Uses the same blank-column removal as SendSMSNew, so with zero data rows
                    // every column disappears.
                    bool removed = true;
                    while (removed)
                    {
                        removed = false;
                        foreach (DataColumn cl in dt.Columns)
                        {
                            string colExpr = "[" + cl.ColumnName.Replace("\\", "\\\\").Replace("]", "\\]") + "]";
                            if (dt.Select(colExpr + " is null").Length + dt.Select(colExpr + " =''").Length == dt.Rows.Count)
                            {
                                dt.Columns.Remove(cl);
                                removed = true;
                                break;
                            }
                        }
                    }


                    // Every row is sent after placeholder replacement, and there is no number
                    // filter. Rows whose trimmed number is shorter than 10 characters are skipped.
                    foreach (DataRow dr in dt.Rows)
                    {
                        string _message = message;
                        string mobilnum = "";
                        foreach (DataColumn cols in dt.Columns)
                        {
                            _message = _message.Replace("<<" + cols.ColumnName.ToString() + ">>", dr[cols.ColumnName].ToString());
                            mobilnum = dr[MobileCol].ToString();
                        }

                        if (mobilnum.Trim().Length >= 10)
                        {
                            short ret = InsertSMSRec(id, mobilnum, _message);
                            if (ret == 1) sentsms++;
                        }
                    }
                }
                else
                {
                    // Entries are not trimmed here, so a space after a comma stays part of the
                    // number passed to InsertSMSRec.
                    foreach (string r in file.Split(','))
                    {
                        short ret = InsertSMSRec(id, r, message);
                        if (ret == 1) sentsms++;
                    }
                }

                // There is no space before the count, e.g. "Transaction Successful5".
                return "Transaction Successful" + sentsms;
            }
            else
            {

                return "Campaign ID not generated";
            }


        }

        /// <summary>
        /// The balance is the stored procedure's return value, and IsNegative is its one-character
        /// output. The CommandTimeout is set to 10000 seconds.
        /// </summary>
        [OperationContract]
        public int GetWhatsAppBalance(int Agency_ID, out string IsNegative)
        {
            try
            {
                using (SqlConnection con = ConnectionClass.GetRemoteSqlConnection())
                {
                    con.Open();
                    SqlCommand cmd = new SqlCommand("Get_WhatsApp_Balance", con);
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandTimeout = 10000;
                    cmd.Parameters.AddWithValue("@Agency_ID", Agency_ID);
                    cmd.Parameters.Add("@IsNegative", SqlDbType.NChar, 1).Direction = ParameterDirection.Output;
                    cmd.Parameters.Add("@ReturnValue", SqlDbType.Int).Direction = ParameterDirection.ReturnValue;

                    cmd.ExecuteNonQuery();

                    // A DBNull or null output is reported as "N".
                    object neg = cmd.Parameters["@IsNegative"].Value;
                    if (neg is DBNull)
                        IsNegative = "N";
                    else if (neg == null)
                        IsNegative = "N";
                    else
                        IsNegative = neg.ToString();

                    // A DBNull or null return value is reported as a balance of 0.
                    object o = cmd.Parameters["@ReturnValue"].Value;
                    if (o is DBNull)
                        return 0;
                    else if (o == null)
                        return 0;
                    else
                        return Convert.ToInt32(o);
                }
            }
            catch (Exception e)
            {
                // The error is logged and rethrown as a new plain Exception that carries only the
                // message, so the original type and stack trace do not reach the caller.
                getLog().Error("bal_error: " + e.Message);
                throw new Exception(e.Message); 
            }
        }

        #region "WhatsApp New"



        /// <summary>
        /// Inserts a WhatsApp campaign through a stored procedure. When the procedure's return
        /// value is positive, the output CampaignID is returned instead. Otherwise the return value
        /// itself is returned, and any exception is logged and yields 0.
        /// </summary>
        private int GetWhatsAppCampaign_Insert( int sp, int Emp_ID, DateTime TdateTime, DateTime ScheduleDateTime, string Campaign_Status)
        {
            try
            {
                using (SqlConnection con = ConnectionClass.GetRemoteSqlConnection())
                {
                    con.Open();
                    SqlCommand cmd = new SqlCommand("WhatsApp_Campaign_Insert_New", con);
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.Add("@CampaignID", SqlDbType.Int).Direction = ParameterDirection.Output;
                    cmd.Parameters.AddWithValue("@ServiceProviderID", sp);
                    cmd.Parameters.AddWithValue("@Emp_ID", Emp_ID);
                    cmd.Parameters.AddWithValue("@TdateTime", TdateTime);
                    cmd.Parameters.AddWithValue("@ScheduleDateTime", ScheduleDateTime);
                    cmd.Parameters.AddWithValue("@Campaign_Status", Campaign_Status);
                    cmd.Parameters.Add("@Return", SqlDbType.Int).Direction = ParameterDirection.ReturnValue;

                    cmd.ExecuteNonQuery();
                    // If the return value is DBNull, the cast throws and the catch below turns it
                    // into 0.
                    int retVal = (int)cmd.Parameters["@Return"].Value;
                    if (retVal > 0)
                    { retVal = (int)cmd.Parameters["@CampaignID"].Value; }

                    return retVal;
                }
            }
            catch (Exception e)
            {
                getLog().Error("WhatsApp_Insert_1: " + e.Message);
                return 0;
            }
        }

        /// <summary>
        /// Adds one recipient row with status "NS" and one credit. It returns 1 only when exactly
        /// one row was inserted, and 0 after any exception, including a failure to open the
        /// connection.
        /// </summary>
        private short  InsertWhatsAppRec(int CampaignID, string mobileNo, string Patth, string msg)
        {
            getLog().Debug("WhatsAppInsertTrans2: " + CampaignID + "-" + Patth + "-" + mobileNo + "-" + msg);
            int i = 0;
            // Null path and message are replaced with "" so that AddWithValue never receives a
            // null value.
            if(Patth==null)
            {
                   Patth="";
            }

            if (msg == null)
            {
                msg = "";
            }
            using (SqlConnection con = ConnectionClass.GetRemoteSqlConnection())
            {
                try
                {
                    con.Open();
                    
                    getLog().Debug("WhatsAppInsertTrans1: " + CampaignID + "-" + Patth + "-" + mobileNo + "-" + msg);
                    // The insert uses parameters, so the mobile number, path and message are sent
                    // as values rather than as SQL text.
                    SqlCommand cmd = new SqlCommand("insert into WhatsApp_Campaign_Trans(CampaignID,DeliveryStatus,MobileNo,Path,Message,No_Credits) values(@CampaignID,@DeliveryStatus,@MobileNo,@Patth,@Message,@No_Credits)", con);
                    
                    getLog().Debug("WhatsAppInsertTrans2: " + CampaignID + "-" + Patth + "-" + mobileNo + "-" + msg);
                    cmd.Parameters.AddWithValue("@CampaignID", CampaignID);
                    cmd.Parameters.AddWithValue("@DeliveryStatus", "NS");
                    cmd.Parameters.AddWithValue("@MobileNo", mobileNo);
                    cmd.Parameters.AddWithValue("@Patth", Patth);
                    cmd.Parameters.AddWithValue("@Message", msg);
                    cmd.Parameters.AddWithValue("@No_Credits", 1);
                    i = cmd.ExecuteNonQuery();
                    getLog().Debug("WhatsAppInsertTrans3: " + CampaignID + "-" + Patth + "-" + mobileNo + "-" + msg);
                  
                    
                }
                catch (Exception ex)
                {

                    getLog().Error("WhatsAppInsertTrans4: " + ex.Message);
                }
                // i keeps its initial 0 when the insert throws, so a logged failure returns 0.
                if (i == 1) return 1; else return 0;
            }
        }
        #endregion
    }
}
