-- The service's database (CM_Public) for PostgreSQL, reached through stubs/SqlServer.
-- Tables with the columns the code uses; each stored procedure is a function of the same name whose
-- parameters are named as the code passes them, returning a row with a column per output parameter
-- and return_value for the procedure's RETURN value. Loaded with psql -v ON_ERROR_STOP=1.

create table AgencyMaster (Agency_ID serial primary key, Agency_Code varchar(50), Agency_Name varchar(200) not null,
    Status char(1) not null default 'Y', PriceList_Id int);
create table UserMaster (Emp_ID serial primary key, Agency_ID int not null, Emp_Type_ID int, Emp_code varchar(50) not null,
    password varchar(100) not null, FirstName varchar(100) not null, LastName varchar(100) not null, Address text,
    MobileNumber varchar(20), AlternateContacts varchar(100), DOJ timestamp, DOB timestamp, Qualification varchar(100),
    email_ID varchar(200), IsEmailVerified char(1), Reference text, OtherDetails text, Status char(1) not null default 'Y',
    User_ID int, Profile_Pic varchar(300), User_Host varchar(100), Posted_Time timestamp, Device_Type varchar(50));
create table EmpType (Emp_Type_ID serial primary key, Emp_Type varchar(100) not null, Agency_ID int not null,
    OrderNo smallint not null default 0, Status char(1) not null default 'Y', User_ID int, User_Host varchar(100),
    Posted_Time timestamp, Device_Type varchar(50));
create table SenderIDs (ID serial primary key, Emp_ID int not null, SenderID varchar(50) not null, Status char(1) not null default 'Y');
create table SMS_Languages (ID serial primary key, Language varchar(50) not null);
create table Country (country_id serial primary key, country_name varchar(100) not null, country_code varchar(10) not null);
create table Business_Category_Master (Category_ID serial primary key, Category varchar(100) not null, Agency_ID int not null);
create table User_Business_Categories (Emp_ID int not null, Category_ID int not null);
create table Settings (Id serial primary key, Agency_ID int not null, CountryCode varchar(20), BusinessCode varchar(50));
create table Contact_Labels (Id serial primary key, Emp_ID int not null,
    Label1 varchar(100), Label2 varchar(100), Label3 varchar(100), Label4 varchar(100), Label5 varchar(100), Label6 varchar(100),
    Label7 varchar(100), Label8 varchar(100), Label9 varchar(100), Label10 varchar(100), Label11 varchar(100), Label12 varchar(100),
    Label1_Type varchar(20), Label2_Type varchar(20), Label3_Type varchar(20), Label4_Type varchar(20), Label5_Type varchar(20),
    Label6_Type varchar(20), Label7_Type varchar(20), Label8_Type varchar(20), Label9_Type varchar(20), Label10_Type varchar(20),
    Label11_Type varchar(20), Label12_Type varchar(20));
create table Contacts_Category_Master (Category_ID serial primary key, Category varchar(100) not null, Emp_ID int not null,
    OrderNo int not null default 0, Status char(1) not null default 'Y');
create table ContactsList (ID serial primary key, Emp_ID int not null, Category_ID int not null,
    Label1 varchar(300), Label2 varchar(300), Label3 varchar(300), Label4 varchar(300), Label5 varchar(300), Label6 varchar(300),
    Label7 varchar(300), Label8 varchar(300), Label9 varchar(300), Label10 varchar(300), Label11 varchar(300), Label12 varchar(300));
create table SMS_Templates (Id serial primary key, Emp_ID int not null, TemplateName varchar(100) not null, Message text not null,
    User_Host varchar(100), Posted_Time timestamp, Device_Type varchar(50));

create table SMS_Campaign_Master (CampaignID serial primary key, ServiceProviderID int, SenderID varchar(50), Emp_ID int not null,
    Agency_ID int, TdateTime timestamp not null, ScheduleDateTime timestamp not null, Campaign_Status varchar(5) not null,
    Language varchar(50), PayID int not null default 0, ImagePath varchar(300), Location varchar(300),
    Completed int not null default 0, Send int not null default 0, Errors int not null default 0, Expired int not null default 0,
    Failed int not null default 0, Undelivered int not null default 0, Invalid int not null default 0, Reserved int not null default 0,
    NotStarted int not null default 0, Delivered int not null default 0, NoCredits int not null default 0);
