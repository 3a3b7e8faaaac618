/*
 * Drives the campaign operations of a running service end to end. Each test creates a fresh agent,
 * calls operations through Call, and checks two things: the reply strings and the rows the service
 * wrote, which it reads directly with Db and Column. The campaign under test is found as the
 * highest CampaignID the agent has in the relevant master table. That means every lookup has to
 * come after the send it checks and before the next one. Shared helpers build the send argument
 * lists, a small WAV file and an invitation payload, and Fresh names keep data from different runs
 * apart.
 */
using Xunit;
using static Service;

// SMS, voice, WhatsApp and e-mail campaigns, balances, outbox, invitations and payments, through the running service.
public class CampaignsTests
{
    /// <summary>
    /// Day is tomorrow at midnight and At is today at 10:00. The service takes the date from one
    /// and the time of day from the other, which the voice test checks as Day + At.TimeOfDay,
    /// tomorrow at 10:00.
    /// </summary>
    static readonly DateTime Day = DateTime.Today.AddDays(1), At = DateTime.Today.AddHours(10);

    /// <summary>
    /// Relies on IDs growing, so the maximum is the campaign made by the latest send. The cast to
    /// int unboxes the scalar, so call this only once the agent has at least one campaign in that
    /// table.
    /// </summary>
    static int LastCampaign(string master, Agent a) => (int)Db($"select max(CampaignID) from {master} where Emp_ID = $1", a.EmpId);

    /// <summary>
    /// Builds the alternating name/value list shared by SendSMS, SendSMSNew and SendVoice. It fixes
    /// the sender, the schedule, the file and MobileCol, then appends any extra pairs from more,
    /// such as "lang", "English". It returns the element named operation plus "Result", for example
    /// SendSMSResult.
    /// </summary>
    static string Send(string operation, Agent a, string type, string message, string file, string mobileCol = "", params object[] more)
    {
        // The meaning of file depends on type. An empty type means comma-separated numbers, "cb"
        // means category IDs ending in a comma, and "excel" means the name of an uploaded sheet,
        // in which case MobileCol names the column that holds the numbers.
        var args = new List<object> { "type", type, "message", message, "senderID", "SNDR", "scdt", Day, "sctime", At, "file", file, "Emp_ID", a.EmpId, "MobileCol", mobileCol };
        args.AddRange(more);
        return Call(operation, args.ToArray()).V(operation + "Result");
    }

    [Fact]
    public void SendSMS_to_a_list_a_category_and_an_xlsx()
    {
        Agent a = NewAgent();
        // The digit after the reply text matches the number of recipients stored, so two numbers
        // give "Transaction Successful2". Every new row starts as "Not Started".
        Assert.Equal("Transaction Successful2", Send("SendSMS", a, "", "Hello", "9876500011,9876500012"));
        var rows = Call("getCampaigns", "CampaignID", LastCampaign("SMS_Campaign_Master", a), "Service", "SMS").All("SMS_Campaign_Properties");
        Assert.Equal(new[] { "9876500011", "9876500012" }, rows.Select(r => r.V("MobileNo")).Order());
        Assert.All(rows, r => Assert.Equal("Not Started", r.V("DeliveryStatus")));

        int cat = NewCategory(a, ("Ravi", "9876500013", ""), ("Uma", "9876500014", ""));
        // <<Name>> is filled in per contact from the name the category holds, which gives "Hi
        // Ravi" and "Hi Uma". Note the trailing comma after the category ID.
        Assert.Equal("Transaction Successful2", Send("SendSMS", a, "cb", "Hi <<Name>>", cat + ","));
        Assert.Equal(new[] { "Hi Ravi", "Hi Uma" }, Column("select Message from SMS_Campaign_Trans where CampaignID = $1 order by MobileNo", LastCampaign("SMS_Campaign_Master", a)));

        // The second row's number "123" is rejected, so only Mani is stored and the reply ends in
        // 1. The placeholder takes its value from the Name column, not from Full Name.
        string sheet = UploadExcel(a, Xlsx(new[] { "Name", "Mobile", "Full Name" }, new[] { "Mani", "9876500015", "Mani Rao" }, new[] { "Short", "123", "" }), ".xlsx");
        Assert.Equal("Transaction Successful1", Send("SendSMS", a, "excel", "Dear <<Name>>", sheet, "Mobile"));
        Assert.Equal(new[] { "Dear Mani" }, Column("select Message from SMS_Campaign_Trans where CampaignID = $1", LastCampaign("SMS_Campaign_Master", a)));

        Agent noLabels = NewAgent(labels: false);
        Assert.Equal("Mobile Number's column not found", Send("SendSMS", noLabels, "cb", "Hi", "1,"));
        Assert.Equal("Mobile Number's column not found", Send("SendSMSNew", noLabels, "cb", "Hi", "1,", "", "lang", "English"));
        Assert.Equal(0L, Db("select count(*) from SMS_Campaign_Master where Emp_ID = $1", noLabels.EmpId));
    }

