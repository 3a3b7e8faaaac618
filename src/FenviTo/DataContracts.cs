/*
 * Declares plain serializable data types with no logic: every class is marked [DataContract] and
 * every property [DataMember], so a DataContract serializer reads and writes all of them under
 * their property names, since none sets Name, Order or IsRequired. Several types nest others.
 * EmployeeMaster holds lists of Business_Category_Properties and SenderID_Properties,
 * ExcelColumn_Properties holds a list of ExcelColName_Properties, and SendInv holds arrays of
 * Emails and Mobiles. EmpType and EmployeeMaster inherit UserInfo's four members. When a member is
 * missing from incoming data, the property keeps its type's default: null for strings, lists and
 * arrays, zero for numbers, false for bool and DateTime.MinValue for dates.
 */
using System;
using System.Runtime.Serialization;
using System.Collections.Generic;

/// <summary>
/// Element type of EmployeeMaster.senderIDs. Emp_ID is a non-nullable int, so a record read without
/// it carries 0 rather than null.
/// </summary>
[DataContract]
public class SenderID_Properties
{
    [DataMember]
    public string SenderID { get; set; }
    [DataMember]
    public int Emp_ID { get; set; }
    [DataMember]
    public string Status { get; set; }
}

/// <summary>
/// The class carries two decimal amounts (order_amount and amount) and two dates, order_date as
/// DateTime and trans_date as text. Nothing here keeps the members of either pair in step, and each
/// is serialized exactly as set.
/// </summary>
[DataContract]
public class Payment_Orders_Properties
{
    [DataMember]
    public Int32 order_Id { get; set; }
    [DataMember]
    public Int32 Agency_ID { get; set; }
    [DataMember]
    public DateTime order_date { get; set; }
    [DataMember]
    public decimal order_amount { get; set; }
    [DataMember]
    public String tracking_id { get; set; }
    [DataMember]
    public String bank_ref_no { get; set; }
    [DataMember]
    public String order_status { get; set; }
    [DataMember]
    public String failure_message { get; set; }
    [DataMember]
    public String payment_mode { get; set; }
    [DataMember]
    public String card_name { get; set; }
    [DataMember]
    public String status_code { get; set; }
    [DataMember]
    public String status_message { get; set; }
    [DataMember]
    public String currency { get; set; }
    [DataMember]
    public decimal amount { get; set; }
    [DataMember]
    public String billing_tel { get; set; }
    [DataMember]
    public String billing_email { get; set; }
    [DataMember]
    public String trans_date { get; set; }
    [DataMember]
    public String offer_type { get; set; }
    [DataMember]
    public String offer_code { get; set; }
    [DataMember]
    public String discount_value { get; set; }
    [DataMember]
    public String User_Host { get; set; }
    [DataMember]
    public String result { get; set; }
    [DataMember]
    public String result_status { get; set; }
    /// <summary>
    /// The credit counts are Int32, so each can hold at most 2,147,483,647, and an unset count
    /// reads as 0.
    /// </summary>
    [DataMember]
    public Int32 sms_credits { get; set; }
    [DataMember]
    public Int32 voice_credits { get; set; }
    [DataMember]
    public Int32 email_credits { get; set; }
}

/// <summary>
/// The per-credit values are decimal, so base-ten prices stay exact. For example, 1000 credits
/// times an SMS_Credit_Val of 0.25 gives exactly 250.00.
/// </summary>
[DataContract]
public class PriceList_Properties
{
    [DataMember]
    public int PriceList_Id { get; set; }
    [DataMember]
    public string Category { get; set; }
    [DataMember]
    public decimal SMS_Credit_Val { get; set; }
    [DataMember]
    public decimal Voice_Credit_Val { get; set; }
    [DataMember]
    public decimal Email_Credit_Val { get; set; }
    [DataMember]
    public string CountryCode { get; set; }
    [DataMember]
    public String Currency { get; set; }
    /// <summary>
    /// Declaration order does not set the wire order. With no Order given, DataContractSerializer
    /// writes members sorted by name, so moving this property within the class leaves the XML
    /// unchanged, while renaming it changes both the element name and its position.
    /// </summary>
    [DataMember]
    public decimal WhatsApp_Credit_Val { get; set; }
}


