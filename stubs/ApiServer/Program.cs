// Stand-in for the remote API server that MCServer (MailChatControl) calls: it cannot be had here.
// It answers each /edm2/... path MCServer names, as shared/standin-api.md designs it, and serves stored
// uploads at GET /files/{key}. All state is in memory; every answer is computed from the request and
// from what earlier requests stored. Start: dotnet run --project stubs/ApiServer -- --urls http://127.0.0.1:8765
using System.Text.Json;
using System.Text.Json.Serialization;

var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
var app = builder.Build();
var json = new JsonSerializerOptions { PropertyNamingPolicy = null, IncludeFields = true };
var state = new State();
var handlers = new Dictionary<string, Func<Req, object>>();
// Paths that need no signed-in caller (user_emails only when it asks for one mail).
var open = new HashSet<string> { "user_verify_eis", "async_user_verify_eis", "async_result", "user_office_beian", "mail_has", "app_log", "app_system_time", "app_config" };

app.MapMethods("/edm2/{name}", ["GET", "POST"], async (HttpContext ctx, string name) =>
{
    if (!handlers.TryGetValue(name, out var handler)) return Results.NotFound();
    var r = new Req { Http = ctx.Request };
    foreach (var q in ctx.Request.Query) r.P[q.Key] = q.Value.ToString();
    if (ctx.Request.HasFormContentType)
    {
        var form = await ctx.Request.ReadFormAsync();
        foreach (var f in form) r.P[f.Key] = f.Value.ToString();
        r.File = form.Files["file"];
        if (r.File != null)
        {
            using var ms = new MemoryStream();
            await r.File.CopyToAsync(ms);
            r.FileBytes = ms.ToArray();
        }
    }
    object reply;
    lock (state)
    {
        r.Caller = state.Users.Values.FirstOrDefault(u => r.P.ContainsKey("token") && u.Token == r["token"]);
        bool needsCaller = !open.Contains(name) && !(name == "user_emails" && r.P.ContainsKey("mail"));
        reply = needsCaller && r.Caller == null ? Fail("token", "unknown token") : handler(r);
    }
    return Results.Text(JsonSerializer.Serialize(reply, json), "application/json");
});

app.MapGet("/files/{key}", (string key) =>
{
    lock (state)
    {
        return state.Files.TryGetValue(key, out var f) ? Results.File(f.Data, "application/octet-stream", f.Name) : Results.NotFound();
    }
});

// ---- Envelope ----
static Dictionary<string, object?> Ok(object? result = null, string message = "") =>
    new() { ["code"] = 0, ["error"] = "", ["message"] = message, ["result"] = result };
static Dictionary<string, object?> Fail(string error, string? message = null, object? result = null)
{
    var d = new Dictionary<string, object?> { ["code"] = 1, ["error"] = error, ["message"] = message ?? "invalid " + error };
    if (result != null) d["result"] = result;
    return d;
}
static Dictionary<string, object?> Word(string code) => new() { ["code"] = code, ["error"] = "", ["message"] = "" };
static long Now() => DateTimeOffset.UtcNow.ToUnixTimeSeconds();
static string Domain(string mail) => mail[(mail.IndexOf('@') + 1)..].ToLowerInvariant();
string Link(Req r, string key) => $"{r.Http.Scheme}://{r.Http.Host}/files/{key}";
string Store(string name, byte[] data)
{
    var key = Guid.NewGuid().ToString("N");
    state.Files[key] = (name, data);
    return key;
}

