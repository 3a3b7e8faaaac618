/*
 * Exercises the service's account operations end to end. Each test creates its own agent and
 * unique names through the Service helpers, calls operations by name with name/value argument
 * pairs, and checks the reply fields and some stored rows. Several assertions depend on query
 * shapes elsewhere. The OTP test relies on only the newest code counting. The employee test relies
 * on sender IDs being grouped per agency with 'Y' winning. The Excel tests rely on the workbook
 * reader dropping trailing blank rows before anything is counted.
 */
using Xunit;
using static Service;

// Accounts, employees, settings, contacts, Excel import, sender IDs and templates, through the running service.
public class AccountsTests
{
    [Fact]
    public void ExportToInvitation_stores_the_bytes_under_InvitationUploads()
    {
        // The expected bytes are compared exactly against the file written under WebRoot, so any
        // change to the upload folder or file naming fails both assertions.
        byte[] card = { 1, 2, 3, 250 };
        string name = Fresh("card") + ".png";
        string path = Call("ExportToInvitation", "bt", card, "InvitationFile", name, "Emp_ID", 1).V("ExportToInvitationResult");
        Assert.EndsWith("InvitationUploads/" + name, path);
        Assert.Equal(card, File.ReadAllBytes(WebRoot + "InvitationUploads/" + name));
    }

    [Fact]
    public void IsValidUser_logs_in_by_password_and_refuses_a_wrong_one()
    {
        Agent a = NewAgent();
        // A login by password passes an empty agentCode. The expected "secret" password and the
        // four categories are what a new agent is expected to come back with.
        var user = Call("IsValidUser", "userName", a.Mobile, "passWord", a.Password, "agentCode", "");
        Assert.Equal(a.EmpId, user.I("Emp_ID"));
        Assert.Equal(a.AgencyId, user.I("Agency_ID"));
        Assert.Equal("Agency " + a.AgencyCode, user.V("Agency_Name"));
        Assert.Equal("secret", user.V("password"));
        Assert.Equal("English|Hindi|Telugu|Tamil", user.V("Categories"));
        // A failed login yields an empty result element rather than a fault.
        Assert.Empty(Call("IsValidUser", "userName", a.Mobile, "passWord", "wrong", "agentCode", "").V("IsValidUserResult"));
    }

    [Fact]
    public void IsValidUser_logs_in_by_the_newest_OTP_only()
    {
        Agent a = NewAgent();
        // Forgot "Y" answers -1 and leaves a new six-digit OTP row for the mobile, which the next
        // line reads back.
        Assert.Equal(-1, Call("VilidateMobile", "MobileNo", a.Mobile, "Forgot", "Y").I("VilidateMobileResult"));
        int otp = (int)Db("select MOTP from OTPs where Mobile = $1 order by ID desc limit 1", a.Mobile);
        Assert.InRange(otp, 100000, 999999);
        Assert.Equal(a.EmpId, Call("IsValidUser", "userName", a.Mobile, "passWord", "", "agentCode", otp.ToString()).I("Emp_ID"));
        // Builds a different code that stays six digits: 999999 wraps to 100000, and 123456
        // becomes 123457. It must be refused even though it is in range.
        string other = (otp == 999999 ? 100000 : otp + 1).ToString();
        Assert.Empty(Call("IsValidUser", "userName", a.Mobile, "passWord", "", "agentCode", other).V("IsValidUserResult"));
    }

    [Fact]
    public void VilidateMobile_and_GetOTPs_tell_known_from_new()
    {
        Agent a = NewAgent();
        // With Forgot "N", a known mobile answers its Emp_ID and an unknown one answers -1.
        Assert.Equal(a.EmpId, Call("VilidateMobile", "MobileNo", a.Mobile, "Forgot", "N").I("VilidateMobileResult"));
        string mobile = FreshMobile();
        Assert.Equal(-1, Call("VilidateMobile", "MobileNo", mobile, "Forgot", "N").I("VilidateMobileResult"));
        int Otps(string m, string e) => Call("GetOTPs", "MobileNo", m, "Email", e, "MOTP", 1111, "EOTP", 2222).I("GetOTPsResult");
        // The GetOTPs codes are 1 when neither the mobile nor the email is known, and only then is
        // a row with both codes stored. They are 22 for a known mobile, 33 for a known email, and
        // 44 when both are known.
        Assert.Equal(1, Otps(mobile, Fresh("new") + "@example.com"));
        Assert.Equal(1, (int)(long)Db("select count(*) from OTPs where Mobile = $1 and MOTP = 1111 and EOTP = 2222", mobile));
        Assert.Equal(22, Otps(a.Mobile, Fresh("new") + "@example.com"));
        Assert.Equal(33, Otps(FreshMobile(), a.Email));
        Assert.Equal(44, Otps(a.Mobile, a.Email));
    }

