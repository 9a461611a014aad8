// Stand-in for the college's Web API server, which cannot be had here: an ASP.NET Core minimal API
// serving every endpoint the app calls, with state in memory seeded from seed.json beside it.
// Answers are computed from the seed and from what the app sends. Not the college's server.
//   dotnet run --project stubs/WebApi [-- --urls http://localhost:5081] [--MinimumAppVersion 3.0.0]
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;

// Serves the app's HTTP endpoints from a JSON document read from the seed file into memory, held
// in one State that every handler shares and changes under its lock. Each request first passes a
// middleware that answers 426 when the app sends CheckVersionNumber "True" with a version below
// the minimum. It then looks up the user from an "Authorization <token>" header, against tokens
// that Login hands out and keeps only in memory, and stores the result in a Call in
// HttpContext.Items. Paths that are not open get 401 when no user is found. Handlers filter what
// they return through that Call by user, by academic year (the header's, or the current one of the
// two years built from an August start) and by student. Every PageBuilder endpoint registered
// through Both or BothAsync is mapped twice, and its "Anonymous" twin runs the same handler with
// no user.
WebApiServer.Build(args).Run();

public static class WebApiServer
{
    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        if (string.IsNullOrEmpty(builder.Configuration["urls"])) builder.WebHost.UseUrls("http://localhost:5080");
        builder.Logging.AddFilter("Microsoft", LogLevel.Warning);
        builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);
        var state = new State(builder.Configuration["Seed"] ?? Path.Combine(AppContext.BaseDirectory, "seed.json"), builder.Configuration["MinimumAppVersion"]);
        builder.Services.AddSingleton(state);
        var app = builder.Build();
        state.Logger = app.Logger;

        // Every request: the app version check, then the signed-in user from the token.
        app.Use(async (context, next) =>
        {
            var headers = context.Request.Headers;
            if (headers["CheckVersionNumber"] == "True" && Version.TryParse(headers["VersionNumber"], out var version) && version < state.MinimumAppVersion)
            {
                context.Response.StatusCode = StatusCodes.Status426UpgradeRequired;
                return;
            }
            string token = headers.Authorization.ToString() is var auth && auth.StartsWith("Authorization ") ? auth["Authorization ".Length..] : null;
            var call = new Call(state, state.UserByToken(token), headers["AcademicYearID"], headers["StudentRef"]);
            context.Items[nameof(Call)] = call;
            bool anonymous = context.Request.Path.Value.EndsWith("Anonymous") || Open.Contains(context.Request.Path.Value);
            if (!anonymous && call.User == null)
            {
                context.Response.StatusCode = StatusCodes.Status401Unauthorized;
                return;
            }
            await next();
        });

        Api.Map(app, state);
        return app;
    }

    static readonly HashSet<string> Open = new() { "/api/Account/Login", "/api/Account/CustomerSessionVariables", "/api/Account/ForgotPassword" };
}

/// <summary>Who is calling, for which year and students.</summary>
public record Call(State State, JsonObject User, string YearHeader, string StudentRefHeader)
{
    public int YearID => int.TryParse(YearHeader, out int id) && State.Years.Any(y => y.Id == id) ? id : State.CurrentYearID;
    public int UserID => (int)User["UserID"];

    /// <summary>The user's students in the year, narrowed to the chosen StudentRef when there is one.</summary>
    public List<JsonObject> Students
    {
        get
        {
            if (User == null) return new();
            var inYear = User["Students"].AsArray().Select(s => s.AsObject()).Where(s => s["Years"].AsArray().Any(y => State.YearID((int)y) == YearID)).ToList();
            return string.IsNullOrEmpty(StudentRefHeader) ? inYear : inYear.Where(s => (string)s["StudentRef"] == StudentRefHeader).ToList();
        }
    }
}

public class State
{
    readonly object gate = new();
    public ILogger Logger { get; set; }
    public JsonObject Seed { get; }
    public Version MinimumAppVersion { get; }
    public List<(int Id, string Code, int Offset)> Years { get; } = new();
    public int CurrentYearID => Years.Single(y => y.Offset == 0).Id;
    readonly Dictionary<string, int> tokens = new();
    int nextId = 1000;