// ---- Accounts and sign-in ----
object Verify(string mail, string password, bool oa)
{
    if (!mail.Contains('@')) return Fail("mail");
    if (password == "") return Fail("password");
    if (!state.Users.TryGetValue(mail, out var user))
    {
        user = new User { Mail = mail, Password = password, Token = Guid.NewGuid().ToString("N"), Created = Now() };
        user.Own = new Account { mail = mail, pwd = password };
        user.Accounts.Add(user.Own);
        state.Users[mail] = user;
    }
    else if (user.Password != password) return Fail("password", "wrong password");
    if (oa) user.Oa = true;
    return Ok(new { mail });
}
handlers["user_verify_eis"] = r => Verify(r["mail"], r["password"], r["oa"] == "1");
handlers["async_user_verify_eis"] = r =>
{
    var job = new Job { Id = state.Jobs.Count + 1, Mail = r["mail"], Password = r["password"], Oa = r["oa"] == "1" };
    state.Jobs[job.Id] = job;
    return Ok(new { id = job.Id });
};
handlers["async_result"] = r =>
{
    if (!state.Jobs.TryGetValue(r.Int("id"), out var job)) return Fail("id");
    if (job.Polls++ == 0) return Fail("request", "not done yet");
    job.Done = true;
    return Verify(job.Mail, job.Password, job.Oa);
};
handlers["chat_check_async"] = r => state.Jobs.TryGetValue(r.Int("id"), out var job) ? Ok(new { id = job.Id, done = job.Done }) : Fail("id");
handlers["user_emails"] = r =>
{
    if (r.P.ContainsKey("mail"))
        return state.Users.TryGetValue(r["mail"], out var u) ? Ok(u.Own with { user_info = new { token = u.Token } }) : Fail("mail");
    if (!r.P.ContainsKey("type")) return Ok(r.Caller!.Accounts);
    var emails = r.P.ContainsKey("gid")
        ? (state.Groups.TryGetValue(r["gid"], out var g) ? g.members.Select(m => state.Users.TryGetValue(m, out var mu) ? mu.Own : new Account { mail = m }).ToList() : null)
        : r.Caller!.Accounts;
    return emails == null ? Fail("gid") : Ok(new { type = r["type"], emails });
};
handlers["user_add_email"] = r =>
{
    if (r["password"] == "") return Fail("password");
    if (r.Account(r["mail"]) != null) return Fail("exists", "account already added", false);
    r.Caller!.Accounts.Add(new Account { mail = r["mail"], pwd = r["password"] });
    return Ok(true);
};
handlers["user_del_email"] = r => r.Caller!.Accounts.Remove(r.Account(r["mail"])!) ? Ok(true) : Fail("mail", null, false);
handlers["user_get_mail_status"] = r => Ok(r.Account(r["mail"]) != null);
handlers["mail_validate"] = r =>
{
    var a = r.Account(r["mail"]);
    if (a == null) return Fail("mail");
    if (!int.TryParse(r["smtp_port"], out var port) || port <= 0) return Fail("smtp_port");
    if (r["mail_pswd"] != "") a.pwd = r["mail_pswd"];
    a.smtpServer = r["smtp_server"];
    a.smtpPort = port;
    a.smtpUID = r["smtp_uid"];
    a.isautocheckmail = r["isautocheckmail"] == "1";
    return Ok();
};
handlers["mail_setting"] = r => r.Account(r["mail"]) is { } a ? Ok(a) : Fail("mail");
foreach (var path in new[] { "user_email_permissions", "user_resend_auth", "user_okr_login" })
    handlers[path] = r => r.Account(r["mail"]) != null ? Ok() : Fail("mail");
handlers["user_auth"] = r =>
{
    r.Caller!.Devices.Add(r["pc_sn"]);
    return Ok();
};
handlers["user_new_device"] = r => r.Caller!.Devices.Contains(r["pc_sn"]) ? Ok() : Fail("new_device", "device not known");
handlers["user_pc_login"] = r => Ok(null, JsonSerializer.Serialize(r.Caller!.Devices));
handlers["user_set_avatar"] = r => r.File == null ? Fail("file") : Ok(Link(r, Store(r.File.FileName, r.FileBytes)));
handlers["user_office_beian"] = r => Ok(r.List("domains").Distinct().ToDictionary(d => d, d => state.Users.Keys.Any(m => Domain(m) == d.ToLowerInvariant())));

// ---- Contacts ----
object Contacts(IEnumerable<string> mails) => Ok(new { time = Now(), contacts = mails.Select(m => new { mail = m }) });
Func<Req, object> eis = r => Contacts(state.Users.Values
    .Where(u => Domain(u.Mail) == Domain(r.Caller!.Mail) && (r["time"] == "" || u.Created > r.Long("time")))
    .Select(u => u.Mail));