/// <summary>
/// Declares its own User_ID, User_Host, Posted_Time and Device_Type instead of deriving from
/// UserInfo. It therefore cannot be passed where a UserInfo is expected, and members added to
/// UserInfo do not appear in this contract.
/// </summary>
[DataContract]
public class AgencyMasterClass_Properties
{
    [DataMember]
    public String IsEmailVerified { get; set; }
    [DataMember]
    public String IsCampaignRejected { get; set; }
    [DataMember]
    public String result { get; set; }
    [DataMember]
    public int Agency_ID { get; set; }
    [DataMember]
    public String Agency_Code { get; set; }
    [DataMember]
    public String Agency_Name { get; set; }
    [DataMember]
    public String Status { get; set; }
    [DataMember]
    public int User_ID { get; set; }
    [DataMember]
    public String User_Host { get; set; }
    /// <summary>
    /// Non-nullable DateTime members such as Posted_Time, DOJ and DOB read as DateTime.MinValue
    /// when the data omits them.
    /// </summary>
    [DataMember]
    public DateTime Posted_Time { get; set; }
    [DataMember]
    public String Device_Type { get; set; }
    [DataMember]
    public int Emp_ID { get; set; }
    [DataMember]
    public String Emp_code { get; set; }
    [DataMember]
    public String FirstName { get; set; }
    [DataMember]
    public String LastName { get; set; }
    [DataMember]
    public String Address { get; set; }
    [DataMember]
    public String MobileNumber { get; set; }
    [DataMember]
    public string AlternateContacts { get; set; }
    [DataMember]
    public DateTime DOJ { get; set; }
    [DataMember]
    public DateTime DOB { get; set; }
    [DataMember]
    public String Qualification { get; set; }
    [DataMember]
    public String email_ID { get; set; }
    [DataMember]
    public string Reference { get; set; }
    [DataMember]
    public string OtherDetails { get; set; }
    [DataMember]
    public string Entry_Ref { get; set; }
    [DataMember]
    public string Categories { get; set; }
    [DataMember]
    public string password { get; set; }
    [DataMember]
    public String Category_ids { get; set; }
    [DataMember]
    public String Profile_Pic { get; set; }
    [DataMember]
    public int PriceList_Id { get; set; }
}



/// <summary>
/// Element type of EmployeeMaster.Bcats.
/// </summary>
[DataContract]
public class Business_Category_Properties
{
    [DataMember]
    public Int32 Category_ID { get; set; }
    [DataMember]
    public String Category { get; set; }
    [DataMember]
    public String Status { get; set; }
}

/// <summary>
/// Derives from UserInfo, which is declared further down; C# allows this. The serializer writes
/// UserInfo's members before EmpType's own, because base-class members come first.
/// </summary>
[DataContract]
public class EmpType : UserInfo
{
    [DataMember]
    public Int32 Emp_Type_ID { get; set; }
    [DataMember]
    public String Emp_Type { get; set; }
    [DataMember]
    public Int32 Agency_ID { get; set; }
    [DataMember]
    public Int32 OrderNo { get; set; }
    [DataMember]
    public String Status { get; set; }
    /// <summary>
    /// MobCnt and EmailCnt are non-nullable counts that default to 0.
    /// </summary>
    [DataMember]
    public Int32 MobCnt { get; set; }
    [DataMember]
    public Int32 EmailCnt { get; set; }
}


/// <summary>
/// Shared base contract. Adding or renaming a DataMember here changes both the EmpType and the
/// EmployeeMaster contract at once.
/// </summary>
[DataContract]
public class UserInfo
{
    [DataMember]
    public int User_ID { get; set; }
    [DataMember]
    public String User_Host { get; set; }
    [DataMember]
    public DateTime Posted_Time { get; set; }
    [DataMember]
    public String Device_Type { get; set; }
}

/// <summary>
/// Gets User_ID, User_Host, Posted_Time and Device_Type from UserInfo, and the serializer places
/// those ahead of the members declared here.
/// </summary>
[DataContract]
public class EmployeeMaster : UserInfo
{
    [DataMember]
    public string SMSids { get; set; }
    [DataMember]
    public Int32 Emp_ID { get; set; }
    [DataMember]
    public Int32 Agency_ID { get; set; }
    [DataMember]
    public Int32 Designation_ID { get; set; }
    [DataMember]
    public Int32 Emp_Type_ID { get; set; }
    [DataMember]
    public String Emp_code { get; set; }
    [DataMember]
    public String password { get; set; }
    [DataMember]
    public String FirstName { get; set; }
    [DataMember]
    public String LastName { get; set; }
    [DataMember]
    public String Address { get; set; }
    [DataMember]
    public String MobileNumber { get; set; }
    [DataMember]
    public string AlternateContacts { get; set; }
    [DataMember]
    public DateTime DOJ { get; set; }
    [DataMember]
    public DateTime DOB { get; set; }
    /// <summary>
    /// LicenseExpiryDate is non-nullable, so "no date" can only arrive as DateTime.MinValue.
    /// </summary>
    [DataMember]
    public DateTime LicenseExpiryDate { get; set; }
    [DataMember]
    public String Qualification { get; set; }
    [DataMember]
    public String email_ID { get; set; }
    [DataMember]
    public string Reference { get; set; }
    [DataMember]
    public string OtherDetails { get; set; }
    [DataMember]
    public String Status { get; set; }
    /// <summary>
    /// Category_ids is a string stored beside the Bcats list. Neither member is derived from the
    /// other here, and both are serialized independently.
    /// </summary>
    [DataMember]
    public String Category_ids { get; set; }
    /// <summary>
    /// The list is null unless assigned, and it stays null when the data omits it, so code that
    /// iterates Bcats or senderIDs needs a null check.
    /// </summary>
    [DataMember]
    public List<Business_Category_Properties> Bcats { get; set; }
    [DataMember]
    public String Profile_Pic { get; set; }
    [DataMember]
    public List<SenderID_Properties> senderIDs { get; set; }
}

