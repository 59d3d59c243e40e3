// Stands in for the app's backend: this file is its module library. The modules are the folders under
// the modules folder, each with a module.json (this server's own record of the module) beside the
// module's files; library.json there names the groups and sessions.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml;
using Newtonsoft.Json.Linq;

namespace Cyvator.qdex.Stubs.QdexServer
{
    /// <summary>
    /// What module.json says about a module, and what is read from its folder.
    /// </summary>
    internal class QModuleFolder
    {
        public const string RecordFileName = "module.json";

        public Guid Id { get; set; }

        public string Folder { get; set; }

        public JObject Record { get; set; }

        public bool IsPublic { get; set; }

        public List<string> Groups { get; set; }

        /// <summary>
        /// The newest write time of the folder's files, so a changed copy gives a newer date.
        /// </summary>
        public DateTime DateModified { get; set; }

        /// <summary>
        /// The file that document.xml names in its coverImage element, or null.
        /// </summary>
        public string CoverFile { get; set; }
    }

    internal class QLibraryStore
    {
        private const string LibraryFileName = "library.json";

        private readonly string modulesDirectory;

        public QLibraryStore(string modulesDirectory)
        {
            this.modulesDirectory = modulesDirectory;
        }

        /// <summary>
        /// GET api/v2/content/list: the modules, groups and sessions the caller may see. Modules
        /// whose access_level isn't Public, and all sessions, are for signed-in callers only.
        /// </summary>
        public QReply ContentList(QCaller caller, string baseUrl)
        {
            var modules = ReadModules().Where(m => m.IsPublic || caller != null).ToList();
            var library = ReadLibrary();

            var groups = new JArray();
            var groupIds = new Dictionary<string, Guid>(StringComparer.OrdinalIgnoreCase);
            foreach (JObject group in (JArray)library["groups"] ?? new JArray())
            {
                var name = (string)group["name"];
                groupIds[name] = Guid.Parse((string)group["id"]);
                var members = modules.Where(m => m.Groups.Contains(name, StringComparer.OrdinalIgnoreCase)).ToList();
                if (members.Count == 0)
                {
                    continue;
                }
                groups.Add(new JObject
                {
                    ["id"] = group["id"],
                    ["name"] = name,
                    ["description"] = group["description"],
                    ["created_by_id"] = null,
                    ["created_on"] = group["created_on"],
                    ["modified_on"] = members.Max(m => m.DateModified),
                    ["access_code"] = group["access_code"],
                    ["group_type"] = group["group_type"] ?? "General",
                    ["is_demo_group"] = false,
                    ["module_ids"] = new JArray(members.Select(m => (object)m.Id).ToArray()),
                });
            }

            var sessions = new JArray();
            if (caller != null)
            {
                foreach (JObject session in (JArray)library["sessions"] ?? new JArray())
                {
                    var groupNames = ((JArray)session["groups"] ?? new JArray()).Select(g => (string)g).ToList();
                    var members = modules.Where(m => m.Groups.Intersect(groupNames, StringComparer.OrdinalIgnoreCase).Any());
                    sessions.Add(new JObject
                    {
                        ["id"] = session["id"],
                        ["name"] = session["name"],
                        ["description"] = session["description"],
                        ["date_start"] = session["date_start"],
                        ["date_end"] = session["date_end"],
                        ["group_ids"] = new JArray(groupNames.Where(groupIds.ContainsKey).Select(g => (object)groupIds[g]).ToArray()),
                        ["module_ids"] = new JArray(members.Select(m => (object)m.Id).ToArray()),
                    });
                }
            }

            return QReply.Json(200, new JObject
            {
                ["data"] = new JObject
                {
                    ["modules"] = new JArray(modules.Select(m => ToDocumentRecord(m, baseUrl)).ToArray()),
                    ["groups"] = groups,
                    ["sessions"] = sessions,
                },
            });
        }

        /// <summary>
        /// GET api/v2/documents: the records of the modules the caller may see.
        /// </summary>
        public QReply AllDocuments(QCaller caller, string baseUrl)
        {
            var modules = ReadModules().Where(m => m.IsPublic || caller != null);
            return QReply.Json(200, new JObject { ["data"] = new JArray(modules.Select(m => ToDocumentRecord(m, baseUrl)).ToArray()) });
        }

        /// <summary>
        /// GET api/v2/documents/{id}: one module's record.
        /// </summary>
        public QReply Document(QCaller caller, Guid id, string baseUrl)
        {
            QModuleFolder module;
            var refusal = Find(caller, id, out module);
            return refusal ?? QReply.Json(200, new JObject { ["data"] = ToDocumentRecord(module, baseUrl) });
        }

