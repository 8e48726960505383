// Stands in for the CaldeDor transfer server: answers the add-in's calls from settings.json and the transfers it keeps.
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using CaldeDorServer;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Net.Http.Headers;

const string Usage = "Usage: CaldeDorServer [--port 8443] [--http-port 80] [--settings settings.json] [--data DIR]";
const string InvalidApiKey = "Invalid API key";

int port = 8443;
int httpPort = 80;
string settingsPath = Path.Combine(AppContext.BaseDirectory, "settings.json");
string dataDir = Path.Combine(Path.GetTempPath(), "CaldeDorServer");
for (int i = 0; i < args.Length; i += 2)
{
    string value = i + 1 < args.Length ? args[i + 1] : null;
    if (value == null || (args[i] != "--port" && args[i] != "--http-port" && args[i] != "--settings" && args[i] != "--data"))
    {
        Console.Error.WriteLine(Usage);
        return 2;
    }
    switch (args[i])
    {
        case "--port": port = int.Parse(value); break;
        case "--http-port": httpPort = int.Parse(value); break;
        case "--settings": settingsPath = Path.GetFullPath(value); break;
        case "--data": dataDir = Path.GetFullPath(value); break;
    }
}

string transfersDir = Path.Combine(dataDir, "transfers");
string invitesPath = Path.Combine(dataDir, "invites.jsonl");
Directory.CreateDirectory(transfersDir);
var jsonOut = new JsonSerializerOptions { PropertyNamingPolicy = null };
var jsonStore = new JsonSerializerOptions { WriteIndented = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
var inviteLock = new object();

// Read once here so a broken settings file stops the start; every request reads it again, so
// changes to the file apply without a restart.
ServerSettings.Load(settingsPath);
var certificate = Certificates.LoadOrCreate(dataDir);

var builder = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
builder.Logging.SetMinimumLevel(LogLevel.Warning);
builder.WebHost.ConfigureKestrel(kestrel =>
{
    kestrel.Limits.MaxRequestBodySize = null;
    kestrel.ListenLocalhost(port, listen =>
    {
        listen.Protocols = HttpProtocols.Http1;
        listen.UseHttps(certificate);
    });
    kestrel.ListenLocalhost(httpPort, listen => listen.Protocols = HttpProtocols.Http1);
});
var app = builder.Build();

app.Use(async (ctx, next) =>
{
    // Plain http serves only the update check.
    if (!ctx.Request.IsHttps && ctx.Request.Path != "/downloads/plugin/latest")
    {
        await WriteText(ctx, "Not found", status: 404);
    }
    else
    {
        await next(ctx);
    }
    Console.WriteLine(ctx.Request.Method + " " + ctx.Request.Path + ctx.Request.QueryString + " -> " + ctx.Response.StatusCode);
});

app.MapPost("/CaldeDor/mailPluginSettings.jsp", MailPluginSettings);
app.MapPost("/CaldeDor/checkFile.jsp", CheckFile);
app.MapPost("/CaldeDor/invite.jsp", RegisterInvite);
app.MapPost("/CaldeDor/api/invite/generateInviteId", GenerateInviteId);
app.MapPost("/CaldeDor/api/settings/getPasswordRules", GetPasswordRules);
app.MapPost("/CaldeDor/api/transfer/validateUpload", ValidateUpload);
app.MapPost("/CaldeDor/api/nta7516/validate-recipients", ValidateRecipients);
app.MapPost("/CaldeDor/api/transfer/upload", ctx => ReceiveTransfer(ctx, false));
app.MapPost("/CaldeDor/api/nta7516/send", ctx => ReceiveTransfer(ctx, true));
app.MapGet("/CaldeDor/download", Download);
app.MapGet("/downloads/plugin/latest", ctx => WriteText(ctx, ServerSettings.Load(settingsPath).LatestPluginVersion + "\n"));

await app.StartAsync();
Console.WriteLine("Listening on https://localhost:" + port + " and http://localhost:" + httpPort + ", data in " + dataDir);
Console.WriteLine("CaldeDorServer ready");
await app.WaitForShutdownAsync();
return 0;

async Task MailPluginSettings(HttpContext ctx)
{
    var settings = ServerSettings.Load(settingsPath);
    var form = await ctx.Request.ReadFormAsync();
    if (!settings.IsValidKey(form["APIKey"]))
    {
        await Reject(ctx, 401, InvalidApiKey);
        return;
    }
    var values = settings.MailSettings();
    if (settings.Translations.TryGetValue(form["lang"].ToString(), out var translated))
    {
        foreach (var pair in translated)
        {
            values[pair.Key] = pair.Value;
        }
    }
    var xml = new XElement("mailSettings", values.Select(pair => new XElement(pair.Key, pair.Value)));
    await WriteText(ctx, xml.ToString(SaveOptions.DisableFormatting), "text/xml");
}

async Task CheckFile(HttpContext ctx)
{
    var settings = ServerSettings.Load(settingsPath);
    var form = await ctx.Request.ReadFormAsync();
    if (!settings.IsValidKey(form["APIKey"]))
    {
        await Reject(ctx, 401, InvalidApiKey);
        return;
    }
    if (form.ContainsKey("fileID"))
    {
        string id = form["fileID"];
        int amount = IsSafeId(id) && Directory.Exists(Path.Combine(transfersDir, id)) ? 1 : 0;
        await WriteText(ctx, new XElement("amount", amount).ToString(), "text/xml");
        return;
    }
    // The add-in URL-encodes the name before the form encoding, so it arrives encoded once more.
    string filename = WebUtility.UrlDecode(form["filename"].ToString());
    if (string.IsNullOrEmpty(filename))
    {
        await Reject(ctx, 400, "Missing filename or fileID");
        return;
    }
    Console.WriteLine("checkFile " + filename + " mime " + form["mime"]);
    await WriteText(ctx, new XElement("valid", settings.IsBlocked(filename) ? "False" : "True").ToString(), "text/xml");
}

async Task RegisterInvite(HttpContext ctx)
{
    var settings = ServerSettings.Load(settingsPath);
    var form = await ctx.Request.ReadFormAsync();
    if (!settings.IsValidKey(form["APIKey"]))
    {
        await Reject(ctx, 401, InvalidApiKey);
        return;
    }
    string id = form["id"];
    if (string.IsNullOrEmpty(id))
    {
        await Reject(ctx, 400, "Missing invite id");
        return;
    }
    string line = JsonSerializer.Serialize(new
    {
        id,
        senderEmail = form["senderEmail"].ToString(),
        receiverEmail = form["receiverEmail"].ToString(),
        receivedAt = DateTimeOffset.Now
    }, jsonOut);
    lock (inviteLock)
    {
        File.AppendAllText(invitesPath, line + "\n");
    }
    await WriteText(ctx, "true");
}

async Task GenerateInviteId(HttpContext ctx)
{
    var settings = ServerSettings.Load(settingsPath);
    var body = await ReadJson(ctx.Request);
    if (body == null || !settings.IsValidKey(Property(body.Value, "apiKey")))
    {
        await RejectApi(ctx, 401, InvalidApiKey);
        return;
    }
    await WriteJson(ctx, new { Success = true, Value = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant(), ErrorMessage = (string)null });
}

async Task GetPasswordRules(HttpContext ctx)
{
    var settings = ServerSettings.Load(settingsPath);
    var body = await ReadJson(ctx.Request);
    if (body == null || !settings.IsValidKey(Property(body.Value, "apiKey")))
    {
        await RejectApi(ctx, 401, InvalidApiKey);
        return;
    }
    await WriteJson(ctx, new { Success = true, Value = settings.PasswordRules, ErrorMessage = (string)null });
}

async Task ValidateUpload(HttpContext ctx)
{
    var settings = ServerSettings.Load(settingsPath);
    var body = await ReadJson(ctx.Request);
    if (body == null || !body.Value.TryGetProperty("fileMetadataList", out var list) || list.ValueKind != JsonValueKind.Array)
    {
        await RejectApi(ctx, 400, "Missing fileMetadataList");
        return;
    }
    // The add-in's file entries are matched loosely: a property whose name holds "name" and one
    // whose name holds "size".
    long total = 0;
    foreach (var file in list.EnumerateArray())
    {
        string name = file.EnumerateObject().Where(p => p.Name.Contains("name", StringComparison.OrdinalIgnoreCase)).Select(p => p.Value.ToString()).FirstOrDefault() ?? "";
        string size = file.EnumerateObject().Where(p => p.Name.Contains("size", StringComparison.OrdinalIgnoreCase)).Select(p => p.Value.ToString()).FirstOrDefault();
        if (settings.IsBlocked(name))
        {
            await WriteJson(ctx, new { Success = false, Value = (string)null, ErrorMessage = name + ": files of this type may not be sent." });
            return;
        }
        total += long.TryParse(size, out long bytes) ? bytes : 0;
    }
    if (total > settings.MaxUploadBytes)
    {
        await WriteJson(ctx, new { Success = false, Value = (string)null, ErrorMessage = "The files are too large: at most " + settings.MaxUploadSizeMb + " MB can be sent." });
        return;
    }
    await WriteJson(ctx, new { Success = true, Value = "", ErrorMessage = (string)null });
}

async Task ValidateRecipients(HttpContext ctx)
{
    var settings = ServerSettings.Load(settingsPath);
    var body = await ReadJson(ctx.Request);
    if (body == null || !settings.IsValidKey(Property(body.Value, "apiKey")))
    {
        await RejectNta(ctx, 401, "INVALID_API_KEY", InvalidApiKey);
        return;
    }
    if (!settings.NtaEnabled)
    {
        await RejectNta(ctx, 200, "NTA7516_DISABLED", "NTA7516_DISABLED");
        return;
    }
    // The add-in reads this answer by splitting on commas and colons, so "value" is the first
    // object; the "success" flag is the last field, before the closing brace.
    var answers = new Dictionary<string, string>();
    if (body.Value.TryGetProperty("recipientDomains", out var domains) && domains.ValueKind == JsonValueKind.Array)
    {
        foreach (var domain in domains.EnumerateArray().Select(d => d.ToString()))
        {
            bool compliant = settings.Nta7516CompliantDomains.Contains(domain, StringComparer.OrdinalIgnoreCase);
            answers.TryAdd(domain, compliant ? "nta7516success" : "nta7516failure");
        }
    }
    await WriteJson(ctx, new { value = answers, errorCode = (string)null, errorMessage = (string)null, error = false, success = true });
}

async Task ReceiveTransfer(HttpContext ctx, bool nta)
{
    var settings = ServerSettings.Load(settingsPath);
    if (nta && !settings.NtaEnabled)
    {
        await RejectApi(ctx, 403, "NTA 7516 is disabled on this server");
        return;
    }
    if (!MediaTypeHeaderValue.TryParse(ctx.Request.ContentType, out var mediaType)
        || !mediaType.MediaType.Equals("multipart/form-data", StringComparison.OrdinalIgnoreCase)
        || HeaderUtilities.RemoveQuotes(mediaType.Boundary).Length == 0)
    {
        await RejectApi(ctx, 400, "Expected multipart/form-data");
        return;
    }

    // Everything is streamed into a folder of its own first and moved into place only when the
    // whole upload was received and accepted.
    string incoming = Path.Combine(transfersDir, ".incoming-" + Guid.NewGuid().ToString("N"));
    string filesDir = Path.Combine(incoming, "files");
    Directory.CreateDirectory(filesDir);
    try
    {
        var metadata = new Dictionary<string, string>();
        long total = 0;
        var reader = new MultipartReader(HeaderUtilities.RemoveQuotes(mediaType.Boundary).Value, ctx.Request.Body);
        MultipartSection section;
        while ((section = await reader.ReadNextSectionAsync(ctx.RequestAborted)) != null)
        {
            if (!ContentDispositionHeaderValue.TryParse(section.ContentDisposition, out var disposition))
            {
                continue;
            }
            if (!disposition.IsFileDisposition())
            {
                using var text = new StreamReader(section.Body, Encoding.UTF8);
                metadata[HeaderUtilities.RemoveQuotes(disposition.Name).Value ?? ""] = await text.ReadToEndAsync(ctx.RequestAborted);
                continue;
            }
            string sent = disposition.FileNameStar.HasValue ? disposition.FileNameStar.Value : HeaderUtilities.RemoveQuotes(disposition.FileName).Value;
            if (settings.IsBlocked(sent))
            {
                await RejectApi(ctx, 400, sent + ": files of this type may not be sent.");
                return;
            }
            string path = Path.Combine(filesDir, UniqueFileName(filesDir, sent));
            using (var file = File.Create(path))
            {
                await section.Body.CopyToAsync(file, ctx.RequestAborted);
            }
            total += new FileInfo(path).Length;
            if (total > settings.MaxUploadBytes)
            {
                await RejectApi(ctx, 413, "The files are too large: at most " + settings.MaxUploadSizeMb + " MB can be sent.");
                return;
            }
        }

        if (!settings.IsValidKey(metadata.GetValueOrDefault("APIKey")))
        {
            await RejectApi(ctx, 401, InvalidApiKey);
            return;
        }
        string transferId = metadata.GetValueOrDefault("transferId") ?? metadata.GetValueOrDefault("ids");
        if (string.IsNullOrEmpty(transferId) && nta)
        {
            transferId = Convert.ToHexString(RandomNumberGenerator.GetBytes(13)).ToLowerInvariant().Substring(0, 25);
        }
        if (!IsSafeId(transferId))
        {
            await RejectApi(ctx, 400, "Missing or invalid transferId");
            return;
        }

        File.WriteAllText(Path.Combine(incoming, "metadata.json"), JsonSerializer.Serialize(metadata, jsonStore));
        if (nta)
        {
            // The real server mails the message itself; here it is recorded as sent.
            var sentRecord = new
            {
                sentAt = DateTimeOffset.Now,
                from = metadata.GetValueOrDefault("from"),
                subject = metadata.GetValueOrDefault("subject"),
                to = Addresses(metadata, "rec"),
                cc = Addresses(metadata, "cc"),
                bcc = Addresses(metadata, "bcc")
            };
            File.WriteAllText(Path.Combine(incoming, "sent.json"), JsonSerializer.Serialize(sentRecord, jsonStore));
        }
        try
        {
            Directory.Move(incoming, Path.Combine(transfersDir, transferId));
        }
        catch (IOException)
        {
            await RejectApi(ctx, 409, "Transfer id already in use");
            return;
        }
        await WriteJson(ctx, new { Success = true, Value = transferId, ErrorMessage = (string)null });
    }
    finally
    {
        if (Directory.Exists(incoming))
        {
            Directory.Delete(incoming, true);
        }
    }
}

async Task Download(HttpContext ctx)
{
    string id = ctx.Request.Query["id"];
    string dir = Path.Combine(transfersDir, id ?? "");
    if (!IsSafeId(id) || !Directory.Exists(dir))
    {
        await WriteText(ctx, "Unknown transfer\n", status: 404);
        return;
    }
    var page = new StringBuilder();
    page.Append("Transfer ").Append(id).Append('\n');
    page.Append("Files:\n");
    foreach (var file in new DirectoryInfo(Path.Combine(dir, "files")).GetFiles().OrderBy(f => f.Name, StringComparer.Ordinal))
    {
        page.Append("  ").Append(file.Name).Append(" (").Append(file.Length).Append(" bytes)\n");
    }
    page.Append("Metadata:\n");
    var metadata = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(Path.Combine(dir, "metadata.json")));
    foreach (var pair in metadata.Where(p => p.Key != "password" && p.Key != "APIKey" && p.Key != "deviceApiKey"))
    {
        string value = pair.Value.Length > 300 ? pair.Value.Substring(0, 300) + "... (" + pair.Value.Length + " characters)" : pair.Value;
        page.Append("  ").Append(pair.Key).Append(": ").Append(value).Append('\n');
    }
    string sentPath = Path.Combine(dir, "sent.json");
    if (File.Exists(sentPath))
    {
        using var sentRecord = JsonDocument.Parse(File.ReadAllText(sentPath));
        page.Append("Sent by the server at ").Append(Property(sentRecord.RootElement, "sentAt"));
        foreach (string field in new[] { "to", "cc", "bcc" })
        {
            page.Append("; ").Append(field).Append(": ").Append(string.Join(", ", sentRecord.RootElement.GetProperty(field).EnumerateArray().Select(a => a.ToString())));
        }
        page.Append('\n');
    }
    await WriteText(ctx, page.ToString());
}