handlers["user_eis"] = eis;
handlers["user_async_eis"] = eis;
handlers["user_async_personal_contact"] = r => Contacts(state.Groups.Values
    .Where(g => g.members.Contains(r.Caller!.Mail)).SelectMany(g => g.members).Distinct().Where(m => m != r.Caller!.Mail));

// ---- Groups ----
void Post(Group g, string from, string content)
{
    var list = state.Messages.TryGetValue(g.gid, out var l) ? l : state.Messages[g.gid] = [];
    list.Add(new Message { id = (++state.LastMessageId).ToString(), chat = g.gid, from = from, message_type = 1, content = content, time = Now() });
    foreach (var m in g.members.Where(m => m != from))
        if (state.Users.TryGetValue(m, out var u)) u.Unread[g.gid] = u.Unread.GetValueOrDefault(g.gid) + 1;
}
void AddMembers(Group g, IEnumerable<string> mails, string by)
{
    foreach (var m in mails.Where(m => !g.members.Contains(m)))
    {
        g.members.Add(m);
        if (m != by) g.InvitedBy[m] = by;
    }
}
// Runs a group handler with the group named by gid, or fails with error gid.
Func<Req, object> WithGroup(Func<Req, Group, object> handler) =>
    r => state.Groups.TryGetValue(r["gid"], out var g) ? handler(r, g) : Fail("gid");

handlers["chat_create_group"] = r =>
{
    var me = r.Caller!.Mail;
    if (r["gid"] == "0")
    {
        if (r["name"] == "") return Fail("name");
        var created = new Group { gid = (++state.LastGroupId).ToString(), name = r["name"], owner = me };
        state.Groups[created.gid] = created;
        AddMembers(created, r.List("memebers").Prepend(me), me);
        Post(created, me, created.name);
        return Ok(created);
    }
    return WithGroup((req, g) =>
    {
        AddMembers(g, req.List("memebers"), me);
        if (req["is_name"] == "1" && req["name"] != "")
        {
            g.name = req["name"];
            Post(g, me, g.name);
        }
        return Ok(g);
    })(r);
};
handlers["chat_groups"] = r => Ok(new { groups = state.Groups.Values.Where(g => g.members.Contains(r["mail"])) });
handlers["chat_group"] = WithGroup((r, g) => Ok(g));
handlers["chat_add_member"] = WithGroup((r, g) =>
{
    AddMembers(g, r.List("memebers"), r.Caller!.Mail);
    return Ok(g);
});
handlers["chat_remove_member"] = WithGroup((r, g) =>
{
    g.members.RemoveAll(r.List("memebers").Contains);
    return Ok(g);
});
handlers["chat_rename_group"] = WithGroup((r, g) =>
{
    g.name = r["name"];
    Post(g, r.Caller!.Mail, g.name);
    return Ok(g);
});
handlers["chat_notice_group"] = WithGroup((r, g) =>
{
    g.notice = r["content"];
    Post(g, r.Caller!.Mail, g.notice);
    return Ok(g);
});
handlers["chat_join_group"] = WithGroup((r, g) =>
{
    AddMembers(g, [r.Caller!.Mail], r.Caller!.Mail);
    return Ok(g);
});
handlers["chat_leave_group"] = WithGroup((r, g) =>
{
    if (g.owner == r.Caller!.Mail) return Fail("owner", "the owner cannot leave");
    g.members.Remove(r.Caller!.Mail);
    return Ok();
});
handlers["chat_delete_group"] = WithGroup((r, g) =>
{
    if (g.owner != r.Caller!.Mail) return Fail("owner", "only the owner may delete the group");
    state.Groups.Remove(g.gid);
    return Ok();
});
handlers["chat_invitations"] = r => Ok(state.Groups.Values
    .Where(g => g.members.Contains(r.Caller!.Mail) && g.InvitedBy.ContainsKey(r.Caller!.Mail))
    .Select(g => new { g.gid, g.name, from = g.InvitedBy[r.Caller!.Mail] }));
