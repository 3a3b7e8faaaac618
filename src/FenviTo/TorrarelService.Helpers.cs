/*
 * Holds shared private helpers for the service: a lazily built log4net logger, rewriting of
 * contact-label placeholders in message text, and direct queries and stored-procedure calls on the
 * connection from ConnectionClass.GetRemoteSqlConnection. Every database helper opens its own
 * connection inside a using block and passes its parameters with AddWithValue, except the category
 * query. GetSMSCampaign_Insert catches every exception, logs it through getLog and returns 0. The
 * other query helpers let exceptions reach the caller. The SMS and Email wrappers share
 * columnsReplacement and differ only in the label type they look for.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using FenviTo.Database;
using log4net;

namespace FenviTo
{
    public partial class TorrarelService
    {
        private static ILog log;

        /// <summary>
        /// The first call runs XmlConfigurator.Configure and caches the logger in the static field.
        /// Later calls return the cached logger without configuring again.
        /// </summary>
        private static ILog getLog()
        {
            if (log == null)
            {
                log4net.Config.XmlConfigurator.Configure();
                log = LogManager.GetLogger(typeof(TorrarelService));
            }
            return log;
        }

        private string SMScolumnsReplacement(int Emp_ID, string message, ref string mobileColumn)
        {
            // The column passed by ref stays unchanged when no label has type Mobile, so callers
            // should give it a starting value they can test.
            return columnsReplacement(Emp_ID, message, "Mobile", ref mobileColumn);
        }

        private string EmailcolumnsReplacement(int Emp_ID, string message, ref string emailColumn)
        {
            return columnsReplacement(Emp_ID, message, "Email", ref emailColumn);
        }

        // Turns each <<label text>> of the agent's contact labels into <<LabelN>>; the first label of columnType names the column.
        private string columnsReplacement(int Emp_ID, string message, string columnType, ref string column)
        {
            // A null message becomes empty so that the Replace calls below have a string to work
            // on.
            if (message == null)
                message = "";
            Contact_Labels_Properties labels = getContact_Labels(Emp_ID);
            // An employee without a label row gets the message back unchanged, and column is not
            // touched.
            if (labels == null)
                return message;
            bool found = false;
            // Label1 to Label12 and their _Type properties are read by reflection. GetProperty
            // returns null for a missing name, so every one of these twelve pairs must exist on
            // Contact_Labels_Properties.
            for (int i = 1; i <= 12; i++)
            {
                string label = (string)typeof(Contact_Labels_Properties).GetProperty("Label" + i).GetValue(labels, null);
                string labelType = (string)typeof(Contact_Labels_Properties).GetProperty("Label" + i + "_Type").GetValue(labels, null);
                // An empty label is skipped, so it can neither match a placeholder nor be chosen
                // as the column.
                if (label == "")
                    continue;
                // Example: if Label3 is "Name", then "Hi <<Name>>" becomes "Hi <<Label3>>". Every
                // occurrence is replaced, not only the first.
                message = message.Replace("<<" + label + ">>", "<<Label" + i + ">>");
                // The found flag keeps the lowest-numbered label of the wanted type. If Label2 and
                // Label5 are both Mobile, column becomes "Label2".
                if (!found && labelType == columnType)
                {
                    column = "Label" + i;
                    found = true;
                }
            }
            return message;
        }

        private int GetSMSCampaign_Insert(int sp, string SenderID, int Emp_ID, DateTime TdateTime, DateTime ScheduleDateTime, string Campaign_Status, string lang, int PayID, string imgpath, string loclon)
        {
            try
            {
                using (SqlConnection con = ConnectionClass.GetRemoteSqlConnection())
                {
                    con.Open();
                    SqlCommand cmd = new SqlCommand("SMS_Campaign_Insert_New", con);
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.Add("@CampaignID", SqlDbType.Int).Direction = ParameterDirection.Output;
                    cmd.Parameters.AddWithValue("@ServiceProviderID", sp);
                    cmd.Parameters.AddWithValue("@SenderID", SenderID);
                    cmd.Parameters.AddWithValue("@Emp_ID", Emp_ID);
                    cmd.Parameters.AddWithValue("@TdateTime", TdateTime);
                    cmd.Parameters.AddWithValue("@ScheduleDateTime", ScheduleDateTime);
                    cmd.Parameters.AddWithValue("@Campaign_Status", Campaign_Status);
                    cmd.Parameters.AddWithValue("@Language", lang);
                    cmd.Parameters.AddWithValue("@PayID", PayID);
                    cmd.Parameters.AddWithValue("@ImagePath", imgpath);
                    cmd.Parameters.AddWithValue("@Location", loclon);
                    cmd.Parameters.Add("@Return", SqlDbType.Int).Direction = ParameterDirection.ReturnValue;

                    cmd.ExecuteNonQuery();
                    // The ReturnValue parameter is read only after ExecuteNonQuery has completed.
                    // The output parameter is read only when the RETURN value is positive.
                    int retVal = (int)cmd.Parameters["@Return"].Value;
                    if (retVal > 0)
                    { retVal = (int)cmd.Parameters["@CampaignID"].Value; }

                    return retVal;
                }
            }
            catch (Exception e)
            {
                getLog().Error("ERROR while saving SMS campaign:" + e.Message);
                return 0;
            }
        }

        /// <summary>
        /// Picks the lowest Emp_ID of the agency. For an agency with no users, min gives NULL, and
        /// Convert.ToInt32 rejects DBNull with an InvalidCastException.
        /// </summary>
        private int getEmpID(int AgencyID)
        {
            using (SqlConnection conn = ConnectionClass.GetRemoteSqlConnection())
            {
                conn.Open();
                SqlCommand cmd = new SqlCommand("select min(Emp_ID) from UserMaster where Agency_ID=@Agency_ID", conn);
                cmd.Parameters.AddWithValue("@Agency_ID", AgencyID);
                return Convert.ToInt32(cmd.ExecuteScalar());
            }
        }

        private bool IsValidOTP(string mobile, string otp)
        {
            using (SqlConnection conn = ConnectionClass.GetRemoteSqlConnection())
            {
                conn.Open();
                // Only the newest OTP row for the mobile, the one with the highest ID, counts. An
                // older code fails even if it was once valid.
                SqlCommand cmd = new SqlCommand("select top(1) MOTP from OTPs where Mobile=@Mobile order by ID desc", conn);
                cmd.Parameters.AddWithValue("@Mobile", (object)mobile ?? DBNull.Value);
                object o = cmd.ExecuteScalar();
                // The result is false when there is no row or when MOTP is NULL. The stored value
                // is compared as text, so an OTP of "123456" matches a numeric 123456.
                return o != null && !(o is DBNull) && Convert.ToString(o) == otp;
            }
        }

        private bool IsValidPassword(string mobile, string password)
        {
            using (SqlConnection conn = ConnectionClass.GetRemoteSqlConnection())
            {
                conn.Open();
                // Only a user with Status 'Y' can log in. The test is count > 0, so duplicate
                // matching rows still give true.
                SqlCommand cmd = new SqlCommand("select count(*) from UserMaster where MobileNumber=@MobileNumber and password=@password and Status='Y'", conn);
                cmd.Parameters.AddWithValue("@MobileNumber", (object)mobile ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@password", (object)password ?? DBNull.Value);
                return (int)cmd.ExecuteScalar() > 0;
            }
        }

        private List<SenderID_Properties> getSender_IDs(int Agency_ID, int Emp_ID)
        {
            using (SqlConnection cnn = ConnectionClass.GetRemoteSqlConnection())
            {
                DataTable dt = new DataTable();
                SqlDataAdapter adpt = new SqlDataAdapter();
                // Returns one row for each sender ID used by any employee of the agency. max picks
                // 'Y' over 'N' because 'Y' sorts later. Example: if sender S belongs to the agent
                // and to employee 7, asking for 7 gives S with Status 'Y', and asking for any
                // other employee gives 'N'.
                SqlCommand cmd = new SqlCommand("select s.SenderID, max(CASE WHEN s.Emp_ID = @Emp_ID THEN 'Y' ELSE 'N' END) as Status from SenderIDs s inner join UserMaster um on um.Emp_ID=s.Emp_ID where um.Agency_ID=@Agency_ID group by s.SenderID order by s.SenderID");
                cmd.Parameters.AddWithValue("@Emp_ID", Emp_ID);
                cmd.Parameters.AddWithValue("@Agency_ID", Agency_ID);
                cmd.Connection = cnn;
                adpt.SelectCommand = cmd;
                adpt.Fill(dt);

                // Emp_ID on each item is the employee that was asked about, not the owner of the
                // sender ID.
                return dt.AsEnumerable().
                    Select(row => new SenderID_Properties
                    {
                        SenderID = row.Field<string>("SenderID"),
                        Emp_ID = Emp_ID,
                        Status = row.Field<string>("Status")
                    }).ToList();
            }
        }

        private DataTable getBusiness_Category_Master_Table(int agencyID)
        {
            using (SqlConnection cnn = ConnectionClass.GetRemoteSqlConnection())
            {
                DataTable dt = new DataTable();
                // Every category comes back with Status 'N', ordered by Category_ID. Callers must
                // mark the selected categories themselves.
                SqlDataAdapter adpt = new SqlDataAdapter("select Category_ID,Category,'N' as Status from Business_Category_Master where Agency_ID=" + agencyID + " order by Category_ID", cnn);
                adpt.Fill(dt);
                return dt;
            }
        }
    }
}
