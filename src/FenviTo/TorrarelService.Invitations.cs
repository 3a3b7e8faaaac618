/*
 * Saves scheduled invitation campaigns for one account and answers the payment, balance and
 * gift-voucher queries that go with them. SaveInvitation first creates a pay record with getPayID.
 * It then uses that pay ID for every SMS, voice and email campaign it stores, for each of up to
 * three dated slots. Last, it records any amount taken from the balance and any voucher used under
 * the same ID. Each helper opens its own SQL connection and runs a stored procedure or query, so
 * no step shares a transaction with another. The read operations compute a voucher's value, the
 * account balance, and an account history that merges online payments with account rows, newest
 * first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Security.Cryptography;
using System.Web;
using System.Data;
using System.Data.SqlClient;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.ServiceModel.Activation;
using System.Web.Configuration;
using System.Web.Hosting;
using FenviTo.Database;
using Spire.Xls;
using NAudio.Wave;

/*
1) All dates should follow the format dd-MM-yyyy
3) Failure will be enumerated in words
*/
namespace FenviTo
{
    public partial class TorrarelService
    {
        /// <summary>
        /// Stores one voice campaign through the Voice_Campaign_Insert_ALL_New procedure and
        /// returns the campaign ID that the procedure writes to its output parameter.
        /// SaveInvitation calls it once for each selected voice slot, passing the same file, phone
        /// list and pay ID each time. Emp_ID is sent both as the employee and as the agency.
        /// </summary>
        [OperationContract]
        public int InvitaVoiceCampaign_Insert(int sp, string pathh, int Emp_ID, DateTime TdateTime, DateTime ScheduleDateTime,
           string Campaign_Status, string MobileNos,int PayID)
        {
            int RetCid;
            try
            {
                using (SqlConnection con = ConnectionClass.GetRemoteSqlConnection())
                {
                    con.Open();

                    SqlCommand cmd = new SqlCommand("Voice_Campaign_Insert_ALL_New", con);
                    cmd.CommandType = CommandType.StoredProcedure;

                    // Output and return-value parameters must be added before ExecuteNonQuery, or
                    // their values cannot be read back afterwards.
                    cmd.Parameters.Add("@CampaignID", SqlDbType.Int).Direction = ParameterDirection.Output;

                    cmd.Parameters.AddWithValue("@ServiceProviderID", sp);
                    cmd.Parameters.AddWithValue("@VoiceFile", pathh);
                    cmd.Parameters.AddWithValue("@Emp_ID",Emp_ID);
                    cmd.Parameters.AddWithValue("@TdateTime", TdateTime);
                    cmd.Parameters.AddWithValue("@ScheduleDateTime", ScheduleDateTime);
                    cmd.Parameters.AddWithValue("@Campaign_Status", "NA");
                    cmd.Parameters.AddWithValue("@Agency_ID", Emp_ID);
                    cmd.Parameters.AddWithValue("@MobileNos", MobileNos);                    
                    cmd.Parameters.AddWithValue("@No_Credits", 1);
                    cmd.Parameters.AddWithValue("@DeliveryStatus", "NS");
                    cmd.Parameters.AddWithValue("@PayID", PayID);
                    cmd.Parameters.Add("@Return", SqlDbType.Int).Direction = ParameterDirection.ReturnValue;
                    cmd.ExecuteNonQuery();
                    int result = (int)cmd.Parameters["@Return"].Value;
                    // The cast throws InvalidCastException if the procedure leaves @CampaignID as
                    // DBNull. That exception goes to the catch block below, not back to the caller
                    // as a non-positive ID.
                    RetCid = (int)cmd.Parameters["@CampaignID"].Value;
                    return RetCid;
                }


            }
            catch (Exception ex)
            {
                getLog().Error("ERROR while saving voice campaign:" + ex.Message);
                // Only the message is passed on, so the caller's catch sees a plain Exception
                // without the original stack trace. In SaveInvitation this ends up as "Transaction
                // Failed".
                throw new Exception(ex.Message);
            }
        }
        /// <summary>
        /// Writes one SMS record per recipient into an existing campaign. Contacts come from the
        /// comma-separated category IDs in contactBookIds, matched against cdata. Each contact's
        /// number is read from the column named by mobileColumn. After the contacts, every manually
        /// entered number in mEntries gets a record. A record that fails to save is logged and
        /// skipped, so one bad row does not stop the rest.
        /// </summary>
        private string SMSInvitation(string mobileColumn, string cMessage, string smsMessage, string contactBookIds, DataTable cdata, int CampaignID, Mobiles[] mEntries)
        {
            // With no contact books, cdata is never touched, so it may be null in that case
            // (SaveInvitation leaves it null then).
            if (contactBookIds.Length > 0)
            {


                // A non-empty cMessage is the template built by SMScolumnsReplacement and means
                // each contact gets a personalised text. Otherwise every contact gets smsMessage
                // unchanged.
                if (cMessage.Length > 0)
                {
                    String ConMsg;
                    String[] anAr = contactBookIds.Split(',');
                    foreach (String s in anAr)
                    {
                        ConMsg = cMessage;
                        // Convert.ToInt32 throws FormatException on an empty or non-numeric ID,
                        // for example the empty piece that a doubled comma leaves. That ends the
                        // whole call.
                        DataRow[] filterRows = cdata.Select("Category_ID=" + Convert.ToInt32(s) + "");
                        foreach (DataRow row in filterRows)
                        {                           
                           

                            // Reset to the template for every row, so values filled in for one
                            // contact never carry over into the next.
                            ConMsg = cMessage;
                            // Each placeholder includes its closing ">>". Replacing "<<Label1>>"
                            // therefore leaves "<<Label10>>" through "<<Label12>>" intact, and the
                            // replacement order does not matter. A DBNull column becomes an empty
                            // string.
                            ConMsg = ConMsg.Replace("<<Label1>>", row["Label1"] is DBNull ? "" : row["Label1"].ToString());
                            ConMsg = ConMsg.Replace("<<Label2>>", row["Label2"] is DBNull ? "" : row["Label2"].ToString());
                            ConMsg = ConMsg.Replace("<<Label3>>", row["Label3"] is DBNull ? "" : row["Label3"].ToString());
                            ConMsg = ConMsg.Replace("<<Label4>>", row["Label4"] is DBNull ? "" : row["Label4"].ToString());
                            ConMsg = ConMsg.Replace("<<Label5>>", row["Label5"] is DBNull ? "" : row["Label5"].ToString());
                            ConMsg = ConMsg.Replace("<<Label6>>", row["Label6"] is DBNull ? "" : row["Label6"].ToString());
                            ConMsg = ConMsg.Replace("<<Label7>>", row["Label7"] is DBNull ? "" : row["Label7"].ToString());
                            ConMsg = ConMsg.Replace("<<Label8>>", row["Label8"] is DBNull ? "" : row["Label8"].ToString());
                            ConMsg = ConMsg.Replace("<<Label9>>", row["Label9"] is DBNull ? "" : row["Label9"].ToString());
                            ConMsg = ConMsg.Replace("<<Label10>>", row["Label10"] is DBNull ? "" : row["Label10"].ToString());
                            ConMsg = ConMsg.Replace("<<Label11>>", row["Label11"] is DBNull ? "" : row["Label11"].ToString());
                            ConMsg = ConMsg.Replace("<<Label12>>", row["Label12"] is DBNull ? "" : row["Label12"].ToString());
                            // InsertSMSRec reports success as 1. Any other value is only logged.
                            short ret = InsertSMSRec(CampaignID, row[mobileColumn].ToString(), ConMsg);
                            if (ret != 1)
                            {
                                getLog().Error("Contact Book SMS Record Not Saved... CampaignID " + CampaignID + "Mobile Number " + row[mobileColumn].ToString() + "ContactMessage " + ConMsg);
                            }
                        }                        
                    }
                }
                else
                {
                    // Plain branch: same category filter as above, but every contact gets the
                    // unpersonalised smsMessage.
                    foreach (String s in contactBookIds.Split(','))
                    {
                        DataRow[] filterRows = cdata.Select("Category_ID=" + Convert.ToInt32(s) + "");
                        foreach (DataRow row in filterRows)
                        {
                            short ret = InsertSMSRec(CampaignID, row[mobileColumn].ToString(), smsMessage);
                            if (ret != 1)
                            {
                                getLog().Error("Contact Book SMS Record Not Saved... CampaignID " + CampaignID + "Mobile Number " + row[mobileColumn].ToString() + "ContactMessage " + smsMessage);
                            }
                        }
                    }
                }
            }

            // Manual entries always get the plain smsMessage, even when contacts were
            // personalised. Their number is taken from section_title.
            foreach (Mobiles mEntry in mEntries)
            {
                short ret = InsertSMSRec(CampaignID, mEntry.section_title.ToString(), smsMessage);
                if (ret != 1)
                {
                    getLog().Error("MobileNum Entry SMS Record Not Saved... CampaignID " + CampaignID + "Mobile Number " + mEntry.section_title.ToString() + "ContactMessage " + smsMessage);
                }
            }
            // Always returns an empty string. Failures appear only in the log.
            return "";
        }
        /// <summary>
        /// Adds a 12-hour clock time to a date string. AM maps 12 to hour 0, so 12:30 AM gives
        /// 00:30. PM adds 12 to hh1 % 12, so 3 PM gives 15:00 and 12 PM gives 12:00.
        /// </summary>
        private DateTime getScheduleDate(string tdate1, string ampm, short hh1, short mm1)
        {
            // Convert.ToDateTime parses with the current culture. SaveInvitation reverses
            // dash-separated dates into year-first order before calling this.
            DateTime dt = Convert.ToDateTime(tdate1);
            if (ampm == "AM")
            {
                dt = dt.AddHours(hh1 % 12).AddMinutes(mm1);
            }
            else
            {
                dt = dt.AddHours(12 + hh1 % 12).AddMinutes(mm1);
            }
            return dt;
        }