    [Fact]
    public void GetAgencyByMobile_and_GetAgencyBySenderId_find_the_agency()
    {
        Agent a = NewAgent();
        // After the email is set to NULL, the reply must show it as an empty string.
        Db("update UserMaster set email_ID = null where Emp_ID = $1", a.EmpId);
        var byMobile = Call("GetAgencyByMobile", "mobile", a.Mobile);
        Assert.Equal("", byMobile.V("email_ID"));
        Assert.Equal(a.AgencyCode, byMobile.V("Agency_Code"));
        Assert.Equal(a.EmpId, byMobile.I("Emp_ID"));
        string sender = Fresh("S");
        Assert.True(Call("SenderID_Insert", "SenderId", sender, "EmpId", a.EmpId).I("SenderID_InsertResult") > 0);
        Assert.Equal(a.AgencyId, Call("GetAgencyBySenderId", "senderId", sender).I("Agency_ID"));
        // An unknown sender ID gives an empty result element.
        Assert.Empty(Call("GetAgencyBySenderId", "senderId", Fresh("none")).V("GetAgencyBySenderIdResult"));
    }

    [Fact]
    public void PasswordChange_needs_the_old_password_and_forgotPasswordChange_needs_agency_and_email()
    {
        Agent a = NewAgent();
        // A wrong old password returns 0 and changes nothing. The right one returns 1, and the new
        // password then works for login.
        Assert.Equal(0, Call("PasswordChange", "Emp_ID", a.EmpId, "Password", "new1", "oldpassword", "wrong").I("PasswordChangeResult"));
        Assert.Equal(1, Call("PasswordChange", "Emp_ID", a.EmpId, "Password", "new1", "oldpassword", a.Password).I("PasswordChangeResult"));
        Assert.Equal(a.EmpId, Call("IsValidUser", "userName", a.Mobile, "passWord", "new1", "agentCode", "").I("Emp_ID"));
        // forgotPasswordChange needs both the agency code and the email to match. A wrong code
        // returns 0.
        Assert.Equal(0, Call("forgotPasswordChange", "Agent_Cod", "nobody", "EmailID", a.Email, "newPassword", "new2").I("forgotPasswordChangeResult"));
        Assert.Equal(1, Call("forgotPasswordChange", "Agent_Cod", a.AgencyCode, "EmailID", a.Email, "newPassword", "new2").I("forgotPasswordChangeResult"));
        Assert.Equal(a.EmpId, Call("IsValidUser", "userName", a.Mobile, "passWord", "new2", "agentCode", "").I("Emp_ID"));
    }

    [Fact]
    public void ExportToProfile_stores_the_picture_and_names_it_on_the_user()
    {
        Agent a = NewAgent();
        string name = Fresh("pic") + ".jpg";
        Call("ExportToProfile", "bt", new byte[] { 9, 8, 7 }, "ProfileFile", name, "Emp_ID", a.EmpId);
        Assert.Equal(new byte[] { 9, 8, 7 }, File.ReadAllBytes(WebRoot + "ProfileUploads/" + name));
        // The stored picture name is served with an uploadedFiles/ prefix and a ?ts= suffix, so
        // only the start of the value is compared.
        Assert.StartsWith("uploadedFiles/" + name + "?ts=", Call("getEmployeeMaster", "AgentId", a.AgencyId).V("Profile_Pic"));
        // Update_ProfilePicName answers the Emp_ID rather than a row count.
        Assert.Equal(a.EmpId, Call("Update_ProfilePicName", "Emp_ID", a.EmpId, "picName", "other.jpg").I("Update_ProfilePicNameResult"));
        Assert.StartsWith("uploadedFiles/other.jpg", Call("getEmployeeMaster", "AgentId", a.AgencyId).V("Profile_Pic"));
    }