    [Fact]
    public void SendSMSNew_adds_the_category_its_contacts_and_the_template_and_refuses_an_xls()
    {
        Agent a = NewAgent();
        string category = Fresh("Guests"), template = Fresh("Tpl");
        // Here MobileCol carries "x~" plus a template name. The lang value packs the language, a
        // new category name and number`name pairs joined by ~. One call therefore stores the
        // language, creates the category with two contacts and saves the message as a template.
        string reply = Send("SendSMSNew", a, "", "Welcome", "9876500021,9876500022", "x~" + template, "lang", $"English|{category}|9876500021`Ravi~9876500022`Uma");
        Assert.Equal("Transaction Successful 2", reply);
        Assert.Equal("English", (string)Db("select Language from SMS_Campaign_Master where CampaignID = $1", LastCampaign("SMS_Campaign_Master", a)));
        var cat = Call("getCC", "Emp_ID", a.EmpId).All("EmpType").Single(c => c.V("Emp_Type") == category);
        Assert.Equal(2, cat.I("MobCnt"));
        var contacts = Call("getContactsListforCategory", "CatID", cat.I("Emp_Type_ID")).All("Contact_Labels_Properties");
        // Label1 holds the contact's number and Label3 holds the name.
        Assert.Equal(new[] { "9876500021 Ravi", "9876500022 Uma" }, contacts.Select(c => c.V("Label1") + " " + c.V("Label3")));
        Assert.Equal("Welcome", (string)Db("select Message from SMS_Templates where TemplateName = $1", template));

        string xlsx = UploadExcel(a, Xlsx(new[] { "Mobile", "Full Name" }, new[] { "9876500024", "Uma Rao" }), ".xlsx");
        Assert.Equal("Transaction Successful 1", Send("SendSMSNew", a, "excel", "Hi", xlsx, "Mobile", "lang", "English"));
        string xls = UploadExcel(a, Xls(new[] { "Mobile" }, new[] { "9876500023" }), ".xls");
        // An .xls upload is not answered with an error string; the call faults instead.
        Assert.Throws<SoapFault>(() => Send("SendSMSNew", a, "excel", "Hi", xls, "Mobile", "lang", "English"));
    }