handlers["chat_transfer_group"] = WithGroup((r, g) =>
{
    if (g.owner != r.Caller!.Mail) return Fail("owner", "only the owner may transfer the group");
    if (!g.members.Contains(r["transfer_to"])) return Fail("member", "not a member");
    g.owner = r["transfer_to"];
    return Ok(g);
});
handlers["chat_group_admin"] = WithGroup((r, g) =>
{
    if (!g.members.Contains(r["mail"])) return Fail("member", "not a member");
    g.admins.Remove(r["mail"]);
    if (r["be_remove"] != "1") g.admins.Add(r["mail"]);
    return Ok(g.admins);
});
handlers["chat_group_update_admin"] = WithGroup((r, g) =>
{
    g.admins = r.List("admins");
    return Ok(g.admins);
});
var common = new HashSet<string> { "token", "agent", "version", "oauth", "locale", "gid" };
handlers["chat_group_setting"] = WithGroup((r, g) =>
{
    foreach (var p in r.P.Where(p => !common.Contains(p.Key))) g.settings[p.Key] = p.Value;
    return Ok(g.settings);
});
handlers["chat_banned_group"] = WithGroup((r, g) =>
{
    if (r["opt"] == "1") g.banned_all = r["val"] == "1";
    if (r["opt"] == "2")
    {
        g.banned = g.banned.Union(r.List("banned")).ToList();
        g.banned.RemoveAll(r.List("unbanned").Contains);
    }
    return Ok(g);
});
handlers["chat_banned_info"] = WithGroup((r, g) => Ok(g.banned));

// ---- Chats and messages ----
// A chat id is a group's gid, or for a private chat the other side's mail.
string? ChatKey(Req r, string id) =>
    id.Contains('@') ? string.Join("|", new[] { r.Caller!.Mail, id }.Order()) : state.Groups.ContainsKey(id) ? id : null;
List<Message> Visible(Req r, string key) =>
    state.Messages.GetValueOrDefault(key, []).Where(m => !m.DeletedFor.Contains(r.Caller!.Mail)).ToList();
Message? FindMessage(Req r, string chatId, string messageId) =>
    ChatKey(r, chatId) is { } key ? Visible(r, key).FirstOrDefault(m => m.id == messageId) : null;

handlers["chat_chats"] = r =>
{
    var me = r.Caller!;
    var ids = state.Groups.Values.Where(g => g.members.Contains(me.Mail)).Select(g => g.gid).Concat(me.Privates).Where(id => !me.Hidden.Contains(id));
    var chats = ids.Select(id => new { type = id.Contains('@') ? 1 : 2, id, top = me.Top.Contains(id), unread = me.Unread.GetValueOrDefault(id), last = Visible(r, ChatKey(r, id)!).LastOrDefault() })
        .Where(c => r.Long("time") == 0 || (c.last != null && c.last.time > r.Long("time")));
    return Ok(new { time = Now(), chats });
};
handlers["user_im"] = r =>
{
    r.Caller!.Privates.Add(r["mail"]);
    r.Caller!.Hidden.Remove(r["mail"]);
    return Ok(r.Caller!.Unread.GetValueOrDefault(r["mail"]));
};
handlers["chat_set_top"] = r =>
{
    r.Caller!.Top.Remove(r["id"]);
    if (r["top"] == "1") r.Caller!.Top.Add(r["id"]);
    return Ok(r.Caller!.Top);
};
handlers["user_topics"] = r => Ok(r.Caller!.Top);
handlers["chat_reset"] = r =>
{
    if (r["id"] == "") r.Caller!.Unread.Clear();
    else r.Caller!.Unread.Remove(r["id"]);
    return Ok();
};
handlers["chat_delete"] = r =>
{
    r.Caller!.Hidden.Add(r["id"]);
    return Ok();
};
IEnumerable<Message> Matching(Req r, string key) =>
    Visible(r, key).Where(m => r["message_type"] == "" || m.message_type.ToString() == r["message_type"]);