    [Fact]
    public void Employee_types_are_added_listed_changed_and_deleted()
    {
        Agent a = NewAgent();
        // Each record is sent as a header with device, time, host and user, followed by the
        // employee-type fields. The two parts are joined as text.
        Xml Type(int id, string name, string status) => new(Obj("Device_Type", "Web", "Posted_Time", DateTime.Now, "User_Host", "t", "User_ID", a.EmpId).Text
            + Obj("Agency_ID", a.AgencyId, "Emp_Type", name, "Emp_Type_ID", id, "OrderNo", 3, "Status", status).Text);
        int id = Call("EmpType_Insert", "InsertRecord", Type(0, "Manager", "Y")).I("EmpType_InsertResult");
        var listed = Call("getEmpTypes", "AgentId", a.AgencyId).All("EmpType").Single();
        // A stored Status "Y" is listed as "Active", and on the next step "N" is listed as
        // "Inactive".
        Assert.Equal((id, "Manager", "Active", 3), (listed.I("Emp_Type_ID"), listed.V("Emp_Type"), listed.V("Status"), listed.I("OrderNo")));
        Assert.Equal(1, Call("EmpType_Modify", "InsertRecord", Type(id, "Lead", "N")).I("EmpType_ModifyResult"));
        listed = Call("getEmpTypes", "AgentId", a.AgencyId).All("EmpType").Single();
        Assert.Equal(("Lead", "Inactive"), (listed.V("Emp_Type"), listed.V("Status")));
        Assert.Equal(1, Call("EmpType_Delete", "Emp_Type_ID", id).I("EmpType_DeleteResult"));
        Assert.Empty(Call("getEmpTypes", "AgentId", a.AgencyId).All("EmpType"));
        // Deleting a type that is already gone returns 0.
        Assert.Equal(0, Call("EmpType_Delete", "Emp_Type_ID", id).I("EmpType_DeleteResult"));
    }

    [Fact]
    public void A_new_employee_inherits_the_agency_labels_and_shows_its_categories_and_sender_ids()
    {
        Agent a = NewAgent();
        int sales = (int)Db("insert into Business_Category_Master (Category, Agency_ID) values ('Sales', $1) returning Category_ID", a.AgencyId);
        Db("insert into Business_Category_Master (Category, Agency_ID) values ('Support', $1)", a.AgencyId);
        string mine = Fresh("M"), theirs = Fresh("T");
        Call("SenderID_Insert", "SenderId", theirs, "EmpId", a.EmpId);
        string mobile = FreshMobile();
        // Categories and sender IDs are passed as comma-terminated lists. Here the Sales ID and a
        // new sender ID are given to the new employee.
        int emp = Call("EmployeeMaster_insert", "InsertRecord", Employee(a.AgencyId, mobile, Fresh("e") + "@example.com", "pw", sales + ",", mine + ","))
            .I("EmployeeMaster_insertResult");
        // The new employee gets the agency's labels, so Label1 is already typed Mobile.
        Assert.Equal("Mobile", Call("getContact_Labels", "Emp_ID", emp).V("Label1_Type"));

        var listed = Call("getEmployeeMaster", "AgentId", a.AgencyId).All("EmployeeMaster");
        // The new employee is listed before the agent.
        Assert.Equal(new[] { emp, a.EmpId }, listed.Select(e => e.I("Emp_ID")));
        var cats = listed[0].All("Business_Category_Properties").ToDictionary(c => c.V("Category"), c => c.V("Status"));
        Assert.Equal(new Dictionary<string, string> { ["Sales"] = "Y", ["Support"] = "N" }, cats);
        var senders = listed[0].All("SenderID_Properties").ToDictionary(s => s.V("SenderID"), s => s.V("Status"));
        // The employee's own sender ID is 'Y'. The agent's sender ID is visible as 'N' because the
        // query covers the whole agency.
        Assert.Equal(new Dictionary<string, string> { [mine] = "Y", [theirs] = "N" }, senders);

        // Passwords are blanked in the listing. The modify below sends that blank, and the login
        // check afterwards shows the old "pw" is kept.
        Assert.Empty(listed[0].V("password"));
        var changed = Employee(a.AgencyId, mobile, "x@example.com", listed[0].V("password"), "", theirs);
        // Inserting Emp_ID in front of Emp_Type_ID turns the insert record into a modify of that
        // employee.
        changed = new Xml(changed.Text.Replace("<a:Emp_Type_ID>", $"<a:Emp_ID>{emp}</a:Emp_ID><a:Emp_Type_ID>"));
        Assert.Equal(1, Call("EmployeeMaster_modify", "InsertRecord", changed).I("EmployeeMaster_modifyResult"));
        listed = Call("getEmployeeMaster", "AgentId", a.AgencyId).All("EmployeeMaster");
        Assert.Equal("x@example.com", listed[0].V("email_ID"));
        Assert.Equal((new DateTime(2020, 1, 1), new DateTime(1990, 5, 6)), (DateTime.Parse(listed[0].V("DOJ")), DateTime.Parse(listed[0].V("DOB"))));
        Assert.Equal(emp, Call("IsValidUser", "userName", mobile, "passWord", "pw", "agentCode", "").I("Emp_ID"));
        // After the modify assigns the agent's sender ID to the employee, it shows 'Y' for the
        // employee, because the agency-wide max prefers 'Y' over the agent's 'N'.
        Assert.Equal("Y", listed[0].All("SenderID_Properties").Single(s => s.V("SenderID") == theirs).V("Status"));
        Assert.Equal(1, Call("EmployeeMaster_delete", "Emp_ID", emp).I("EmployeeMaster_deleteResult"));
        Assert.Single(Call("getEmployeeMaster", "AgentId", a.AgencyId).All("EmployeeMaster"));
    }