    [Fact]
    public void SendVoice_and_SendVoiceNew_store_the_numbers_of_a_list_a_category_and_an_xlsx()
    {
        Agent a = NewAgent();
        int cat = NewCategory(a, ("Ravi", "9876500031", ""), ("Uma", "9876500032", ""));
        string sheet = UploadExcel(a, Xlsx(new[] { "Mobile", "Given Name" }, new[] { "9876500033", "Ravi" }, new[] { "9876500034", "" }, new[] { "12", "" }), ".xlsx");
        // Evaluates LastCampaign again on every call, so it always shows the numbers of the most
        // recent voice campaign.
        List<string> Numbers() => Column("select MobileNo from Voice_Campaign_Trans where CampaignID = $1 order by MobileNo", LastCampaign("Voice_Campaign_Master", a));

        Assert.Equal("Transaction Successful2", Send("SendVoice", a, "", "hello.wav", "9876500035,9876500036"));
        Assert.Equal(new[] { "9876500035", "9876500036" }, Numbers());
        Assert.Equal("Transaction Successful2", Send("SendVoice", a, "cb", "hello.wav", cat + ","));
        Assert.Equal("Transaction Successful2", Send("SendVoice", a, "excel", "hello.wav", sheet, "Mobile"));
        Assert.Equal(new[] { "9876500033", "9876500034" }, Numbers());
        // A blank voice file name is refused and no campaign is created, so Numbers still returns
        // the sheet campaign's numbers.
        Assert.Equal("Blank Message Not valid", Send("SendVoice", a, "cb", "", cat + ","));
        Assert.Equal(new[] { "9876500033", "9876500034" }, Numbers());

        // SendVoiceNew takes the voice file as pathh and has no sender ID, so it cannot go through
        // Send.
        string VoiceNew(string type, string file) => Call("SendVoiceNew", "type", type, "pathh", "invite.wav", "scdt", Day, "sctime", At,
            "file", file, "Emp_ID", a.EmpId, "MobileCol", "").V("SendVoiceNewResult");
        Assert.Equal("Transaction Successful 2", VoiceNew("", "9876500037,9876500038"));
        Assert.Equal(new[] { "9876500037", "9876500038" }, Numbers());
        Assert.Equal(Day + At.TimeOfDay, (DateTime)Db("select ScheduleDateTime from Voice_Campaign_Master where CampaignID = $1", LastCampaign("Voice_Campaign_Master", a)));
        Assert.Equal("Transaction Successful 2", VoiceNew("cb", cat + ","));
        Assert.Equal(new[] { "9876500031", "9876500032" }, Numbers());
        Assert.Equal("invite.wav", Call("getMessage", "CampaignID", LastCampaign("Voice_Campaign_Master", a), "Service", "Voice").V("Message"));
        Assert.Equal("Transaction Successful 2", VoiceNew("excel", sheet));
        // A category with no contacts is refused. The check that follows shows the latest campaign
        // is still the sheet one, so nothing was added.
        Assert.Equal("Phone Numbers not found", VoiceNew("cb", NewCategory(a) + ","));
        var rows = Call("getCampaigns", "CampaignID", LastCampaign("Voice_Campaign_Master", a), "Service", "Voice").All("SMS_Campaign_Properties");
        Assert.Equal(new[] { "9876500033", "9876500034" }, rows.Select(r => r.V("MobileNo")).Order());
    }

    [Fact]
    public void UploadVoiceFile_keeps_the_file_and_sends_it_to_the_FTP_server_and_ExportToVoice_measures_it()
    {
        string name = Fresh("voice") + ".wav";
        byte[] wav = Wav(seconds: 2);
        // The upload is stored under voiceUploads in WebRoot and also copied into the local folder
        // that stands for the FTP server.
        Assert.Equal("Success", Call("UploadVoiceFile", "bt", wav, "filePath", name, "Emp_ID", 1).V("UploadVoiceFileResult"));
        Assert.Equal(wav, File.ReadAllBytes(WebRoot + "voiceUploads/" + name));
        Assert.Equal(wav, File.ReadAllBytes(Path.Combine(WebRoot, "../../.run/ftp", name)));
        string taken = Fresh("voice") + ".wav";
        // A directory with the target file's name blocks the FTP copy, and that failure reaches
        // the caller as a fault.
        Directory.CreateDirectory(Path.Combine(WebRoot, "../../.run/ftp", taken));
        Assert.Throws<SoapFault>(() => Call("UploadVoiceFile", "bt", wav, "filePath", taken, "Emp_ID", 1));
        // ExportToVoice answers with the length in seconds, so a two-second Wav gives 2.
        Assert.Equal(2, Call("ExportToVoice", "bt", wav, "whatsAppFile", Fresh("v") + ".wav", "Emp_ID", 1).I("ExportToVoiceResult"));
    }