Task Reject(HttpContext ctx, int status, string message)
{
    ctx.Response.StatusCode = status;
    ctx.Features.Get<IHttpResponseFeature>().ReasonPhrase = message;
    return WriteText(ctx, message + "\n", status: status);
}

Task RejectApi(HttpContext ctx, int status, string message)
{
    ctx.Response.StatusCode = status;
    ctx.Features.Get<IHttpResponseFeature>().ReasonPhrase = message;
    return WriteJson(ctx, new { Success = false, Value = (string)null, ErrorMessage = message }, status);
}

Task RejectNta(HttpContext ctx, int status, string code, string message)
{
    ctx.Response.StatusCode = status;
    if (status != 200)
    {
        ctx.Features.Get<IHttpResponseFeature>().ReasonPhrase = message;
    }
    return WriteJson(ctx, new { success = false, value = (string)null, errorCode = code, errorMessage = message, error = true }, status);
}

Task WriteText(HttpContext ctx, string text, string contentType = "text/plain", int status = 200)
{
    ctx.Response.StatusCode = status;
    ctx.Response.ContentType = contentType + "; charset=utf-8";
    return ctx.Response.WriteAsync(text);
}

Task WriteJson(HttpContext ctx, object body, int status = 200)
{
    ctx.Response.StatusCode = status;
    ctx.Response.ContentType = "application/json; charset=utf-8";
    return ctx.Response.WriteAsync(JsonSerializer.Serialize(body, jsonOut));
}

