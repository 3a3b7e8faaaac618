/*
 * Exposes service operations for an employee's contact lists, SMS sender IDs and templates, and
 * spreadsheet and voice-file uploads. Contact reads query the ContactsList table and project each
 * row into Contact_Labels_Properties, turning database nulls into empty strings. The insert,
 * modify and delete operations call stored procedures and hand back each procedure's integer
 * return value. The spreadsheet operations read files already placed under excelUploads in the
 * application root, always using only the first worksheet. ContactsListShow maps and validates
 * sheet rows and sets upLoadstatus on each one, and ContactsListSave inserts only the entries
 * whose upLoadstatus is true. UploadVoiceFile stores the bytes locally and then forwards that file
 * over FTP.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.IO;
using System.Web;
using System.Data;
using System.Data.SqlClient;
using System.ServiceModel;
using System.Text.RegularExpressions;

namespace FenviTo
{
    public partial class TorrarelService
    {
        /// <summary>
        /// Returns every ContactsList row for the employee, grouped by Category_ID, with ID,
        /// Category_ID and all twelve labels copied. row.Field&lt;int&gt; throws on a null cell, so
        /// ID and Category_ID must be non-null in every matching row. Emp_ID is not copied into the
        /// results.
        /// </summary>
        [OperationContract]
        public List<Contact_Labels_Properties> getContacts(int Emp_ID)
        {
            // The using block disposes the connection even if Open or Fill throws, so the explicit
            // Close further down is only reached on success.
            using (SqlConnection conn = FenviTo.Database.ConnectionClass.GetRemoteSqlConnection())
            {

                DataTable dt = new DataTable();
                SqlDataAdapter da = new SqlDataAdapter();
                // Emp_ID goes in as a parameter, so the SQL text stays the same for every
                // employee.
                SqlCommand cmd = new SqlCommand("select * from ContactsList Where Emp_ID=@Emp_ID order by Category_ID");
                cmd.Parameters.AddWithValue("@Emp_ID", Emp_ID);
                conn.Open();
                cmd.Connection = conn;
                da.SelectCommand = cmd;
                // Fill reads all matching rows into memory. The projection below therefore reads
                // only the DataTable and needs no open connection.
                da.Fill(dt);

                // The query is deferred, but its source is the in-memory DataTable. Running it at
                // ToList after conn.Close is therefore valid.
                var contactsList = from row in dt.AsEnumerable()
                                 select new Contact_Labels_Properties
                                 {
                                     Id = row.Field<int>("ID"),
                                     Category_Id = row.Field<int>("Category_ID"),
                                     Label1 = row.IsNull("Label1") ? "" : row.Field<string>("Label1"),
                                     Label2 = row.IsNull("Label2") ? "" : row.Field<string>("Label2"),
                                     Label3 = row.IsNull("Label3") ? "" : row.Field<string>("Label3"),
                                     Label4 = row.IsNull("Label4") ? "" : row.Field<string>("Label4"),
                                     Label5 = row.IsNull("Label5") ? "" : row.Field<string>("Label5"),
                                     Label6 = row.IsNull("Label6") ? "" : row.Field<string>("Label6"),
                                     Label7 = row.IsNull("Label7") ? "" : row.Field<string>("Label7"),
                                     Label8 = row.IsNull("Label8") ? "" : row.Field<string>("Label8"),
                                     Label9 = row.IsNull("Label9") ? "" : row.Field<string>("Label9"),
                                     Label10 = row.IsNull("Label10") ? "" : row.Field<string>("Label10"),
                                     Label11 = row.IsNull("Label11") ? "" : row.Field<string>("Label11"),
                                     Label12 = row.IsNull("Label12") ? "" : row.Field<string>("Label12")

                                 };

                conn.Close();
                return contactsList.ToList();

            }
        }
        /// <summary>
        /// Returns the rows of one category with only Label1 to Label4 filled in. It then replaces
        /// each database ID with a 1-based position in the returned list. Label5 to Label12 keep
        /// whatever value Contact_Labels_Properties gives them by default.
        /// </summary>
        [OperationContract]
        public List<Contact_Labels_Properties> getContactsListforCategory(int CatID)
        {
            using (SqlConnection conn = FenviTo.Database.ConnectionClass.GetRemoteSqlConnection())
            {

                DataTable dt = new DataTable();
                SqlDataAdapter da = new SqlDataAdapter();
                // Every returned row shares the one Category_Id, so this ORDER BY does not fix the
                // order among them. The sequence numbers assigned below follow whatever order the
                // server returns.
                SqlCommand cmd = new SqlCommand("select * from ContactsList Where Category_Id=@Category_Id order by Category_ID");
                cmd.Parameters.AddWithValue("@Category_Id", CatID);
                conn.Open();
                cmd.Connection = conn;
                da.SelectCommand = cmd;
                da.Fill(dt);

                var contactsList = from row in dt.AsEnumerable()
                                 select new Contact_Labels_Properties
                                 {
                                     Id = row.Field<int>("ID"),
                                     Category_Id = row.Field<int>("Category_ID"),
                                     Label1 = row.IsNull("Label1") ? "" : row.Field<string>("Label1"),
                                     Label2 = row.IsNull("Label2") ? "" : row.Field<string>("Label2"),
                                     Label3 = row.IsNull("Label3") ? "" : row.Field<string>("Label3"),
                                     Label4 = row.IsNull("Label4") ? "" : row.Field<string>("Label4")
                                 };

                conn.Close();
                // The results are materialised before renumbering. Enumerating the deferred query
                // a second time would build fresh objects and lose the new Ids.
                var q = contactsList.ToList();
                int count = 1;
                foreach (var item in q)
                {
                    // For example, rows whose database IDs are 17, 42 and 90 come back with Id 1,
                    // 2 and 3. The real IDs are not returned at all.
                    item.Id = count;
                    count++;
                }
                return q;
            }
        }
        /// <summary>
        /// Runs the same query as getContacts but returns the filled DataTable itself, with every
        /// column ContactsList has, instead of projecting the rows.
        /// </summary>
        private DataTable getContacts_Table(int Emp_ID)
        {
            using (SqlConnection conn = FenviTo.Database.ConnectionClass.GetRemoteSqlConnection())
            {

                DataTable dt = new DataTable();
                SqlDataAdapter da = new SqlDataAdapter();
                SqlCommand cmd = new SqlCommand("select * from ContactsList Where Emp_ID=@Emp_ID order by Category_ID");
                cmd.Parameters.AddWithValue("@Emp_ID", Emp_ID);
                conn.Open();
                cmd.Connection = conn;
                da.SelectCommand = cmd;
                da.Fill(dt);


                conn.Close();
                return dt;    

            }
        }
        /// <summary>
        /// Calls SenderIDs_insert with the employee and sender ID and returns the procedure's
        /// RETURN value. What that number means is set by the procedure.
        /// </summary>
        [OperationContract]
        public int SenderID_Insert(string SenderId, int EmpId)
        {
            using (SqlConnection con = FenviTo.Database.ConnectionClass.GetRemoteSqlConnection())
            {
                con.Open();
                SqlCommand cmd = new SqlCommand("SenderIDs_insert", con);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@Emp_ID", EmpId);
                cmd.Parameters.AddWithValue("@SenderID", SenderId);
                // A ReturnValue parameter picks up the stored procedure's RETURN status. In SQL
                // Server that is always an integer, and it is 0 if the procedure has no RETURN.
                // This is why the (int) cast below does not meet null.
                cmd.Parameters.Add("@Return", SqlDbType.Int).Direction = ParameterDirection.ReturnValue;
                cmd.ExecuteNonQuery();
                // The return parameter's Value is only filled in after the command has finished
                // executing.
                int newId = (int)cmd.Parameters["@Return"].Value;
                return newId;
            }
        }

        /// <summary>
        /// Inserts an SMS template for the employee and returns the procedure's RETURN value.
        /// </summary>
        [OperationContract]
        public int SMSTemplate_Insert(string TemplateName, int EmpId,string Message)
        {
            using (SqlConnection con = FenviTo.Database.ConnectionClass.GetRemoteSqlConnection())
            {
                con.Open();
                SqlCommand cmd = new SqlCommand("SMS_Templates_Insert", con);
                cmd.CommandType = CommandType.StoredProcedure;   
                
                cmd.Parameters.AddWithValue("@Emp_ID", EmpId);
                cmd.Parameters.AddWithValue("@TemplateName", TemplateName);
                cmd.Parameters.AddWithValue("@Message", Message);
                // User_Host is always sent empty and Device_Type is always "Mobile". Callers
                // cannot set either one.
                cmd.Parameters.AddWithValue("@User_Host", "");
                cmd.Parameters.AddWithValue("@Device_Type", "Mobile");

                cmd.Parameters.Add("@Return", SqlDbType.Int).Direction = ParameterDirection.ReturnValue;
                cmd.ExecuteNonQuery();
                int newId = (int)cmd.Parameters["@Return"].Value;
                return newId;
            }
        }

        /// <summary>
        /// Updates template Id with the same fields and fixed values as SMSTemplate_Insert. newId
        /// holds whatever SMS_Templates_Modify returns, not necessarily an identifier.
        /// </summary>
        [OperationContract]
        public int SMSTemplate_Modify(int Id,string TemplateName, int EmpId, string Message)
        {
            using (SqlConnection con = FenviTo.Database.ConnectionClass.GetRemoteSqlConnection())
            {
                con.Open();
                SqlCommand cmd = new SqlCommand("SMS_Templates_Modify", con);
                cmd.CommandType = CommandType.StoredProcedure;

                cmd.Parameters.AddWithValue("@Id", Id);
                cmd.Parameters.AddWithValue("@Emp_ID", EmpId);
                cmd.Parameters.AddWithValue("@TemplateName", TemplateName);
                cmd.Parameters.AddWithValue("@Message", Message);
                cmd.Parameters.AddWithValue("@User_Host", "");
                cmd.Parameters.AddWithValue("@Device_Type", "Mobile");

                cmd.Parameters.Add("@Return", SqlDbType.Int).Direction = ParameterDirection.ReturnValue;
                cmd.ExecuteNonQuery();
                int newId = (int)cmd.Parameters["@Return"].Value;
                return newId;
            }
        }


        /// <summary>
        /// Deletes template Id and returns SMS_Templates_Delete's RETURN value to the caller.
        /// </summary>
        [OperationContract]
        public int SMSTemplate_Delete(int Id)
        {
            using (SqlConnection con = FenviTo.Database.ConnectionClass.GetRemoteSqlConnection())
            {
                con.Open();
                SqlCommand cmd = new SqlCommand("SMS_Templates_Delete", con);
                cmd.CommandType = CommandType.StoredProcedure;

                cmd.Parameters.AddWithValue("@Id", Id);               

                cmd.Parameters.Add("@Return", SqlDbType.Int).Direction = ParameterDirection.ReturnValue;
                cmd.ExecuteNonQuery();
                int newId = (int)cmd.Parameters["@Return"].Value;
                return newId;
            }
        }
        private bool IsEmail(string inputEmail)
        {
            string strRegex = @"^([a-zA-Z0-9_\-\.]+)@((\[[0-9]{1,3}" +
                  @"\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([a-zA-Z0-9\-]+\." +
                  @")+))([a-zA-Z]{2,4}|[0-9]{1,3})(\]?)$";
            Regex re = new Regex(strRegex);
            if (re.IsMatch(inputEmail))
                return true;
            else
                return false;
        }
        /// <summary>
        /// The check passes only if every character is a digit. An empty string has no characters,
        /// so it returns true, while "-5" and "3.5" return false. char.IsDigit also accepts
        /// non-ASCII decimal digits.
        /// </summary>
        private bool IsNumber(string s)
        {
            foreach (char c in s)
            {
                if (!char.IsDigit(c))
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Requires at least 10 characters, each a digit or a comma. Commas count toward the
        /// length, so "12345,6789" passes and "123456789" fails. A null argument throws at
        /// s.Length.
        /// </summary>
        public static bool isMobile(string s)
        {
                if (s.Length <10)
            {
                return false;
            }
            else
            {
                foreach (char c in s)
                {
                    // Commas are accepted anywhere in the string, including leading, trailing or
                    // repeated ones.
                    if (!char.IsDigit(c)&&c!=',')
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Turns each entry with upLoadstatus true into a new contact for the given employee and
        /// category. It passes each one to Contacts_insert and returns the sum of what those calls
        /// return. Entries with upLoadstatus false are skipped without any signal. An empty list
        /// returns 0, and a null list throws in the foreach.
        /// </summary>
        [OperationContract]
        public int ContactsListSave(List<myExcelContacts_Properties> result,int Emp_ID,int Category_Id)
        {
            int retVal = 0;         
            foreach (var obj in result)
            {
                if (obj.upLoadstatus)
                {
                    // The braces that follow form an ordinary nested block, not an object
                    // initializer. The semicolon after the closing brace is an empty statement.
                    Contact_Labels_Properties cp = new Contact_Labels_Properties();
                    {
                        // Id is always 0 here and Category_Id comes from the parameter, so nothing
                        // carried in the spreadsheet entry decides either one.
                        cp.Id = 0;
                        cp.Emp_ID = Emp_ID;
                        cp.Category_Id = Category_Id;
                        // Null labels become empty strings, matching how the read methods above
                        // turn database nulls into "".
                        cp.Label1 = obj.Label1 == null ? "" : obj.Label1;
                        cp.Label2 = obj.Label2 == null ? "" : obj.Label2;
                        cp.Label3 = obj.Label3 == null ? "" : obj.Label3;
                        cp.Label4 = obj.Label4 == null ? "" : obj.Label4;
                        cp.Label5 = obj.Label5 == null ? "" : obj.Label5;
                        cp.Label6 = obj.Label6 == null ? "" : obj.Label6;
                        cp.Label7 = obj.Label7 == null ? "" : obj.Label7;
                        cp.Label8 = obj.Label8 == null ? "" : obj.Label8;
                        cp.Label9 = obj.Label9 == null ? "" : obj.Label9;
                        cp.Label10 = obj.Label10 == null ? "" : obj.Label10;
                        cp.Label11 = obj.Label11 == null ? "" : obj.Label11;
                        cp.Label12 = obj.Label12 == null ? "" : obj.Label12;                    
                    };
                    // retVal adds up each Contacts_insert result, so its meaning depends on what
                    // that method returns per contact.
                    retVal=retVal+ Contacts_insert(cp);
                }
            }

            return retVal;
        }

        /// <summary>
        /// Reads the uploaded sheet, drops columns that have no data, and maps each remaining
        /// column through mappingCols onto Label1 to Label12. Each mapped cell is validated against
        /// its Dtype. clp returns which labels received a mapped column, marked "1", and each
        /// returned row says through upLoadstatus whether every check passed.
        /// </summary>
        [OperationContract]
        public List<myExcelContacts_Properties> ContactsListShow(string ExcelFile, List<ExcelColumn_Properties> mappingCols, int Emp_ID, out Contact_Labels_Properties clp)
        {
            clp = getContact_Labels(Emp_ID);
            // If getContact_Labels returns null, the method returns null before touching the file,
            // and clp is null as well.
            if (clp == null)
                return null;
            List<myExcelContacts_Properties> cplist = new List<myExcelContacts_Properties> { };
            // Path.GetFileName drops any directory part of the name the client sends. For example,
            // "C:\\temp\\list.xlsx" is read as excelUploads/list.xlsx under the application root.
            ExcelFile = HttpRuntime.AppDomainAppPath + "excelUploads" + "/" + Path.GetFileName(ExcelFile);
            Spire.Xls.Workbook workbook = new Spire.Xls.Workbook();

            // Only names ending in lower-case "xls" load as the 97–2003 format. ".xlsx",
            // "LIST.XLS" and any other name are loaded as the 2007 format.
            if (ExcelFile.EndsWith("xls"))
                workbook.LoadFromFile(ExcelFile, Spire.Xls.ExcelVersion.Version97to2003);
            else
                workbook.LoadFromFile(ExcelFile, Spire.Xls.ExcelVersion.Version2007);


            // Only the first worksheet is read. Any other sheets in the workbook are ignored.
            Spire.Xls.Worksheet sheet = workbook.Worksheets[0];
            DataTable dt = sheet.ExportDataTable();
            // A column cannot be removed while dt.Columns is being enumerated. So each pass
            // removes at most one empty column, breaks out, and rescans, stopping after a pass
            // that removes nothing. For columns A, B and C with B and C empty, pass one drops B,
            // pass two drops C, and pass three ends the loop.
            bool removed = true;
            while (removed)
            {
                removed = false;
                foreach (DataColumn col in dt.Columns)
                {
                    // Backslashes and closing brackets in the name are escaped so the name can sit
                    // inside [ ] in a Select expression. For example, "Phone]1" becomes
                    // "[Phone\]1]".
                    string colExpr = "[" + col.ColumnName.Replace("\\", "\\\\").Replace("]", "\\]") + "]";
                    // A column is dropped when its null cells plus its empty-string cells equal
                    // the row count. On a sheet with zero data rows, 0 + 0 == 0 holds, so every
                    // column is removed.
                    if (dt.Select(colExpr + " is null").Count() + dt.Select(colExpr + " =''").Count() == dt.Rows.Count)
                    {
                        dt.Columns.Remove(col);
                        removed = true;
                        break;
                    }
                }
            }

            // All twelve label types are cleared first, so after the loop "1" marks only the
            // labels that this file's mapping actually filled.
            clp.Label1_Type = "";
            clp.Label2_Type = "";
            clp.Label3_Type = "";
            clp.Label4_Type = "";
            clp.Label5_Type = "";
            clp.Label6_Type = "";
            clp.Label7_Type = "";
            clp.Label8_Type = "";
            clp.Label9_Type = "";
            clp.Label10_Type = "";
            clp.Label11_Type = "";
            clp.Label12_Type = "";

            foreach (DataRow dr in dt.Rows)
            {
                myExcelContacts_Properties cp = new myExcelContacts_Properties();
                // Every flag starts true, so labels with no mapped column, or with a Dtype other
                // than Mobile, Number or Email, never cause a row to be rejected.
                cp.Label1_Type = cp.Label2_Type = cp.Label3_Type = cp.Label4_Type = true;
                cp.Label5_Type = cp.Label6_Type = cp.Label7_Type = cp.Label8_Type = true;
                cp.Label9_Type = cp.Label10_Type = cp.Label11_Type = cp.Label12_Type = true;
                foreach (DataColumn myCol in dt.Columns)
                {
                   // The first mapping whose dummyCol equals the column name wins. Columns with no
                   // mapping are skipped, and a null mappingCols throws here.
                   ExcelColumn_Properties newcol = mappingCols.Where(m => m.dummyCol == myCol.ColumnName).FirstOrDefault();
                   if (newcol != null)
                    {
                        {
                            // All twelve branches below follow the same pattern. They mark the
                            // label as used in clp, store the cell text, and replace the label's
                            // flag with the result of the check its Dtype selects.
                            if (newcol.DatabaseCol == "Label1")
                            {
                                clp.Label1_Type = "1";
                                // DBNull.ToString() returns "", so an empty cell is stored as "".
                                // Under the checks below, "" fails Mobile (too short) and Email
                                // (no match) but passes Number.
                                cp.Label1 = dr[myCol.ColumnName].ToString();
                                if (newcol.Dtype == "Mobile")
                                {
                                    cp.Label1_Type = isMobile(dr[myCol.ColumnName].ToString());
                                }
                                else if (newcol.Dtype == "Number")
                                {
                                    cp.Label1_Type = IsNumber(dr[myCol.ColumnName].ToString());
                                }
                                else if (newcol.Dtype == "Email")
                                {
                                    cp.Label1_Type = IsEmail(dr[myCol.ColumnName].ToString());
                                }
                            }
                            else if (newcol.DatabaseCol == "Label2")
                            {
                                clp.Label2_Type = "1";
                                cp.Label2 = dr[myCol.ColumnName].ToString();
                                if (newcol.Dtype == "Mobile")
                                {
                                    cp.Label2_Type = isMobile(dr[myCol.ColumnName].ToString());
                                }
                                else if (newcol.Dtype == "Number")
                                {
                                    cp.Label2_Type = IsNumber(dr[myCol.ColumnName].ToString());
                                }
                                else if (newcol.Dtype == "Email")
                                {
                                    cp.Label2_Type = IsEmail(dr[myCol.ColumnName].ToString());
                                }
                            }
                            else if (newcol.DatabaseCol == "Label3")
                            {
                                clp.Label3_Type = "1";
                                cp.Label3 = dr[myCol.ColumnName].ToString();
                                if (newcol.Dtype == "Mobile")
                                {
                                    cp.Label3_Type = isMobile(dr[myCol.ColumnName].ToString());
                                }
                                else if (newcol.Dtype == "Number")
                                {
                                    cp.Label3_Type = IsNumber(dr[myCol.ColumnName].ToString());
                                }
                                else if (newcol.Dtype == "Email")
                                {
                                    cp.Label3_Type = IsEmail(dr[myCol.ColumnName].ToString());
                                }
                            }
                            else if (newcol.DatabaseCol == "Label4")
                            {
                                clp.Label4_Type = "1";
                                cp.Label4 = dr[myCol.ColumnName].ToString();
                                if (newcol.Dtype == "Mobile")
                                {
                                    cp.Label4_Type = isMobile(dr[myCol.ColumnName].ToString());
                                }
                                else if (newcol.Dtype == "Number")
                                {
                                    cp.Label4_Type = IsNumber(dr[myCol.ColumnName].ToString());
                                }
                                else if (newcol.Dtype == "Email")
                                {
                                    cp.Label4_Type = IsEmail(dr[myCol.ColumnName].ToString());
                                }
                            }
                            else if (newcol.DatabaseCol == "Label5")
                            {
                                clp.Label5_Type = "1";
                                cp.Label5 = dr[myCol.ColumnName].ToString();
                                if (newcol.Dtype == "Mobile")
                                {
                                    cp.Label5_Type = isMobile(dr[myCol.ColumnName].ToString());
                                }
                                else if (newcol.Dtype == "Number")
                                {
                                    cp.Label5_Type = IsNumber(dr[myCol.ColumnName].ToString());
                                }
                                else if (newcol.Dtype == "Email")
                                {
                                    cp.Label5_Type = IsEmail(dr[myCol.ColumnName].ToString());
                                }
                            }
                            else if (newcol.DatabaseCol == "Label6")
                            {
                                clp.Label6_Type = "1";
                                cp.Label6 = dr[myCol.ColumnName].ToString();
                                if (newcol.Dtype == "Mobile")
                                {
                                    cp.Label6_Type = isMobile(dr[myCol.ColumnName].ToString());
                                }
                                else if (newcol.Dtype == "Number")
                                {
                                    cp.Label6_Type = IsNumber(dr[myCol.ColumnName].ToString());
                                }
                                else if (newcol.Dtype == "Email")
                                {
                                    cp.Label6_Type = IsEmail(dr[myCol.ColumnName].ToString());
                                }
                            }
                            else if (newcol.DatabaseCol == "Label7")
                            {
                                clp.Label7_Type = "1";
                                cp.Label7 = dr[myCol.ColumnName].ToString();
                                if (newcol.Dtype == "Mobile")
                                {
                                    cp.Label7_Type = isMobile(dr[myCol.ColumnName].ToString());
                                }
                                else if (newcol.Dtype == "Number")
                                {
                                    cp.Label7_Type = IsNumber(dr[myCol.ColumnName].ToString());
                                }
                                else if (newcol.Dtype == "Email")
                                {
                                    cp.Label7_Type = IsEmail(dr[myCol.ColumnName].ToString());
                                }
                            }
                            else if (newcol.DatabaseCol == "Label8")
                            {
                                clp.Label8_Type = "1";
                                cp.Label8 = dr[myCol.ColumnName].ToString();
                                if (newcol.Dtype == "Mobile")
                                {
                                    cp.Label8_Type = isMobile(dr[myCol.ColumnName].ToString());
                                }
                                else if (newcol.Dtype == "Number")
                                {
                                    cp.Label8_Type = IsNumber(dr[myCol.ColumnName].ToString());
                                }
                                else if (newcol.Dtype == "Email")
                                {
                                    cp.Label8_Type = IsEmail(dr[myCol.ColumnName].ToString());
                                }
                            }
                            else if (newcol.DatabaseCol == "Label9")
                            {
                                clp.Label9_Type = "1";
                                cp.Label9 = dr[myCol.ColumnName].ToString();
                                if (newcol.Dtype == "Mobile")
                                {
                                    cp.Label9_Type = isMobile(dr[myCol.ColumnName].ToString());
                                }
                                else if (newcol.Dtype == "Number")
                                {
                                    cp.Label9_Type = IsNumber(dr[myCol.ColumnName].ToString());
                                }
                                else if (newcol.Dtype == "Email")
                                {
                                    cp.Label9_Type = IsEmail(dr[myCol.ColumnName].ToString());
                                }
                            }
                            else if (newcol.DatabaseCol == "Label10")
                            {
                                clp.Label10_Type = "1";
                                cp.Label10 = dr[myCol.ColumnName].ToString();
                                if (newcol.Dtype == "Mobile")
                                {
                                    cp.Label10_Type = isMobile(dr[myCol.ColumnName].ToString());
                                }
                                else if (newcol.Dtype == "Number")
                                {
                                    cp.Label10_Type = IsNumber(dr[myCol.ColumnName].ToString());
                                }
                                else if (newcol.Dtype == "Email")
                                {
                                    cp.Label10_Type = IsEmail(dr[myCol.ColumnName].ToString());
                                }
                            }
                            else if (newcol.DatabaseCol == "Label11")
                            {
                                clp.Label11_Type = "1";
                                cp.Label11 = dr[myCol.ColumnName].ToString();
                                if (newcol.Dtype == "Mobile")
                                {
                                    cp.Label11_Type = isMobile(dr[myCol.ColumnName].ToString());
                                }
                                else if (newcol.Dtype == "Number")
                                {
                                    cp.Label11_Type = IsNumber(dr[myCol.ColumnName].ToString());
                                }
                                else if (newcol.Dtype == "Email")
                                {
                                    cp.Label11_Type = IsEmail(dr[myCol.ColumnName].ToString());
                                }
                            }
                            else if (newcol.DatabaseCol == "Label12")
                            {
                                clp.Label12_Type = "1";
                                cp.Label12 = dr[myCol.ColumnName].ToString();
                                if (newcol.Dtype == "Mobile")
                                {
                                    cp.Label12_Type = isMobile(dr[myCol.ColumnName].ToString());
                                }
                                else if (newcol.Dtype == "Number")
                                {
                                    cp.Label12_Type = IsNumber(dr[myCol.ColumnName].ToString());
                                }
                                else if (newcol.Dtype == "Email")
                                {
                                    cp.Label12_Type = IsEmail(dr[myCol.ColumnName].ToString());
                                }
                            }
                        }
                    }
                }
                // A row can be uploaded only if all twelve checks passed. One failing mapped cell
                // makes the whole row's upLoadstatus false.
                if (cp.Label12_Type && cp.Label11_Type && cp.Label10_Type && cp.Label9_Type && cp.Label8_Type && cp.Label7_Type && cp.Label6_Type && cp.Label5_Type && cp.Label4_Type && cp.Label3_Type && cp.Label2_Type && cp.Label1_Type)
                {
                    cp.upLoadstatus = true;
                }
                else
                {
                    cp.upLoadstatus = false;
                }

                // Rows that fail are still returned, marked false, so the caller receives every
                // sheet row with its status.
                cplist.Add(cp);
            }

            return cplist;
        }

        /// <summary>
        /// Returns the number of rows with a non-empty Mobile and the number with a non-empty
        /// Email, each followed by a comma. For example, five mobiles and no Email column give
        /// "5,,", and five mobiles with three emails give "5,3,".
        /// </summary>
        [OperationContract]
        public string GetExcelRows(int Agency_ID,string ExcelFile)
        {

            // As in ContactsListShow, only the file name part of the argument is kept, and it is
            // read from excelUploads.
            ExcelFile = HttpRuntime.AppDomainAppPath + "excelUploads" + "/" + Path.GetFileName(ExcelFile);
            Spire.Xls.Workbook workbook = new Spire.Xls.Workbook();

            if (ExcelFile.EndsWith("xls"))
                workbook.LoadFromFile(ExcelFile, Spire.Xls.ExcelVersion.Version97to2003);
            else
                workbook.LoadFromFile(ExcelFile, Spire.Xls.ExcelVersion.Version2007);


            Spire.Xls.Worksheet sheet = workbook.Worksheets[0];
            DataTable dt = sheet.ExportDataTable();
            string res = "";
            // A missing column leaves its slot empty instead of "0", so the result always has
            // exactly two commas.
            if (dt.Columns.Contains("Mobile"))
                res = dt.Select("Mobile<>''").Length.ToString()+",";
            else
                res = ",";
            if (dt.Columns.Contains("Email"))
                res = res + dt.Select("Email<>''").Length.ToString()+",";
            else
                res += ",";
            return res;
        }

        /// <summary>
        /// Joins the non-empty Mobile cells of the first sheet with "~". For example, cells
        /// "9876543210", empty and "9123456789" give "9876543210~9123456789". With no Mobile column
        /// or no values, the result is "".
        /// </summary>
        [OperationContract]
        public string GetExcelContent(int Agency_ID, string ExcelFile)
        {

            ExcelFile = HttpRuntime.AppDomainAppPath + "excelUploads" + "/" + Path.GetFileName(ExcelFile);
            Spire.Xls.Workbook workbook = new Spire.Xls.Workbook();

            if (ExcelFile.EndsWith("xls"))
                workbook.LoadFromFile(ExcelFile, Spire.Xls.ExcelVersion.Version97to2003);
            else
                workbook.LoadFromFile(ExcelFile, Spire.Xls.ExcelVersion.Version2007);


            Spire.Xls.Worksheet sheet = workbook.Worksheets[0];
            DataTable dt = sheet.ExportDataTable();

            string res = "";

            foreach (DataRow dr in dt.Rows)
            {
                if (dt.Columns.Contains("Mobile"))
                {
                    // DBNull cells are skipped first, then empty strings. Only cells with text
                    // reach the result.
                    if (!(dr["Mobile"] is System.DBNull))
                    {
                        if (dr["Mobile"].ToString() != "")
                        {
                            res = res + dr["Mobile"].ToString() + "~";
                        }
                    }
                }


            }
            // Each value was added with a trailing "~", so one character is cut off the end when
            // anything was added.
            if (res.Length > 0)
                res = res.Substring(0, res.Length - 1);
            return res;
        }
        /// <summary>
        /// Writes the bytes to voiceUploads under the file name part of filePath, replacing any
        /// file of that name. It then uploads that local file by FTP to the FtpAddress setting
        /// followed by the path exactly as the caller sent it. "Success" is returned only after
        /// both steps complete.
        /// </summary>
        [OperationContract]
        public string UploadVoiceFile(byte[] bt, string filePath, int Emp_ID)
        {
            // The unmodified argument is kept because the remote path uses it as given, while the
            // local path keeps only the file name.
            string filepath1 = filePath;
            filePath = HttpRuntime.AppDomainAppPath + "voiceUploads" + "/" + Path.GetFileName(filePath);
            FileStream fileStream = null;
            BinaryWriter Writer = null;
            // File.Open runs before the try. If it throws, the exception propagates without being
            // logged, and the finally below is not involved.
            fileStream = File.Open(filePath, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite);
            Writer = new BinaryWriter(fileStream);

            try
            {
                Writer.Write(bt);
            }
            finally
            {
                // Closing the FileStream flushes its buffer to disk. Closing the writer afterwards
                // disposes the same, already closed stream again, which FileStream allows.
                if (fileStream != null)
                    fileStream.Close();

                if (Writer != null)
                    Writer.Close();
            }

            try
            {
                using (WebClient client = new WebClient())
                {
                    client.Credentials = new
                    NetworkCredential("FTP_USER_PLACEHOLDER", "FTP_PASSWORD_PLACEHOLDER");
                    // With the "STOR" method, WebClient sends the local file to the remote path.
                    // This works when the FtpAddress setting is an ftp URI.
                    client.UploadFile(System.Configuration.ConfigurationManager.AppSettings["FtpAddress"] + filepath1, "STOR", filePath);
                }
            }
            catch (Exception _Exception)
            {
                // On failure the remote path and message are logged, and the local copy stays in
                // voiceUploads.
                getLog().Error("ftpupload: " + filepath1 + "-" + _Exception.Message);
                // Only the message is carried into the new Exception. The original exception type
                // and stack trace do not reach the caller.
                throw new Exception(_Exception.Message);
            }
            return "Success";
        }
    }
}