    [Fact]
    public void Settings_come_back_and_the_shipped_countries_are_listed()
    {
        Agent a = NewAgent();
        Assert.Equal(1, Call("Setting_insert", "InsertRecord", Obj("Agency_ID", a.AgencyId, "BusinessCode", "B1", "CountryCode", "+91")).I("Setting_insertResult"));
        Call("Setting_insert", "InsertRecord", Obj("Agency_ID", a.AgencyId, "BusinessCode", "B2", "CountryCode", "+44"));
        var settings = Call("getSettings", "Agency_ID", a.AgencyId);
        // A second Setting_insert for the same agency replaces the first, so B2 and +44 come back.
        Assert.Equal(("+44", "B2"), (settings.V("CountryCode"), settings.V("BusinessCode")));
        Assert.Contains("India", Call("getCountry", "Agency_ID", a.AgencyId).All("country_name").Select(c => c.Value));
    }

    [Fact]
    public void Contact_labels_come_back_and_list_only_those_with_text()
    {
        Agent a = NewAgent(labels: false);
        // Labels are given as label and type pairs: Name/Text, an empty pair, then Phone/Mobile,
        // which land in Label1, Label2 and Label3.
        Assert.Equal(1, Call("Contact_Labels_insert", "InsertRecord", Labels(a.EmpId, "Name", "Text", "", "", "Phone", "Mobile")).I("Contact_Labels_insertResult"));
        var labels = Call("getContact_Labels", "Emp_ID", a.EmpId);
        Assert.Equal(("Name", "Phone", "Mobile"), (labels.V("Label1"), labels.V("Label3"), labels.V("Label3_Type")));
        // Label2 is empty, so the list holds only Name and Phone.
        Assert.Equal(new[] { "Name", "Phone" }, Call("getContact_Labels_InList", "Emp_ID", a.EmpId).All("LabelItem").Select(l => l.Value));
    }

    [Fact]
    public void Contact_categories_count_their_contacts_and_change()
    {
        Agent a = NewAgent();
        // Contact categories are keyed by the employee, so its Emp_ID goes in the Agency_ID field.
        int first = Call("CC_Insert", "InsertRecord", Obj("Agency_ID", a.EmpId, "Emp_Type", "Friends", "OrderNo", 1, "Status", "Y")).I("CC_InsertResult");
        int second = NewCategory(a, ("Ravi", "9876500001", ""), ("", "9876500002", "b@example.com"), ("Uma", "", "c@example.com"));
        Assert.True(second > first);
        var cats = Call("getCC", "Emp_ID", a.EmpId).All("EmpType").ToDictionary(c => c.I("Emp_Type_ID"));
        Assert.Equal((0, 0), (cats[first].I("MobCnt"), cats[first].I("EmailCnt")));
        // Of the three contacts, two have a mobile and two have an email, so each count is 2. A
        // name is not required.
        Assert.Equal((2, 2), (cats[second].I("MobCnt"), cats[second].I("EmailCnt")));
        // Categories are listed in insert order, with "ALL" added at the end.
        Assert.Equal(new[] { "Friends", cats[second].V("Emp_Type"), "ALL" }, Call("getCCALL", "Emp_ID", a.EmpId).All("Emp_Type").Select(c => c.Value));
        Assert.Equal(1, Call("CC_Modify", "InsertRecord", Obj("Agency_ID", a.EmpId, "Emp_Type", "Family", "Emp_Type_ID", first, "OrderNo", 2, "Status", "Y")).I("CC_ModifyResult"));
        Assert.Contains("Family", Call("getCC", "Emp_ID", a.EmpId).All("Emp_Type").Select(c => c.Value));
        Assert.Equal(1, Call("CC_Delete", "Category_ID", first).I("CC_DeleteResult"));
        Assert.DoesNotContain(first, Call("getCC", "Emp_ID", a.EmpId).All("Emp_Type_ID").Select(c => int.Parse(c.Value)));
    }