    public State(string seedPath, string minimumAppVersion)
    {
        Seed = JsonNode.Parse(File.ReadAllText(seedPath)).AsObject();
        MinimumAppVersion = Version.Parse(minimumAppVersion ?? (string)Seed["Organisation"]["MinimumAppVersion"]);
        // Academic years run August to July; the seed names them by offset from the current one.
        var today = DateTime.Today;
        int start = today.Month >= 8 ? today.Year : today.Year - 1;
        foreach (var offset in new[] { -1, 0 })
            Years.Add((start + offset, $"{(start + offset) % 100}/{(start + offset + 1) % 100}", offset));
    }

    public int YearID(int offset) => Years.Single(y => y.Offset == offset).Id;
    public T Lock<T>(Func<T> work) { lock (gate) return work(); }
    public void Lock(Action work) { lock (gate) work(); }
    public int NewId() => Interlocked.Increment(ref nextId);
    public void Log(string message) => Logger.LogInformation("{Message}", message);

    public JsonArray List(string name) => Seed[name] as JsonArray ?? (JsonArray)(Seed[name] = new JsonArray());

    public IEnumerable<JsonObject> Items(string name) => List(name).Select(n => n.AsObject());

    public JsonObject UserByToken(string token) =>
        token != null && tokens.TryGetValue(token, out int id) ? Items("Users").First(u => (int)u["UserID"] == id) : null;

    public string NewToken(JsonObject user)
    {
        string token = Guid.NewGuid().ToString("N");
        lock (gate) tokens[token] = (int)user["UserID"];
        return token;
    }
}

static class Api
{
    static Call C(HttpContext context) => (Call)context.Items[nameof(Call)];
    static int Q(HttpContext context, string name) => int.Parse(context.Request.Query[name]);
    static async Task<JsonObject> Body(HttpContext context) => (await JsonNode.ParseAsync(context.Request.Body)).AsObject();
    static JsonArray Array(IEnumerable<JsonNode> nodes) => new(nodes.Select(n => n.DeepClone()).ToArray());
    static string Text(JsonNode node) => node?.GetValueKind() == JsonValueKind.String ? (string)node : node?.ToJsonString();