    /// <summary>
    /// Writes a PCM WAV header and body: mono, 16-bit, 8000 samples per second. The data size is
    /// rate × 2 bytes × seconds, so two seconds give 32000 data bytes and a RIFF size of 36 +
    /// 32000.
    /// </summary>
    static byte[] Wav(int seconds)
    {
        const int rate = 8000;
        var m = new MemoryStream();
        var w = new BinaryWriter(m);
        int data = rate * 2 * seconds;
        w.Write("RIFF"u8.ToArray()); w.Write(36 + data); w.Write("WAVEfmt "u8.ToArray());
        // The values written are: fmt chunk length 16, format 1 (PCM), one channel, sample rate,
        // byte rate rate × 2, block align 2, and 16 bits per sample.
        w.Write(16); w.Write((short)1); w.Write((short)1); w.Write(rate); w.Write(rate * 2); w.Write((short)2); w.Write((short)16);
        w.Write("data"u8.ToArray()); w.Write(data);
        // Writes a sine wave with peak 8000, which stays inside the range of a short.
        for (int i = 0; i < rate * seconds; i++) w.Write((short)(Math.Sin(i / 10.0) * 8000));
        return m.ToArray();
    }

    [Fact]
    public void SendWhatsAppNew_to_a_list_a_category_and_an_xlsx_shows_in_the_outbox()
    {
        Agent a = NewAgent();
        string WhatsApp(string type, string message, string pathh, string file, string col = "") => Call("SendWhatsAppNew", "type", type, "message", message,
            "pathh", pathh, "scdt", Day, "sctime", At, "file", file, "Emp_ID", a.EmpId, "MobileCol", col).V("SendWhatsAppNewResult");
        // Numbers separated by a comma and a space are still both accepted.
        Assert.Equal("Transaction Successful 2", WhatsApp("", "Hi", "", "9876500041, 9876500042"));
        int cat = NewCategory(a, ("Ravi", "9876500043", ""));
        Assert.Equal("Transaction Successful 1", WhatsApp("cb", "Hi <<Name>>", "", cat + ","));
        Assert.Equal(new[] { "Hi Ravi" }, Column("select Message from WhatsApp_Campaign_Trans where CampaignID = $1", LastCampaign("WhatsApp_Campaign_Master", a)));
        Assert.Equal("Blank Message Not valid", WhatsApp("cb", "", "", cat + ","));
        // A blank message is accepted when pathh names an attachment, unlike the refused call just
        // before it.
        Assert.Equal("Transaction Successful 1", WhatsApp("cb", "", "card.png", cat + ","));
        string sheet = UploadExcel(a, Xlsx(new[] { "Name", "Mobile", "Full Name" }, new[] { "Mani", "9876500044", "Mani Rao" }), ".xlsx");
        Assert.Equal("Transaction Successful 1", WhatsApp("excel", "Dear <<Name>>", "", sheet, "Mobile"));
        Assert.Equal(new[] { "Dear Mani" }, Column("select Message from WhatsApp_Campaign_Trans where CampaignID = $1", LastCampaign("WhatsApp_Campaign_Master", a)));
        // Covers yesterday through tomorrow. The four accepted WhatsApp sends appear and the
        // refused blank one does not.
        var outbox = Call("getOutBox", "Emp_ID", a.EmpId, "frdt", DateTime.Today.AddDays(-1), "todt", DateTime.Today.AddDays(1), "ttype", "WhatsApp").All("SMS_Campaign_Properties");
        Assert.Equal(4, outbox.Count);
        Assert.All(outbox, c => Assert.Equal("Not Started", c.V("Campaign_Status")));
    }

