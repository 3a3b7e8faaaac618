// Helpers for the tests: SOAP 1.1 calls to the running service, seeding of the rows that no
// operation writes (through Npgsql), fresh agents, and small Excel files.
using System.Globalization;
using System.IO.Compression;
using System.Security;
using System.Text;
using System.Xml.Linq;
using Npgsql;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Raised by Call when the reply's body element is a SOAP Fault; the message is the fault's
/// faultstring, or null when it has none.
/// </summary>
public class SoapFault : Exception
{
    public SoapFault(string message) : base(message) { }
}

// Raw XML content of a data contract argument.
public record Xml(string Text);

public static class Service
{
    /// <summary>
    /// Four levels up from the test binaries' output folder, then into src/FenviTo/.
    /// </summary>
    public static readonly string WebRoot = Path.Combine(AppContext.BaseDirectory, "../../../../src/FenviTo/");
    /// <summary>
    /// One client serves every call; the three-minute timeout allows for slow operations.
    /// </summary>
    static readonly HttpClient Http = new() { Timeout = TimeSpan.FromMinutes(3) };
    /// <summary>
    /// Seeds the counter from the process id, e.g. id 12345 gives 345000, so two runs started in
    /// the same second still differ.
    /// </summary>
    static int counter = Environment.ProcessId % 1000 * 1000;

    // Calls an operation with its arguments as name, value pairs; returns the response element.
    public static XElement Call(string operation, params object[] args)
    {
        // Arguments are read in pairs, name then value; a null value adds no element, so that
        // argument is left out of the request.
        var body = new StringBuilder();
        for (int i = 0; i < args.Length; i += 2) body.Append(Element((string)args[i], args[i + 1], ""));
        // Binds the a: prefix to the data contract namespace used by Obj and List; the operation
        // element gets an empty default namespace.
        string envelope = "<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:a=\"http://schemas.datacontract.org/2004/07/\">"
            + $"<s:Body><{operation} xmlns=\"\">{body}</{operation}></s:Body></s:Envelope>";
        var request = new HttpRequestMessage(HttpMethod.Post, "http://127.0.0.1:8080/TorrarelService.svc")
        {
            Content = new StringContent(envelope, Encoding.UTF8, "text/xml")
        };
        request.Headers.Add("SOAPAction", $"\"urn:TorrarelService/{operation}\"");
        // The status code is not checked, so a fault reply is still read and parsed below.
        string reply = Http.Send(request).Content.ReadAsStringAsync().Result;
        // The response element (or Fault) is the first element whose parent is Body.
        XElement result = XElement.Parse(reply).Descendants().First(e => e.Parent.Name.LocalName == "Body");
        if (result.Name.LocalName == "Fault") throw new SoapFault(result.Element("faultstring")?.Value);
        return result;
    }

    /// <summary>
    /// Case order matters: Xml comes before string so its text goes in raw, unescaped; DateTime
    /// comes before IFormattable so it uses the sortable "s" form, e.g. 2020-01-01T00:00:00. Any
    /// other type throws with the argument's name.
    /// </summary>
    static string Element(string name, object value, string prefix) => value switch
    {
        null => "",
        Xml x => $"<{prefix}{name}>{x.Text}</{prefix}{name}>",
        string s => $"<{prefix}{name}>{SecurityElement.Escape(s)}</{prefix}{name}>",
        bool b => $"<{prefix}{name}>{(b ? "true" : "false")}</{prefix}{name}>",
        DateTime d => $"<{prefix}{name}>{d:s}</{prefix}{name}>",
        byte[] bytes => $"<{prefix}{name}>{Convert.ToBase64String(bytes)}</{prefix}{name}>",
        IFormattable f => $"<{prefix}{name}>{f.ToString(null, CultureInfo.InvariantCulture)}</{prefix}{name}>",
        _ => throw new ArgumentException(name)
    };

    // A data contract's members, in the serializer's order (ordinal); a base class's members go in a first call.
    public static Xml Obj(params object[] members)
    {
        // An odd trailing member has no value and is dropped by the division.
        var pairs = Enumerable.Range(0, members.Length / 2).Select(i => ((string)members[2 * i], members[2 * i + 1]));
        // Ordinal order puts uppercase before lowercase, so "Emp_Type_ID" sorts ahead of
        // "Emp_code" ('T' < 'c').
        return new Xml(string.Concat(pairs.OrderBy(p => p.Item1, StringComparer.Ordinal).Select(p => Element(p.Item1, p.Item2, "a:"))));
    }

    /// <summary>
    /// Wraps each item in an a:type element, keeping the order given.
    /// </summary>
    public static Xml List(string type, params Xml[] items) => new(string.Concat(items.Select(i => Element(type, i, "a:"))));