create table SMS_Campaign_Trans (ID serial primary key, CampaignID int not null, MobileNo varchar(20) not null, Message text,
    DeliveryStatus varchar(5) not null, No_Credits int not null default 0, PushDateTime timestamp);
create table SMS_Campaign_Trans_Logs (like SMS_Campaign_Trans including defaults);

create table Voice_Campaign_Master (CampaignID serial primary key, ServiceProviderID int, SenderID varchar(50), VoiceFile varchar(300),
    Emp_ID int not null, Agency_ID int, TdateTime timestamp not null, ScheduleDateTime timestamp not null,
    Campaign_Status varchar(5) not null, PayID int not null default 0);
create table Voice_Campaign_Trans (ID serial primary key, CampaignID int not null, MobileNo varchar(20) not null, VoiceFile varchar(300),
    DeliveryStatus varchar(5) not null, No_Credits int not null default 0, PushDateTime timestamp);
create table Voice_Campaign_Trans_Logs (like Voice_Campaign_Trans including defaults);

create table WhatsApp_Campaign_Master (CampaignID serial primary key, ServiceProviderID int, Emp_ID int not null,
    TdateTime timestamp not null, ScheduleDateTime timestamp not null, Campaign_Status varchar(5) not null);
create table WhatsApp_Campaign_Trans (ID serial primary key, CampaignID int not null, MobileNo varchar(20) not null, Path varchar(300),
    Message text, DeliveryStatus varchar(5) not null, No_Credits int not null default 0);

create table Email_Campaign_Master (CampaignID serial primary key, ServiceProviderID int, TemplateID varchar(300), Emp_ID int not null,
    Agency_ID int, TdateTime timestamp not null, ScheduleDateTime timestamp not null, Campaign_Status varchar(5) not null,
    Message text, From_Email varchar(200), From_Name varchar(200), Subject varchar(500), PayID int not null default 0);
create table Email_Campaign_Trans (ID serial primary key, CampaignID int not null, emailID varchar(200) not null,
    DeliveryStatus varchar(5) not null, No_Credits int not null default 0, PushDateTime timestamp);
create table Email_Campaign_Trans_Logs (like Email_Campaign_Trans including defaults);

create table PayTransaction (transactionid serial primary key, Emp_ID int not null, amount double precision not null,
    response_code int, createdOn timestamp not null default now());
create table user_account (ID serial primary key, EmpID int not null, Tdate timestamp not null default now(),
    Paid double precision not null default 0, Used double precision not null default 0, PayID int not null default 0, Remarks varchar(300));
create table e_GiftVoucher (Voucher_Code varchar(50) primary key, Voucher_value double precision not null, Is_Valid char(1) not null default 'Y',
    Expired_On date not null);
create table e_GiftVoucher_Trans (ID serial primary key, Voucher_Code varchar(50) not null, Emp_ID int not null, PayID int,
    Voucher_Amount double precision, Tdate timestamp not null default now());
create table OTPs (ID serial primary key, Mobile varchar(20), MOTP int, Email varchar(200), EOTP int, Posted_Time timestamp not null default now());
create table Payment_Orders (order_Id serial primary key, Agency_ID int not null, order_date timestamp not null default now(),
    order_amount numeric(12,2), order_status varchar(20), sms_credits int not null default 0, voice_credits int not null default 0,
    email_credits int not null default 0, whatsapp_credits int not null default 0);

insert into SMS_Languages (Language) values ('English'), ('Hindi'), ('Telugu'), ('Tamil');
insert into Country (country_name, country_code) values ('India', '+91'), ('United Arab Emirates', '+971'),
    ('United Kingdom', '+44'), ('United States', '+1');

-- The items of a comma-separated list, blanks left out.
create function list_items(list text) returns setof text language sql immutable as $$
    select trim(v) from unnest(string_to_array(coalesce(list, ''), ',')) v where trim(v) <> ''
$$;

-- ---- payments ----

create function Pay_Insert(Emp_ID int, toPay double precision, out CampaignID int, out return_value int) language sql as $$
    insert into PayTransaction (Emp_ID, amount, createdOn) values (Emp_ID, toPay, now()) returning transactionid, 1