    [Fact]
    public void SendEmailNew_to_a_list_a_category_and_an_xlsx_and_its_message()
    {
        Agent a = NewAgent();
        string Email(string type, string file) => Call("SendEmailNew", "type", type, "message", "<p>Hi</p>", "TemplateID", 7, "scdt", Day, "sctime", At,
            "file", file, "Emp_ID", a.EmpId, "MobileCol", "", "From_Email", "me@example.com", "From_Name", "Me", "Subject", "Party").V("SendEmailNewResult");
        Assert.Equal("Transaction Successful 2", Email("", "a@example.com,b@example.com"));
        int id = LastCampaign("Email_Campaign_Master", a);
        var message = Call("getMessage", "CampaignID", id, "Service", "Email");
        Assert.Equal(("7", "<p>Hi</p>", "Party"), (message.V("MobileNo"), message.V("Message"), message.V("DeliveryStatus")));
        // In this reply each address is its own MobileNo element, so its Value is read directly.
        Assert.Equal(new[] { "a@example.com", "b@example.com" }, Call("getCampaigns", "CampaignID", id, "Service", "Email").All("MobileNo").Select(m => m.Value).Order());
        int cat = NewCategory(a, ("Ravi", "9876500051", "ravi@example.com"), ("Uma", "9876500052", ""));
        // Only contacts that have an e-mail address are included. Uma has none, so the reply ends
        // in 1. The same rule drops Sita's blank row from the sheet.
        Assert.Equal("Transaction Successful 1", Email("cb", cat + ","));
        Assert.Equal(new[] { "ravi@example.com" }, Column("select emailID from Email_Campaign_Trans where CampaignID = $1", LastCampaign("Email_Campaign_Master", a)));
        string sheet = UploadExcel(a, Xlsx(new[] { "Name", "Email" }, new[] { "Mani", "mani@example.com" }, new[] { "Sita", "" }), ".xlsx");
        Assert.Equal("Transaction Successful 1", Email("excel", sheet));
        Agent noLabels = NewAgent(labels: false);
        // Without labels the service cannot find the e-mail column. It refuses the send and writes
        // no master row.
        Assert.Equal("Email Address column not found", Call("SendEmailNew", "type", "cb", "message", "Hi", "TemplateID", 1, "scdt", Day, "sctime", At,
            "file", "1,", "Emp_ID", noLabels.EmpId, "MobileCol", "", "From_Email", "", "From_Name", "", "Subject", "").V("SendEmailNewResult"));
        Assert.Equal(0L, Db("select count(*) from Email_Campaign_Master where Emp_ID = $1", noLabels.EmpId));

        string name = Fresh("mail") + ".html";
        // The reply is a path ending in emailUploads/ and the name, and the bytes are written
        // unchanged.
        Assert.EndsWith("emailUploads/" + name, Call("ExportToEmail", "bt", new byte[] { 60, 98, 62 }, "EmailFile", name, "Emp_ID", a.EmpId).V("ExportToEmailResult"));
        Assert.Equal(new byte[] { 60, 98, 62 }, File.ReadAllBytes(WebRoot + "emailUploads/" + name));
    }

    [Fact]
    public void Balances_are_credits_bought_less_credits_spent()
    {
        Agent a = NewAgent();
        // Only orders with status 'Success' count, so SMS credit is 3 and the failed 100-credit
        // order is ignored. Two SMS leave 1 credit; two more leave -1, with IsNegative "Y".
        Db("insert into Payment_Orders (Agency_ID, order_status, sms_credits, voice_credits, email_credits, whatsapp_credits) values ($1, 'Success', 3, 10, 20, 30)", a.AgencyId);
        Db("insert into Payment_Orders (Agency_ID, order_status, sms_credits) values ($1, 'Failure', 100)", a.AgencyId);
        Send("SendSMS", a, "", "Hello", "9876500061,9876500062");
        var sms = Call("GetSMSBalance", "Agency_ID", a.AgencyId);
        Assert.Equal((1, "N"), (sms.I("GetSMSBalanceResult"), sms.V("IsNegative")));
        Send("SendSMS", a, "", "Hello", "9876500063,9876500064");
        sms = Call("GetSMSBalance", "Agency_ID", a.AgencyId);
        Assert.Equal((-1, "Y"), (sms.I("GetSMSBalanceResult"), sms.V("IsNegative")));

        // One WhatsApp message to one number takes that balance from 30 to 29. Voice and e-mail
        // stay at what was bought.
        Call("SendWhatsAppNew", "type", "", "message", "Hi", "pathh", "", "scdt", Day, "sctime", At, "file", "9876500065", "Emp_ID", a.EmpId, "MobileCol", "");
        Assert.Equal(10, Call("GetVoiceBalance", "Agency_ID", a.AgencyId).I("GetVoiceBalanceResult"));
        Assert.Equal(29, Call("GetWhatsAppBalance", "Agency_ID", a.AgencyId).I("GetWhatsAppBalanceResult"));
        Assert.Equal(20, Call("GetEmailBalance", "Agency_ID", a.AgencyId).I("GetEmailBalanceResult"));
        var all = Call("GetALLBalance", "Agency_ID", a.AgencyId);
        // GetALLBalanceResult carries the SMS balance alongside the other three.
        Assert.Equal((-1, 29, 10, 20), (all.I("GetALLBalanceResult"), all.I("WhatsAppBal"), all.I("VoiceBal"), all.I("EmailBal")));
    }