    /// <summary>
    /// Searches the element itself and its descendants by local name, ignoring namespaces; returns
    /// null when no match is found.
    /// </summary>
    public static string V(this XElement e, string name) => e.DescendantsAndSelf().FirstOrDefault(d => d.Name.LocalName == name)?.Value;
    /// <summary>
    /// Throws when the value is missing or not an integer.
    /// </summary>
    public static int I(this XElement e, string name) => int.Parse(e.V(name));
    /// <summary>
    /// Unlike V, the element itself is not checked.
    /// </summary>
    public static List<XElement> All(this XElement e, string name) => e.Descendants().Where(d => d.Name.LocalName == name).ToList();

    /// <summary>
    /// Time of day plus the shared counter, e.g. "AG" + "142530" + "345001"; Interlocked keeps the
    /// counter unique even if calls overlap.
    /// </summary>
    public static string Fresh(string prefix) => prefix + DateTime.Now.ToString("HHmmss") + Interlocked.Increment(ref counter);
    /// <summary>
    /// Ten digits: "9", five digits from the current milliseconds, then the counter's last four
    /// digits (345001 gives "5001").
    /// </summary>
    public static string FreshMobile() => "9" + (DateTime.Now.Ticks / 10000 % 100000).ToString("D5") + Interlocked.Increment(ref counter).ToString("D4")[^4..];

    // ---- rows that no operation writes ----

    static NpgsqlCommand Command(string sql, object[] args)
    {
        // The connection is opened here and handed back inside the command; the caller owns and
        // closes it.
        var conn = new NpgsqlConnection("Host=127.0.0.1;Port=5432;Username=torrarel;Password=torrarel;Database=CM_Public");
        conn.Open();
        var cmd = new NpgsqlCommand(sql, conn);
        // Parameters are unnamed and bind to $1, $2, ... in the order given.
        foreach (object a in args) cmd.Parameters.Add(new NpgsqlParameter { Value = a });
        return cmd;
    }

    public static object Db(string sql, params object[] args)
    {
        using NpgsqlCommand cmd = Command(sql, args);
        // The command is disposed, then its connection.
        using (cmd.Connection) return cmd.ExecuteScalar();
    }

    // The first column of every row the query gives.
    public static List<string> Column(string sql, params object[] args)
    {
        using NpgsqlCommand cmd = Command(sql, args);
        // GetString expects a non-null text first column.
        using (cmd.Connection)
        using (NpgsqlDataReader reader = cmd.ExecuteReader())
        {
            var values = new List<string>();
            while (reader.Read()) values.Add(reader.GetString(0));
            return values;
        }
    }

    public record Agent(int AgencyId, string AgencyCode, int EmpId, string Mobile, string Email, string Password);

    /// <summary>
    /// Two Obj calls so the base-class members come first, each group sorted on its own.
    /// </summary>
    public static Xml Employee(int agencyId, string mobile, string email, string password, string categoryIds = "", string smsIds = "") =>
        new(Obj("Device_Type", "Web", "Posted_Time", DateTime.Now, "User_Host", "test", "User_ID", 1).Text
            + Obj("Agency_ID", agencyId, "Emp_Type_ID", 0, "Emp_code", Fresh("E"), "password", password, "FirstName", "Asha",
                "LastName", "Rao", "Address", "Main Road", "MobileNumber", mobile, "AlternateContacts", "", "DOJ", new DateTime(2020, 1, 1),
                "DOB", new DateTime(1990, 5, 6), "Qualification", "BSc", "email_ID", email, "Reference", "", "OtherDetails", "",
                "Status", "Y", "Category_ids", categoryIds, "SMSids", smsIds).Text);

    public static Xml Labels(int empId, params string[] labelsAndTypes)
    {
        var members = new List<object> { "Emp_ID", empId };
        // Each label/type pair becomes LabelN and LabelN_Type, e.g. ("Mobile", "Mobile") gives
        // Label1 and Label1_Type; an unpaired last string is ignored.
        for (int i = 0; i < labelsAndTypes.Length / 2; i++)
            members.AddRange(new object[] { "Label" + (i + 1), labelsAndTypes[2 * i], "Label" + (i + 1) + "_Type", labelsAndTypes[2 * i + 1] });
        return Obj(members.ToArray());
    }

    // A new agency (seeded) with its first user (EmployeeMaster_insert) and, unless told otherwise,
    // the contact labels Mobile, Email and Name (Label1, Label2, Label3).
    public static Agent NewAgent(bool labels = true)
    {
        string code = Fresh("AG"), mobile = FreshMobile(), email = Fresh("u") + "@example.com";
        // The agency row goes straight into the database.
        int agencyId = (int)Db("insert into AgencyMaster (Agency_Code, Agency_Name, Status, PriceList_Id) values ($1, $2, 'Y', 1) returning Agency_ID",
            code, "Agency " + code);
        // The service's result element carries the new employee id.
        int empId = Call("EmployeeMaster_insert", "InsertRecord", Employee(agencyId, mobile, email, "secret")).I("EmployeeMaster_insertResult");
        if (labels)
            Call("Contact_Labels_insert", "InsertRecord", Labels(empId, "Mobile", "Mobile", "Email", "Email", "Name", "Text"));
        return new Agent(agencyId, code, empId, mobile, email, "secret");
    }