        /// <summary>
        /// Creates a pay record through Pay_Insert and returns its ID. A positive return value
        /// means success, and the new ID is then read from the output parameter. Otherwise the
        /// return value itself is passed back. For example, a return of 1 with output 57 gives 57,
        /// while a return of 0 gives 0. Any exception gives 0. SaveInvitation treats any result of
        /// 0 or below as a failure.
        /// </summary>
        private int getPayID(int Emp_ID, double toPay)
        {
            try
            {
                using (SqlConnection con = ConnectionClass.GetRemoteSqlConnection())
                {
                    con.Open();

                    SqlCommand cmd = new SqlCommand("Pay_Insert", con);
                    cmd.CommandType = CommandType.StoredProcedure;
                    // Despite its name, this output parameter carries the new pay ID, not a
                    // campaign ID.
                    cmd.Parameters.Add("@CampaignID", SqlDbType.Int).Direction = ParameterDirection.Output;
                    cmd.Parameters.AddWithValue("@Emp_ID", Emp_ID);
                    cmd.Parameters.AddWithValue("@toPay", toPay);
                    cmd.Parameters.Add("@Return", SqlDbType.Int).Direction = ParameterDirection.ReturnValue;
                    cmd.ExecuteNonQuery();
                    int result = (int)cmd.Parameters["@Return"].Value;
                    if (result > 0)
                        result = (int)cmd.Parameters["@CampaignID"].Value;
                    return result;
                }
            }
            catch (Exception ex)
            {
                getLog().Error("SMS_Insert_1: " + ex.Message);
                return 0;
            }
        }