/// <summary>
/// IsChecked is a plain bool, so it reads as false whenever the data leaves it out.
/// </summary>
[DataContract]
public class Country_Properties
{
    [DataMember]
    public int country_id { get; set; }
    [DataMember]
    public String country_name { get; set; }
    [DataMember]
    public String country_code { get; set; }
    [DataMember]
    public Boolean IsChecked { get; set; }
}
   
[DataContract]
public class Settings_Properties
{
    [DataMember]
    public int Id { get; set; }
    [DataMember]
    public int Agency_ID { get; set; }
    [DataMember]
    public string CountryCode { get; set; }
    [DataMember]
    public string BusinessCode { get; set; }
    /// <summary>
    /// reslt is a free-form string; no values for it are defined in this class.
    /// </summary>
    [DataMember]
    public string reslt { get; set; }
    [DataMember]
    public string User_Host { get; set; }
}

/// <summary>
/// Twelve label slots, each paired by number with a LabelN_Type string. Because XML members are
/// written sorted by name, Label10, Label11 and Label12 appear between Label1 and Label2, not after
/// Label9.
/// </summary>
[DataContract]
public class Contact_Labels_Properties
{
    [DataMember]
    public int Id { get; set; }
    [DataMember]
    public int Category_Id { get; set; }
    [DataMember]
    public int Emp_ID { get; set; }
    [DataMember]
    public string Label1 { get; set; }
    [DataMember]
    public string Label2 { get; set; }
    [DataMember]
    public string Label3 { get; set; }
    [DataMember]
    public string Label4 { get; set; }
    [DataMember]
    public string Label5 { get; set; }
    [DataMember]
    public string Label6 { get; set; }
    [DataMember]
    public string Label7 { get; set; }
    [DataMember]
    public string Label8 { get; set; }
    [DataMember]
    public string Label9 { get; set; }
    [DataMember]
    public string Label10 { get; set; }
    [DataMember]
    public string Label11 { get; set; }
    [DataMember]
    public string Label12 { get; set; }
    /// <summary>
    /// These _Type members are strings, while the same-named members of myExcelContacts_Properties
    /// are bool. Values cannot be copied between the two classes without a conversion.
    /// </summary>
    [DataMember]
    public string Label1_Type { get; set; }
    [DataMember]
    public string Label2_Type { get; set; }
    [DataMember]
    public string Label3_Type { get; set; }
    [DataMember]
    public string Label4_Type { get; set; }
    [DataMember]
    public string Label5_Type { get; set; }
    [DataMember]
    public string Label6_Type { get; set; }
    [DataMember]
    public string Label7_Type { get; set; }
    [DataMember]
    public string Label8_Type { get; set; }
    [DataMember]
    public string Label9_Type { get; set; }
    [DataMember]
    public string Label10_Type { get; set; }
    [DataMember]
    public string Label11_Type { get; set; }
    [DataMember]
    public string Label12_Type { get; set; }
    [DataMember]
    public string reslt { get; set; }
}

/// <summary>
/// Emp_ID and Id are non-nullable ints. result and result_status are separate strings that are
/// serialized independently.
/// </summary>
[DataContract]
public class SMS_Templates_Properties
{
    [DataMember]
    public int Id { get; set; }
    [DataMember]
    public int Emp_ID { get; set; }
    [DataMember]
    public string TemplateName { get; set; }
    [DataMember]
    public string Message { get; set; }
    [DataMember]
    public string User_Host { get; set; }
    [DataMember]
    public DateTime Posted_Time { get; set; }
    [DataMember]
    public string Device_Type { get; set; }
    [DataMember]
    public string result { get; set; }
    [DataMember]
    public string result_status { get; set; }
}