    public static int NewCategory(Agent agent, params (string name, string mobile, string email)[] contacts)
    {
        int catId = Call("CC_Insert_DS", "InsertRecord", Obj("Agency_ID", agent.EmpId, "Emp_Type", Fresh("Cat"), "OrderNo", 1, "Status", "Y"))
            .I("CC_Insert_DSResult");
        foreach (var c in contacts)
            Call("Contacts_insert", "InsertRecord", Obj("Id", 0, "Emp_ID", agent.EmpId, "Category_Id", catId, "Label1", c.mobile, "Label2", c.email, "Label3", c.name));
        return catId;
    }

    // ---- Excel files ----

    // An .xlsx whose first sheet holds the rows, every cell an inline string.
    public static byte[] Xlsx(params string[][] rows)
    {
        // The minimal package: content types, root relations, workbook, its relations and one
        // sheet.
        var files = new Dictionary<string, string>
        {
            ["[Content_Types].xml"] = "<Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\"><Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/><Default Extension=\"xml\" ContentType=\"application/xml\"/><Override PartName=\"/xl/workbook.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.sheet.main+xml\"/><Override PartName=\"/xl/worksheets/sheet1.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.worksheet+xml\"/></Types>",
            ["_rels/.rels"] = "<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\"><Relationship Id=\"rId1\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument\" Target=\"xl/workbook.xml\"/></Relationships>",
            ["xl/workbook.xml"] = "<workbook xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\" xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\"><sheets><sheet name=\"Sheet1\" sheetId=\"1\" r:id=\"rId1\"/></sheets></workbook>",
            ["xl/_rels/workbook.xml.rels"] = "<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\"><Relationship Id=\"rId1\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/worksheet\" Target=\"worksheets/sheet1.xml\"/></Relationships>",
            ["xl/worksheets/sheet1.xml"] = "<worksheet xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\"><sheetData>"
                + string.Concat(rows.Select((row, r) => $"<row r=\"{r + 1}\">" + string.Concat(row.Select((cell, c) =>
                    $"<c r=\"{(char)('A' + c)}{r + 1}\" t=\"inlineStr\"><is><t>{SecurityElement.Escape(cell)}</t></is></c>")) + "</row>"))
                + "</sheetData></worksheet>"
        };
        var zip = new MemoryStream();
        // leaveOpen keeps the stream usable after the archive is disposed, and disposing the
        // archive writes the zip's directory before ToArray.
        using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
            foreach (var f in files)
                using (var w = new StreamWriter(archive.CreateEntry(f.Key).Open())) w.Write(f.Value);
        return zip.ToArray();
    }

    // An .xls (a BIFF2 worksheet stream) whose cells are labels.
    public static byte[] Xls(params string[][] rows)
    {
        var m = new MemoryStream();
        var w = new BinaryWriter(m);
        // A fixed opening record: type, length 4, then two data words.
        w.Write((ushort)0x0009); w.Write((ushort)4); w.Write((ushort)2); w.Write((ushort)0x0010);
        for (int r = 0; r < rows.Length; r++)
            for (int c = 0; c < rows[r].Length; c++)
            {
                // Characters outside ASCII are written as '?'.
                byte[] text = Encoding.ASCII.GetBytes(rows[r][c]);
                // Record length is 8 plus the text: 2 bytes row, 2 column, 3 attribute bytes and 1
                // length byte, so "abc" gives 11.
                w.Write((ushort)0x0004); w.Write((ushort)(8 + text.Length));
                w.Write((ushort)r); w.Write((ushort)c); w.Write(new byte[3]); w.Write((byte)text.Length); w.Write(text);
            }
        // A closing record with no data.
        w.Write((ushort)0x000A); w.Write((ushort)0);
        return m.ToArray();
    }

    // Puts a file in excelUploads the way the front end does, through ExportToExcel.
    public static string UploadExcel(Agent agent, byte[] content, string extension)
    {
        // A fresh name per upload, so files from earlier tests are not overwritten.
        string name = Fresh("sheet") + extension;
        // The raw bytes travel base64-encoded through Element; the returned name is what later
        // calls use to find the file.
        Call("ExportToExcel", "bt", content, "ExcelFile", name, "Emp_ID", agent.EmpId);
        return name;
    }
}