    [Fact]
    public void The_outbox_counts_delivered_rows_and_OutBox_Delete_removes_the_campaign()
    {
        Agent a = NewAgent();
        Send("SendSMS", a, "", "Hello", "9876500071,9876500072,9876500073");
        int id = LastCampaign("SMS_Campaign_Master", a);
        // Marks two of the three rows with 'CO' and leaves the third "Not Started".
        Db("update SMS_Campaign_Trans set DeliveryStatus = 'CO' where CampaignID = $1 and MobileNo <> '9876500073'", id);
        var outbox = Call("getOutBox", "Emp_ID", a.EmpId, "frdt", DateTime.Today.AddDays(-1), "todt", DateTime.Today.AddDays(1), "ttype", "SMS").All("SMS_Campaign_Properties").Single();
        // In this outbox reply the SenderID and MobileNo fields carry counts rather than a sender
        // or a number; both are 2 for the two 'CO' rows.
        Assert.Equal((id, "2", "2"), (outbox.I("CampaignID"), outbox.V("SenderID"), outbox.V("MobileNo")));

        // getOutBox2 reports the campaign status with a count in SenderID. Its Message gives a
        // tally per delivery status: here 2 Completed and 1 Not Started.
        var log = Call("getOutBox2", "Emp_ID", a.EmpId).All("SMS_Campaign_Properties").Single();
        Assert.Equal(("Approved", "1"), (log.V("Campaign_Status"), log.V("SenderID")));
        Assert.StartsWith("Error: 0, Expired: 0, Send: 0, Completed: 2,", log.V("Message"));
        Assert.EndsWith("Not Started: 1, No Credits: 0", log.V("Message"));
        // getSendList is keyed by agency ID, passed as Emp_ID. So the master row is given this
        // agent's agency and the completed status first.
        Db("update SMS_Campaign_Master set Campaign_Status = 'CO', Agency_ID = $1 where CampaignID = $2", a.AgencyId, id);
        var summary = Call("getSendList", "Emp_ID", a.AgencyId).All("SMS_Campaign_Properties").Single();
        Assert.Equal(("Completed", "2"), (summary.V("Campaign_Status"), summary.V("MobileNo")));
        Assert.Contains("Completed: 2, Delivered: 0,", summary.V("Message"));

        // Returns 1 when the campaign is removed. A second delete finds nothing and returns 0.
        Assert.Equal(1, Call("OutBox_Delete", "CampaignId", id, "service", "SMS").I("OutBox_DeleteResult"));
        Assert.Empty(Call("getCampaigns", "CampaignID", id, "Service", "SMS").All("SMS_Campaign_Properties"));
        Assert.Equal(0, Call("OutBox_Delete", "CampaignId", id, "service", "SMS").I("OutBox_DeleteResult"));
    }