    [Fact]
    public void Contacts_are_added_updated_counted_and_deleted()
    {
        Agent a = NewAgent();
        int cat = NewCategory(a, ("Ravi", "9876500001", "r@example.com"));
        int other = NewCategory(a);
        int id = Call("getContacts", "Emp_ID", a.EmpId).I("Id");
        // The Id read from getContacts lets Contacts_insert update the existing contact, so Label3
        // changes to "Ravi K".
        Assert.Equal(1, Call("Contacts_insert", "InsertRecord", Obj("Id", id, "Emp_ID", a.EmpId, "Category_Id", cat, "Label1", "9876500001", "Label3", "Ravi K")).I("Contacts_insertResult"));
        Assert.Equal("Ravi K", Call("getContacts", "Emp_ID", a.EmpId).V("Label3"));
        Assert.Equal(1, Call("ContactsFromExcel_insert", "InsertRec", List("Contact_Labels_Properties",
            Obj("Label1", "9876500003", "Label3", "Mani"), Obj("Label1", "9876500004", "Label3", "Sita")), "EmpID", a.EmpId, "CatID", other).I("ContactsFromExcel_insertResult"));
        var listed = Call("getContactsListforCategory", "CatID", other).All("Contact_Labels_Properties");
        // The two imported contacts are numbered 1 and 2 in the category listing.
        Assert.Equal(new[] { 1, 2 }, listed.Select(c => c.I("Id")));
        // Expects 3 contacts: 1 in the first category and 2 in the second. The category list ends
        // with a comma.
        Assert.Equal(3, Call("GetContactCount", "Emp_ID", a.EmpId, "CategoryIds", $"{cat},{other},").I("GetContactCountResult"));
        // A non-numeric category ID reaches PostgreSQL, and its conversion error comes back inside
        // the SOAP fault.
        Assert.Contains("invalid input syntax for type integer", Assert.Throws<SoapFault>(() => Call("GetContactCount", "Emp_ID", a.EmpId, "CategoryIds", "x,")).Message);
        var ids = Call("getContacts", "Emp_ID", a.EmpId).All("Contact_Labels_Properties").Select(c => c.V("Id")).Take(2);
        // Deleting two of the three contacts returns 2 and leaves one.
        Assert.Equal(2, Call("Contacts_Delete", "IDs", string.Join(",", ids)).I("Contacts_DeleteResult"));
        Assert.Single(Call("getContacts", "Emp_ID", a.EmpId).All("Contact_Labels_Properties"));
    }

    /// <summary>
    /// The header, two contacts and a trailing blank row. The blank row must not be counted. Uma's
    /// short mobile still counts as a mobile row, which gives 2 mobiles and 1 email.
    /// </summary>
    static readonly string[][] Sheet =
    {
        new[] { "Name", "Mobile", "Email" },
        new[] { "Ravi", "9876500001", "r@example.com" },
        new[] { "Uma", "98765", "" },
        new[] { "", "", "" }
    };

    [Fact]
    public void ExportToExcel_maps_the_agent_labels_to_the_columns_of_an_xlsx_and_an_xls()
    {
        Agent a = NewAgent();
        foreach (byte[] file in new[] { Xlsx(Sheet), Xls(Sheet) })
        {
            // An .xlsx file is a ZIP archive starting with "PK", which picks the extension, so
            // each format takes its own reader path.
            string name = Fresh("up") + (file[0] == 'P' ? ".xlsx" : ".xls");
            var cols = Call("ExportToExcel", "bt", file, "ExcelFile", name, "Emp_ID", a.EmpId).All("ExcelColumn_Properties");
            // The contact columns follow the agent's labels, not the sheet order. The next
            // assertions show the data type and the matched sheet header for each.
            Assert.Equal(new[] { "Mobile", "Email", "Name" }, cols.Select(c => c.V("ContactColumn")));
            Assert.Equal(new[] { "Mobile", "Email", "Text" }, cols.Select(c => c.V("Dtype")));
            Assert.Equal(new[] { "Mobile", "Email", "Name" }, cols.Select(c => c.V("ExcelColumn")));
            Assert.All(cols, c => Assert.Equal((2, 1), (c.I("NoofExcelMobileRows"), c.I("NoofExcelEmailRows"))));
            // Every column carries the sheet's headers in sheet order.
            Assert.Equal(new[] { "Name", "Mobile", "Email" }, cols[0].All("ExcelColName").Select(c => c.Value));
        }
    }