$$;

create function UsedAmount_Insert(EmpID int, Used double precision, PayID int, toPayAmt double precision, out return_value int) language sql as $$
    insert into user_account (EmpID, Tdate, Paid, Used, PayID, Remarks)
    values (EmpID, now(), 0, Used, PayID, 'Used for payment ' || PayID || ' of ' || toPayAmt) returning 1
$$;

create function Voucher_Used_Insert(Voucher_Code varchar, Emp_ID int, PayID int, Voucher_Amount double precision, out return_value int) language sql as $$
    insert into e_GiftVoucher_Trans (Voucher_Code, Emp_ID, PayID, Voucher_Amount, Tdate)
    values (Voucher_Code, Emp_ID, PayID, Voucher_Amount, now()) returning 1
$$;

-- ---- campaigns ----

create function SMS_Campaign_Insert_New(ServiceProviderID int, SenderID varchar, Emp_ID int, TdateTime timestamp, ScheduleDateTime timestamp,
    Campaign_Status varchar, Language varchar default null, PayID int default 0, ImagePath varchar default null, Location varchar default null,
    out CampaignID int, out return_value int) language sql as $$
    insert into SMS_Campaign_Master (ServiceProviderID, SenderID, Emp_ID, Agency_ID, TdateTime, ScheduleDateTime, Campaign_Status,
        Language, PayID, ImagePath, Location)
    values (ServiceProviderID, SenderID, Emp_ID, Emp_ID, TdateTime, ScheduleDateTime, Campaign_Status, Language, coalesce(PayID, 0),
        ImagePath, Location)
    returning CampaignID, 1
$$;

create function Voice_Campaign_Insert(ServiceProviderID int, SenderID varchar, Emp_ID int, TdateTime timestamp, ScheduleDateTime timestamp,
    Campaign_Status varchar, out CampaignID int, out return_value int) language sql as $$
    insert into Voice_Campaign_Master (ServiceProviderID, SenderID, Emp_ID, Agency_ID, TdateTime, ScheduleDateTime, Campaign_Status)
    values (ServiceProviderID, SenderID, Emp_ID, Emp_ID, TdateTime, ScheduleDateTime, Campaign_Status)
    returning CampaignID, 1
$$;

create function Voice_Campaign_Insert_ALL_New(ServiceProviderID int, VoiceFile varchar, Emp_ID int, TdateTime timestamp,
    ScheduleDateTime timestamp, Campaign_Status varchar, Agency_ID int, MobileNos text, No_Credits int, DeliveryStatus varchar,
    PayID int default 0, out CampaignID int, out return_value int) language plpgsql as $$
#variable_conflict use_variable
begin
    insert into Voice_Campaign_Master (ServiceProviderID, VoiceFile, Emp_ID, Agency_ID, TdateTime, ScheduleDateTime, Campaign_Status, PayID)
    values (ServiceProviderID, VoiceFile, Emp_ID, Agency_ID, TdateTime, ScheduleDateTime, Campaign_Status, coalesce(PayID, 0))
    returning Voice_Campaign_Master.CampaignID into CampaignID;
    insert into Voice_Campaign_Trans (CampaignID, MobileNo, VoiceFile, DeliveryStatus, No_Credits)
    select Voice_Campaign_Insert_ALL_New.CampaignID, m, VoiceFile, DeliveryStatus, No_Credits from list_items(MobileNos) m;
    return_value := 1;
end $$;

create function Voice_Campaign_Insert_DS_New(ServiceProviderID int, VoiceFile varchar, Agency_ID int, TdateTime timestamp,
    ScheduleDateTime timestamp, Campaign_Status varchar, MobileNos text, No_Credits int,
    out CampaignID int, out return_value int) language sql as $$
    select * from Voice_Campaign_Insert_ALL_New(ServiceProviderID, VoiceFile, Agency_ID, TdateTime, ScheduleDateTime, Campaign_Status,
        Agency_ID, MobileNos, No_Credits, 'NS', 0)
$$;