    /// <summary>
    /// Builds a SaveInvitation payload with SMS, voice and e-mail all on. It targets one category
    /// plus one typed number and one typed address, sent once on a date three days ahead at hh1:mm1
    /// with ampm "PM". An hour of 5 gives 17:30 and an hour of 12 gives 12:30.
    /// </summary>
    static Xml Invitation(Agent a, int category, string voucher, double usedFromBalance, double toPay, int hour = 5) =>
        Obj("Amt_used_FromBalance", usedFromBalance, "Emp_ID", a.EmpId, "SernderID", "SNDR", "Voucher_Code", voucher, "ampm", "PM", "ampm2", "AM", "ampm3", "AM",
            "contactBookIds", category + ",", "couponAmount", 50.0, "emailEntries", List("Emails", Obj("section_Id", 1, "section_title", "typed@example.com")),
            "emailFile", "", "emailMessage", "Please come", "emailSubject", "Wedding", "email_one", true, "hh1", hour, "hh2", 0, "hh3", 0,
            "inviFile", "", "isLocSelected", false, "lang", "English", "mm1", 30, "mm2", 0, "mm3", 0,
            "mobnoEntries", List("Mobiles", Obj("section_Id", 1, "section_title", "9876500089")), "notimes", 1, "senderEmail", "me@example.com",
            "senderName", "Me", "smsMessage", "Dear <<Name>>, please come", "sms_one", true, "tdate1", DateTime.Today.AddDays(3).ToString("dd-MM-yyyy"),
            "tdate2", "", "tdate3", "", "toPay", toPay, "voiceFile", "invite.wav", "voice_one", true);

    [Fact]
    public void SaveInvitation_pays_from_balance_and_voucher_and_the_outbox_follows_the_payment()
    {
        Agent a = NewAgent();
        int cat = NewCategory(a, ("Ravi", "9876500081", "ravi@example.com"));
        string voucher = Fresh("V");
        // Sets up a voucher worth 50 that is valid for 30 days, and a top-up of 500 dated
        // yesterday, before the invitation is paid.
        Db("insert into e_GiftVoucher (Voucher_Code, Voucher_value, Is_Valid, Expired_On) values ($1, 50, 'Y', current_date + 30)", voucher);
        Db("insert into user_account (EmpID, Tdate, Paid, Used, PayID, Remarks) values ($1, now() - interval '1 day', 500, 0, 0, 'Top up')", a.EmpId);
        Assert.Equal(50, double.Parse(Call("getGiftVoucherValue", "Voucher_Code", voucher, "Emp_ID", a.EmpId).V("getGiftVoucherValueResult")));

        // Asks to pay 150, of which 100 comes from the balance. The reply is "Transaction
        // Successful," followed by the payment ID.
        string reply = Call("SaveInvitation", "inv", Invitation(a, cat, voucher, 100, 150)).V("SaveInvitationResult");
        Assert.StartsWith("Transaction Successful,", reply);
        int payId = int.Parse(reply.Split(',')[1]);
        Assert.Equal(150.0, (double)Db("select amount from PayTransaction where transactionid = $1", payId));
        // The typed number has no contact, so its <<Name>> is left as it is. Sorting by MobileNo
        // puts Ravi's number first.
        Assert.Equal(new[] { "Dear Ravi, please come", "Dear <<Name>>, please come" },
            Column("select Message from SMS_Campaign_Trans t join SMS_Campaign_Master m using (CampaignID) where m.PayID = $1 order by MobileNo", payId));
        Assert.Equal(new[] { "9876500081", "9876500089" }, Column("select MobileNo from Voice_Campaign_Trans t join Voice_Campaign_Master m using (CampaignID) where m.PayID = $1 order by MobileNo", payId));
        Assert.Equal(new[] { "ravi@example.com", "typed@example.com" }, Column("select emailID from Email_Campaign_Trans t join Email_Campaign_Master m using (CampaignID) where m.PayID = $1 order by emailID", payId));

        var outbox = Call("getInvitationsOutBox", "Emp_ID", a.EmpId).All("SMS_Campaign_Properties");
        Assert.Equal(new[] { "Email", "SMS", "Voice" }, outbox.Select(c => c.V("Service")).Order());
        // Every campaign shows "Not Paid" while the payment has no success code. After
        // response_code is set to 0 they all show "Not Approved".
        Assert.All(outbox, c => Assert.Equal(("Not Paid", payId), (c.V("Campaign_Status"), c.I("PayID"))));
        // 17.5 hours is 5:30 PM, from hh1 5, mm1 30 and ampm "PM".
        Assert.All(outbox, c => Assert.Equal(DateTime.Today.AddDays(3).AddHours(17.5), DateTime.Parse(c.V("ScheduleDateTime"))));
        Assert.Contains(DateTime.Today.AddDays(3).ToString("dd-MM-yyyy") + " 05:30 PM", outbox.Select(c => c.V("tschedule")));
        Db("update PayTransaction set response_code = 0 where transactionid = $1", payId);
        Assert.All(Call("getInvitationsOutBox", "Emp_ID", a.EmpId).All("SMS_Campaign_Properties"), c => Assert.Equal("Not Approved", c.V("Campaign_Status")));

        var account = Call("getuserAccount", "Emp_ID", a.EmpId).All("UserAccount");
        // Besides the "Used" rows, the account lists the original top-up and an "Online Pay" row
        // for this payment.
        Assert.Equal(new[] { "Online Pay", "Top up" }, account.Select(r => r.V("Remarks")).Where(r => !r.StartsWith("Used")).Order());
        // The Used amounts under the payment ID add up to 250, so the check reads 250 − 150 = 100.
        Assert.Equal(100, account.Where(r => r.I("PayID") == payId).Sum(r => double.Parse(r.V("Used"))) - 150);
        // 500 topped up minus 100 taken from the balance leaves 400. The voucher has been spent,
        // so it is now worth 0. A voucher dated yesterday is also worth 0.
        Assert.Equal(400, double.Parse(Call("getBalanceAmount", "Emp_ID", a.EmpId).V("getBalanceAmountResult")));
        Assert.Equal(0, double.Parse(Call("getGiftVoucherValue", "Voucher_Code", voucher, "Emp_ID", a.EmpId).V("getGiftVoucherValueResult")));
        string expired = Fresh("X");
        Db("insert into e_GiftVoucher (Voucher_Code, Voucher_value, Is_Valid, Expired_On) values ($1, 50, 'Y', current_date - 1)", expired);
        Assert.Equal(0, double.Parse(Call("getGiftVoucherValue", "Voucher_Code", expired, "Emp_ID", a.EmpId).V("getGiftVoucherValueResult")));
    }

