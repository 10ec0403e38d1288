// Stand-in for the LMS web server and the login API: the data it keeps in memory (the seed's users,
// trainings, modules and skills; the sessions; the parcels, scenarios, resources and user files that
// the clients create; the uploaded files) and the JSON shapes that the clients' Lms classes read.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace MisaRia.LmsServer
{
    public class LmsStore
    {
        #region Records

        public class User
        {
            public int Id { get; set; }
            public string Firstname { get; set; }
            public string Lastname { get; set; }
            public string Email { get; set; }
            public string Password { get; set; }
            public string Institution { get; set; }
            public string CreatedAt { get; set; }
        }

        public class Skill
        {
            public int Id { get; set; }
            public string Num { get; set; }
            public string Name { get; set; }
        }

        public class Module
        {
            public int Id { get; set; }
            public string Name { get; set; }
            public List<int> SkillIds { get; set; } = new List<int>();
        }

        public class Training
        {
            public int Id { get; set; }
            public string Name { get; set; }
            public int Level { get; set; }
            public List<int> ReferenceModuleIds { get; set; } = new List<int>();
        }

        public class Seed
        {
            public string LatestVersion { get; set; }
            public List<User> Users { get; set; } = new List<User>();
            public List<Skill> Skills { get; set; } = new List<Skill>();
            public List<Module> ReferenceModules { get; set; } = new List<Module>();
            public List<Training> Trainings { get; set; } = new List<Training>();
        }

        public class Attachment
        {
            public int Id;
            public string FileName;
            public string ContentType;
            public byte[] Content;
            public DateTimeOffset CreatedAt;
        }

        public class Parcel
        {
            public int Id;
            public string Name;
            public int Size;
            public string SizeUnit = "hectare";
            public int SettlementAge;
            public int Density;
            public Attachment File;
            public DateTimeOffset CreatedAt;
            public DateTimeOffset UpdatedAt;
        }

        public class Resource
        {
            public int Id;
            public string Name;
            public string Author;
            public string Institution;
            public Attachment File;
            public DateTimeOffset CreatedAt;
            public DateTimeOffset UpdatedAt;
        }

        public class Scenario
        {
            public int Id;
            public string Name;
            public string Description = "";
            public List<Skill> Skills = new List<Skill>();
            public int? ParcelId;
            public Attachment File;
            public DateTimeOffset CreatedAt;
            public DateTimeOffset UpdatedAt;
        }

        public class UserFile
        {
            public int Id;
            public int UserId;
            public string Nature;
            public int ScenarioId;
            public Attachment File;
        }

        #endregion

        #region Data

        /// <summary>
        /// Every member below is read and written under this lock.
        /// </summary>
        public readonly object Lock = new object();

        public string LatestVersion { get; }

        private readonly Seed _seed;
        private readonly Dictionary<int, User> _sessions = new Dictionary<int, User>();
        private readonly Dictionary<int, Attachment> _attachments = new Dictionary<int, Attachment>();
        private readonly SortedDictionary<int, Parcel> _parcels = new SortedDictionary<int, Parcel>();
        private readonly SortedDictionary<int, Resource> _resources = new SortedDictionary<int, Resource>();
        private readonly SortedDictionary<int, Scenario> _scenarii = new SortedDictionary<int, Scenario>();
        private readonly SortedDictionary<int, UserFile> _userFiles = new SortedDictionary<int, UserFile>();
        private int _nextSessionId = Random.Shared.Next(100000, 900000);
        private int _nextAttachmentId = 1;
        private int _nextParcelId = 1;
        private int _nextResourceId = 1;
        private int _nextScenarioId = 1;
        private int _nextUserFileId = 1;

        private LmsStore(Seed seed)
        {
            _seed = seed;
            LatestVersion = seed.LatestVersion ?? "1.0.0";
        }

        public static LmsStore Load(string seedPath)
        {
            var options = new JsonSerializerOptions
            {
                PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower,
                ReadCommentHandling = JsonCommentHandling.Skip,
                AllowTrailingCommas = true,
            };
            Seed seed = JsonSerializer.Deserialize<Seed>(File.ReadAllText(seedPath), options);
            return new LmsStore(seed ?? new Seed());
        }

        #endregion

        #region Users and sessions

        public User FindUser(string email, string password)
        {
            if (string.IsNullOrEmpty(email) || string.IsNullOrEmpty(password))
            {
                return null;
            }

            return _seed.Users.FirstOrDefault(u =>
                string.Equals(u.Email, email.Trim(), StringComparison.OrdinalIgnoreCase) && u.Password == password);
        }

        /// <summary>
        /// One table for the login API's session_id and the LMS bearer token: the token is the id's decimal text.
        /// </summary>
        public int OpenSession(User user)
        {
            lock (Lock)
            {
                int id = _nextSessionId++;
                _sessions[id] = user;
                return id;
            }
        }

        public User FindSession(string token)
        {
            if (!int.TryParse(token, NumberStyles.None, CultureInfo.InvariantCulture, out int id))
            {
                return null;
            }

            lock (Lock)
            {
                return _sessions.TryGetValue(id, out User user) ? user : null;
            }
        }

        #endregion

        #region Records kept in memory

        public Attachment AddAttachment(string fileName, string contentType, byte[] content)
        {
            var attachment = new Attachment
            {
                Id = _nextAttachmentId++,
                FileName = fileName,
                ContentType = contentType,
                Content = content,
                CreatedAt = Now(),
            };
            _attachments[attachment.Id] = attachment;
            return attachment;
        }

        public Attachment FindAttachment(int id)
        {
            return _attachments.TryGetValue(id, out Attachment attachment) ? attachment : null;
        }

        public IEnumerable<Parcel> Parcels => _parcels.Values;

        public Parcel FindParcel(int id) => _parcels.TryGetValue(id, out Parcel parcel) ? parcel : null;

        public Parcel CreateParcel()
        {
            var parcel = new Parcel { Id = _nextParcelId++, CreatedAt = Now() };
            parcel.Name = $"Parcelle {parcel.Id}";
            parcel.UpdatedAt = parcel.CreatedAt;
            _parcels[parcel.Id] = parcel;
            return parcel;
        }

        public IEnumerable<Resource> Resources => _resources.Values;

        public Resource FindResource(int id) => _resources.TryGetValue(id, out Resource resource) ? resource : null;

        public Resource CreateResource(User author)
        {
            var resource = new Resource
            {
                Id = _nextResourceId++,
                Author = $"{author.Firstname} {author.Lastname}",
                Institution = author.Institution ?? "",
                CreatedAt = Now(),
            };
            resource.Name = $"Ressource {resource.Id}";
            resource.UpdatedAt = resource.CreatedAt;
            _resources[resource.Id] = resource;
            return resource;
        }

        public IEnumerable<Scenario> Scenarii => _scenarii.Values;

        public Scenario FindScenario(int id) => _scenarii.TryGetValue(id, out Scenario scenario) ? scenario : null;

        public Scenario CreateScenario()
        {
            var scenario = new Scenario { Id = _nextScenarioId++, CreatedAt = Now() };
            scenario.Name = $"Scénario {scenario.Id}";
            scenario.UpdatedAt = scenario.CreatedAt;
            _scenarii[scenario.Id] = scenario;
            return scenario;
        }

        /// <summary>
        /// Takes the description and the skills from the uploaded scenario file (the editor's ScenarioSerializer
        /// JSON: "Description", "Skills" {id: name}), as the LMS shows them; a file it cannot read changes nothing.
        /// </summary>
        public void ReadScenarioFile(Scenario scenario)
        {
            try
            {
                using JsonDocument document = JsonDocument.Parse(scenario.File.Content);
                JsonElement root = document.RootElement;
                if (root.TryGetProperty("Description", out JsonElement description) && description.ValueKind == JsonValueKind.String)
                {
                    scenario.Description = description.GetString();
                }

                if (root.TryGetProperty("Skills", out JsonElement skills) && skills.ValueKind == JsonValueKind.Object)
                {
                    scenario.Skills = new List<Skill>();
                    foreach (JsonProperty skill in skills.EnumerateObject())
                    {
                        if (int.TryParse(skill.Name, NumberStyles.Integer, CultureInfo.InvariantCulture, out int id))
                        {
                            string name = skill.Value.ValueKind == JsonValueKind.String ? skill.Value.GetString() : "";
                            scenario.Skills.Add(FindSkill(id) ?? new Skill { Id = id, Num = "", Name = name });
                        }
                    }
                }
            }
            catch (JsonException)
            {
            }
        }

        public IEnumerable<UserFile> UserFilesOf(User user) => _userFiles.Values.Where(f => f.UserId == user.Id);

        public UserFile AddUserFile(User user, string nature, int scenarioId, Attachment file)
        {
            var userFile = new UserFile { Id = _nextUserFileId++, UserId = user.Id, Nature = nature, ScenarioId = scenarioId, File = file };
            _userFiles[userFile.Id] = userFile;
            return userFile;
        }

        #endregion

        #region Seeded catalogue

        public Skill FindSkill(int id) => _seed.Skills.FirstOrDefault(s => s.Id == id);

        public Module FindModule(int id) => _seed.ReferenceModules.FirstOrDefault(m => m.Id == id);

        public Training FindTraining(int id) => _seed.Trainings.FirstOrDefault(t => t.Id == id);

        public IEnumerable<Skill> Skills => _seed.Skills;

        public IEnumerable<Module> Modules => _seed.ReferenceModules;

        public IEnumerable<Training> Trainings => _seed.Trainings;

        #endregion

        #region JSON shapes (property names of the clients' [JsonProperty] attributes)

        public static object SkillJson(Skill skill)
        {
            return new { id = skill.Id, num = skill.Num, name = skill.Name };
        }

        public object ModuleJson(Module module)
        {
            return new
            {
                id = module.Id,
                name = module.Name,
                skills = module.SkillIds.Select(FindSkill).Where(s => s != null).Select(SkillJson),
            };
        }

        public object TrainingJson(Training training)
        {
            return new
            {
                id = training.Id,
                name = training.Name,
                level = training.Level,
                reference_modules = training.ReferenceModuleIds.Select(FindModule).Where(m => m != null).Select(ModuleJson),
            };
        }

        public static object UserJson(User user)
        {
            return new
            {
                id = user.Id,
                firstname = user.Firstname,
                lastname = user.Lastname,
                email = user.Email,
                created_at = user.CreatedAt,
            };
        }

        public static object ParcelJson(Parcel parcel, string baseUrl)
        {
            return new
            {
                id = parcel.Id,
                name = parcel.Name,
                size = parcel.Size,
                size_unit = parcel.SizeUnit,
                settlement_age = parcel.SettlementAge,
                density = parcel.Density,
                file = parcel.File == null ? null : new
                {
                    name = "file",
                    file_name = parcel.File.FileName,
                    content_type = parcel.File.ContentType,
                    attachment = AttachmentUrl(parcel.File, baseUrl),
                    created_at = Date(parcel.File.CreatedAt),
                },
                created_at = Date(parcel.CreatedAt),
                updated_at = Date(parcel.UpdatedAt),
            };
        }

        public static object ResourceJson(Resource resource, string baseUrl)
        {
            return new
            {
                id = resource.Id,
                name = resource.Name,
                attachment = resource.File == null ? null : AttachmentUrl(resource.File, baseUrl),
                author = resource.Author,
                institution = resource.Institution,
                created_at = Date(resource.CreatedAt),
                updated_at = Date(resource.UpdatedAt),
            };
        }

        public object ScenarioJson(Scenario scenario, string baseUrl)
        {
            Parcel parcel = scenario.ParcelId.HasValue ? FindParcel(scenario.ParcelId.Value) : null;
            var files = new List<object>();
            if (scenario.File != null)
            {
                files.Add(FileJson(scenario.File, scenario.File.Id, "scenario", scenario.Id, baseUrl));
            }

            return new
            {
                id = scenario.Id,
                name = scenario.Name,
                description = scenario.Description,
                skills = scenario.Skills.Select(SkillJson),
                parcel = scenario.ParcelId.HasValue ? new { id = scenario.ParcelId.Value, name = parcel?.Name } : null,
                created_at = Date(scenario.CreatedAt),
                updated_at = Date(scenario.UpdatedAt),
                scenario_files = files,
            };
        }

        public static object UserFileJson(UserFile userFile, string baseUrl)
        {
            return FileJson(userFile.File, userFile.Id, userFile.Nature, userFile.ScenarioId, baseUrl);
        }

        private static object FileJson(Attachment file, int id, string fileType, int scenarioId, string baseUrl)
        {
            return new
            {
                id,
                attachment = AttachmentUrl(file, baseUrl),
                file_name = file.FileName,
                file_type = fileType,
                created_at = Date(file.CreatedAt),
                scenario = new { id = scenarioId },
            };
        }

        /// <summary>
        /// Absolute URL on this server. Its last segment is the file name as uploaded, since the clients take
        /// Path.GetFileName(url) as local file name: only '%', '#' and '?' are escaped; their HTTP clients escape
        /// the rest (spaces, accents) when they send the request.
        /// </summary>
        public static string AttachmentUrl(Attachment attachment, string baseUrl)
        {
            string segment = attachment.FileName.Replace("%", "%25").Replace("#", "%23").Replace("?", "%3F");
            return $"{baseUrl}/attachments/{attachment.Id}/{segment}";
        }

        /// <summary>
        /// ISO 8601 with the local offset, which Newtonsoft reads into a local DateTime.
        /// </summary>
        private static string Date(DateTimeOffset date)
        {
            return date.ToString("yyyy-MM-dd'T'HH:mm:ss.fffzzz", CultureInfo.InvariantCulture);
        }

        private static DateTimeOffset Now()
        {
            return DateTimeOffset.Now;
        }

        #endregion
    }
}