        /// <summary>
        /// GET api/v2/documents/download/{id}: the module folder as a zip, without this server's
        /// module.json.
        /// </summary>
        public QReply Download(QCaller caller, Guid id)
        {
            QModuleFolder module;
            var refusal = Find(caller, id, out module);
            if (refusal != null)
            {
                return refusal;
            }
            using (var buffer = new MemoryStream())
            {
                using (var zip = new ZipArchive(buffer, ZipArchiveMode.Create, true))
                {
                    foreach (var file in Directory.GetFiles(module.Folder, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
                    {
                        var entryName = Path.GetRelativePath(module.Folder, file).Replace(Path.DirectorySeparatorChar, '/');
                        if (entryName != QModuleFolder.RecordFileName)
                        {
                            zip.CreateEntryFromFile(file, entryName);
                        }
                    }
                }
                var reply = QReply.Bytes(200, "application/zip", buffer.ToArray());
                reply.Headers["Content-Disposition"] = "attachment; filename=" + module.Id.ToString().ToUpperInvariant() + ".zip";
                return reply;
            }
        }

        /// <summary>
        /// GET api/v2/documents/{id}/cover: the cover image that the module's document names.
        /// </summary>
        public QReply Cover(QCaller caller, Guid id)
        {
            QModuleFolder module;
            var refusal = Find(caller, id, out module);
            if (refusal != null)
            {
                return refusal;
            }
            if (module.CoverFile == null || !File.Exists(module.CoverFile))
            {
                return QReply.Json(404, new JObject { ["Message"] = "The module " + id + " has no cover image." });
            }
            var extension = Path.GetExtension(module.CoverFile).ToLowerInvariant();
            var contentType = extension == ".png" ? "image/png" : extension == ".jpg" || extension == ".jpeg" ? "image/jpeg" : "application/octet-stream";
            return QReply.Bytes(200, contentType, File.ReadAllBytes(module.CoverFile));
        }

        private QReply Find(QCaller caller, Guid id, out QModuleFolder module)
        {
            module = ReadModules().FirstOrDefault(m => m.Id == id);
            if (module == null)
            {
                return QReply.Json(404, new JObject { ["Message"] = "No module has the id " + id + "." });
            }
            if (!module.IsPublic && caller == null)
            {
                return QReply.Unauthorized();
            }
            return null;
        }

        private static JObject ToDocumentRecord(QModuleFolder module, string baseUrl)
        {
            var record = module.Record;
            return new JObject
            {
                ["id"] = module.Id,
                ["title"] = record["title"],
                ["abstract"] = record["abstract"],
                ["author"] = record["author"],
                ["institution"] = record["institution"],
                ["access_level"] = module.IsPublic ? 0 : 1,
                ["cover_image_url"] = module.CoverFile != null ? baseUrl + "api/v2/documents/" + module.Id + "/cover" : null,
                ["bundle_url"] = baseUrl + "api/v2/documents/download/" + module.Id,
                ["publication_date"] = record["publication_date"],
                ["modified_date"] = module.DateModified,
                ["is_demo_embedded"] = false,
                ["is_demo_undownloadable"] = (bool?)record["is_demo_undownloadable"] ?? false,
            };
        }

        /// <summary>
        /// Reads the modules folder afresh, so a module changed on disk is served as it is now.
        /// </summary>
        private List<QModuleFolder> ReadModules()
        {
            var modules = new List<QModuleFolder>();
            if (!Directory.Exists(modulesDirectory))
            {
                return modules;
            }
            foreach (var folder in Directory.GetDirectories(modulesDirectory).OrderBy(f => f, StringComparer.Ordinal))
            {
                var recordFile = Path.Combine(folder, QModuleFolder.RecordFileName);
                if (!File.Exists(recordFile))
                {
                    continue;
                }
                var record = JObject.Parse(File.ReadAllText(recordFile));
                var files = Directory.GetFiles(folder, "*", SearchOption.AllDirectories);
                modules.Add(new QModuleFolder
                {
                    Id = Guid.Parse((string)record["id"]),
                    Folder = folder,
                    Record = record,
                    IsPublic = string.Equals((string)record["access_level"] ?? "Public", "Public", StringComparison.OrdinalIgnoreCase),
                    Groups = ((JArray)record["groups"] ?? new JArray()).Select(g => (string)g).ToList(),
                    DateModified = files.Max(f => File.GetLastWriteTimeUtc(f)),
                    CoverFile = FindCoverFile(folder),
                });
            }
            return modules;
        }

        private JObject ReadLibrary()
        {
            var file = Path.Combine(modulesDirectory, LibraryFileName);
            return File.Exists(file) ? JObject.Parse(File.ReadAllText(file)) : new JObject();
        }

        /// <summary>
        /// The src of the coverImage element of the folder's document.xml, as the app reads it
        /// after a download.
        /// </summary>
        private static string FindCoverFile(string folder)
        {
            var document = Path.Combine(folder, "document.xml");
            if (!File.Exists(document))
            {
                return null;
            }
            using (var reader = XmlReader.Create(document, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null }))
            {
                try
                {
                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.Element && reader.LocalName == "coverImage")
                        {
                            var src = reader.GetAttribute("src");
                            return string.IsNullOrWhiteSpace(src) ? null : Path.Combine(folder, src);
                        }
                    }
                }
                catch (XmlException)
                {
                    // A document with a mistake before any cover has none; it is still served, and
                    // the app finds the mistake.
                }
            }
            return null;
        }
    }
}
