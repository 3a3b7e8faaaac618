/*
 * Handles account operations for a service: signing a user in by mobile number with either an OTP
 * or a password, looking up a user and agency by sender ID or mobile number, changing passwords,
 * and creating, editing, deleting and listing employee types and employees. Every operation opens
 * its own SQL connection. It then either runs a select and maps the first or every row into
 * property objects, or calls a stored procedure and returns that procedure's integer RETURN value.
 * The three user lookups share one shape: read the first active user of an active agency, then
 * append a pipe-joined list of all SMS languages. Insert operations swap in the new row's key when
 * the procedure reports success, and the employee list fills in business categories and sender IDs
 * through further per-row calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using FenviTo;
using FenviTo.Database;
using System.Security.Cryptography;
using Spire.Xls;



namespace FenviTo
{
    public partial class TorrarelService
    {
        #region login

        // This Method is used to check the UserName an Password and returns the related information
        [OperationContract]
        public AgencyMasterClass_Properties IsValidUser(string userName, string passWord,string agentCode)
        {
            
            // Only one of the two credential checks below can set this flag; when the chosen check
            // fails the method returns null at once and no database lookup runs.
            bool isuserpasswordvalid=false;
        
            // A code longer than one character selects the OTP path, and the password argument is
            // ignored. Otherwise the password is checked and the code is ignored. For example,
            // agentCode "4821" goes to IsValidOTP, while "" or "7" goes to IsValidPassword.
            if(agentCode.Length>1)
            {

                if (IsValidOTP(userName,agentCode))
                {
                    isuserpasswordvalid = true;
                }
                
                    else
                {
                  
                    return null;


                }
            }
           
            else
                {
                    if (IsValidPassword(userName, passWord))
                    {
                        isuserpasswordvalid = true;
                    }
                else
                {

                    return null;


                }

                }

            // The user name doubles as the mobile number, so a successful check returns the
            // profile of the active user of an active agency who has that number.
            if (isuserpasswordvalid == true)
            {
                // The using block disposes the connection on every exit path, including an
                // exception thrown by one of the casts below.
                using (SqlConnection objConnection = ConnectionClass.GetRemoteSqlConnection())
                {
                    SqlCommand objCommand;
                    SqlDataReader objDataReader;

                    AgencyMasterClass_Properties objAgencyMasterClass = null;



                    // Both the user and the agency must have Status 'Y'. A valid credential for an
                    // inactive user or agency still ends in null, because no row comes back.
                    objCommand = new SqlCommand("select um.Agency_ID,am.Agency_Name,um.Emp_ID,um.Emp_code,um.FirstName,um.LastName,um.Address,um.MobileNumber,um.AlternateContacts,um.DOJ,um.DOB,um.email_ID,um.IsEmailVerified,um.Reference,um.OtherDetails,um.Status,um.password,um.User_ID,um.Profile_Pic,am.PriceList_Id from UserMaster um inner join AgencyMaster am on am.Agency_ID=um.Agency_ID where um.MobileNumber=@MobileNumber and am.Status='Y' and um.Status='Y'");
                    // A null user name is sent as DBNull; under the default ANSI_NULLS setting "=
                    // NULL" matches nothing, so the query returns no row and the method returns
                    // null.
                    objCommand.Parameters.AddWithValue("@MobileNumber", (object)userName ?? DBNull.Value);
                    objConnection.Open();
                    objCommand.Connection = objConnection;

                    using (objDataReader = objCommand.ExecuteReader())
                    {
                        if (objDataReader.HasRows == true)
                        {

                            // Only the first row is read. If several active users share the
                            // number, which one is returned depends on the order the server
                            // yields, since the query has no ORDER BY.
                            objDataReader.Read();


                            AgencyMasterClass_Properties obj = new AgencyMasterClass_Properties();

                            // These columns are cast directly, so they must be non-null in the
                            // database; a DBNull would make the cast throw InvalidCastException.
                            // Columns tested with "is DBNull" fall back to "", DateTime.MinValue
                            // or 0 instead.
                            obj.Agency_ID = (int)objDataReader["Agency_ID"];
                            obj.Agency_Name = (string)objDataReader["Agency_Name"];
                            obj.Emp_ID = (int)objDataReader["Emp_ID"];
                            obj.Emp_code = (string)objDataReader["Emp_code"];



                            obj.FirstName = (string)objDataReader["FirstName"];
                            obj.LastName = (string)objDataReader["LastName"];
                            obj.Address = objDataReader["Address"] is DBNull ? "" : Convert.ToString(objDataReader["Address"]);
                            obj.MobileNumber = objDataReader["MobileNumber"] is DBNull ? "" : Convert.ToString(objDataReader["MobileNumber"]);

                            obj.AlternateContacts = objDataReader["AlternateContacts"] is DBNull ? "" : Convert.ToString(objDataReader["AlternateContacts"]);
                            // Missing dates become DateTime.MinValue rather than null, so callers
                            // must read that value as "not set".
                            obj.DOJ = objDataReader["DOJ"] is DBNull ? DateTime.MinValue : Convert.ToDateTime(objDataReader["DOJ"]);
                            obj.DOB = objDataReader["DOB"] is DBNull ? DateTime.MinValue : Convert.ToDateTime(objDataReader["DOB"]);
                            obj.email_ID = objDataReader["email_ID"] is DBNull ? "" : (string)objDataReader["email_ID"];
                            obj.IsEmailVerified = objDataReader["IsEmailVerified"] is DBNull ? "" : (string)objDataReader["IsEmailVerified"];
                            obj.OtherDetails = objDataReader["OtherDetails"] is DBNull ? "" : Convert.ToString(objDataReader["OtherDetails"]);
                            obj.Reference = objDataReader["Reference"] is DBNull ? "" : Convert.ToString(objDataReader["Reference"]);
                            obj.Status = (string)objDataReader["Status"];
                            obj.password = (string)objDataReader["password"];

                            obj.User_ID = objDataReader["User_ID"] is DBNull ? 0 : (int)objDataReader["User_ID"];

                            obj.Profile_Pic = objDataReader["Profile_Pic"] is DBNull ? "" : Convert.ToString(objDataReader["Profile_Pic"]);

                           objAgencyMasterClass = obj;
                        }
                    }
                    // The language list is attached only when a user was found, so a failed lookup
                    // returns null without querying SMS_Languages.
                    if (objAgencyMasterClass != null)
                    {
                        DataTable languages = new DataTable();
                        // The adapter is given a second connection of its own. Fill opens and
                        // closes that connection itself, leaving objConnection untouched.
                        SqlDataAdapter adapter = new SqlDataAdapter("Select * from SMS_Languages", ConnectionClass.GetRemoteSqlConnection());
                        adapter.Fill(languages);
                        foreach(DataRow row in languages.Rows)
                        {
                            // C# concatenation treats a null string as empty. Starting from
                            // whatever Categories holds on a new object, language rows "A" and "B"
                            // append "A|B|".
                            objAgencyMasterClass.Categories = objAgencyMasterClass.Categories + row["Language"].ToString() + "|";
                        }
                        // Drops the trailing pipe, so "A|B|" becomes "A|B". With no language rows
                        // nothing was appended, and the value is left as it was.
                        if (objAgencyMasterClass.Categories.Length > 0) 
                            objAgencyMasterClass.Categories = objAgencyMasterClass.Categories.Substring(0, objAgencyMasterClass.Categories.Length - 1);
                    }
                    
                    objConnection.Close();

                    return objAgencyMasterClass;
                }
            }

            else
            {
               
                return null;
            }


        }

        /// <summary>
        /// Resolves a sender ID to its owning agency. SenderIDs gives the employee, UserMaster
        /// gives that employee's agency, and the outer query returns the active users of that
        /// agency. Only the first row is read and there is no ORDER BY, so the user details
        /// returned may belong to any active member of that agency, not necessarily the sender ID's
        /// owner. User_ID, Profile_Pic and IsEmailVerified are not selected and keep their
        /// defaults. No credential is checked.
        /// </summary>
        [OperationContract]
        public AgencyMasterClass_Properties GetAgencyBySenderId(string senderId)
        {
            using (SqlConnection objConnection = ConnectionClass.GetRemoteSqlConnection())
            {
                SqlCommand objCommand;
                SqlDataReader objDataReader;

                AgencyMasterClass_Properties objAgencyMasterClass = null;



                objCommand = new SqlCommand("select um.Agency_ID,am.Agency_Name,um.Emp_ID,um.Emp_code,um.FirstName,um.LastName,um.Address,um.MobileNumber,um.AlternateContacts,um.DOJ,um.DOB,um.email_ID,um.Reference,um.OtherDetails,um.Status,um.password from UserMaster um inner join AgencyMaster am on am.Agency_ID=um.Agency_ID where am.Agency_ID IN (select Agency_ID from UserMaster where emp_id in (select Emp_ID from SenderIDs where senderid=@SenderID)) and am.Status='Y' and um.Status='Y'");
                objCommand.Parameters.AddWithValue("@SenderID", (object)senderId ?? DBNull.Value);
                objConnection.Open();
                objCommand.Connection = objConnection;

                using (objDataReader = objCommand.ExecuteReader())
                {
                    if (objDataReader.HasRows == true)
                    {

                        objDataReader.Read();


                        AgencyMasterClass_Properties obj = new AgencyMasterClass_Properties();

                        obj.Agency_ID = (int)objDataReader["Agency_ID"];
                        obj.Agency_Name = (string)objDataReader["Agency_Name"];
                        obj.Emp_ID = (int)objDataReader["Emp_ID"];
                        obj.Emp_code = (string)objDataReader["Emp_code"];



                        obj.FirstName = (string)objDataReader["FirstName"];
                        obj.LastName = (string)objDataReader["LastName"];
                        obj.Address = objDataReader["Address"] is DBNull ? "" : Convert.ToString(objDataReader["Address"]);
                        obj.MobileNumber = objDataReader["MobileNumber"] is DBNull ? "" : Convert.ToString(objDataReader["MobileNumber"]);

                        obj.AlternateContacts = objDataReader["AlternateContacts"] is DBNull ? "" : Convert.ToString(objDataReader["AlternateContacts"]);
                        obj.DOJ = objDataReader["DOJ"] is DBNull ? DateTime.MinValue : Convert.ToDateTime(objDataReader["DOJ"]);
                        obj.DOB = objDataReader["DOB"] is DBNull ? DateTime.MinValue : Convert.ToDateTime(objDataReader["DOB"]);
                        obj.email_ID = objDataReader["email_ID"] is DBNull ? "" : Convert.ToString(objDataReader["email_ID"]);
                        obj.OtherDetails = objDataReader["OtherDetails"] is DBNull ? "" : Convert.ToString(objDataReader["OtherDetails"]);
                        obj.Reference = objDataReader["Reference"] is DBNull ? "" : Convert.ToString(objDataReader["Reference"]);
                        obj.Status = (string)objDataReader["Status"];
                        obj.password = (string)objDataReader["password"];

                        objAgencyMasterClass = obj;
                    }
                }
                // Builds the same pipe-separated SMS language string as the login path, and only
                // for a found user.
                if (objAgencyMasterClass != null)
                {
                    DataTable languages = new DataTable();
                    SqlDataAdapter adapter = new SqlDataAdapter("Select * from SMS_Languages", ConnectionClass.GetRemoteSqlConnection());
                    adapter.Fill(languages);
                    foreach (DataRow row in languages.Rows)
                    {
                        objAgencyMasterClass.Categories = objAgencyMasterClass.Categories + row["Language"].ToString() + "|";
                    }
                    if (objAgencyMasterClass.Categories.Length > 0) 
                        objAgencyMasterClass.Categories = objAgencyMasterClass.Categories.Substring(0, objAgencyMasterClass.Categories.Length - 1);
                }
                
                objConnection.Close();

                return objAgencyMasterClass;
            }
        }

        /// <summary>
        /// Runs the same query as the login path with no credential check, and also selects
        /// Agency_Code. Profile_Pic and IsEmailVerified are not read, so they keep their defaults.
        /// Returns null when no active user of an active agency has the number.
        /// </summary>
        [OperationContract]
        public AgencyMasterClass_Properties GetAgencyByMobile(string mobile)
        {
            using (SqlConnection objConnection = ConnectionClass.GetRemoteSqlConnection())
            {
                SqlCommand objCommand;
                SqlDataReader objDataReader;

                AgencyMasterClass_Properties objAgencyMasterClass = null;



                objCommand = new SqlCommand("select um.Agency_ID,am.Agency_Code,am.Agency_Name,um.Emp_ID,um.Emp_code,um.FirstName,um.LastName,um.Address,um.MobileNumber,um.AlternateContacts,um.DOJ,um.DOB,um.email_ID,um.Reference,um.OtherDetails,um.Status,um.password,um.User_ID from UserMaster um inner join AgencyMaster am on am.Agency_ID=um.Agency_ID where um.MobileNumber=@MobileNumber and am.Status='Y' and um.Status='Y'");
                objCommand.Parameters.AddWithValue("@MobileNumber", (object)mobile ?? DBNull.Value);
                objConnection.Open();
                objCommand.Connection = objConnection;

                using (objDataReader = objCommand.ExecuteReader())
                {
                    if (objDataReader.HasRows == true)
                    {

                        objDataReader.Read();


                        AgencyMasterClass_Properties obj = new AgencyMasterClass_Properties();

                        obj.Agency_ID = (int)objDataReader["Agency_ID"];
                        // Agency_Code is cast directly, so a NULL code in AgencyMaster throws
                        // here.
                        obj.Agency_Code = (string)objDataReader["Agency_Code"];
                        obj.Agency_Name = (string)objDataReader["Agency_Name"];
                        obj.Emp_ID = (int)objDataReader["Emp_ID"];
                        obj.Emp_code = (string)objDataReader["Emp_code"];



                        obj.FirstName = (string)objDataReader["FirstName"];
                        obj.LastName = (string)objDataReader["LastName"];
                        obj.Address = objDataReader["Address"] is DBNull ? "" : Convert.ToString(objDataReader["Address"]);
                        obj.MobileNumber = objDataReader["MobileNumber"] is DBNull ? "" : Convert.ToString(objDataReader["MobileNumber"]);

                        obj.AlternateContacts = objDataReader["AlternateContacts"] is DBNull ? "" : Convert.ToString(objDataReader["AlternateContacts"]);
                        obj.DOJ = objDataReader["DOJ"] is DBNull ? DateTime.MinValue : Convert.ToDateTime(objDataReader["DOJ"]);
                        obj.DOB = objDataReader["DOB"] is DBNull ? DateTime.MinValue : Convert.ToDateTime(objDataReader["DOB"]);
                        obj.email_ID = objDataReader["email_ID"] is DBNull ? "" : Convert.ToString(objDataReader["email_ID"]);
                        obj.OtherDetails = objDataReader["OtherDetails"] is DBNull ? "" : Convert.ToString(objDataReader["OtherDetails"]);
                        obj.Reference = objDataReader["Reference"] is DBNull ? "" : Convert.ToString(objDataReader["Reference"]);
                        obj.Status = (string)objDataReader["Status"];
                        obj.password = (string)objDataReader["password"];

                        // User_ID falls back to 0 when the column is NULL.
                        obj.User_ID = objDataReader["User_ID"] is DBNull ? 0 : (int)objDataReader["User_ID"];

                        objAgencyMasterClass = obj;
                    }
                }
                if (objAgencyMasterClass != null)
                {
                    DataTable languages = new DataTable();
                    SqlDataAdapter adapter = new SqlDataAdapter("Select * from SMS_Languages", ConnectionClass.GetRemoteSqlConnection());
                    adapter.Fill(languages);
                    foreach (DataRow row in languages.Rows)
                    {
                        objAgencyMasterClass.Categories = objAgencyMasterClass.Categories + row["Language"].ToString() + "|";
                    }
                    if (objAgencyMasterClass.Categories.Length > 0) 
                        objAgencyMasterClass.Categories = objAgencyMasterClass.Categories.Substring(0, objAgencyMasterClass.Categories.Length - 1);
                }
                
                objConnection.Close();

                return objAgencyMasterClass;
            }
        }
        #endregion

        #region Change_Password
        /// <summary>
        /// The forgot_password procedure does all the matching and updating. The method passes the
        /// agent code, email and new password, then returns the procedure's RETURN value unchanged,
        /// so the procedure alone decides what that number means.
        /// </summary>
        [OperationContract]
        public int forgotPasswordChange(string Agent_Cod, string EmailID, string newPassword)
        {
            using (SqlConnection cnn = ConnectionClass.GetRemoteSqlConnection())
            {
                cnn.Open();
                SqlCommand cmd = new SqlCommand("forgot_password", cnn);
                cmd.CommandType = CommandType.StoredProcedure;

                cmd.Parameters.AddWithValue("@Agent_Code", Agent_Cod);
                cmd.Parameters.AddWithValue("@Email", EmailID);
                cmd.Parameters.AddWithValue("@newPassword", newPassword);
                // A ReturnValue parameter receives the value of the procedure's RETURN statement.
                // It is filled only after ExecuteNonQuery completes, which is why it is read
                // afterwards.
                cmd.Parameters.Add("@Rt", SqlDbType.Int).Direction = ParameterDirection.ReturnValue;

                cmd.ExecuteNonQuery();
                int count = Convert.ToInt32(cmd.Parameters["@Rt"].Value);
                return count;

            }



        }

        /// <summary>
        /// Sends the employee ID with the new and old password to change_password. The procedure
        /// decides whether the old password matches, and its RETURN value is passed back as is.
        /// </summary>
        [OperationContract]
        public int PasswordChange(int Emp_ID, string Password, string oldpassword)
        {
            using (SqlConnection cnn = ConnectionClass.GetRemoteSqlConnection())
            {


                cnn.Open();
                SqlCommand cmd = new SqlCommand("change_password", cnn);
                cmd.CommandType = CommandType.StoredProcedure;

                cmd.Parameters.AddWithValue("@Emp_ID", Emp_ID);
                cmd.Parameters.AddWithValue("@password", Password);
                cmd.Parameters.AddWithValue("@oldpassword", oldpassword);
                cmd.Parameters.Add("@Rt", SqlDbType.Int).Direction = ParameterDirection.ReturnValue;

                cmd.ExecuteNonQuery();
                int count = Convert.ToInt32(cmd.Parameters["@Rt"].Value);
                return count;

            }



        }
        #endregion

        #region Employee_Type


        [OperationContract]
        public int EmpType_Insert(EmpType InsertRecord)
        {
            using (SqlConnection cnn = ConnectionClass.GetRemoteSqlConnection())
            {
                cnn.Open();
                SqlCommand cmd = new SqlCommand("EmpType_Insert", cnn);
                cmd.CommandType = CommandType.StoredProcedure;
                // An output parameter with no input value: the procedure writes the new key into
                // it, and the key can be read only after execution.
                cmd.Parameters.Add("@Emp_Type_ID", SqlDbType.Int).Direction = ParameterDirection.Output;
                cmd.Parameters.AddWithValue("@Emp_Type", InsertRecord.Emp_Type);
                cmd.Parameters.AddWithValue("@Agency_ID", InsertRecord.Agency_ID);
                cmd.Parameters.AddWithValue("@OrderNo", InsertRecord.OrderNo);
                cmd.Parameters.AddWithValue("@Status", InsertRecord.Status);
                cmd.Parameters.AddWithValue("@User_ID", InsertRecord.User_ID);
                cmd.Parameters.AddWithValue("@User_Host", InsertRecord.User_Host);
                cmd.Parameters.AddWithValue("@Posted_Time", InsertRecord.Posted_Time);
                cmd.Parameters.AddWithValue("@Device_Type", InsertRecord.Device_Type);
                cmd.Parameters.Add("@Return", SqlDbType.Int).Direction = ParameterDirection.ReturnValue;
                cmd.ExecuteNonQuery();
                int result = (int)cmd.Parameters["@Return"].Value;
                if (result > 0)
                    result = (int)cmd.Parameters["@Emp_Type_ID"].Value;

                return result;
            }
        }
        /// <summary>
        /// Updates the type keyed by Emp_Type_ID. Unlike the insert, the audit fields (User_ID,
        /// User_Host, Posted_Time, Device_Type) are not sent, and the RETURN value is returned with
        /// no key substitution.
        /// </summary>
        [OperationContract]
        public int EmpType_Modify(EmpType InsertRecord)
        {

            using (SqlConnection cnn = ConnectionClass.GetRemoteSqlConnection())
            {
                cnn.Open();
                SqlCommand cmd = new SqlCommand("EmpType_Modify", cnn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@Emp_Type_ID", InsertRecord.Emp_Type_ID);
                cmd.Parameters.AddWithValue("@Emp_Type", InsertRecord.Emp_Type);
                cmd.Parameters.AddWithValue("@Agency_ID", InsertRecord.Agency_ID);
                cmd.Parameters.AddWithValue("@OrderNo", InsertRecord.OrderNo);
                cmd.Parameters.AddWithValue("@Status", InsertRecord.Status);
                cmd.Parameters.Add("@Return", SqlDbType.Int).Direction = ParameterDirection.ReturnValue;
                cmd.ExecuteNonQuery();
                int result = (int)cmd.Parameters["@Return"].Value;
                return result;
            }


        }
        /// <summary>
        /// Passes only the key to EmpType_Delete and returns the procedure's RETURN value directly.
        /// </summary>
        [OperationContract]
        public int EmpType_Delete(int Emp_Type_ID)
        {

            using (SqlConnection cnn = ConnectionClass.GetRemoteSqlConnection())
            {
                cnn.Open();
                SqlCommand cmd = new SqlCommand("EmpType_Delete", cnn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@Emp_Type_ID", Emp_Type_ID);
                cmd.Parameters.Add("@Return", SqlDbType.Int).Direction = ParameterDirection.ReturnValue;
                cmd.ExecuteNonQuery();
                int result = (int)cmd.Parameters["@Return"].Value;
                return result;
            }

        }
        /// <summary>
        /// Lists one agency's employee types sorted by name. Status becomes 'Active' for 'Y' and
        /// 'Inactive' for anything else, including NULL, since the CASE ELSE catches it. The agency
        /// ID is an int, so it is formatted into the SQL text as digits.
        /// </summary>
        [OperationContract]
        public List<EmpType> getEmpTypes(int AgentId)
        {
            using (SqlConnection cnn = ConnectionClass.GetRemoteSqlConnection())
            {
                DataTable dt = new DataTable();
                SqlDataAdapter adpt = new SqlDataAdapter();
                SqlCommand cmd = new SqlCommand("select Emp_Type_ID,Emp_Type,Agency_ID,OrderNo,(CASE WHEN STATUS = 'Y' THEN 'Active' ELSE 'Inactive' END) as Status from EmpType Where Agency_ID=" + AgentId + " order by Emp_Type");
                cnn.Open();
                cmd.Connection = cnn;
                adpt.SelectCommand = cmd;
                adpt.Fill(dt);

                // The Select is lazy: rows are projected only by ToList at the end, which still
                // works after cnn.Close because the data already sits in the DataTable.
                // Field<short> requires OrderNo to be a smallint column with no NULLs. The lookup
                // "status" finds the "Status" alias because DataRow column names match
                // case-insensitively when there is no exact match.
                var res = dt.AsEnumerable().
                    Select(row => new EmpType
                    {
                        Emp_Type_ID = row.Field<int>("Emp_Type_ID"),
                        Emp_Type = row.Field<string>("Emp_Type"),
                        Agency_ID = row.Field<int>("Agency_ID"),
                        OrderNo = row.Field<short>("OrderNo"),
                        Status = row.Field<string>("status"),

                    });
                cnn.Close();
                return res.ToList();
            }
            
        }
        #endregion

        #region Employee_Master

        [OperationContract]
        public int EmployeeMaster_insert(EmployeeMaster InsertRecord)
        {
            using (SqlConnection cnn = ConnectionClass.GetRemoteSqlConnection())
            {
                cnn.Open();
                SqlCommand cmd = new SqlCommand("EmployeeMaster_insert", cnn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@Emp_ID", SqlDbType.Int).Direction = ParameterDirection.Output;
                cmd.Parameters.AddWithValue("@Agency_ID", InsertRecord.Agency_ID);
                cmd.Parameters.AddWithValue("@Emp_Type_ID", InsertRecord.Emp_Type_ID);
                cmd.Parameters.AddWithValue("@Emp_code", InsertRecord.Emp_code);
                cmd.Parameters.AddWithValue("@password", InsertRecord.password);
                cmd.Parameters.AddWithValue("@FirstName", InsertRecord.FirstName);
                cmd.Parameters.AddWithValue("@LastName", InsertRecord.LastName);
                cmd.Parameters.AddWithValue("@Address", InsertRecord.Address);
                cmd.Parameters.AddWithValue("@MobileNumber", InsertRecord.MobileNumber);
                cmd.Parameters.AddWithValue("@AlternateContacts", InsertRecord.AlternateContacts);
                cmd.Parameters.AddWithValue("@DOJ", InsertRecord.DOJ);
                cmd.Parameters.AddWithValue("@DOB", InsertRecord.DOB);
                cmd.Parameters.AddWithValue("@Qualification", InsertRecord.Qualification);
                cmd.Parameters.AddWithValue("@email_ID", InsertRecord.email_ID);
                cmd.Parameters.AddWithValue("@Reference", InsertRecord.Reference);
                cmd.Parameters.AddWithValue("@OtherDetails", InsertRecord.OtherDetails);
                cmd.Parameters.AddWithValue("@Status", InsertRecord.Status);
                cmd.Parameters.AddWithValue("@User_ID", InsertRecord.User_ID);
                cmd.Parameters.AddWithValue("@User_Host", InsertRecord.User_Host);
                cmd.Parameters.AddWithValue("@Posted_Time", InsertRecord.Posted_Time);
                cmd.Parameters.AddWithValue("@Device_Type", InsertRecord.Device_Type);
                cmd.Parameters.AddWithValue("@Category_ids", InsertRecord.Category_ids);
                cmd.Parameters.AddWithValue("@SMSids", InsertRecord.SMSids);
                cmd.Parameters.Add("@Return", SqlDbType.Int).Direction = ParameterDirection.ReturnValue;
                cmd.ExecuteNonQuery();

                int result = (int)cmd.Parameters["@Return"].Value;
                if (result > 0)
                {
                    result = (int)cmd.Parameters["@Emp_ID"].Value;

                    // Must come after @Emp_ID is read, because it needs the new employee's key,
                    // and it runs only when the insert succeeded.
                    AgencyContactLabels(InsertRecord.Agency_ID, result);
                }
                return result;
            }
        }
        /// <summary>
        /// Sends the same profile fields as the insert, including password, Category_ids and
        /// SMSids, keyed by Emp_ID but without the audit fields. The RETURN value is returned
        /// directly.
        /// </summary>
        [OperationContract]
        public int EmployeeMaster_modify(EmployeeMaster InsertRecord)
        {

            using (SqlConnection cnn = ConnectionClass.GetRemoteSqlConnection())
            {
                cnn.Open();
                SqlCommand cmd = new SqlCommand("EmployeeMaster_modify", cnn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@Emp_ID", InsertRecord.Emp_ID);
                cmd.Parameters.AddWithValue("@Agency_ID", InsertRecord.Agency_ID);
                cmd.Parameters.AddWithValue("@Emp_Type_ID", InsertRecord.Emp_Type_ID);
                cmd.Parameters.AddWithValue("@Emp_code", InsertRecord.Emp_code);
                cmd.Parameters.AddWithValue("@password", InsertRecord.password);
                cmd.Parameters.AddWithValue("@FirstName", InsertRecord.FirstName);
                cmd.Parameters.AddWithValue("@LastName", InsertRecord.LastName);
                cmd.Parameters.AddWithValue("@Address", InsertRecord.Address);
                cmd.Parameters.AddWithValue("@MobileNumber", InsertRecord.MobileNumber);
                cmd.Parameters.AddWithValue("@AlternateContacts", InsertRecord.AlternateContacts);
                cmd.Parameters.AddWithValue("@DOJ", InsertRecord.DOJ);
                cmd.Parameters.AddWithValue("@DOB", InsertRecord.DOB);
                cmd.Parameters.AddWithValue("@Qualification", InsertRecord.Qualification);
                cmd.Parameters.AddWithValue("@email_ID", InsertRecord.email_ID);
                cmd.Parameters.AddWithValue("@Reference", InsertRecord.Reference);
                cmd.Parameters.AddWithValue("@OtherDetails", InsertRecord.OtherDetails);
                cmd.Parameters.AddWithValue("@Status", InsertRecord.Status);
                cmd.Parameters.AddWithValue("@Category_ids", InsertRecord.Category_ids);
                cmd.Parameters.AddWithValue("@SMSids", InsertRecord.SMSids);
                cmd.Parameters.Add("@Return", SqlDbType.Int).Direction = ParameterDirection.ReturnValue;
                cmd.ExecuteNonQuery();
                int result = (int)cmd.Parameters["@Return"].Value;
                return result;
            }

        }
        /// <summary>
        /// Deletes through the EmployeeMaster_delete procedure by Emp_ID and returns its RETURN
        /// value unchanged.
        /// </summary>
        [OperationContract]
        public int EmployeeMaster_delete(int Emp_ID)
        {
            using (SqlConnection cnn = ConnectionClass.GetRemoteSqlConnection())
            {
                cnn.Open();
                SqlCommand cmd = new SqlCommand("EmployeeMaster_delete", cnn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@Emp_ID", Emp_ID);
                cmd.Parameters.Add("@Return", SqlDbType.Int).Direction = ParameterDirection.ReturnValue;
                cmd.ExecuteNonQuery();
                int result = (int)cmd.Parameters["@Return"].Value;
                return result;
            }

        }
        /// <summary>
        /// Lists every employee of an agency, highest Emp_ID first. Unlike the login queries there
        /// is no Status filter, so inactive employees appear too, shown as 'Inactive'. password is
        /// always returned as an empty string.
        /// </summary>
        [OperationContract]
        public List<EmployeeMaster> getEmployeeMaster(int AgentId)
        {
            using (SqlConnection cnn = ConnectionClass.GetRemoteSqlConnection())
            {
                DataTable dt = new DataTable();
                SqlDataAdapter adpt = new SqlDataAdapter();
                SqlCommand cmd = new SqlCommand("select Emp_ID,Agency_ID,Emp_Type_ID,Emp_code,FirstName,LastName,Address,MobileNumber,AlternateContacts,DOJ,DOB,Qualification,email_ID,Reference,OtherDetails,Profile_Pic,(CASE WHEN STATUS = 'Y' THEN 'Active' ELSE 'Inactive' END) as Status from UserMaster Where Agency_ID=" + AgentId + " order by Emp_ID desc");
                cnn.Open();
                cmd.Connection = cnn;
                adpt.SelectCommand = cmd;
                adpt.Fill(dt);

                // Two further calls run for each row, getUserBusinessCats(emp, agency) and
                // getSender_IDs(agency, emp), with the arguments in opposite order. Both run
                // during ToList after cnn is closed. A Profile_Pic of "a.jpg" becomes
                // "uploadedFiles/a.jpg?ts=" followed by the current time as year, month, day,
                // 12-hour hour, minutes, seconds and hundredths, so the URL differs between calls.
                // A NULL picture gives "".
                var res = dt.AsEnumerable().
                    Select(row => new EmployeeMaster
                    {
                        Emp_ID = row.Field<int>("Emp_ID"),
                        Agency_ID = row.Field<int>("Agency_ID"),
                        Emp_Type_ID = row.IsNull("Emp_Type_ID") ? 0 : row.Field<int>("Emp_Type_ID"),
                        Emp_code = row.Field<string>("Emp_code"),
                        password = "",
                        FirstName = row.Field<string>("FirstName"),
                        LastName = row.Field<string>("LastName"),
                        Address = row.IsNull("Address") ? "" : row.Field<string>("Address"),
                        MobileNumber = row.IsNull("MobileNumber") ? "" : row.Field<string>("MobileNumber"),
                        AlternateContacts = row.IsNull("AlternateContacts") ? "" : row.Field<string>("AlternateContacts"),
                        DOJ = row.IsNull("DOJ") ? DateTime.MinValue : row.Field<DateTime>("DOJ"),
                        DOB = row.IsNull("DOB") ? DateTime.MinValue : row.Field<DateTime>("DOB"),
                        Qualification = row.IsNull("Qualification") ? "" : row.Field<string>("Qualification"),
                        email_ID = row.IsNull("email_ID") ? "" : row.Field<string>("email_ID"),
                        Reference = row.IsNull("Reference") ? "" : row.Field<string>("Reference"),
                        OtherDetails = row.IsNull("OtherDetails") ? "" : row.Field<string>("OtherDetails"),
                        Status = row.Field<string>("Status"),
                        Bcats=getUserBusinessCats(row.Field<int>("Emp_ID"),row.Field<int>("Agency_ID")),
                        senderIDs = getSender_IDs(row.Field<int>("Agency_ID"), row.Field<int>("Emp_ID")),
                        Profile_Pic = row.IsNull("Profile_Pic") ? "" : "uploadedFiles/" + row.Field<string>("Profile_Pic") + "?ts=" + DateTime.Now.ToString("yyyyMMddhhmmssff")

                    });
                cnn.Close();
                return res.ToList();
            }
        }

        /// <summary>
        /// Returns the agency's full category list from getBusiness_Category_Master_Table, with
        /// Status set to "Y" on each category assigned to the employee. Unassigned categories keep
        /// the Status the master table gave them. For example, master categories 1, 2 and 3 with an
        /// assignment of {2} give three items, with only item 2 forced to "Y".
        /// </summary>
        private List<Business_Category_Properties> getUserBusinessCats(int empid, int agencyID)
        {
            DataTable masterTable = getBusiness_Category_Master_Table(agencyID);

            using (SqlConnection cnn = ConnectionClass.GetRemoteSqlConnection())
            {
                DataTable dt = new DataTable();
                SqlDataAdapter adpt = new SqlDataAdapter();
                // Reads the employee's assigned category IDs keyed by Emp_ID alone; agencyID only
                // chooses which master list they are matched against.
                SqlCommand cmd = new SqlCommand("select Category_ID from User_Business_Categories where Emp_ID=" + empid + " ");
                cnn.Open();
                cmd.Connection = cnn;
                adpt.SelectCommand = cmd;
                adpt.Fill(dt);

                var res = dt.AsEnumerable().
                    Select(row => new Business_Category_Properties
                    {
                        Category_ID = row.Field<int>("Category_ID")
                    });

                foreach (Business_Category_Properties B_ID in res)
                {
                    // The filter text is, for example, "Category_ID=2", and only the first
                    // matching row is flagged. The change lives only in this in-memory table and
                    // is not written back to the database.
                    DataRow[] rows = masterTable.Select("Category_ID=" + B_ID.Category_ID + "" + "");

                    if (rows.Length > 0)
                        rows[0]["Status"] = "Y";

                }

                // The master table drives the output, not the assignment rows, so assignments to
                // categories missing from the agency's master table are dropped.
                var cats = masterTable.AsEnumerable().
                  Select(row => new Business_Category_Properties
                  {
                      Category_ID = row.Field<int>("Category_ID"),
                      Category = row.Field<string>("Category"),
                      Status = row.Field<string>("Status"),

                  });

                cnn.Close();
                return cats.ToList();
            }




        }
        #endregion

    }
}