    public static void Map(WebApplication app, State state)
    {
        var org = state.Seed["Organisation"].AsObject();
        JsonObject Theme() => new()
        {
            ["ThemeNotificationLiveName"] = org["ThemeNotificationLiveName"]?.DeepClone(),
            ["ThemePrimaryColourNL"] = org["ThemePrimaryColourNL"]?.DeepClone(),
            ["ThemeSecondaryColourNL"] = org["ThemeSecondaryColourNL"]?.DeepClone(),
            ["ThemeTertiaryColourNL"] = org["ThemeTertiaryColourNL"]?.DeepClone(),
            ["ThemeMenuBackground"] = org["ThemeMenuBackground"]?.DeepClone(),
            ["ThemeMainMenuTextColour"] = org["ThemeMainMenuTextColour"]?.DeepClone(),
            ["ThemeNotificationLiveLogo"] = org["ThemeNotificationLiveLogo"]?.DeepClone(),
            ["ThemeNotificationLiveLoginMessage"] = org["ThemeNotificationLiveLoginMessage"]?.DeepClone(),
        };

        // ---- Account
        app.MapPost("/api/Account/Login", async (HttpContext context) =>
        {
            var login = await Body(context);
            var user = state.Items("Users").FirstOrDefault(u => string.Equals((string)u["UserName"], (string)login["Username"], StringComparison.OrdinalIgnoreCase) && (string)u["Password"] == (string)login["Password"]);
            if (user == null) { context.Response.StatusCode = 403; return; }
            state.Lock(() => AddToken(user, (string)login["FirebaseToken"]));
            var session = Theme();
            session["UserForenames"] = (string)user["Forenames"];
            session["AuthenticatonToken"] = state.NewToken(user);
            var students = (C(context) with { User = user, YearHeader = null, StudentRefHeader = null }).Students;
            if (students.Count == 1)
            {
                session["StudentRef"] = (string)students[0]["StudentRef"];
                session["StudentFullName"] = (string)students[0]["StudentFullName"];
            }
            await context.Response.WriteAsJsonAsync(session);
        });
        app.MapGet("/api/Account/CustomerSessionVariables", () => Results.Json(Theme()));
        app.MapPost("/api/Account/ForgotPassword", async (HttpContext context) =>
        {
            string email = (string)(await Body(context))["EmailAddress"];
            var user = state.Items("Users").FirstOrDefault(u => email != null && string.Equals((string)u["EmailAddress"], email.Trim(), StringComparison.OrdinalIgnoreCase));
            if (user == null) { context.Response.StatusCode = 404; return; }
            state.Log($"EMAIL to {user["EmailAddress"]}: your password for {org["ThemeNotificationLiveName"]} is {user["Password"]}");
        });
        app.MapPost("/api/Account/DeleteFirebaseToken", async (HttpContext context) =>
        {
            string token = (string)(await Body(context))["NewFirebaseToken"];
            var tokens = C(context).User["FirebaseTokens"] as JsonArray;
            state.Lock(() => tokens?.Remove(tokens.FirstOrDefault(t => (string)t == token)));
        });
        app.MapGet("/api/Account/GetAcademicYears", () => Results.Json(state.Years.Select(y => new
        {
            AcademicYearID = y.Id, AcademicYearCode = y.Code, AcademicYearDescription = "Academic Year 20" + y.Code.Replace("/", "/20"), Enabled = true,
        })));
        app.MapGet("/api/Account/GetStudents", (HttpContext context) =>
        {
            var call = C(context) with { StudentRefHeader = null };
            string code = state.Years.Single(y => y.Id == call.YearID).Code;
            return context.Response.WriteAsJsonAsync(call.Students.Select(s => new
            {
                StudentUserID = (int)s["StudentID"] * 100 + call.UserID, StudentID = (int)s["StudentID"], UserID = call.UserID, UserName = (string)call.User["UserName"],
                AcademicYearID = call.YearID, AcademicYearCode = code, StudentRef = (string)s["StudentRef"], StudentFullName = (string)s["StudentFullName"], StudentEnabled = true,
            }));
        });
        app.MapGet("/api/Account/CanUseTestEnvironment", (HttpContext context) => context.Response.WriteAsJsonAsync((bool?)C(context).User["CanUseTestEnvironment"] ?? false));

        // ---- NotificationLive
        IEnumerable<JsonObject> Notifications(Call call) =>
            state.Items("Notifications").Where(n => (int)n["ForUserID"] == call.UserID && state.YearID((int?)n["YearOffset"] ?? 0) == call.YearID);
        JsonObject Notification(Call call, JsonNode id) => Notifications(call).FirstOrDefault(n => (int)n["NotificationID"] == (int)id);

        app.MapGet("/api/NotificationLive/GetNotificationList", (HttpContext context) =>
        {
            var call = C(context);
            var list = state.Lock(() => Notifications(call).Select(n =>
            {
                var view = n.DeepClone().AsObject();
                view.Remove("SentHoursAgo");
                view["SentDate"] = DateTime.Now.AddHours(-(double)n["SentHoursAgo"]);
                view["AcademicYearID"] = call.YearID;
                view["CountOfAttachment"] = state.Items("Attachments").Count(a => (int)a["NotificationID"] == (int)n["NotificationID"]);
                view["CreatedByUserFullName"] = (string)state.Items("Staff").FirstOrDefault(s => (int)s["UserID"] == (int?)n["CreatedByUserID"])?["FullName"] ?? (string)org["ThemeNotificationLiveName"];
                return view;
            }).OrderByDescending(v => (DateTime)v["SentDate"]).ToList());
            return context.Response.WriteAsJsonAsync(list);
        });
        app.MapGet("/api/NotificationLive/GetAllNotificationStaffPhoto", (HttpContext context) =>
        {
            var senders = Notifications(C(context)).Select(n => (int?)n["CreatedByUserID"]).ToHashSet();
            return context.Response.WriteAsJsonAsync(state.Items("Staff").Where(s => senders.Contains((int)s["UserID"]))
                .Select(s => new { CreatedByUserID = (int)s["UserID"], CreatedByStaffPhoto = Convert.FromBase64String((string)s["Photo"]) }));
        });
        app.MapGet("/api/NotificationLive/GetNotificationReplyOptionValue", () => Results.Json(state.List("ReplyOptionValues")));
        app.MapGet("/api/NotificationLive/GetAttachmentList", (HttpContext context) =>
        {
            var notification = Notification(C(context), Q(context, "NotificationID"));
            if (notification == null) return Results.NotFound();
            return Results.Json(state.Items("Attachments").Where(a => (int)a["NotificationID"] == (int)notification["NotificationID"]).Select(a => new
            {
                AttachmentID = (int)a["AttachmentID"], TableName = "Notification", ForeignKeyID = (int)a["NotificationID"], AttachmentDescription = (string)a["AttachmentDescription"],
                FileName = (string)a["FileName"],
                DescriptionWithFileName = a["FileName"] == null ? (string)a["AttachmentDescription"] : $"{a["AttachmentDescription"]} ({a["FileName"]})",
            }));
        });
        app.MapGet("/api/NotificationLive/DownloadNotificationAttachment", (HttpContext context) =>
        {
            var call = C(context);
            var attachment = state.Items("Attachments").FirstOrDefault(a => (int)a["AttachmentID"] == Q(context, "AttachmentID") && a["FileName"] != null);
            if (attachment == null || Notification(call, attachment["NotificationID"]) == null) return Results.NotFound();
            return Results.File(System.Text.Encoding.UTF8.GetBytes((string)attachment["Content"]), "application/octet-stream", (string)attachment["FileName"]);
        });
        app.MapPost("/api/NotificationLive/SaveNotificationOpened", async (HttpContext context) =>
        {
            var notification = Notification(C(context), (await Body(context))["NotificationID"]);
            if (notification == null) { context.Response.StatusCode = 404; return; }
            state.Lock(() => notification["HasOpened"] = true);
        });
        app.MapPost("/api/NotificationLive/SaveNotificationReply", async (HttpContext context) =>
        {
            var reply = await Body(context);
            var notification = Notification(C(context), reply["NotificationID"]);
            if (notification == null) { context.Response.StatusCode = 404; return; }
            var option = state.Items("ReplyOptionValues").FirstOrDefault(o => (int)o["NotificationReplyOptionValueID"] == ((int?)reply["NotificationReplyOptionValueID"] ?? -1));
            state.Lock(() =>
            {
                notification["ReplyText"] = (string)reply["ReplyText"];
                notification["NotificationReplyOptionValueID"] = (int?)option?["NotificationReplyOptionValueID"];
                notification["NotificationReplyOptionText"] = (string)option?["NotificationReplyOptionText"];
                notification["ReplyDate"] = DateTime.Now;
                notification["HasReplied"] = true;
            });
        });
        app.MapPost("/api/NotificationLive/UpdateFirebaseToken", async (HttpContext context) =>
        {
            var firebase = await Body(context);
            var user = C(context).User;
            state.Lock(() =>
            {
                var tokens = user["FirebaseTokens"] as JsonArray;
                tokens?.Remove(tokens.FirstOrDefault(t => (string)t == (string)firebase["OldFirebaseToken"]));
                AddToken(user, (string)firebase["NewFirebaseToken"]);
            });
        });

        // ---- PageBuilder
        Both("GetPageMenu", (context, call) =>
        {
            string search = context.Request.Query["SearchText"];
            return Results.Json(state.Items("PageMenus").Where(m => call.User != null || !(bool)m["LoginRequired"])
                .Where(m => string.IsNullOrEmpty(search) || Contains(m["PageMenuName"], search) || Contains(m["SearchTags"], search)));
        });
        Both("GetDashboardSections", (context, call) =>
            Results.Json(Sections(call).Where(s => (int)s["DashboardID"] == Q(context, "DashboardID")).Select(SectionView)));
        Both("GetDashboardSectionLabel", (context, call) =>
        {
            var section = Section(call, Q(context, "DashboardSectionID"));
            return section == null ? Results.NotFound() : Results.Json(Text(section["Content"]));
        });
        Both("GetDashboardSectionGrid", (context, call) =>
        {
            var section = Section(call, Q(context, "DashboardSectionID"));
            if (section == null) return Results.NotFound();
            var refs = call.Students.Select(s => (string)s["StudentRef"]).ToHashSet();
            string filter = context.Request.Query["GridFilterText"];
            var rows = section["GridRows"].AsArray().Select(r => r.AsObject())
                .Where(r => r["StudentRef"] == null || refs.Contains((string)r["StudentRef"]))
                .Where(r => string.IsNullOrEmpty(filter) || Enumerable.Range(1, 10).Any(i => Contains(r["String" + i], filter)));
            return Results.Json(new { GridColumns = section["GridColumns"], DashboardSectionGridView = Array(rows), HasMultipleStudentsInFilter = refs.Count > 1 });
        });
        Both("GetActionTemplate", (context, call) =>
        {
            var type = ActionType(call, Q(context, "ActionTypeID"));
            return type == null ? Results.NotFound() : Results.Json(Template(type["Items"].AsArray()));
        });
        Both("GetTemplateListValue", (context, call) =>
        {
            var type = ActionType(call, Q(context, "ActionTypeID"));
            return type == null ? Results.NotFound() : ListValues(type["Items"].AsArray());
        });
        app.MapGet("/api/PageBuilder/GetActionList", (HttpContext context) =>
        {
            var call = C(context);
            int type = Q(context, "ActionTypeID");
            return context.Response.WriteAsJsonAsync(state.Lock(() => Array(state.Items("Actions").Where(a =>
                (int)a["ActionTypeID"] == type && (int?)a["CreatedByUserID"] == call.UserID && (int)a["AcademicYearID"] == call.YearID))));
        });
        BothAsync("CheckActionRequiredFields", async (context, call) =>
        {
            var action = await Body(context);
            var type = ActionType(call, (int)action["ActionTypeID"]);
            return type == null ? Results.NotFound() : Results.Json(RequiredCheck(type["Items"].AsArray(), action));
        });
        BothAsync("SaveAction", async (context, call) =>
        {
            var action = await Body(context);
            if (ActionType(call, (int)action["ActionTypeID"]) == null) return Results.NotFound();
            action["ActionID"] = state.NewId();
            action["CreatedDate"] = DateTime.Now;
            action["CreatedByUserID"] = call.User == null ? null : call.UserID;
            action["AcademicYearID"] = call.YearID;
            state.Lock(() => state.List("Actions").Add(action));
            return Results.Json((int)action["ActionID"]);
        });
        app.MapGet("/api/PageBuilder/GetDashboardSectionEditableSection", (HttpContext context) =>
        {
            var call = C(context);
            var template = EditableTemplate(Q(context, "TemplateID"));
            if (template == null) return Results.NotFound();
            var students = call.Students;
            var records = state.Lock(() => Array(students.Count == 1
                ? state.Items("EditableRecords").Where(r => (int)r["TemplateID"] == (int)template["TemplateID"] && (int)r["StudentID"] == (int)students[0]["StudentID"])
                : Enumerable.Empty<JsonObject>()));
            return Results.Json(new JsonObject
            {
                ["TemplateID"] = (int)template["TemplateID"],
                ["StudentID"] = students.Count == 1 ? (int)students[0]["StudentID"] : null,
                ["StudentCount"] = students.Count,
                ["UserID"] = call.UserID,
                ["CanEditData"] = (bool)template["CanEditData"],
                ["CanDeleteOrAddData"] = (bool)template["CanDeleteOrAddData"],
                ["vTemplateView"] = new JsonObject { ["TemplateID"] = (int)template["TemplateID"], ["TemplateName"] = (string)template["TemplateName"], ["AllowMultipleRecords"] = (bool)template["AllowMultipleRecords"] },
                ["CacheTemplateView"] = Template(EditableItems(template)),
                ["EditableSections"] = records,
                ["EditableSectionView"] = records.FirstOrDefault()?.DeepClone() ?? new JsonObject { ["ID"] = 0, ["TemplateID"] = (int)template["TemplateID"] },
            });
        });
        app.MapGet("/api/PageBuilder/GetTemplateListValueEditableSection", (HttpContext context) =>
        {
            var template = EditableTemplate(Q(context, "TemplateID"));
            return template == null ? Results.NotFound() : ListValues(EditableItems(template));
        });
        app.MapPost("/api/PageBuilder/SaveEditableSection", async (HttpContext context) =>
        {
            var call = C(context);
            var model = await Body(context);
            var template = EditableTemplate((int)model["TemplateID"]);
            var students = call.Students;
            if (template == null || students.Count != 1 || !(bool)template["CanEditData"]) return Results.NotFound();
            var record = model["EditableSectionView"].AsObject();
            var check = RequiredCheck(EditableItems(template), record);
            var level = (int)check["TemplateRequired"];
            if (level == 3) return Results.Json(new { MessageText = check["Message"]?.ToString(), MessageType = 2, RecordID = (int)record["ID"] });
            int studentId = (int)students[0]["StudentID"], templateId = (int)template["TemplateID"];
            int id = state.Lock(() =>
            {
                // A single-record template keeps one record a student; new records get a new ID.
                var saved = state.Items("EditableRecords").FirstOrDefault(r => (int)r["TemplateID"] == templateId && (int)r["StudentID"] == studentId
                    && ((int)r["ID"] == (int)record["ID"] || !(bool)template["AllowMultipleRecords"]));
                if (saved == null) state.List("EditableRecords").Add(saved = new JsonObject { ["ID"] = state.NewId(), ["TemplateID"] = templateId, ["StudentID"] = studentId });
                foreach (var item in EditableItems(template).Where(i => (bool?)i["CanView"] != false && (bool?)i["CanEdit"] != false))
                    saved[(string)item["SQLColumnName"]] = Text(record[(string)item["SQLColumnName"]]);
                return (int)saved["ID"];
            });
            return Results.Json(level == 2
                ? new { MessageText = check["Message"]?.ToString(), MessageType = 1, RecordID = id }
                : new { MessageText = "Saved", MessageType = 0, RecordID = id });
        });
        app.MapPost("/api/PageBuilder/DeleteEditableSection", async (HttpContext context) =>
        {
            var call = C(context);
            var record = (await Body(context))["EditableSectionView"];
            var students = call.Students.Select(s => (int)s["StudentID"]).ToHashSet();
            bool removed = state.Lock(() => state.List("EditableRecords").Remove(state.Items("EditableRecords")
                .FirstOrDefault(r => (int)r["ID"] == (int)record["ID"] && students.Contains((int)r["StudentID"]))));
            context.Response.StatusCode = removed ? 200 : 404;
        });

        // ---- helpers over the seed
        void Both(string method, Func<HttpContext, Call, IResult> handler) => BothAsync(method, (context, call) => Task.FromResult(handler(context, call)));

        // The signed-in endpoint and its "Anonymous" twin, which answers as if nobody were signed in.
        void BothAsync(string method, Func<HttpContext, Call, Task<IResult>> handler)
        {
            app.MapMethods("/api/PageBuilder/" + method, new[] { method.StartsWith("Get") ? "GET" : "POST" }, async context => await (await handler(context, C(context))).ExecuteAsync(context));
            app.MapMethods("/api/PageBuilder/" + method + "Anonymous", new[] { method.StartsWith("Get") ? "GET" : "POST" }, async context => await (await handler(context, C(context) with { User = null })).ExecuteAsync(context));
        }

        IEnumerable<JsonObject> Sections(Call call) => state.Items("DashboardSections").Where(s => call.User != null || (bool?)s["AllowAnonymous"] == true);
        JsonObject Section(Call call, int id) => Sections(call).FirstOrDefault(s => (int)s["DashboardSectionID"] == id);
        JsonObject ActionType(Call call, int id) => state.Items("ActionTypes").FirstOrDefault(t => (int)t["ActionTypeID"] == id && (call.User != null || (bool?)t["AllowAnonymous"] == true));
        JsonObject EditableTemplate(int id) => state.Items("EditableTemplates").FirstOrDefault(t => (int)t["TemplateID"] == id);

        IResult ListValues(JsonArray items)
        {
            var lists = items.Select(i => (int?)i["ListID"]).Where(l => l != null).ToHashSet();
            return lists.Count == 0 ? Results.NotFound() : Results.Json(Array(state.Items("TemplateListValues").Where(v => lists.Contains((int)v["TemplateListID"]))));
        }

        // The template's 60 inputs: those the seed names, the rest present but not viewable.
        JsonArray EditableItems(JsonObject template) => new(Enumerable.Range(1, 60).Select(n =>
        {
            var item = template["Inputs"].AsArray().FirstOrDefault(i => (int)i["Number"] == n)?.DeepClone().AsObject() ?? new JsonObject { ["CanView"] = false };
            item["ItemCode"] = "EditableSectionInput" + n;
            item["SQLColumnName"] = "Input" + n;
            return (JsonNode)item;
        }).ToArray());
    }