create function WhatsApp_Campaign_Insert_New(ServiceProviderID int, Emp_ID int, TdateTime timestamp, ScheduleDateTime timestamp,
    Campaign_Status varchar, out CampaignID int, out return_value int) language sql as $$
    insert into WhatsApp_Campaign_Master (ServiceProviderID, Emp_ID, TdateTime, ScheduleDateTime, Campaign_Status)
    values (ServiceProviderID, Emp_ID, TdateTime, ScheduleDateTime, Campaign_Status)
    returning CampaignID, 1
$$;

create function Email_Campaign_Insert_New(ServiceProviderID int, TemplateID varchar, Emp_ID int, TdateTime timestamp, ScheduleDateTime timestamp,
    Campaign_Status varchar, message text default null, From_Email varchar default null, From_Name varchar default null,
    Subject varchar default null, out CampaignID int, out return_value int) language sql as $$
    insert into Email_Campaign_Master (ServiceProviderID, TemplateID, Emp_ID, Agency_ID, TdateTime, ScheduleDateTime, Campaign_Status,
        Message, From_Email, From_Name, Subject)
    values (ServiceProviderID, TemplateID, Emp_ID, Emp_ID, TdateTime, ScheduleDateTime, Campaign_Status, message, From_Email, From_Name, Subject)
    returning CampaignID, 1
$$;

create function Email_Campaign_Insert_ALL_New(ServiceProviderID int, TemplateID varchar, Emp_ID int, TdateTime timestamp,
    ScheduleDateTime timestamp, Campaign_Status varchar, Agency_ID int, message text default null, From_Email varchar default null,
    From_Name varchar default null, Subject varchar default null, emialIDs text default null, No_Credits int default 1,
    DeliveryStatus varchar default 'NS', PayID int default 0, out CampaignID int, out return_value int) language plpgsql as $$
#variable_conflict use_variable
begin
    insert into Email_Campaign_Master (ServiceProviderID, TemplateID, Emp_ID, Agency_ID, TdateTime, ScheduleDateTime, Campaign_Status,
        Message, From_Email, From_Name, Subject, PayID)
    values (ServiceProviderID, TemplateID, Emp_ID, Agency_ID, TdateTime, ScheduleDateTime, Campaign_Status, message, From_Email,
        From_Name, Subject, coalesce(PayID, 0))
    returning Email_Campaign_Master.CampaignID into CampaignID;
    insert into Email_Campaign_Trans (CampaignID, emailID, DeliveryStatus, No_Credits)
    select Email_Campaign_Insert_ALL_New.CampaignID, e, DeliveryStatus, No_Credits from list_items(emialIDs) e;
    return_value := 1;
end $$;

create function Belvara_Campaign_Delete(CampaignID int, Service varchar, out return_value int) language plpgsql as $$
#variable_conflict use_column
declare
    campaign int := Belvara_Campaign_Delete.CampaignID;
begin
    if Service = 'SMS' then
        delete from SMS_Campaign_Trans where CampaignID = campaign;
        delete from SMS_Campaign_Master where CampaignID = campaign;
    elsif Service = 'Voice' then
        delete from Voice_Campaign_Trans where CampaignID = campaign;
        delete from Voice_Campaign_Master where CampaignID = campaign;
    elsif Service = 'WhatsApp' then
        delete from WhatsApp_Campaign_Trans where CampaignID = campaign;
        delete from WhatsApp_Campaign_Master where CampaignID = campaign;
    else
        delete from Email_Campaign_Trans where CampaignID = campaign;
        delete from Email_Campaign_Master where CampaignID = campaign;
    end if;
    return_value := case when found then 1 else 0 end;
end $$;

-- ---- balances: credits bought less credits spent by the agency's users ----

create function agency_balance(bought bigint, spent bigint, out IsNegative varchar, out return_value int) language sql as $$
    select case when coalesce(bought, 0) - coalesce(spent, 0) < 0 then 'Y' else 'N' end,
        (coalesce(bought, 0) - coalesce(spent, 0))::int
$$;

create function Get_SMS_Balance(Agency_ID int, out IsNegative varchar, out return_value int) language sql as $$
    select * from agency_balance(
        (select sum(sms_credits) from Payment_Orders p where p.Agency_ID = Get_SMS_Balance.Agency_ID and order_status = 'Success'),
        (select sum(t.No_Credits) from (select CampaignID, No_Credits from SMS_Campaign_Trans
                union all select CampaignID, No_Credits from SMS_Campaign_Trans_Logs) t
            join SMS_Campaign_Master c on c.CampaignID = t.CampaignID
            join UserMaster u on u.Emp_ID = c.Emp_ID where u.Agency_ID = Get_SMS_Balance.Agency_ID))