        /// <summary>
        /// Handles one invitation request from end to end and returns a status string. The pay ID
        /// is created first, because every campaign, balance entry and voucher entry below carries
        /// it. Then, for each channel that has content, one campaign is inserted per selected slot
        /// (one, two, three), each with its own scheduled time. An early return, for example a
        /// missing campaign ID, does not remove the pay record or campaigns already inserted in
        /// this call. Any exception is turned into "Transaction Failed".
        /// </summary>
        [OperationContract]
        public string SaveInvitation(SendInv inv)
        {
            try
            {
                // Dash-separated dates arrive day first and are rebuilt year first, so dd-MM-yyyy
                // becomes yyyy-MM-dd. A date without a dash is left as it is.
                if (inv.tdate1.Contains("-"))
                {
                    string[] arr = inv.tdate1.Split('-');
                    inv.tdate1 = arr[2] + "-" + arr[1] + "-" + arr[0];
                }

                if (inv.tdate2.Contains("-"))
                {
                    string[] arr = inv.tdate2.Split('-');
                    inv.tdate2 = arr[2] + "-" + arr[1] + "-" + arr[0];
                }

                if (inv.tdate3.Contains("-"))
                {
                    string[] arr = inv.tdate3.Split('-');
                    inv.tdate3 = arr[2] + "-" + arr[1] + "-" + arr[0];
                }


                // Reading emailEntries.Length and mobnoEntries.Length here means a null array
                // throws before anything is saved.
                getLog().Info("contactBookIds " + inv.contactBookIds + " - emailEntries " + inv.emailEntries.Length + " - mobnoEntries " + inv.mobnoEntries.Length
                    + " - notimes " + inv.notimes + " - tdate1 " + inv.tdate1 + " - hh1 " + inv.hh1 + " - mm1 " + inv.mm1 + " - ampm " + inv.ampm + " - sms_one " + inv.sms_one + " - voice_one " + inv.voice_one + " - email_one " + inv.email_one + " - tdate2 " + inv.tdate2 + " - hh2 " + inv.hh2 + " - mm2 " + inv.mm2 + " - ampm2 " + inv.ampm2 + " - sms_two " + inv.sms_two + " - voice_two " + inv.voice_two + " - email_two " + inv.email_two + " - tdate3 " + inv.tdate3 + " - hh3 " + inv.hh3 + " - mm3 " + inv.mm3 + " - ampm3 " + inv.ampm3 + " - sms_three " + inv.sms_three + " - voice_three " + inv.voice_three + " - email_three " + inv.email_three + " - smsMessage " + inv.smsMessage + " - nochars " + inv.nochars + " - lang " + inv.lang + " - inviFile " + inv.inviFile + " - isLocSelected " + inv.isLocSelected + " - share location " + inv.locLongitudes +
                    " - voiceFile " + inv.voiceFile + " - senderName " + inv.senderName + " - emailSubject " + inv.emailSubject +
                    " - emailMessage " + inv.emailMessage + " - emailFile " + inv.emailFile + " - Sender Email ID " + inv.senderEmail +
                    "-Emp_ID " + inv.Emp_ID + " - ");

                // A PayID of 0 or below stops the request before any campaign is created.
                int PayID = getPayID(inv.Emp_ID, inv.toPay);
                if (PayID > 0) { }
                else
                {
                    getLog().Info("Pay ID Generation ERROR "+PayID);
                    return "Pay ID Not Generated.";
                }

                // One creation timestamp is shared by every campaign in this request. Only the
                // scheduled times differ.
                DateTime tdate = DateTime.Now;
                // Default column that holds contact mobile numbers. SMScolumnsReplacement may
                // change it through ref, and the voice number lookup uses the same value.
                String cols = "Label1";
                DataTable cdata = null;


                if (inv.contactBookIds.Length > 0)
                {
                    // The ID list is expected to end with a separator, so its last character is
                    // dropped. A one-character value becomes empty, and the contact steps are then
                    // skipped.
                    inv.contactBookIds = inv.contactBookIds.Substring(0, inv.contactBookIds.Length - 1);
                    cdata = getContacts_Table(inv.Emp_ID);
                }



                // Null SMS text or voice file becomes empty, so the Length checks below mean
                // "channel not requested".
                if (inv.smsMessage == null) inv.smsMessage = "";
                if (inv.voiceFile == null) inv.voiceFile = "";


                String imgpath = "";
                String loclon = "";
                // Image path and location are worked out only for SMS campaigns and are passed to
                // every SMS slot.
                if (inv.smsMessage.Length > 0)
                {
                    //IMAGE INFO
                    if (inv.inviFile.Length > 0)
                    {
                        imgpath = "http://files.example/InvitationUploads/" + inv.inviFile;
                    }

                    //Location
                    if (inv.isLocSelected)
                    {
                        loclon = inv.locLongitudes;
                    }
                    String msg = "";
                    // The personalised template is built only when contact books are chosen and
                    // the text contains both "<<" and ">>". Otherwise msg stays empty and
                    // SMSInvitation sends the plain text.
                    if (inv.contactBookIds.Length > 0)
                    {
                        if (inv.smsMessage.Contains("<<") & inv.smsMessage.Contains(">>"))
                        {
                            msg = SMScolumnsReplacement(inv.Emp_ID, inv.smsMessage, ref cols);
                        }

                    }

                    // Each selected slot creates its own campaign and then fills it with the same
                    // recipients and message. Only the scheduled time differs between slots.
                    if (inv.sms_one)
                    {
                        DateTime dt = getScheduleDate(inv.tdate1, inv.ampm, inv.hh1, inv.mm1);
                        // SMS campaigns pass 1 as the first argument, while voice campaigns pass
                        // 2.
                        int CampaignID = GetSMSCampaign_Insert(1, inv.SernderID, inv.Emp_ID, tdate, dt, "NA", inv.lang, PayID,imgpath,loclon);
                        if (CampaignID <= 0)
                        {
                            getLog().Error("Campaign ID not genrated...");
                            return "Campaign ID not generated";
                        }
                        SMSInvitation(cols, msg, inv.smsMessage, inv.contactBookIds, cdata, CampaignID, inv.mobnoEntries);
                    }
                    // Same steps as slot one, using the second date and time fields.
                    if (inv.sms_two)
                    {
                        DateTime dt = getScheduleDate(inv.tdate2, inv.ampm2, inv.hh2, inv.mm2);
                        int CampaignID = GetSMSCampaign_Insert(1, inv.SernderID, inv.Emp_ID, tdate, dt, "NA", inv.lang, PayID, imgpath, loclon);
                        if (CampaignID <= 0)
                        {
                            getLog().Error("Campaign ID not genrated...");
                            return "Campaign ID not generated";
                        }
                        SMSInvitation(cols, msg, inv.smsMessage, inv.contactBookIds, cdata, CampaignID, inv.mobnoEntries);
                    }
                    // Same steps as slot one, using the third date and time fields.
                    if (inv.sms_three)
                    {
                        DateTime dt = getScheduleDate(inv.tdate3, inv.ampm3, inv.hh3, inv.mm3);
                        int CampaignID = GetSMSCampaign_Insert(1, inv.SernderID, inv.Emp_ID, tdate, dt, "NA", inv.lang, PayID, imgpath, loclon);
                        if (CampaignID <= 0)
                        {
                            getLog().Error("Campaign ID not genrated...");
                            return "Campaign ID not generated";
                        }
                        SMSInvitation(cols, msg, inv.smsMessage, inv.contactBookIds, cdata, CampaignID, inv.mobnoEntries);
                    }
                }
                if (inv.voiceFile.Length > 0)
                {
                    // The phone list is built once and reused for all three voice slots.
                    string phonenos = getPhonenumbersforVoice(cols, inv.contactBookIds, cdata, inv.mobnoEntries);
                    if (inv.voice_one)
                    {
                        DateTime dt = getScheduleDate(inv.tdate1, inv.ampm, inv.hh1, inv.mm1);
                        // An exception thrown inside InvitaVoiceCampaign_Insert skips the check
                        // below and ends in the outer catch.
                        int CampaignID = InvitaVoiceCampaign_Insert(2, inv.voiceFile, inv.Emp_ID, tdate, dt,
                            "NA", phonenos,PayID);
                        if (CampaignID <= 0)
                        {
                            getLog().Error("1-Voice Campaign ID not genrated...");
                            return "Campaign ID not generated";
                        }
                    }

                    if (inv.voice_two)
                    {
                        DateTime dt = getScheduleDate(inv.tdate2, inv.ampm2, inv.hh2, inv.mm2);
                        int CampaignID = InvitaVoiceCampaign_Insert(2, inv.voiceFile, inv.Emp_ID, tdate, dt,
                            "NA", phonenos,PayID);
                        if (CampaignID <= 0)
                        {
                            getLog().Error("2-Voice Campaign ID not genrated...");
                            return "Campaign ID not generated";
                        }
                    }

                    if (inv.voice_three)
                    {
                        DateTime dt = getScheduleDate(inv.tdate3, inv.ampm3, inv.hh3, inv.mm3);
                        int CampaignID = InvitaVoiceCampaign_Insert(2, inv.voiceFile, inv.Emp_ID, tdate, dt,
                            "NA", phonenos,PayID);
                        if (CampaignID <= 0)
                        {
                            getLog().Error("3-Voice Campaign ID not genrated...");
                            return "Campaign ID not generated";
                        }
                    }
                }
                // The single | evaluates both sides, so emailMessage and emailFile must both be
                // non-null. An email campaign is made when either one has content.
                if (inv.emailMessage.Length > 0 | inv.emailFile.Length > 0)
                {
                    string emailaddress = getEmailIDS(inv.contactBookIds, cdata, inv.emailEntries); ;

                    // Email campaigns are skipped, without any error, when no addresses are found.
                    if (emailaddress.Length > 0)
                    {
                        if (inv.email_one)
                        {
                            DateTime dt = getScheduleDate(inv.tdate1, inv.ampm, inv.hh1, inv.mm1);
                            
                            // The returned value is not checked, so a failed email insert does not
                            // stop the request.
                            InvitationEmailCampaign_Insert(1, inv.emailFile, inv.Emp_ID, tdate, dt,
                                "NA", inv.emailMessage, inv.senderEmail, inv.senderName, inv.emailSubject, emailaddress,1,PayID);
                        }

                        if (inv.email_two)
                        {
                            DateTime dt = getScheduleDate(inv.tdate2, inv.ampm2, inv.hh2, inv.mm2);
                            InvitationEmailCampaign_Insert(1, inv.emailFile, inv.Emp_ID, tdate, dt,
                                "NA", inv.emailMessage, inv.senderEmail, inv.senderName, inv.emailSubject, emailaddress,1,PayID);
                        }

                        if (inv.email_three)
                        {
                            DateTime dt = getScheduleDate(inv.tdate3, inv.ampm3, inv.hh3, inv.mm3);
                            InvitationEmailCampaign_Insert(1, inv.emailFile, inv.Emp_ID, tdate, dt,
                                "NA", inv.emailMessage, inv.senderEmail, inv.senderName, inv.emailSubject, emailaddress,1,PayID);
                        }

                    }


                }
                // Balance usage is recorded only after all campaigns. If this throws, the result
                // is "Transaction Failed" even though the campaigns are already stored.
                if (inv.Amt_used_FromBalance > 0)
                {
                    Insert_UsedAmount(inv.Amt_used_FromBalance, inv.Emp_ID, PayID, inv.toPay);
                }
                // Any code that is not exactly the empty string, including null, is recorded as a
                // used voucher.
                if (inv.Voucher_Code != "")
                {
                    Insert_Voucher_Used(inv.Voucher_Code, inv.Emp_ID, PayID, inv.couponAmount);
                }
                // The caller gets the pay ID after the comma, for example "Transaction
                // Successful,57".
                return "Transaction Successful,"+PayID.ToString();
            }
            catch (Exception ex)
            {
                // Every failure gives the same reply. The message and stack trace go only to the
                // log.
                getLog().Error(ex.Message + ", " + ex.StackTrace);
                return "Transaction Failed";
            }
        }
        /// <summary>
        /// Records, through UsedAmount_Insert, how much of the account balance was used for a pay
        /// ID. A non-positive procedure result is only logged. A database exception is logged and
        /// rethrown to SaveInvitation.
        /// </summary>
        private void Insert_UsedAmount(double usedAmt, int Emp_ID,int PayID, double toPayAmt)
        {
            try
            {
                using (SqlConnection con = ConnectionClass.GetRemoteSqlConnection())
                {
                    con.Open();

                    SqlCommand cmd = new SqlCommand("UsedAmount_Insert", con);
                    cmd.CommandType = CommandType.StoredProcedure;
                    // CommandTimeout is in seconds.
                    cmd.CommandTimeout = 10000;
                    cmd.Parameters.AddWithValue("@EmpID", Emp_ID);
                    cmd.Parameters.AddWithValue("@Used", usedAmt);
                    cmd.Parameters.AddWithValue("@PayID", PayID);
                    cmd.Parameters.AddWithValue("@toPayAmt", toPayAmt);
                    cmd.Parameters.Add("@Return", SqlDbType.Int).Direction = ParameterDirection.ReturnValue;
                    cmd.ExecuteNonQuery();
                    int result = (int)cmd.Parameters["@Return"].Value;

                    if (result > 0) { }
                    else
                    { getLog().Info(" Procedure - UsedAmount_Insert FAILED for user" + Emp_ID.ToString() + " Amount " + usedAmt.ToString() + " PayID " + PayID); }
                    
                }
            }
            catch (Exception ex)
            {
                getLog().Info(" Procedure - UsedAmount_Insert FAILED for user" + Emp_ID.ToString() + " Amount " + usedAmt.ToString() + " PayID " + PayID+"ERROR "+ex.Message);
                throw new Exception(ex.Message);
            }

        }