handlers["chat_log"] = r =>
{
    if (ChatKey(r, r["id"]) is not { } key) return Fail("id");
    var found = Matching(r, key).Where(m => m.time >= r.Long("time_min") && m.content.Contains(r["keyword"]));
    found = r["sort"] == "desc" ? found.OrderByDescending(m => m.time).ThenByDescending(m => long.Parse(m.id)) : found.OrderBy(m => m.time).ThenBy(m => long.Parse(m.id));
    return Ok(new { messages = found.Take(r["count"] == "" ? int.MaxValue : r.Int("count")) });
};
handlers["chat_log_stats"] = r => ChatKey(r, r["id"]) is { } key
    ? Ok(Matching(r, key).GroupBy(m => m.message_type).Select(x => new { message_type = x.Key, count = x.Count() }))
    : Fail("id");
handlers["chat_get_single_message"] = r => FindMessage(r, r["pid"], r["id"]) is { } m ? Ok(m) : Fail("id");
handlers["chat_recall"] = r =>
{
    if (FindMessage(r, r["id"], r["pid"]) is not { } m) return Fail("id");
    if (r["type_delete"] == "1") m.DeletedFor.Add(r.Caller!.Mail);
    else if (m.from != r.Caller!.Mail) return Fail("sender", "only the sender may recall it");
    else m.recalled = true;
    return Ok();
};
handlers["chat_delete_message"] = WithGroup((r, g) =>
{
    if (g.owner != r.Caller!.Mail && !g.admins.Contains(r.Caller!.Mail)) return Fail("admin", "only the owner or an admin may delete it");
    return state.Messages.GetValueOrDefault(g.gid, []).RemoveAll(m => m.id == r["pid"]) > 0 ? Ok() : Fail("id");
});
handlers["chat_create_history"] = r =>
{
    if (ChatKey(r, r["pid"]) is not { } key) return Fail("pid");
    var ids = r.List("message_list");
    var history = new History { id = (state.Histories.Count + 1).ToString(), pid = r["pid"], summary = r["summary"], messages = Visible(r, key).Where(m => ids.Contains(m.id)).Select(m => m with { }).ToList() };
    state.Histories[history.id] = history;
    return Ok(new { history.id });
};
handlers["chat_get_history"] = r => state.Histories.TryGetValue(r["id"], out var h) ? Ok(h) : Fail("id");

// ---- Files ----
Func<Req, object> upload = r => r.File == null ? Fail("file") : Ok(new
{
    remote_path = Store(r.File.FileName, r.FileBytes),
    file_name = r.File.FileName,
    file_extension_name = Path.GetExtension(r.File.FileName),
    size = r.FileBytes.Length
});
handlers["chat_upload"] = upload;
handlers["chat_upload_image"] = upload;
handlers["chat_upload_avatar"] = upload;
handlers["chat_file_download_url"] = r => state.Files.ContainsKey(r["remote_path"]) ? Ok(new { url = Link(r, r["remote_path"]) }) : Fail("remote_path");

// ---- Net disk ----
// Runs a net-disk handler with the disk of the caller's account named by mail, or fails with error not_user.
Func<Req, object> WithDisk(Func<Req, Dictionary<string, DiskEntry>, string, object> handler) => r =>
{
    if (r.Account(r["mail"]) == null) return Fail("not_user", "not the caller's account");
    var disk = state.Disks.TryGetValue(r["mail"], out var d) ? d : state.Disks[r["mail"]] = [];
    return handler(r, disk, r["path"].Trim('/'));
};
static string Parent(string path) => path.Contains('/') ? path[..path.LastIndexOf('/')] : "";
static bool Below(string path, string top) => top == "" || path.StartsWith(top + "/");