$$;

create function Get_Voice_Balance(Agency_ID int, out IsNegative varchar, out return_value int) language sql as $$
    select * from agency_balance(
        (select sum(voice_credits) from Payment_Orders p where p.Agency_ID = Get_Voice_Balance.Agency_ID and order_status = 'Success'),
        (select sum(t.No_Credits) from (select CampaignID, No_Credits from Voice_Campaign_Trans
                union all select CampaignID, No_Credits from Voice_Campaign_Trans_Logs) t
            join Voice_Campaign_Master c on c.CampaignID = t.CampaignID
            join UserMaster u on u.Emp_ID = c.Emp_ID where u.Agency_ID = Get_Voice_Balance.Agency_ID))
$$;

create function Get_WhatsApp_Balance(Agency_ID int, out IsNegative varchar, out return_value int) language sql as $$
    select * from agency_balance(
        (select sum(whatsapp_credits) from Payment_Orders p where p.Agency_ID = Get_WhatsApp_Balance.Agency_ID and order_status = 'Success'),
        (select sum(t.No_Credits) from WhatsApp_Campaign_Trans t
            join WhatsApp_Campaign_Master c on c.CampaignID = t.CampaignID
            join UserMaster u on u.Emp_ID = c.Emp_ID where u.Agency_ID = Get_WhatsApp_Balance.Agency_ID))
$$;

create function Get_Email_Balance(Agency_ID int, out IsNegative varchar, out return_value int) language sql as $$
    select * from agency_balance(
        (select sum(email_credits) from Payment_Orders p where p.Agency_ID = Get_Email_Balance.Agency_ID and order_status = 'Success'),
        (select sum(t.No_Credits) from (select CampaignID, No_Credits from Email_Campaign_Trans
                union all select CampaignID, No_Credits from Email_Campaign_Trans_Logs) t
            join Email_Campaign_Master c on c.CampaignID = t.CampaignID
            join UserMaster u on u.Emp_ID = c.Emp_ID where u.Agency_ID = Get_Email_Balance.Agency_ID))
$$;

-- ---- OTPs and passwords ----

create function OPT_Insert(Mobile varchar, OTP int, out return_value int) language sql as $$
    insert into OTPs (Mobile, MOTP) values (Mobile, OTP) returning 1
$$;

create function OPTs_Insert(Mobile varchar, MOTP int, Email varchar, EOTP int, out return_value int) language sql as $$
    insert into OTPs (Mobile, MOTP, Email, EOTP) values (Mobile, MOTP, Email, EOTP) returning 1
$$;

create function Reg_OTP_Insert(Mobile varchar, Email varchar, MOTP int, EOTP int, out return_value int) language sql as $$
    insert into OTPs (Mobile, MOTP, Email, EOTP) values (Mobile, MOTP, Email, EOTP) returning 1
$$;

create function forgot_password(Agent_Code varchar, Email varchar, newPassword varchar, out return_value int) language sql as $$
    with changed as (
        update UserMaster set password = newPassword
        where email_ID = forgot_password.Email and Status = 'Y'
            and Agency_ID in (select a.Agency_ID from AgencyMaster a where a.Agency_Code = forgot_password.Agent_Code)
        returning 1)
    select count(*)::int from changed
$$;

create function change_password(Emp_ID int, password varchar, oldpassword varchar, out return_value int) language sql as $$
    with changed as (
        update UserMaster set password = change_password.password
        where Emp_ID = change_password.Emp_ID and password = change_password.oldpassword
        returning 1)
    select count(*)::int from changed
$$;

-- ---- employee types and employees ----

create function EmpType_Insert(Emp_Type varchar, Agency_ID int, OrderNo smallint, Status varchar, User_ID int default null,
    User_Host varchar default null, Posted_Time timestamp default now(), Device_Type varchar default null,
    out Emp_Type_ID int, out return_value int) language sql as $$
    insert into EmpType (Emp_Type, Agency_ID, OrderNo, Status, User_ID, User_Host, Posted_Time, Device_Type)
    values (Emp_Type, Agency_ID, OrderNo, Status, User_ID, User_Host, Posted_Time, Device_Type)
    returning Emp_Type_ID, 1
