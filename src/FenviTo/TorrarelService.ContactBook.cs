/*
 * Exposes WCF operations on the partial TorrarelService that read and write contact-book data in
 * SQL Server: profile picture names, agency settings, the country list, per-employee contact
 * labels, contact categories and contacts. Each operation gets its own connection from
 * ConnectionClass.GetRemoteSqlConnection inside a using block, so the connection is disposed when
 * the method returns or throws, and no state is kept between calls. Writes call a stored procedure
 * and hand back its integer RETURN value, sometimes swapped for an id. Reads run inline SELECT
 * text and map the rows onto property objects. The private counters mobileNumberCount and
 * emailNumberCount serve only getCCALL and getCC, working on a contacts table those methods load
 * earlier in the same call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Data.SqlClient;
using System.Data;
using FenviTo.Database;

namespace FenviTo
{
    public partial class TorrarelService
    {
        [OperationContract]
        public int Update_ProfilePicName(int Emp_ID,string picName)
        {
            using (SqlConnection conn = ConnectionClass.GetRemoteSqlConnection())
            {                
                conn.Open();
                SqlCommand cmd = new SqlCommand("ProfilePic_Insert", conn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@Emp_ID", Emp_ID);
                cmd.Parameters.AddWithValue("@Profile_Pic", picName);
                // A ReturnValue-direction parameter holds the procedure's RETURN status. It is
                // filled only after ExecuteNonQuery completes, so it must be read after the call,
                // never before.
                cmd.Parameters.Add("@Return", SqlDbType.Int).Direction = ParameterDirection.ReturnValue;
                cmd.ExecuteNonQuery();

                int ret = Convert.ToInt32(cmd.Parameters["@Return"].Value);
                if (ret > 0)
                    ret = Convert.ToInt32(cmd.Parameters["@Emp_ID"].Value);

                return ret;
            }
        }

        #region Settings

        /// <summary>
        /// Sends the agency id, country code and business code to the Settings_insert procedure.
        /// The procedure's RETURN value comes back unchanged, so any success or failure codes are
        /// defined in the database, not here.
        /// </summary>
        [OperationContract]
        public int Setting_insert(Settings_Properties InsertRecord)
        {
            using (SqlConnection conn = ConnectionClass.GetRemoteSqlConnection())
            {
                conn.Open();
                SqlCommand cmd = new SqlCommand("Settings_insert", conn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@Agency_ID", InsertRecord.Agency_ID);
                cmd.Parameters.AddWithValue("@CountryCode", InsertRecord.CountryCode);  
                cmd.Parameters.AddWithValue("@BusinessCode", InsertRecord.BusinessCode);
                cmd.Parameters.Add("@Return", SqlDbType.Int).Direction = ParameterDirection.ReturnValue;
                 
                cmd.ExecuteNonQuery();
                int ret = Convert.ToInt32(cmd.Parameters["@Return"].Value);                

                return ret;
            }
        }

        /// <summary>
        /// Reads the Settings row for one agency. Returns null when no row matches. Otherwise it
        /// returns an object with only CountryCode and BusinessCode filled, and its other
        /// properties stay at their defaults.
        /// </summary>
        [OperationContract]
        public Settings_Properties getSettings(int Agency_ID)
        {
            using (SqlConnection conn = ConnectionClass.GetRemoteSqlConnection())
            {
                SqlCommand command1;
                SqlDataReader reader1;

                Settings_Properties settings = null;

                // Agency_ID is an int, so the text becomes a plain numeric filter such as "where
                // Agency_ID=7".
                command1 = new SqlCommand("select * from Settings where Agency_ID=" + Agency_ID + "");
                conn.Open();
                command1.Connection = conn;
                // The reader is disposed by its own using block before the connection is closed
                // below, so it cannot outlive the connection.
                using (reader1 = command1.ExecuteReader())
                {
                    // HasRows is checked first so that an agency without settings leaves the
                    // result as null rather than an empty object.
                    if (reader1.HasRows)
                    {
                        // Only the first row is read. If the table held several rows for one
                        // agency, the rest would be ignored.
                        reader1.Read();

                        Settings_Properties list = new Settings_Properties()
                        {
                            CountryCode = reader1["CountryCode"] is DBNull ? "" : Convert.ToString(reader1["CountryCode"]),  
                            BusinessCode = reader1["BusinessCode"] is DBNull ? "" : Convert.ToString(reader1["BusinessCode"])
                        };
                        settings = list;
                    }
                }
                conn.Close();

                return settings;
            }
        }        

        /// <summary>
        /// Loads the whole Country table into a DataTable through an adapter and maps every row to
        /// a Country_Properties. Field&lt;int&gt; throws if country_id is null, while
        /// Field&lt;string&gt; turns a DBNull name or code into null.
        /// </summary>
        [OperationContract]
        public List<Country_Properties> getCountry(int Agency_ID)
        {
            using (SqlConnection conn = ConnectionClass.GetRemoteSqlConnection())
            {
                DataTable DataDt = new DataTable();

                SqlDataAdapter da = new SqlDataAdapter();
                SqlCommand command1 = new SqlCommand("select * from Country");
                conn.Open();
                command1.Connection = conn;                
                da.SelectCommand = command1;
                // Fill reads all rows into memory at once. The LINQ query below then works on the
                // DataTable, not on an open reader.
                da.Fill(DataDt);

                var Countrylist = (from row in DataDt.AsEnumerable()
                               select new Country_Properties()
                               {
                                   country_id = row.Field<int>("country_id"),
                                   country_name = row.Field<string>("country_name"),
                                   country_code = row.Field<string>("country_code")
                               }).ToList();


                // Close runs after the rows are copied, and the using block would also dispose the
                // connection if Close were skipped.
                conn.Close();

                return Countrylist;
            }
        }

        #endregion

        #region Contact Labels 

        /// <summary>
        /// Passes twelve label/type pairs for one employee to Contact_Labels_insert. Every pair is
        /// always sent, so a caller wanting fewer labels must still set the unused properties. The
        /// procedure's RETURN value is passed back unchanged.
        /// </summary>
        [OperationContract]
        public int Contact_Labels_insert(Contact_Labels_Properties InsertRecord)
        {
            using (SqlConnection conn = ConnectionClass.GetRemoteSqlConnection())
            {
                conn.Open();
                SqlCommand cmd = new SqlCommand("Contact_Labels_insert", conn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@Emp_ID", InsertRecord.Emp_ID);
                cmd.Parameters.AddWithValue("@Label1", InsertRecord.Label1);
                cmd.Parameters.AddWithValue("@Label1_Type", InsertRecord.Label1_Type);
                cmd.Parameters.AddWithValue("@Label2", InsertRecord.Label2);
                cmd.Parameters.AddWithValue("@Label2_Type", InsertRecord.Label2_Type);
                cmd.Parameters.AddWithValue("@Label3", InsertRecord.Label3);
                cmd.Parameters.AddWithValue("@Label3_Type", InsertRecord.Label3_Type);
                cmd.Parameters.AddWithValue("@Label4", InsertRecord.Label4);
                cmd.Parameters.AddWithValue("@Label4_Type", InsertRecord.Label4_Type);
                cmd.Parameters.AddWithValue("@Label5", InsertRecord.Label5);
                cmd.Parameters.AddWithValue("@Label5_Type", InsertRecord.Label5_Type);
                cmd.Parameters.AddWithValue("@Label6", InsertRecord.Label6);
                cmd.Parameters.AddWithValue("@Label6_Type", InsertRecord.Label6_Type); 
                cmd.Parameters.AddWithValue("@Label7", InsertRecord.Label7);
                cmd.Parameters.AddWithValue("@Label7_Type", InsertRecord.Label7_Type);
                cmd.Parameters.AddWithValue("@Label8", InsertRecord.Label8);
                cmd.Parameters.AddWithValue("@Label8_Type", InsertRecord.Label8_Type);
                cmd.Parameters.AddWithValue("@Label9", InsertRecord.Label9);
                cmd.Parameters.AddWithValue("@Label9_Type", InsertRecord.Label9_Type);
                cmd.Parameters.AddWithValue("@Label10", InsertRecord.Label10);
                cmd.Parameters.AddWithValue("@Label10_Type", InsertRecord.Label10_Type);
                cmd.Parameters.AddWithValue("@Label11", InsertRecord.Label11);
                cmd.Parameters.AddWithValue("@Label11_Type", InsertRecord.Label11_Type);
                cmd.Parameters.AddWithValue("@Label12", InsertRecord.Label12);
                cmd.Parameters.AddWithValue("@Label12_Type", InsertRecord.Label12_Type);
                
                cmd.Parameters.Add("@Return", SqlDbType.Int).Direction = ParameterDirection.ReturnValue;

                cmd.ExecuteNonQuery();
                int ret = Convert.ToInt32(cmd.Parameters["@Return"].Value);

                return ret;
            }
        }

        /// <summary>
        /// Reads one employee's Contact_Labels row into a single object holding all twelve labels
        /// and their types. Returns null when the employee has no row. Emp_ID on the result is not
        /// filled from the row.
        /// </summary>
        [OperationContract]
        public Contact_Labels_Properties getContact_Labels(int Emp_ID)
        {            
            using (SqlConnection conn = ConnectionClass.GetRemoteSqlConnection())
            {
                SqlCommand command1;
                SqlDataReader reader1;

                Contact_Labels_Properties labels = null;

                command1 = new SqlCommand("select * from Contact_Labels where Emp_ID=" + Emp_ID + "");
                conn.Open();
                command1.Connection = conn;
                using (reader1 = command1.ExecuteReader())
                {
                    // HasRows decides between null and an object, so callers must handle null for
                    // employees who never saved labels.
                    if (reader1.HasRows)
                    {
                        reader1.Read();

                        // Each of the 24 columns maps DBNull to an empty string. Once a row
                        // exists, every label and type is therefore a non-null string.
                        Contact_Labels_Properties list = new Contact_Labels_Properties()
                        {
                            Label1= reader1["Label1"] is DBNull ? "" : Convert.ToString(reader1["Label1"]),
                            Label1_Type= reader1["Label1_Type"] is DBNull ? "" : Convert.ToString(reader1["Label1_Type"]),
                            Label2 = reader1["Label2"] is DBNull ? "" : Convert.ToString(reader1["Label2"]),
                            Label2_Type = reader1["Label2_Type"] is DBNull ? "" : Convert.ToString(reader1["Label2_Type"]),
                            Label3 = reader1["Label3"] is DBNull ? "" : Convert.ToString(reader1["Label3"]),
                            Label3_Type = reader1["Label3_Type"] is DBNull ? "" : Convert.ToString(reader1["Label3_Type"]),
                            Label4 = reader1["Label4"] is DBNull ? "" : Convert.ToString(reader1["Label4"]),
                            Label4_Type = reader1["Label4_Type"] is DBNull ? "" : Convert.ToString(reader1["Label4_Type"]),
                            Label5 = reader1["Label5"] is DBNull ? "" : Convert.ToString(reader1["Label5"]),
                            Label5_Type = reader1["Label5_Type"] is DBNull ? "" : Convert.ToString(reader1["Label5_Type"]),
                            Label6 = reader1["Label6"] is DBNull ? "" : Convert.ToString(reader1["Label6"]),
                            Label6_Type= reader1["Label6_Type"] is DBNull ? "" : Convert.ToString(reader1["Label6_Type"]),
                            Label7 = reader1["Label7"] is DBNull ? "" : Convert.ToString(reader1["Label7"]),
                            Label7_Type = reader1["Label7_Type"] is DBNull ? "" : Convert.ToString(reader1["Label7_Type"]),
                            Label8 = reader1["Label8"] is DBNull ? "" : Convert.ToString(reader1["Label8"]),
                            Label8_Type = reader1["Label8_Type"] is DBNull ? "" : Convert.ToString(reader1["Label8_Type"]),
                            Label9 = reader1["Label9"] is DBNull ? "" : Convert.ToString(reader1["Label9"]),
                            Label9_Type = reader1["Label9_Type"] is DBNull ? "" : Convert.ToString(reader1["Label9_Type"]),
                            Label10 = reader1["Label10"] is DBNull ? "" : Convert.ToString(reader1["Label10"]),
                            Label10_Type = reader1["Label10_Type"] is DBNull ? "" : Convert.ToString(reader1["Label10_Type"]),
                            Label11 = reader1["Label11"] is DBNull ? "" : Convert.ToString(reader1["Label11"]),
                            Label11_Type = reader1["Label11_Type"] is DBNull ? "" : Convert.ToString(reader1["Label11_Type"]),
                            Label12 = reader1["Label12"] is DBNull ? "" : Convert.ToString(reader1["Label12"]),
                            Label12_Type = reader1["Label12_Type"] is DBNull ? "" : Convert.ToString(reader1["Label12_Type"])
                        };
                        labels = list;
                    }
                }
                conn.Close();

                return labels;

            }
        }

        /// <summary>
        /// Flattens an employee's Contact_Labels rows into a list of label names only, in column
        /// order Label1 to Label12. Each value is added only when it is neither DBNull nor an empty
        /// string, and the _Type columns are ignored. For example, a row with Label1 "Mobile",
        /// Label2 null, Label3 "" and Label4 "Email" yields two items, "Mobile" then "Email". With
        /// no rows the list is empty.
        /// </summary>
        [OperationContract]
        public List<Contact_Labels_List_Properties> getContact_Labels_InList(int Emp_ID)
        {
            using (SqlConnection conn = ConnectionClass.GetRemoteSqlConnection())
            {
                List<Contact_Labels_List_Properties> liUsers = new List<Contact_Labels_List_Properties>();
                
                DataTable DataDt = new DataTable();

                SqlDataAdapter da = new SqlDataAdapter();
                SqlCommand command1 = new SqlCommand("select * from Contact_Labels where Emp_ID=" + Emp_ID + "");
                conn.Open();
                command1.Connection = conn;                
                da.SelectCommand = command1;
                // Fill brings back every matching row. The loop then handles each row in turn and
                // appends its labels after those of the rows before it.
                da.Fill(DataDt);

                foreach (DataRow dr in DataDt.Rows)
                {
                    // The DBNull test is the first gate. The empty-string test below drops blank
                    // labels, but a label made only of spaces is still kept, because the
                    // comparison is exact.
                    if (!(dr["Label1"] is DBNull))
                    {
                        if(dr["Label1"].ToString()!="")
                        {
                            Contact_Labels_List_Properties ProUser = new Contact_Labels_List_Properties();
                            ProUser.LabelItem = dr["Label1"].ToString();
                            liUsers.Add(ProUser);
                        }

                    }
                    // The blocks for Label2 to Label12 repeat the Label1 logic. Changing the
                    // filtering rule means editing all twelve blocks the same way.
                    if (!(dr["Label2"] is DBNull))
                    {
                        if (dr["Label2"].ToString() != "")
                        {
                            Contact_Labels_List_Properties ProUser = new Contact_Labels_List_Properties();
                            ProUser.LabelItem = dr["Label2"].ToString();
                            liUsers.Add(ProUser);
                        }
                    }
                    if (!(dr["Label3"] is DBNull))
                    {
                        if (dr["Label3"].ToString() != "")
                        {
                            Contact_Labels_List_Properties ProUser = new Contact_Labels_List_Properties();
                            ProUser.LabelItem = dr["Label3"].ToString();
                            liUsers.Add(ProUser);
                        }
                    }
                    if (!(dr["Label4"] is DBNull))
                    {
                        if (dr["Label4"].ToString() != "")
                        {
                            Contact_Labels_List_Properties ProUser = new Contact_Labels_List_Properties();
                            ProUser.LabelItem = dr["Label4"].ToString();
                            liUsers.Add(ProUser);
                        }
                    }
                    if (!(dr["Label5"] is DBNull))
                    {
                        if (dr["Label5"].ToString() != "")
                        {
                            Contact_Labels_List_Properties ProUser = new Contact_Labels_List_Properties();
                            ProUser.LabelItem = dr["Label5"].ToString();
                            liUsers.Add(ProUser);
                        }
                    }
                    if (!(dr["Label6"] is DBNull))
                    {
                        if (dr["Label6"].ToString() != "")
                        {
                            Contact_Labels_List_Properties ProUser = new Contact_Labels_List_Properties();
                            ProUser.LabelItem = dr["Label6"].ToString();
                            liUsers.Add(ProUser);
                        }
                    }
                    if (!(dr["Label7"] is DBNull))
                    {
                        if (dr["Label7"].ToString() != "")
                        {
                            Contact_Labels_List_Properties ProUser = new Contact_Labels_List_Properties();
                            ProUser.LabelItem = dr["Label7"].ToString();
                            liUsers.Add(ProUser);
                        }
                    }
                    if (!(dr["Label8"] is DBNull))
                    {
                        if (dr["Label8"].ToString() != "")
                        {
                            Contact_Labels_List_Properties ProUser = new Contact_Labels_List_Properties();
                            ProUser.LabelItem = dr["Label8"].ToString();
                            liUsers.Add(ProUser);
                        }
                    }
                    if (!(dr["Label9"] is DBNull))
                    {
                        if (dr["Label9"].ToString() != "")
                        {
                            Contact_Labels_List_Properties ProUser = new Contact_Labels_List_Properties();
                            ProUser.LabelItem = dr["Label9"].ToString();
                            liUsers.Add(ProUser);
                        }
                    }
                    if (!(dr["Label10"] is DBNull))
                    {
                        if (dr["Label10"].ToString() != "")
                        {
                            Contact_Labels_List_Properties ProUser = new Contact_Labels_List_Properties();
                            ProUser.LabelItem = dr["Label10"].ToString();
                            liUsers.Add(ProUser);
                        }
                    }
                    if (!(dr["Label11"] is DBNull))
                    {
                        if (dr["Label11"].ToString() != "")
                        {
                            Contact_Labels_List_Properties ProUser = new Contact_Labels_List_Properties();
                            ProUser.LabelItem = dr["Label11"].ToString();
                            liUsers.Add(ProUser);
                        }
                    }
                    if (!(dr["Label12"] is DBNull))
                    {
                        if (dr["Label12"].ToString() != "")
                        {
                            Contact_Labels_List_Properties ProUser = new Contact_Labels_List_Properties();
                            ProUser.LabelItem = dr["Label12"].ToString();
                            liUsers.Add(ProUser);
                        }
                    }
                }
                // An employee with no labels gets an empty list, not null.
                return liUsers;
            }
        }


        #endregion

        #region Contact Categories

        [OperationContract]
        public int CC_Insert(EmpType InsertRecord)
        {
            using (SqlConnection conn = ConnectionClass.GetRemoteSqlConnection())
            {
                conn.Open();
                SqlCommand cmd = new SqlCommand("CC_Insert", conn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@Category", InsertRecord.Emp_Type);
                cmd.Parameters.AddWithValue("@Emp_ID", InsertRecord.Agency_ID);
                cmd.Parameters.AddWithValue("@OrderNo", InsertRecord.OrderNo);
                cmd.Parameters.AddWithValue("@Status", InsertRecord.Status);
                cmd.Parameters.Add("@Return", SqlDbType.Int).Direction = ParameterDirection.ReturnValue;

                cmd.ExecuteNonQuery();
                int ret = Convert.ToInt32(cmd.Parameters["@Return"].Value);

                return ret;
            }
        }

        [OperationContract]
        public int CC_Insert_DS(EmpType InsertRecord)
        {
            using (SqlConnection conn = ConnectionClass.GetRemoteSqlConnection())
            {
                conn.Open();
                SqlCommand cmd = new SqlCommand("CC_Insert_DS", conn);
                cmd.CommandType = CommandType.StoredProcedure;

                // With CommandType.StoredProcedure, SqlClient matches parameters by name.
                // Declaring the output parameter before the inputs therefore does not change how
                // values are bound.
                cmd.Parameters.Add("@Category_ID", SqlDbType.Int).Direction = ParameterDirection.Output;

                cmd.Parameters.AddWithValue("@Category", InsertRecord.Emp_Type);
                cmd.Parameters.AddWithValue("@Emp_ID", InsertRecord.Agency_ID);
                cmd.Parameters.AddWithValue("@OrderNo", InsertRecord.OrderNo);
                cmd.Parameters.AddWithValue("@Status", InsertRecord.Status);

                cmd.Parameters.Add("@Return", SqlDbType.Int).Direction = ParameterDirection.ReturnValue;

                cmd.ExecuteNonQuery();
                int ret = Convert.ToInt32(cmd.Parameters["@Return"].Value);

                // The output parameter is read only on a positive RETURN. This keeps
                // Convert.ToInt32 away from an output value the procedure may not have set on
                // failure.
                if (ret > 0)
                    ret = Convert.ToInt32(cmd.Parameters["@Category_ID"].Value);

                return ret;
            }
        }

        [OperationContract]
        public int CC_Modify(EmpType InsertRecord)
        {
            using (SqlConnection conn = ConnectionClass.GetRemoteSqlConnection())
            {
                conn.Open();
                SqlCommand cmd = new SqlCommand("CC_Modify", conn);
                cmd.CommandType = CommandType.StoredProcedure;

                cmd.Parameters.AddWithValue("@Category_ID", InsertRecord.Emp_Type_ID);
                cmd.Parameters.AddWithValue("@Category", InsertRecord.Emp_Type);
                cmd.Parameters.AddWithValue("@Emp_ID", InsertRecord.Agency_ID);
                cmd.Parameters.AddWithValue("@OrderNo", InsertRecord.OrderNo);
                cmd.Parameters.AddWithValue("@Status", InsertRecord.Status);

                cmd.Parameters.Add("@Return", SqlDbType.Int).Direction = ParameterDirection.ReturnValue;

                cmd.ExecuteNonQuery();
                int ret = Convert.ToInt32(cmd.Parameters["@Return"].Value);

                return ret;
            }
        }

        /// <summary>
        /// Passes a single category id to CC_Delete and returns the procedure's RETURN value. What
        /// happens to that category's contacts is decided in the database.
        /// </summary>
        [OperationContract]
        public int CC_Delete(int Category_ID)
        {
            using (SqlConnection conn = ConnectionClass.GetRemoteSqlConnection())
            {
                conn.Open();
                SqlCommand cmd = new SqlCommand("CC_Delete", conn);
                cmd.CommandType = CommandType.StoredProcedure;

                cmd.Parameters.AddWithValue("@Category_ID", Category_ID);
                cmd.Parameters.Add("@Return", SqlDbType.Int).Direction = ParameterDirection.ReturnValue;

                cmd.ExecuteNonQuery();
                int ret = Convert.ToInt32(cmd.Parameters["@Return"].Value);

                return ret;
            }
        }

        /// <summary>
        /// Counts the rows of the given contacts table whose Category_ID equals CatID and whose
        /// Label1 is not an empty string, using a DataTable.Select filter expression. CatID 0
        /// returns 0 without filtering, so the synthetic "ALL" category built in getCCALL always
        /// shows zero. For example, if category 5 has three contacts with Label1 "555", "" and
        /// "777", the count is 2.
        /// </summary>
        private int mobileNumberCount(int CatID, DataTable DataDt)
        {
            if (CatID != 0)
            {
                // CatID is an int, so the filter reads like "Category_ID=5 and Label1<>''". An
                // empty sort string leaves the rows in table order, which does not affect the
                // count.
                var rows = DataDt.Select("Category_ID=" + CatID + " and Label1<>''", "");
                int Count = rows.Count();

                return Count;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Same counting rule as mobileNumberCount, but on Label2. CatID 0 returns 0.
        /// </summary>
        private int emailNumberCount(int CatID, DataTable DataDt)
        {
            if (CatID != 0)
            {
                var rows = DataDt.Select("Category_ID=" + CatID + " and Label2<>''", "");
                int Count = rows.Count();

                return Count;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Builds the category list for an employee with per-category counts, plus a trailing "ALL"
        /// entry. It loads the active categories (Status 'Y') ordered by OrderNo, then loads
        /// Category_ID, Label1 and Label2 of the employee's contacts into a second table. Each
        /// category's MobCnt and EmailCnt are counted from that second table by the two helpers.
        /// For example, categories Family (1) and Work (2) give Family, Work, ALL in that order.
        /// </summary>
        [OperationContract]
        public List<EmpType> getCCALL(int Emp_ID)
        {
            using (SqlConnection conn = ConnectionClass.GetRemoteSqlConnection())
            {
                SqlDataAdapter da = new SqlDataAdapter();

                SqlCommand command1 = new SqlCommand("select Category_ID,Category from Contacts_Category_Master Where Emp_ID=" + Emp_ID + " and Status='Y'  order by OrderNo");
                DataTable DataDt = new DataTable();
                // The connection is never opened here. SqlDataAdapter.Fill opens a closed
                // connection for the fill and closes it again afterwards.
                command1.Connection = conn;
                da.SelectCommand = command1;
                da.Fill(DataDt);
                // These columns are added as int so that the "ALL" row below can hold 0 in them.
                // The counts in the result come from the helper calls in the projection, not from
                // these columns.
                DataDt.Columns.Add("MobCnt", typeof(int));
                DataDt.Columns.Add("EmailCnt", typeof(int));

                // Reusing the adapter with a new SelectCommand fills a separate table of contacts.
                // The helpers read only Category_ID, Label1 and Label2, so only those columns are
                // selected.
                command1 = new SqlCommand("select Category_ID,Label1, Label2 from ContactsList Where Emp_ID=" + Emp_ID + "");
                DataTable DataDt2 = new DataTable();
                command1.Connection = conn;
                da.SelectCommand = command1;
                da.Fill(DataDt2);

                //Add ALL
                DataRow drr;
                // The "ALL" row is added after Fill, so it is enumerated last, after the
                // OrderNo-sorted categories. Its id 0 makes both helpers return 0 for it.
                drr = DataDt.NewRow();
                drr["Category_ID"] = 0;
                drr["Category"] = "ALL";
                drr["MobCnt"] = 0;
                drr["EmailCnt"] = 0;
                DataDt.Rows.Add(drr);
                //Add ALL

                var Ccl = (from row in DataDt.AsEnumerable()
                           select new EmpType()
                           {
                               // Field<int> on Category_ID throws if a category row holds a null
                               // id. Each row's counts come from a fresh Select over the contacts
                               // table, so the cost grows with categories times contacts.
                               Emp_Type_ID = row.Field<int>("Category_ID"),
                               Emp_Type = row.Field<string>("Category"),
                               MobCnt = mobileNumberCount(row.Field<int>("Category_ID"), DataDt2),
                               EmailCnt = emailNumberCount(row.Field<int>("Category_ID"), DataDt2)
                           }).ToList();

                conn.Close();

                return Ccl;
            }
        }

        /// <summary>
        /// Same as getCCALL except that no "ALL" row is appended. The list holds only active
        /// categories in OrderNo order, each with the MobCnt and EmailCnt counted by the helpers.
        /// </summary>
        [OperationContract]
        public List<EmpType> getCC(int Emp_ID)
        {
            using (SqlConnection conn = ConnectionClass.GetRemoteSqlConnection())
            {
                SqlDataAdapter da = new SqlDataAdapter();
                SqlCommand command1;

                command1 = new SqlCommand("select Category_ID,Category from Contacts_Category_Master Where Emp_ID=" + Emp_ID + " and Status='Y'  order by OrderNo");
                DataTable DataDt = new DataTable();
                command1.Connection = conn;
                da.SelectCommand = command1;
                da.Fill(DataDt);
                // Unlike getCCALL, these columns are added without a type. No row is written to
                // them here, and the projection computes the counts directly.
                DataDt.Columns.Add("MobCnt");
                DataDt.Columns.Add("EmailCnt");

                command1 = new SqlCommand("select Category_ID,Label1, Label2 from ContactsList Where Emp_ID=" + Emp_ID + "");
                DataTable DataDt2 = new DataTable();
                command1.Connection = conn;
                da.SelectCommand = command1;
                da.Fill(DataDt2);

                var Ccl = (from row in DataDt.AsEnumerable()
                           select new EmpType()
                           {
                               Emp_Type_ID = row.Field<int>("Category_ID"),
                               Emp_Type = row.Field<string>("Category"),
                               MobCnt = mobileNumberCount(row.Field<int>("Category_ID"), DataDt2),
                               EmailCnt = emailNumberCount(row.Field<int>("Category_ID"), DataDt2)
                           }).ToList();

                conn.Close();

                return Ccl;
            }
        }

        #endregion

        #region Contacts

        [OperationContract]
        public int ContactsFromExcel_insert(List<Contact_Labels_Properties> InsertRec,int EmpID, int CatID)
        {
            int ret = 0;
            using (SqlConnection conn = ConnectionClass.GetRemoteSqlConnection())
            {
                conn.Open();

                // No transaction wraps the loop. If three records return 1, 1 and 0, the first two
                // calls have already run when the method returns 0.
                foreach (Contact_Labels_Properties InsertRecord in InsertRec)
                {
                    // A new command is built for each record, so parameters from one record never
                    // carry over to the next.
                    SqlCommand cmd = new SqlCommand("Contacts_insert", conn);
                    cmd.CommandType = CommandType.StoredProcedure;
                    // @ID is always 0 in this batch path, whereas Contacts_insert below passes the
                    // record's own Id. What the procedure does with each value is decided in the
                    // database.
                    cmd.Parameters.AddWithValue("@ID", 0);
                    cmd.Parameters.AddWithValue("@Emp_ID", EmpID);
                    cmd.Parameters.AddWithValue("@Category_ID", CatID);
                    cmd.Parameters.AddWithValue("@Label1", InsertRecord.Label1);
                    cmd.Parameters.AddWithValue("@Label2", InsertRecord.Label2);
                    cmd.Parameters.AddWithValue("@Label3", InsertRecord.Label3);
                    cmd.Parameters.AddWithValue("@Label4", InsertRecord.Label4);
                    cmd.Parameters.AddWithValue("@Label5", InsertRecord.Label5);
                    cmd.Parameters.AddWithValue("@Label6", InsertRecord.Label6);
                    cmd.Parameters.AddWithValue("@Label7", InsertRecord.Label7);
                    cmd.Parameters.AddWithValue("@Label8", InsertRecord.Label8);
                    cmd.Parameters.AddWithValue("@Label9", "");
                    cmd.Parameters.AddWithValue("@Label10", "");
                    cmd.Parameters.AddWithValue("@Label11", "");
                    cmd.Parameters.AddWithValue("@Label12", "");
                    cmd.Parameters.Add("@Return", SqlDbType.Int).Direction = ParameterDirection.ReturnValue;

                    cmd.ExecuteNonQuery();

                    ret = Convert.ToInt32(cmd.Parameters["@Return"].Value);
                    // Only exactly 1 counts as success for continuing. Any other value, including
                    // 2 or a negative code, ends the batch and is returned to the caller.
                    if (ret != 1) break;
                }
                return ret;
            }
        }
        
        /// <summary>
        /// Sends one contact to the same Contacts_insert procedure used by the batch path. Here Id,
        /// Emp_ID, Category_Id and all twelve labels come from the record itself. The procedure's
        /// RETURN value is passed back unchanged.
        /// </summary>
        [OperationContract]
        public int Contacts_insert(Contact_Labels_Properties InsertRecord)
        {            
            using (SqlConnection conn = ConnectionClass.GetRemoteSqlConnection())
            {
                conn.Open();
               
                    SqlCommand cmd = new SqlCommand("Contacts_insert", conn);
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@ID", InsertRecord.Id);
                    cmd.Parameters.AddWithValue("@Emp_ID", InsertRecord.Emp_ID);
                    cmd.Parameters.AddWithValue("@Category_ID", InsertRecord.Category_Id);
                    cmd.Parameters.AddWithValue("@Label1", InsertRecord.Label1);
                    cmd.Parameters.AddWithValue("@Label2", InsertRecord.Label2);
                    cmd.Parameters.AddWithValue("@Label3", InsertRecord.Label3);
                    cmd.Parameters.AddWithValue("@Label4", InsertRecord.Label4);
                    cmd.Parameters.AddWithValue("@Label5", InsertRecord.Label5);
                    cmd.Parameters.AddWithValue("@Label6", InsertRecord.Label6);
                    cmd.Parameters.AddWithValue("@Label7", InsertRecord.Label7);
                    cmd.Parameters.AddWithValue("@Label8", InsertRecord.Label8);
                    cmd.Parameters.AddWithValue("@Label9", InsertRecord.Label9);
                    cmd.Parameters.AddWithValue("@Label10", InsertRecord.Label10);
                    cmd.Parameters.AddWithValue("@Label11", InsertRecord.Label11);
                    cmd.Parameters.AddWithValue("@Label12", InsertRecord.Label12);
                    cmd.Parameters.Add("@Return", SqlDbType.Int).Direction = ParameterDirection.ReturnValue;

                    cmd.ExecuteNonQuery();

                    int ret = Convert.ToInt32(cmd.Parameters["@Return"].Value);

                    return ret;
               
            }
        }

        /// <summary>
        /// Passes the IDs string unchanged to Contacts_delete as a single parameter. Its format,
        /// for example how several ids are separated, is parsed by the procedure, and its RETURN
        /// value is passed back.
        /// </summary>
        [OperationContract]
        public int Contacts_Delete(string IDs)
        {
            using (SqlConnection conn = ConnectionClass.GetRemoteSqlConnection())
            {
                conn.Open();
                SqlCommand cmd = new SqlCommand("Contacts_delete", conn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@IDs", IDs);
                cmd.Parameters.Add("@Return", SqlDbType.Int).Direction = ParameterDirection.ReturnValue;

                cmd.ExecuteNonQuery();
                int ret = Convert.ToInt32(cmd.Parameters["@Return"].Value);

                return ret;
            }
        }

        #endregion

    }
}