    [Fact]
    public void A_short_balance_leaves_the_invitation_not_paid_and_InvitaVoiceCampaign_Insert_adds_a_campaign()
    {
        Agent a = NewAgent();
        int cat = NewCategory(a, ("Ravi", "9876500091", ""));
        // Only 20 of 150 is taken from the balance and there is no voucher, so every campaign
        // stays "Not Paid" at 12:30.
        string reply = Call("SaveInvitation", "inv", Invitation(a, cat, "", 20, 150, hour: 12)).V("SaveInvitationResult");
        int payId = int.Parse(reply.Split(',')[1]);
        var outbox = Call("getInvitationsOutBox", "Emp_ID", a.EmpId).All("SMS_Campaign_Properties");
        Assert.All(outbox, c => Assert.Equal(("Not Paid", DateTime.Today.AddDays(3).AddHours(12.5)), (c.V("Campaign_Status"), DateTime.Parse(c.V("ScheduleDateTime")))));
        // Setting Used to 150 on the payment's account rows turns every campaign to "Not
        // Approved".
        Db("update user_account set Used = 150 where PayID = $1", payId);
        Assert.All(Call("getInvitationsOutBox", "Emp_ID", a.EmpId).All("SMS_Campaign_Properties"), c => Assert.Equal("Not Approved", c.V("Campaign_Status")));

        // Returns the new CampaignID. Its voice rows come from the comma-separated MobileNos.
        int id = Call("InvitaVoiceCampaign_Insert", "sp", 2, "pathh", "v.wav", "Emp_ID", a.EmpId, "TdateTime", DateTime.Now, "ScheduleDateTime", Day,
            "Campaign_Status", "NA", "MobileNos", "9876500092,9876500093", "PayID", payId).I("InvitaVoiceCampaign_InsertResult");
        Assert.Equal(new[] { "9876500092", "9876500093" }, Column("select MobileNo from Voice_Campaign_Trans where CampaignID = $1 order by MobileNo", id));
    }
}