$$;

create function EmpType_Modify(Emp_Type_ID int, Emp_Type varchar, Agency_ID int, OrderNo smallint, Status varchar,
    out return_value int) language sql as $$
    with changed as (
        update EmpType set Emp_Type = EmpType_Modify.Emp_Type, Agency_ID = EmpType_Modify.Agency_ID,
            OrderNo = EmpType_Modify.OrderNo, Status = EmpType_Modify.Status
        where Emp_Type_ID = EmpType_Modify.Emp_Type_ID returning 1)
    select count(*)::int from changed
$$;

create function EmpType_Delete(Emp_Type_ID int, out return_value int) language sql as $$
    with gone as (delete from EmpType where Emp_Type_ID = EmpType_Delete.Emp_Type_ID returning 1)
    select count(*)::int from gone
$$;

-- The employee's business categories and sender IDs, from the id lists.
create function employee_lists(Emp_ID int, Category_ids text, SMSids text) returns void language sql as $$
    delete from User_Business_Categories where Emp_ID = employee_lists.Emp_ID;
    delete from SenderIDs where Emp_ID = employee_lists.Emp_ID;
    insert into User_Business_Categories (Emp_ID, Category_ID) select employee_lists.Emp_ID, c::int from list_items(Category_ids) c;
    insert into SenderIDs (Emp_ID, SenderID, Status) select employee_lists.Emp_ID, s, 'Y' from list_items(SMSids) s;
$$;

create function EmployeeMaster_insert(Agency_ID int, Emp_Type_ID int, Emp_code varchar, password varchar, FirstName varchar,
    LastName varchar, Address text default null, MobileNumber varchar default null, AlternateContacts varchar default null,
    DOJ timestamp default null, DOB timestamp default null, Qualification varchar default null, email_ID varchar default null,
    Reference text default null, OtherDetails text default null, Status varchar default 'Y', User_ID int default null,
    User_Host varchar default null, Posted_Time timestamp default now(), Device_Type varchar default null,
    Category_ids text default null, SMSids text default null, out Emp_ID int, out return_value int) language plpgsql as $$
#variable_conflict use_variable
begin
    insert into UserMaster (Agency_ID, Emp_Type_ID, Emp_code, password, FirstName, LastName, Address, MobileNumber, AlternateContacts,
        DOJ, DOB, Qualification, email_ID, Reference, OtherDetails, Status, User_ID, User_Host, Posted_Time, Device_Type)
    values (Agency_ID, Emp_Type_ID, Emp_code, password, FirstName, LastName, Address, MobileNumber, AlternateContacts,
        DOJ, DOB, Qualification, email_ID, Reference, OtherDetails, Status, User_ID, User_Host, Posted_Time, Device_Type)
    returning UserMaster.Emp_ID into Emp_ID;
    perform employee_lists(Emp_ID, Category_ids, SMSids);
    return_value := 1;
end $$;

create function EmployeeMaster_modify(Emp_ID int, Agency_ID int, Emp_Type_ID int, Emp_code varchar, password varchar, FirstName varchar,
    LastName varchar, Address text default null, MobileNumber varchar default null, AlternateContacts varchar default null,
    DOJ timestamp default null, DOB timestamp default null, Qualification varchar default null, email_ID varchar default null,
    Reference text default null, OtherDetails text default null, Status varchar default 'Y',
    Category_ids text default null, SMSids text default null, out return_value int) language plpgsql as $$