        /// <summary>
        /// Records, through Voucher_Used_Insert, that a voucher code was applied to a pay ID with
        /// the given amount. It handles errors the same way Insert_UsedAmount does: a non-positive
        /// result is logged, and an exception is rethrown.
        /// </summary>
        private void Insert_Voucher_Used(string Voucher_Code, int Emp_ID, int PayID, double couponAmount_used)
        {
            try
            {
                using (SqlConnection con = ConnectionClass.GetRemoteSqlConnection())
                {
                    con.Open();

                    SqlCommand cmd = new SqlCommand("Voucher_Used_Insert", con);
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandTimeout = 10000;
                    cmd.Parameters.AddWithValue("@Voucher_Code", Voucher_Code);
                    cmd.Parameters.AddWithValue("@Emp_ID", Emp_ID);
                    cmd.Parameters.AddWithValue("@PayID", PayID);
                    cmd.Parameters.AddWithValue("@Voucher_Amount", couponAmount_used);
                    cmd.Parameters.Add("@Return", SqlDbType.Int).Direction = ParameterDirection.ReturnValue;
                    cmd.ExecuteNonQuery();
                    int result = (int)cmd.Parameters["@Return"].Value;

                    if (result > 0) { }
                    else
                    { getLog().Info(" Procedure - Voucher_Used_Insert FAILED for user" + Emp_ID.ToString() + " Voucher_Code " + Voucher_Code.ToString() + " PayID " + PayID); }

                }
            }
            catch (Exception ex)
            {
                getLog().Info(" Procedure - Voucher_Used_Insert FAILED for user" + Emp_ID.ToString() + " Voucher_Code " + Voucher_Code.ToString() + " PayID " + PayID + "ERROR " + ex.Message);
                throw new Exception(ex.Message);
            }

        }
        /// <summary>
        /// Returns a voucher's value only when it is currently valid and this employee has no
        /// transaction row for it yet. Otherwise it returns 0. An exception from VoucherAmount is
        /// not caught here.
        /// </summary>
        [OperationContract]
        public double getGiftVoucherValue(string Voucher_Code, int Emp_ID)
        {
            double Voucher_Amount = VoucherAmount(Voucher_Code);
            if (Voucher_Amount > 0)
            {
                if (Isvalid_voucher(Voucher_Code, Emp_ID))
                { return Voucher_Amount; }
                else
                { return 0; }
            }
            return 0;
           
        }