/// <summary>
/// A wrapper with one member, so a list of these serializes each label as its own object containing
/// LabelItem, rather than as a bare string.
/// </summary>
[DataContract]
public class Contact_Labels_List_Properties
{
    [DataMember]
    public string LabelItem { get; set; }
}

#region "--Excel Contact Upload---"
/// <summary>
/// Pairs a ContactColumn with an ExcelColumn and also carries the full set of file column names.
/// The row counts are ints that read as 0 when absent.
/// </summary>
[DataContract]
public class ExcelColumn_Properties
{
    [DataMember]
    public string Dtype { get; set; }
    [DataMember]
    public string ContactColumn { get; set; }
    [DataMember]
    public string ExcelColumn { get; set; }
    /// <summary>
    /// Each column name is wrapped in an ExcelColName_Properties object, so on the wire every name
    /// is nested one level deeper than a List&lt;string&gt; would be.
    /// </summary>
    [DataMember]
    public List<ExcelColName_Properties> ExcelFileColumns { get; set; }
    [DataMember]
    public string dummyCol { get; set; }
    [DataMember]
    public string DatabaseCol { get; set; }
    [DataMember]
    public int NoofExcelMobileRows { get; set; }
    [DataMember]
    public int NoofExcelEmailRows { get; set; }
}

[DataContract]
public class ExcelColName_Properties
{
    [DataMember]
    public string ExcelColName { get; set; }
}