#variable_conflict use_column
begin
    update UserMaster set Agency_ID = EmployeeMaster_modify.Agency_ID, Emp_Type_ID = EmployeeMaster_modify.Emp_Type_ID,
        Emp_code = EmployeeMaster_modify.Emp_code, password = coalesce(nullif(EmployeeMaster_modify.password, ''), password),
        FirstName = EmployeeMaster_modify.FirstName, LastName = EmployeeMaster_modify.LastName,
        Address = EmployeeMaster_modify.Address, MobileNumber = EmployeeMaster_modify.MobileNumber,
        AlternateContacts = EmployeeMaster_modify.AlternateContacts, DOJ = EmployeeMaster_modify.DOJ, DOB = EmployeeMaster_modify.DOB,
        Qualification = EmployeeMaster_modify.Qualification, email_ID = EmployeeMaster_modify.email_ID,
        Reference = EmployeeMaster_modify.Reference, OtherDetails = EmployeeMaster_modify.OtherDetails,
        Status = EmployeeMaster_modify.Status
    where Emp_ID = EmployeeMaster_modify.Emp_ID;
    if not found then
        return_value := 0;
        return;
    end if;
    perform employee_lists(EmployeeMaster_modify.Emp_ID, Category_ids, SMSids);
    return_value := 1;
end $$;

create function EmployeeMaster_delete(Emp_ID int, out return_value int) language sql as $$
    with gone as (delete from UserMaster where Emp_ID = EmployeeMaster_delete.Emp_ID returning 1)
    select count(*)::int from gone
$$;

create function ProfilePic_Insert(Emp_ID int, Profile_Pic varchar, out return_value int) language sql as $$
    with changed as (update UserMaster set Profile_Pic = ProfilePic_Insert.Profile_Pic where Emp_ID = ProfilePic_Insert.Emp_ID returning 1)
    select count(*)::int from changed
$$;

create function Profile_Pic_Update(Emp_ID int, Profile_Pic varchar, out return_value int) language sql as $$
    select * from ProfilePic_Insert(Emp_ID, Profile_Pic)
$$;

-- ---- settings, labels, contacts ----

create function Settings_insert(Agency_ID int, CountryCode varchar, BusinessCode varchar, out return_value int) language sql as $$
    delete from Settings where Agency_ID = Settings_insert.Agency_ID;
    insert into Settings (Agency_ID, CountryCode, BusinessCode) values (Agency_ID, CountryCode, BusinessCode) returning 1;
$$;

create function Contact_Labels_insert(Emp_ID int,
    Label1 varchar default null, Label1_Type varchar default null, Label2 varchar default null, Label2_Type varchar default null,
    Label3 varchar default null, Label3_Type varchar default null, Label4 varchar default null, Label4_Type varchar default null,
    Label5 varchar default null, Label5_Type varchar default null, Label6 varchar default null, Label6_Type varchar default null,
    Label7 varchar default null, Label7_Type varchar default null, Label8 varchar default null, Label8_Type varchar default null,
    Label9 varchar default null, Label9_Type varchar default null, Label10 varchar default null, Label10_Type varchar default null,
    Label11 varchar default null, Label11_Type varchar default null, Label12 varchar default null, Label12_Type varchar default null,
    out return_value int) language sql as $$
    delete from Contact_Labels where Emp_ID = Contact_Labels_insert.Emp_ID;
    insert into Contact_Labels (Emp_ID, Label1, Label1_Type, Label2, Label2_Type, Label3, Label3_Type, Label4, Label4_Type,
        Label5, Label5_Type, Label6, Label6_Type, Label7, Label7_Type, Label8, Label8_Type, Label9, Label9_Type,
        Label10, Label10_Type, Label11, Label11_Type, Label12, Label12_Type)
    values (Emp_ID, Label1, Label1_Type, Label2, Label2_Type, Label3, Label3_Type, Label4, Label4_Type,
        Label5, Label5_Type, Label6, Label6_Type, Label7, Label7_Type, Label8, Label8_Type, Label9, Label9_Type,
        Label10, Label10_Type, Label11, Label11_Type, Label12, Label12_Type)
    returning 1;
$$;

create function CC_Insert(Category varchar, Emp_ID int, OrderNo int default 0, Status varchar default 'Y', out return_value int) language sql as $$
    insert into Contacts_Category_Master (Category, Emp_ID, OrderNo, Status) values (Category, Emp_ID, coalesce(OrderNo, 0), coalesce(Status, 'Y'))
    returning Category_ID
$$;

create function CC_Insert_DS(Category varchar, Emp_ID int, OrderNo int default 0, Status varchar default 'Y',
    out Category_ID int, out return_value int) language sql as $$
    select c, 1 from CC_Insert(Category, Emp_ID, OrderNo, Status) c