handlers["chat_netdisk_is_user"] = WithDisk((r, disk, path) => Ok());
handlers["chat_netdisk_auto_login"] = WithDisk((r, disk, path) => Ok(null, $"{r.Http.Scheme}://{r.Http.Host}/netdisk/{Uri.EscapeDataString(r["mail"])}?token={r["token"]}"));
handlers["chat_netdisk_create_path"] = WithDisk((r, disk, path) =>
{
    if (path.Split('/').Length > 8) return Fail("depth", "at most 8 levels");
    if (path == "" || (Parent(path) != "" && !(disk.TryGetValue(Parent(path), out var p) && p.is_dir))) return Fail("path");
    if (disk.ContainsKey(path)) return Fail("exists", "already there");
    disk[path] = new DiskEntry { name = path[(path.LastIndexOf('/') + 1)..], path = path, is_dir = true };
    return Ok();
});
handlers["chat_netdisk_all"] = WithDisk((r, disk, path) =>
    Ok(disk.Values.Where(e => Below(e.path, path) && (r["dirs_only"] != "1" || e.is_dir)).OrderBy(e => e.path)));
handlers["chat_netdisk_rename"] = WithDisk((r, disk, path) =>
{
    if (!disk.TryGetValue(path, out var entry)) return Fail("path");
    var renamed = (Parent(path) == "" ? "" : Parent(path) + "/") + r["new_name"];
    foreach (var e in disk.Values.Where(e => e == entry || Below(e.path, path)).ToList())
    {
        disk.Remove(e.path);
        e.path = renamed + e.path[path.Length..];
        disk[e.path] = e;
    }
    entry.name = r["new_name"];
    return Ok();
});
handlers["chat_netdisk_delete"] = WithDisk((r, disk, path) =>
{
    if (!disk.ContainsKey(path)) return Fail("path");
    foreach (var e in disk.Keys.Where(k => k == path || Below(k, path)).ToList()) disk.Remove(e);
    return Ok();
});
handlers["chat_netdisk_file_info"] = WithDisk((r, disk, path) => disk.TryGetValue(path, out var e) ? Ok(e) : Fail("path"));
handlers["chat_netdisk_upload_info"] = WithDisk((r, disk, path) =>
{
    bool exist = disk.Values.Any(e => !e.is_dir && e.md5num == r["md5num"]);
    disk[path] = new DiskEntry { name = path[(path.LastIndexOf('/') + 1)..], path = path, md5num = r["md5num"] };
    return Ok(new { path, md5num = r["md5num"], exist });
});
handlers["chat_netdisk_get_upload_chunks"] = WithDisk((r, disk, path) =>
{
    if (r.Int("chunks") < 1) return Fail("chunks", "at least one chunk");
    if (disk.TryGetValue(path, out var e)) e.size = r.Long("filesize");
    return Ok(null, r.Int("chunks").ToString());
});

// ---- Notices ----
handlers["chat_send_notice"] = r =>
{
    var me = r.Caller!.Mail;
    var to = r["is_test"] == "1" ? [me]
        : r["type"] == "2" ? state.Users.Keys.Where(m => Domain(m) == r["receiver"].ToLowerInvariant()).ToList()
        : r["receiver"].Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Distinct().ToList();
    foreach (var m in to)
        state.Notices.Add(new Notice { id = (state.Notices.Count + 1).ToString(), to = m, from = me, subject = r["subject"], content = r["content"], time = Now() });
    return Ok(null, to.Count.ToString());
};
IEnumerable<Notice> MyNotices(Req r) => state.Notices.Where(n => n.to == r.Caller!.Mail);
handlers["chat_get_notices"] = r =>
    Ok(null, JsonSerializer.Serialize(MyNotices(r).Reverse().Skip(r.Int("skip")).Take(r["count"] == "" ? int.MaxValue : r.Int("count")), json));
handlers["chat_get_unread_notices_count"] = r => Ok(new { count = MyNotices(r).Count(n => !n.read) });
handlers["chat_read_notice"] = r =>
{
    if (MyNotices(r).FirstOrDefault(n => n.id == r["id"]) is not { } notice) return Fail("id");
    notice.read = true;
    return Ok();
};