    static void AddToken(JsonObject user, string token)
    {
        if (string.IsNullOrEmpty(token)) return;
        var tokens = user["FirebaseTokens"] as JsonArray ?? (JsonArray)(user["FirebaseTokens"] = new JsonArray());
        if (!tokens.Any(t => (string)t == token)) tokens.Add(token);
    }

    static bool Contains(JsonNode node, string text) => Text(node)?.Contains(text, StringComparison.OrdinalIgnoreCase) == true;

    /// <summary>A section as the app's DashboardSectionView, without the server's own content.</summary>
    static JsonObject SectionView(JsonObject section)
    {
        var view = section.DeepClone().AsObject();
        foreach (var key in new[] { "Content", "GridColumns", "GridRows", "AllowAnonymous" }) view.Remove(key);
        return view;
    }

    /// <summary>Each item as CacheTemplateView: TemplateValueData is the '~'-separated record the app reads by index.</summary>
    static JsonArray Template(JsonArray items) => new(items.Select((node, index) =>
    {
        var i = node.AsObject();
        string Field(string name) => string.IsNullOrEmpty((string)i[name]) ? "&***&" : (string)i[name];
        bool canView = (bool?)i["CanView"] ?? true, canEdit = (bool?)i["CanEdit"] ?? true;
        string[] fields =
        {
            (string)i["ItemCode"], (string)i["Label"] ?? "", Field("Guide"), Field("Default"), canView ? "1" : "0", canEdit ? "1" : "0",
            ((int?)i["ListID"] ?? 0).ToString(), ((int?)i["Height"] ?? 40).ToString(), ((int?)i["Width"] ?? 300).ToString(), canView ? "1" : "0",
            (string)i["ControlType"] ?? "TextArea", canView ? "12" : "1", canEdit ? "12" : "1", (index + 1).ToString(), (string)i["SQLColumnName"] ?? "",
        };
        return (JsonNode)new JsonObject { ["TemplateID"] = 1, ["ItemCode"] = (string)i["ItemCode"], ["TemplateValueData"] = string.Join('~', fields) };
    }).ToArray());

    /// <summary>Strict when a strictly required field is empty, Warning when only a warn-level one is, NotRequired otherwise.</summary>
    static JsonObject RequiredCheck(JsonArray items, JsonObject record)
    {
        var empty = items.Select(i => i?.AsObject()).Where(i => i?["Required"] != null && string.IsNullOrWhiteSpace(Text(record[(string)i["SQLColumnName"]]))).ToList();
        var strict = empty.Where(i => (string)i["Required"] == "Strict").ToList();
        var named = strict.Count > 0 ? strict : empty;
        return new JsonObject
        {
            ["TemplateRequired"] = strict.Count > 0 ? 3 : empty.Count > 0 ? 2 : 1,
            ["Message"] = named.Count == 0 ? null : (strict.Count > 0 ? "Required: " : "Recommended: ") + string.Join(", ", named.Select(i => (string)i["Label"])),
        };
    }
}