$$;

create function CC_Modify(Category_ID int, Category varchar, Emp_ID int, OrderNo int default 0, Status varchar default 'Y',
    out return_value int) language sql as $$
    with changed as (
        update Contacts_Category_Master set Category = CC_Modify.Category, Emp_ID = CC_Modify.Emp_ID,
            OrderNo = coalesce(CC_Modify.OrderNo, 0), Status = coalesce(CC_Modify.Status, 'Y')
        where Category_ID = CC_Modify.Category_ID returning 1)
    select count(*)::int from changed
$$;

create function CC_Delete(Category_ID int, out return_value int) language sql as $$
    with gone as (delete from Contacts_Category_Master where Category_ID = CC_Delete.Category_ID returning 1)
    select count(*)::int from gone
$$;

create function Contacts_insert(ID int, Emp_ID int, Category_ID int,
    Label1 varchar default null, Label2 varchar default null, Label3 varchar default null, Label4 varchar default null,
    Label5 varchar default null, Label6 varchar default null, Label7 varchar default null, Label8 varchar default null,
    Label9 varchar default null, Label10 varchar default null, Label11 varchar default null, Label12 varchar default null,
    out return_value int) language plpgsql as $$
#variable_conflict use_variable
begin
    if ID = 0 then
        insert into ContactsList (Emp_ID, Category_ID, Label1, Label2, Label3, Label4, Label5, Label6, Label7, Label8, Label9,
            Label10, Label11, Label12)
        values (Emp_ID, Category_ID, Label1, Label2, Label3, Label4, Label5, Label6, Label7, Label8, Label9, Label10, Label11, Label12);
    else
        update ContactsList c set Emp_ID = Contacts_insert.Emp_ID, Category_ID = Contacts_insert.Category_ID,
            Label1 = Contacts_insert.Label1, Label2 = Contacts_insert.Label2, Label3 = Contacts_insert.Label3,
            Label4 = Contacts_insert.Label4, Label5 = Contacts_insert.Label5, Label6 = Contacts_insert.Label6,
            Label7 = Contacts_insert.Label7, Label8 = Contacts_insert.Label8, Label9 = Contacts_insert.Label9,
            Label10 = Contacts_insert.Label10, Label11 = Contacts_insert.Label11, Label12 = Contacts_insert.Label12
        where c.ID = Contacts_insert.ID;
    end if;
    return_value := case when found then 1 else 0 end;
end $$;

create function Contacts_delete(IDs text, out return_value int) language sql as $$
    with gone as (delete from ContactsList where ID in (select i::int from list_items(IDs) i) returning 1)
    select count(*)::int from gone
$$;

create function SenderIDs_insert(Emp_ID int, SenderID varchar, out return_value int) language sql as $$
    insert into SenderIDs (Emp_ID, SenderID, Status) values (Emp_ID, SenderID, 'Y') returning ID
$$;

-- ---- SMS templates ----

create function SMS_Templates_Insert(Emp_ID int, TemplateName varchar, Message text, User_Host varchar default null,
    Device_Type varchar default null, out return_value int) language sql as $$
    insert into SMS_Templates (Emp_ID, TemplateName, Message, User_Host, Posted_Time, Device_Type)
    values (Emp_ID, TemplateName, Message, User_Host, now(), Device_Type) returning Id
$$;

create function SMS_Templates_Modify(Id int, Emp_ID int, TemplateName varchar, Message text, User_Host varchar default null,
    Device_Type varchar default null, out return_value int) language sql as $$
    with changed as (
        update SMS_Templates set Emp_ID = SMS_Templates_Modify.Emp_ID, TemplateName = SMS_Templates_Modify.TemplateName,
            Message = SMS_Templates_Modify.Message, User_Host = SMS_Templates_Modify.User_Host, Posted_Time = now(),
            Device_Type = SMS_Templates_Modify.Device_Type
        where Id = SMS_Templates_Modify.Id returning 1)
    select count(*)::int from changed
$$;

create function SMS_Templates_Delete(Id int, out return_value int) language sql as $$
    with gone as (delete from SMS_Templates where Id = SMS_Templates_Delete.Id returning 1)
    select count(*)::int from gone
$$;
