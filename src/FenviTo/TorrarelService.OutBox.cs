/*
 * Registration checks and campaign reporting for this service, all done through SQL Server
 * connections from GetRemoteSqlConnection, each opened and disposed within a single call. GetOTPs
 * uses IsNewMobile and IsNewEmail to turn a mobile number or e-mail already on UserMaster into a
 * code of 22, 33 or 44; only when both are free does it store the OTPs through the OPTs_Insert
 * procedure. ReceiveOTP_Request makes its own pair of codes with GenerateOTP and stores them
 * through Reg_OTP_Insert. The three outbox methods fill a DataTable with campaign master rows plus
 * per-campaign totals from the transaction tables, rewrite status codes as words in that table,
 * and then project each row into SMS_Campaign_Properties. Some string fields of that class are
 * reused to carry numbers. The methods here keep no fields of their own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Text;
using System.Data;
using System.Data.OleDb;
using System.Security.Cryptography;
using System.Data.SqlClient;
using Spire.Xls;
using System.IO.Compression;
using System.ServiceModel.Activation;
using System.Web;
using System.Security.Principal;
using System.Data.SqlTypes;
using NAudio.Wave;
using System.Diagnostics;


namespace FenviTo
{
    public partial class TorrarelService
    {
        #region IsNew Email
        /// <summary>
        /// Returns true when no UserMaster row has this email_ID. ExecuteScalar gives null when the
        /// query finds no row, and DBNull when the first matching row has a NULL Emp_ID; both count
        /// as a new address. Any other value means the address is already taken.
        /// </summary>
        private bool IsNewEmail(string Email)
        {
            try
            {
                using (SqlConnection connection = FenviTo.Database.ConnectionClass.GetRemoteSqlConnection())
                {
                    connection.Open();
                    SqlCommand cmd = new SqlCommand("select Emp_ID from UserMaster where email_ID=@Email", connection);
                    cmd.Parameters.AddWithValue("@Email", Email);
                    object val = cmd.ExecuteScalar();
                    if (val is System.DBNull) // No user with this e-mail
                        return true;
                    if (val == null) // No user with this e-mail
                        return true;
                    else // There is a user with this e-mail
                        return false;
                }
            }
            catch (Exception e)
            {
                // Any failure here, such as opening the connection or running the query, is
                // rethrown as a plain Exception that carries only the message. Callers therefore
                // cannot catch SqlException by type from this method.
                throw new Exception(e.Message);
            }
        }
        #endregion
        #region Receive OTPs
        /// <summary>
        /// Result codes: 22 means the mobile is already registered, 33 the e-mail, and 44 both.
        /// When both are free the OTPs are inserted, and the call returns 1 if the procedure's
        /// return value is positive and 0 otherwise.
        /// </summary>
        [OperationContract]
        public int GetOTPs(string MobileNo, string Email, int MOTP, int EOTP)
        {
            short retVal = 0;
            int iretVal = 0;
            // An empty e-mail becomes the marker "0". The check below treats that marker as "no
            // e-mail given", so no lookup runs, and the marker is also what gets passed as @Email
            // to the procedure.
            if (Email.Length == 0)
                Email = "0";

            bool sts = IsNewMobile(MobileNo);
            if (!sts)
            {
                retVal = 22;

            }
            if (Email != "0")
            {
                bool status = IsNewEmail(Email);
                if (!status)
                {
                    // Example: a taken mobile sets 22, and a taken e-mail then raises it to 44. A
                    // free mobile with a taken e-mail gives 33.
                    if (retVal == 22)
                        retVal = 44;
                    else
                        retVal = 33;

                }
            }
            // Only a clean check reaches the insert. Any conflict code is returned straight away
            // and nothing is stored.
            if (retVal == 0)
            {
                try
                {
                    using (SqlConnection connection = FenviTo.Database.ConnectionClass.GetRemoteSqlConnection())
                    {
                        connection.Open();
                        SqlCommand cmd = new SqlCommand("OPTs_Insert", connection);
                        //Sets command type as StoredProcedure
                        cmd.CommandType = CommandType.StoredProcedure;

                        //Pass through the SP parameters
                        cmd.Parameters.AddWithValue("@Mobile", MobileNo);
                        cmd.Parameters.AddWithValue("@MOTP", MOTP);
                        cmd.Parameters.AddWithValue("@Email", Email);
                        cmd.Parameters.AddWithValue("@EOTP", EOTP);
                        // The procedure's RETURN value can only be read through this parameter
                        // after ExecuteNonQuery has run. The method reduces it to 1 when positive
                        // and to 0 otherwise.
                        cmd.Parameters.Add("@Return", SqlDbType.Int).Direction = ParameterDirection.ReturnValue;

                        //execute cmd
                        cmd.ExecuteNonQuery();
                        iretVal = (int)cmd.Parameters["@Return"].Value;
                        if (iretVal > 0)
                            return 1;
                        else
                            return 0;
                    }
                }
                catch (Exception e)
                {
                    throw new Exception(e.Message);
                }
            }
            else
                return retVal;
        }
        #endregion
        #region Send SMS and Email OTPs
        private bool SendMobileOTP()
        {
            return false;
        }
        private bool SendEmailOTP()
        {
            return false;
        }
        #endregion
        #region Receive OTP Request from Registration
        /// <summary>
        /// Fills four bytes from the cryptographic generator and reduces them to a six-digit code.
        /// The remainder mod 899999 lies in 0..899998, so adding 100000 gives a value from 100000
        /// to 999998. Example: bytes read as 1,000,000 give 1,000,000 % 899999 = 100001, and adding
        /// 100000 gives 200001.
        /// </summary>
        private static int GenerateOTP()
        {
            byte[] bytes = new byte[4];
            using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
            {
                rng.GetBytes(bytes);
            }
            return (int)(BitConverter.ToUInt32(bytes, 0) % 899999) + 100000;
        }
        /// <summary>
        /// Creates separate mobile and e-mail codes, stores them through Reg_OTP_Insert and reads
        /// the procedure's return value. Only a return of 1 leads to the two send helpers; the call
        /// then returns 1 when both report success and 0 otherwise. Any other value from the
        /// procedure is passed back to the caller unchanged.
        /// </summary>
        public int ReceiveOTP_Request(String MobileNo, string EmailID)
        {
            int MOTP = GenerateOTP();
            int EOTP = GenerateOTP();
            int Return = 0;
            try
            {
                using (SqlConnection connection = FenviTo.Database.ConnectionClass.GetRemoteSqlConnection())
                {
                    connection.Open();
                    SqlCommand cmd = new SqlCommand("Reg_OTP_Insert", connection);
                    //Sets command type as StoredProcedure
                    cmd.CommandType = CommandType.StoredProcedure;

                    //Pass through the SP parameters
                    cmd.Parameters.AddWithValue("@Mobile", MobileNo);
                    cmd.Parameters.AddWithValue("@Email", EmailID);
                    cmd.Parameters.AddWithValue("@MOTP", MOTP);
                    cmd.Parameters.AddWithValue("@EOTP", EOTP);
                    cmd.Parameters.Add("@Return", SqlDbType.Int).Direction = ParameterDirection.ReturnValue;

                    //execute cmd
                    cmd.ExecuteNonQuery();
                    // The RETURN value is read only after execution; a NULL here would fail the
                    // int cast and land in the catch below.
                    Return = (int)cmd.Parameters["@Return"].Value;
                    if (Return == 1)
                    {
                        bool sts = SendMobileOTP();
                        bool sts1 = SendEmailOTP();
                        if (sts & sts1)
                            return 1;
                        else
                            return 0;
                    }
                    else
                        return Return;
                }
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
        }
        #endregion
        #region Outbox Campaigns
        /// <summary>
        /// Lists one employee's campaigns created within a date range, newest first. Each row
        /// carries its mapped status and totals for completed transactions.
        /// </summary>
        [OperationContract]
        public List<SMS_Campaign_Properties> getOutBox(int Emp_ID, DateTime frdt, DateTime todt, string ttype)   //OutBox
        {
            // The comparison is exact and case-sensitive. Every other value, null included, reads
            // the WhatsApp tables instead.
            if (ttype == "SMS")
            {
                using (SqlConnection connection = FenviTo.Database.ConnectionClass.GetRemoteSqlConnection())
                {
                    DataTable campaignTable = new DataTable();
                    SqlDataAdapter dataadapter = new SqlDataAdapter();
                    // Each campaign row gets two correlated subqueries over its transactions with
                    // DeliveryStatus 'CO'. Count is the number of such rows and CreditsUsed is
                    // their No_Credits total, which is NULL when there are none.
                    SqlCommand cmd = new SqlCommand(@"select CampaignID,TdateTime,ScheduleDateTime,Campaign_Status, (select count(*) from SMS_Campaign_Trans Where CampaignID=s.CampaignID and DeliveryStatus='CO') as Count, (select Sum(No_Credits) from SMS_Campaign_Trans Where CampaignID=s.CampaignID and DeliveryStatus='CO') as CreditsUsed from SMS_Campaign_Master s where Emp_ID = @Emp_ID   and TdateTime between @frdt and   @todt order by TdateTime desc", connection);
                    cmd.Parameters.AddWithValue("@Emp_ID", Emp_ID);
                    // The range is sent as text that covers whole days: from the start of frdt's
                    // date to 23:59:59 on todt's date. The time parts of both arguments are
                    // ignored, and BETWEEN includes both end days.
                    cmd.Parameters.AddWithValue("@frdt", frdt.ToString("yyyy/MM/dd 00:00:00"));
                    cmd.Parameters.AddWithValue("@todt", todt.ToString("yyyy/MM/dd 23:59:59"));
                    connection.Open();
                    cmd.Connection = connection;
                    dataadapter.SelectCommand = cmd;
                    dataadapter.Fill(campaignTable);
                    // Status codes are rewritten in the DataTable itself, before the projection
                    // reads them. Codes other than NS, ST and CO pass through unchanged.
                    foreach (DataRow row in campaignTable.Rows)
                    {
                        if (row["Campaign_Status"].ToString() == "NS")
                        {
                            row["Campaign_Status"] = "Not Started";
                        }
                        else if (row["Campaign_Status"].ToString() == "ST")
                        {
                            row["Campaign_Status"] = "Started";
                        }
                        else if (row["Campaign_Status"].ToString() == "CO")
                        {
                            row["Campaign_Status"] = "Completed";
                        }
                    }
                    // The query runs over the filled in-memory DataTable. Materialising it with
                    // ToList after the connection closes therefore still works.
                    var tableQuery = from row in campaignTable.AsEnumerable()
                                     select new SMS_Campaign_Properties
                                     {
                                         CampaignID = row.Field<int>("CampaignID"),
                                         TdateTime = row.Field<DateTime>("TdateTime"),
                                         ScheduleDateTime = row.Field<DateTime>("ScheduleDateTime"),
                                         Campaign_Status = row.Field<string>("Campaign_Status"),
                                         MobileNo = row.IsNull("CreditsUsed") == true ? "0" : row.Field<int>("CreditsUsed").ToString(),
                                         SenderID = row.IsNull("Count") == true ? "0" : row.Field<int>("Count").ToString()
                                     };
                    connection.Close();
                    return tableQuery.ToList();
                }
            }
            else
            {
                using (SqlConnection connection = FenviTo.Database.ConnectionClass.GetRemoteSqlConnection())
                {
                    DataTable campaignTable = new DataTable();
                    SqlDataAdapter dataadapter = new SqlDataAdapter();
                    // Same flow as the SMS branch, but against the WhatsApp master and transaction
                    // tables. The projection fills MobileNo with credits used and does not set
                    // SenderID.
                    SqlCommand cmd = new SqlCommand(@"select CampaignID,TdateTime,ScheduleDateTime,Campaign_Status, (select count(*) from WhatsApp_Campaign_Trans Where CampaignID=s.CampaignID and DeliveryStatus='CO') as Count, (select Sum(No_Credits) from WhatsApp_Campaign_Trans Where CampaignID=s.CampaignID and DeliveryStatus='CO') as CreditsUsed from WhatsApp_Campaign_Master s where Emp_ID = @Emp_ID   and TdateTime between @frdt and   @todt order by TdateTime desc", connection);
                    cmd.Parameters.AddWithValue("@Emp_ID", Emp_ID);
                    cmd.Parameters.AddWithValue("@frdt", frdt.ToString("yyyy/MM/dd 00:00:00"));
                    cmd.Parameters.AddWithValue("@todt", todt.ToString("yyyy/MM/dd 23:59:59"));
                    connection.Open();
                    cmd.Connection = connection;
                    dataadapter.SelectCommand = cmd;
                    dataadapter.Fill(campaignTable);
                    foreach (DataRow row in campaignTable.Rows)
                    {
                        if (row["Campaign_Status"].ToString() == "NS")
                        {
                            row["Campaign_Status"] = "Not Started";
                        }
                        else if (row["Campaign_Status"].ToString() == "ST")
                        {
                            row["Campaign_Status"] = "Started";
                        }
                        else if (row["Campaign_Status"].ToString() == "CO")
                        {
                            row["Campaign_Status"] = "Completed";
                        }
                    }
                    var tableQuery = from row in campaignTable.AsEnumerable()
                                     select new SMS_Campaign_Properties
                                     {
                                         CampaignID = row.Field<int>("CampaignID"),
                                         TdateTime = row.Field<DateTime>("TdateTime"),
                                         ScheduleDateTime = row.Field<DateTime>("ScheduleDateTime"),
                                         Campaign_Status = row.Field<string>("Campaign_Status"),
                                         MobileNo = row.IsNull("CreditsUsed") == true ? "0" : row.Field<int>("CreditsUsed").ToString(),
                                     };
                    connection.Close();
                    return tableQuery.ToList();
                }
            }
        }
        /// <summary>
        /// Lists every campaign of one Emp_ID, newest first, with a breakdown by delivery status.
        /// The status wording differs from getOutBox: NA is shown as In-Process and NS as Approved.
        /// </summary>
        [OperationContract]
        public List<SMS_Campaign_Properties> getOutBox2(int Emp_ID)   //Send List/Campaign Logs
        {
            using (SqlConnection connection = FenviTo.Database.ConnectionClass.GetRemoteSqlConnection())
            {
                DataTable campaignTable = new DataTable();
                SqlDataAdapter dataadapter = new SqlDataAdapter();
                // Each total is the master row's own counter plus the No_Credits sum of
                // transactions with the matching DeliveryStatus code. IsNull on the sum keeps an
                // empty subquery at 0. Example: Errors = 2 and E-status transactions worth 3
                // credits give Error = 5.
                SqlCommand cmd = new SqlCommand(@"select CampaignID, TdateTime, ScheduleDateTime, Campaign_Status, (Completed + Send + Errors + Expired + Failed + Undelivered + Invalid + Reserved + NotStarted + Delivered) + (select IsNull(Sum(No_Credits), 0) from SMS_Campaign_Trans Where CampaignID=s.CampaignID and DeliveryStatus='CO') as CreditsUsed, Errors + (select IsNull(Sum(No_Credits), 0) from SMS_Campaign_Trans Where CampaignID=s.CampaignID and DeliveryStatus='E') as Error, Expired + (select IsNull(Sum(No_Credits), 0) from SMS_Campaign_Trans Where CampaignID=s.CampaignID and DeliveryStatus='X') as Expired, Send + (select IsNull(Sum(No_Credits), 0) from SMS_Campaign_Trans Where CampaignID=s.CampaignID and DeliveryStatus='S') as Send, Completed + (select IsNull(Sum(No_Credits), 0) from SMS_Campaign_Trans Where CampaignID=s.CampaignID and DeliveryStatus='CO') as Completed, Delivered + (select IsNull(Sum(No_Credits), 0) from SMS_Campaign_Trans Where CampaignID=s.CampaignID and DeliveryStatus='D') as Delivered, Failed + (select IsNull(Sum(No_Credits), 0) from SMS_Campaign_Trans Where CampaignID=s.CampaignID and DeliveryStatus='F') as Failed, Undelivered + (select IsNull(Sum(No_Credits), 0) from SMS_Campaign_Trans Where CampaignID=s.CampaignID and DeliveryStatus='U') as Undelivered, Invalid + (select IsNull(Sum(No_Credits), 0) from SMS_Campaign_Trans Where CampaignID=s.CampaignID and DeliveryStatus='I') as Invalid, Reserved + (select IsNull(Sum(No_Credits), 0) from SMS_Campaign_Trans Where CampaignID=s.CampaignID and DeliveryStatus='R') as Reserved, NotStarted + (select IsNull(Sum(No_Credits), 0) from SMS_Campaign_Trans Where CampaignID=s.CampaignID and DeliveryStatus='NS') as NotStarted, NoCredits + (select IsNull(Sum(No_Credits), 0) from SMS_Campaign_Trans Where CampaignID=s.CampaignID and DeliveryStatus='NC') as NoCredits from SMS_Campaign_Master s where Emp_ID = @Emp_ID order by TdateTime desc", connection);
                cmd.Parameters.AddWithValue("@Emp_ID", Emp_ID);
                connection.Open();
                cmd.Connection = connection;
                dataadapter.SelectCommand = cmd;
                dataadapter.Fill(campaignTable);
                foreach (DataRow row in campaignTable.Rows)
                {
                    if (row["Campaign_Status"].ToString() == "NA")
                    {
                        row["Campaign_Status"] = "In-Process";
                    }
                    else if (row["Campaign_Status"].ToString() == "NS")
                    {
                        row["Campaign_Status"] = "Approved";
                    }
                    else if (row["Campaign_Status"].ToString() == "ST")
                    {
                        row["Campaign_Status"] = "Started";
                    }
                    else if (row["Campaign_Status"].ToString() == "CO")
                    {
                        row["Campaign_Status"] = "Completed";
                    }
                }
                var tableQuery = from row in campaignTable.AsEnumerable()
                                 select new SMS_Campaign_Properties
                                 {
                                     // Emp_ID is only a placeholder here. After the list is
                                     // materialised it is overwritten with a row number.
                                     Emp_ID = 0,
                                     CampaignID = row.Field<int>("CampaignID"),
                                     TdateTime = row.Field<DateTime>("TdateTime"),
                                     ScheduleDateTime = row.Field<DateTime>("ScheduleDateTime"),
                                     Campaign_Status = row.Field<string>("Campaign_Status"),
                                     SenderID = row.Field<int>("NotStarted").ToString(),
                                     Message = "Error: " + row.Field<int>("Error").ToString() + ", Expired: " + row.Field<int>("Expired").ToString() + ", Send: " + row.Field<int>("Send").ToString() + ", Completed: " + row.Field<int>("Completed").ToString() + ", Delivered: " + row.Field<int>("Delivered").ToString() + ", Failed: " + row.Field<int>("Failed").ToString() + ", Undelivered: " + row.Field<int>("Undelivered").ToString() + ", Invalid: " + row.Field<int>("Invalid").ToString() + ", Reserved: " + row.Field<int>("Reserved").ToString() + ", Not Started: " + row.Field<int>("NotStarted").ToString() + ", No Credits: " + row.Field<int>("NoCredits").ToString(),
                                 };
                connection.Close();
                List<SMS_Campaign_Properties> l = tableQuery.ToList();
                // Numbering follows the query's TdateTime-descending order and starts at 1. So
                // three campaigns get Emp_ID 1, 2 and 3, with the newest numbered 1.
                int cnt = 1;
                foreach (SMS_Campaign_Properties row in l)
                {
                    row.Emp_ID = cnt++;
                }
                return l;
            }
        }
        /// <summary>
        /// Lists the completed campaigns of an agency. The argument is matched against Agency_ID,
        /// not Emp_ID, and only rows with Campaign_Status 'CO' are read, so the mapping below turns
        /// every status into "Completed".
        /// </summary>
        [OperationContract]
        public List<SMS_Campaign_Properties> getSendList(int Emp_ID)   //Campaign Summary
        {
            using (SqlConnection connection = FenviTo.Database.ConnectionClass.GetRemoteSqlConnection())
            {
                DataTable campaignTable = new DataTable();
                SqlDataAdapter dataadapter = new SqlDataAdapter();
                // Unlike getOutBox2, every master counter here is wrapped in IsNull, so a NULL
                // counter counts as 0. CreditsUsed adds the ten master counters, NoCredits
                // excluded, to the credits of CO transactions. Example: Completed 4, Delivered 6,
                // every other counter 0 and CO credits of 2 give CreditsUsed = 4 + 6 + 2 = 12, and
                // Completed itself = 4 + 2 = 6.
                SqlCommand cmd = new SqlCommand(@"select CampaignID, TdateTime, ScheduleDateTime, Campaign_Status, (IsNull(Completed, 0) + IsNull(Send, 0) + IsNull(Errors, 0) + IsNull(Expired, 0) + IsNull(Failed, 0) + IsNull(Undelivered, 0) + IsNull(Invalid, 0) + IsNull(Reserved, 0) + IsNull(NotStarted, 0) + IsNull(Delivered, 0)) + (select IsNull(Sum(No_Credits), 0) from SMS_Campaign_Trans Where CampaignID=s.CampaignID and DeliveryStatus='CO') as CreditsUsed, IsNull(Errors, 0) + (select IsNull(Sum(No_Credits), 0) from SMS_Campaign_Trans Where CampaignID=s.CampaignID and DeliveryStatus='E') as Error, IsNull(Expired, 0) + (select IsNull(Sum(No_Credits), 0) from SMS_Campaign_Trans Where CampaignID=s.CampaignID and DeliveryStatus='X') as Expired, IsNull(Send, 0) + (select IsNull(Sum(No_Credits), 0) from SMS_Campaign_Trans Where CampaignID=s.CampaignID and DeliveryStatus='S') as Send, IsNull(Completed, 0) + (select IsNull(Sum(No_Credits), 0) from SMS_Campaign_Trans Where CampaignID=s.CampaignID and DeliveryStatus='CO') as Completed, IsNull(Delivered, 0) + (select IsNull(Sum(No_Credits), 0) from SMS_Campaign_Trans Where CampaignID=s.CampaignID and DeliveryStatus='D') as Delivered, IsNull(Failed, 0) + (select IsNull(Sum(No_Credits), 0) from SMS_Campaign_Trans Where CampaignID=s.CampaignID and DeliveryStatus='F') as Failed, IsNull(Undelivered, 0) + (select IsNull(Sum(No_Credits), 0) from SMS_Campaign_Trans Where CampaignID=s.CampaignID and DeliveryStatus='U') as Undelivered, IsNull(Invalid, 0) + (select IsNull(Sum(No_Credits), 0) from SMS_Campaign_Trans Where CampaignID=s.CampaignID and DeliveryStatus='I') as Invalid, IsNull(Reserved, 0) + (select IsNull(Sum(No_Credits), 0) from SMS_Campaign_Trans Where CampaignID=s.CampaignID and DeliveryStatus='R') as Reserved, IsNull(NotStarted, 0) + (select IsNull(Sum(No_Credits), 0) from SMS_Campaign_Trans Where CampaignID=s.CampaignID and DeliveryStatus='NS') as NotStarted, IsNull(NoCredits, 0) + (select IsNull(Sum(No_Credits), 0) from SMS_Campaign_Trans Where CampaignID=s.CampaignID and DeliveryStatus='NC') as NoCredits from SMS_Campaign_Master s where Agency_ID = @Emp_ID and Campaign_Status='CO' order by TdateTime desc", connection);
                cmd.Parameters.AddWithValue("@Emp_ID", Emp_ID);
                connection.Open();
                cmd.Connection = connection;
                dataadapter.SelectCommand = cmd;
                dataadapter.Fill(campaignTable);
                foreach (DataRow row in campaignTable.Rows)
                {
                    if (row["Campaign_Status"].ToString() == "NS")
                    {
                        row["Campaign_Status"] = "Not Started";
                    }
                    else if (row["Campaign_Status"].ToString() == "ST")
                    {
                        row["Campaign_Status"] = "Started";
                    }
                    else if (row["Campaign_Status"].ToString() == "CO")
                    {
                        row["Campaign_Status"] = "Completed";
                    }
                }
                var tableQuery = from row in campaignTable.AsEnumerable()
                                 select new SMS_Campaign_Properties
                                 {
                                     Emp_ID=0,
                                     CampaignID = row.Field<int>("CampaignID"),
                                     TdateTime = row.Field<DateTime>("TdateTime"),
                                     ScheduleDateTime = row.Field<DateTime>("ScheduleDateTime"),
                                     Campaign_Status = row.Field<string>("Campaign_Status"),
                                     MobileNo = row.Field<int>("CreditsUsed").ToString(),
                                     Message = "Error: " + row.Field<int>("Error").ToString() + ", Expired: " + row.Field<int>("Expired").ToString() + ", Send: " + row.Field<int>("Send").ToString() + ", Completed: " + row.Field<int>("Completed").ToString() + ", Delivered: " + row.Field<int>("Delivered").ToString() + ", Failed: " + row.Field<int>("Failed").ToString() + ", Undelivered: " + row.Field<int>("Undelivered").ToString() + ", Invalid: " + row.Field<int>("Invalid").ToString() + ", Reserved: " + row.Field<int>("Reserved").ToString() + ", Not Started: " + row.Field<int>("NotStarted").ToString() + ", No Credits: " + row.Field<int>("NoCredits").ToString(),
                                 };
                connection.Close();
                List<SMS_Campaign_Properties> l = tableQuery.ToList();
                // Replaces the placeholder Emp_ID with a 1-based position in the newest-first
                // order, as getOutBox2 does.
                int cnt = 1;
                foreach (SMS_Campaign_Properties row in l)
                {
                    row.Emp_ID = cnt++;
                }
                return l;
            }
        }

        #endregion
    }
}
