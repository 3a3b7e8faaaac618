/*
 * Serves campaign delivery reports and campaign content over WCF for three channels chosen by a
 * string: "SMS", "Voice", and any other value, which is treated as email. Each operation opens a
 * connection from ConnectionClass.GetRemoteSqlConnection and runs a parameterized query on the
 * channel's live transaction table. Except in getMessage's email branch, it repeats the query
 * against the matching _Logs table when the first returns no rows, so a campaign whose rows sit
 * only in the log table is still reported. getCampaigns then replaces status codes with readable
 * labels and numbers rows from 1 in push-time order, while getMessage returns the campaign's
 * content and credit figure. Both pack results into SMS_Campaign_Properties, reusing its fields
 * for data their names do not describe.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Data.SqlClient;
using System.Net.Mail;
using System.Linq.Expressions;
using FenviTo.Database;
using System.Web;

namespace FenviTo
{
    public partial class TorrarelService
    {
        private static char[] ValidChars = { '2', '3', '4', '5', '6', '7', '8', '9', 'A', 'B', 'C', 'D', 'E', 'F', 'G', 'H', 'J', 'K', 'L', 'M', 'N', 'P', 'Q', 'R', 'S', 'T', 'U', 'V', 'W', 'X', 'Y', 'Z' };

       /// <summary>
       /// Returns one entry per recipient row of the campaign, ordered by PushDateTime. Service is
       /// compared exactly and case-sensitively, so "sms" or null falls through to the email
       /// branch. An unknown CampaignID gives an empty list, not an error.
       /// </summary>
       [OperationContract]
        public List<SMS_Campaign_Properties> getCampaigns(int CampaignID,String Service)
        {
           
            if (Service == "SMS")
            {
                // The using block disposes the connection even when a query or the row mapping
                // throws; the explicit Close further down is reached only on success.
                using (SqlConnection l_connection = ConnectionClass.GetRemoteSqlConnection())
                {
                    DataTable dt = new DataTable();
                    SqlDataAdapter da = new SqlDataAdapter();
                    // CampaignID is sent as a parameter rather than spliced into the SQL text;
                    // every query in both operations follows this shape.
                    SqlCommand cmd = new SqlCommand("select MobileNo, PushDateTime, Message, DeliveryStatus, No_Credits from SMS_Campaign_Trans where CampaignID = @CampaignID order by PushDateTime");
                    cmd.Parameters.AddWithValue("@CampaignID", CampaignID);

                    // The connection is opened once and shared by the live-table query and, if
                    // needed, the log-table query.
                    l_connection.Open();

                    cmd.Connection = l_connection;

                    da.SelectCommand = cmd;
                    da.Fill(dt);
                    // The log table is read only when the live table has no rows for this
                    // campaign, so one result never mixes rows from both tables. Fill appends into
                    // the same DataTable, which works because both queries return the same
                    // columns.
                    if (dt.Rows.Count == 0)
                    {
                        cmd = new SqlCommand("select MobileNo, PushDateTime, Message, DeliveryStatus, No_Credits from SMS_Campaign_Trans_Logs where CampaignID = @CampaignID order by PushDateTime");
                        cmd.Parameters.AddWithValue("@CampaignID", CampaignID);
 
                        cmd.Connection = l_connection;

                        da.SelectCommand = cmd;
                        da.Fill(dt);
                    }
                    foreach (DataRow row in dt.Rows)
                    {
                        // Replaces each stored status code with its label in place: "CO" becomes
                        // "Completed" and "NC" becomes "Credits Not Available". Matching is exact,
                        // so a code not in this chain keeps its raw value. A NULL status reads as
                        // an empty string here, stays NULL, and later projects as a null
                        // DeliveryStatus.
                        if (row["DeliveryStatus"].ToString() == "NA") { row["DeliveryStatus"] = "Not Approved"; }
                        else if (row["DeliveryStatus"].ToString() == "NS") { row["DeliveryStatus"] = "Not Started"; }
                        else if (row["DeliveryStatus"].ToString() == "NC") { row["DeliveryStatus"] = "Credits Not Available"; }
                        else if (row["DeliveryStatus"].ToString() == "ST") { row["DeliveryStatus"] = "Started"; }
                        else if (row["DeliveryStatus"].ToString() == "CO") { row["DeliveryStatus"] = "Completed"; }
                        else if (row["DeliveryStatus"].ToString() == "E") { row["DeliveryStatus"] = "Errors"; }
                        else if (row["DeliveryStatus"].ToString() == "X") { row["DeliveryStatus"] = "Expired"; }
                        else if (row["DeliveryStatus"].ToString() == "S") { row["DeliveryStatus"] = "Send"; }
                        else if (row["DeliveryStatus"].ToString() == "D") { row["DeliveryStatus"] = "Delivered"; }
                        else if (row["DeliveryStatus"].ToString() == "F") { row["DeliveryStatus"] = "Failed"; }
                        else if (row["DeliveryStatus"].ToString() == "U") { row["DeliveryStatus"] = "Undelivered"; }
                        else if (row["DeliveryStatus"].ToString() == "I") { row["DeliveryStatus"] = "Invalid"; }
                        else if (row["DeliveryStatus"].ToString() == "R") { row["DeliveryStatus"] = "Reserved"; }
                    }
                    // The query is deferred and runs at the ToList call below, after the
                    // connection is closed; it reads only the in-memory DataTable. PushDateTime is
                    // formatted day/month/year with a 12-hour clock, so a push at 14:05 shows its
                    // time as 02:05 PM. A NULL push time becomes an empty string.
                    var tableQuery = from row in dt.AsEnumerable()
                                      select new SMS_Campaign_Properties
                                      {
                                          // Zero is a placeholder that the numbering loop after
                                          // ToList overwrites.
                                          Emp_ID = 0,
                                          MobileNo = row.Field<string>("MobileNo"),
                                          tdate = row.IsNull("PushDateTime") ? "" : row.Field<DateTime>("PushDateTime").ToString("dd/MM/yyyy hh:mm tt"),
                                          DeliveryStatus = row.Field<string>("DeliveryStatus"),
                                      };


                    // Closing here does not affect the mapping, which works only on dt; the using
                    // block would also close the connection on exit.
                    l_connection.Close();


                    // ToList builds the objects once; the loop below then changes them in place
                    // through the list's references.
                    List<SMS_Campaign_Properties> outBoxList = tableQuery.ToList();
                    int slNo = 1;
                    // Numbers the rows 1, 2, 3 and so on in the PushDateTime order the query
                    // returned, storing each number in Emp_ID. A three-row result ends with
                    // Emp_IDs 1, 2 and 3.
                    foreach (SMS_Campaign_Properties row in outBoxList)
                    {
                        // Only the SMS branch logs each serial number and the final count.
                        getLog().Info("SlNo " + slNo);
                        row.Emp_ID = slNo;
                        slNo++;
                    }
                    getLog().Info("outBox Count " + outBoxList.Count);
                    return outBoxList;
                }
            }
            else if (Service == "Voice")
            {
                // Same flow as the SMS branch against the Voice_Campaign_Trans tables, with the
                // same status labels and numbering but no logging.
                using (SqlConnection l_connection = ConnectionClass.GetRemoteSqlConnection())
                {
                    DataTable dt = new DataTable();
                    SqlDataAdapter da = new SqlDataAdapter();
                    SqlCommand cmd = new SqlCommand("select MobileNo, PushDateTime, VoiceFile, DeliveryStatus, No_Credits from Voice_Campaign_Trans where CampaignID = @CampaignID order by PushDateTime");
                    cmd.Parameters.AddWithValue("@CampaignID", CampaignID);

                    l_connection.Open();

                    cmd.Connection = l_connection;

                    da.SelectCommand = cmd;
                    da.Fill(dt);
                    if (dt.Rows.Count == 0)
                    {
                        // As with SMS, the Voice log table is read only when the live Voice table
                        // returned nothing for this campaign.
                        cmd = new SqlCommand("select MobileNo, PushDateTime, VoiceFile, DeliveryStatus, No_Credits from Voice_Campaign_Trans_Logs where CampaignID = @CampaignID order by PushDateTime");
                        cmd.Parameters.AddWithValue("@CampaignID", CampaignID);

                        cmd.Connection = l_connection;

                        da.SelectCommand = cmd;
                        da.Fill(dt);
                    }
                    foreach (DataRow row in dt.Rows)
                    {
                        if (row["DeliveryStatus"].ToString() == "NA") { row["DeliveryStatus"] = "Not Approved"; }
                        else if (row["DeliveryStatus"].ToString() == "NS") { row["DeliveryStatus"] = "Not Started"; }
                        else if (row["DeliveryStatus"].ToString() == "NC") { row["DeliveryStatus"] = "Credits Not Available"; }
                        else if (row["DeliveryStatus"].ToString() == "ST") { row["DeliveryStatus"] = "Started"; }
                        else if (row["DeliveryStatus"].ToString() == "CO") { row["DeliveryStatus"] = "Completed"; }
                        else if (row["DeliveryStatus"].ToString() == "E") { row["DeliveryStatus"] = "Errors"; }
                        else if (row["DeliveryStatus"].ToString() == "X") { row["DeliveryStatus"] = "Expired"; }
                        else if (row["DeliveryStatus"].ToString() == "S") { row["DeliveryStatus"] = "Send"; }
                        else if (row["DeliveryStatus"].ToString() == "D") { row["DeliveryStatus"] = "Delivered"; }
                        else if (row["DeliveryStatus"].ToString() == "F") { row["DeliveryStatus"] = "Failed"; }
                        else if (row["DeliveryStatus"].ToString() == "U") { row["DeliveryStatus"] = "Undelivered"; }
                        else if (row["DeliveryStatus"].ToString() == "I") { row["DeliveryStatus"] = "Invalid"; }
                        else if (row["DeliveryStatus"].ToString() == "R") { row["DeliveryStatus"] = "Reserved"; }
                    }
                    var tableQuery = from row in dt.AsEnumerable()
                                      select new SMS_Campaign_Properties
                                      {
                                          Emp_ID = 0,
                                          MobileNo = row.Field<string>("MobileNo"),
                                          tdate = row.IsNull("PushDateTime") ? "" : row.Field<DateTime>("PushDateTime").ToString("dd/MM/yyyy hh:mm tt"),
                                          DeliveryStatus = row.Field<string>("DeliveryStatus"),
                                      };

                    l_connection.Close();

                    List<SMS_Campaign_Properties> outBoxList = tableQuery.ToList();
                    int slNo = 1;
                    foreach (SMS_Campaign_Properties row in outBoxList)
                    {
                        row.Emp_ID = slNo;
                        slNo++;
                    }

                    return outBoxList;
                }
            }
            else
            {
                // Any Service other than "SMS" or "Voice", including null, lands here and reads
                // the email tables.
                using (SqlConnection l_connection = ConnectionClass.GetRemoteSqlConnection())
                {
                    DataTable dt = new DataTable();
                    SqlDataAdapter da = new SqlDataAdapter();
                    SqlCommand cmd = new SqlCommand("select emailID,PushDateTime,DeliveryStatus, No_Credits from Email_Campaign_Trans where CampaignID = @CampaignID order by PushDateTime");
                    cmd.Parameters.AddWithValue("@CampaignID", CampaignID);

                    l_connection.Open();

                    cmd.Connection = l_connection;

                    da.SelectCommand = cmd;
                    da.Fill(dt);
                    if (dt.Rows.Count == 0)
                    {
                        // Email rows fall back to Email_Campaign_Trans_Logs under the same
                        // empty-result rule.
                        cmd = new SqlCommand("select emailID,PushDateTime,DeliveryStatus, No_Credits from Email_Campaign_Trans_Logs where CampaignID = @CampaignID order by PushDateTime");
                        cmd.Parameters.AddWithValue("@CampaignID", CampaignID);

                        cmd.Connection = l_connection;

                        da.SelectCommand = cmd;
                        da.Fill(dt);
                    }
                    foreach (DataRow row in dt.Rows)
                    {
                        if (row["DeliveryStatus"].ToString() == "NA") { row["DeliveryStatus"] = "Not Approved"; }
                        else if (row["DeliveryStatus"].ToString() == "NS") { row["DeliveryStatus"] = "Not Started"; }
                        else if (row["DeliveryStatus"].ToString() == "NC") { row["DeliveryStatus"] = "Credits Not Available"; }
                        else if (row["DeliveryStatus"].ToString() == "ST") { row["DeliveryStatus"] = "Started"; }
                        else if (row["DeliveryStatus"].ToString() == "CO") { row["DeliveryStatus"] = "Completed"; }
                        else if (row["DeliveryStatus"].ToString() == "E") { row["DeliveryStatus"] = "Errors"; }
                        else if (row["DeliveryStatus"].ToString() == "X") { row["DeliveryStatus"] = "Expired"; }
                        else if (row["DeliveryStatus"].ToString() == "S") { row["DeliveryStatus"] = "Send"; }
                        else if (row["DeliveryStatus"].ToString() == "D") { row["DeliveryStatus"] = "Delivered"; }
                        else if (row["DeliveryStatus"].ToString() == "F") { row["DeliveryStatus"] = "Failed"; }
                        else if (row["DeliveryStatus"].ToString() == "U") { row["DeliveryStatus"] = "Undelivered"; }
                        else if (row["DeliveryStatus"].ToString() == "I") { row["DeliveryStatus"] = "Invalid"; }
                        else if (row["DeliveryStatus"].ToString() == "R") { row["DeliveryStatus"] = "Reserved"; }
                    }
                    var tableQuery = from row in dt.AsEnumerable()
                                      select new SMS_Campaign_Properties
                                      {
                                          Emp_ID = 0,
                                          MobileNo = row.Field<string>("emailID"),
                                          tdate = row.IsNull("PushDateTime") ? "" : row.Field<DateTime>("PushDateTime").ToString("dd/MM/yyyy hh:mm tt"),
                                          DeliveryStatus = row.Field<string>("DeliveryStatus"),
                                      };

                    l_connection.Close();

                    List<SMS_Campaign_Properties> outBoxList = tableQuery.ToList();
                    int slNo = 1;
                    foreach (SMS_Campaign_Properties row in outBoxList)
                    {
                        row.Emp_ID = slNo;
                        slNo++;
                    }
                    return outBoxList;
                }
            }
        }

       /// <summary>
       /// Returns the campaign's content as a list of at most one entry. top(1) limits each query,
       /// and the second query runs only when the first returned nothing. An unmatched CampaignID
       /// gives an empty list, and Service is matched the same way as in getCampaigns.
       /// </summary>
       [OperationContract]
       public List<SMS_Campaign_Properties> getMessage(int CampaignID, String Service)
       {
           if (Service == "SMS")
           {
               using (SqlConnection l_connection = ConnectionClass.GetRemoteSqlConnection())
               {
                   DataTable dt = new DataTable();
                   SqlDataAdapter da = new SqlDataAdapter();
                   // With top(1) and no ORDER BY, the server returns any one matching row.
                   SqlCommand cmd = new SqlCommand("select top(1) Message,No_Credits from SMS_Campaign_Trans where CampaignID = @CampaignID");
                   cmd.Parameters.AddWithValue("@CampaignID", CampaignID);

                   l_connection.Open();

                   cmd.Connection = l_connection;

                   da.SelectCommand = cmd;
                   da.Fill(dt);
                   if (dt.Rows.Count == 0)
                   {
                       // This query runs only if the live table returned no row, so dt still holds
                       // at most one row after it.
                       cmd = new SqlCommand("select top(1) Message,No_Credits from SMS_Campaign_Trans_Logs where CampaignID = @CampaignID");
                       cmd.Parameters.AddWithValue("@CampaignID", CampaignID);

                       cmd.Connection = l_connection;

                       da.SelectCommand = cmd;
                       da.Fill(dt);
                   }

                   // Deferred like the queries in getCampaigns; it runs over dt at ToList after
                   // the connection is closed.
                   var tableQuery = from row in dt.AsEnumerable()
                                     select new SMS_Campaign_Properties
                                     {
                                         Message = row.Field<string>("Message"),
                                         CampaignID = row.Field<int>("No_Credits"),
                                     };

                   l_connection.Close();

                   List<SMS_Campaign_Properties> outBoxList = tableQuery.ToList();
                   return outBoxList;
               }
           }
           else if (Service == "Voice")
           {
               // Voice mirrors SMS and returns the VoiceFile value in the Message field.
               using (SqlConnection l_connection = ConnectionClass.GetRemoteSqlConnection())
               {
                   DataTable dt = new DataTable();
                   SqlDataAdapter da = new SqlDataAdapter();
                   SqlCommand cmd = new SqlCommand("select top(1) VoiceFile,No_Credits from Voice_Campaign_Trans where CampaignID = @CampaignID");
                   cmd.Parameters.AddWithValue("@CampaignID", CampaignID);

                   l_connection.Open();

                   cmd.Connection = l_connection;

                   da.SelectCommand = cmd;
                   da.Fill(dt);
                   if (dt.Rows.Count == 0)
                   {
                       cmd = new SqlCommand("select top(1) VoiceFile,No_Credits from Voice_Campaign_Trans_Logs where CampaignID = @CampaignID");
                       cmd.Parameters.AddWithValue("@CampaignID", CampaignID);

                       cmd.Connection = l_connection;

                       da.SelectCommand = cmd;
                       da.Fill(dt);
                   }

                   var tableQuery = from row in dt.AsEnumerable()
                                     select new SMS_Campaign_Properties
                                     {
                                         // The voice file value is stored in Message, so callers
                                         // read SMS text and voice content from the same field.
                                         Message = row.Field<string>("VoiceFile"),
                                         CampaignID = row.Field<int>("No_Credits"),
                                     };

                   l_connection.Close();

                   List<SMS_Campaign_Properties> outBoxList = tableQuery.ToList();
                   return outBoxList;
               }
           }
           else
           {
               // Email content comes from Email_Campaign_Master rather than a transaction table.
               using (SqlConnection l_connection = ConnectionClass.GetRemoteSqlConnection())
               {
                   DataTable dt = new DataTable();
                   SqlDataAdapter da = new SqlDataAdapter();
                   SqlCommand cmd = new SqlCommand("select top(1) Subject,Message,TemplateID from Email_Campaign_Master where CampaignID = @CampaignID");
                   cmd.Parameters.AddWithValue("@CampaignID", CampaignID);

                   l_connection.Open();

                   cmd.Connection = l_connection;

                   da.SelectCommand = cmd;
                   da.Fill(dt);
                   if (dt.Rows.Count == 0)
                   {
                       cmd = new SqlCommand("select top(1) Subject,Message,TemplateID from Email_Campaign_Master where CampaignID = @CampaignID");
                       cmd.Parameters.AddWithValue("@CampaignID", CampaignID);

                       cmd.Connection = l_connection;

                       da.SelectCommand = cmd;
                       da.Fill(dt);
                   }

                   var tableQuery = from row in dt.AsEnumerable()
                                     select new SMS_Campaign_Properties
                                     {
                                         // Fields are reused: TemplateID is returned in MobileNo
                                         // and Subject in DeliveryStatus, so callers must read
                                         // them by this mapping.
                                         MobileNo = row.Field<string>("TemplateID"),
                                         Message = row.Field<string>("Message"),
                                         DeliveryStatus = row.Field<string>("Subject"),
                                     };


                   l_connection.Close();


                   List<SMS_Campaign_Properties> outBoxList = tableQuery.ToList();
                   // An empty list means no master row matched the CampaignID.
                   return outBoxList;
               }
           }
       }
    }
}