/// <summary>
/// Same Label1 to Label12 layout as Contact_Labels_Properties, but here each LabelN_Type is a bool.
/// </summary>
[DataContract]
public class myExcelContacts_Properties
{
    [DataMember]
    public string Label1 { get; set; }
    [DataMember]
    public string Label2 { get; set; }
    [DataMember]
    public string Label3 { get; set; }
    [DataMember]
    public string Label4 { get; set; }
    [DataMember]
    public string Label5 { get; set; }
    [DataMember]
    public string Label6 { get; set; }
    [DataMember]
    public string Label7 { get; set; }
    [DataMember]
    public string Label8 { get; set; }
    [DataMember]
    public string Label9 { get; set; }
    [DataMember]
    public string Label10 { get; set; }
    [DataMember]
    public string Label11 { get; set; }
    [DataMember]
    public string Label12 { get; set; }
    [DataMember]
    public bool Label1_Type { get; set; }
    [DataMember]
    public bool Label2_Type { get; set; }
    [DataMember]
    public bool Label3_Type { get; set; }
    [DataMember]
    public bool Label4_Type { get; set; }
    [DataMember]
    public bool Label5_Type { get; set; }
    [DataMember]
    public bool Label6_Type { get; set; }
    [DataMember]
    public bool Label7_Type { get; set; }
    [DataMember]
    public bool Label8_Type { get; set; }
    [DataMember]
    public bool Label9_Type { get; set; }
    [DataMember]
    public bool Label10_Type { get; set; }
    [DataMember]
    public bool Label11_Type { get; set; }
    [DataMember]
    public bool Label12_Type { get; set; }
    /// <summary>
    /// upLoadstatus defaults to false, so a record read without it looks the same as one set to
    /// false.
    /// </summary>
    [DataMember]
    public bool upLoadstatus { get; set; }
}
#endregion
/// <summary>
/// Pairs DateTime members with the text members tschedule and tdate. Nothing in the class converts
/// between them.
/// </summary>
[DataContract]
public class SMS_Campaign_Properties
{
    [DataMember]
    public int PayID { get; set; }
    [DataMember]
    public int CampaignID { get; set; }
    /// <summary>
    /// Int16 holds only -32768 to 32767. An int needs an explicit cast to fit, and an unchecked
    /// cast of 40000 wraps to -25536.
    /// </summary>
    [DataMember]
    public Int16 ServiceProviderID { get; set; }
    [DataMember]
    public String SenderID { get; set; }
    [DataMember]
    public int Emp_ID { get; set; }
    [DataMember]
    public DateTime TdateTime { get; set; }
    [DataMember]
    public DateTime ScheduleDateTime { get; set; }
    [DataMember]
    public String Campaign_Status { get; set; }
    [DataMember]
    public DateTime PushDateTime { get; set; }
    [DataMember]
    public DateTime DeliveryDateTime { get; set; }
    [DataMember]
    public String DeliveryStatus { get; set; }
    [DataMember]
    public String MobileNo { get; set; }
    [DataMember]
    public string Message { get; set; }
    [DataMember]
    public String Service { get; set; }
    [DataMember]
    public String tschedule { get; set; }
    [DataMember]
    public String tdate { get; set; }
}
/// <summary>
/// Nests the Emails and Mobiles arrays and adds numbered scheduling members, per-channel flags,
/// message content and amounts.
/// </summary>
[DataContract]
public class SendInv
{
    [DataMember]
    public string contactBookIds { get; set; }
    /// <summary>
    /// Both arrays are null unless assigned or present in the data.
    /// </summary>
    [DataMember]
    public Emails[] emailEntries { get; set; }
    [DataMember]
    public Mobiles[] mobnoEntries { get; set; }
    /// <summary>
    /// notimes and nochars are Int16, limited to 32767.
    /// </summary>
    [DataMember]
    public Int16 notimes { get; set; }
    [DataMember]
    public String tdate1 { get; set; }
    [DataMember]
    public String tdate2 { get; set; }
    [DataMember]
    public String tdate3 { get; set; }
    [DataMember]
    public Int16 hh1 { get; set; }
    [DataMember]
    public Int16 hh2 { get; set; }
    [DataMember]
    public Int16 hh3 { get; set; }
    [DataMember]
    public Int16 mm1 { get; set; }
    [DataMember]
    public Int16 mm2 { get; set; }
    [DataMember]
    public Int16 mm3 { get; set; }
    /// <summary>
    /// The first member is named ampm with no suffix, while the others end in 2 and 3. Code that
    /// builds these names by appending a number cannot reach the first one that way.
    /// </summary>
    [DataMember]
    public string ampm { get; set; }
    [DataMember]
    public string ampm2 { get; set; }
    [DataMember]
    public string ampm3 { get; set; }
    /// <summary>
    /// Nine independent flags, three each for sms, voice and email. Nothing here relates any of
    /// them to notimes.
    /// </summary>
    [DataMember]
    public bool sms_one { get; set; }
    [DataMember]
    public bool sms_two { get; set; }
    [DataMember]
    public bool sms_three { get; set; }
    [DataMember]
    public bool voice_one { get; set; }
    [DataMember]
    public bool voice_two { get; set; }
    [DataMember]
    public bool voice_three { get; set; }
    [DataMember]
    public bool email_one { get; set; }
    [DataMember]
    public bool email_two { get; set; }
    [DataMember]
    public bool email_three { get; set; }
    [DataMember]
    public string smsMessage { get; set; }
    [DataMember]
    public Int16 nochars { get; set; }
    [DataMember]
    public string lang { get; set; }
    [DataMember]
    public string inviFile { get; set; }
    [DataMember]
    public bool isLocSelected { get; set; }
    [DataMember]
    public string locLongitudes { get; set; }
    [DataMember]
    public string voiceFile { get; set; }
    [DataMember]
    public string senderName { get; set; }
    [DataMember]
    public string emailSubject { get; set; }
    [DataMember]
    public string emailMessage { get; set; }
    [DataMember]
    public string emailFile { get; set; }
    [DataMember]
    public int Emp_ID { get; set; }
    [DataMember]
    public string result { get; set; }
    [DataMember]
    public string senderEmail { get; set; }
    [DataMember]
    public int PayId { get; set; }
    [DataMember]
    public string SernderID { get; set; }
    [DataMember]
    public string Voucher_Code { get; set; }
    /// <summary>
    /// These amounts are double, while Payment_Orders_Properties uses decimal. Converting either
    /// way needs an explicit cast.
    /// </summary>
    [DataMember]
    public double Amt_used_FromBalance { get; set; }
    [DataMember]
    public double couponAmount { get; set; }
    [DataMember]
    public double toPay { get; set; }
}
/// <summary>
/// Emails and Mobiles have identical members but are distinct types, so an Emails[] cannot be
/// assigned to a Mobiles[], and their serialized type names differ.
/// </summary>
[DataContract]
public class Emails
{
    [DataMember]
    public int section_Id { get; set; }
    [DataMember]
    public string section_title { get; set; }
}
[DataContract]
public class Mobiles
{
    [DataMember]
    public int section_Id { get; set; }
    [DataMember]
    public string section_title { get; set; }
}

/// <summary>
/// Paid and Used are double, so arithmetic on them carries binary rounding; for example, 0.3 minus
/// 0.1 gives 0.19999999999999998 rather than 0.2.
/// </summary>
[DataContract]
public class UserAccount
{
    [DataMember]
    public int PayID { get; set; }
    [DataMember]
    public DateTime Tdate { get; set; }
    [DataMember]
    public double Paid { get; set; }
    [DataMember]
    public double Used { get; set; }
    [DataMember]
    public String Remarks { get; set; }
}