    [Fact]
    public void ContactsListShow_marks_bad_mobiles_and_ContactsListSave_keeps_the_good_rows()
    {
        Agent a = NewAgent();
        string name = UploadExcel(a, Xlsx(Sheet), ".xlsx");
        Xml Map(string col, string db, string type) => Obj("DatabaseCol", db, "Dtype", type, "dummyCol", col);
        var rows = Call("ContactsListShow", "ExcelFile", name, "mappingCols", List("ExcelColumn_Properties",
            Map("Mobile", "Label1", "Mobile"), Map("Name", "Label3", "Text")), "Emp_ID", a.EmpId);
        var contacts = rows.All("myExcelContacts_Properties");
        // The ten-digit mobile is accepted and the five-digit "98765" is marked false.
        Assert.Equal(new[] { "true", "false" }, contacts.Select(c => c.V("upLoadstatus")));
        Assert.Equal("1", rows.All("clp")[0].V("Label1_Type"));
        int cat = NewCategory(a);
        // Echoes every shown contact back as XML elements of the same names, for ContactsListSave
        // to store in the new category.
        var save = new Xml(string.Concat(contacts.Select(c => "<a:myExcelContacts_Properties>" + string.Concat(c.Elements().Select(e => $"<a:{e.Name.LocalName}>{e.Value}</a:{e.Name.LocalName}>")) + "</a:myExcelContacts_Properties>")));
        Assert.Equal(1, Call("ContactsListSave", "result", save, "Emp_ID", a.EmpId, "Category_Id", cat).I("ContactsListSaveResult"));
        Assert.Equal("9876500001", Call("getContactsListforCategory", "CatID", cat).V("Label1"));
    }

    [Fact]
    public void GetExcelRows_counts_and_GetExcelContent_joins_the_numbers()
    {
        Agent a = NewAgent();
        string name = UploadExcel(a, Xlsx(new[] { "Mobile", "Email" }, new[] { "9876500001", "a@example.com" }, new[] { "9876500002", "" }), ".xlsx");
        // Expects the mobile count, then the email count, each followed by a comma. Two mobiles
        // and one email give "2,1,".
        Assert.Equal("2,1,", Call("GetExcelRows", "Agency_ID", a.AgencyId, "ExcelFile", name).V("GetExcelRowsResult"));
        // The mobile numbers are joined with "~" and have no trailing separator.
        Assert.Equal("9876500001~9876500002", Call("GetExcelContent", "Agency_ID", a.AgencyId, "ExcelFile", name).V("GetExcelContentResult"));
        string noColumns = UploadExcel(a, Xlsx(new[] { "Phone" }, new[] { "1" }), ".xlsx");
        // A sheet with neither a Mobile nor an Email column gives two empty counts.
        Assert.Equal(",,", Call("GetExcelRows", "Agency_ID", a.AgencyId, "ExcelFile", noColumns).V("GetExcelRowsResult"));
    }

    [Fact]
    public void SMS_templates_are_added_changed_and_deleted()
    {
        Agent a = NewAgent();
        int id = Call("SMSTemplate_Insert", "TemplateName", "Hello", "EmpId", a.EmpId, "Message", "Hi <<Name>>").I("SMSTemplate_InsertResult");
        Assert.Equal("Hi <<Name>>", (string)Db("select Message from SMS_Templates where Id = $1", id));
        Assert.Equal(1, Call("SMSTemplate_Modify", "Id", id, "TemplateName", "Hello", "EmpId", a.EmpId, "Message", "Bye").I("SMSTemplate_ModifyResult"));
        Assert.Equal("Bye", (string)Db("select Message from SMS_Templates where Id = $1", id));
        Assert.Equal(1, Call("SMSTemplate_Delete", "Id", id).I("SMSTemplate_DeleteResult"));
        // The second delete finds nothing and returns 0.
        Assert.Equal(0, Call("SMSTemplate_Delete", "Id", id).I("SMSTemplate_DeleteResult"));
    }
}