static async Task<JsonElement?> ReadJson(HttpRequest request)
{
    try
    {
        using var document = await JsonDocument.ParseAsync(request.Body);
        return document.RootElement.ValueKind == JsonValueKind.Object ? document.RootElement.Clone() : null;
    }
    catch (JsonException)
    {
        return null;
    }
}

static string Property(JsonElement element, string name)
{
    return element.EnumerateObject().Where(p => p.Name.Equals(name, StringComparison.OrdinalIgnoreCase)).Select(p => p.Value.ToString()).FirstOrDefault();
}

static bool IsSafeId(string id)
{
    return !string.IsNullOrEmpty(id) && Regex.IsMatch(id, "^[A-Za-z0-9_-]{1,64}$");
}

static string UniqueFileName(string dir, string sent)
{
    string name = Path.GetFileName((sent ?? "").Replace('\\', '/'));
    foreach (char c in Path.GetInvalidFileNameChars())
    {
        name = name.Replace(c, '_');
    }
    if (name.Trim('.', ' ').Length == 0)
    {
        name = "file";
    }
    string unique = name;
    for (int n = 2; File.Exists(Path.Combine(dir, unique)); n++)
    {
        unique = Path.GetFileNameWithoutExtension(name) + " (" + n + ")" + Path.GetExtension(name);
    }
    return unique;
}