        /// <summary>
        /// Looks up the value of a voucher marked valid whose expiry is today or later. It returns
        /// 0 when no row matches and the first row's value otherwise. A null code is searched as an
        /// empty string.
        /// </summary>
        private double VoucherAmount(string Voucher_Code)
        {
            DataTable dt = new DataTable();
            using (SqlConnection MyConn = ConnectionClass.GetRemoteSqlConnection())
            {
                SqlDataAdapter myDataAdapter1 = new SqlDataAdapter();
                // Today's date is put into the SQL text as yyyy/MM/dd, so rows expiring today
                // still match.
                SqlCommand myCmd1 = new SqlCommand("select Voucher_value from e_GiftVoucher where Voucher_Code=@Voucher_Code and Is_Valid='Y' and Expired_On>='"+DateTime.Now.ToString("yyyy/MM/dd")+"'");
                myCmd1.Parameters.AddWithValue("@Voucher_Code", Voucher_Code ?? "");
                MyConn.Open();
                myCmd1.Connection = MyConn;
                myDataAdapter1.SelectCommand = myCmd1;
                myDataAdapter1.Fill(dt);
                MyConn.Close();
            }
            if (dt.Rows.Count > 0)
            {
                return Convert.ToDouble(dt.Rows[0][0]);                
            }
            return 0;
        }
        /// <summary>
        /// True when no e_GiftVoucher_Trans row exists for this code and employee, so a code counts
        /// as usable by an employee only until such a row exists. Any error returns false, which
        /// makes getGiftVoucherValue return 0.
        /// </summary>
        private bool Isvalid_voucher(string Voucher_Code, int Emp_ID)
        {
            try
            {

                DataTable dt = new DataTable();
                using (SqlConnection MyConn = ConnectionClass.GetRemoteSqlConnection())
                {
                    SqlDataAdapter myDataAdapter1 = new SqlDataAdapter();
                    getLog().Debug("ERRValue: " + Emp_ID.ToString());
                    SqlCommand myCmd1 = new SqlCommand("select * from e_GiftVoucher_Trans where Voucher_Code=@Voucher_Code and Emp_ID=" + Emp_ID + "");
                    myCmd1.Parameters.AddWithValue("@Voucher_Code", Voucher_Code ?? "");
                    MyConn.Open();
                    myCmd1.Connection = MyConn;
                    myDataAdapter1.SelectCommand = myCmd1;
                    myDataAdapter1.Fill(dt);
                    MyConn.Close();
                }
                if (dt.Rows.Count > 0)
                {                    
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                getLog().Error("ERRValue: " + ex.ToString());
                return false;
            }
        }
        /// <summary>
        /// Balance is the total paid minus the total used over all user_account rows of the
        /// employee. For example, paid 500 and 200 with used 150 gives 550.
        /// </summary>
        [OperationContract]
        public double getBalanceAmount(int Emp_ID)
        {
            DataTable dt = new DataTable();
            using (SqlConnection MyConn = ConnectionClass.GetRemoteSqlConnection())
            {
                SqlDataAdapter myDataAdapter1 = new SqlDataAdapter();
                // With no rows, or when either SUM is NULL, the difference is NULL. The DBNull
                // check below turns that into 0.
                SqlCommand myCmd1 = new SqlCommand("select sum(Paid)-sum(Used) as Bal from user_account where EmpID=" + Emp_ID + "");
                MyConn.Open();
                myCmd1.Connection = MyConn;
                myDataAdapter1.SelectCommand = myCmd1;
                myDataAdapter1.Fill(dt);
                MyConn.Close();
            }
            if (dt.Rows.Count > 0)
            {
                if (dt.Rows[0][0] is DBNull)
                {
                    return 0;
                }
                else
                {
                    return Convert.ToDouble(dt.Rows[0][0]);
                }
            }
            return 0;
        }

        /// <summary>
        /// Decides whether a pay ID is settled. It first reads the PayTransaction row. A response
        /// code of 0 means paid. Otherwise it compares the amount with the Used value in the
        /// matching user_account row. A missing row in either table means not paid. Only the first
        /// row of each result is read.
        /// </summary>
        private bool IsPaid(int Pay_ID)
        {
            getLog().Debug("ISPAidIN: IN1");
            using (SqlConnection MyConn = ConnectionClass.GetRemoteSqlConnection())
            {
                DataTable dt = new DataTable();
                SqlDataAdapter myDataAdapter1 = new SqlDataAdapter();
                SqlCommand myCmd1;
                double amount = 0;
                myCmd1 = new SqlCommand("select amount,response_code from PayTransaction where transactionid =" + Pay_ID + "");
                MyConn.Open();
                myCmd1.Connection = MyConn;
                myDataAdapter1.SelectCommand = myCmd1;
                myDataAdapter1.Fill(dt);

                if (dt.Rows.Count > 0)
                {
                    getLog().Debug("ISPAidIN: IN2");
                    // A null response code with a null amount means not paid. With a non-null
                    // amount, the balance comparison below decides.
                    if (dt.Rows[0][1] is DBNull)
                    {
                        if (dt.Rows[0][0] is DBNull)
                        {
                            getLog().Debug("ISPAidIN: IN3");
                            MyConn.Close();
                            return false;
                        }
                        amount = Convert.ToDouble(dt.Rows[0][0]);
                    }
                    else
                    {
                        // A non-zero response code falls through to the balance comparison, with a
                        // null amount counted as 0.
                        if (Convert.ToInt16(dt.Rows[0][1])==0)
                        {
                            getLog().Debug("ISPAidIN: IN4");
                            MyConn.Close();
                            return true; 
                        }
                        else
                        {
                            if (dt.Rows[0][0] is DBNull)
                            {
                                amount = 0;
                            }
                            else
                            {
                                getLog().Debug("ISPAidIN: IN5");
                                amount = Convert.ToDouble(dt.Rows[0][0]);
                            }
                        }                       
                    }
                }
                else
                {
                    MyConn.Close();
                    return false;
                }


                // The second query reuses the connection that is still open. Every exit closes it
                // explicitly, and the using block also disposes it.
                myDataAdapter1 = new SqlDataAdapter();
                dt = new DataTable();
                myCmd1 = new SqlCommand("select Used from user_account where PayID=" + Pay_ID + "");
                myCmd1.Connection = MyConn;
                myDataAdapter1.SelectCommand = myCmd1;
                myDataAdapter1.Fill(dt);
                if (dt.Rows.Count == 0)
                {
                    MyConn.Close();
                    return false;
                }
                double usedAmt = 0;
                if (dt.Rows[0][0] is DBNull)
                {
                    usedAmt = 0;
                }
                else
                {
                    getLog().Debug("ISPAidIN: IN6");
                    usedAmt = Convert.ToDouble(dt.Rows[0][0]);
                }
                MyConn.Close();
                // Paid when the used amount covers the transaction amount. For example, amount 300
                // with Used 300 gives true, and Used 200 gives false. With an amount of 0, any row
                // gives true.
                if (usedAmt >= amount)
                {
                    return true;
                }

                return false;
            }
        }


        /// <summary>
        /// Online payment rows with response code 0 for the employee, returned as transaction ID,
        /// amount and creation date.
        /// </summary>
        private DataTable getPayTransaction(int Emp_ID)
        {
            using (SqlConnection MyConn = ConnectionClass.GetRemoteSqlConnection())
            {
                DataTable dt = new DataTable();
                SqlDataAdapter myDataAdapter1 = new SqlDataAdapter();

                SqlCommand myCmd1 = new SqlCommand("select transactionid,amount,createdOn from PayTransaction where Emp_ID =" + Emp_ID + " and response_code=0");
                MyConn.Open();
                myCmd1.Connection = MyConn;
                myDataAdapter1.SelectCommand = myCmd1;
                myDataAdapter1.Fill(dt);

                MyConn.Close();
                return dt;
            }

        }

        /// <summary>
        /// All account rows of the employee, as date, paid, used, pay ID and remarks.
        /// </summary>
        private DataTable getUserAccountPays(int Emp_ID)
        {
            using (SqlConnection MyConn = ConnectionClass.GetRemoteSqlConnection())
            {
                DataTable dt = new DataTable();
                SqlDataAdapter myDataAdapter1 = new SqlDataAdapter();

                SqlCommand myCmd1 = new SqlCommand("select Tdate,Paid,Used,PayID,Remarks from User_Account where EmpID =" + Emp_ID + "");
                MyConn.Open();
                myCmd1.Connection = MyConn;
                myDataAdapter1.SelectCommand = myCmd1;
                myDataAdapter1.Fill(dt);

                MyConn.Close();
                return dt;
            }
        }
        /// <summary>
        /// Builds the account history by merging online payments with account rows into one table,
        /// then returns it sorted newest first as UserAccount objects.
        /// </summary>
        [OperationContract]
        public List<UserAccount> getuserAccount(int Emp_ID)
        {
            DataTable tbl1 = getPayTransaction(Emp_ID);
            DataTable tbl2 = getUserAccountPays(Emp_ID);
            DataTable dt = new DataTable();

            dt.Columns.Add("Tdate", typeof(DateTime));
            dt.Columns.Add("Paid", typeof(double));
            dt.Columns.Add("Used", typeof(double));
            dt.Columns.Add("Remarks", typeof(string));
            dt.Columns.Add("PayID", typeof(int));
            foreach (DataRow drw in tbl1.Rows)
            {
                DataRow newRow = dt.NewRow();
                newRow["Tdate"] = drw["createdOn"];
                // An online payment is shown as both paid and used for its full amount, so it nets
                // to zero in the history. It is labelled "Online Pay".
                newRow["Paid"] = drw["amount"];
                newRow["Used"] = drw["amount"];
                newRow["Remarks"] = "Online Pay";
                newRow["PayID"] = drw["transactionid"];
                dt.Rows.Add(newRow);
            }
            foreach (DataRow drw in tbl2.Rows)
            {
                DataRow newRow = dt.NewRow();
                newRow["Tdate"] = drw["Tdate"];
                newRow["Paid"] = drw["Paid"];
                newRow["Used"] = drw["Used"];
                newRow["Remarks"] = drw["Remarks"];
                newRow["PayID"] = drw["PayID"];
                dt.Rows.Add(newRow);
            }
            // An empty filter keeps every row. The sort string orders them by Tdate, newest first.
            var SortedData = from row in dt.Select("", "Tdate desc")
                             select new UserAccount
            {
                // Field<T> with a non-nullable type throws InvalidCastException on DBNull, so a
                // null date, amount or pay ID in any merged row makes the whole call fail.
                Tdate = row.Field<DateTime>("Tdate"),
                Paid = row.Field<double>("Paid"),
                Used = row.Field<double>("Used"),
                Remarks = row.Field<string>("Remarks"),
                PayID = row.Field<int>("PayID")

            };
            List<UserAccount> accList = SortedData.ToList();
            return accList;
        }
    }
}
