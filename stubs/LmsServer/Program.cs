// Stand-in for the LMS web server and the login API: the LMS REST API (/api/v1/...) as the clients'
// requesters call it, the files uploaded to it (/attachments/...), the browser sign-in page that the
// client's Authenticator opens (/sign_in) and the login PHP API (/api/v2-login.php).
// Run: dotnet run --project stubs/LmsServer -- --urls http://127.0.0.1:5080 [--seed <path of a seed file>]
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Routing;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace MisaRia.LmsServer
{
    public static class LmsServerProgram
    {
        private const string DefaultUrl = "http://127.0.0.1:5080";
        private const string WrongCredentials = "Identifiants incorrects.";

        public static void Main(string[] args)
        {
            Create(args).Run();
        }

        /// <summary>
        /// Builds the server with all its routes and its data read from seed.json (beside the binaries, or
        /// the file given by --seed). Start it with Run() or StartAsync(); app.Urls then holds the bound address.
        /// </summary>
        public static WebApplication Create(string[] args)
        {
            WebApplicationBuilder builder = WebApplication.CreateBuilder(new WebApplicationOptions
            {
                Args = args,
                ApplicationName = typeof(LmsServerProgram).Assembly.GetName().Name,
                ContentRootPath = AppContext.BaseDirectory,
            });

            if (string.IsNullOrEmpty(builder.Configuration["urls"]))
            {
                builder.WebHost.UseUrls(DefaultUrl);
            }

            builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
            builder.WebHost.ConfigureKestrel(options => options.Limits.MaxRequestBodySize = null);
            builder.Services.Configure<FormOptions>(options =>
            {
                options.MultipartBodyLengthLimit = long.MaxValue;
                options.ValueLengthLimit = int.MaxValue;
            });
            builder.Services.ConfigureHttpJsonOptions(options =>
            {
                options.SerializerOptions.PropertyNamingPolicy = null;
                options.SerializerOptions.Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping;

                // A missing record is left out rather than null: Newtonsoft cannot put null into the clients'
                // struct fields (a parcel without file has no "file" key).
                options.SerializerOptions.DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull;
            });

            string seedPath = builder.Configuration["seed"] ?? Path.Combine(AppContext.BaseDirectory, "seed.json");
            LmsStore store = LmsStore.Load(seedPath);

            WebApplication app = builder.Build();
            app.Use((context, next) => RequireToken(context, next, store));
            MapLmsApi(app.MapGroup("/api/v1"), store);
            MapAttachments(app, store);
            MapSignIn(app, store);
            MapLoginApi(app, store);
            return app;
        }

        #region Bearer token

        /// <summary>
        /// Every /api/v1 request and every attachment download needs "Authorization: Bearer <token>" with a token
        /// that this server issued (sign-in page or login API).
        /// </summary>
        private static async Task RequireToken(HttpContext context, Func<Task> next, LmsStore store)
        {
            PathString path = context.Request.Path;
            if (path.StartsWithSegments("/api/v1") || path.StartsWithSegments("/attachments"))
            {
                string header = context.Request.Headers.Authorization.ToString();
                string token = header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? header.Substring(7).Trim() : null;
                LmsStore.User user = store.FindSession(token);
                if (user == null)
                {
                    context.Response.StatusCode = StatusCodes.Status401Unauthorized;
                    context.Response.Headers.WWWAuthenticate = "Bearer";
                    await context.Response.WriteAsJsonAsync(new { error = "Jeton d'accès absent ou invalide." });
                    return;
                }

                context.Items["user"] = user;
            }

            await next();
        }

        private static LmsStore.User CurrentUser(HttpContext context)
        {
            return (LmsStore.User)context.Items["user"];
        }

        private static string BaseUrl(HttpRequest request)
        {
            return $"{request.Scheme}://{request.Host}{request.PathBase}";
        }

        #endregion

        #region LMS REST API

        private static void MapLmsApi(RouteGroupBuilder api, LmsStore store)
        {
            string[] update = { "PATCH", "PUT" };

            // Trainings (Course), reference modules (Module) and skills (Skill): the seed's catalogue.
            api.MapGet("/trainings", () => Results.Ok(new { trainings = store.Trainings.Select(store.TrainingJson) }));
            api.MapGet("/trainings/{id:int}", (int id) => Found(store.FindTraining(id), t => new { training = store.TrainingJson(t) }));
            api.MapGet("/reference_modules", () => Results.Ok(new { reference_modules = store.Modules.Select(store.ModuleJson) }));
            api.MapGet("/reference_modules/{id:int}", (int id) => Found(store.FindModule(id), m => new { reference_module = store.ModuleJson(m) }));
            api.MapGet("/skills", () => Results.Ok(new { skills = store.Skills.Select(LmsStore.SkillJson) }));
            api.MapGet("/skills/{id:int}", (int id) => Found(store.FindSkill(id), s => new { skill = LmsStore.SkillJson(s) }));

            // The signed-in user (UserInformation).
            api.MapGet("/me.json", (HttpContext context) => Results.Ok(new { user = LmsStore.UserJson(CurrentUser(context)) }));
            api.MapGet("/me", (HttpContext context) => Results.Ok(new { user = LmsStore.UserJson(CurrentUser(context)) }));

            // Parcels.
            api.MapGet("/parcels", (HttpRequest request) =>
            {
                lock (store.Lock)
                {
                    return Results.Ok(new { parcels = store.Parcels.Select(p => LmsStore.ParcelJson(p, BaseUrl(request))).ToList() });
                }
            });
            api.MapGet("/parcels/{id:int}", (HttpRequest request, int id) =>
            {
                lock (store.Lock)
                {
                    return Found(store.FindParcel(id), p => new { parcel = LmsStore.ParcelJson(p, BaseUrl(request)) });
                }
            });
            api.MapPost("/parcels/create_id", (HttpRequest request) =>
            {
                lock (store.Lock)
                {
                    return Results.Ok(new { parcel = LmsStore.ParcelJson(store.CreateParcel(), BaseUrl(request)) });
                }
            });
            api.MapMethods("/parcels/{id:int}", update, async (HttpRequest request, int id) =>
            {
                IFormCollection form = await ReadForm(request);
                if (form == null)
                {
                    return FormExpected();
                }

                Upload file = await ReadUpload(form, "parcel[file]", $"{id}.zip");
                lock (store.Lock)
                {
                    LmsStore.Parcel parcel = store.FindParcel(id);
                    if (parcel == null)
                    {
                        return NotFound();
                    }

                    int size = parcel.Size;
                    int settlementAge = parcel.SettlementAge;
                    int density = parcel.Density;
                    string error = ReadInt(form, "parcel[size]", ref size)
                        ?? ReadInt(form, "parcel[settlement_age]", ref settlementAge)
                        ?? ReadInt(form, "parcel[density]", ref density);
                    if (error != null)
                    {
                        return Unprocessable(error);
                    }

                    parcel.Size = size;
                    parcel.SettlementAge = settlementAge;
                    parcel.Density = density;
                    parcel.Name = Field(form, "parcel[name]") ?? parcel.Name;
                    parcel.SizeUnit = Field(form, "parcel[size_unit]") ?? parcel.SizeUnit;
                    if (file != null)
                    {
                        parcel.File = store.AddAttachment(file.FileName, file.ContentType, file.Content);
                    }

                    parcel.UpdatedAt = DateTimeOffset.Now;
                    return Results.Ok(new { parcel = LmsStore.ParcelJson(parcel, BaseUrl(request)) });
                }
            });

            // Resources (pedagogic files).
            api.MapGet("/resources", (HttpRequest request) =>
            {
                lock (store.Lock)
                {
                    return Results.Ok(new { resources = store.Resources.Select(r => LmsStore.ResourceJson(r, BaseUrl(request))).ToList() });
                }
            });
            api.MapGet("/resources/{id:int}", (HttpRequest request, int id) =>
            {
                lock (store.Lock)
                {
                    return Found(store.FindResource(id), r => new { resource = LmsStore.ResourceJson(r, BaseUrl(request)) });
                }
            });
            api.MapPost("/resources/create_id", (HttpContext context) =>
            {
                lock (store.Lock)
                {
                    LmsStore.Resource resource = store.CreateResource(CurrentUser(context));
                    return Results.Ok(new { resource = LmsStore.ResourceJson(resource, BaseUrl(context.Request)) });
                }
            });
            api.MapMethods("/resources/{id:int}", update, async (HttpRequest request, int id) =>
            {
                IFormCollection form = await ReadForm(request);
                if (form == null)
                {
                    return FormExpected();
                }

                Upload file = await ReadUpload(form, "resource[file]", null);
                lock (store.Lock)
                {
                    LmsStore.Resource resource = store.FindResource(id);
                    if (resource == null)
                    {
                        return NotFound();
                    }

                    resource.Name = Field(form, "resource[name]") ?? resource.Name;
                    if (file != null)
                    {
                        resource.File = store.AddAttachment(file.FileName, file.ContentType, file.Content);
                    }

                    resource.UpdatedAt = DateTimeOffset.Now;
                    return Results.Ok(new { resource = LmsStore.ResourceJson(resource, BaseUrl(request)) });
                }
            });

            // Scenarios ("scenarii"): the LMS record, with the scenario JSON file in scenario_files.
            api.MapGet("/scenarii", (HttpRequest request) =>
            {
                lock (store.Lock)
                {
                    return Results.Ok(new { scenarii = store.Scenarii.Select(s => store.ScenarioJson(s, BaseUrl(request))).ToList() });
                }
            });
            api.MapGet("/scenarii/{id:int}", (HttpRequest request, int id) =>
            {
                lock (store.Lock)
                {
                    return Found(store.FindScenario(id), s => new { scenario = store.ScenarioJson(s, BaseUrl(request)) });
                }
            });
            api.MapPost("/scenarii/create_id", (HttpRequest request) =>
            {
                lock (store.Lock)
                {
                    return Results.Ok(new { scenario = store.ScenarioJson(store.CreateScenario(), BaseUrl(request)) });
                }
            });
            api.MapMethods("/scenarii/{id:int}", update, async (HttpRequest request, int id) =>
            {
                IFormCollection form = await ReadForm(request);
                if (form == null)
                {
                    return FormExpected();
                }

                Upload file = await ReadUpload(form, "scenario[file]", $"{id}.json");
                lock (store.Lock)
                {
                    LmsStore.Scenario scenario = store.FindScenario(id);
                    if (scenario == null)
                    {
                        return NotFound();
                    }

                    int parcelId = scenario.ParcelId ?? 0;
                    bool hasParcel = Field(form, "scenario[parcel_attributes][id]") != null;
                    string error = ReadInt(form, "scenario[parcel_attributes][id]", ref parcelId);
                    if (error != null)
                    {
                        return Unprocessable(error);
                    }

                    scenario.Name = Field(form, "scenario[name]") ?? scenario.Name;
                    scenario.ParcelId = hasParcel ? parcelId : scenario.ParcelId;
                    if (file != null)
                    {
                        scenario.File = store.AddAttachment(file.FileName, file.ContentType, file.Content);
                        store.ReadScenarioFile(scenario);
                    }

                    scenario.UpdatedAt = DateTimeOffset.Now;
                    return Results.Ok(new { scenario = store.ScenarioJson(scenario, BaseUrl(request)) });
                }
            });

            // The user's files (online saves).
            api.MapPost("/users/user_files/upload", async (HttpContext context) =>
            {
                IFormCollection form = await ReadForm(context.Request);
                if (form == null)
                {
                    return FormExpected();
                }

                Upload file = await ReadUpload(form, "file", "save.zip");
                int scenarioId = 0;
                string error = file == null ? "file : fichier attendu." : ReadInt(form, "scenario_id", ref scenarioId);
                if (error == null && Field(form, "scenario_id") == null)
                {
                    error = "scenario_id : entier attendu.";
                }

                if (error != null)
                {
                    return Unprocessable(error);
                }

                lock (store.Lock)
                {
                    LmsStore.Attachment attachment = store.AddAttachment(file.FileName, file.ContentType, file.Content);
                    LmsStore.UserFile userFile = store.AddUserFile(CurrentUser(context), Field(form, "nature") ?? "manual", scenarioId, attachment);
                    return Results.Ok(new { user_file = LmsStore.UserFileJson(userFile, BaseUrl(context.Request)) });
                }
            });
            api.MapGet("/users/user_files", (HttpContext context) =>
            {
                lock (store.Lock)
                {
                    return Results.Ok(new
                    {
                        user_files = store.UserFilesOf(CurrentUser(context)).Select(f => LmsStore.UserFileJson(f, BaseUrl(context.Request))).ToList(),
                    });
                }
            });
            api.MapGet("/users/secured_attachments/{id:int}", (HttpContext context, int id) =>
            {
                lock (store.Lock)
                {
                    LmsStore.UserFile userFile = store.UserFilesOf(CurrentUser(context)).FirstOrDefault(f => f.Id == id);
                    return Found(userFile, f => new { user_file = LmsStore.UserFileJson(f, BaseUrl(context.Request)) });
                }
            });

            api.Map("/{**rest}", () => NotFound());
        }

        #endregion

        #region Attachments

        private static void MapAttachments(WebApplication app, LmsStore store)
        {
            app.MapGet("/attachments/{id:int}/{fileName}", (int id, string fileName) =>
            {
                LmsStore.Attachment attachment;
                lock (store.Lock)
                {
                    attachment = store.FindAttachment(id);
                }

                if (attachment == null || attachment.FileName != fileName)
                {
                    return NotFound();
                }

                string contentType = attachment.ContentType;
                if (contentType.StartsWith("application/json", StringComparison.OrdinalIgnoreCase) && !contentType.Contains("charset"))
                {
                    contentType += "; charset=utf-8";
                }

                return Results.Bytes(attachment.Content, contentType);
            });
        }

        #endregion

        #region Sign-in page (browser sign-in of the client's Authenticator)

        private static void MapSignIn(WebApplication app, LmsStore store)
        {
            app.MapGet("/", () => Results.Redirect("/sign_in"));
            app.MapGet("/sign_in", (string redirect_uri) =>
            {
                if (!IsLoopbackUri(redirect_uri))
                {
                    return Results.Content(SignInPage(null, null, "Adresse de retour (redirect_uri) invalide."), "text/html; charset=utf-8", null, 400);
                }

                return Results.Content(SignInPage(redirect_uri, null, null), "text/html; charset=utf-8");
            });
            app.MapPost("/sign_in", async (HttpRequest request) =>
            {
                IFormCollection form = await ReadForm(request);
                string redirectUri = form == null ? null : Field(form, "redirect_uri");
                if (!IsLoopbackUri(redirectUri))
                {
                    return Results.Content(SignInPage(null, null, "Adresse de retour (redirect_uri) invalide."), "text/html; charset=utf-8", null, 400);
                }

                LmsStore.User user = form == null ? null : store.FindUser(Field(form, "email"), Field(form, "password"));
                if (user == null)
                {
                    return Results.Content(SignInPage(redirectUri, Field(form, "email"), WrongCredentials), "text/html; charset=utf-8");
                }

                string token = store.OpenSession(user).ToString(CultureInfo.InvariantCulture);
                if (string.IsNullOrEmpty(redirectUri))
                {
                    return Results.Content(Page($"<p>Connecté·e : {Html(user.Firstname)} {Html(user.Lastname)}. Jeton : {token}</p>"), "text/html; charset=utf-8");
                }

                string separator = redirectUri.Contains('?') ? "&" : "?";
                return Results.Redirect($"{redirectUri}{separator}token={token}");
            });
        }

        /// <summary>
        /// The page only sends its token back to this machine (the client listens on a loopback port);
        /// no redirect_uri at all shows the token on the page.
        /// </summary>
        private static bool IsLoopbackUri(string uri)
        {
            if (string.IsNullOrEmpty(uri))
            {
                return true;
            }

            return Uri.TryCreate(uri, UriKind.Absolute, out Uri parsed)
                && (parsed.Scheme == Uri.UriSchemeHttp || parsed.Scheme == Uri.UriSchemeHttps)
                && parsed.IsLoopback;
        }

        private static string SignInPage(string redirectUri, string email, string error)
        {
            var body = new StringBuilder();
            body.Append("<h1>MisaRia</h1><p>Connexion à la plateforme de formation</p>");
            if (error != null)
            {
                body.Append($"<p class=\"error\">{Html(error)}</p>");
            }

            body.Append("<form method=\"post\" action=\"/sign_in\">");
            body.Append($"<label>Adresse e-mail<br><input type=\"email\" name=\"email\" value=\"{Html(email ?? "")}\" required autofocus></label>");
            body.Append("<label>Mot de passe<br><input type=\"password\" name=\"password\" required></label>");
            body.Append($"<input type=\"hidden\" name=\"redirect_uri\" value=\"{Html(redirectUri ?? "")}\">");
            body.Append("<button type=\"submit\">Se connecter</button></form>");
            return Page(body.ToString());
        }

        private static string Page(string body)
        {
            return "<!DOCTYPE html><html lang=\"fr\"><head><meta charset=\"utf-8\"><title>MisaRia - Connexion</title>"
                + "<style>body{font-family:sans-serif;max-width:24em;margin:3em auto;color:#233}"
                + "label{display:block;margin:.8em 0}input{width:100%;padding:.4em}button{padding:.5em 1.5em}"
                + ".error{color:#b00}</style></head><body>" + body + "</body></html>";
        }

        private static string Html(string text)
        {
            return WebUtility.HtmlEncode(text);
        }

        #endregion

        #region Login API

        /// <summary>
        /// The login PHP API that AuthService posts to: form email, password, app_version. Always 200; the
        /// status field tells success from error. The session_id is also a bearer token of the LMS API.
        /// </summary>
        private static void MapLoginApi(WebApplication app, LmsStore store)
        {
            app.MapPost("/api/v2-login.php", async (HttpRequest request) =>
            {
                IFormCollection form = await ReadForm(request);
                LmsStore.User user = form == null ? null : store.FindUser(Field(form, "email"), Field(form, "password"));
                if (user == null)
                {
                    return Results.Ok(new { status = "error", message = WrongCredentials });
                }

                return Results.Ok(new
                {
                    status = "success",
                    message = $"Bienvenue {user.Firstname} {user.Lastname}.",
                    user_id = user.Id,
                    firstname = user.Firstname,
                    lastname = user.Lastname,
                    session_id = store.OpenSession(user),
                    app_version = Field(form, "app_version") ?? "",
                    latest_version = store.LatestVersion,
                });
            });
        }

        #endregion

        #region Helpers

        private class Upload
        {
            public string FileName;
            public string ContentType;
            public byte[] Content;
        }

        private static readonly FileExtensionContentTypeProvider ContentTypes = new FileExtensionContentTypeProvider();

        /// <summary>
        /// The part's own content type, else the one its file name's extension implies.
        /// </summary>
        private static string ContentTypeOf(string fileName, string partContentType)
        {
            if (!string.IsNullOrEmpty(partContentType) && partContentType != "application/octet-stream")
            {
                return partContentType;
            }

            return ContentTypes.TryGetContentType(fileName, out string contentType) ? contentType : "application/octet-stream";
        }

        private static async Task<IFormCollection> ReadForm(HttpRequest request)
        {
            if (!request.HasFormContentType)
            {
                return null;
            }

            try
            {
                return await request.ReadFormAsync();
            }
            catch (InvalidDataException)
            {
                return null;
            }
            catch (IOException)
            {
                return null;
            }
        }

        private static string Field(IFormCollection form, string name)
        {
            return form.TryGetValue(name, out var values) ? values.ToString() : null;
        }

        /// <summary>
        /// A file part of that name, or a plain text part of that name (then named defaultFileName); null if none.
        /// </summary>
        private static async Task<Upload> ReadUpload(IFormCollection form, string name, string defaultFileName)
        {
            IFormFile file = form.Files.GetFile(name);
            if (file != null)
            {
                using var memory = new MemoryStream();
                await file.CopyToAsync(memory);
                string fileName = Path.GetFileName((file.FileName ?? "").Replace('\\', '/'));
                if (string.IsNullOrEmpty(fileName) && defaultFileName == null && memory.Length == 0)
                {
                    return null;
                }

                fileName = string.IsNullOrEmpty(fileName) || fileName == "." || fileName == ".." ? defaultFileName ?? "fichier" : fileName;
                return new Upload { FileName = fileName, ContentType = ContentTypeOf(fileName, file.ContentType), Content = memory.ToArray() };
            }

            string text = Field(form, name);
            if (text == null || (defaultFileName == null && text.Length == 0))
            {
                return null;
            }

            string textFileName = defaultFileName ?? "fichier.txt";
            return new Upload { FileName = textFileName, ContentType = ContentTypeOf(textFileName, null), Content = Encoding.UTF8.GetBytes(text) };
        }

        /// <summary>
        /// Reads an integer field when it is sent; returns the error text when it is not an integer.
        /// </summary>
        private static string ReadInt(IFormCollection form, string name, ref int value)
        {
            string text = Field(form, name);
            if (text == null)
            {
                return null;
            }

            if (!int.TryParse(text.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int parsed))
            {
                return $"{name} : entier attendu.";
            }

            value = parsed;
            return null;
        }

        private static IResult Found<T>(T record, Func<T, object> json) where T : class
        {
            return record == null ? NotFound() : Results.Ok(json(record));
        }

        private static IResult NotFound()
        {
            return Results.NotFound(new { error = "Introuvable." });
        }

        private static IResult FormExpected()
        {
            return Results.BadRequest(new { error = "Formulaire (multipart/form-data) attendu." });
        }

        private static IResult Unprocessable(string error)
        {
            return Results.UnprocessableEntity(new { error });
        }

        #endregion
    }
}