// Recipients come as rec0, rec1, ... (or cc/bcc), each "address" or "address|mobile".
static List<string> Addresses(Dictionary<string, string> metadata, string prefix)
{
    return metadata
        .Select(p => (Match: Regex.Match(p.Key, "^" + prefix + "([0-9]+)$"), p.Value))
        .Where(p => p.Match.Success)
        .OrderBy(p => int.Parse(p.Match.Groups[1].Value))
        .Select(p => p.Value.Split('|')[0])
        .ToList();
}

/// <summary>
/// What the server answers from: settings.json (comments allowed). The mailSettings values are
/// sent as the elements of the same name; translations replace some of them for a language.
/// </summary>
public class ServerSettings
{
    public string ApiKey { get; set; }
    [JsonPropertyName("mailSettings")]
    public Dictionary<string, JsonElement> MailSettingsJson { get; set; } = new();
    public Dictionary<string, Dictionary<string, string>> Translations { get; set; } = new();
    public PasswordRules PasswordRules { get; set; } = new();
    public List<string> BlockedExtensions { get; set; } = new();
    public long MaxUploadSizeMb { get; set; }
    public List<string> Nta7516CompliantDomains { get; set; } = new();
    public string LatestPluginVersion { get; set; }

    public Dictionary<string, string> MailSettings() =>
        MailSettingsJson.ToDictionary(p => p.Key, p => p.Value.ValueKind == JsonValueKind.String ? p.Value.GetString() : p.Value.GetRawText());

    public bool NtaEnabled => MailSettings().GetValueOrDefault("NTA7516Enabled") == "Yes";

    public long MaxUploadBytes => MaxUploadSizeMb * 1024L * 1024L;

    public bool IsValidKey(string key)
    {
        return !string.IsNullOrEmpty(ApiKey) && ApiKey == key;
    }

    public bool IsBlocked(string filename)
    {
        string extension = Path.GetExtension(filename ?? "").TrimStart('.');
        return extension.Length > 0 && BlockedExtensions.Any(b => b.TrimStart('.').Equals(extension, StringComparison.OrdinalIgnoreCase));
    }

    public static ServerSettings Load(string path)
    {
        var options = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true,
            ReadCommentHandling = JsonCommentHandling.Skip,
            AllowTrailingCommas = true
        };
        return JsonSerializer.Deserialize<ServerSettings>(File.ReadAllText(path), options);
    }
}

public class PasswordRules
{
    public bool Enabled { get; set; }
    public string Title { get; set; }
    public List<PasswordRule> Rules { get; set; } = new();
}

public class PasswordRule
{
    public string Name { get; set; }
    public string DisplayName { get; set; }
    public int Value { get; set; }
    public string Regex { get; set; }
    public string ErrorMessage { get; set; }
}