// ---- OA, enterprise mail, application ----
handlers["oa_user_check"] = r => Word(r.Caller!.Oa ? "OA_OK" : "OA_NONE");
handlers["oa_has_binding"] = r => Ok(new { mail = r.Caller!.Mail, oa = r.Caller!.Oa });
handlers["oa_check_parameter"] = r => r.Caller!.Oa ? Ok() : Fail("oa", "not an OA user");
handlers["mail_has"] = r => Word(state.Users.Keys.Any(m => Domain(m) == r["domain"].ToLowerInvariant()) ? "EM_OK" : "EM_NONE");
handlers["app_log"] = r =>
{
    if (r["code"] == "") return Fail("code");
    state.Logs.Add($"{Now()} {r["code"]} {r["user_id"]} {r["message"]}");
    return Ok();
};
handlers["app_report"] = r =>
{
    if (r["mail"] == "") return Word("MAIL");
    state.Logs.Add($"{Now()} report {r["mail"]} {r["status"]} {r["record_version"]} {r["message"]}");
    return Word("OK");
};
var latest = app.Configuration["LatestVersion"] ?? "";
handlers["app_update"] = r => Ok(new { version = latest, update = r["version"] != latest });
handlers["app_system_time"] = r => Ok(Now());
handlers["app_config"] = r => Ok(app.Configuration.GetSection("AppConfig").GetChildren().ToDictionary(c => c.Key, c => c.Value));

app.Run();

class Req
{
    public HttpRequest Http = null!;
    public Dictionary<string, string> P = [];
    public IFormFile? File;
    public byte[] FileBytes = [];
    public User? Caller;
    public string this[string key] => P.GetValueOrDefault(key) ?? "";
    public long Long(string key) => long.TryParse(this[key], out var v) ? v : 0;
    public int Int(string key) => (int)Long(key);
    public List<string> List(string key) => this[key] == "" ? [] : JsonSerializer.Deserialize<List<string>>(this[key]) ?? [];
    public Account? Account(string mail) => Caller!.Accounts.FirstOrDefault(a => string.Equals(a.mail, mail, StringComparison.OrdinalIgnoreCase));
}

class State
{
    public Dictionary<string, User> Users = new(StringComparer.OrdinalIgnoreCase);
    public Dictionary<int, Job> Jobs = [];
    public Dictionary<string, Group> Groups = [];
    public long LastGroupId;
    public Dictionary<string, List<Message>> Messages = [];
    public long LastMessageId;
    public Dictionary<string, History> Histories = [];
    public Dictionary<string, (string Name, byte[] Data)> Files = [];
    public Dictionary<string, Dictionary<string, DiskEntry>> Disks = new(StringComparer.OrdinalIgnoreCase);
    public List<Notice> Notices = [];
    public List<string> Logs = [];
}

class User
{
    public string Mail = "", Password = "", Token = "";
    public bool Oa;
    public long Created;
    public Account Own = new();
    public List<Account> Accounts = [];
    public HashSet<string> Devices = [], Privates = [], Hidden = [];
    public List<string> Top = [];
    public Dictionary<string, int> Unread = [];
}

class Job
{
    public int Id, Polls;
    public string Mail = "", Password = "";
    public bool Oa, Done;
}

// An account, with the member names of the client's MCMail.
record Account
{
    public string mail = "";
    [JsonIgnore] public string pwd = "";
    public bool isautocheckmail;
    public string smtpServer = "";
    public int smtpPort;
    public string smtpUID = "";
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] public object? user_info;
}

class Group
{
    public string gid = "", name = "", owner = "", notice = "";
    public List<string> members = [], admins = [], banned = [];
    public Dictionary<string, string> settings = [];
    public bool banned_all;
    [JsonIgnore] public Dictionary<string, string> InvitedBy = [];
}

record Message
{
    public string id = "", chat = "", from = "", content = "";
    public int message_type;
    public long time;
    public bool recalled;
    [JsonIgnore] public HashSet<string> DeletedFor = [];
}

class History
{
    public string id = "", pid = "", summary = "";
    public List<Message> messages = [];
}

class DiskEntry
{
    public string name = "", path = "", md5num = "";
    public bool is_dir;
    public long size;
}

class Notice
{
    public string id = "", to = "", from = "", subject = "", content = "";
    public long time;
    public bool read;
}
